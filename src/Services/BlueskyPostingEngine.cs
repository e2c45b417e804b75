/*
 * Turns one parsed post, or an album of them, into Bluesky posts through BlueskyClient and returns
 * readable log lines for each step. PostAsync puts the post's images and then its videos into one
 * list whose indices match the per-media include flags, captions and hashtags, filters by the
 * flags, and then either posts each selected item on its own or uploads everything and posts the
 * post's text once. PostAlbumAsync runs PostAsync for each album post in time order and marks the
 * ones that succeed. In dry-run mode no upload or post request is made.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using FbZipToBluesky.Models;

namespace FbZipToBluesky.Services;

public static class BlueskyPostingEngine
{
    /// <summary>
    /// Success is true only for a live run with no failed upload or post; a dry run always reports
    /// false, so callers never mark it as posted. Exceptions thrown by the client are not caught
    /// here.
    /// </summary>
    public static async Task<(List<string> logs, bool success)> PostAsync(ParsedPost post, BlueskyClient client, bool dryRun)
    {
        var logs = new List<string>();
        bool hasError = false;

        var allMedia = (post.ImagePaths ?? new List<string>()).Concat(post.VideoPaths ?? new List<string>()).ToList();
        // The include flags count only when there is exactly one flag per media item; with any
        // other count they are ignored and every item is included. For example, 3 images and 1
        // video with flags true, false, true, true give indices 0, 2 and 3 and log that 1 item was
        // excluded.
        var includeInUpload = post.PerMediaIncludeInUpload != null && post.PerMediaIncludeInUpload.Count == allMedia.Count
            ? post.PerMediaIncludeInUpload : null;
        var includedIndices = includeInUpload != null
            ? Enumerable.Range(0, allMedia.Count).Where(i => includeInUpload[i]).ToList()
            : Enumerable.Range(0, allMedia.Count).ToList();
        var includedMedia = includedIndices.Select(i => allMedia[i]).ToList();
        if (includeInUpload != null && includedMedia.Count < allMedia.Count)
            logs.Add($"[INFO] {allMedia.Count - includedMedia.Count} media item(s) excluded by user; uploading {includedMedia.Count}.");

        // Multi-image: each image gets its own caption and feed as its own post (one Bluesky post per selected image).
        if (allMedia.Count > 0 && post.PerMediaText != null && post.PerMediaText.Count == allMedia.Count)
        {
            logs.Add(dryRun ? "[INFO] --- Post attempt (DRY RUN: no posts will be sent to Bluesky) ---" : "[INFO] --- Post attempt (LIVE: posting to Bluesky) ---");
            logs.Add($"[INFO] Posting {includedIndices.Count} separate post(s) (one per selected image with its own text/hashtags/feed).");
            int postNum = 0;
            foreach (int i in includedIndices)
            {
                postNum++;
                // Hashtags are read only when the hashtag list reaches index i, so a shorter list
                // leaves the later items without tags.
                string sliceText = BuildPostTextFromSlice(
                    post.PerMediaText[i],
                    post.PerMediaHashtags != null && i < post.PerMediaHashtags.Count ? post.PerMediaHashtags[i] : null);
                logs.Add($"[INFO] Preparing post {postNum}/{includedIndices.Count} at {post.Timestamp:G}");
                if (!dryRun)
                {
                    string mime = GuessMimeType(allMedia[i]);
                    logs.Add($"[UPLOAD] Uploading media: {allMedia[i]} ({mime})");
                    // Each selected item is uploaded and posted before the next starts; a failed
                    // upload skips that item's post but the loop goes on, so one bad file marks
                    // the whole result failed while the other items are still published.
                    var up = await client.UploadMediaDetailedAsync(allMedia[i], mime);
                    if (!up.Success)
                    {
                        logs.Add($"[ERROR] Failed to upload media: {allMedia[i]} (HTTP {up.StatusCode})");
                        hasError = true;
                        continue;
                    }
                    logs.Add($"[INFO] Creating post {postNum}/{includedIndices.Count}...");
                    // The MIME type guessed from the file extension decides between a video embed
                    // and an image embed for this item.
                    var create = IsVideoMime(mime)
                        ? await client.CreateVideoPostDetailedAsync(sliceText, up.Blob, post.Timestamp)
                        : await client.CreatePostDetailedAsync(sliceText, up.Blob, post.Timestamp);
                    if (!create.Success)
                    {
                        logs.Add($"[ERROR] Failed to create post (HTTP {create.StatusCode})");
                        logs.Add("[DEBUG] Response: " + create.ResponseText);
                        hasError = true;
                    }
                    else
                        logs.Add($"[INFO] Post {postNum}/{includedIndices.Count} created successfully.");
                }
                else
                    logs.Add($"[DRY-RUN] Would post image {postNum}/{includedIndices.Count} with its caption.");
            }
            if (dryRun)
                logs.Add("[DRY-RUN] Skipping post creation.");
            return (logs, !dryRun && !hasError);
        }

        logs.Add(dryRun ? "[INFO] --- Post attempt (DRY RUN: no post will be sent to Bluesky) ---" : "[INFO] --- Post attempt (LIVE: posting to Bluesky) ---");
        logs.Add($"[INFO] Preparing post at {post.Timestamp:G}");
        string text = BuildPostText(post);

        var blobIds = new List<string>();
        // The MIME type of each uploaded blob, at the same index as blobIds.
        var blobMimes = new List<string>();
        if (includedMedia.Count > 0)
        {
            logs.Add($"[INFO] Found {includedMedia.Count} media item(s) to upload.");
            if (!dryRun)
            {
                foreach (var path in includedMedia)
                {
                    string mime = GuessMimeType(path);
                    logs.Add($"[UPLOAD] Uploading media: {path} ({mime})");
                    var up = await client.UploadMediaDetailedAsync(path, mime);
                    if (!up.Success)
                    {
                        logs.Add($"[ERROR] Failed to upload media: {path} (HTTP {up.StatusCode})");
                        logs.Add("[DEBUG] Response: " + up.ResponseText);
                        hasError = true;
                        continue;
                    }
                    logs.Add("[INFO] Media uploaded: " + path);
                    // A failed upload adds to neither list, which keeps blobIds and blobMimes at
                    // matching indices; after a partial failure the remaining media are still
                    // posted but the result is reported as failed.
                    blobIds.Add(up.Blob);
                    blobMimes.Add(mime);
                }
            }
            else
                logs.Add("[DRY-RUN] Skipping media upload.");
        }

        // When every upload failed nothing is posted, so the post is not published without its
        // media and a later run can post it whole.
        if (!dryRun && includedMedia.Count > 0 && blobIds.Count == 0)
            return (logs, false);

        if (!dryRun)
        {
            // A lone image goes out as a single post. Otherwise each video goes out as a video post
            // of its own and the images go together in one multi-image post, since one post cannot
            // hold both.
            if (blobIds.Count == 0 || (blobIds.Count == 1 && !IsVideoMime(blobMimes[0])))
            {
                if (blobIds.Count == 0)
                {
                    // Text-only post
                    logs.Add("[INFO] Creating text-only post...");
                    var createText = await client.CreatePostDetailedAsync(text, null, post.Timestamp);
                    if (!createText.Success)
                    {
                        logs.Add($"[ERROR] Failed to create post (HTTP {createText.StatusCode})");
                        logs.Add("[DEBUG] Response: " + createText.ResponseText);
                        hasError = true;
                    }
                    else
                        logs.Add("[INFO] Post created successfully.");
                }
                else
                {
                    logs.Add("[INFO] Creating single post...");
                    var create = await client.CreatePostDetailedAsync(text, blobIds.FirstOrDefault(), post.Timestamp);
                    if (!create.Success)
                    {
                        logs.Add($"[ERROR] Failed to create post (HTTP {create.StatusCode})");
                        logs.Add("[DEBUG] Request: " + create.RequestJson);
                        logs.Add("[DEBUG] Response: " + create.ResponseText);
                        hasError = true;
                    }
                    else
                    {
                        logs.Add("[INFO] Post created successfully.");
                        logs.Add("[DEBUG] Request: " + create.RequestJson);
                        logs.Add("[DEBUG] Response: " + create.ResponseText);
                    }
                }
            }
            else
            {
                // Blobs and their MIME types share indices, so the indexed overload of Where pairs
                // each blob with its type. For example, 2 images and 1 video give one video post
                // and one two-image post, both with the same text; a lone video also lands here
                // and gets only its video post.
                var imageBlobs = blobIds.Where((blob, i) => !IsVideoMime(blobMimes[i])).ToList();
                foreach (var videoBlob in blobIds.Where((blob, i) => IsVideoMime(blobMimes[i])))
                {
                    logs.Add("[INFO] Creating video post...");
                    var video = await client.CreateVideoPostDetailedAsync(text, videoBlob, post.Timestamp);
                    if (!video.Success)
                    {
                        logs.Add($"[ERROR] Failed to create video post (HTTP {video.StatusCode})");
                        logs.Add("[DEBUG] Response: " + video.ResponseText);
                        hasError = true;
                    }
                    else
                        logs.Add("[INFO] Video post created successfully.");
                }
                // Multi-image post
                if (imageBlobs.Count > 0)
                {
                    logs.Add("[INFO] Creating multi-image post...");
                    var multi = await client.CreateMultiImagePostDetailedAsync(text, imageBlobs, post.Timestamp);
                    if (!multi.Success)
                    {
                        logs.Add($"[ERROR] Failed to create multi-image post (HTTP {multi.StatusCode})");
                        logs.Add("[DEBUG] Request: " + multi.RequestJson);
                        logs.Add("[DEBUG] Response: " + multi.ResponseText);
                        hasError = true;
                    }
                    else
                    {
                        logs.Add("[INFO] Multi-image post created successfully.");
                        logs.Add("[DEBUG] Request: " + multi.RequestJson);
                        logs.Add("[DEBUG] Response: " + multi.ResponseText);
                    }
                }
            }
        }
        else
            logs.Add("[DRY-RUN] Skipping post creation.");
        return (logs, !dryRun && !hasError);
    }

    /// <summary>
    /// Posts are sent oldest first. canContinue is asked before each post, and a false answer stops
    /// the album and leaves the rest unsent; onPostSuccess runs once for each post that succeeded
    /// live, right after PostedToBluesky is set. A failed post is only logged and the loop moves
    /// on.
    /// </summary>
    public static async Task<List<string>> PostAlbumAsync(AlbumGroup album, AlbumPostingMode mode, AlbumRootStyle rootStyle,
        BlueskyClient client, bool dryRun, Func<bool>? canContinue = null, Action? onPostSuccess = null)
    {
        var logs = new List<string>();
        logs.Add("[INFO] Posting album: " + album.AlbumName);
        logs.Add($"[INFO] Mode: {mode}, Root style: {rootStyle}");
        logs.Add($"[INFO] Posts in album: {album.Posts.Count}");

        foreach (var post in album.Posts.OrderBy(p => p.Timestamp))
        {
            if (canContinue != null && !canContinue())
            {
                logs.Add("[INFO] Album posting stopped (session upload limit reached).");
                break;
            }
            logs.Add($"[INFO] Album post at {post.Timestamp:G}");
            var (itemLogs, success) = await PostAsync(post, client, dryRun);
            logs.AddRange(itemLogs);
            if (!dryRun && success)
            {
                post.PostedToBluesky = true;
                onPostSuccess?.Invoke();
            }
        }

        logs.Add("[INFO] Album posting complete.");
        return logs;
    }

    /// <summary>
    /// Joins the trimmed text and the hashtag line with a blank line between them, leaving out
    /// whichever part is empty. Tags without a leading # get one: text " Hello " with tags sun,
    /// #sea and a blank entry gives Hello, a blank line, then #sun #sea.
    /// </summary>
    private static string BuildPostText(ParsedPost post)
    {
        var parts = new List<string>();
        if (!string.IsNullOrWhiteSpace(post.OriginalText))
            parts.Add(post.OriginalText.Trim());
        if (post.AppliedHashtags != null && post.AppliedHashtags.Count > 0)
        {
            string tags = string.Join(" ", post.AppliedHashtags
                .Where(t => !string.IsNullOrWhiteSpace(t))
                .Select(t => t.StartsWith("#") ? t : "#" + t));
            if (!string.IsNullOrWhiteSpace(tags))
                parts.Add(tags);
        }
        return string.Join(Environment.NewLine + Environment.NewLine, parts);
    }

    /// <summary>
    /// Follows the same rules as BuildPostText for one item's caption and tags; with neither, the
    /// result is an empty string.
    /// </summary>
    private static string BuildPostTextFromSlice(string? caption, List<string>? hashtags)
    {
        var parts = new List<string>();
        if (!string.IsNullOrWhiteSpace(caption))
            parts.Add(caption.Trim());
        if (hashtags != null && hashtags.Count > 0)
        {
            string tags = string.Join(" ", hashtags
                .Where(t => !string.IsNullOrWhiteSpace(t))
                .Select(t => t.StartsWith("#") ? t : "#" + t));
            if (!string.IsNullOrWhiteSpace(tags))
                parts.Add(tags);
        }
        return string.Join(Environment.NewLine + Environment.NewLine, parts);
    }

    /// <summary>
    /// Chosen from the lowercased extension alone, without reading the file. Unknown extensions
    /// give application/octet-stream, which the client's image size check does not cover and which
    /// IsVideoMime rejects, so PostAsync treats such a file like an image.
    /// </summary>
    private static string GuessMimeType(string path)
    {
        string ext = Path.GetExtension(path).ToLowerInvariant();
        return ext switch
        {
            ".jpg" or ".jpeg" => "image/jpeg",
            ".png" => "image/png",
            ".gif" => "image/gif",
            ".webp" => "image/webp",
            ".mp4" => "video/mp4",
            ".mov" => "video/quicktime",
            ".m4v" => "video/x-m4v",
            _ => "application/octet-stream"
        };
    }

    private static bool IsVideoMime(string? mime)
    {
        // A case-insensitive prefix test; null or empty counts as not video.
        return !string.IsNullOrEmpty(mime) && mime.StartsWith("video/", StringComparison.OrdinalIgnoreCase);
    }
}
