/*
 * Decides whether a license key or a stored approval is accepted. The key is hashed with a fixed
 * salt into uppercase SHA-256 hex, and that hash is checked against an allowlist first and, on a
 * miss, against an online verify endpoint. The allowlist is built once under a lock from a local
 * text file and an optional URL named in license_config.json, and it is kept until
 * RefreshAllowedHashes clears it. Online answers are cached per hash for 15 minutes. File, JSON
 * and network failures are caught inside the helpers, so a check returns false rather than
 * throwing.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace FbZipToBluesky.Services
{
    public static class LicenseValidator
    {
        /// <summary>
        /// Prefixed to the trimmed key before hashing, so changing it changes every hash and makes
        /// existing allowlist lines and any stored ApprovedKeyHash stop matching.
        /// </summary>
        private const string Salt = "FbZipToBluesky-License-v1-2026";

        /// <summary>URL for online license check. Override with license_config.json "LicenseVerifyUrl", or set empty to disable.</summary>
        public const string DefaultLicenseVerifyUrl = "https://license.example/api/license/verify";

        /// <summary>
        /// Guards every read and write of AllowedHashesCache, so only one thread builds the
        /// allowlist and the others wait for it.
        /// </summary>
        private static readonly object AllowedHashesLock = new object();
        /// <summary>
        /// Shared by the online verify POSTs. A request that runs past 12 seconds throws, and
        /// TryVerifyHashOnline turns that into null.
        /// </summary>
        private static readonly HttpClient HttpShared = new HttpClient { Timeout = System.TimeSpan.FromSeconds(12) };
        /// <summary>
        /// Keys compare case-insensitively, so a lowercase and an uppercase form of one hash share
        /// an entry. Each value holds the server's answer and the UTC time after which it is asked
        /// again.
        /// </summary>
        private static readonly ConcurrentDictionary<string, (bool Allowed, System.DateTime ExpiresUtc)> OnlineVerifyCache =
            new ConcurrentDictionary<string, (bool Allowed, System.DateTime ExpiresUtc)>(System.StringComparer.OrdinalIgnoreCase);
        private static readonly System.TimeSpan OnlineVerifyCacheTtl = System.TimeSpan.FromMinutes(15);
        /// <summary>
        /// Null means the allowlist has not been built yet or was cleared, and the next
        /// GetOrBuildAllowedHashes rebuilds it.
        /// </summary>
        private static HashSet<string>? AllowedHashesCache;

        /// <summary>
        /// Deserialized from license_config.json. A property missing from the file stays null,
        /// which differs from an empty string: for LicenseVerifyUrl, null keeps the default and
        /// empty disables the check.
        /// </summary>
        private sealed class LicenseConfig
        {
            /// <summary>URL for remote allowlist (one normalized hash per line). Optional.</summary>
            public string? AllowedHashesUrl { get; set; }

            /// <summary>POST JSON { "hash": "..." } → { "valid": true|false }. Set to empty string to disable online checks.</summary>
            public string? LicenseVerifyUrl { get; set; }
        }

        /// <summary>Clears in-memory allowlist and online results so the next check reloads from files/URL. Call after saving a license JSON.</summary>
        public static void RefreshAllowedHashes()
        {
            // Setting null under the lock makes this wait for any build in progress, so the
            // freshly built set cannot replace the cleared state afterwards.
            lock (AllowedHashesLock)
                AllowedHashesCache = null;
            // Cleared as well, so a hash cached as denied within the last 15 minutes is asked
            // again on its next check.
            OnlineVerifyCache.Clear();
        }

        public static string ComputeKeyHash(string key)
        {
            // Blank or whitespace-only keys give an empty hash, which IsHashAllowed always
            // rejects.
            if (string.IsNullOrWhiteSpace(key))
                return "";

            // Only surrounding whitespace is removed and letter case is kept, so "abc" and "ABC"
            // hash differently.
            string normalized = key.Trim();
            string combined = Salt + normalized;
            byte[] hashBytes = SHA256.HashData(Encoding.UTF8.GetBytes(combined));
            var sb = new StringBuilder(hashBytes.Length * 2);
            // Each of the 32 hash bytes becomes two uppercase hex digits, giving a 64-character
            // string in the form the allowlist lines are normalized to.
            foreach (byte b in hashBytes)
                sb.Append(b.ToString("X2"));
            return sb.ToString();
        }

        public static bool IsValidKey(string key)
        {
            if (string.IsNullOrWhiteSpace(key))
                return false;

            string hash = ComputeKeyHash(key);
            if (string.IsNullOrWhiteSpace(hash))
                return false;

            if (IsHashAllowed(hash))
                return true;
            return false;
        }

        /// <summary>
        /// Reads the approval saved in settings, then checks the saved hash again against the
        /// allowlist and the server. An approval whose hash is no longer allowed therefore reads as
        /// not approved.
        /// </summary>
        public static bool IsLicenseApproved()
        {
            try
            {
                var s = SettingsManager.Current;
                if (!s.LicenseApproved)
                    return false;

                string approvedHash = (s.ApprovedKeyHash ?? "").Trim().ToUpperInvariant();
                if (string.IsNullOrWhiteSpace(approvedHash))
                    return false;

                return IsHashAllowed(approvedHash);
            }
            catch
            {
                // Any exception, including one raised while settings are first loaded, counts as
                // not approved.
                return false;
            }
        }

        private static bool IsHashAllowed(string hash)
        {
            // Uppercased so that the server request and the cache entry use the same form as
            // ComputeKeyHash output.
            hash = (hash ?? "").Trim().ToUpperInvariant();
            if (hash.Length == 0) return false;

            HashSet<string> allowed = GetOrBuildAllowedHashes();
            if (allowed.Contains(hash))
                return true;

            // The config file is read again on every allowlist miss, so a change to
            // LicenseVerifyUrl takes effect without a restart.
            string? verifyUrl = GetLicenseVerifyUrl();
            if (!string.IsNullOrWhiteSpace(verifyUrl))
                return TryVerifyHashOnlineCached(verifyUrl, hash) == true;

            return false;
        }

        /// <summary>
        /// Online result: true / false if the server returned valid/invalid; null if the server did not return that field (e.g. HTTP error).
        /// </summary>
        private static bool? TryVerifyHashOnlineCached(string verifyUrl, string hash)
        {
            // An expired entry is not removed here; it falls through to a new request and is
            // overwritten only if that request gives a definite answer.
            if (OnlineVerifyCache.TryGetValue(hash, out var cached))
            {
                if (System.DateTime.UtcNow < cached.ExpiresUtc)
                    return cached.Allowed;
            }

            bool? verified = TryVerifyHashOnline(verifyUrl, hash);
            // Null results are not cached, so after an HTTP error or a timeout the next check asks
            // the server again.
            if (verified != null)
            {
                OnlineVerifyCache[hash] = (verified.Value, System.DateTime.UtcNow.Add(OnlineVerifyCacheTtl));
            }

            return verified;
        }

        private static bool? TryVerifyHashOnline(string verifyUrl, string hash)
        {
            try
            {
                string requestJson = JsonSerializer.Serialize(new { hash });
                using var req = new HttpRequestMessage(HttpMethod.Post, verifyUrl);
                req.Content = new StringContent(requestJson, Encoding.UTF8, "application/json");
                // Sent synchronously on the calling thread, which blocks for up to the 12-second
                // client timeout.
                using var resp = HttpShared.Send(req);
                if (!resp.IsSuccessStatusCode)
                    return null;

                string responseJson = resp.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                if (string.IsNullOrWhiteSpace(responseJson))
                    return null;

                using var doc = JsonDocument.Parse(responseJson);
                // A response without a "valid" property, or one whose "valid" is not a JSON
                // boolean (for example the string "true"), gives null rather than false.
                if (!doc.RootElement.TryGetProperty("valid", out var valid))
                    return null;

                if (valid.ValueKind == JsonValueKind.True)
                    return true;
                if (valid.ValueKind == JsonValueKind.False)
                    return false;
                return null;
            }
            catch
            {
                return null;
            }
        }

        private static HashSet<string> GetOrBuildAllowedHashes()
        {
            // The remote list is downloaded while this lock is held, so other callers can wait up
            // to the 8-second fetch timeout.
            lock (AllowedHashesLock)
            {
                if (AllowedHashesCache != null)
                    return AllowedHashesCache;

                var set = BuildAllowedHashes();

                foreach (string fromFile in LoadHashesFromLocalFile())
                    set.Add(fromFile);

                string? url = LoadAllowedHashesUrlFromConfig();
                if (!string.IsNullOrWhiteSpace(url))
                {
                    foreach (string fromUrl in LoadHashesFromUrl(url))
                        set.Add(fromUrl);
                }

                // The set is stored even when the file and URL gave nothing, so a failed download
                // is not retried until RefreshAllowedHashes runs.
                AllowedHashesCache = set;
                return AllowedHashesCache;
            }
        }

        internal static HashSet<string> BuildAllowedHashes()
        {
            // Case-insensitive, so allowlist entries match whatever the case of the hash being
            // checked.
            var set = new HashSet<string>(System.StringComparer.OrdinalIgnoreCase);
            return set;
        }

        /// <summary>Trim, BOM, uppercase — for JSON / allowlist lines so they match <see cref="ComputeKeyHash"/>.</summary>
        public static string NormalizeAllowlistLine(string? line)
        {
            if (string.IsNullOrEmpty(line))
                return "";
            string t = line.Trim();
            // A leading byte-order mark is stripped and the rest trimmed again. For example, a BOM
            // followed by "ab12 " becomes "AB12".
            if (t.Length > 0 && t[0] == '\uFEFF')
                t = t.Substring(1).Trim();
            return t.ToUpperInvariant();
        }

        /// <summary>File: %AppData%\FbZipToBluesky\allowed_license_hashes.txt (one full uppercase SHA-256 hash per line).</summary>
        private static IEnumerable<string> LoadHashesFromLocalFile()
        {
            try
            {
                string appData = System.IO.Path.Combine(
                    System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData),
                    "FbZipToBluesky");
                string path = System.IO.Path.Combine(appData, "allowed_license_hashes.txt");
                if (!System.IO.File.Exists(path))
                    return System.Linq.Enumerable.Empty<string>();

                // ReadAllLines reads the whole file inside the try block, so read errors are
                // caught here even though the filter runs later. Blank lines and lines starting
                // with "#" are skipped as comments.
                return System.IO.File.ReadAllLines(path)
                    .Select(NormalizeAllowlistLine)
                    .Where(l => l.Length > 0 && !l.StartsWith("#"));
            }
            catch
            {
                return System.Linq.Enumerable.Empty<string>();
            }
        }

        /// <summary>license_config.json next to the .exe, else %AppData%\FbZipToBluesky\license_config.json.</summary>
        private static string? GetLicenseConfigPath()
        {
            try
            {
                string appData = System.IO.Path.Combine(
                    System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData),
                    "FbZipToBluesky",
                    "license_config.json");
                string baseDir = System.AppContext.BaseDirectory ?? "";
                string inBase = string.IsNullOrWhiteSpace(baseDir)
                    ? ""
                    : System.IO.Path.Combine(baseDir, "license_config.json");
                // The copy next to the executable wins when both exist. Null is returned when
                // neither exists, which leaves the default verify URL and no remote allowlist.
                if (System.IO.File.Exists(inBase))
                    return inBase;
                if (System.IO.File.Exists(appData))
                    return appData;
            }
            catch
            {
                // Ignore path query failures.
            }

            return null;
        }

        private static LicenseConfig? LoadLicenseConfig()
        {
            try
            {
                string? path = GetLicenseConfigPath();
                if (string.IsNullOrWhiteSpace(path))
                    return null;
                string json = System.IO.File.ReadAllText(path);
                // Property names match case-insensitively. Malformed JSON returns null here and is
                // treated the same as a missing file.
                return JsonSerializer.Deserialize<LicenseConfig>(
                    json,
                    new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
            }
            catch
            {
                return null;
            }
        }

        /// <summary>Default <see cref="DefaultLicenseVerifyUrl"/> unless <c>"LicenseVerifyUrl": ""</c> disables it, or a custom URL is set.</summary>
        private static string? GetLicenseVerifyUrl()
        {
            var cfg = LoadLicenseConfig();
            // For example, "LicenseVerifyUrl": "  " trims to empty and disables online checks,
            // while a file without the property keeps DefaultLicenseVerifyUrl.
            if (cfg?.LicenseVerifyUrl != null)
            {
                string vt = cfg.LicenseVerifyUrl.Trim();
                if (vt.Length == 0)
                    return null;
                return vt;
            }

            return DefaultLicenseVerifyUrl;
        }

        private static string? LoadAllowedHashesUrlFromConfig()
        {
            try
            {
                var cfg = LoadLicenseConfig();
                string? url = cfg?.AllowedHashesUrl;
                return string.IsNullOrWhiteSpace(url) ? null : url.Trim();
            }
            catch
            {
                return null;
            }
        }

        private static IEnumerable<string> LoadHashesFromUrl(string url)
        {
            try
            {
                using var client = new HttpClient();
                client.Timeout = System.TimeSpan.FromSeconds(8);
                // A separate client with an 8-second timeout. A timeout, HTTP error or bad URL
                // lands in the catch block and yields no hashes.
                string? response = client.GetStringAsync(url).GetAwaiter().GetResult();
                if (string.IsNullOrWhiteSpace(response))
                    return System.Linq.Enumerable.Empty<string>();
                // Splits on CRLF or LF and applies the same normalization and comment rules as the
                // local file.
                return response
                    .Split(new[] { "\r\n", "\n" }, System.StringSplitOptions.RemoveEmptyEntries)
                    .Select(NormalizeAllowlistLine)
                    .Where(l => l.Length > 0 && !l.StartsWith("#"));
            }
            catch
            {
                return System.Linq.Enumerable.Empty<string>();
            }
        }
    }
}
