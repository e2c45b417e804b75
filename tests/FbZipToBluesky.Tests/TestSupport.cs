using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using BlueskyStub;
using FbZipToBluesky.Services;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FbZipToBluesky.Tests
{
    /// <summary>
    /// Every test class derives from this, so settings and other files the program writes to its
    /// AppData folder land in a temporary folder before SettingsManager first loads.
    /// </summary>
    public abstract class TestBase : IDisposable
    {
        /// <summary>
        /// A new GUID per process keeps separate test runs from writing into the same folder.
        /// </summary>
        public static readonly string TempRoot = Path.Combine(Path.GetTempPath(), "FbZipToBluesky.Tests", Guid.NewGuid().ToString("N"));
        public const string Handle = "alice.test";
        public const string AppPassword = "abcd-efgh-ijkl-mnop";

        /// <summary>
        /// Runs once, before the first instance constructor, so the variable is already set when
        /// that constructor first touches SettingsManager.Current.
        /// </summary>
        static TestBase()
        {
            Directory.CreateDirectory(TempRoot);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", TempRoot);
        }

        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets a fresh, empty subfolder.
        /// </summary>
        protected readonly string Dir = Path.Combine(TempRoot, Guid.NewGuid().ToString("N"));
        private BlueskyStubServer? _stub;

        /// <summary>
        /// Settings are one shared object, so every field a test might change is reset here,
        /// including the licence state.
        /// </summary>
        protected TestBase()
        {
            Directory.CreateDirectory(Dir);
            var s = SettingsManager.Current;
            s.BlueskyHandle = Handle;
            s.BlueskyAppPassword = AppPassword;
            s.BlueskyServiceUrl = "";
            s.MaxUploadsPerSession = 20;
            s.LicenseApproved = false;
            s.ApprovedKeyHash = "";
        }

        /// <summary>Starts the Bluesky stand-in on a free loopback port and points the settings at it.</summary>
        protected BlueskyStubServer StartStub()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string url = "http://127.0.0.1:" + port + "/";
            _stub = new BlueskyStubServer(url, Handle, AppPassword);
            _stub.Start();
            SettingsManager.Current.BlueskyServiceUrl = url;
            return _stub;
        }

        protected string Png(string name, Color color)
        {
            string path = Path.Combine(Dir, name);
            using var bmp = new Bitmap(8, 8);
            using (var g = Graphics.FromImage(bmp))
                g.Clear(color);
            bmp.Save(path, ImageFormat.Png);
            return path;
        }

        protected string FileOf(string name, string content)
        {
            string path = Path.Combine(Dir, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            File.WriteAllText(path, content);
            return path;
        }

        /// <summary>Writes a ZIP whose entries are (name, text) or (name, path of a file to copy).</summary>
        protected string Zip(string name, params (string Entry, string TextOrFile)[] entries)
        {
            string path = Path.Combine(Dir, name);
            using var zip = ZipFile.Open(path, ZipArchiveMode.Create);
            foreach (var (entry, content) in entries)
            {
                // Content that names an existing file is copied into the entry; anything else is
                // written as UTF-8 text without a byte-order mark.
                if (File.Exists(content))
                    zip.CreateEntryFromFile(content, entry);
                else
                    using (var w = new StreamWriter(zip.CreateEntry(entry).Open(), new UTF8Encoding(false)))
                        w.Write(content);
            }
            return path;
        }

        /// <summary>A private field of a form, such as one of its controls.</summary>
        protected static T Field<T>(object owner, string name) =>
            (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(owner)!;

        protected static void Click(object form, string buttonField) => Field<Button>(form, buttonField).PerformClick();

        public virtual void Dispose()
        {
            // Clearing the URL keeps the next test from calling a server that has been stopped.
            _stub?.Dispose();
            SettingsManager.Current.BlueskyServiceUrl = "";
        }
    }
}
