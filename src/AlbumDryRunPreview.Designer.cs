namespace FbZipToBluesky
{
    partial class AlbumDryRunPreview
    {
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.Label lblTitle;
        private System.Windows.Forms.ListBox lstAlbums;
        private System.Windows.Forms.ListBox lstPosts;
        private System.Windows.Forms.ListBox lstMedia;
        private System.Windows.Forms.PictureBox picturePreview;
        private Microsoft.Web.WebView2.WinForms.WebView2 videoPreview;
        private System.Windows.Forms.Button btnClose;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            lblTitle = new System.Windows.Forms.Label();
            lstAlbums = new System.Windows.Forms.ListBox();
            lstPosts = new System.Windows.Forms.ListBox();
            lstMedia = new System.Windows.Forms.ListBox();
            picturePreview = new System.Windows.Forms.PictureBox();
            videoPreview = new Microsoft.Web.WebView2.WinForms.WebView2();
            btnClose = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)picturePreview).BeginInit();
            ((System.ComponentModel.ISupportInitialize)videoPreview).BeginInit();
            SuspendLayout();

            // -----------------------------------------------------------------
            // lblTitle
            // -----------------------------------------------------------------
            lblTitle.AutoSize = true;
            lblTitle.Location = new System.Drawing.Point(12, 12);
            lblTitle.Name = "lblTitle";
            lblTitle.Size = new System.Drawing.Size(140, 13);
            lblTitle.Text = "Album Dry‑Run Preview";

            // -----------------------------------------------------------------
            // lstAlbums
            // -----------------------------------------------------------------
            lstAlbums.Anchor = System.Windows.Forms.AnchorStyles.Top
                             | System.Windows.Forms.AnchorStyles.Bottom
                             | System.Windows.Forms.AnchorStyles.Left;
            lstAlbums.Location = new System.Drawing.Point(15, 40);
            lstAlbums.Name = "lstAlbums";
            lstAlbums.Size = new System.Drawing.Size(250, 400);
            lstAlbums.SelectedIndexChanged += new System.EventHandler(lstAlbums_SelectedIndexChanged);

            // -----------------------------------------------------------------
            // lstPosts
            // -----------------------------------------------------------------
            lstPosts.Anchor = System.Windows.Forms.AnchorStyles.Top
                            | System.Windows.Forms.AnchorStyles.Bottom
                            | System.Windows.Forms.AnchorStyles.Left;
            lstPosts.Location = new System.Drawing.Point(275, 40);
            lstPosts.Name = "lstPosts";
            lstPosts.Size = new System.Drawing.Size(250, 400);
            lstPosts.SelectedIndexChanged += new System.EventHandler(lstPosts_SelectedIndexChanged);

            // -----------------------------------------------------------------
            // lstMedia
            // -----------------------------------------------------------------
            lstMedia.Anchor = System.Windows.Forms.AnchorStyles.Top
                            | System.Windows.Forms.AnchorStyles.Bottom
                            | System.Windows.Forms.AnchorStyles.Left;
            lstMedia.Location = new System.Drawing.Point(535, 40);
            lstMedia.Name = "lstMedia";
            lstMedia.Size = new System.Drawing.Size(250, 400);
            lstMedia.SelectedIndexChanged += new System.EventHandler(lstMedia_SelectedIndexChanged);

            // -----------------------------------------------------------------
            // picturePreview
            // -----------------------------------------------------------------
            picturePreview.Anchor = System.Windows.Forms.AnchorStyles.Top
                                  | System.Windows.Forms.AnchorStyles.Bottom
                                  | System.Windows.Forms.AnchorStyles.Right;
            picturePreview.Location = new System.Drawing.Point(795, 40);
            picturePreview.Name = "picturePreview";
            picturePreview.Size = new System.Drawing.Size(350, 400);
            picturePreview.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            picturePreview.Visible = false;

            // -----------------------------------------------------------------
            // videoPreview (WebView2)
            // -----------------------------------------------------------------
            videoPreview.Anchor = System.Windows.Forms.AnchorStyles.Top
                                | System.Windows.Forms.AnchorStyles.Bottom
                                | System.Windows.Forms.AnchorStyles.Right;
            videoPreview.Location = new System.Drawing.Point(795, 40);
            videoPreview.Name = "videoPreview";
            videoPreview.Size = new System.Drawing.Size(350, 400);
            videoPreview.Visible = false;

            // -----------------------------------------------------------------
            // btnClose
            // -----------------------------------------------------------------
            btnClose.Anchor = System.Windows.Forms.AnchorStyles.Bottom
                           | System.Windows.Forms.AnchorStyles.Right;
            btnClose.Location = new System.Drawing.Point(1060, 455);
            btnClose.Name = "btnClose";
            btnClose.Size = new System.Drawing.Size(85, 30);
            btnClose.Text = "Close";
            btnClose.Click += new System.EventHandler(btnClose_Click);

            // -----------------------------------------------------------------
            // AlbumDryRunPreview
            // -----------------------------------------------------------------
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(1160, 500);
            Controls.Add(lblTitle);
            Controls.Add(lstAlbums);
            Controls.Add(lstPosts);
            Controls.Add(lstMedia);
            Controls.Add(picturePreview);
            Controls.Add(videoPreview);
            Controls.Add(btnClose);
            MinimumSize = new System.Drawing.Size(1000, 500);
            Name = "AlbumDryRunPreview";
            Text = "Album Dry‑Run Preview";

            ((System.ComponentModel.ISupportInitialize)picturePreview).EndInit();
            ((System.ComponentModel.ISupportInitialize)videoPreview).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
