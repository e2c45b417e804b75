using System.Drawing;
using System.Windows.Forms;
using Microsoft.Web.WebView2.WinForms;

namespace FbZipToBluesky
{
    partial class AlbumPreview
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();

            base.Dispose(disposing);
        }

        private Label lblAlbumName;
        private TextBox txtAlbumName;

        private Label lblAlbumDescription;
        private TextBox txtAlbumDescription;

        private ListBox lstPosts;
        private Button btnPostUp;
        private Button btnPostDown;

        private ListBox lstImages;
        private Button btnImgUp;
        private Button btnImgDown;
        private PictureBox picturePreview;
        private WebView2 videoPreview;

        private Label lblAlbumMode;
        private ComboBox cmbAlbumMode;

        private Label lblRootStyle;
        private ComboBox cmbRootStyle;

        private Button btnOK;
        private Button btnSkip;
        private Button btnCancel;

        private void InitializeComponent()
        {
            this.lblAlbumName = new Label();
            this.txtAlbumName = new TextBox();

            this.lblAlbumDescription = new Label();
            this.txtAlbumDescription = new TextBox();

            this.lstPosts = new ListBox();
            this.btnPostUp = new Button();
            this.btnPostDown = new Button();

            this.lstImages = new ListBox();
            this.btnImgUp = new Button();
            this.btnImgDown = new Button();

            this.lblAlbumMode = new Label();
            this.cmbAlbumMode = new ComboBox();

            this.lblRootStyle = new Label();
            this.cmbRootStyle = new ComboBox();

            this.btnOK = new Button();
            this.btnSkip = new Button();
            this.btnCancel = new Button();

            this.SuspendLayout();

            // ------------------------------------------------------------
            // ALBUM NAME
            // ------------------------------------------------------------
            this.lblAlbumName.AutoSize = true;
            this.lblAlbumName.Location = new Point(12, 15);
            this.lblAlbumName.Text = "Album Name:";

            this.txtAlbumName.Location = new Point(110, 12);
            this.txtAlbumName.Size = new Size(650, 20);
            this.txtAlbumName.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

            // ------------------------------------------------------------
            // ALBUM DESCRIPTION
            // ------------------------------------------------------------
            this.lblAlbumDescription.AutoSize = true;
            this.lblAlbumDescription.Location = new Point(12, 45);
            this.lblAlbumDescription.Text = "Album Description:";

            this.txtAlbumDescription.Location = new Point(110, 42);
            this.txtAlbumDescription.Size = new Size(650, 50);
            this.txtAlbumDescription.Multiline = true;
            this.txtAlbumDescription.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

            // ------------------------------------------------------------
            // POST LIST
            // ------------------------------------------------------------
            this.lstPosts.Location = new Point(15, 110);
            this.lstPosts.Size = new Size(300, 290);
            this.lstPosts.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Bottom;
            this.lstPosts.SelectedIndexChanged += this.lstPosts_SelectedIndexChanged;

            this.btnPostUp.Location = new Point(321, 110);
            this.btnPostUp.Size = new Size(40, 30);
            this.btnPostUp.Text = "↑";
            this.btnPostUp.Click += this.btnPostUp_Click;

            this.btnPostDown.Location = new Point(321, 146);
            this.btnPostDown.Size = new Size(40, 30);
            this.btnPostDown.Text = "↓";
            this.btnPostDown.Click += this.btnPostDown_Click;

            // ------------------------------------------------------------
            // IMAGE LIST
            // ------------------------------------------------------------
            this.lstImages.Location = new Point(380, 110);
            this.lstImages.Size = new Size(250, 290);
            this.lstImages.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Bottom;
            this.lstImages.SelectedIndexChanged += this.lstImages_SelectedIndexChanged;

            this.btnImgUp.Location = new Point(636, 110);
            this.btnImgUp.Size = new Size(40, 30);
            this.btnImgUp.Text = "↑";
            this.btnImgUp.Click += this.btnImgUp_Click;

            this.btnImgDown.Location = new Point(636, 146);
            this.btnImgDown.Size = new Size(40, 30);
            this.btnImgDown.Text = "↓";
            this.btnImgDown.Click += this.btnImgDown_Click;

            // ------------------------------------------------------------
            // MEDIA PREVIEW
            // ------------------------------------------------------------
            this.picturePreview = new PictureBox();
            this.picturePreview.Location = new Point(690, 110);
            this.picturePreview.Size = new Size(350, 290);
            this.picturePreview.Anchor = AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Bottom;
            this.picturePreview.SizeMode = PictureBoxSizeMode.Zoom;
            this.picturePreview.Visible = false;

            this.videoPreview = new WebView2();
            this.videoPreview.Location = new Point(690, 110);
            this.videoPreview.Size = new Size(350, 290);
            this.videoPreview.Anchor = AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Bottom;
            this.videoPreview.Visible = false;

            // ------------------------------------------------------------
            // ALBUM MODE
            // ------------------------------------------------------------
            this.lblAlbumMode.AutoSize = true;
            this.lblAlbumMode.Location = new Point(12, 420);
            this.lblAlbumMode.Text = "Posting Mode:";

            this.cmbAlbumMode.Location = new Point(110, 417);
            this.cmbAlbumMode.Size = new Size(150, 21);
            this.cmbAlbumMode.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbAlbumMode.Items.AddRange(new object[] { "Thread", "Multi‑Image", "Hybrid" });

            this.lblRootStyle.AutoSize = true;
            this.lblRootStyle.Location = new Point(280, 420);
            this.lblRootStyle.Text = "Root Style:";

            this.cmbRootStyle.Location = new Point(350, 417);
            this.cmbRootStyle.Size = new Size(200, 21);
            this.cmbRootStyle.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbRootStyle.Items.AddRange(new object[]
            {
                "Title Only",
                "Title + First Image",
                "Title + Description",
                "Title + Desc + First Image"
            });

            // ------------------------------------------------------------
            // BUTTONS
            // ------------------------------------------------------------
            this.btnOK.Location = new Point(780, 460);
            this.btnOK.Size = new Size(80, 30);
            this.btnOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnOK.Text = "OK";
            this.btnOK.Click += this.btnOK_Click;

            this.btnSkip.Location = new Point(870, 460);
            this.btnSkip.Size = new Size(80, 30);
            this.btnSkip.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnSkip.Text = "Skip";
            this.btnSkip.Click += this.btnSkip_Click;

            this.btnCancel.Location = new Point(960, 460);
            this.btnCancel.Size = new Size(80, 30);
            this.btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.Click += this.btnCancel_Click;

            // ------------------------------------------------------------
            // FORM
            // ------------------------------------------------------------
            this.ClientSize = new Size(1050, 510);
            this.Text = "Album Preview";
            this.MinimumSize = new Size(900, 500);

            this.Controls.Add(this.lblAlbumName);
            this.Controls.Add(this.txtAlbumName);

            this.Controls.Add(this.lblAlbumDescription);
            this.Controls.Add(this.txtAlbumDescription);

            this.Controls.Add(this.lstPosts);
            this.Controls.Add(this.btnPostUp);
            this.Controls.Add(this.btnPostDown);

            this.Controls.Add(this.lstImages);
            this.Controls.Add(this.btnImgUp);
            this.Controls.Add(this.btnImgDown);
            this.Controls.Add(this.picturePreview);
            this.Controls.Add(this.videoPreview);

            this.Controls.Add(this.lblAlbumMode);
            this.Controls.Add(this.cmbAlbumMode);

            this.Controls.Add(this.lblRootStyle);
            this.Controls.Add(this.cmbRootStyle);

            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnSkip);
            this.Controls.Add(this.btnCancel);

            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
