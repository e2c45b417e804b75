using System;
using System.Collections.Generic;

namespace FbZipToBluesky.Models
{
    /// <summary>
    /// One post read from an export. The per-media lists stay null until FormPreview or
    /// ReviewStateIo fills them, one entry per image followed by one per video.
    /// </summary>
    public class ParsedPost
    {
        public string? OriginalText { get; set; }
        public DateTime Timestamp { get; set; }
        public string? AlbumName { get; set; }
        public string? AlbumDescription { get; set; }
        public List<string> ExtractedTexts { get; set; } = new List<string>();
        public List<string> ImagePaths { get; set; } = new List<string>();
        public List<string> VideoPaths { get; set; } = new List<string>();
        public List<string> AppliedHashtags { get; set; } = new List<string>();
        public bool IncludePostInUpload { get; set; } = true;
        public bool PostedToBluesky { get; set; }
        public bool IncludeFirstImageInRoot { get; set; }
        public Dictionary<string, string> Metadata { get; set; } = new Dictionary<string, string>();
        public int Index { get; set; }
        public string? BlueskyListUri { get; set; }

        public List<string>? PerMediaText { get; set; }
        public List<int>? PerMediaExtractedTextIndex { get; set; }
        public List<bool>? PerMediaIncludeInUpload { get; set; }
        public List<List<string>>? PerMediaHashtags { get; set; }
        public List<string?>? PerMediaFeedUri { get; set; }
    }
}
