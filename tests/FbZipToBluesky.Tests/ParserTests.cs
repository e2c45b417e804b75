/*
 * These tests build archives with TestBase's Zip, Png and FileOf helpers and feed them to
 * FacebookZipParser through Parse, ParseMultiple or ParseJsonWithMedia. They then check each
 * post's text, its matched media, the album count and MediaMatchLog. The three JSON constants are
 * small post exports whose media uri values must line up with the ZIP entry paths or media-folder
 * files that each test creates. The last test also opens ZipInspectForm on an archive the parser
 * rejects and reads its report.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using FbZipToBluesky.Models;
using FbZipToBluesky.Services;
using Xunit;

namespace FbZipToBluesky.Tests
{
    public class ParserTests : TestBase
    {
        /// <summary>
        /// The export holds three posts. The first two each carry text and one photo in separate
        /// media folders. The third has only a title, with no data or attachments, so it exercises
        /// the title fallback.
        /// </summary>
        private const string FacebookPostsJson = @"[
  { ""timestamp"": 1700000000, ""title"": ""Alex Example updated his status."",
    ""data"": [ { ""post"": ""Beach day with friends"" } ],
    ""attachments"": [ { ""data"": [ { ""media"": { ""uri"": ""your_facebook_activity/posts/media/Beach_1/photo_2222222_a.png"", ""creation_timestamp"": 1700000000 } } ] } ] },
  { ""timestamp"": 1700003600, ""title"": ""Alex Example updated his status."",
    ""data"": [ { ""post"": ""Mountain hike"" } ],
    ""attachments"": [ { ""data"": [ { ""media"": { ""uri"": ""your_facebook_activity/posts/media/Hike_1/photo_1111111_b.png"" } } ] } ] },
  { ""timestamp"": 1700007200, ""title"": ""Alex Example shared a memory."" }
]";

        /// <summary>
        /// One entry carries a title and two media items. The parser turns it into two posts: the
        /// first gets the title and the second gets empty text.
        /// </summary>
        private const string InstagramPostsJson = @"[
  { ""title"": ""Sunset"", ""creation_timestamp"": 1700000000,
    ""media"": [ { ""uri"": ""media/posts/202311/sun_a.png"", ""creation_timestamp"": 1700000000 },
               { ""uri"": ""media/posts/202311/sun_b.png"", ""creation_timestamp"": 1700000000 } ] }
]";

        /// <summary>
        /// The two photos share one folder and one long leading digit run, and differ only in the
        /// last digit group, so matching has to use the whole name.
        /// </summary>
        private const string DatedPostsJson = @"[
  { ""timestamp"": 1700000000, ""data"": [ { ""post"": ""Morning"" } ],
    ""attachments"": [ { ""data"": [ { ""media"": { ""uri"": ""your_facebook_activity/posts/media/Day_1/IMG_20231105_080000.png"" } } ] } ] },
  { ""timestamp"": 1700003600, ""data"": [ { ""post"": ""Evening"" } ],
    ""attachments"": [ { ""data"": [ { ""media"": { ""uri"": ""your_facebook_activity/posts/media/Day_1/IMG_20231105_200000.png"" } } ] } ] }
]";

        /// <summary>
        /// Each call writes a fresh archive in which every media entry path equals a uri in
        /// FacebookPostsJson.
        /// </summary>
        private string FacebookZip()
        {
            // Archive order puts the second post's photo first, so a sequential fallback would swap them.
            return Zip("facebook.zip",
                ("your_facebook_activity/posts/media/Hike_1/photo_1111111_b.png", Png("b.png", Color.Blue)),
                ("your_facebook_activity/posts/media/Beach_1/photo_2222222_a.png", Png("a.png", Color.Red)),
                ("your_facebook_activity/posts/your_posts_1.json", FacebookPostsJson));
        }

        /// <summary>
        /// The JSON's uri values lack the your_instagram_activity/ prefix that the media entries
        /// carry, so matching has to bridge that difference.
        /// </summary>
        private string InstagramZip() => Zip("instagram.zip",
            ("your_instagram_activity/content/posts_1.json", InstagramPostsJson),
            ("your_instagram_activity/media/posts/202311/sun_a.png", Png("sun_a.png", Color.Orange)),
            ("your_instagram_activity/media/posts/202311/sun_b.png", Png("sun_b.png", Color.Yellow)));

        [Fact]
        public void FacebookZip_GivesEachPostItsOwnTextAndPhoto()
        {
            string facebookZip = FacebookZip();
            var result = new FacebookZipParser().Parse(facebookZip);

            Assert.Contains("Detected Facebook JSON inside ZIP.", result.MediaMatchLog);
            var posts = result.AllPosts;
            // The count includes the title-only post, so posts with no text or media are kept, not
            // dropped.
            Assert.Equal(3, posts.Count);
            Assert.Equal("Beach day with friends", posts[0].OriginalText);
            Assert.Equal("photo_2222222_a.png", Path.GetFileName(Assert.Single(posts[0].ImagePaths)));
            Assert.Equal("Mountain hike", posts[1].OriginalText);
            Assert.Equal("photo_1111111_b.png", Path.GetFileName(Assert.Single(posts[1].ImagePaths)));
            Assert.Equal(new[] { "Beach day with friends" }, posts[0].ExtractedTexts);
            // A post with no text of its own still gets its title.
            Assert.Equal("Alex Example shared a memory.", posts[2].OriginalText);
            Assert.Empty(posts[2].ImagePaths);
            // The three posts are grouped into two albums.
            Assert.Equal(2, result.Albums.Count);

            // Photos named by date share a long digit run, and "Beach Day.png" and "beach_day.png"
            // normalise alike: each post still gets its own photo, from one ZIP or several.
            string dated = Zip("dated.zip",
                ("your_facebook_activity/posts/media/Day_1/IMG_20231105_200000.png", Png("evening.png", Color.Blue)),
                ("your_facebook_activity/posts/media/Day_1/IMG_20231105_080000.png", Png("morning.png", Color.Red)),
                ("your_facebook_activity/posts/media/Day_1/Beach Day.png", Png("beach.png", Color.Green)),
                ("your_facebook_activity/posts/media/Day_2/beach_day.png", Png("beach2.png", Color.Green)),
                ("your_facebook_activity/posts/your_posts_1.json", DatedPostsJson));
            // The same checks run on a single parse and on a merge with facebookZip. Adding a
            // second archive must not let its photos steal the dated posts' matches.
            foreach (var parsed in new[] { new FacebookZipParser().Parse(dated), new FacebookZipParser().ParseMultiple(new[] { dated, facebookZip }) })
            {
                // The evening photo comes first in archive order, so a sequential or prefix-based
                // match would hand it to Morning.
                Assert.Equal("IMG_20231105_080000.png", Path.GetFileName(parsed.AllPosts.Single(p => p.OriginalText == "Morning").ImagePaths.Single()));
                Assert.Equal("IMG_20231105_200000.png", Path.GetFileName(parsed.AllPosts.Single(p => p.OriginalText == "Evening").ImagePaths.Single()));
            }
        }

        [Fact]
        public void InstagramJsonInZip_IsStillInstagram_AndSeveralZipsMerge()
        {
            string instagramZip = InstagramZip();
            var instagram = new FacebookZipParser().Parse(instagramZip);
            Assert.Contains("Detected Instagram JSON inside ZIP.", instagram.MediaMatchLog);
            // A single Instagram entry with two media items becomes two posts, and only the first
            // carries the entry's title.
            Assert.Equal(new[] { "Sunset", "" }, instagram.AllPosts.Select(p => p.OriginalText));
            Assert.Equal(new[] { "sun_a.png", "sun_b.png" }, instagram.AllPosts.Select(p => Path.GetFileName(Assert.Single(p.ImagePaths))));
            Assert.All(instagram.AllPosts, p => Assert.Equal("Instagram", p.AlbumName));

            // Merging adds up each archive's posts: 3 Facebook and 2 Instagram make 5.
            var merged = new FacebookZipParser().ParseMultiple(new[] { FacebookZip(), instagramZip });
            Assert.Equal(5, merged.AllPosts.Count);
            // The Instagram posts all share the album "Instagram", so the merge has Facebook's two
            // albums plus that one.
            Assert.Equal(3, merged.Albums.Count);
            Assert.Equal("photo_2222222_a.png", Path.GetFileName(merged.AllPosts.Single(p => p.OriginalText == "Beach day with friends").ImagePaths.Single()));
        }

        [Fact]
        public void ParseJsonWithMedia_FindsMediaInTheFolder_ForBothKinds_AndRefusesAnEmptyFile()
        {
            // Instagram files are laid out along their uri paths under media. The Facebook photo
            // sits directly in media, not under its uri's folders, so it can only be found by file
            // name.
            string media = Path.Combine(Dir, "media");
            Directory.CreateDirectory(Path.Combine(media, "posts", "202311"));
            File.Copy(Png("x.png", Color.Red), Path.Combine(media, "posts", "202311", "sun_a.png"));
            File.Copy(Png("y.png", Color.Red), Path.Combine(media, "posts", "202311", "sun_b.png"));
            File.Copy(Png("z.png", Color.Red), Path.Combine(media, "photo_1111111_b.png"));

            var instagram = new FacebookZipParser().ParseJsonWithMedia(ArchiveJsonKind.InstagramPosts, FileOf("ig.json", InstagramPostsJson), media);
            Assert.Equal(new[] { "sun_a.png", "sun_b.png" }, instagram.AllPosts.Select(p => Path.GetFileName(Assert.Single(p.ImagePaths))));
            // Matched paths come back as full paths inside the given media folder.
            Assert.StartsWith(Path.GetFullPath(media), instagram.AllPosts[0].ImagePaths[0]);

            var facebook = new FacebookZipParser().ParseJsonWithMedia(ArchiveJsonKind.FacebookPosts, FileOf("fb.json", FacebookPostsJson), media);
            Assert.Equal("Mountain hike", facebook.AllPosts[1].OriginalText);
            // The Hike_1 uri resolves to the bare file at the root of the media folder.
            Assert.Equal(Path.Combine(Path.GetFullPath(media), "photo_1111111_b.png"), Assert.Single(facebook.AllPosts[1].ImagePaths));

            // "{}" is valid JSON with no posts in it. Assert.Throws matches the exact type, so the
            // parser must throw a plain Exception here, not a subclass.
            var ex = Assert.Throws<Exception>(() => new FacebookZipParser().ParseJsonWithMedia(ArchiveJsonKind.FacebookPosts, FileOf("none.json", "{}"), media));
            Assert.StartsWith("No posts found in JSON.", ex.Message);
        }

        [Fact]
        public void ZipWithoutPostsFile_FailsToParse_AndTheInspectFormReportsItsEntries()
        {
            // The archive has neither a posts JSON nor a posts HTML file, only unrelated entries.
            string zip = Zip("other.zip", ("export/notes/readme.txt", "hello"), ("export/photos/p.png", Png("p.png", Color.Green)));

            // As above, this needs a plain Exception, whose message starts with the fixed
            // sentence.
            var ex = Assert.Throws<Exception>(() => new FacebookZipParser().Parse(zip));
            Assert.StartsWith("Could not find a posts JSON or HTML file in the ZIP.", ex.Message);

            // The inspect form accepts the same path the parser rejected and builds its report
            // when it is shown.
            using var form = new ZipInspectForm(zip);
            form.Show();
            string report = Field<TextBox>(form, "txtReport").Text;
            Assert.Contains("export/notes/readme.txt", report);
            Assert.Contains("No known posts file found", report);
            // The title uses only the archive's file name, not its full path.
            Assert.Equal("ZIP structure — other.zip", form.Text);
            // Enlarging the dialog grows the report and keeps the copy button below it.
            form.Height += 200;
            Assert.True(Field<Button>(form, "btnCopy").Top >= Field<TextBox>(form, "txtReport").Bottom);
        }
    }
}
