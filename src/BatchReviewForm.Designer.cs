using System.Windows.Forms;

namespace FbZipToBluesky
{
    partial class BatchReviewForm
    {
        private System.ComponentModel.IContainer components = null;

        private ListView lstPosts;
        private ColumnHeader colPost;
        private ColumnHeader colType;
        private ColumnHeader colDetails;
        private ColumnHeader colStatus;

        private Panel pnlListHost;
        private Panel pnlBatchActions;
        private Button btnSelectAll;
        private Button btnDeselectAll;
        private Button btnSelectImages;
        private Button btnSelectVideos;
        private Button btnSelectBoth;
        private Button btnSelectTextOnly;
        private Button btnReviewSelected;
        private Button btnPostSelected;
        private Button btnClose;
        private Label lblDryRun;
        private Label lblHint;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            // list view
            lstPosts = new ListView();
            colPost = new ColumnHeader();
            colType = new ColumnHeader();
            colDetails = new ColumnHeader();
            colStatus = new ColumnHeader();
            pnlListHost = new Panel();
            pnlBatchActions = new Panel();
            btnSelectAll = new Button();
            btnDeselectAll = new Button();
            btnSelectImages = new Button();
            btnSelectVideos = new Button();
            btnSelectBoth = new Button();
            btnSelectTextOnly = new Button();
            btnReviewSelected = new Button();
            btnPostSelected = new Button();
            btnClose = new Button();
            lblDryRun = new Label();
            lblHint = new Label();
            pnlListHost.SuspendLayout();
            pnlBatchActions.SuspendLayout();
            this.SuspendLayout();

            lstPosts.Columns.AddRange(new ColumnHeader[] { colPost, colType, colDetails, colStatus });
            lstPosts.View = View.Details;
            lstPosts.CheckBoxes = true;
            lstPosts.FullRowSelect = true;
            lstPosts.GridLines = true;
            lstPosts.BorderStyle = BorderStyle.FixedSingle;
            lstPosts.HeaderStyle = ColumnHeaderStyle.Clickable;
            lstPosts.HideSelection = false;
            lstPosts.Dock = DockStyle.Fill;
            lstPosts.ColumnClick += lstPosts_ColumnClick;
            lstPosts.ItemChecked += lstPosts_ItemChecked;

            // Columns (default widths; form is resizable)
            colPost.Text = "#";
            colPost.Width = 64;

            colType.Text = "Type";
            colType.Width = 100;

            colDetails.Text = "Details";
            colDetails.Width = 248;

            colStatus.Text = "Status";
            colStatus.Width = 128;

            // overall layout
            this.Text = "Review all posts — Batch";
            this.ClientSize = new System.Drawing.Size(560, 420);
            this.StartPosition = FormStartPosition.CenterParent;
            this.FormBorderStyle = FormBorderStyle.Sizable;
            this.MinimumSize = new System.Drawing.Size(480, 420);
            this.Load += BatchReviewForm_Load;
            this.Shown += BatchReviewForm_Shown;

            // Instruction line at top, then list of posts — list fills remaining space
            lblHint.AutoSize = true;
            lblHint.Dock = DockStyle.Top;
            lblHint.Padding = new System.Windows.Forms.Padding(12, 10, 12, 6);
            lblHint.MaximumSize = new System.Drawing.Size(560, 0); // Auto-wrap when form is resized
            lblHint.Text = "Select posts to review or post. Click column headers to sort. Use type buttons to select by group (Images, Videos, etc.).";

            pnlListHost.Controls.Add(lstPosts);
            pnlListHost.Controls.Add(lblHint);
            pnlListHost.Dock = DockStyle.Fill;
            pnlListHost.Padding = new System.Windows.Forms.Padding(12, 8, 12, 6);

