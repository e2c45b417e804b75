/*
 * Turns Meta data exports into ParsedPost records grouped into AlbumGroup lists. The inputs are
 * Facebook or Instagram posts, given either as ZIP archives or as one posts JSON file plus a media
 * folder. Parse, ParseMultiple and ParseJsonWithMedia each find the posts text and gather media
 * into a folder. They index those files by normalized name and hand the text to a JSON or HTML
 * parser, which attaches media by matching URIs through TryMatchAndAddMedia; if nothing matches at
 * all, files are dealt out to posts in order. Afterwards they split multi-media Instagram posts,
 * fill ExtractedTexts and group by album, logging each step; InspectZipContent instead returns a
 * text report on a ZIP's layout.
 */
using FbZipToBluesky.Models;
using System.Text;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace FbZipToBluesky.Services
{
    /// <summary>
    /// Has no fields besides static read-only tables, so each call works only from its arguments
    /// and the files it reads or writes.
    /// </summary>
    public class FacebookZipParser
    {
        // Candidate JSON basenames commonly found in Facebook exports (and sometimes pluralized variants)
        private static readonly string[] CandidateJsonNames = new[] {
            "your_posts.json", "posts.json", "posts_and_comments.json", "posts_and_comments_export.json", "posts_export.json"
            ,"your_posts_1.json","your_posts_2.json","posts_1.json","posts_2.json"
        };

        // Candidate HTML basenames (some exports use .htm)
        private static readonly string[] CandidateHtmlNames = new[] {
            "your_posts.htm", "posts.htm", "index.htm", "posts.html", "your_posts.html"
            ,"your_posts__check_ins__photos_and_videos_1.html","your_posts_1.html","your_posts_2.html","posts_1.html","posts_2.html"
            ,"posts_1.htm","posts_2.htm"
        };

        /// <summary>
        /// Case-insensitive so lowercase keys such as timestamp, title, data and attachments bind
        /// to the PascalCase properties of FacebookPostJson.
        /// </summary>
        private static readonly JsonSerializerOptions PostJsonOptions = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };

        /// <summary>
        /// Directory inside the ZIP that contains posts, e.g. "20202020 All Posts/posts/" or "your_posts/posts/".
        /// Facebook exports vary by language and region.
        /// </summary>
        private static string? DiscoverPostsPathPrefix(ZipArchive zip)
        {
            // Returns at the first entry in archive order whose path contains /posts/, keeping
            // that segment: "export/activity/posts/your_posts_1.json" gives
            // "export/activity/posts/". A slash must precede posts, and the leading slash is
            // trimmed first, so a top-level posts/ folder is not detected.
            foreach (var e in zip.Entries)
            {
                if (string.IsNullOrEmpty(e.FullName)) continue;
                var n = e.FullName.Replace('\\', '/').Trim().TrimStart('/');
                var idx = n.IndexOf("/posts/", StringComparison.OrdinalIgnoreCase);
                if (idx >= 0)
                    return n.Substring(0, idx + "/posts/".Length);
            }

            return null;
        }

        /// <summary>
        /// Same scan as DiscoverPostsPathPrefix but keeps only the part before /posts/, normalized
        /// with one trailing slash. "export/activity/posts/a.json" gives "export/activity/", so
        /// siblings of the posts folder fall inside the scope too.
        /// </summary>
        private static string? DiscoverFacebookActivityRootPrefix(ZipArchive zip)
        {
            foreach (var e in zip.Entries)
            {
                if (string.IsNullOrEmpty(e.FullName)) continue;
                var n = e.FullName.Replace('\\', '/').Trim().TrimStart('/');
                var idx = n.IndexOf("/posts/", StringComparison.OrdinalIgnoreCase);
                if (idx >= 0)
                    return NormalizeScopePrefix(n.Substring(0, idx));
            }

            return null;
        }

        /// <summary>
        /// Returns everything up to and including the first your_instagram_activity/ segment. No
        /// leading folder is required here, so a top-level your_instagram_activity/ folder yields
        /// exactly that name.
        /// </summary>
        private static string? DiscoverInstagramActivityPrefix(ZipArchive zip)
        {
            foreach (var e in zip.Entries)
            {
                if (string.IsNullOrEmpty(e.FullName)) continue;
                var n = e.FullName.Replace('\\', '/').Trim().TrimStart('/');
                var idx = n.IndexOf("your_instagram_activity/", StringComparison.OrdinalIgnoreCase);
                if (idx >= 0)
                    return n.Substring(0, idx + "your_instagram_activity/".Length);
            }

            return null;
        }

        /// <summary>
        /// Directories to scan for Facebook <c>…/posts/</c> and Instagram <c>…/content/</c> exports.
        /// Inference avoids hard-coded names like <c>posts</c> vs <c>content</c> (locale-dependent).
        /// </summary>
        private static List<string> DiscoverAllArchiveScopePrefixes(ZipArchive zip)
        {
            // Combines the Facebook and Instagram roots with a prefix inferred from every file
            // whose name ends with a candidate posts name. The set ignores case, so a folder found
            // by several routes is kept once. An empty result means no scope, which
            // IsPathUnderAnyScopePrefix treats as the whole archive.
            var set = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            AddScope(DiscoverFacebookActivityRootPrefix(zip));
            AddScope(DiscoverInstagramActivityPrefix(zip));

            foreach (var e in zip.Entries)
            {
                var n = NormalizeEntryPath(e.FullName);
                // Folder entries end with a slash and carry no content, so they are skipped.
                if (string.IsNullOrEmpty(n) || n.EndsWith("/")) continue;
                if (!EndsWithAnyPostCandidateFileName(n)) continue;
                AddScope(InferScopePrefixFromPostsFilePath(n));
            }

            return set.ToList();

            // Normalizes before adding, so "a/b" and "/a/b/" land as the same key; null or blank
            // input is dropped.
            void AddScope(string? s)
            {
                var p = NormalizeScopePrefix(s);
                if (!string.IsNullOrEmpty(p))
                    set.Add(p);
            }
        }

        /// <summary>
        /// Case-insensitive suffix test against both candidate lists, the same rule the posts-file
        /// searches use.
        /// </summary>
        private static bool EndsWithAnyPostCandidateFileName(string path)
        {
            foreach (var c in CandidateJsonNames.Concat(CandidateHtmlNames))
                if (path.EndsWith(c, StringComparison.OrdinalIgnoreCase))
                    return true;

            return false;
        }

        /// <summary>
        /// From <c>…/export_dir/content/*.html</c>, <c>…/export_dir/posts/*.json</c>, or any
        /// <c>…/export_dir/&lt;folder&gt;/post_name.ext</c>, returns the export root before the
        /// posts/content folder name (or the immediate parent folder for unknown localized names).
        /// </summary>
        private static string? InferScopePrefixFromPostsFilePath(string normalizedPath)
        {
            // /content/ is tried before /posts/: "exp/content/posts_1.html" and
            // "exp/posts/your_posts_1.json" both give "exp/". With neither segment, the folder
            // above the file's own folder is returned, so "a/b/c/posts_1.json" gives "a/b/", while
            // "b/posts_1.json" gives "b/". A file at the archive root has no slash and yields
            // null.
            if (string.IsNullOrWhiteSpace(normalizedPath)) return null;

            var contentIdx = normalizedPath.IndexOf("/content/", StringComparison.OrdinalIgnoreCase);
            if (contentIdx >= 0)
                return NormalizeScopePrefix(normalizedPath.Substring(0, contentIdx));

            var postsIdx = normalizedPath.IndexOf("/posts/", StringComparison.OrdinalIgnoreCase);
            if (postsIdx >= 0)
                return NormalizeScopePrefix(normalizedPath.Substring(0, postsIdx));

            var lastSlash = normalizedPath.LastIndexOf('/');
            if (lastSlash <= 0) return null;

            var parentDir = normalizedPath.Substring(0, lastSlash);
            var secondSlash = parentDir.LastIndexOf('/');
            if (secondSlash < 0)
                return NormalizeScopePrefix(parentDir);

            return NormalizeScopePrefix(parentDir.Substring(0, secondSlash + 1));
        }

        /// <summary>
        /// Ensures scope ends with a single <c>/</c> and starts without leading slash.
        /// </summary>
        private static string? NormalizeScopePrefix(string? prefix)
        {
            // Backslashes become slashes and outer whitespace and slashes are stripped, so " /a/b
            // " becomes "a/b/". The added trailing slash keeps prefix tests to whole folders:
            // "a/b/" does not claim "a/bc/file.jpg". Blank input, or input made only of slashes,
            // gives null.
            if (string.IsNullOrWhiteSpace(prefix)) return null;
            var p = prefix.Replace('\\', '/').Trim().TrimStart('/').TrimEnd('/');
            if (string.IsNullOrEmpty(p)) return null;
            return p + "/";
        }

        private static bool IsPathUnderAnyScopePrefix(string path, IReadOnlyList<string>? scopePrefixes)
        {
            // No scopes means nothing restricts the search, so every path counts as inside.
            if (scopePrefixes == null || scopePrefixes.Count == 0) return true;
            foreach (var pre in scopePrefixes)
            {
                // Plain case-insensitive prefix test. Prefixes come from NormalizeScopePrefix and
                // paths from NormalizeEntryPath, so both sides use forward slashes without a
                // leading slash.
                if (!string.IsNullOrEmpty(pre) && path.StartsWith(pre, StringComparison.OrdinalIgnoreCase))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Chooses the HTML parser from the entry path alone: a your_instagram_activity/ segment,
        /// or a content folder below some other folder, marks Instagram. The path keeps any leading
        /// text, so an entry starting directly with content/ has no "/content/" and does not match.
        /// </summary>
        private static bool IsInstagramPostsArchivePath(string entryPath)
        {
            if (string.IsNullOrWhiteSpace(entryPath)) return false;
            var normalized = entryPath.Replace('\\', '/');
            if (normalized.IndexOf("your_instagram_activity/", StringComparison.OrdinalIgnoreCase) >= 0) return true;
            if (normalized.IndexOf("/content/", StringComparison.OrdinalIgnoreCase) >= 0) return true;
            return false;
        }

        private static string NormalizeEntryPath(string? fullName)
        {
            // The form every path comparison here relies on: forward slashes, no outer whitespace,
            // no leading slash. Null or blank gives an empty string, which no candidate suffix
            // matches.
            if (string.IsNullOrWhiteSpace(fullName))
                return string.Empty;

            return fullName.Replace('\\', '/').Trim().TrimStart('/');
        }

        /// <summary>
        /// Lists ZIP paths and a short content preview for the main posts file. Used when parsing fails to diagnose format.
        /// </summary>
        public static string InspectZipContent(string zipPath)
        {
            // Builds a report instead of parsing: detected prefixes, up to 300 sorted entry paths,
            // then the first candidate posts file with its JSON shape or an HTML excerpt. Any
            // exception, including an unreadable ZIP, is written into the report, so the method
            // returns text rather than throwing.
            var sb = new StringBuilder();
            sb.AppendLine("=== Facebook ZIP structure report ===");
            sb.AppendLine("Path: " + zipPath);
            sb.AppendLine();
            try
            {
                using (var zip = ZipFile.OpenRead(zipPath))
                {
                    // Only this report uses the prefix that includes /posts/; parsing relies on
                    // the scope prefixes below.
                    var detected = DiscoverPostsPathPrefix(zip);
                    if (!string.IsNullOrEmpty(detected))
                        sb.AppendLine("Detected '.../posts/' segment: " + detected);
                    else
                        sb.AppendLine("No '.../posts/' segment found (Facebook may use a different layout or export may be Instagram-only).");

                    var postScopes = DiscoverAllArchiveScopePrefixes(zip);
                    if (postScopes.Count > 0)
                    {
                        sb.AppendLine("Inferred archive scope prefix(es) for posts/media (works with localized folder names):");
                        foreach (var sp in postScopes)
                            sb.AppendLine("  " + sp);
                    }
                    else
                    {
                        sb.AppendLine("No scope prefixes inferred; parser will use the full ZIP.");
                    }
                    sb.AppendLine();

                    // Entries with an empty Name are folder entries and are left out of the
                    // listing.
                    var allEntries = zip.Entries
                        .Where(e => !string.IsNullOrEmpty(e.Name))
                        .Select(e => e.FullName.Replace("\\", "/"))
                        .OrderBy(x => x)
                        .ToList();
                    sb.AppendLine("--- All entries (first 300) ---");
                    foreach (var entry in allEntries.Take(300))
                        sb.AppendLine("  " + entry);
                    // Example: 450 entries print 300 lines followed by "... and 150 more."
                    if (allEntries.Count > 300) sb.AppendLine("  ... and " + (allEntries.Count - 300) + " more.");
                    sb.AppendLine();

                    ZipArchiveEntry? entryToRead = null;
                    // Unlike Parse, this search ignores scope prefixes and tries every JSON name
                    // before any HTML name. It can therefore show a different file from the one
                    // Parse reads.
                    foreach (var candidate in CandidateJsonNames.Concat(CandidateHtmlNames))
                    {
                        entryToRead = zip.Entries.FirstOrDefault(e =>
                            e.FullName.Replace("\\", "/").EndsWith(candidate, StringComparison.OrdinalIgnoreCase));
                        if (entryToRead != null) break;
                    }

                    if (entryToRead != null)
                    {
                        sb.AppendLine("--- Posts file: " + entryToRead.FullName + " ---");
                        using (var stream = entryToRead.Open())
                        using (var sr = new StreamReader(stream))
                        {
                            // The whole file is read into memory, though only slices of it are
                            // printed.
                            var raw = sr.ReadToEnd();
                            sb.AppendLine("Length: " + raw.Length + " chars");
                            // The JSON branch is chosen by the entry's extension, not by which
                            // candidate list matched.
                            if (entryToRead.FullName.EndsWith(".json", StringComparison.OrdinalIgnoreCase))
                            {
                                try
                                {
                                    using var doc = JsonDocument.Parse(raw);
                                    var root = doc.RootElement;
                                    sb.AppendLine("Root kind: " + root.ValueKind);
                                    if (root.ValueKind == JsonValueKind.Object)
                                    {
                                        sb.AppendLine("Root keys: " + string.Join(", ", root.EnumerateObject().Select(p => p.Name)));
                                        // Only an object with a posts array gets a count and
                                        // sample; other root objects just list their keys.
                                        if (root.TryGetProperty("posts", out var postsEl) && postsEl.ValueKind == JsonValueKind.Array)
                                        {
                                            sb.AppendLine("Posts array length: " + postsEl.GetArrayLength());
                                            if (postsEl.GetArrayLength() > 0)
                                            {
                                                var first = postsEl[0];
                                                sb.AppendLine("First post keys: " + string.Join(", ", first.EnumerateObject().Select(p => p.Name)));
                                                sb.AppendLine("First post JSON (sample):");
                                                // Raw JSON samples are cut to 800 characters, with
                                                // an ellipsis when cut.
                                                sb.AppendLine(first.GetRawText().Length > 800 ? first.GetRawText().Substring(0, 800) + "..." : first.GetRawText());
                                            }
                                        }
                                    }
                                    else if (root.ValueKind == JsonValueKind.Array)
                                    {
                                        sb.AppendLine("Root is array, length: " + root.GetArrayLength());
                                        if (root.GetArrayLength() > 0)
                                        {
                                            var first = root[0];
                                            // EnumerateObject throws when the first element is not
                                            // an object; the catch below then reports it as a
                                            // parse error and shows the raw start.
                                            sb.AppendLine("First element keys: " + string.Join(", ", first.EnumerateObject().Select(p => p.Name)));
                                            sb.AppendLine("First element JSON (sample):");
                                            var firstRaw = first.GetRawText();
                                            sb.AppendLine(firstRaw.Length > 800 ? firstRaw.Substring(0, 800) + "..." : firstRaw);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    sb.AppendLine("JSON parse error: " + ex.Message);
                                    sb.AppendLine("Raw start (500 chars): " + (raw.Length > 500 ? raw.Substring(0, 500) + "..." : raw));
                                }
                            }
                            else
                            {
                                sb.AppendLine("HTML file. First 400 chars:");
                                sb.AppendLine(raw.Length > 400 ? raw.Substring(0, 400) + "..." : raw);
                            }
                        }
                    }
                    else
                    {
                        sb.AppendLine("No known posts file found (expected one of: " + string.Join(", ", CandidateJsonNames) + " or " + string.Join(", ", CandidateHtmlNames) + ")");
                    }
                }
            }
            catch (Exception ex)
            {
                sb.AppendLine("Error: " + ex.Message);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Output of all three parse entry points. AllPosts holds every post in final order; Albums
        /// holds the same post objects grouped by album name, so edits through either list affect
        /// both. ExtractedMediaFolder is the folder media paths point into, ExtractedFiles lists
        /// file names found there, and MediaMatchLog collects diagnostic lines in the order
        /// written.
        /// </summary>
        public class ParseResult
        {
            public List<ParsedPost> AllPosts { get; set; } = new List<ParsedPost>();
            public List<AlbumGroup> Albums { get; set; } = new List<AlbumGroup>();
            public string ExtractedMediaFolder { get; set; } = string.Empty;
            public List<string> ExtractedFiles { get; set; } = new List<string>();
            public List<string> MediaMatchLog { get; set; } = new List<string>();
        }

        public ParseResult Parse(string zipPath)
        {
            // Search order: scoped JSON, then scoped HTML, then any JSON or HTML anywhere.
            // In-scope media is then extracted to a new temp folder, indexed, and matched while
            // parsing, and posts are grouped into albums. Everything happens inside one open
            // archive because entries can be read only while the ZipArchive is open. Throws when
            // no candidate posts file exists.
            var result = new ParseResult();

            // first open zip to find posts json/html
            using (var zip = ZipFile.OpenRead(zipPath))
            {
                // Prefer layout-specific scopes (Facebook …/posts/, Instagram …/content/, etc.)
                var scopePrefixes = DiscoverAllArchiveScopePrefixes(zip);
                // Scopes are logged first so a later miss or poor match can be read against them.
                foreach (var sp in scopePrefixes)
                    result.MediaMatchLog.Add("Archive scope: " + sp);

                ZipArchiveEntry? entryToRead = null;
                // The first name in CandidateJsonNames that any in-scope entry ends with wins, and
                // for that name the first matching entry in archive order.
                foreach (var candidate in CandidateJsonNames)
                {
                    entryToRead = zip.Entries.FirstOrDefault(e =>
                    {
                        var n = NormalizeEntryPath(e.FullName);
                        if (!n.EndsWith(candidate, StringComparison.OrdinalIgnoreCase))
                            return false;
                        return IsPathUnderAnyScopePrefix(n, scopePrefixes);
                    });
                    if (entryToRead != null) break;
                }

                // Selects the parser later; set only when the chosen entry came from an HTML
                // candidate.
                var foundHtml = false;
                if (entryToRead == null)
                {
                    foreach (var candidate in CandidateHtmlNames)
                    {
                        entryToRead = zip.Entries.FirstOrDefault(e =>
                        {
                            var n = NormalizeEntryPath(e.FullName);
                            if (!n.EndsWith(candidate, StringComparison.OrdinalIgnoreCase))
                                return false;
                            return IsPathUnderAnyScopePrefix(n, scopePrefixes);
                        });
                        if (entryToRead != null)
                        {
                            foundHtml = true;
                            break;
                        }
                    }
                }

                // Some regional exports store posts outside detected …/posts/ paths; retry without scope.
                if (entryToRead == null && scopePrefixes.Count > 0)
                {
                    // With no scopes, the scoped searches already covered the whole archive, hence
                    // the guard above. This pass mixes JSON and HTML names, so foundHtml is
                    // recomputed from the candidate that hit.
                    foreach (var candidate in CandidateJsonNames.Concat(CandidateHtmlNames))
                    {
                        entryToRead = zip.Entries.FirstOrDefault(e =>
                            NormalizeEntryPath(e.FullName).EndsWith(candidate, StringComparison.OrdinalIgnoreCase));
                        if (entryToRead != null)
                        {
                            foundHtml = CandidateHtmlNames.Any(c => string.Equals(c, candidate, StringComparison.OrdinalIgnoreCase));
                            break;
                        }
                    }
                }

                // The error includes up to 200 entry names so the export format can be diagnosed
                // from the message alone.
                if (entryToRead == null)
                {
                    // No posts json/html found — produce a diagnostic listing to help identify the export format
                    var allEntries = zip.Entries.Select(e => e.FullName).Take(200).ToList();
                    var listing = string.Join(Environment.NewLine, allEntries);
                    throw new Exception("Could not find a posts JSON or HTML file in the ZIP. Expected one of: " + string.Join(", ", CandidateJsonNames) + " or " + string.Join(", ", CandidateHtmlNames) + Environment.NewLine + "ZIP contains (sample):" + Environment.NewLine + listing);
                }

                // Extract media files into temp folder (photos_and_videos/, /media/, or images)
                var tempRoot = Path.Combine(Path.GetTempPath(), "FbZipToBluesky", Guid.NewGuid().ToString());
                // Each call gets its own GUID-named folder under the system temp path, so separate
                // runs do not overwrite each other's media. The folder is not deleted here; it is
                // returned as ExtractedMediaFolder.
                Directory.CreateDirectory(tempRoot);
                foreach (var entry in zip.Entries)
                {
                    if (entry.FullName.EndsWith("/")) continue;
                    var n = NormalizeEntryPath(entry.FullName);
                    // Media extraction stays inside the scopes even when the posts file was found
                    // by the unscoped retry.
                    if (!IsPathUnderAnyScopePrefix(n, scopePrefixes))
                        continue;
                    var lower = n.ToLowerInvariant();
                    // Any file under a photos_and_videos/ or /media/ folder is taken whatever its
                    // extension; elsewhere only the listed image and video extensions count.
                    var isMedia = lower.Contains("photos_and_videos/") || lower.Contains("/media/") ||
                                   lower.EndsWith(".jpg") || lower.EndsWith(".jpeg") || lower.EndsWith(".png") ||
                                   lower.EndsWith(".gif") || lower.EndsWith(".mp4") || lower.EndsWith(".mov") ||
                                   lower.EndsWith(".m4v") || lower.EndsWith(".heic") || lower.EndsWith(".webp");
                    if (!isMedia) continue;

                    // Folders are flattened: only the file name is kept, so media from different
                    // folders land side by side.
                    var name = Path.GetFileName(entry.FullName);
                    if (string.IsNullOrWhiteSpace(name)) continue;
                    var target = Path.Combine(tempRoot, name);
                    // ensure unique
                    int counter = 1;
                    var baseName = Path.GetFileNameWithoutExtension(target);
                    var ext = Path.GetExtension(target);
                    while (File.Exists(target))
                    {
                        target = Path.Combine(tempRoot, $"{baseName}_{counter}{ext}");
                        counter++;
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(target)!);
                    // A failed extraction is ignored, so that file is simply absent from the index
                    // built next.
                    try { entry.ExtractToFile(target); } catch { }
                }

                // Build index of extracted files
                var extractedFiles = Directory.Exists(tempRoot)
                    ? Directory.GetFiles(tempRoot).ToList()
                    : new List<string>();
                // Extraction renames clashing files with a _N suffix, but two distinct names can
                // still normalize to the same key (for example after spaces become underscores or
                // other characters are stripped); the first such file keeps the key.
                var extractedIndex = extractedFiles.GroupBy(p => NormalizeFileName(Path.GetFileName(p))).ToDictionary(g => g.Key, g => g.First());
                // The index maps normalized file names to full paths and is what every URI matcher
                // consults. ExtractedFiles keeps only bare names.
                result.ExtractedMediaFolder = tempRoot;
                result.ExtractedFiles = extractedFiles.Select(p => Path.GetFileName(p)).ToList();
                result.MediaMatchLog.Add($"Extracted {result.ExtractedFiles.Count} files to {tempRoot}");

                // The JSON and HTML branches run the same post-processing in the same order:
                // fallback mapping, Instagram split, default texts, album grouping.
                if (!foundHtml)
                {
                    string json;
                    using (var stream = entryToRead.Open())
                    using (var sr = new StreamReader(stream))
                    {
                        json = sr.ReadToEnd();
                    }

                    // Decided by content: JSON holding any post-like Instagram object is parsed as
                    // Instagram, everything else as Facebook. IsInstagramJsonContent returns false
                    // for invalid JSON, so the Facebook parser is the one that then throws the
                    // parse error.
                    var instagram = IsInstagramJsonContent(json);
                    var posts = instagram
                        ? ParseInstagramPostsFromJson(json, extractedIndex, tempRoot, result.MediaMatchLog)
                        : ParsePostsFromJson(json, extractedIndex, result.MediaMatchLog);
                    result.MediaMatchLog.Add(instagram ? "Detected Instagram JSON inside ZIP." : "Detected Facebook JSON inside ZIP.");

                    // fallback: if posts exist but no media matched, attempt sequential mapping
                    if (posts.Count > 0 && extractedFiles.Count > 0)
                    {
                        // The fallback runs only when not a single post got an image or video; one
                        // match anywhere disables it for all posts.
                        var anyMedia = posts.Any(p => (p.ImagePaths?.Count ?? 0) > 0 || (p.VideoPaths?.Count ?? 0) > 0);
                        if (!anyMedia)
                        {
                            result.MediaMatchLog.Add("No media matched by URI scanning. Applying fallback sequential mapping (file order may not match post order).");
                            ApplyFallbackSequentialMapping(posts, extractedFiles, result.MediaMatchLog);
                        }
                    }

                    var preInstaCount = posts.Count;
                    // Only posts whose album name or description mentions Instagram are split.
                    // Fallback mapping can give such a post several files, and this step turns
                    // each file into its own post.
                    posts = NormalizeInstagramOneMediaPerPost(posts, splitAnyMultiMedia: false);
                    if (posts.Count > preInstaCount)
                        result.MediaMatchLog.Add($"Instagram: expanded to {posts.Count} separate post(s) (one image or video each).");

                    foreach (var p in posts)
                    {
                        // A post with no extracted texts gets its trimmed original text as the
                        // only entry, or an empty list when it has none.
                        if (p.ExtractedTexts == null || p.ExtractedTexts.Count == 0)
                        {
                            p.ExtractedTexts = string.IsNullOrWhiteSpace(p.OriginalText)
                                ? new List<string>()
                                : new List<string> { p.OriginalText!.Trim() };
                        }
                    }

                    result.AllPosts = posts;
                    // Groups by AlbumName. Within a group, posts are ordered by timestamp; LINQ
                    // ordering is stable, so ties keep parse order. Index is then rewritten to
                    // each post's position within its album, replacing the list-wide numbering.
                    // Each album takes its description from its earliest post, and albums are
                    // sorted by earliest timestamp.
                    result.Albums = posts.GroupBy(p => p.AlbumName)
                        .Select(g =>
                        {
                            var list = g.OrderBy(p => p.Timestamp).ToList();
                            for (int ii = 0; ii < list.Count; ii++) list[ii].Index = ii;
                            return new AlbumGroup { AlbumName = g.Key, AlbumDescription = list.First().AlbumDescription, Posts = list, Timestamp = list.Min(p => p.Timestamp) };
                        })
                        .OrderBy(a => a.Timestamp)
                        .ToList();
                    result.MediaMatchLog.Add($"Parsed {result.AllPosts.Count} posts; grouped into {result.Albums.Count} albums");
                    return result;
                }
                else
                {
                    // HTML
                    string html;
                    using (var stream = entryToRead.Open())
                    using (var sr = new StreamReader(stream))
                    {
                        html = sr.ReadToEnd();
                    }
                    // For HTML, Instagram is decided by the entry path rather than by the content.
                    var instagramPath = IsInstagramPostsArchivePath(entryToRead.FullName);
                    var posts = instagramPath
                        ? ParseInstagramPostsFromHtml(html, extractedIndex, result.MediaMatchLog)
                        : ParsePostsFromHtml(html, extractedIndex, result.MediaMatchLog);
                    if (instagramPath)
                        result.MediaMatchLog.Add("Detected Instagram HTML export path inside ZIP.");

                    if (posts.Count > 0 && extractedFiles.Count > 0)
                    {
                        var anyMedia = posts.Any(p => (p.ImagePaths?.Count ?? 0) > 0 || (p.VideoPaths?.Count ?? 0) > 0);
                        if (!anyMedia)
                        {
                            result.MediaMatchLog.Add("No media matched by URI scanning. Applying fallback sequential mapping (file order may not match post order).");
                            ApplyFallbackSequentialMapping(posts, extractedFiles, result.MediaMatchLog);
                        }
                    }

                    var preInstaCountHtml = posts.Count;
                    posts = NormalizeInstagramOneMediaPerPost(posts, splitAnyMultiMedia: false);
                    if (posts.Count > preInstaCountHtml)
                        result.MediaMatchLog.Add($"Instagram: expanded to {posts.Count} separate post(s) (one image or video each).");

                    foreach (var p in posts)
                    {
                        if (p.ExtractedTexts == null || p.ExtractedTexts.Count == 0)
                        {
                            p.ExtractedTexts = string.IsNullOrWhiteSpace(p.OriginalText)
                                ? new List<string>()
                                : new List<string> { p.OriginalText!.Trim() };
                        }
                    }

                    result.AllPosts = posts;
                    result.Albums = posts.GroupBy(p => p.AlbumName)
                        .Select(g =>
                        {
                            var list = g.OrderBy(p => p.Timestamp).ToList();
                            for (int ii = 0; ii < list.Count; ii++) list[ii].Index = ii;
                            return new AlbumGroup { AlbumName = g.Key, AlbumDescription = list.First().AlbumDescription, Posts = list, Timestamp = list.Min(p => p.Timestamp) };
                        })
                        .OrderBy(a => a.Timestamp)
                        .ToList();
                    result.MediaMatchLog.Add($"Parsed {result.AllPosts.Count} posts; grouped into {result.Albums.Count} albums");
                    return result;
                }
            }
        }

        /// <summary>Parse and merge posts + media from one or more ZIP exports (order preserved).</summary>
        public ParseResult ParseMultiple(IReadOnlyList<string> zipPaths)
        {
            // Empty input is rejected. A single path goes to Parse, which has its own search order
            // and throws when no posts file exists. With several paths, missing files are skipped
            // without a log line and each archive is opened twice. All archives share one media
            // folder and one index, so a post in one ZIP can match a photo stored in another.
            if (zipPaths == null || zipPaths.Count == 0)
                throw new ArgumentException("At least one ZIP path is required.", nameof(zipPaths));
            if (zipPaths.Count == 1)
                return Parse(zipPaths[0]);

            var result = new ParseResult();
            // Name clashes are resolved across archives too: photo.jpg from the second ZIP becomes
            // photo_1.jpg if the first one already supplied a photo.jpg.
            var tempRoot = Path.Combine(Path.GetTempPath(), "FbZipToBluesky", Guid.NewGuid().ToString());
            Directory.CreateDirectory(tempRoot);

            foreach (var zipPath in zipPaths)
            {
                if (!File.Exists(zipPath)) continue;
                using var zip = ZipFile.OpenRead(zipPath);
                var scopes = DiscoverAllArchiveScopePrefixes(zip);
                foreach (var sp in scopes)
                    result.MediaMatchLog.Add("ZIP " + Path.GetFileName(zipPath) + " — scope: " + sp);

                if (scopes.Count == 0)
                    result.MediaMatchLog.Add("ZIP " + Path.GetFileName(zipPath) + " — no inferred scope; extracting from full archive where media rules match.");

                // Media from every archive is extracted before any posts file is parsed, because
                // matching needs the complete index.
                ExtractMediaFromArchiveToFolder(zip, scopes, tempRoot);
            }

            var extractedFiles = Directory.Exists(tempRoot)
                ? Directory.GetFiles(tempRoot).ToList()
                : new List<string>();
            // Same duplicate-key rule as the single-ZIP path: files from every archive share one
            // folder and one index, and the first file keeps a normalized name that clashes.
            var extractedIndex = extractedFiles.GroupBy(p => NormalizeFileName(Path.GetFileName(p))).ToDictionary(g => g.Key, g => g.First());
            result.ExtractedMediaFolder = tempRoot;
            result.ExtractedFiles = extractedFiles.Select(p => Path.GetFileName(p)).ToList();
            result.MediaMatchLog.Add($"Extracted {result.ExtractedFiles.Count} media files from {zipPaths.Count} ZIP(s)");

            var postsFileTexts = new List<(string Text, bool IsJson, string EntryPath)>();
            // Second pass: keeps the raw text of each posts file chosen by
            // GetPostsEntriesFromArchive, with its type and entry path for the Instagram path
            // test.
            foreach (var zipPath in zipPaths)
            {
                if (!File.Exists(zipPath)) continue;
                using var zip = ZipFile.OpenRead(zipPath);
                var scopes = DiscoverAllArchiveScopePrefixes(zip);
                foreach (var (entry, isJsonFile) in GetPostsEntriesFromArchive(zip, scopes))
                {
                    try
                    {
                        using var stream = entry.Open();
                        using var sr = new StreamReader(stream);
                        var raw = sr.ReadToEnd();
                        // Blank files and files that fail to read are dropped without a log line.
                        if (string.IsNullOrWhiteSpace(raw)) continue;
                        postsFileTexts.Add((raw, isJsonFile, entry.FullName));
                    }
                    catch { }
                }
            }

            // Prefer JSON posts files over HTML ones; preserve a stable merge order.
            var orderedEntries = postsFileTexts
                .OrderByDescending(x => x.IsJson)
                .ThenBy(x => x.IsJson ? 0 : 1)
                .ToList();

            // When any archive supplied JSON, all HTML posts files are ignored; HTML is parsed
            // only when there is no JSON at all.
            bool anyJson = orderedEntries.Any(x => x.IsJson);
            var posts = new List<ParsedPost>();
            // Index runs across all files in merge order; the Instagram split and album grouping
            // renumber it later.
            int idx = 0;
            if (anyJson)
            {
                foreach (var (json, _, _) in orderedEntries.Where(x => x.IsJson))
                {
                    foreach (var p in IsInstagramJsonContent(json)
                                 ? ParseInstagramPostsFromJson(json, extractedIndex, tempRoot, result.MediaMatchLog)
                                 : ParsePostsFromJson(json, extractedIndex, result.MediaMatchLog))
                    {
                        p.Index = idx++;
                        posts.Add(p);
                    }
                }
            }
            else
            {
                foreach (var (html, _, pathForInstaHint) in orderedEntries.Where(x => !x.IsJson))
                {
                    // Each HTML file picks its parser from its own entry path, so Facebook and
                    // Instagram HTML can be mixed.
                    var instaHtml = IsInstagramPostsArchivePath(pathForInstaHint);
                    foreach (var p in instaHtml
                                 ? ParseInstagramPostsFromHtml(html, extractedIndex, result.MediaMatchLog)
                                 : ParsePostsFromHtml(html, extractedIndex, result.MediaMatchLog))
                    {
                        p.Index = idx++;
                        posts.Add(p);
                    }
                }
            }

            // Here zero parsed posts is the failure signal, and the message shows only the first
            // three names of each candidate list.
            if (posts.Count == 0)
            {
                var hint = string.Join(", ", CandidateJsonNames.Take(3)) + " or " + string.Join(", ", CandidateHtmlNames.Take(3));
                throw new Exception("Could not find any posts JSON or HTML in the selected ZIPs. Expected one of: " + hint + " (or numbered variants like your_posts_1.json, your_posts_2.html).");
            }

            if (posts.Count > 0 && extractedFiles.Count > 0)
            {
                var anyMedia = posts.Any(p => (p.ImagePaths?.Count ?? 0) > 0 || (p.VideoPaths?.Count ?? 0) > 0);
                if (!anyMedia)
                {
                    result.MediaMatchLog.Add("No media matched by URI scanning. Applying fallback sequential mapping.");
                    ApplyFallbackSequentialMapping(posts, extractedFiles, result.MediaMatchLog);
                }
            }

            var preInsta = posts.Count;
            posts = NormalizeInstagramOneMediaPerPost(posts, splitAnyMultiMedia: false);
            if (posts.Count > preInsta)
                result.MediaMatchLog.Add($"Instagram: expanded to {posts.Count} separate post(s) (one image or video each).");

            foreach (var p in posts)
            {
                if (p.ExtractedTexts == null || p.ExtractedTexts.Count == 0)
                {
                    p.ExtractedTexts = string.IsNullOrWhiteSpace(p.OriginalText)
                        ? new List<string>()
                        : new List<string> { p.OriginalText!.Trim() };
                }
            }

            result.AllPosts = posts;
            result.Albums = posts.GroupBy(p => p.AlbumName)
                .Select(g =>
                {
                    var list = g.OrderBy(p => p.Timestamp).ToList();
                    for (int ii = 0; ii < list.Count; ii++) list[ii].Index = ii;
                    return new AlbumGroup { AlbumName = g.Key, AlbumDescription = list.First().AlbumDescription, Posts = list, Timestamp = list.Min(p => p.Timestamp) };
                })
                .OrderBy(a => a.Timestamp)
                .ToList();
            // The ZIP count includes paths that were skipped as missing.
            result.MediaMatchLog.Add($"Parsed {result.AllPosts.Count} posts from {zipPaths.Count} ZIP(s); grouped into {result.Albums.Count} albums");
            return result;
        }

        /// <param name="kind">Which Meta JSON shape to use (Facebook vs Instagram posts)</param>
        /// <param name="jsonPath">Path to a posts JSON file (any name)</param>
        /// <param name="mediaFolder">Folder containing media (flat and/or subfolders); files are indexed recursively</param>
        public ParseResult ParseJsonWithMedia(ArchiveJsonKind kind, string jsonPath, string mediaFolder)
        {
            // Parses a posts JSON file that the caller has already classified as Facebook or
            // Instagram. Media comes from a folder indexed recursively by file name and by
            // relative path. Nothing is copied, so media paths point into the given folder. Throws
            // for a missing file or folder and when the JSON yields no posts.
            var result = new ParseResult();
            if (string.IsNullOrWhiteSpace(jsonPath) || !File.Exists(jsonPath))
                throw new FileNotFoundException("JSON file not found.", jsonPath);
            if (string.IsNullOrWhiteSpace(mediaFolder) || !Directory.Exists(mediaFolder))
                throw new DirectoryNotFoundException("Media folder not found: " + mediaFolder);

            var json = File.ReadAllText(jsonPath);
            // Made absolute so relative-path resolution in TryMatchInstagramMedia and its
            // root-prefix test compare like with like.
            var mediaRoot = Path.GetFullPath(mediaFolder);
            var extractedIndex = BuildExtractedIndexFromFolder(mediaRoot);
            var extractedFiles = Directory.Exists(mediaRoot)
                ? Directory.GetFiles(mediaRoot, "*", SearchOption.AllDirectories).ToList()
                : new List<string>();
            result.ExtractedMediaFolder = mediaRoot;
            result.ExtractedFiles = extractedFiles.Select(p => Path.GetFileName(p)).ToList();
            result.MediaMatchLog.Add($"Indexed {extractedFiles.Count} files under {mediaRoot}");

            // The kind argument, not content sniffing, picks the parser here.
            var posts = kind == ArchiveJsonKind.FacebookPosts
                ? ParsePostsFromJson(json, extractedIndex, result.MediaMatchLog)
                : ParseInstagramPostsFromJson(json, extractedIndex, mediaRoot, result.MediaMatchLog);
            if (posts.Count == 0)
                throw new Exception(kind == ArchiveJsonKind.FacebookPosts
                    ? "No posts found in JSON. Use a Facebook export posts file (root array or { \"posts\": [...] })."
                    : "No posts found in JSON. Use an Instagram export posts file (e.g. posts_1.json under your_instagram_activity).");

            // extractedFiles spans every subfolder, so fallback mapping can assign files from
            // anywhere under the media root.
            if (posts.Count > 0 && extractedFiles.Count > 0)
            {
                var anyMedia = posts.Any(p => (p.ImagePaths?.Count ?? 0) > 0 || (p.VideoPaths?.Count ?? 0) > 0);
                if (!anyMedia)
                {
                    result.MediaMatchLog.Add("No media matched by URI scanning. Applying fallback sequential mapping.");
                    ApplyFallbackSequentialMapping(posts, extractedFiles, result.MediaMatchLog);
                }
            }

            // splitAnyMultiMedia is true, so every Instagram post with two or more media is split
            // whatever its album name; Facebook posts are left whole.
            if (kind == ArchiveJsonKind.InstagramPosts)
            {
                var preInsta = posts.Count;
                posts = NormalizeInstagramOneMediaPerPost(posts, splitAnyMultiMedia: true);
                if (posts.Count > preInsta)
                    result.MediaMatchLog.Add($"Instagram: expanded to {posts.Count} separate post(s) (one image or video each).");
            }

            foreach (var p in posts)
            {
                if (p.ExtractedTexts == null || p.ExtractedTexts.Count == 0)
                {
                    p.ExtractedTexts = string.IsNullOrWhiteSpace(p.OriginalText)
                        ? new List<string>()
                        : new List<string> { p.OriginalText!.Trim() };
                }
            }

            result.AllPosts = posts;
            result.Albums = posts.GroupBy(p => p.AlbumName)
                .Select(g =>
                {
                    var list = g.OrderBy(p => p.Timestamp).ToList();
                    for (int ii = 0; ii < list.Count; ii++) list[ii].Index = ii;
                    return new AlbumGroup { AlbumName = g.Key, AlbumDescription = list.First().AlbumDescription, Posts = list, Timestamp = list.Min(p => p.Timestamp) };
                })
                .OrderBy(a => a.Timestamp)
                .ToList();
            result.MediaMatchLog.Add($"Parsed {result.AllPosts.Count} posts from JSON; grouped into {result.Albums.Count} albums");
            return result;
        }

        /// <summary>
        /// Registers each file under two keys in one case-insensitive dictionary: its normalized
        /// file name and its normalized path relative to the root. For root/photos/2019/Foo Bar.JPG
        /// these are "foo_bar.jpg" and "photos/2019/foobar.jpg": NormalizeFileName turns spaces
        /// into underscores while NormalizeRelativePathKey drops them. When two files share a key,
        /// the first enumerated keeps it. A missing or blank root gives an empty index.
        /// </summary>
        private static Dictionary<string, string> BuildExtractedIndexFromFolder(string mediaFolder)
        {
            var dict = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (string.IsNullOrWhiteSpace(mediaFolder) || !Directory.Exists(mediaFolder))
                return dict;
            var rootFull = Path.GetFullPath(mediaFolder);
            foreach (var file in Directory.GetFiles(rootFull, "*", SearchOption.AllDirectories))
            {
                var fileName = NormalizeFileName(Path.GetFileName(file));
                if (!string.IsNullOrEmpty(fileName) && !dict.ContainsKey(fileName))
                    dict[fileName] = file;
                try
                {
                    // A relative path that cannot be computed costs only the second key; the
                    // file-name key is already stored.
                    var rel = Path.GetRelativePath(rootFull, file);
                    var relKey = NormalizeRelativePathKey(rel);
                    if (!string.IsNullOrEmpty(relKey) && !dict.ContainsKey(relKey))
                        dict[relKey] = file;
                }
                catch { }
            }

            return dict;
        }

        /// <summary>Normalized relative path from media root (forward slashes), e.g. photos/2019/foo.jpg</summary>
        private static string NormalizeRelativePathKey(string? relativePath)
        {
            // Lowercases, turns backslashes into slashes, and removes every character outside a-z,
            // 0-9, slash, dot, underscore and hyphen. Spaces and parentheses therefore vanish
            // rather than becoming underscores.
            if (string.IsNullOrWhiteSpace(relativePath))
                return string.Empty;

            var normalized = relativePath.Replace('\\', '/').Trim().ToLowerInvariant();
            normalized = Regex.Replace(normalized, @"[^a-z0-9/._\-]", "");
            return normalized;
        }

        /// <summary>
        /// Splits Instagram exports that put multiple media on one post into separate <see cref="ParsedPost"/> rows
        /// (one image or one video per BlueSky submission). Optionally splits any post with 2+ media (e.g. ZIP imports).
        /// </summary>
        private static List<ParsedPost> NormalizeInstagramOneMediaPerPost(List<ParsedPost> posts, bool splitAnyMultiMedia = false)
        {
            // A post not treated as Instagram, or holding at most one media file, is kept as the
            // same object. Otherwise it is replaced by one clone per file, images first and then
            // videos, so the interleaving of the two kinds is not kept. Null entries are dropped.
            // Example: an Instagram post with two images and a video at time T becomes posts at T,
            // T+1s and T+2s, only the first with the caption.
            var result = new List<ParsedPost>();
            foreach (var p in posts)
            {
                if (p == null) continue;
                // With splitAnyMultiMedia false, a substring test decides: an album name or
                // description containing Instagram in any case qualifies, including a Facebook
                // title that mentions it.
                var instagram = splitAnyMultiMedia
                    || (p.AlbumName ?? "").IndexOf("Instagram", StringComparison.OrdinalIgnoreCase) >= 0
                    || (p.AlbumDescription ?? "").IndexOf("Instagram", StringComparison.OrdinalIgnoreCase) >= 0;
                var images = p.ImagePaths ?? new List<string>();
                var videos = p.VideoPaths ?? new List<string>();
                var mediaCount = images.Count + videos.Count;
                if (!instagram || mediaCount <= 1)
                {
                    result.Add(p);
                    continue;
                }

                var caption = p.OriginalText ?? string.Empty;
                var baseTs = p.Timestamp;
                // One counter, shared by the image and video loops and passed by ref, so
                // timestamps and the caption slot continue across both loops.
                int mi = 0;
                foreach (var img in images)
                    result.Add(CloneInstagramMediaSlice(p, img, isImage: true, caption, baseTs, ref mi));
                foreach (var vid in videos)
                    result.Add(CloneInstagramMediaSlice(p, vid, isImage: false, caption, baseTs, ref mi));
            }

            // Renumbered over the whole output, so clones and untouched posts form one sequence.
            for (int i = 0; i < result.Count; i++)
                result[i].Index = i;
            return result;
        }

        /// <summary>
        /// Builds one slice of a split post. Only slice 0 keeps the caption and extracted texts,
        /// and each slice is mediaIndex seconds after the base time. Lists and metadata are copied
        /// into new collections, so slices share none with the source or with each other. Upload
        /// flags and hashtags go to every slice, and mediaIndex is incremented for the next call.
        /// </summary>
        private static ParsedPost CloneInstagramMediaSlice(ParsedPost p, string path, bool isImage, string caption, DateTime baseTs, ref int mediaIndex)
        {
            var c = new ParsedPost
            {
                OriginalText = mediaIndex == 0 ? caption : string.Empty,
                Timestamp = baseTs.AddSeconds(mediaIndex),
                AlbumName = p.AlbumName,
                AlbumDescription = p.AlbumDescription,
                ExtractedTexts = mediaIndex == 0 && p.ExtractedTexts is { Count: > 0 }
                    ? new List<string>(p.ExtractedTexts)
                    : new List<string>(),
                ImagePaths = isImage ? new List<string> { path } : new List<string>(),
                VideoPaths = isImage ? new List<string>() : new List<string> { path },
                AppliedHashtags = new List<string>(p.AppliedHashtags ?? new List<string>()),
                IncludePostInUpload = p.IncludePostInUpload,
                PostedToBluesky = p.PostedToBluesky,
                IncludeFirstImageInRoot = p.IncludeFirstImageInRoot,
                Metadata = new Dictionary<string, string>(p.Metadata ?? new Dictionary<string, string>())
            };
            mediaIndex++;
            return c;
        }

        /// <summary>
        /// Finds post objects wherever they sit in the document and emits one ParsedPost per media
        /// URI, or one text-only post when an item has no media. All go into the "Instagram" album,
        /// which also lets NormalizeInstagramOneMediaPerPost split them later. Non-object rows are
        /// skipped, and a URI that matches nothing still yields a post, just without media.
        /// </summary>
        private static List<ParsedPost> ParseInstagramPostsFromJson(string json, Dictionary<string, string> extractedIndex, string mediaRoot, List<string> log)
        {
            var result = new List<ParsedPost>();
            using var doc = JsonDocument.Parse(json);
            var posts = ResolveInstagramPostElements(doc.RootElement);
            int idx = 0;
            foreach (var item in posts)
            {
                if (item.ValueKind != JsonValueKind.Object) continue;
                var caption = GetInstagramCaption(item);
                var ts = GetInstagramTimestamp(item);
                var mediaUris = CollectInstagramMediaUrisOrdered(item);
                if (mediaUris.Count == 0)
                {
                    var p0 = new ParsedPost
                    {
                        OriginalText = caption,
                        Timestamp = ts,
                        AlbumName = "Instagram",
                        AlbumDescription = "Imported from Instagram export"
                    };
                    p0.Index = idx++;
                    result.Add(p0);
                    continue;
                }

                // Carousel items become consecutive posts one second apart: three URIs at time T
                // give T, T+1s and T+2s, with the caption on the first only.
                for (int mi = 0; mi < mediaUris.Count; mi++)
                {
                    var p = new ParsedPost
                    {
                        OriginalText = mi == 0 ? caption : string.Empty,
                        Timestamp = ts.AddSeconds(mi),
                        AlbumName = "Instagram",
                        AlbumDescription = "Imported from Instagram export"
                    };
                    TryMatchInstagramMedia(mediaUris[mi], extractedIndex, mediaRoot, p, log);
                    p.Index = idx++;
                    result.Add(p);
                }
            }

            return result;
        }

        /// <summary>Walks <c>media</c> array (and nested structures) in document order; dedupes (string order / carousel).</summary>
        private static List<string> CollectInstagramMediaUrisOrdered(JsonElement item)
        {
            // First pass: each entry of a non-empty media array contributes either its own string
            // or the first non-blank of uri, path, media_path and file. An entry with none of
            // these is scanned recursively. If the array yields nothing, the whole item is scanned
            // instead. Duplicates are dropped ignoring case, and each URI keeps its first
            // position.
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var list = new List<string>();

            if (item.ValueKind == JsonValueKind.Object
                && item.TryGetProperty("media", out var media)
                && media.ValueKind == JsonValueKind.Array
                && media.GetArrayLength() > 0)
            {
                foreach (var m in media.EnumerateArray())
                {
                    if (m.ValueKind == JsonValueKind.String)
                    {
                        AddInstagramMediaPath(m.GetString() ?? string.Empty, seen, list);
                        continue;
                    }

                    if (m.ValueKind == JsonValueKind.Object)
                    {
                        var added = false;
                        foreach (var key in new[] { "uri", "path", "media_path", "file" })
                        {
                            if (m.TryGetProperty(key, out var s) && s.ValueKind == JsonValueKind.String)
                            {
                                var t = s.GetString();
                                if (!string.IsNullOrWhiteSpace(t))
                                {
                                    AddInstagramMediaPath(t, seen, list);
                                    added = true;
                                    break;
                                }
                            }
                        }

                        if (!added)
                            CollectInstagramMediaUrisRecursive(m, 0, list, seen);
                    }
                }

                if (list.Count > 0)
                    return list;
                list.Clear();
                seen.Clear();
            }

            // Reached when there is no usable media array or it produced nothing.
            CollectInstagramMediaUrisRecursive(item, 0, list, seen);
            return list;
        }

        /// <summary>
        /// Accepts any non-blank string except data: URIs, without the extension test that the
        /// recursive scan applies. The value is trimmed before the duplicate test, so " a.jpg" and
        /// "a.jpg" count as one.
        /// </summary>
        private static void AddInstagramMediaPath(string uri, HashSet<string> seen, List<string> list)
        {
            if (string.IsNullOrWhiteSpace(uri)) return;
            uri = uri.Trim();
            if (uri.StartsWith("data:", StringComparison.OrdinalIgnoreCase)) return;
            if (!seen.Add(uri)) return;
            list.Add(uri);
        }

        private static void CollectInstagramMediaUrisRecursive(JsonElement el, int depth, List<string> list, HashSet<string> seen)
        {
            // Depth-first walk: elements nested deeper than 24 levels are ignored. Only string
            // properties named uri, in any case, are candidates, and every other property is
            // descended into.
            if (depth > 24) return;
            switch (el.ValueKind)
            {
                case JsonValueKind.Object:
                    foreach (var prop in el.EnumerateObject())
                    {
                        if (prop.Name.Equals("uri", StringComparison.OrdinalIgnoreCase) && prop.Value.ValueKind == JsonValueKind.String)
                        {
                            var u = prop.Value.GetString();
                            if (string.IsNullOrWhiteSpace(u)) continue;
                            TryAdd(u);
                            continue;
                        }

                        CollectInstagramMediaUrisRecursive(prop.Value, depth + 1, list, seen);
                    }

                    break;
                case JsonValueKind.Array:
                    foreach (var child in el.EnumerateArray())
                        CollectInstagramMediaUrisRecursive(child, depth + 1, list, seen);
                    break;
            }

            void TryAdd(string u)
            {
                // A candidate is kept if it has a media extension or contains "media" anywhere, so
                // "media/posts/x" passes without an extension.
                if (!IsLikelyMediaUri(u) && u.IndexOf("media", StringComparison.OrdinalIgnoreCase) < 0)
                    return;
                if (!seen.Add(u)) return;
                list.Add(u);
            }
        }

        /// <summary>
        /// Many Instagram exports nest rows as { "string_map_data": { ... }, "media": [...] } or wrap under content/posts.
        /// </summary>
        private static List<JsonElement> ResolveInstagramPostElements(JsonElement root)
        {
            // Searches depth-first and returns the first non-empty list it finds. An array whose
            // first element looks like a post is taken whole; otherwise only its post-like
            // elements are kept, and if there are none each child is searched. An object is
            // checked under posts, content and items, then under every property in document order.
            // Scalars give an empty list.
            var list = new List<JsonElement>();

            void TryAddArray(JsonElement arr)
            {
                if (arr.ValueKind != JsonValueKind.Array || arr.GetArrayLength() == 0)
                    return;
                var first = arr[0];
                if (first.ValueKind == JsonValueKind.Object && LooksLikeInstagramPostObject(first))
                {
                    // Taking the whole array on the strength of its first element also takes any
                    // non-object rows; ParseInstagramPostsFromJson skips those.
                    foreach (var e in arr.EnumerateArray())
                        list.Add(e);
                    return;
                }

                foreach (var e in arr.EnumerateArray())
                {
                    if (e.ValueKind == JsonValueKind.Object && LooksLikeInstagramPostObject(e))
                        list.Add(e);
                }
            }

            if (root.ValueKind == JsonValueKind.Array)
            {
                TryAddArray(root);
                if (list.Count > 0) return list;
                foreach (var child in root.EnumerateArray())
                {
                    var sub = ResolveInstagramPostElements(child);
                    if (sub.Count > 0) return sub;
                }

                return list;
            }

            TryAddArray(root);
            if (list.Count > 0) return list;

            if (root.ValueKind == JsonValueKind.Object)
            {
                foreach (var key in new[] { "posts", "content", "items" })
                {
                    if (root.TryGetProperty(key, out var e))
                        TryAddArray(e);
                    if (list.Count > 0) return list;
                }

                foreach (var prop in root.EnumerateObject())
                {
                    var sub = ResolveInstagramPostElements(prop.Value);
                    if (sub.Count > 0) return sub;
                }
            }

            return list;
        }

        /// <summary>
        /// Instagram rows often omit <c>post</c>; use <c>media</c> or <c>creation_timestamp</c>. A
        /// title alone does not count, since Facebook posts carry one too.
        /// </summary>
        private static bool LooksLikeInstagramPostObject(JsonElement el)
        {
            if (el.ValueKind != JsonValueKind.Object) return false;
            if (el.TryGetProperty("media", out var m) && m.ValueKind == JsonValueKind.Array && m.GetArrayLength() > 0)
                return true;
            // Presence alone is enough: creation_timestamp of any JSON kind, even null, qualifies.
            if (el.TryGetProperty("creation_timestamp", out _))
                return true;
            return false;
        }

        private static bool IsInstagramJsonContent(string json)
        {
            // The text is parsed here and again by whichever parser is then chosen. Blank or
            // invalid JSON gives false.
            if (string.IsNullOrWhiteSpace(json)) return false;
            try
            {
                using var doc = JsonDocument.Parse(json);
                // Any JSON holding post-like objects (a non-empty media array or
                // creation_timestamp) counts as Instagram.
                return ResolveInstagramPostElements(doc.RootElement).Count > 0;
            }
            catch
            {
                return false;
            }
        }

        private static string GetInstagramCaption(JsonElement item)
        {
            // Returns the first non-blank string among title, caption and text, trimmed and with
            // &#039; decoded; non-string values are passed over. Returns an empty string when none
            // qualifies.
            foreach (var key in new[] { "title", "caption", "text" })
            {
                if (item.TryGetProperty(key, out var p) && p.ValueKind == JsonValueKind.String)
                {
                    var v = p.GetString();
                    if (!string.IsNullOrWhiteSpace(v))
                        return DecodeFacebookApostrophe(v.Trim());
                }
            }

            return string.Empty;
        }

        private static DateTime GetInstagramTimestamp(JsonElement item)
        {
            // Only integer seconds count: a key holding a string or a fractional number is skipped
            // and the next key is tried. With no usable key, or a value outside DateTimeOffset's
            // range, the post gets the current local time.
            foreach (var key in new[] { "creation_timestamp", "timestamp", "device_timestamp", "taken_at" })
            {
                if (item.TryGetProperty(key, out var p) && p.ValueKind == JsonValueKind.Number && p.TryGetInt64(out var unix))
                    return UnixToDateTimeSafe(unix);
            }

            return DateTime.Now;
        }

        private static void TryMatchInstagramMedia(string uri, Dictionary<string, string> extractedIndex, string mediaRoot, ParsedPost post, List<string> log)
        {
            // Resolves a URI in stages. An http(s) URL goes straight to file-name matching.
            // Otherwise the URI is tried as a real file under mediaRoot, then as a relative-path
            // key in the index, and finally by file-name matching. The first hit adds one file and
            // returns: an image extension sends it to ImagePaths, anything else to VideoPaths.
            if (string.IsNullOrWhiteSpace(uri)) return;

            if (uri.StartsWith("http://", StringComparison.OrdinalIgnoreCase)
                || uri.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                TryMatchAndAddMedia(uri, extractedIndex, post, log);
                return;
            }

            // Leading separators are removed so Path.Combine treats the URI as relative rather
            // than rooted.
            var rel = uri.Replace('/', Path.DirectorySeparatorChar).Trim();
            while (rel.StartsWith(Path.DirectorySeparatorChar))
                rel = rel.TrimStart(Path.DirectorySeparatorChar);

            var rootFull = Path.GetFullPath(mediaRoot);
            var segments = rel.Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries);
            // Drops up to five leading folders, one at a time, until a file exists.
            // "your_instagram_activity/media/posts/202101/a.jpg" is tried whole, then as
            // "media/posts/202101/a.jpg", "posts/202101/a.jpg" and so on, so the media folder may
            // have been chosen at any of those levels.
            for (int skip = 0; skip < Math.Min(6, segments.Length); skip++)
            {
                var tail = string.Join(Path.DirectorySeparatorChar.ToString(), segments.Skip(skip));
                var full = Path.GetFullPath(Path.Combine(rootFull, tail));
                // GetFullPath collapses .. segments, so a candidate that resolves outside the
                // media root is skipped.
                if (!full.StartsWith(rootFull, StringComparison.OrdinalIgnoreCase)) continue;
                if (!File.Exists(full)) continue;
                log.Add("Instagram media resolved: " + full);
                if (IsImageFile(full)) post.ImagePaths.Add(full);
                else post.VideoPaths.Add(full);
                return;
            }

            // A ZIP index holds only file-name keys, which contain no slash, so there this lookup
            // can hit only for a URI with no folder part. A folder index also has relative-path
            // keys.
            var norm = NormalizeRelativePathKey(rel);
            if (!string.IsNullOrEmpty(norm) && extractedIndex.TryGetValue(norm, out var existing))
            {
                log.Add("Instagram relative-key match -> " + existing);
                if (IsImageFile(existing)) post.ImagePaths.Add(existing);
                else post.VideoPaths.Add(existing);
                return;
            }

            TryMatchAndAddMedia(uri, extractedIndex, post, log);
        }

        private static void ExtractMediaFromArchiveToFolder(ZipArchive zip, IReadOnlyList<string> scopePrefixes, string tempRoot)
        {
            // Applies Parse's media rules and flattening, writing into a folder that may already
            // hold files from earlier archives. The rename counter therefore resolves clashes
            // across archives, and entries that fail to extract are skipped.
            foreach (var entry in zip.Entries)
            {
                if (entry.FullName.EndsWith("/")) continue;
                var n = NormalizeEntryPath(entry.FullName);
                if (!IsPathUnderAnyScopePrefix(n, scopePrefixes))
                    continue;
                var lower = n.ToLowerInvariant();
                var isMedia = lower.Contains("photos_and_videos/") || lower.Contains("/media/") ||
                               lower.EndsWith(".jpg") || lower.EndsWith(".jpeg") || lower.EndsWith(".png") ||
                               lower.EndsWith(".gif") || lower.EndsWith(".mp4") || lower.EndsWith(".mov") ||
                               lower.EndsWith(".m4v") || lower.EndsWith(".heic") || lower.EndsWith(".webp");
                if (!isMedia) continue;
                var name = Path.GetFileName(entry.FullName);
                if (string.IsNullOrWhiteSpace(name)) continue;
                var target = Path.Combine(tempRoot, name);
                int counter = 1;
                var baseName = Path.GetFileNameWithoutExtension(target);
                var ext = Path.GetExtension(target);
                while (File.Exists(target))
                {
                    target = Path.Combine(tempRoot, $"{baseName}_{counter}{ext}");
                    counter++;
                }

                Directory.CreateDirectory(Path.GetDirectoryName(target)!);
                try { entry.ExtractToFile(target); } catch { }
            }
        }

        /// <summary>
        /// Collects JSON/HTML entries to merge. If a file is under a detected …/posts/ folder, only those paths are used
        /// (avoids old HTML elsewhere in the ZIP). Otherwise all candidate files anywhere in the archive are used (diagnostic mode).
        /// </summary>
        private static List<(ZipArchiveEntry entry, bool isJsonFile)> GetPostsEntriesFromArchive(
            ZipArchive zip,
            IReadOnlyList<string> scopePrefixes)
        {
            // Unlike Parse, which keeps one file, this keeps every candidate name that matches, so
            // numbered parts like your_posts_1.json and your_posts_2.json are merged. For each
            // name, only the first matching entry in archive order is taken. HTML is gathered only
            // when no in-scope JSON exists, and the unscoped pass runs only when neither exists.
            var list = new List<(ZipArchiveEntry, bool)>();

            foreach (var candidate in CandidateJsonNames)
            {
                var entry = zip.Entries.FirstOrDefault(e =>
                {
                    var n = NormalizeEntryPath(e.FullName);
                    if (!n.EndsWith(candidate, StringComparison.OrdinalIgnoreCase))
                        return false;
                    return IsPathUnderAnyScopePrefix(n, scopePrefixes);
                });
                // One entry can end with several candidate names ("your_posts_1.json" also ends
                // in "posts_1.json"), so it is added once.
                if (entry != null && !list.Any(x => x.Item1.FullName == entry.FullName))
                    list.Add((entry, true));
            }

            if (list.Count == 0)
            {
                foreach (var candidate in CandidateHtmlNames)
                {
                    var entry = zip.Entries.FirstOrDefault(e =>
                    {
                        var n = NormalizeEntryPath(e.FullName);
                        if (!n.EndsWith(candidate, StringComparison.OrdinalIgnoreCase))
                            return false;
                        return IsPathUnderAnyScopePrefix(n, scopePrefixes);
                    });
                    if (entry != null && !list.Any(x => x.Item1.FullName == entry.FullName))
                        list.Add((entry, false));
                }
            }

            // Fallback when scope inference failed (e.g. unusual zip roots): still collect by name pattern anywhere.
            if (list.Count == 0)
            {
                // Mixed pass: each entry's JSON flag comes from the list its matching candidate
                // belongs to.
                foreach (var candidate in CandidateJsonNames.Concat(CandidateHtmlNames))
                {
                    var entry = zip.Entries.FirstOrDefault(e =>
                        NormalizeEntryPath(e.FullName).EndsWith(candidate, StringComparison.OrdinalIgnoreCase));
                    if (entry != null && !list.Any(x => x.Item1.FullName == entry.FullName))
                        list.Add((entry, CandidateJsonNames.Any(c => string.Equals(c, candidate, StringComparison.OrdinalIgnoreCase))));
                }
            }

            return list;
        }

        private static List<ParsedPost> ParsePostsFromJson(string json, Dictionary<string, string> extractedIndex, List<string> log)
        {
            // Expects a root array or an object with a posts array; any other shape returns an
            // empty list, which Parse passes through and ParseJsonWithMedia turns into an error.
            // Each item is read twice: typed for timestamp, title and attachments, and raw for
            // text and description, so unusual text layouts still yield something.
            var result = new List<ParsedPost>();
            using (var doc = JsonDocument.Parse(json))
            {
                var root = doc.RootElement;
                JsonElement postsArray = default;
                if (root.ValueKind == JsonValueKind.Array)
                {
                    postsArray = root;
                }
                else if (root.TryGetProperty("posts", out var p) && p.ValueKind == JsonValueKind.Array)
                {
                    postsArray = p;
                }

                int idx = 0;
                if (postsArray.ValueKind != JsonValueKind.Array)
                    return result;
                foreach (var item in postsArray.EnumerateArray())
                {
                    FacebookPostJson? post = null;
                    try
                    {
                        // first attempt: strongly typed deserialization
                        post = JsonSerializer.Deserialize<FacebookPostJson>(item.GetRawText(), PostJsonOptions);
                    }
                    catch { }

                    // If deserialization failed entirely, fall back to an empty object and
                    // rely on resilient extraction from the raw JSON element.
                    if (post == null)
                        post = new FacebookPostJson();

                    var pm = new ParsedPost();
                    pm.OriginalText = ExtractPostTextFromJsonElement(item) ?? DecodeFacebookApostrophe(post.Data?.FirstOrDefault()?.PostText ?? "");
                    // A missing timestamp stays 0 and becomes the Unix epoch in local time. If the
                    // typed read failed, the timestamp, title and attachments are all lost for
                    // that item.
                    pm.Timestamp = UnixToDateTimeSafe(post.Timestamp);
                    // The title doubles as the album name, so posts with the same title are
                    // grouped together, and untitled posts share one album.
                    pm.AlbumName = post.Title ?? "Untitled Album";
                    pm.AlbumDescription = ExtractDescriptionFromJsonElement(item) ?? DecodeFacebookApostrophe(post.Data?.FirstOrDefault()?.Description ?? "");

                    // collect media from attachments -> look for uri strings recursively
                    if (post.Attachments != null)
                    {
                        foreach (var att in post.Attachments)
                        {
                            // Media comes from attachments only; every URI found anywhere inside
                            // an attachment is tried against the index.
                            var found = ExtractUrisFromAttachment(att);
                            foreach (var uri in found)
                                TryMatchAndAddMedia(uri, extractedIndex, pm, log);
                        }
                    }

                    pm.Index = idx++;
                    result.Add(pm);
                }
            }
            return result;
        }

        private static List<ParsedPost> ParsePostsFromHtml(string html, Dictionary<string, string> extractedIndex, List<string> log)
        {
            // Produces one post per HTML block, all in a single album. Blocks carry no parsed
            // time, so each post gets the current time when built; stable ordering then keeps
            // block order within the album. When no blocks are found, the whole document becomes
            // one post holding every media URI in it.
            var posts = new List<ParsedPost>();
            var postBlocks = SplitHtmlIntoPostBlocks(html);
            int idx = 0;
            foreach (var block in postBlocks)
            {
                var pm = new ParsedPost();
                pm.OriginalText = StripHtmlForPreview(block);
                pm.Timestamp = DateTime.Now;
                pm.AlbumName = "Imported Posts (HTML)";
                pm.AlbumDescription = "Imported from HTML export";
                var uris = ExtractMediaUrisFromHtml(block);
                foreach (var u in uris)
                    TryMatchAndAddMedia(u, extractedIndex, pm, log);
                pm.Index = idx++;
                posts.Add(pm);
            }

            if (posts.Count == 0)
            {
                // if no posts found, create an empty post to hold media found in entire html
                var pm = new ParsedPost();
                pm.OriginalText = StripHtmlForPreview(html);
                pm.Timestamp = DateTime.Now;
                pm.AlbumName = "Imported Posts (HTML)";
                pm.AlbumDescription = "Imported from HTML export";
                var uris = ExtractMediaUrisFromHtml(html);
                foreach (var u in uris)
                    TryMatchAndAddMedia(u, extractedIndex, pm, log);
                pm.Index = 0;
                posts.Add(pm);
            }

            return posts;
        }

        /// <summary>Splits Instagram HTML so each block holds roughly one post (newer or atypical layouts).</summary>
        private static List<ParsedPost> ParseInstagramPostsFromHtml(string html, Dictionary<string, string> extractedIndex, List<string> log)
        {
            // Follows the Instagram JSON parser: one post per media URI in a block, one second
            // apart with the caption on the first only, or one text-only post for a block without
            // media. Timestamps come from the block's first datetime attribute. When the blocks
            // yield nothing, the whole document is handled as a single block.
            var result = new List<ParsedPost>();
            var blocks = SplitHtmlIntoInstagramPostBlocks(html);
            int idx = 0;
            foreach (var block in blocks)
            {
                // The caption is the block's whole text with tags removed, so visible labels
                // inside the block become part of it.
                var caption = StripHtmlForPreview(block);
                var ts = TryParseTimestampFromHtmlBlock(block);
                var uris = ExtractMediaUrisFromHtml(block);
                if (uris.Count == 0)
                {
                    result.Add(new ParsedPost
                    {
                        OriginalText = caption,
                        Timestamp = ts,
                        AlbumName = "Instagram",
                        AlbumDescription = "Imported from Instagram HTML export",
                        Index = idx++
                    });
                    continue;
                }

                // Classic exports repeat caption across many blocks; split into one BlueSky post per media image/video.
                for (int i = 0; i < uris.Count; i++)
                {
                    var p = new ParsedPost
                    {
                        OriginalText = i == 0 ? caption : string.Empty,
                        Timestamp = ts.AddSeconds(i),
                        AlbumName = "Instagram",
                        AlbumDescription = "Imported from Instagram HTML export"
                    };
                    TryMatchAndAddMedia(uris[i], extractedIndex, p, log);
                    p.Index = idx++;
                    result.Add(p);
                }
            }

            if (result.Count == 0)
            {
                var caption = StripHtmlForPreview(html);
                var ts = TryParseTimestampFromHtmlBlock(html);
                var uris = ExtractMediaUrisFromHtml(html);
                if (uris.Count == 0)
                {
                    result.Add(new ParsedPost
                    {
                        OriginalText = caption,
                        Timestamp = ts,
                        AlbumName = "Instagram",
                        AlbumDescription = "Imported from Instagram HTML export",
                        Index = 0
                    });
                }
                else
                {
                    for (int i = 0; i < uris.Count; i++)
                    {
                        var p = new ParsedPost
                        {
                            OriginalText = i == 0 ? caption : string.Empty,
                            Timestamp = ts.AddSeconds(i),
                            AlbumName = "Instagram",
                            AlbumDescription = "Imported from Instagram HTML export"
                        };
                        TryMatchAndAddMedia(uris[i], extractedIndex, p, log);
                        p.Index = idx++;
                        result.Add(p);
                    }
                }
            }

            return result;
        }

        /// <summary>Finds per-post HTML fragments (articles, time-stamped sections or post container divs).</summary>
        private static List<string> SplitHtmlIntoInstagramPostBlocks(string html)
        {
            // Tries three layouts in order and returns the first that produces blocks: article
            // elements, text following time tags that carry a datetime attribute, and divs with
            // certain class patterns. If none produces blocks, it defers to
            // SplitHtmlIntoPostBlocks.
            var blocks = new List<string>();
            if (string.IsNullOrWhiteSpace(html)) return blocks;

            var articleMatches = Regex.Matches(html, @"<article\b[^>]*>(.*?)</article>",
                RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (articleMatches.Count > 0)
            {
                foreach (Match m in articleMatches)
                    blocks.Add(m.Groups[1].Value);
                return blocks;
            }

            // Regex.Split removes each time tag. Because the pattern has a capturing group, each
            // captured datetime value also appears as its own element, so one tag already yields
            // three elements; hence the test for more than two.
            var parts = Regex.Split(html, @"<time\b[^>]*\bdatetime\s*=\s*[""'](?<dt>[^""']+)[""'][^>]*>",
                RegexOptions.IgnoreCase);
            if (parts.Length > 2)
            {
                // Element 0 is the text before the first tag and is skipped. The 40-character
                // minimum drops short pieces such as the captured datetime strings.
                for (int i = 1; i < parts.Length; i++)
                {
                    var body = parts[i];
                    if (body.Length > 40)
                        blocks.Add(body);
                }

                if (blocks.Count > 0)
                    return blocks;
            }

            // The lazy match ends at the first closing div, so with nested divs a block holds only
            // the text up to the first inner </div>. Blocks of 80 characters or fewer are ignored.
            var igDivMatches = Regex.Matches(html,
                @"<div\b[^>]*class\s*=\s*[""'][^""']*(?:_a[a-z0-9]{2,}|PhotoGrid|x1[a-z0-9]{6,})[^""']*[""'][^>]*>(.*?)</div>",
                RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (igDivMatches.Count > 0)
            {
                foreach (Match m in igDivMatches)
                {
                    var inner = m.Groups[1].Value;
                    if (inner.Length > 80)
                        blocks.Add(inner);
                }

                if (blocks.Count > 0)
                    return blocks;
            }

            return SplitHtmlIntoPostBlocks(html);
        }

        private static DateTime TryParseTimestampFromHtmlBlock(string block)
        {
            // Uses the first datetime attribute in the block. DateTime.TryParse follows the
            // current culture; a value it rejects is retried as DateTimeOffset and converted to
            // local time. A missing attribute or an unparsable value gives the current time.
            if (string.IsNullOrWhiteSpace(block)) return DateTime.Now;
            var m = Regex.Match(block, @"datetime\s*=\s*[""'](?<dt>[^""']+)[""']", RegexOptions.IgnoreCase);
            if (!m.Success) return DateTime.Now;
            var s = m.Groups["dt"].Value.Trim();
            if (DateTime.TryParse(s, out var dt)) return dt;
            if (DateTimeOffset.TryParse(s, out var dto)) return dto.LocalDateTime;
            return DateTime.Now;
        }

        // Apply simple fallback sequential mapping by ordering files by numeric tokens (e.g. DSC_0123) or by creation time.
        private static void ApplyFallbackSequentialMapping(List<ParsedPost> posts, List<string> extractedFiles, List<string> log)
        {
            // Candidate files: exclude the profile picture
            var candidates = extractedFiles.Where(f =>
            {
                // Only the listed image and video extensions take part, and profile_pic.jpg is
                // left out.
                var fn = Path.GetFileName(f).ToLowerInvariant();
                if (fn == "profile_pic.jpg") return false;
                var ext = Path.GetExtension(fn);
                return ext == ".jpg" || ext == ".jpeg" || ext == ".png" || ext == ".gif" || ext == ".webp" || ext == ".mp4" || ext == ".mov";
            }).ToList();

            if (candidates.Count == 0)
            {
                log.Add("Fallback mapping: no suitable media files found to map.");
                return;
            }

            // Extract numeric token for sorting: search for 6+ digit sequences
            var extracted = candidates.Select(p => new { Path = p, Token = ExtractLongestNumericToken(Path.GetFileName(p)) }).ToList();
            List<string> orderedFiles;
            // If at least one name has a run of six or more digits, files are sorted by that
            // number and files without one go last; ties keep their previous order. Example:
            // a_123456.jpg sorts before b_987654.jpg, and c.jpg comes after both.
            if (extracted.Any(x => !string.IsNullOrEmpty(x.Token)))
            {
                // parse longest token as long and sort ascending (fallback to filename)
                orderedFiles = extracted.OrderBy(x => string.IsNullOrEmpty(x.Token) ? long.MaxValue : ParseLongSafe(x.Token))
                    .Select(x => x.Path).ToList();
                log.Add($"Fallback mapping: ordered {orderedFiles.Count} files by numeric token.");
            }
            else
            {
                // fallback to file creation time
                orderedFiles = candidates.OrderBy(p =>
                {
                    // A creation time that cannot be read counts as the current UTC time, which
                    // places the file after those created earlier.
                    try { return File.GetCreationTimeUtc(p); } catch { return DateTime.UtcNow; }
                }).ToList();
                log.Add($"Fallback mapping: ordered {orderedFiles.Count} files by file creation time.");
            }

            // Now assign sequentially to posts (posts should be sorted chronological earlier). If more files than posts, distribute by cycling.
            var postsCount = posts.Count;
            var filesCount = orderedFiles.Count;

            // Example with 3 posts and 7 files: files 0 to 2 go to posts 0 to 2, then files 3, 4,
            // 5 and 6 go to posts 0, 1, 2 and 0. Every caller checks for at least one post first,
            // so the modulo below never divides by zero.
            var max = Math.Min(postsCount, filesCount);
            for (int i = 0; i < max; i++)
            {
                var post = posts[i];
                var f = orderedFiles[i];
                if (IsImageFile(f)) post.ImagePaths.Add(f);
                else post.VideoPaths.Add(f);
                log.Add($"Fallback assigned {Path.GetFileName(f)} -> Post #{i}");
            }

            // If more files than posts, append the remaining files to posts cycling
            if (filesCount > max)
            {
                int postIdx = 0;
                for (int i = max; i < filesCount; i++)
                {
                    var f = orderedFiles[i];
                    var target = posts[postIdx % postsCount];
                    if (IsImageFile(f)) target.ImagePaths.Add(f);
                    else target.VideoPaths.Add(f);
                    log.Add($"Fallback appended {Path.GetFileName(f)} -> Post #{postIdx % postsCount}");
                    postIdx++;
                }
            }
            log.Add("Fallback sequential mapping complete.");
        }

        private static long ParseLongSafe(string s)
        {
            // Tokens reaching here are all digits, so the first parse fails only when a number has
            // more than 19 digits and exceeds long's range. Such a token then sorts as
            // long.MaxValue, alongside files with no token.
            if (long.TryParse(s, out var v)) return v;
            // try to extract digits only
            var digits = Regex.Replace(s, @"\D", "");
            if (long.TryParse(digits, out v)) return v;
            return long.MaxValue;
        }

        // Normalize a filename to lower-case underscores and remove question/fragment
        private static string NormalizeFileName(string? name)
        {
            // Example: "My Photo (1).JPG?size=2" becomes "my photo (1).jpg", then
            // "my_photo_(1).jpg", then "my_photo_1.jpg". This is the file-name key format of every
            // extracted-file index.
            if (string.IsNullOrWhiteSpace(name)) return string.Empty;
            var n = name.Split('?')[0].Trim().ToLowerInvariant();
            n = Regex.Replace(n, @"\s+", "_");
            n = Regex.Replace(n, @"[^a-z0-9\._\-]", ""); // allow letters, numbers, ., _, -
            return n;
        }

        private static void TryMatchAndAddMedia(string candidateUri, Dictionary<string, string> extractedIndex, ParsedPost post, List<string> log)
        {
            // Maps one URI to at most one file by trying, in order, a shared digit run, the exact
            // normalized name, a substring relation in either direction, and the last URI segment.
            // The first success logs, adds and returns. The query string is cut before the file
            // name is taken.
            if (string.IsNullOrWhiteSpace(candidateUri)) return;
            // skip inline data URIs
            if (candidateUri.StartsWith("data:", StringComparison.OrdinalIgnoreCase))
            {
                log.Add("Skipping inline data URI (embedded image).");
                return;
            }
            var candidate = Path.GetFileName(candidateUri.Split('?')[0]);
            var normalized = NormalizeFileName(candidate);
            log.Add($"Attempting match for candidate '{candidateUri}' -> filename '{candidate}' (normalized '{normalized}')");

            // 1) numeric token match (long numeric substring likely consistent across export)
            var numericToken = ExtractLongestNumericToken(candidate);
            // Example: "10150123456789_2.jpg" has token "10150123456789". If no file is indexed
            // under the exact name, the first key containing those digits is taken, even with a
            // different suffix.
            if (!string.IsNullOrEmpty(numericToken) && !extractedIndex.ContainsKey(normalized))
            {
                // Dictionary enumeration order is unspecified, so when several extracted names
                // contain the same 6+ digit token the file chosen here is arbitrary. A file with
                // the exact name is left to the exact match below, so photos named by date, which
                // share such a token, each find their own file.
                var match = extractedIndex.FirstOrDefault(kv => kv.Key.Contains(numericToken));
                if (!string.IsNullOrEmpty(match.Key))
                {
                    log.Add($"  Numeric-token match -> {Path.GetFileName(match.Value)} (token={numericToken})");
                    if (IsImageFile(match.Value)) post.ImagePaths.Add(match.Value);
                    else post.VideoPaths.Add(match.Value);
                    return;
                }
            }

            // 2) exact normalized match
            if (extractedIndex.TryGetValue(normalized, out var exactPath))
            {
                log.Add($"  Exact normalized match -> {Path.GetFileName(exactPath)}");
                if (IsImageFile(exactPath)) post.ImagePaths.Add(exactPath);
                else post.VideoPaths.Add(exactPath);
                return;
            }

            // 3) substring match (either direction)
            var kvMatch = extractedIndex.FirstOrDefault(kv => kv.Key.Contains(normalized) || normalized.Contains(kv.Key));
            // Either direction counts: a normalized candidate "photo.jpg" matches key
            // "my_photo.jpg" because the key contains it, and the first such key in dictionary
            // order wins.
            if (!string.IsNullOrEmpty(kvMatch.Key))
            {
                log.Add($"  Substring match -> {Path.GetFileName(kvMatch.Value)}");
                if (IsImageFile(kvMatch.Value)) post.ImagePaths.Add(kvMatch.Value);
                else post.VideoPaths.Add(kvMatch.Value);
                return;
            }

            // 4) try the last URI path segment (useful for facebook URIs with long numeric tokens)
            var lastSegment = candidateUri.Split('/').LastOrDefault() ?? candidate;
            // Splits on '/' only, keeping whatever follows the last slash; NormalizeFileName then
            // cuts any query string before the same two-way substring test.
            var lastNorm = NormalizeFileName(lastSegment);
            var lastKv = extractedIndex.FirstOrDefault(kv => kv.Key.Contains(lastNorm) || lastNorm.Contains(kv.Key));
            if (!string.IsNullOrEmpty(lastKv.Key))
            {
                log.Add($"  Last-segment match -> {Path.GetFileName(lastKv.Value)}");
                if (IsImageFile(lastKv.Value)) post.ImagePaths.Add(lastKv.Value);
                else post.VideoPaths.Add(lastKv.Value);
                return;
            }

            // 5) log failure
            log.Add($"  No match found for '{candidate}'");
        }

        private static string ExtractLongestNumericToken(string s)
        {
            // Returns the longest run of six or more digits, the earliest one on a tie, or an
            // empty string. "IMG_123456_7654321.jpg" gives "7654321", while "IMG_12345.jpg" gives
            // nothing because five digits are too few.
            if (string.IsNullOrWhiteSpace(s)) return string.Empty;
            var matches = Regex.Matches(s, @"\d{6,}");
            string best = "";
            foreach (Match m in matches)
            {
                if (m.Value.Length > best.Length) best = m.Value;
            }
            return best;
        }

        private static List<string> ExtractMediaUrisFromHtml(string html)
        {
            // Collects URIs by source kind in a fixed order: img src or data-src, the last srcset
            // candidate, source and video src, CSS background images, anchors with media
            // extensions, then og:image. The result follows that order, not document order, so an
            // image later in the page still precedes a video earlier in it. Duplicates are removed
            // by exact, case-sensitive text.
            var uris = new List<string>();
            if (string.IsNullOrWhiteSpace(html)) return uris;

            // img src
            foreach (Match m in Regex.Matches(html, @"<img[^>]+(?:src|data-src)\s*=\s*[""'](?<u>[^""']+)[""']", RegexOptions.IgnoreCase))
            {
                var u = m.Groups["u"].Value.Trim();
                if (!string.IsNullOrEmpty(u)) uris.Add(u);
            }

            // srcset / data-srcset (pick last/highest resolution)
            foreach (Match m in Regex.Matches(html, @"(?:srcset|data-srcset)\s*=\s*[""'](?<v>[^""']+)[""']", RegexOptions.IgnoreCase))
            {
                var v = m.Groups["v"].Value.Trim();
                if (!string.IsNullOrEmpty(v))
                {
                    // Example: "a.jpg 1x, b.jpg 2x" yields "b.jpg", the last entry with its
                    // descriptor dropped.
                    var parts = v.Split(',');
                    var last = parts.Last().Trim().Split(' ')[0];
                    if (!string.IsNullOrEmpty(last)) uris.Add(last);
                }
            }

            // source src
            foreach (Match m in Regex.Matches(html, @"<source[^>]+src\s*=\s*[""'](?<u>[^""']+)[""']", RegexOptions.IgnoreCase))
            {
                var u = m.Groups["u"].Value.Trim();
                if (!string.IsNullOrEmpty(u)) uris.Add(u);
            }

            // video src
            foreach (Match m in Regex.Matches(html, @"<video[^>]+src\s*=\s*[""'](?<u>[^""']+)[""']", RegexOptions.IgnoreCase))
            {
                var u = m.Groups["u"].Value.Trim();
                if (!string.IsNullOrEmpty(u)) uris.Add(u);
            }

            // background-image in style
            foreach (Match m in Regex.Matches(html, @"background-image\s*:\s*url\(\s*['""]?(?<u>[^'""\)]+)['""]?\s*\)", RegexOptions.IgnoreCase))
            {
                var u = m.Groups["u"].Value.Trim();
                if (!string.IsNullOrEmpty(u)) uris.Add(u);
            }

            // links to media
            foreach (Match m in Regex.Matches(html, @"<a[^>]+href\s*=\s*[""'](?<u>[^""']+)[""']", RegexOptions.IgnoreCase))
            {
                var u = m.Groups["u"].Value.Trim();
                if (!string.IsNullOrEmpty(u) && IsLikelyMediaUri(u)) uris.Add(u);
            }

            // og:image or meta content
            foreach (Match m in Regex.Matches(html, @"<meta[^>]+property\s*=\s*[""']og:image[""'][^>]*content\s*=\s*[""'](?<u>[^""']+)[""']", RegexOptions.IgnoreCase))
            {
                // The og:image pattern requires property to appear before content within the tag.
                var u = m.Groups["u"].Value.Trim();
                if (!string.IsNullOrEmpty(u)) uris.Add(u);
            }

            return uris.Distinct().ToList();
        }

        private static IEnumerable<string> ExtractUrisFromAttachment(FacebookAttachment att)
        {
            // Gathers URIs from both JSON views of the attachment, and a null attachment gives an
            // empty list. The walk can report a string twice, once for its URI-like property name
            // and once as a media-looking value, so duplicates are removed at the end.
            var results = new List<string>();
            if (att == null) return results;
            // try JSON fields: MediaElement or RawElement
            try
            {
                // RawElement holds the attachment's "data" array; MediaElement stays Undefined
                // unless the JSON carries a property of that exact name (case-insensitive).
                if (att.MediaElement.ValueKind != JsonValueKind.Undefined && att.MediaElement.ValueKind != JsonValueKind.Null)
                {
                    TraverseJsonForUris(att.MediaElement, results);
                }
                if (att.RawElement.ValueKind != JsonValueKind.Undefined && att.RawElement.ValueKind != JsonValueKind.Null)
                {
                    TraverseJsonForUris(att.RawElement, results);
                }
            }
            catch { }

            return results.Distinct().ToList();
        }

        private static void TraverseJsonForUris(JsonElement element, List<string> outList)
        {
            // Property names containing uri, url, src or href contribute their string values
            // whatever they look like; any other string anywhere contributes only if it looks like
            // media. Every property is also descended into.
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    foreach (var prop in element.EnumerateObject())
                    {
                        var name = prop.Name.ToLowerInvariant();
                        // common fields
                        if (name.Contains("uri") || name.Contains("url") || name.Contains("src") || name.Contains("href"))
                        {
                            if (prop.Value.ValueKind == JsonValueKind.String)
                            {
                                var s = prop.Value.GetString();
                                if (!string.IsNullOrWhiteSpace(s)) outList.Add(s);
                            }
                        }
                        TraverseJsonForUris(prop.Value, outList);
                    }
                    break;
                case JsonValueKind.Array:
                    foreach (var item in element.EnumerateArray())
                        TraverseJsonForUris(item, outList);
                    break;
                case JsonValueKind.String:
                    var str = element.GetString();
                    if (!string.IsNullOrWhiteSpace(str) && IsLikelyMediaUri(str)) outList.Add(str);
                    break;
            }
        }

        private static List<string> SplitHtmlIntoPostBlocks(string html)
        {
            // Tries article elements, then divs whose class contains one of the listed fragments,
            // then any div with more than 200 characters inside; the first layout that matches is
            // used. Each div pattern stops at the first closing div, so nested markup is cut
            // short. May return an empty list, which ParsePostsFromHtml turns into one post for
            // the whole page.
            var blocks = new List<string>();
            if (string.IsNullOrWhiteSpace(html)) return blocks;

            // Common HTML export keys: <article>, <div class="post">, <div class="_5pbx"> etc.
            // First try to capture <article> blocks
            var articleMatches = Regex.Matches(html, @"<article\b[^>]*>(.*?)</article>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (articleMatches.Count > 0)
            {
                foreach (Match m in articleMatches)
                    blocks.Add(m.Groups[1].Value);
                return blocks;
            }

            // Try common post container divs used by Facebook/other exports
            var postDivMatches = Regex.Matches(html, @"<div\b[^>]*class\s*=\s*[""'][^""']*(post|story|_5pbx|_4-u2)[^""']*[""'][^>]*>(.*?)</div>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (postDivMatches.Count > 0)
            {
                // Group 2 is the body and group 1 the class fragment that matched. "post" is a
                // plain substring, so classes like "posts" or "postcard" qualify too.
                foreach (Match m in postDivMatches)
                    blocks.Add(m.Groups[2].Value);
                return blocks;
            }

            // As a last resort, take larger <div> contents that may hold a single post
            var divMatches = Regex.Matches(html, @"<div\b[^>]*>(.*?)</div>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (divMatches.Count > 0)
            {
                foreach (Match m in divMatches)
                {
                    var inner = m.Groups[1].Value;
                    if (inner.Length > 200) // filter small fragments
                        blocks.Add(inner);
                }
            }

            return blocks;
        }

        private static bool IsLikelyMediaUri(string uri)
        {
            // Tests the ending of the whole string, so a URL with a query such as "a.jpg?x=1" is
            // not recognised, while any data: URI counts.
            if (string.IsNullOrWhiteSpace(uri)) return false;
            var s = uri.ToLowerInvariant();
            if (s.StartsWith("data:")) return true;
            return s.EndsWith(".jpg") || s.EndsWith(".jpeg") || s.EndsWith(".png") || s.EndsWith(".gif") || s.EndsWith(".mp4") || s.EndsWith(".mov") || s.EndsWith(".m4v") || s.EndsWith(".heic") || s.EndsWith(".webp");
        }

        private static DateTime UnixToDateTimeSafe(long unix)
        {
            // Seconds outside DateTimeOffset's range make FromUnixTimeSeconds throw, and those
            // fall back to the current local time. Results are in local time, so the same export
            // shows different clock times in different zones.
            try
            {
                var dto = DateTimeOffset.FromUnixTimeSeconds(unix);
                return dto.LocalDateTime;
            }
            catch
            {
                return DateTime.Now;
            }
        }

        private static bool IsImageFile(string path)
        {
            // Extensions not listed here, including .mp4, .mov and unknown ones, are treated as
            // video by every caller.
            var ext = Path.GetExtension(path).ToLowerInvariant();
            return ext == ".jpg" || ext == ".jpeg" || ext == ".png" || ext == ".gif" || ext == ".heic" || ext == ".webp";
        }

        // Helpers to handle Facebook quirks and multiple export formats

        // Decode common Facebook HTML-encoded apostrophe
        private static string DecodeFacebookApostrophe(string? s)
        {
            // Only the &#039; entity is decoded; other HTML entities stay as-is.
            if (string.IsNullOrEmpty(s)) return s ?? string.Empty;
            return s.Replace("&#039;", "'");
        }

        // Extract post text from a JsonElement which may use different property names or nested shapes
        private static string ExtractPostTextFromJsonElement(JsonElement element)
        {
            // Searches in a fixed order and returns the first string that passes
            // LooksLikePostText: top-level keys, then data as an object or the first element of a
            // data array, then title, then the longest prose-like string anywhere in the item.
            // Non-objects give an empty string, as does an item with no qualifying string.
            if (element.ValueKind != JsonValueKind.Object)
                return string.Empty;

            // common top-level names
            var tryKeys = new[] { "post", "message", "text", "content", "body", "caption" };
            foreach (var key in tryKeys)
            {
                if (element.TryGetProperty(key, out var el) && el.ValueKind == JsonValueKind.String)
                {
                    var val = el.GetString();
                    if (!string.IsNullOrWhiteSpace(val) && LooksLikePostText(val))
                        return DecodeFacebookApostrophe(val).Trim();
                }
            }

            // Facebook structures used `data` as an array with PostText, or sometimes an object
            if (element.TryGetProperty("data", out var dataEl))
            {
                if (dataEl.ValueKind == JsonValueKind.Object)
                {
                    foreach (var nested in new[] { "post", "PostText", "message", "text", "description" })
                    {
                        if (dataEl.TryGetProperty(nested, out var p) && p.ValueKind == JsonValueKind.String)
                        {
                            var val = p.GetString();
                            if (!string.IsNullOrWhiteSpace(val) && LooksLikePostText(val))
                                return DecodeFacebookApostrophe(val).Trim();
                        }
                    }
                }
                else if (dataEl.ValueKind == JsonValueKind.Array)
                {
                    // Only the first element of a data array is examined; later ones are ignored.
                    if (dataEl.GetArrayLength() > 0)
                    {
                        var first = dataEl[0];
                        foreach (var nested in new[] { "PostText", "post", "message", "text", "description", "caption" })
                        {
                            if (first.TryGetProperty(nested, out var p) && p.ValueKind == JsonValueKind.String)
                            {
                                var val = p.GetString();
                                if (!string.IsNullOrWhiteSpace(val) && LooksLikePostText(val))
                                    return DecodeFacebookApostrophe(val).Trim();
                            }
                        }
                    }
                }
            }

            // A title such as "Alex Example updated his status." is the text only of a post that has
            // none of its own.
            if (element.TryGetProperty("title", out var titleEl) && titleEl.ValueKind == JsonValueKind.String
                && LooksLikePostText(titleEl.GetString() ?? ""))
                return DecodeFacebookApostrophe(titleEl.GetString()).Trim();

            // Last resort: walk the element and pick the longest prose-like string (skips URLs & epoch numbers)
            return DecodeFacebookApostrophe(CollectLongestProseString(element));
        }

        private static bool LooksLikePostText(string s)
        {
            // Rejects blanks, single characters, http(s) and data: strings, and digit-only strings
            // longer than ten characters without spaces, such as "12345678901". Everything else
            // counts as text.
            if (string.IsNullOrWhiteSpace(s) || s.Length < 2) return false;
            if (s.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || s.StartsWith("https://", StringComparison.OrdinalIgnoreCase)) return false;
            if (s.StartsWith("data:", StringComparison.OrdinalIgnoreCase)) return false;
            // skip long integer-only strings (timestamps/ids)
            if (s.Length > 10 && !s.Contains(' ') && long.TryParse(s.Trim(), out _)) return false;
            return true;
        }

        // Recursively collect the most meaningful string in element (by length of acceptable strings)
        private static string CollectLongestProseString(JsonElement element)
        {
            // Keeps the first string of greatest raw length among values that pass
            // LooksLikePostText. Length is compared before decoding and trimming, and object keys
            // are never considered.
            string best = "";

            void Traverse(JsonElement el)
            {
                switch (el.ValueKind)
                {
                    case JsonValueKind.String:
                        {
                            var s = el.GetString();
                            if (!string.IsNullOrWhiteSpace(s) && LooksLikePostText(s))
                            {
                                if (s.Length > best.Length)
                                    best = DecodeFacebookApostrophe(s).Trim();
                            }
                        }
                        break;
                    case JsonValueKind.Object:
                        foreach (var prop in el.EnumerateObject())
                            Traverse(prop.Value);
                        break;
                    case JsonValueKind.Array:
                        foreach (var item in el.EnumerateArray())
                            Traverse(item);
                        break;
                }
            }

            Traverse(element);
            return best;
        }

        private static string ExtractDescriptionFromJsonElement(JsonElement element)
        {
            // description sometimes appears in element.data[0].Description or element.data[0].description
            if (element.ValueKind != JsonValueKind.Object)
                return string.Empty;

            // Looks only in the first element of a data array, preferring Description over
            // description. The first non-blank string wins; otherwise the result is an empty
            // string.
            if (element.TryGetProperty("data", out var dataEl))
            {
                if (dataEl.ValueKind == JsonValueKind.Array && dataEl.GetArrayLength() > 0)
                {
                    var first = dataEl[0];
                    if (first.TryGetProperty("Description", out var d) && d.ValueKind == JsonValueKind.String)
                    {
                        var s = d.GetString();
                        if (!string.IsNullOrWhiteSpace(s)) return DecodeFacebookApostrophe(s).Trim();
                    }
                    if (first.TryGetProperty("description", out var dd) && dd.ValueKind == JsonValueKind.String)
                    {
                        var s = dd.GetString();
                        if (!string.IsNullOrWhiteSpace(s)) return DecodeFacebookApostrophe(s).Trim();
                    }
                }
            }

            return string.Empty;
        }

        // Create a plain-text preview from HTML content
        private static string StripHtmlForPreview(string? html)
        {
            // Tag text is dropped, each closing angle bracket becomes a space, and whitespace runs
            // then collapse: "<p>Hi</p><p>there</p>" gives "Hi there". Only &#039; is decoded
            // afterwards, so entities such as &amp; remain. A stray < hides everything up to the
            // next >.
            if (string.IsNullOrWhiteSpace(html))
                return string.Empty;

            // very small sanitizer: remove tags and collapse whitespace
            var sb = new StringBuilder();
            var inTag = false;
            foreach (var ch in html)
            {
                if (ch == '<') { inTag = true; continue; }
                if (ch == '>') { inTag = false; sb.Append(' '); continue; }
                if (!inTag) sb.Append(ch);
            }

            var text = Regex.Replace(sb.ToString(), @"\s+", " ").Trim();
            return DecodeFacebookApostrophe(text);
        }

        // Models for JSON mapping (typed deserialization)
        private class FacebookPostJson
        {
            /// <summary>
            /// Bound through PostJsonOptions. Timestamp is a long, so a string or fractional
            /// timestamp makes the whole typed read throw, and ParsePostsFromJson then falls back
            /// to an empty object.
            /// </summary>
            public long Timestamp { get; set; }
            public string? Title { get; set; }
            /// <summary>
            /// Only PostText and Description are read from data entries here; text under other
            /// names is taken from the raw element instead.
            /// </summary>
            public List<FacebookPostData>? Data { get; set; }
            public List<FacebookAttachment>? Attachments { get; set; }
        }

        private class FacebookPostData { public string? PostText { get; set; } public string? Description { get; set; } }
        /// <summary>
        /// Either element is Undefined when its property is absent, which ExtractUrisFromAttachment
        /// checks before walking it.
        /// </summary>
        private class FacebookAttachment { [System.Text.Json.Serialization.JsonPropertyName("data")] public JsonElement RawElement { get; set; } public JsonElement MediaElement { get; set; } }
    }
}
