/*
 * xUnit tests that build each WinForms dialog directly, show it so its Load handlers run, and then
 * drive it through TestBase helpers that fetch private controls by field name and press buttons by
 * name. They check that captions are English text rather than localization keys, and that dialogs
 * write their results into the stores they share: the settings file under TempRoot, hashtags.json
 * beside the test binaries, the feed list and the ParsedPost objects handed in. Several tests
 * remove or reset what they stored at the end, because those stores outlive a single test.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using FbZipToBluesky.Localization;
using FbZipToBluesky.Models;
using FbZipToBluesky.Services;
using Microsoft.Web.WebView2.WinForms;
using Xunit;

namespace FbZipToBluesky.Tests
{
    public class DialogTests : TestBase
    {
        /// <summary>
        /// Walks the control tree depth-first, yielding each control's text and, for a MenuStrip,
        /// every top-level item after its direct drop-down entries; items nested deeper than one
        /// drop-down level are not visited.
        /// </summary>
        private static IEnumerable<string> Captions(Control control)
        {
            yield return control.Text;
            if (control is MenuStrip menu)
                foreach (var item in menu.Items.OfType<ToolStripMenuItem>().SelectMany(i => i.DropDownItems.OfType<ToolStripItem>().Append(i)))
                    yield return item.Text;
            foreach (Control child in control.Controls)
                foreach (var text in Captions(child))
                    yield return text;
        }

        /// <summary>
        /// Three fresh posts on every call: index 0 has two images and two extracted texts, index 1
        /// one video, index 2 text only. Tests rely on these positions.
        /// </summary>
        private List<ParsedPost> Posts() => new List<ParsedPost>
        {
            new ParsedPost { OriginalText = "Photos", ExtractedTexts = { "Beach day", "Sunset walk" }, ImagePaths = { Png("a.png", Color.Red), Png("b.png", Color.Blue) } },
            new ParsedPost { OriginalText = "Clip", VideoPaths = { FileOf("clip.mp4", "video bytes") } },
            new ParsedPost { OriginalText = "Just words" },
        };

        [Fact]
        public void EveryKeyUsedUnderSrc_HasAnEnglishText()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // Climbs from the test binaries to the first folder holding src/FbZipToBluesky.csproj;
            // if none exists, GetDirectoryName eventually gives null and Path.Combine throws.
            while (!File.Exists(Path.Combine(dir, "src", "FbZipToBluesky.csproj")))
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar))!;
            // Only literal string arguments to LocalizationManager.Get are found, so keys built at
            // run time are not checked.
            var keys = Directory.GetFiles(Path.Combine(dir, "src"), "*.cs", SearchOption.AllDirectories)
                .SelectMany(f => Regex.Matches(File.ReadAllText(f), @"LocalizationManager\.Get\(""([^""]+)""\)").Cast<Match>())
                .Select(m => m.Groups[1].Value).Distinct().ToList();

            // The lower bound makes the test fail if the pattern silently stops matching, instead
            // of passing on an empty key list.
            Assert.True(keys.Count > 113);
            // A missing key comes back as the key itself, as the next line asserts, so equality
            // here marks a key with no English text.
            Assert.Empty(keys.Where(k => LocalizationManager.Get(k) == k));
            Assert.Equal("No_Such_Key", LocalizationManager.Get("No_Such_Key"));
        }

        [Fact]
        public void EveryDialog_ShowsEnglishCaptions_NotKeys()
        {
            using var main = new Form1();
            var posts = Posts();
            var album = new AlbumGroup { AlbumName = "Trip", Posts = posts };
            // The expected titles contain typographic dashes, so they must match the localized
            // strings character for character.
            var forms = new (Form Form, string Title)[]
            {
                (main, "FbZipToBluesky"),
                (new AboutForm(), "About"),
                (new FormLogin(), "Bluesky Login"),
                (new SettingsForm(), "Settings"),
                (new LicenseForm(), "License"),
                (new HashtagManagerForm(), "Hashtag Manager"),
                (new HashtagPickerForm(new string[0]), "Select hashtags"),
                (new BlueskyListPickerForm(""), "Select feed"),
                (new ZipInspectForm(""), "ZIP structure — "),
                (new AlbumPreview(album), "Album Preview"),
                (new AlbumDryRunPreview(new List<AlbumGroup> { album }), "Album Dry‑Run Preview"),
                (new FormPreview(posts), "Preview Post"),
                (new BatchReviewForm(main, posts), "Review all posts — Batch"),
            };
            foreach (var (form, title) in forms)
            {
                form.Show();
                Assert.Equal(title, form.Text);
                // The pattern catches captions shaped like a key, such as Main_Start, while
                // English such as Dry run or Start does not match.
                Assert.DoesNotContain(Captions(form), t => Regex.IsMatch(t ?? "", @"^[A-Z][A-Za-z]*_[A-Za-z]+$"));
                form.Dispose();
            }
        }

        [Fact]
        public void Login_SavesTheCredentialsEncrypted_OnlyWhenAsked_AndHandsOverAClient()
        {
            string settingsFile = Path.Combine(TempRoot, "FbZipToBluesky", "settings.json");
            // The unsaved run comes after the saved one, so it also shows that clearing the
            // checkbox empties credentials stored earlier.
            foreach (bool save in new[] { true, false })
            {
                using var login = new FormLogin();
                login.Show();
                Field<TextBox>(login, "txtHandle").Text = " bob.test ";
                Field<TextBox>(login, "txtPassword").Text = "pass-word-1234";
                Field<CheckBox>(login, "chkSaveCredentials").Checked = save;
                Click(login, "btnLogin");

                Assert.Equal(DialogResult.OK, login.DialogResult);
                Assert.NotNull(login.Client);
                // The handle is typed with spaces around it and stored trimmed.
                Assert.Equal("bob.test", SettingsManager.Current.BlueskyHandle);
                string json = File.ReadAllText(settingsFile);
                // The password must never appear in plain text in the settings file, whichever way
                // the checkbox is set.
                Assert.DoesNotContain("pass-word-1234", json);
                Assert.Equal(save ? "bob.test" : "", CredentialProtection.Decrypt(SettingsManager.Current.EncryptedHandle));
                Assert.Equal(save ? "pass-word-1234" : "", CredentialProtection.Decrypt(SettingsManager.Current.EncryptedPassword));
            }
        }

        [Fact]
        public void Settings_OkSavesTheChoices()
        {
            using var form = new SettingsForm();
            form.Show();
            // Combo indexes are set by casting the enums, which relies on each combo listing its
            // items in enum order.
            Field<ComboBox>(form, "cmbPostingMode").SelectedIndex = (int)PostingMode.Albums;
            Field<ComboBox>(form, "cmbAlbumRootStyle").SelectedIndex = (int)AlbumRootStyle.TitleDescription;
            Field<CheckBox>(form, "chkPauseBeforeAlbum").Checked = true;
            // Zero is the value CanUploadMore treats as no upload limit.
            Field<NumericUpDown>(form, "numMaxUploadsPerSession").Value = 0;
            Click(form, "btnOK");

            var s = SettingsManager.Current;
            Assert.Equal(PostingMode.Albums, s.PostingMode);
            Assert.Equal(AlbumRootStyle.TitleDescription, s.DefaultAlbumRootStyle);
            Assert.True(s.PauseBeforeAlbum);
            Assert.Equal(0, s.MaxUploadsPerSession);
            // The expected text shows enums stored as numbers in indented JSON.
            Assert.Contains("\"PostingMode\": 1", File.ReadAllText(Path.Combine(TempRoot, "FbZipToBluesky", "settings.json")));
            // SettingsManager.Current is shared by every test, so the two values other tests read
            // are set back.
            s.PostingMode = PostingMode.Posts;
            s.PauseBeforeAlbum = false;
        }

        [Fact]
        public void Hashtags_AreNormalisedOnce_AndThePickerPreselectsThem()
        {
            using (var manager = new HashtagManagerForm())
            {
                manager.Show();
                // Both spellings are trimmed, lowercased and given a # prefix, so the second add
                // is a duplicate and the list holds one #travel.
                foreach (var tag in new[] { "  Travel ", "#TRAVEL" })
                {
                    Field<TextBox>(manager, "txtNewTag").Text = tag;
                    Click(manager, "btnAdd");
                }
                Assert.Single(Field<ListBox>(manager, "listTags").Items.Cast<string>(), "#travel");
                Assert.Contains("\"#travel\"", File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "hashtags.json")));
            }

            using (var picker = new HashtagPickerForm(new[] { "Travel" }))
            {
                picker.Show();
                Assert.Equal(new[] { "#travel" }, picker.GetSelectedHashtags());
                // Added tags join the selection; removing the first selected one keeps the others.
                foreach (var tag in new[] { "alps", "sea" })
                {
                    Field<TextBox>(picker, "txtNew").Text = tag;
                    Click(picker, "btnAdd");
                }
                // With #travel, #alps and #sea selected, the expected result shows the removed tag
                // is #alps, first in alphabetical list order, and the rest return as #sea then
                // #travel.
                Click(picker, "btnRemoveFromList");
                Assert.Equal(new[] { "#sea", "#travel" }, picker.GetSelectedHashtags());
            }
            // #alps is already gone, so removing these two leaves none of this test's tags in the
            // shared store.
            HashtagManager.Remove("#travel");
            HashtagManager.Remove("#sea");
            Assert.DoesNotContain("#travel", HashtagManager.All);

            // A tag file that cannot be read is left as it is, and its tags are kept once it can be.
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "hashtags.json");
            // The file is cut short so Load cannot parse it; the following Add must leave those
            // bytes untouched, as the next assertion checks.
            File.WriteAllText(file, "[ \"#kept\",");
            HashtagManager.Load();
            HashtagManager.Add("#new");
            Assert.Equal("[ \"#kept\",", File.ReadAllText(file));
            File.WriteAllText(file, "[ \"#kept\" ]");
            HashtagManager.Add("#other");
            // Once the file parses again, the next save joins its #kept with #new, added while it
            // was unreadable, and #other.
            Assert.Equal(new[] { "#kept", "#new", "#other" }, HashtagManager.All);
            // ToList copies the tags first, because Remove changes All while the loop runs.
            foreach (var tag in HashtagManager.All.ToList())
                HashtagManager.Remove(tag);
        }

        [Fact]
        public void FeedPicker_AddsSelectsAndRemovesAFeed()
        {
            using var picker = new BlueskyListPickerForm("");
            picker.Show();
            // An empty feed list gives no selection, and an added feed becomes the selected one.
            Assert.Null(picker.GetSelectedList());
            Field<TextBox>(picker, "txtNew").Text = "at://did:plc:x/app.bsky.feed.generator/art";
            Click(picker, "btnAdd");
            Assert.Equal("at://did:plc:x/app.bsky.feed.generator/art", picker.GetSelectedList());
            Click(picker, "btnRemove");
            Assert.Null(picker.GetSelectedList());
            // Removing in the picker also deletes the feed from the shared BlueskyListManager
            // store.
            Assert.DoesNotContain("at://did:plc:x/app.bsky.feed.generator/art", BlueskyListManager.All);
        }

        [Fact]
        public void Preview_AssignsExtractedTexts_KeepsEachImagesCaption_AndNavigatesPosts()
        {
            var posts = Posts();
            using var preview = new FormPreview(posts);
            preview.Show();
            var post = posts[0];
            // Showing the preview fills one empty caption per image of the first post.
            Assert.Equal(new[] { "", "" }, post.PerMediaText);

            // Index 0 of the combo is not an extracted text, so index 2 picks ExtractedTexts[1],
            // Sunset walk, and is stored as 1; a typed caption is stored as -1.
            Field<ComboBox>(preview, "cmbAssociateExtracted").SelectedIndex = 2;
            Assert.Equal("Sunset walk", Field<TextBox>(preview, "txtPostText").Text);
            Assert.Equal("Sunset walk", Field<Label>(preview, "lblBlueskyPostText").Text);

            Click(preview, "btnNextImage");
            Assert.Equal("2/2", Field<Label>(preview, "lblImageCounter").Text);
            Field<TextBox>(preview, "txtPostText").Text = "My own caption";
            // Moving between images saves the caption of the image being left, which is why both
            // captions are kept.
            Click(preview, "btnPrevImage");
            Assert.Equal(new[] { "Sunset walk", "My own caption" }, post.PerMediaText);
            Assert.Equal(new[] { 1, -1 }, post.PerMediaExtractedTextIndex);

            Field<CheckBox>(preview, "chkIncludePost").Checked = false;
            Assert.False(post.IncludePostInUpload);
            Field<TextBox>(preview, "txtPostText").Text = "Sunset walk, edited";
            // Going back from the first post wraps to the last, 3/3, and the edit made to the
            // first image is saved before leaving.
            Click(preview, "btnPrevPost");
            Assert.Equal("3/3", Field<Label>(preview, "lblPostCounter").Text);
            Assert.Equal("Just words", preview.FinalText);
            Assert.Equal("Sunset walk, edited", post.PerMediaText![0]);

            // A video's thumbnail is filled by its file name label, and a click there shows the video.
            using var mixed = new FormPreview(new ParsedPost { ImagePaths = { post.ImagePaths[0] }, VideoPaths = { posts[1].VideoPaths[0] } });
            mixed.Show();
            // The second thumbnail belongs to the video, since videos follow images; its first
            // nested control is the file-name label, whose protected OnClick is invoked through
            // reflection.
            var videoLabel = Field<FlowLayoutPanel>(mixed, "flowThumbnails").Controls[1].Controls[0].Controls[0];
            typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(videoLabel, new object[] { EventArgs.Empty });
            Assert.Equal("2/2", Field<Label>(mixed, "lblImageCounter").Text);
        }

        [Fact]
        public void Batch_SelectsPostsByType()
        {
            using var main = new Form1();
            var posts = Posts();
            using var batch = new BatchReviewForm(main, posts);
            batch.Show();
            // The post list must end above the action buttons panel so no row is hidden behind it.
            Assert.True(Field<Panel>(batch, "pnlListHost").Bottom <= Field<Panel>(batch, "pnlBatchActions").Top);

            Click(batch, "btnDeselectAll");
            Assert.All(posts, p => Assert.False(p.IncludePostInUpload));
            Click(batch, "btnSelectVideos");
            Click(batch, "btnSelectTextOnly");
            // The select buttons add to the current choice rather than replacing it, so after
            // deselecting all, videos and text-only posts end up included and the image post does
            // not.
            Assert.Equal(new[] { false, true, true }, posts.Select(p => p.IncludePostInUpload));
            // Column 3 of the list shows each post's batch status.
            Assert.Equal("Not in batch", Field<ListView>(batch, "lstPosts").Items[0].SubItems[3].Text);
        }

        [Fact]
        public void AlbumPreview_ReordersPostsAndMedia_AndSkipIsAbort()
        {
            var posts = Posts();
            string firstImage = posts[0].ImagePaths[0];
            using var preview = new AlbumPreview(new AlbumGroup { AlbumName = "Trip", Posts = posts });
            preview.Show();

            Click(preview, "btnImgDown");
            // Moving the first image down edits the post's own ImagePaths list in place.
            Assert.Equal(firstImage, posts[0].ImagePaths[1]);
            Click(preview, "btnPostDown");
            Assert.Same(posts[0], preview.FinalPostOrder[1]);
            Field<ComboBox>(preview, "cmbAlbumMode").SelectedIndex = 2;
            // Index 2 is Hybrid because the combo lists modes in enum order.
            Assert.Equal(AlbumPostingMode.Hybrid, preview.SelectedAlbumMode);
            Click(preview, "btnSkip");
            // Skip closes with Abort, which Form1's album loop treats as skip this album.
            Assert.Equal(DialogResult.Abort, preview.DialogResult);
        }

        [Fact]
        public void AlbumDryRunPreview_ShowsPicturesAndNamesTheSelectedVideo()
        {
            var posts = Posts();
            using var preview = new AlbumDryRunPreview(new List<AlbumGroup> { new AlbumGroup { AlbumName = "Trip", Posts = posts } });
            preview.Show();
            Assert.True(Field<PictureBox>(preview, "picturePreview").Visible);

            Field<ListBox>(preview, "lstPosts").SelectedIndex = 1;
            // The WebView2 type built here is a Label whose Text is the local path of its source,
            // so the check compares that path with the video file.
            var video = Field<WebView2>(preview, "videoPreview");
            Assert.True(video.Visible);
            Assert.Equal(posts[1].VideoPaths[0], video.Text);
        }
    }
}
