/*
 * These tests check two services. ReviewStateIo saves review edits from posts with SaveFromPosts,
 * writes and reads them as a file, and applies them with ApplyToPosts to a freshly parsed set of
 * posts with the same shape. A missing file reads as no edits, and malformed JSON throws.
 * LicenseValidator is pointed at the stub through a license_config.json file, and a saved approval
 * in settings does not count without the server accepting the key.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using FbZipToBluesky.Models;
using FbZipToBluesky.Services;
using Xunit;

namespace FbZipToBluesky.Tests
{
    public class ServiceTests : TestBase
    {
        /// <summary>
        /// Each call builds the same two unedited posts, so a second call stands in for a fresh
        /// parse of the same archive.
        /// </summary>
        private static List<ParsedPost> Parsed() => new List<ParsedPost>
        {
            new ParsedPost { OriginalText = "Trip", ExtractedTexts = { "Trip" }, ImagePaths = { "/m/a.png", "/m/b.png" } },
            new ParsedPost { OriginalText = "Words" },
        };

        [Fact]
        public void ReviewState_SavedAndLoaded_RestoresTheEditsOnFreshlyParsedPosts()
        {
            var edited = Parsed();
            // The per-media lists line up with ImagePaths by index: two images, so two entries in
            // each list.
            edited[0].PerMediaText = new List<string> { "first caption", "second caption" };
            edited[0].PerMediaExtractedTextIndex = new List<int> { 0, -1 };
            edited[0].PerMediaIncludeInUpload = new List<bool> { true, false };
            edited[0].PerMediaHashtags = new List<List<string>> { new List<string> { "#sea" }, new List<string>() };
            edited[0].PerMediaFeedUri = new List<string?> { null, "at://feed" };
            edited[0].AlbumName = "Summer";
            edited[1].IncludePostInUpload = false;
            edited[1].AlbumName = "Notes";
            edited[1].ExtractedTexts = new List<string> { "Edited words" };
            string file = Path.Combine(Dir, "review.json");

            ReviewStateIo.WriteToFile(ReviewStateIo.SaveFromPosts("export.zip", edited), file);
            var fresh = Parsed();
            ReviewStateIo.ApplyToPosts(fresh, ReviewStateIo.ReadFromFile(file));

            Assert.Equal(edited[0].PerMediaText, fresh[0].PerMediaText);
            Assert.Equal(edited[0].PerMediaExtractedTextIndex, fresh[0].PerMediaExtractedTextIndex);
            Assert.Equal(edited[0].PerMediaIncludeInUpload, fresh[0].PerMediaIncludeInUpload);
            // Only the first image's hashtag list is compared. The second image's list is left
            // empty when saved.
            Assert.Equal(new[] { "#sea" }, fresh[0].PerMediaHashtags![0]);
            Assert.Equal(edited[0].PerMediaFeedUri, fresh[0].PerMediaFeedUri);
            Assert.Equal("Summer", fresh[0].AlbumName);
            Assert.False(fresh[1].IncludePostInUpload);
            Assert.Equal("Notes", fresh[1].AlbumName);
            Assert.Equal(new[] { "Edited words" }, fresh[1].ExtractedTexts);
        }

        [Fact]
        public void ReviewState_MissingFileIsNothing_AndAMalformedOneThrows()
        {
            var posts = Parsed();
            // Reading a missing file yields state that ApplyToPosts accepts while leaving the
            // posts untouched, so PerMediaText stays null.
            ReviewStateIo.ApplyToPosts(posts, ReviewStateIo.ReadFromFile(Path.Combine(Dir, "missing.json")));
            Assert.Null(posts[0].PerMediaText);
            // ThrowsAny also accepts subclasses of JsonException.
            Assert.ThrowsAny<JsonException>(() => ReviewStateIo.ReadFromFile(FileOf("bad.json", "{ not json")));
        }

        [Fact]
        public void License_TheServerStandInRefusesKeys_AndASavedApprovalAloneIsNotEnough()
        {
            var stub = StartStub();
            // The config points LicenseVerifyUrl at the stub's service URL plus
            // api/license/verify.
            string config = FileOf(Path.Combine("..", "FbZipToBluesky", "license_config.json"),
                "{ \"LicenseVerifyUrl\": \"" + SettingsManager.Current.BlueskyServiceUrl + "api/license/verify\" }");
            try
            {
                // The allowed hashes are reloaded after the config is written, so the validator
                // sees it.
                LicenseValidator.RefreshAllowedHashes();
                Assert.False(LicenseValidator.IsValidKey("ABCD-1234-EFGH-5678"));
                // A key that is only whitespace is refused as well.
                Assert.False(LicenseValidator.IsValidKey("   "));

                SettingsManager.Current.LicenseApproved = true;
                SettingsManager.Current.ApprovedKeyHash = LicenseValidator.ComputeKeyHash("ABCD-1234-EFGH-5678");
                // The flag and a matching ApprovedKeyHash are both set, yet approval is still
                // refused, because the stub never accepted that key.
                Assert.False(LicenseValidator.IsLicenseApproved());
            }
            finally
            {
                File.Delete(config);
                // The config is deleted and the hashes refreshed again, so the validator does not
                // keep this test's settings.
                LicenseValidator.RefreshAllowedHashes();
            }
        }
    }
}
