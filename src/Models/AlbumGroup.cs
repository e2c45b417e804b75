/*
 * A named album with its description, timestamp and grouped posts, whose order AlbumPreview may
 * rewrite.
 */
using System;
using System.Collections.Generic;

namespace FbZipToBluesky.Models
{
    public class AlbumGroup
    {
        public string? AlbumName { get; set; }
        public string? AlbumDescription { get; set; }
        public List<ParsedPost> Posts { get; set; } = new List<ParsedPost>();
        public DateTime Timestamp { get; set; }
    }
}
