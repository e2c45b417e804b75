/*
 * Saves and restores a user's review choices for parsed posts. SaveFromPosts takes a snapshot with
 * one entry per post and one media entry per image or video. WriteToFile and ReadFromFile move
 * that snapshot to and from indented JSON. ApplyToPosts copies it back onto a newly parsed list.
 * Posts are matched only by their position in the list, so a restore is correct only when the
 * posts are parsed again in the same order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using FbZipToBluesky.Models;

namespace FbZipToBluesky.Services
{
    public static class ReviewStateIo
    {
        /// <summary>
        /// Per-media lists that are null or shorter than the media count are filled with defaults:
        /// caption "", extracted text index -1, included, no hashtags and no feed URI. For example,
        /// with 2 images, 1 video and one caption, entries 1 and 2 get an empty caption.
        /// </summary>
        public static SavedReviewState SaveFromPosts(string? zipPath, IList<ParsedPost> posts)
        {
            var state = new SavedReviewState
            {
                ZipPath = zipPath ?? string.Empty,
                SavedAtUtc = DateTime.UtcNow,
                Posts = new List<SavedPostState>()
            };

            for (int p = 0; p < posts.Count; p++)
            {
                var post = posts[p];
                var imgs = post.ImagePaths ?? new List<string>();
                var vids = post.VideoPaths ?? new List<string>();
                // Images come first and then videos, so media index i refers to the i-th image and
                // then to the videos in order; ApplyToPosts relies on the same count.
                int totalMedia = imgs.Count + vids.Count;

                var postState = new SavedPostState
                {
                    PostIndex = p,
                    IncludePostInUpload = post.IncludePostInUpload,
                    PostedToBluesky = post.PostedToBluesky,
                    Timestamp = post.Timestamp,
                    AlbumName = post.AlbumName ?? string.Empty,
                    AlbumDescription = post.AlbumDescription ?? string.Empty,
                    ExtractedTexts = (post.ExtractedTexts ?? new List<string>()).ToList(),
                    Media = new List<SavedMediaEntry>()
                };

                for (int i = 0; i < totalMedia; i++)
                {
                    postState.Media.Add(new SavedMediaEntry
                    {
                        Caption = (post.PerMediaText != null && i < post.PerMediaText.Count ? post.PerMediaText[i] : "") ?? "",
                        ExtractedTextIndex = (post.PerMediaExtractedTextIndex != null && i < post.PerMediaExtractedTextIndex.Count) ? post.PerMediaExtractedTextIndex[i] : -1,
                        IncludeInUpload = (post.PerMediaIncludeInUpload != null && i < post.PerMediaIncludeInUpload.Count) ? post.PerMediaIncludeInUpload[i] : true,
                        Hashtags = post.PerMediaHashtags != null && i < post.PerMediaHashtags.Count && post.PerMediaHashtags[i] != null
                            ? post.PerMediaHashtags[i].ToList()
                            : new List<string>(),
                        FeedUri = post.PerMediaFeedUri != null && i < post.PerMediaFeedUri.Count ? post.PerMediaFeedUri[i] : null
                    });
                }

                state.Posts.Add(postState);
            }

            return state;
        }

        public static void WriteToFile(SavedReviewState state, string filePath)
        {
            string json = JsonSerializer.Serialize(state, JsonOptions);
            // Overwrites any existing file. Serialization and IO errors reach the caller.
            File.WriteAllText(filePath, json);
        }

        public static SavedReviewState? ReadFromFile(string filePath)
        {
            if (!File.Exists(filePath))
                return null;
            string json = File.ReadAllText(filePath);
            // Malformed JSON throws a JsonException to the caller, and a file holding only "null"
            // returns null.
            return JsonSerializer.Deserialize<SavedReviewState>(json, JsonOptions);
        }

        /// <summary>
        /// Aplica un estado guardado sobre posts ya parseados.
        /// </summary>
        public static void ApplyToPosts(IList<ParsedPost> parsedPosts, SavedReviewState? saved)
        {
            if (saved?.Posts == null)
                return;

            foreach (var pState in saved.Posts)
            {
                int idx = pState.PostIndex;
                // Entries whose position does not exist in the current list are skipped, for
                // example if the new list has fewer posts.
                if (idx < 0 || idx >= parsedPosts.Count)
                    continue;

                var post = parsedPosts[idx];
                var imgs = post.ImagePaths ?? new List<string>();
                var vids = post.VideoPaths ?? new List<string>();
                int totalMedia = imgs.Count + vids.Count;

                post.Timestamp = pState.Timestamp;
                post.IncludePostInUpload = pState.IncludePostInUpload;
                post.PostedToBluesky = pState.PostedToBluesky;
                // Only a null keeps the parsed value. SaveFromPosts writes "" for a missing album
                // name, so a restored empty name replaces the parsed one.
                post.AlbumName = pState.AlbumName ?? post.AlbumName;
                post.AlbumDescription = pState.AlbumDescription ?? post.AlbumDescription;
                // An empty saved list leaves the freshly parsed extracted texts in place.
                if (pState.ExtractedTexts != null && pState.ExtractedTexts.Count > 0)
                    post.ExtractedTexts = pState.ExtractedTexts.ToList();

                // A saved post with no media entries keeps only the post-level state above.
                if (pState.Media == null || pState.Media.Count == 0)
                    continue;

                // Asegurar tamaño coherente antes de aplicar
                int mediaCount = Math.Min(totalMedia, pState.Media.Count);

                // Any per-media list whose length differs from the current media count is replaced
                // by one full of defaults, which throws away its existing values before the saved
                // ones are written in.
                if (post.PerMediaText == null || post.PerMediaText.Count != totalMedia)
                    post.PerMediaText = Enumerable.Range(0, totalMedia)
                                                  .Select(_ => "")
                                                  .ToList();
                if (post.PerMediaExtractedTextIndex == null || post.PerMediaExtractedTextIndex.Count != totalMedia)
                    post.PerMediaExtractedTextIndex = Enumerable.Range(0, totalMedia)
                                                               .Select(_ => -1)
                                                               .ToList();
                if (post.PerMediaIncludeInUpload == null || post.PerMediaIncludeInUpload.Count != totalMedia)
                    post.PerMediaIncludeInUpload = Enumerable.Range(0, totalMedia)
                                                             .Select(_ => true)
                                                             .ToList();
                if (post.PerMediaHashtags == null || post.PerMediaHashtags.Count != totalMedia)
                    post.PerMediaHashtags = Enumerable.Range(0, totalMedia)
                                                      .Select(_ => new List<string>())
                                                      .ToList();
                if (post.PerMediaFeedUri == null || post.PerMediaFeedUri.Count != totalMedia)
                    post.PerMediaFeedUri = Enumerable.Range(0, totalMedia)
                                                     .Select(_ => (string?)null)
                                                     .ToList();

                // Applies only the overlap. With 3 media now and 5 saved, the first 3 entries are
                // restored; with 2 saved, media 2 keeps its default.
                for (int i = 0; i < mediaCount; i++)
                {
                    var mediaState = pState.Media[i];
                    post.PerMediaText[i] = mediaState.Caption ?? "";
                    post.PerMediaExtractedTextIndex[i] = mediaState.ExtractedTextIndex;
                    post.PerMediaIncludeInUpload[i] = mediaState.IncludeInUpload;
                    post.PerMediaHashtags[i] = mediaState.Hashtags?.ToList() ?? new List<string>();
                    post.PerMediaFeedUri[i] = mediaState.FeedUri;
                }
            }
        }

        /// <summary>
        /// Shared by read and write. The case-insensitive names let a file whose property names
        /// differ only in case still load.
        /// </summary>
        private static readonly JsonSerializerOptions JsonOptions = new()
        {
            WriteIndented = true,
            PropertyNameCaseInsensitive = true
        };
    }
}
