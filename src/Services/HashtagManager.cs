using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace FbZipToBluesky.Services
{
    /// <summary>
    /// Process-wide tag list kept in hashtags.json beside the executable; every stored tag is
    /// lowercase, starts with '#', and appears once.
    /// </summary>
    public static class HashtagManager
    {
        private static readonly string PathFile =
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "hashtags.json");

        public static List<string> All { get; private set; } = new List<string>();

        /// <summary>True while the file exists but could not be read, so Save must not overwrite it.</summary>
        private static bool _fileUnreadable;

        static HashtagManager()
        {
            Load();
        }

        /// <summary>
        /// Blank input gives an empty string, which callers treat as "no tag". Example: "  Travel "
        /// becomes "#travel".
        /// </summary>
        private static string Normalize(string tag)
        {
            if (string.IsNullOrWhiteSpace(tag))
                return string.Empty;

            tag = tag.Trim();
            if (!tag.StartsWith("#"))
                tag = "#" + tag;

            return tag.ToLowerInvariant();
        }

        public static void Load()
        {
            _fileUnreadable = false;
            try
            {
                if (File.Exists(PathFile))
                {
                    string json = File.ReadAllText(PathFile);
                    var list = JsonSerializer.Deserialize<List<string>>(json);
                    if (list != null)
                    {
                        // Reapplies the normalizing rules on load, so hand-edited entries like
                        // "Foo" and "#foo" collapse into one "#foo".
                        All = list
                            .Select(Normalize)
                            .Where(t => !string.IsNullOrWhiteSpace(t))
                            .Distinct()
                            .OrderBy(t => t)
                            .ToList();
                    }
                }
            }
            catch
            {
                // si falla, arrancamos limpio
                All = new List<string>();
                _fileUnreadable = true;
            }
        }

        /// <summary>
        /// Rewrites All in normalized, deduplicated, sorted form before writing, so the file and
        /// the in-memory list stay identical. File errors are not caught here and reach the caller.
        /// A file that could not be read is read again first and its tags kept; while it still
        /// cannot be read, it is left as it is.
        /// </summary>
        public static void Save()
        {
            if (_fileUnreadable)
            {
                var pending = All;
                Load();
                if (_fileUnreadable)
                {
                    All = pending;
                    return;
                }
                All.AddRange(pending);
            }

            // Normalizar + unique + orden
            All = All
                .Select(Normalize)
                .Where(t => !string.IsNullOrWhiteSpace(t))
                .Distinct()
                .OrderBy(t => t)
                .ToList();

            var json = JsonSerializer.Serialize(All, new JsonSerializerOptions
            {
                WriteIndented = true
            });
            File.WriteAllText(PathFile, json);
        }

        public static void Add(string tag)
        {
            tag = Normalize(tag);
            if (string.IsNullOrWhiteSpace(tag))
                return;

            // Contains is an exact, case-sensitive match, which works only because both sides are
            // already normalized.
            if (!All.Contains(tag))
            {
                All.Add(tag);
                Save();
            }
        }

        public static void Remove(string tag)
        {
            tag = Normalize(tag);
            if (All.Contains(tag))
            {
                All.Remove(tag);
                Save();
            }
        }

        public static IEnumerable<string> Search(string query)
        {
            if (string.IsNullOrWhiteSpace(query))
                return All;

            // The query also gets a '#' prefix, so "tr" looks for "#tr" and does not match tags
            // that only hold "tr" after the first letter.
            query = Normalize(query);
            return All.Where(t => t.Contains(query, StringComparison.OrdinalIgnoreCase))
                      .OrderBy(t => t);
        }
    }
}
