/*
 * Data shapes that ReviewStateIo saves and reads back: a header with the source path and save
 * time, one entry per post matched by its index, and per-media entries holding a caption, the
 * chosen extracted text, inclusion, hashtags and a feed URI.
 */
using System;
using System.Collections.Generic;

namespace FbZipToBluesky.Models
{
    /// <summary>Review edits saved by ReviewStateIo, keyed by post position.</summary>
    public class SavedReviewState
    {
        /// <summary>
        /// Holds the path Form1 keeps as _sourcePath: the first ZIP or the posts JSON.
        /// </summary>
        public string ZipPath { get; set; } = string.Empty;
        public DateTime SavedAtUtc { get; set; }
        public List<SavedPostState>? Posts { get; set; }
    }

    public class SavedPostState
    {
        public int PostIndex { get; set; }
        public bool IncludePostInUpload { get; set; }
        public bool PostedToBluesky { get; set; }
        public DateTime Timestamp { get; set; }
        public string? AlbumName { get; set; }
        public string? AlbumDescription { get; set; }
        public List<string>? ExtractedTexts { get; set; }
        public List<SavedMediaEntry>? Media { get; set; }
    }

    public class SavedMediaEntry
    {
        public string? Caption { get; set; }
        public int ExtractedTextIndex { get; set; }
        public bool IncludeInUpload { get; set; }
        public List<string>? Hashtags { get; set; }
        public string? FeedUri { get; set; }
    }
}
