// Stand-in for the Bluesky AT Protocol server (bsky.social), which these machines cannot reach,
// and for the licence server's /api/license/verify, which always refuses. It answers the three
// XRPC calls that BlueskyClient makes, for one handle and app password, on a loopback address.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;

namespace BlueskyStub
{
    public sealed class BlueskyStubServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _handle;
        private readonly string _password;
        private readonly ConcurrentDictionary<string, string> _sessions = new ConcurrentDictionary<string, string>();
        private readonly ConcurrentDictionary<string, byte[]> _blobs = new ConcurrentDictionary<string, byte[]>();
        private int _recordCount;

        /// <summary>Every record created, in order, as its JSON text.</summary>
        public ConcurrentQueue<string> Records { get; } = new ConcurrentQueue<string>();

        public BlueskyStubServer(string prefix, string handle, string password)
        {
            _handle = handle;
            _password = password;
            _listener.Prefixes.Add(prefix.EndsWith("/") ? prefix : prefix + "/");
        }

        public void Start()
        {
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Dispose() => _listener.Close();

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = _listener.GetContext(); }
                catch (Exception) { return; }
                try { Handle(context); }
                catch (Exception ex) { Answer(context.Response, 500, new JsonObject { ["error"] = "InternalServerError", ["message"] = ex.Message }); }
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            byte[] body;
            using (var ms = new MemoryStream())
            {
                request.InputStream.CopyTo(ms);
                body = ms.ToArray();
            }

            string path = request.Url.AbsolutePath;
            if (request.HttpMethod != "POST")
            {
                Answer(response, 405, Error("MethodNotAllowed", "Only POST is served."));
                return;
            }
            if (path == "/api/license/verify")
            {
                Answer(response, 200, new JsonObject { ["valid"] = false });
                return;
            }
            if (path == "/xrpc/com.atproto.server.createSession")
            {
                var input = JsonNode.Parse(body)!;
                if ((string?)input["identifier"] != _handle || (string?)input["password"] != _password)
                {
                    Answer(response, 401, Error("AuthenticationRequired", "Invalid identifier or password"));
                    return;
                }
                string token = Hex(Guid.NewGuid().ToByteArray()) + Hex(Guid.NewGuid().ToByteArray());
                // The token is a random hex string handed back as both accessJwt and refreshJwt,
                // and the did is a hash of the handle, the same on every login; Bluesky issues two
                // distinct JWTs and a did:plc not derived from the handle.
                string did = "did:plc:" + Hex(Sha256(Encoding.UTF8.GetBytes(_handle))).Substring(0, 24);
                _sessions[token] = did;
                Answer(response, 200, new JsonObject { ["accessJwt"] = token, ["refreshJwt"] = token, ["did"] = did, ["handle"] = _handle });
                return;
            }

            string auth = request.Headers["Authorization"] ?? "";
            if (!auth.StartsWith("Bearer ") || !_sessions.TryGetValue(auth.Substring(7).Trim(), out var sessionDid))
            {
                Answer(response, 401, Error("AuthenticationRequired", "Missing or unknown access token"));
                return;
            }

            if (path == "/xrpc/com.atproto.repo.uploadBlob")
            {
                // The $link is lowercase hex SHA-256 rather than the CID string Bluesky returns,
                // and blobs live only in memory.
                string link = Hex(Sha256(body));
                _blobs[link] = body;
                Answer(response, 200, new JsonObject
                {
                    ["blob"] = new JsonObject
                    {
                        ["$type"] = "blob",
                        ["ref"] = new JsonObject { ["$link"] = link },
                        ["mimeType"] = request.ContentType ?? "application/octet-stream",
                        ["size"] = body.Length
                    }
                });
                return;
            }

            if (path == "/xrpc/com.atproto.repo.createRecord")
            {
                var input = JsonNode.Parse(body)!;
                // Only the session's DID is accepted as repo, whereas Bluesky also accepts the
                // account's handle.
                if ((string?)input["repo"] != sessionDid)
                {
                    Answer(response, 400, Error("InvalidRequest", "repo is not the session's did"));
                    return;
                }
                var record = input["record"] as JsonObject;
                string text = (string?)record?["text"] ?? "";
                // Only the 300-grapheme text limit and the blob links are checked; Bluesky also
                // validates the rest of a post record against its schema.
                if (record == null || new StringInfo(text).LengthInTextElements > 300)
                {
                    Answer(response, 400, Error("InvalidRequest", "Record text is over 300 characters"));
                    return;
                }
                var links = new List<string>();
                CollectLinks(record["embed"], links);
                foreach (var link in links)
                {
                    if (!_blobs.ContainsKey(link))
                    {
                        Answer(response, 400, Error("InvalidRequest", "Unknown blob " + link));
                        return;
                    }
                }
                string recordJson = record.ToJsonString();
                Records.Enqueue(recordJson);
                Console.WriteLine(recordJson);
                string key = DateTime.UtcNow.Ticks.ToString("x") + Interlocked.Increment(ref _recordCount).ToString("x4");
                Answer(response, 200, new JsonObject
                {
                    ["uri"] = "at://" + sessionDid + "/app.bsky.feed.post/" + key,
                    ["cid"] = Hex(Sha256(Encoding.UTF8.GetBytes(recordJson)))
                });
                return;
            }

            Answer(response, 404, Error("MethodNotImplemented", "Not served: " + path));
        }

        /// <summary>Every "$link" in an embed, wherever it is nested (images or video).</summary>
        private static void CollectLinks(JsonNode? node, List<string> links)
        {
            if (node is JsonObject obj)
            {
                foreach (var prop in obj)
                {
                    if (prop.Key == "$link" && prop.Value is JsonValue v && v.TryGetValue<string>(out var link))
                        links.Add(link);
                    else
                        CollectLinks(prop.Value, links);
                }
            }
            else if (node is JsonArray arr)
            {
                foreach (var item in arr)
                    CollectLinks(item, links);
            }
        }

        private static JsonObject Error(string error, string message) => new JsonObject { ["error"] = error, ["message"] = message };

        private static void Answer(HttpListenerResponse response, int status, JsonNode body)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(body.ToJsonString());
            response.StatusCode = status;
            response.ContentType = "application/json";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }

        private static byte[] Sha256(byte[] data)
        {
            using var sha = SHA256.Create();
            return sha.ComputeHash(data);
        }

        private static string Hex(byte[] bytes) => BitConverter.ToString(bytes).Replace("-", "").ToLowerInvariant();
    }
}
