/*
 * Shows one album for review before it is posted: the user edits its name and description,
 * reorders its posts and each post's media, previews the selected file, and picks a posting mode
 * and root style. The constructor copies the album's posts into workingPosts, which the post
 * buttons reorder and FinalPostOrder returns. Selecting a post rebuilds the media list, which
 * selects its first item and so triggers a preview. Media moves write new ImagePaths and
 * VideoPaths lists onto the selected post. The caller reads the Final and Selected properties
 * after the dialog closes with OK, Abort (Skip) or Cancel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using FbZipToBluesky.Models;
using System.IO;

namespace FbZipToBluesky
{
    public partial class AlbumPreview : Form
    {
        private AlbumGroup album;
        /// <summary>
        /// Built by ToList, so it is a new list and reordering it leaves the order of album.Posts
        /// unchanged.
        /// </summary>
        private List<ParsedPost> workingPosts;

        public string FinalAlbumName => txtAlbumName.Text;
        public string FinalAlbumDescription => txtAlbumDescription.Text;
        public List<ParsedPost> FinalPostOrder => workingPosts;
        /// <summary>
        /// These casts rely on the combo items being in the same order as the enum's values, e.g.
        /// index 2 ("Hybrid") becomes the value 2.
        /// </summary>
        public AlbumPostingMode SelectedAlbumMode => (AlbumPostingMode)cmbAlbumMode.SelectedIndex;
        public AlbumRootStyle SelectedRootStyle => (AlbumRootStyle)cmbRootStyle.SelectedIndex;

        public AlbumPreview(AlbumGroup album)
        {
            InitializeComponent();

            // The Load handler replaces the designer's fixed texts with localized ones.
            this.Load += AlbumPreview_Load;

            this.album = album;
            this.workingPosts = album.Posts.ToList();

            txtAlbumName.Text = album.AlbumName;
            txtAlbumDescription.Text = album.AlbumDescription;

            // Both combos start at index 0, so the Selected properties return the enum value 0
            // unless the user changes them.
            cmbAlbumMode.SelectedIndex = 0;
            cmbRootStyle.SelectedIndex = 0;

            // Selecting post 0 here fires lstPosts_SelectedIndexChanged, which fills the media
            // list for that post.
            RefreshPostList();
        }

        /// <summary>
        /// Rebuilds the rows from workingPosts so that row i always shows workingPosts[i]; every
        /// handler indexes workingPosts with lstPosts.SelectedIndex and depends on this match.
        /// </summary>
        private void RefreshPostList()
        {
            lstPosts.Items.Clear();

            foreach (var post in workingPosts)
            {
                lstPosts.Items.Add($"Post #{post.Index}  ({post.ImagePaths.Count} images, {post.VideoPaths.Count} videos)");
            }

            if (workingPosts.Count > 0)
                lstPosts.SelectedIndex = 0;
        }

        private void RefreshMediaList()
        {
            lstImages.Items.Clear();
            picturePreview.Visible = false;
            videoPreview.Visible = false;

            // Guards against no selection or a row index that workingPosts no longer holds.
            if (lstPosts.SelectedIndex < 0 || lstPosts.SelectedIndex >= workingPosts.Count)
                return;

            var post = workingPosts[lstPosts.SelectedIndex];

            // Images are listed before videos; the media move handlers build their combined list
            // in this same order so indexes line up.
            foreach (var p in post.ImagePaths)
                lstImages.Items.Add(Path.GetFileName(p));

            foreach (var p in post.VideoPaths)
                lstImages.Items.Add(Path.GetFileName(p));

            // Selecting the first item triggers lstImages_SelectedIndexChanged and shows its
            // preview.
            if (lstImages.Items.Count > 0)
                lstImages.SelectedIndex = 0;
        }

        private void lstPosts_SelectedIndexChanged(object sender, EventArgs e)
        {
            RefreshMediaList();
        }

        private void lstImages_SelectedIndexChanged(object sender, EventArgs e)
        {
            picturePreview.Visible = false;
            videoPreview.Visible = false;

            if (lstPosts.SelectedIndex < 0 || lstImages.SelectedIndex < 0)
                return;

            var post = workingPosts[lstPosts.SelectedIndex];
            var fileName = lstImages.SelectedItem.ToString();

            // Items are matched by file name. If two paths share a name, the first one is
            // previewed, and images are searched before videos.
            string path =
                post.ImagePaths.FirstOrDefault(p => Path.GetFileName(p).Equals(fileName, StringComparison.OrdinalIgnoreCase)) ??
                post.VideoPaths.FirstOrDefault(p => Path.GetFileName(p).Equals(fileName, StringComparison.OrdinalIgnoreCase));

            // A path that no longer exists on disk leaves both previews hidden.
            if (path == null || !File.Exists(path))
                return;

            var ext = Path.GetExtension(path).ToLowerInvariant();

            // Only these three extensions go to the video view; any other extension is loaded as
            // an image.
            if (ext == ".mp4" || ext == ".mov" || ext == ".m4v")
            {
                picturePreview.Visible = false;
                videoPreview.Visible = true;
                // The WebView2 control plays the file through a file URI built from the local
                // path.
                videoPreview.Source = new Uri(path);
            }
            else
            {
                videoPreview.Visible = false;
                picturePreview.Visible = true;
                // The picture shown before is disposed once the new one has loaded.
                var previous = picturePreview.Image;
                picturePreview.Image = LoadImageUnlocked(path);
                previous?.Dispose();
            }
        }

        /// <summary>
        /// Copies the decoded picture into a new Bitmap so the stream and source image can be
        /// disposed at once, leaving the file unlocked; FileShare.ReadWrite lets the file open even
        /// if another process has it open for writing.
        /// </summary>
        private System.Drawing.Image LoadImageUnlocked(string path)
        {
            using var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            using var img = System.Drawing.Image.FromStream(fs);
            return new System.Drawing.Bitmap(img);
        }

        private void btnPostUp_Click(object sender, EventArgs e)
        {
            int index = lstPosts.SelectedIndex;
            // No selection (-1) or the first post (0) cannot move up.
            if (index <= 0) return;

            var tmp = workingPosts[index];
            workingPosts[index] = workingPosts[index - 1];
            workingPosts[index - 1] = tmp;

            // RefreshPostList resets the selection to 0, so the moved post is reselected
            // afterwards: moving index 3 up swaps it with 2 and selects 2.
            RefreshPostList();
            lstPosts.SelectedIndex = index - 1;
        }

        private void btnPostDown_Click(object sender, EventArgs e)
        {
            int index = lstPosts.SelectedIndex;
            // With 5 posts, index 4 is the last and cannot move down.
            if (index < 0 || index >= workingPosts.Count - 1) return;

            var tmp = workingPosts[index];
            workingPosts[index] = workingPosts[index + 1];
            workingPosts[index + 1] = tmp;

            RefreshPostList();
            lstPosts.SelectedIndex = index + 1;
        }

        private void btnImgUp_Click(object sender, EventArgs e)
        {
            if (lstPosts.SelectedIndex < 0 || lstImages.SelectedIndex < 0)
                return;

            var post = workingPosts[lstPosts.SelectedIndex];

            // Mirrors the order shown in lstImages, so the list index selects the same item here.
            var combined = new List<(bool isImage, string path)>();
            combined.AddRange(post.ImagePaths.Select(p => (true, p)));
            combined.AddRange(post.VideoPaths.Select(p => (false, p)));

            int index = lstImages.SelectedIndex;
            // Images always come before videos in the post, so an item cannot cross that boundary.
            if (index <= 0 || combined[index].isImage != combined[index - 1].isImage)
                return;

            // Both items are of the same kind here, so the swap only reorders within ImagePaths or
            // within VideoPaths.
            var tmp = combined[index];
            combined[index] = combined[index - 1];
            combined[index - 1] = tmp;

            // rebuild lists
            post.ImagePaths = combined.Where(m => m.isImage).Select(m => m.path).ToList();
            post.VideoPaths = combined.Where(m => !m.isImage).Select(m => m.path).ToList();

            // RefreshMediaList selects item 0, so the moved item is reselected at its new
            // position, which also refreshes the preview.
            RefreshMediaList();
            lstImages.SelectedIndex = index - 1;
        }

        private void btnImgDown_Click(object sender, EventArgs e)
        {
            if (lstPosts.SelectedIndex < 0 || lstImages.SelectedIndex < 0)
                return;

            var post = workingPosts[lstPosts.SelectedIndex];

            var combined = new List<(bool isImage, string path)>();
            combined.AddRange(post.ImagePaths.Select(p => (true, p)));
            combined.AddRange(post.VideoPaths.Select(p => (false, p)));

            int index = lstImages.SelectedIndex;
            // With images [a, b] and video [v], selecting b (index 1) does nothing because index 2
            // is a video.
            if (index < 0 || index >= combined.Count - 1 || combined[index].isImage != combined[index + 1].isImage)
                return;

            var tmp = combined[index];
            combined[index] = combined[index + 1];
            combined[index + 1] = tmp;

            // rebuild lists
            post.ImagePaths = combined.Where(m => m.isImage).Select(m => m.path).ToList();
            post.VideoPaths = combined.Where(m => !m.isImage).Select(m => m.path).ToList();

            RefreshMediaList();
            lstImages.SelectedIndex = index + 1;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        private void btnSkip_Click(object sender, EventArgs e)
        {
            // Skip reports Abort, so the caller can tell it apart from Cancel.
            this.DialogResult = DialogResult.Abort;
            this.Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        private void AlbumPreview_Load(object sender, EventArgs e)
        {
            try
            {
                // If any lookup throws, the assignments after it are skipped and those controls
                // keep their designer text.
                this.Text = Localization.LocalizationManager.Get("AlbumPreview_Title");

                lblAlbumName.Text = Localization.LocalizationManager.Get("AlbumPreview_AlbumName");
                lblAlbumDescription.Text = Localization.LocalizationManager.Get("AlbumPreview_AlbumDescription");

                btnPostUp.Text = Localization.LocalizationManager.Get("AlbumPreview_PostUp");
                btnPostDown.Text = Localization.LocalizationManager.Get("AlbumPreview_PostDown");
                btnImgUp.Text = Localization.LocalizationManager.Get("AlbumPreview_ImgUp");
                btnImgDown.Text = Localization.LocalizationManager.Get("AlbumPreview_ImgDown");

                lblAlbumMode.Text = Localization.LocalizationManager.Get("AlbumPreview_PostingMode");
                lblRootStyle.Text = Localization.LocalizationManager.Get("AlbumPreview_RootStyle");

                btnOK.Text = Localization.LocalizationManager.Get("Common_OK");
                btnSkip.Text = Localization.LocalizationManager.Get("Common_Skip");
                btnCancel.Text = Localization.LocalizationManager.Get("Common_Cancel");
            }
            catch
            {
                // fail silently — UI still works without translations
            }
        }
    }
}
