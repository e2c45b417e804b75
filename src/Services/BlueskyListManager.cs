/*
 * Keeps one process-wide list of list names or URIs, stored as a JSON array of strings beside the
 * executable. The static constructor loads it on first use; Add and Remove change the in-memory
 * list and rewrite the file right away, and both Load and Save drop blank and duplicate entries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace FbZipToBluesky.Services;

public static class BlueskyListManager
{
    private static readonly string PathFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "bluesky-lists.json");

    public static List<string> All { get; private set; } = new();

    static BlueskyListManager()
    {
        Load();
    }

    public static void Load()
    {
        try
        {
            if (File.Exists(PathFile))
            {
                string json = File.ReadAllText(PathFile);
                var data = JsonSerializer.Deserialize<List<string>>(json);
                if (data != null)
                    All = data.Where(s => !string.IsNullOrWhiteSpace(s)).Distinct().ToList();
                else
                    All = new List<string>();
            }
            else
            {
                All = new List<string>();
            }
        }
        catch
        {
            // An unreadable or malformed file resets the list to empty instead of throwing.
            All = new List<string>();
        }
    }

    public static void Save()
    {
        // Write errors are swallowed, so the file can fall behind the in-memory list without
        // notice.
        try
        {
            All = All.Where(s => !string.IsNullOrWhiteSpace(s)).Distinct().ToList();
            string json = JsonSerializer.Serialize(All, new JsonSerializerOptions { WriteIndented = true });
            File.WriteAllText(PathFile, json);
        }
        catch { }
    }

    public static void Add(string? nameOrUri)
    {
        string v = (nameOrUri ?? "").Trim();
        if (string.IsNullOrEmpty(v)) return;
        // Matching is exact and case-sensitive after trimming, so "News" and "news" are both kept.
        if (!All.Contains(v))
        {
            All.Add(v);
            Save();
        }
    }

    public static void Remove(string? nameOrUri)
    {
        string v = (nameOrUri ?? "").Trim();
        if (All.Contains(v))
        {
            All.Remove(v);
            Save();
        }
    }
}
