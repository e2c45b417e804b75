/*
 * Talks to a Bluesky (AT Protocol) server over HTTP: it logs in with a handle and app password,
 * uploads media files as blobs, and creates post records that embed those blobs. Each public
 * method shown with a body first calls EnsureSessionAsync, which logs in once and caches the
 * access token and account DID in fields that later calls share. Uploads return the server's blob
 * object as raw JSON text, and the post methods parse that text back and place it unchanged inside
 * an image or video embed. The usual failures come back as tuples with a success flag, the
 * response text and an HTTP status, not as exceptions.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace FbZipToBluesky.Services;

public class BlueskyClient
{
    private const string BaseUrl = "https://bsky.social";
    private readonly SettingsManager _settings;
    private readonly HttpClient _http;
    /// <summary>
    /// Empty until EnsureSessionAsync succeeds; a non-empty value is what marks the session as
    /// open, and the same token is written into the client's default Authorization header.
    /// </summary>
    private string _accessJwt;
    /// <summary>
    /// The account DID from the login response; the post methods send it as the repo that receives
    /// each new record.
    /// </summary>
    private string _did;

    public BlueskyClient(SettingsManager settings)
    {
        _settings = settings ?? throw new ArgumentNullException(nameof(settings));
        // The HttpClient lives as long as this object, so the Authorization header set after login
        // applies to every later request; the service URL is read only here, so a later settings
        // change takes effect only in a new client.
        _http = new HttpClient { BaseAddress = new Uri(string.IsNullOrWhiteSpace(_settings.BlueskyServiceUrl) ? BaseUrl : _settings.BlueskyServiceUrl) };
        _http.DefaultRequestHeaders.Add("User-Agent", "FbZipToBluesky/1.0");
        _accessJwt = "";
        _did = "";
    }

    /// <summary>
    /// Returns true at once when a token is already cached, without contacting the server, so a
    /// successful login happens once and its token is reused afterwards. Otherwise it trims the
    /// stored handle and app password, posts them to createSession, and on success stores accessJwt
    /// and did. Missing credentials, a non-success status, or a reply lacking either property
    /// return false; exceptions thrown by PostAsync are not caught and reach the caller.
    /// </summary>
    private async Task<bool> EnsureSessionAsync()
    {
        if (!string.IsNullOrEmpty(_accessJwt))
        {
            return true;
        }

        string handle = (_settings.BlueskyHandle ?? "").Trim();
        string appPassword = (_settings.BlueskyAppPassword ?? "").Trim();
        if (string.IsNullOrEmpty(handle) || string.IsNullOrEmpty(appPassword))
            return false;

        var body = new { identifier = handle, password = appPassword };
        var content = new StringContent(JsonSerializer.Serialize(body), Encoding.UTF8, "application/json");
        var response = await _http.PostAsync("/xrpc/com.atproto.server.createSession", content);
        string json = await response.Content.ReadAsStringAsync();
        if (!response.IsSuccessStatusCode)
            return false;

        using var doc = JsonDocument.Parse(json);
        var root = doc.RootElement;
        if (root.TryGetProperty("accessJwt", out var jwtEl) && root.TryGetProperty("did", out var didEl))
        {
            _accessJwt = jwtEl.GetString() ?? "";
            _did = didEl.GetString() ?? "";
            // Removing first leaves a single Authorization value when this runs again with a new
            // token.
            _http.DefaultRequestHeaders.Remove("Authorization");
            _http.DefaultRequestHeaders.Add("Authorization", "Bearer " + _accessJwt);
            return true;
        }
        return false;
    }

    /// <summary>
    /// On success Blob holds the raw JSON of the reply's blob property, the form the post methods
    /// expect as their blob argument. Failures before any request get made-up replies: 401 with no
    /// session, 404 for a missing file, 0 when the file cannot be read, 400 for an oversized image.
    /// </summary>
    public async Task<(bool Success, string Blob, string? ResponseText, int StatusCode)> UploadMediaDetailedAsync(string path, string mimeType)
    {
        if (!await EnsureSessionAsync())
            return (false, "", "{\"error\":\"Not authenticated. Check handle and app password.\",\"message\":\"session\"}", 401);
        if (!File.Exists(path))
            return (false, "", JsonSerializer.Serialize(new { error = $"File not found: {path}" }), 404);
        byte[] bytes;
        try
        {
            bytes = await File.ReadAllBytesAsync(path);
        }
        catch (Exception ex)
        {
            // Double quotes are swapped for single quotes, and the serializer escapes the rest of
            // the message, such as the backslashes of a Windows path.
            return (false, "", JsonSerializer.Serialize(new { error = ex.Message.Replace("\"", "'") }), 0);
        }
        // Only image MIME types are size-checked, against 1,000,000 bytes: a 1,200,000-byte JPEG
        // is refused here without sending anything, while a video of any size is sent.
        if (bytes.Length > 1000000 && mimeType.StartsWith("image/", StringComparison.OrdinalIgnoreCase))
            return (false, "", "{\"error\":\"Image over 1MB limit.\"}", 400);
        var content = new ByteArrayContent(bytes);
        content.Headers.ContentType = new MediaTypeHeaderValue(mimeType);

        var req = new HttpRequestMessage(HttpMethod.Post, "/xrpc/com.atproto.repo.uploadBlob");
        req.Content = content;
        req.Headers.Add("Authorization", "Bearer " + _accessJwt);

        var response = await _http.SendAsync(req);
        string json = await response.Content.ReadAsStringAsync();
        // The numeric status is kept on success too, so callers can log it either way.
        int statusCode = (int)response.StatusCode;

        if (!response.IsSuccessStatusCode)
            return (false, "", json, statusCode);

        using var doc = JsonDocument.Parse(json);
        if (doc.RootElement.TryGetProperty("blob", out var blobEl))
        {
            string blobJson = blobEl.GetRawText();
            return (true, blobJson, json, statusCode);
        }
        // A 2xx reply without a blob property still counts as a failure.
        return (false, "", json, statusCode);
    }

    /// <summary>
    /// Builds an app.bsky.feed.post record with the given text and time, adds an image embed when
    /// blobJson is not blank, and sends it to createRecord in the logged-in account's repo; a null
    /// or whitespace blobJson gives a text-only post. RequestJson is an indented copy of the body
    /// for logging, while the request itself carries the same body without indentation.
    /// </summary>
    public async Task<(bool Success, string RequestJson, string ResponseText, int StatusCode)> CreatePostDetailedAsync(string text, string blobJson, DateTime timestamp)
    {
        if (!await EnsureSessionAsync())
            return (false, "", "{\"error\":\"Not authenticated.\"}", 401);
        // createdAt is shifted to UTC and written with milliseconds and a Z suffix in invariant
        // culture; a local 15:07:09.123 in a UTC+1 zone is written with hour 14 and ending .123Z.
        // A DateTime of Unspecified kind is treated as local by ToUniversalTime.
        var record = new Dictionary<string, object>
        {
            ["$type"] = "app.bsky.feed.post",
            ["text"] = text ?? "",
            ["createdAt"] = timestamp.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture)
        };
        if (!string.IsNullOrWhiteSpace(blobJson))
        {
            // Parsing the blob text back into a JsonElement makes the serializer write it as a
            // nested JSON object, not as a quoted string; invalid JSON throws here.
            var blobEl = JsonSerializer.Deserialize<JsonElement>(blobJson);
            record["embed"] = new Dictionary<string, object>
            {
                ["$type"] = "app.bsky.embed.images",
                ["images"] = new[] { new Dictionary<string, object>
                {
                    ["alt"] = "",
                    ["image"] = blobEl
                }}
            };
        }

        var body = new Dictionary<string, object>
        {
            ["repo"] = _did,
            ["collection"] = "app.bsky.feed.post",
            ["record"] = record
        };
        string reqJson = JsonSerializer.Serialize(body, new JsonSerializerOptions { WriteIndented = true });

        var content = new StringContent(JsonSerializer.Serialize(body), Encoding.UTF8, "application/json");
        var response = await _http.PostAsync("/xrpc/com.atproto.repo.createRecord", content);
        string json = await response.Content.ReadAsStringAsync();
        int statusCode = (int)response.StatusCode;
        return (response.IsSuccessStatusCode, reqJson, json, statusCode);
    }

    /// <summary>Create post with multiple images (app.bsky.embed.images).</summary>
    public async Task<(bool Success, string RequestJson, string ResponseText, int StatusCode)> CreateMultiImagePostDetailedAsync(
        string text, List<string> blobs, DateTime timestamp)
    {
        if (!await EnsureSessionAsync())
            return (false, "", "{\"error\":\"Not authenticated.\"}", 401);

        var record = new Dictionary<string, object>
        {
            ["$type"] = "app.bsky.feed.post",
            ["text"] = text ?? "",
            ["createdAt"] = timestamp.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture)
        };

        // Blank blob strings and ones that fail to parse are skipped without notice; if none
        // remain, no embed is added and the record goes out as a text-only post.
        if (blobs != null && blobs.Count > 0)
        {
            var images = new List<object>();
            foreach (var blob in blobs)
            {
                if (string.IsNullOrWhiteSpace(blob)) continue;
                try
                {
                    var blobEl = JsonSerializer.Deserialize<JsonElement>(blob);
                    images.Add(new Dictionary<string, object>
                    {
                        ["alt"] = "",
                        ["image"] = blobEl
                    });
                }
                catch { }
            }
            if (images.Count > 0)
            {
                record["embed"] = new Dictionary<string, object>
                {
                    ["$type"] = "app.bsky.embed.images",
                    ["images"] = images
                };
            }
        }

        var body = new Dictionary<string, object>
        {
            ["repo"] = _did,
            ["collection"] = "app.bsky.feed.post",
            ["record"] = record
        };
        string reqJson = JsonSerializer.Serialize(body, new JsonSerializerOptions { WriteIndented = true });
        var content = new StringContent(JsonSerializer.Serialize(body), Encoding.UTF8, "application/json");
        var response = await _http.PostAsync("/xrpc/com.atproto.repo.createRecord", content);
        string json = await response.Content.ReadAsStringAsync();
        int statusCode = (int)response.StatusCode;
        return (response.IsSuccessStatusCode, reqJson, json, statusCode);
    }

    /// <summary>Create post with a single video (app.bsky.embed.video).</summary>
    public async Task<(bool Success, string RequestJson, string ResponseText, int StatusCode)> CreateVideoPostDetailedAsync(
        string text, string blobJson, DateTime timestamp, int width = 1920, int height = 1080)
    {
        if (!await EnsureSessionAsync())
            return (false, "", "{\"error\":\"Not authenticated.\"}", 401);

        // Unlike the image methods, blobJson is required here: a null or invalid value throws
        // instead of giving a text-only post. The aspect ratio is sent exactly as passed in.
        var blobEl = JsonSerializer.Deserialize<JsonElement>(blobJson);
        var record = new Dictionary<string, object>
        {
            ["$type"] = "app.bsky.feed.post",
            ["text"] = text ?? "",
            ["createdAt"] = timestamp.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture),
            ["embed"] = new Dictionary<string, object>
            {
                ["$type"] = "app.bsky.embed.video",
                ["video"] = blobEl,
                ["aspectRatio"] = new Dictionary<string, object> { ["width"] = width, ["height"] = height }
            }
        };

        var body = new Dictionary<string, object>
        {
            ["repo"] = _did,
            ["collection"] = "app.bsky.feed.post",
            ["record"] = record
        };
        string reqJson = JsonSerializer.Serialize(body, new JsonSerializerOptions { WriteIndented = true });
        var content = new StringContent(JsonSerializer.Serialize(body), Encoding.UTF8, "application/json");
        var response = await _http.PostAsync("/xrpc/com.atproto.repo.createRecord", content);
        string json = await response.Content.ReadAsStringAsync();
        int statusCode = (int)response.StatusCode;
        return (response.IsSuccessStatusCode, reqJson, json, statusCode);
    }

    /// <summary>Reply to existing Bluesky post. Requires root/parent references (not implemented; placeholder).</summary>
    public async Task<(bool Success, string RequestJson, string ResponseText, int StatusCode)> CreateReplyDetailedAsync(
        string text, string? blobJson, DateTime timestamp, string rootUri, string parentUri, string parentCid)
    {
        await Task.CompletedTask;
        return (false, "{}", "{\"error\":\"Reply not implemented.\"}", 501);
    }
}
