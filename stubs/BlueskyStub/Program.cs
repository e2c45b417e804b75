// Runs the Bluesky and licence server stand-in (see BlueskyStubServer.cs) until the process ends.
using System;
using System.Threading;

namespace BlueskyStub
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.Error.WriteLine("usage: BlueskyStub.exe http://127.0.0.1:PORT/ HANDLE APP_PASSWORD");
                return 2;
            }
            var server = new BlueskyStubServer(args[0], args[1], args[2]);
            server.Start();
            Console.Error.WriteLine("Listening on " + args[0]);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