            // Two rows of buttons at bottom
            pnlBatchActions.Controls.Add(lblDryRun);
            pnlBatchActions.Controls.Add(btnSelectAll);
            pnlBatchActions.Controls.Add(btnDeselectAll);
            pnlBatchActions.Controls.Add(btnSelectImages);
            pnlBatchActions.Controls.Add(btnSelectVideos);
            pnlBatchActions.Controls.Add(btnSelectBoth);
            pnlBatchActions.Controls.Add(btnSelectTextOnly);
            pnlBatchActions.Controls.Add(btnReviewSelected);
            pnlBatchActions.Controls.Add(btnPostSelected);
            pnlBatchActions.Controls.Add(btnClose);

            pnlBatchActions.Dock = DockStyle.Bottom;
            pnlBatchActions.Height = 168;
            pnlBatchActions.Padding = new System.Windows.Forms.Padding(0, 0, 0, 8);

            // Dry-run warning label (visible only when dry run is active)
            lblDryRun.AutoSize = true;
            lblDryRun.Location = new System.Drawing.Point(12, 8);
            lblDryRun.ForeColor = System.Drawing.Color.DarkOrange;
            lblDryRun.MaximumSize = new System.Drawing.Size(520, 0);
            lblDryRun.Text = "Dry run is ON — no posts will be sent to Bluesky.";

            // Row 1 of buttons
            btnSelectAll.Location = new System.Drawing.Point(12, 34);
            btnSelectAll.Size = new System.Drawing.Size(72, 26);
            btnSelectAll.Text = "Select all";
            btnSelectAll.Click += btnSelectAll_Click;

            btnDeselectAll.Location = new System.Drawing.Point(90, 34);
            btnDeselectAll.Size = new System.Drawing.Size(72, 26);
            btnDeselectAll.Text = "Deselect all";
            btnDeselectAll.Click += btnDeselectAll_Click;

            btnSelectImages.Location = new System.Drawing.Point(168, 34);
            btnSelectImages.Size = new System.Drawing.Size(72, 26);
            btnSelectImages.Text = "Images";
            btnSelectImages.Click += btnSelectImages_Click;

            btnSelectVideos.Location = new System.Drawing.Point(246, 34);
            btnSelectVideos.Size = new System.Drawing.Size(72, 26);
            btnSelectVideos.Text = "Videos";
            btnSelectVideos.Click += btnSelectVideos_Click;

            btnSelectBoth.Location = new System.Drawing.Point(324, 34);
            btnSelectBoth.Size = new System.Drawing.Size(72, 26);
            btnSelectBoth.Text = "Both";
            btnSelectBoth.Click += btnSelectBoth_Click;

            btnSelectTextOnly.Location = new System.Drawing.Point(402, 34);
            btnSelectTextOnly.Size = new System.Drawing.Size(72, 26);
            btnSelectTextOnly.Text = "Text only";
            btnSelectTextOnly.Click += btnSelectTextOnly_Click;

            // Row 2 of buttons
            btnReviewSelected.Location = new System.Drawing.Point(12, 68);
            btnReviewSelected.Size = new System.Drawing.Size(110, 28);
            btnReviewSelected.Text = "Review selected";
            btnReviewSelected.Click += btnReviewSelected_Click;

            btnPostSelected.Location = new System.Drawing.Point(128, 68);
            btnPostSelected.Size = new System.Drawing.Size(100, 28);
            btnPostSelected.Text = "Post selected";
            btnPostSelected.Click += btnPostSelected_Click;

            btnClose.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnClose.Location = new System.Drawing.Point(460, 68);
            btnClose.Size = new System.Drawing.Size(76, 28);
            btnClose.Text = "Close";
            btnClose.Click += btnClose_Click;

            // The fill panel goes first, so it is docked last and takes only the space the
            // bottom panel leaves.
            this.Controls.Add(pnlListHost);
            this.Controls.Add(pnlBatchActions);
            pnlListHost.ResumeLayout(false);
            pnlBatchActions.ResumeLayout(false);
            this.ResumeLayout(true);
        }
    }
}
