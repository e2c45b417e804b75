/*
 * Browses a list of AlbumGroup items in three stages: albums, then the posts of the chosen album,
 * then that post's image and video files, with a preview pane beside them. Choosing an entry
 * clears the lists below it and refills the next list. It also selects that list's first entry, so
 * one choice runs down through the handlers to a previewed file. The list box indices map straight
 * onto positions in albums and album.Posts, so those lists must not change while the form is open.
 * Video files open in a WebView2 from a file URI, and all other files load into the picture box.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Microsoft.Web.WebView2.WinForms;
using FbZipToBluesky.Models;

namespace FbZipToBluesky
{
    public partial class AlbumDryRunPreview : System.Windows.Forms.Form
    {
        private readonly List<AlbumGroup> albums;

        public AlbumDryRunPreview(List<AlbumGroup> albums)
        {
            InitializeComponent();
            this.albums = albums;
            this.Load += AlbumDryRunPreview_Load;
            // Albums are listed here, in the constructor, while the localized captions wait for
            // the Load event.
            LoadAlbums();
        }

        private void AlbumDryRunPreview_Load(object? sender, EventArgs e)
        {
            try
            {
                Text = Localization.LocalizationManager.Get("AlbumDryRun_Title");

                lblTitle.Text = Localization.LocalizationManager.Get("AlbumDryRun_Title");

                btnClose.Text = Localization.LocalizationManager.Get("Common_Close");
            }
            catch { }
        }

        private void LoadAlbums()
        {
            lstAlbums.Items.Clear();

            foreach (var a in albums)
                lstAlbums.Items.Add(a.AlbumName);

            // With no albums nothing is selected, so the posts and media lists stay empty and no
            // preview appears.
            if (lstAlbums.Items.Count > 0)
                lstAlbums.SelectedIndex = 0;
        }

        private void lstAlbums_SelectedIndexChanged(object? sender, EventArgs e)
        {
            lstPosts.Items.Clear();
            lstMedia.Items.Clear();
            picturePreview.Visible = false;
            videoPreview.Visible = false;

            if (lstAlbums.SelectedIndex < 0)
                return;

            var album = albums[lstAlbums.SelectedIndex];

            foreach (var post in album.Posts)
                lstPosts.Items.Add($"Post #{post.Index} ({post.ImagePaths.Count} images, {post.VideoPaths.Count} videos)");

            if (lstPosts.Items.Count > 0)
                lstPosts.SelectedIndex = 0;
        }

        private void lstPosts_SelectedIndexChanged(object? sender, EventArgs e)
        {
            lstMedia.Items.Clear();
            picturePreview.Visible = false;
            videoPreview.Visible = false;

            if (lstAlbums.SelectedIndex < 0 || lstPosts.SelectedIndex < 0)
                return;

            var album = albums[lstAlbums.SelectedIndex];
            var post = album.Posts[lstPosts.SelectedIndex];

            foreach (var img in post.ImagePaths)
                lstMedia.Items.Add(Path.GetFileName(img));

            // Images are listed before videos, the same order the media handler searches when it
            // maps a name back to a path.
            foreach (var vid in post.VideoPaths)
                lstMedia.Items.Add(Path.GetFileName(vid));

            if (lstMedia.Items.Count > 0)
                lstMedia.SelectedIndex = 0;
        }

        private void lstMedia_SelectedIndexChanged(object? sender, EventArgs e)
        {
            picturePreview.Visible = false;
            videoPreview.Visible = false;

            if (lstAlbums.SelectedIndex < 0 || lstPosts.SelectedIndex < 0 || lstMedia.SelectedIndex < 0)
                return;

            var album = albums[lstAlbums.SelectedIndex];
            var post = album.Posts[lstPosts.SelectedIndex];

            string fileName = lstMedia.SelectedItem!.ToString()!;

            // Matches on the listed file name alone: the first path with that file name wins, with
            // images searched before videos.
            string? fullPath =
                post.ImagePaths.FirstOrDefault(p => Path.GetFileName(p).Equals(fileName, StringComparison.OrdinalIgnoreCase)) ??
                post.VideoPaths.FirstOrDefault(p => Path.GetFileName(p).Equals(fileName, StringComparison.OrdinalIgnoreCase));

            if (fullPath == null || !File.Exists(fullPath))
                return;

            // Only .mp4, .mov and .m4v, in any letter case, count as video; any other extension is
            // loaded as an image.
            string ext = Path.GetExtension(fullPath).ToLowerInvariant();

            if (ext == ".mp4" || ext == ".mov" || ext == ".m4v")
            {
                picturePreview.Visible = false;
                videoPreview.Visible = true;

                videoPreview.Source = new Uri(fullPath);
            }
            else
            {
                videoPreview.Visible = false;
                picturePreview.Visible = true;

                // The picture shown before is disposed once the new one has loaded.
                var previous = picturePreview.Image;
                picturePreview.Image = LoadImageUnlocked(fullPath);
                previous?.Dispose();
            }
        }

        /// <summary>
        /// Decodes from a stream opened with FileShare.ReadWrite, then copies the result into a new
        /// Bitmap. Both the stream and the decoded image can then be disposed, and the returned
        /// bitmap keeps no hold on the file.
        /// </summary>
        private Image LoadImageUnlocked(string path)
        {
            using var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            using var img = Image.FromStream(fs);
            return new Bitmap(img);
        }

        private void btnClose_Click(object? sender, EventArgs e)
        {
            Close();
        }
    }
}
