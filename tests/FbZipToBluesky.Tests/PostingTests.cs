/*
 * These tests post through BlueskyPostingEngine with a BlueskyClient built from
 * SettingsManager.Current, then parse every record the stub received as JSON. They check the text,
 * createdAt and embeds, and how failures show up in the returned logs and success flag. Images and
 * videos are identified by the blob link in each embed. Link predicts that link as the lowercase
 * hex SHA-256 of the file's bytes, so every comparison rests on the stub deriving links that way.
 * The last test covers the upload-limit callbacks of PostAlbumAsync.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading.Tasks;
using FbZipToBluesky.Models;
using FbZipToBluesky.Services;
using Xunit;

namespace FbZipToBluesky.Tests
{
    /// <summary>Posting through BlueskyClient to the Bluesky stand-in, behind the licence check.</summary>
    public class PostingTests : TestBase
    {
        /// <summary>
        /// Each raw record string is parsed into its root JsonElement, in the order the stub
        /// received them.
        /// </summary>
        private static List<JsonElement> Records(BlueskyStub.BlueskyStubServer stub) =>
            stub.Records.Select(r => JsonDocument.Parse(r).RootElement).ToList();

        /// <summary>
        /// BitConverter gives uppercase pairs joined by dashes. For example, bytes 0xAB 0x01 become
        /// "AB-01", and after removing dashes and lowercasing, "ab01".
        /// </summary>
        private static string Link(string file) =>
            BitConverter.ToString(SHA256.Create().ComputeHash(File.ReadAllBytes(file))).Replace("-", "").ToLowerInvariant();

        /// <summary>
        /// This reads embed.images[].image.ref.$link in order. GetProperty throws
        /// KeyNotFoundException when a record has no embed, so call it only on image posts.
        /// </summary>
        private static string[] EmbeddedImageLinks(JsonElement record) =>
            record.GetProperty("embed").GetProperty("images").EnumerateArray()
                .Select(i => i.GetProperty("image").GetProperty("ref").GetProperty("$link").GetString()!).ToArray();

        [Fact]
        public async Task PostAsync_SendsTextOnly_OneImage_SeveralImages_AndAVideo_EachWithItsEmbed()
        {
            var stub = StartStub();
            var client = new BlueskyClient(SettingsManager.Current);
            string red = Png("red.png", Color.Red), blue = Png("blue.png", Color.Blue);
            // The bytes are plain text, so the video/mp4 type checked below cannot come from
            // inspecting the content.
            string video = FileOf("clip.mp4", "not really a video, but bytes all the same");
            var posts = new[]
            {
                new ParsedPost { OriginalText = "Hello", AppliedHashtags = new List<string> { "travel", "#sea" }, Timestamp = new DateTime(2024, 5, 1, 12, 0, 0, DateTimeKind.Utc) },
                new ParsedPost { OriginalText = "One photo", ImagePaths = { red } },
                new ParsedPost { OriginalText = "Two photos", ImagePaths = { red, blue } },
                new ParsedPost { OriginalText = "A clip", VideoPaths = { video } },
                new ParsedPost { OriginalText = "Photo and clip", ImagePaths = { red }, VideoPaths = { video } },
            };
            // A calendar other than the Gregorian one must not change the record's date.
            var culture = CultureInfo.CurrentCulture;
            // th-TH formats dates in the Thai Buddhist calendar, 543 years ahead, so a
            // culture-sensitive createdAt would show the wrong year.
            CultureInfo.CurrentCulture = new CultureInfo("th-TH");
            try
            {
                foreach (var post in posts)
                    Assert.True((await BlueskyPostingEngine.PostAsync(post, client, dryRun: false)).success);
            }
            finally
            {
                // The finally block restores the culture even when an assertion fails, so later
                // code runs under the original culture.
                CultureInfo.CurrentCulture = culture;
            }

            var records = Records(stub);
            // Five posts give six records because the last post, which has both a photo and a
            // clip, is split in two.
            Assert.Equal(6, records.Count);
            // The text is built as the original text, a blank line, then the hashtags joined by
            // single spaces, using Environment.NewLine.
            Assert.Equal("Hello" + Environment.NewLine + Environment.NewLine + "#travel #sea", records[0].GetProperty("text").GetString());
            // createdAt is expected in ISO 8601 form with milliseconds and a Z suffix, taken from
            // the UTC timestamp.
            Assert.Equal("2024-05-01T12:00:00.000Z", records[0].GetProperty("createdAt").GetString());
            // A text-only post has no embed property at all, not an empty one.
            Assert.False(records[0].TryGetProperty("embed", out _));
            Assert.Equal(new[] { Link(red) }, EmbeddedImageLinks(records[1]));
            // Image order in the embed follows the order of ImagePaths.
            Assert.Equal(new[] { Link(red), Link(blue) }, EmbeddedImageLinks(records[2]));
            var videoEmbed = records[3].GetProperty("embed");
            Assert.Equal("app.bsky.embed.video", videoEmbed.GetProperty("$type").GetString());
            Assert.Equal("video/mp4", videoEmbed.GetProperty("video").GetProperty("mimeType").GetString());
            Assert.Equal(Link(video), videoEmbed.GetProperty("video").GetProperty("ref").GetProperty("$link").GetString());
            // A photo beside a video: the video goes out as a video post and the photo as an image post.
            Assert.Equal(Link(video), records[4].GetProperty("embed").GetProperty("video").GetProperty("ref").GetProperty("$link").GetString());
            Assert.Equal(new[] { Link(red) }, EmbeddedImageLinks(records[5]));
        }

        [Fact]
        public async Task PostAsync_WithPerImageCaptions_SendsOnePostPerIncludedImage()
        {
            var stub = StartStub();
            string a = Png("a.png", Color.Red), b = Png("b.png", Color.Green), c = Png("c.png", Color.Blue);
            var post = new ParsedPost
            {
                ImagePaths = { a, b, c },
                PerMediaText = new List<string> { "first", "second", "third" },
                PerMediaIncludeInUpload = new List<bool> { true, false, true },
                PerMediaHashtags = new List<List<string>> { new List<string> { "#one" }, new List<string>(), new List<string> { "three" } },
            };

            // Image b is excluded. Each included image is sent as its own post, using its caption
            // and its own hashtags.
            var (logs, success) = await BlueskyPostingEngine.PostAsync(post, new BlueskyClient(SettingsManager.Current), dryRun: false);

            Assert.True(success);
            Assert.Contains("[INFO] 1 media item(s) excluded by user; uploading 2.", logs);
            var records = Records(stub);
            // "three" gains its '#' here too. With one hashtag per image, each text has just one
            // tag after the blank line.
            Assert.Equal(new[] { "first" + Environment.NewLine + Environment.NewLine + "#one", "third" + Environment.NewLine + Environment.NewLine + "#three" },
                records.Select(r => r.GetProperty("text").GetString()));
            Assert.Equal(new[] { Link(a) }, EmbeddedImageLinks(records[0]));
            Assert.Equal(new[] { Link(c) }, EmbeddedImageLinks(records[1]));
        }

        [Fact]
        public async Task PostAsync_ReportsFailure_ForAWrongAppPassword_AndForTextTheServerRefuses()
        {
            var stub = StartStub();
            // With a wrong password, the image post fails at the media upload step with 401,
            // before any post is created.
            SettingsManager.Current.BlueskyAppPassword = "wrong-password";
            var (logs, success) = await BlueskyPostingEngine.PostAsync(
                new ParsedPost { OriginalText = "Hi", ImagePaths = { Png("a.png", Color.Red) } }, new BlueskyClient(SettingsManager.Current), dryRun: false);
            Assert.False(success);
            Assert.Contains(logs, l => l.StartsWith("[ERROR] Failed to upload media:") && l.EndsWith("(HTTP 401)"));
            (logs, success) = await BlueskyPostingEngine.PostAsync(
                new ParsedPost { OriginalText = "Hi" }, new BlueskyClient(SettingsManager.Current), dryRun: false);
            Assert.False(success);
            Assert.Contains("[ERROR] Failed to create post (HTTP 401)", logs);

            // With the right password restored, 301 characters is one over Bluesky's 300-character
            // limit, and the server answers 400.
            SettingsManager.Current.BlueskyAppPassword = AppPassword;
            (logs, success) = await BlueskyPostingEngine.PostAsync(
                new ParsedPost { OriginalText = new string('x', 301) }, new BlueskyClient(SettingsManager.Current), dryRun: false);
            Assert.False(success);
            Assert.Contains("[ERROR] Failed to create post (HTTP 400)", logs);
            // None of the three failed attempts produced a record.
            Assert.Empty(stub.Records);
        }

        [Fact]
        public async Task PostAlbumAsync_StopsWhenTheSessionLimitIsReached()
        {
            var stub = StartStub();
            var album = new AlbumGroup
            {
                AlbumName = "Trip",
                Posts = Enumerable.Range(1, 3).Select(i => new ParsedPost { OriginalText = "Day " + i, Timestamp = new DateTime(2024, 5, i) }).ToList()
            };
            // The counter is shared by two callbacks: the first decides whether another upload may
            // start, and the second runs after each upload.
            int uploads = 0;

            // Once two uploads are done the check returns false, and album posting stops before
            // the third post.
            var logs = await BlueskyPostingEngine.PostAlbumAsync(album, AlbumPostingMode.Thread, AlbumRootStyle.TitleOnly,
                new BlueskyClient(SettingsManager.Current), dryRun: false, () => uploads < 2, () => uploads++);

            Assert.Equal(2, uploads);
            Assert.Equal(new[] { "Day 1", "Day 2" }, Records(stub).Select(r => r.GetProperty("text").GetString()));
            // PostedToBluesky is set only on the posts that actually went out.
            Assert.Equal(new[] { true, true, false }, album.Posts.Select(p => p.PostedToBluesky));
            Assert.Contains("[INFO] Album posting stopped (session upload limit reached).", logs);
        }
    }
}
