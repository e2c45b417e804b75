/*
 * Lets the user edit the shared settings object returned by SettingsManager.Current in a
 * fixed-size dialog. The constructor builds the controls and fills them from the current settings.
 * It also hooks Load so that localized captions replace the English designer text. OK copies every
 * control back into that same settings object and calls Save before closing with DialogResult.OK.
 * Cancel closes without writing anything, so edits persist only through OK.
 */
using System;
using System.Windows.Forms;
using FbZipToBluesky.Models;
using FbZipToBluesky.Services;

namespace FbZipToBluesky
{
    public class SettingsForm : Form
    {
        private System.ComponentModel.IContainer? components;

        private Label lblPostingMode = null!;
        private ComboBox cmbPostingMode = null!;

        private GroupBox grpAlbumBatch = null!;
        private Label lblAlbumPostingMode = null!;
        private ComboBox cmbAlbumPostingMode = null!;
        private Label lblAlbumRootStyle = null!;
        private ComboBox cmbAlbumRootStyle = null!;
        private CheckBox chkAutoApproveAlbums = null!;
        private CheckBox chkPauseBeforeAlbum = null!;

        private Label lblMaxUploadsPerSession = null!;
        private NumericUpDown numMaxUploadsPerSession = null!;

        private Button btnOK = null!;
        private Button btnCancel = null!;

        /// <summary>
        /// InitializeComponent has to run first, because every control field starts as null! and
        /// LoadSettingsIntoUI dereferences them.
        /// </summary>
        public SettingsForm()
        {
            InitializeComponent();
            Load += SettingsForm_Load;
            LoadSettingsIntoUI();
        }

        /// <summary>
        /// If any lookup throws, that caption and the ones after it keep the English text set in
        /// InitializeComponent.
        /// </summary>
        private void SettingsForm_Load(object? sender, EventArgs e)
        {
            // Localize static controls
            try
            {
                Text = Localization.LocalizationManager.Get("Settings_Title");
                lblPostingMode.Text = Localization.LocalizationManager.Get("Settings_PostingMode");
                grpAlbumBatch.Text = Localization.LocalizationManager.Get("Settings_AlbumBatch");
                chkAutoApproveAlbums.Text = Localization.LocalizationManager.Get("Settings_AutoApproveAlbums");
                chkPauseBeforeAlbum.Text = Localization.LocalizationManager.Get("Settings_PauseBeforeAlbum");
                lblAlbumPostingMode.Text = Localization.LocalizationManager.Get("Settings_AlbumPostingMode");
                lblAlbumRootStyle.Text = Localization.LocalizationManager.Get("Settings_AlbumRootStyle");
                lblMaxUploadsPerSession.Text = Localization.LocalizationManager.Get("Settings_MaxUploadsPerSession");
                btnOK.Text = Localization.LocalizationManager.Get("Common_OK");
                btnCancel.Text = Localization.LocalizationManager.Get("Common_Cancel");
            }
            catch
            {
            }
        }

        private void LoadSettingsIntoUI()
        {
            var s = SettingsManager.Current;

            cmbPostingMode.Items.Clear();
            // The combo index doubles as the enum's numeric value. This mapping holds while the
            // members are numbered 0, 1, 2 in order, so a stored value of 1 selects the second
            // name.
            cmbPostingMode.Items.AddRange(Enum.GetNames(typeof(PostingMode)));
            cmbPostingMode.SelectedIndex = (int)s.PostingMode;

            cmbAlbumPostingMode.Items.Clear();
            cmbAlbumPostingMode.Items.AddRange(Enum.GetNames(typeof(AlbumPostingMode)));
            cmbAlbumPostingMode.SelectedIndex = (int)s.DefaultAlbumPostingMode;

            cmbAlbumRootStyle.Items.Clear();
            cmbAlbumRootStyle.Items.AddRange(Enum.GetNames(typeof(AlbumRootStyle)));
            cmbAlbumRootStyle.SelectedIndex = (int)s.DefaultAlbumRootStyle;

            chkAutoApproveAlbums.Checked = s.AutoApproveAlbums;
            chkPauseBeforeAlbum.Checked = s.PauseBeforeAlbum;

            // Assigning a Value outside Minimum..Maximum throws, so the stored number is clamped
            // first. With the designer range of 0 to 500, 800 shows as 500 and -3 shows as 0.
            numMaxUploadsPerSession.Value = Math.Max(numMaxUploadsPerSession.Minimum, Math.Min(numMaxUploadsPerSession.Maximum, s.MaxUploadsPerSession));
        }

        /// <summary>
        /// Mirrors LoadSettingsIntoUI field for field, so a setting added to one method must also
        /// be added to the other.
        /// </summary>
        private void SaveSettingsFromUI()
        {
            var s = SettingsManager.Current;

            // This reverses the load mapping by casting the selected index back to the enum.
            s.PostingMode = (PostingMode)cmbPostingMode.SelectedIndex;

            s.DefaultAlbumPostingMode = (AlbumPostingMode)cmbAlbumPostingMode.SelectedIndex;
            s.DefaultAlbumRootStyle = (AlbumRootStyle)cmbAlbumRootStyle.SelectedIndex;
            s.AutoApproveAlbums = chkAutoApproveAlbums.Checked;
            s.PauseBeforeAlbum = chkPauseBeforeAlbum.Checked;

            s.MaxUploadsPerSession = (int)numMaxUploadsPerSession.Value;

            // Persists the shared object that was just mutated in place, so other readers of
            // SettingsManager.Current see the new values even before they reload.
            s.Save();
        }

        /// <summary>
        /// Save runs before the result is set, so an exception from it skips setting OK and
        /// closing.
        /// </summary>
        private void btnOK_Click(object? sender, EventArgs e)
        {
            SaveSettingsFromUI();
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Nothing was written to the settings while the dialog was open, so closing is all Cancel
        /// needs to do.
        /// </summary>
        private void btnCancel_Click(object? sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

		/// <summary>
		/// Controls are configured between BeginInit/SuspendLayout and EndInit/ResumeLayout so
		/// layout is applied once. The Value of 20 set here is replaced by LoadSettingsIntoUI in
		/// the constructor.
		/// </summary>
		private void InitializeComponent()
		{
            lblPostingMode = new System.Windows.Forms.Label();
            cmbPostingMode = new System.Windows.Forms.ComboBox();
            grpAlbumBatch = new System.Windows.Forms.GroupBox();
            lblAlbumPostingMode = new System.Windows.Forms.Label();
            cmbAlbumPostingMode = new System.Windows.Forms.ComboBox();
            lblAlbumRootStyle = new System.Windows.Forms.Label();
            cmbAlbumRootStyle = new System.Windows.Forms.ComboBox();
            chkAutoApproveAlbums = new System.Windows.Forms.CheckBox();
            chkPauseBeforeAlbum = new System.Windows.Forms.CheckBox();
            lblMaxUploadsPerSession = new System.Windows.Forms.Label();
            numMaxUploadsPerSession = new System.Windows.Forms.NumericUpDown();
            btnOK = new System.Windows.Forms.Button();
            btnCancel = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)numMaxUploadsPerSession).BeginInit();
            grpAlbumBatch.SuspendLayout();
            SuspendLayout();

            lblPostingMode.AutoSize = true;
            lblPostingMode.Location = new System.Drawing.Point(12, 15);
            lblPostingMode.Name = "lblPostingMode";
            lblPostingMode.Size = new System.Drawing.Size(118, 13);
            lblPostingMode.Text = "Default posting mode:";

            cmbPostingMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            cmbPostingMode.Location = new System.Drawing.Point(160, 12);
            cmbPostingMode.Name = "cmbPostingMode";
            cmbPostingMode.Size = new System.Drawing.Size(180, 21);

            lblMaxUploadsPerSession.AutoSize = true;
            lblMaxUploadsPerSession.Location = new System.Drawing.Point(12, 42);
            lblMaxUploadsPerSession.Name = "lblMaxUploadsPerSession";
            lblMaxUploadsPerSession.Size = new System.Drawing.Size(220, 13);
            lblMaxUploadsPerSession.Text = "Max uploads per session (0 = no limit):";

            numMaxUploadsPerSession.Location = new System.Drawing.Point(250, 40);
            numMaxUploadsPerSession.Maximum = new decimal(new int[] { 500, 0, 0, 0 });
            numMaxUploadsPerSession.Name = "numMaxUploadsPerSession";
            numMaxUploadsPerSession.Size = new System.Drawing.Size(90, 20);
            numMaxUploadsPerSession.Value = new decimal(new int[] { 20, 0, 0, 0 });

            grpAlbumBatch.Controls.Add(chkAutoApproveAlbums);
            grpAlbumBatch.Controls.Add(chkPauseBeforeAlbum);
            grpAlbumBatch.Controls.Add(lblAlbumPostingMode);
            grpAlbumBatch.Controls.Add(cmbAlbumPostingMode);
            grpAlbumBatch.Controls.Add(lblAlbumRootStyle);
            grpAlbumBatch.Controls.Add(cmbAlbumRootStyle);
            grpAlbumBatch.Location = new System.Drawing.Point(12, 72);
            grpAlbumBatch.Name = "grpAlbumBatch";
            grpAlbumBatch.Size = new System.Drawing.Size(360, 170);
            grpAlbumBatch.TabStop = false;
            grpAlbumBatch.Text = "Album Batch Settings";

            chkAutoApproveAlbums.AutoSize = true;
            chkAutoApproveAlbums.Location = new System.Drawing.Point(15, 25);
            chkAutoApproveAlbums.Name = "chkAutoApproveAlbums";
            chkAutoApproveAlbums.Size = new System.Drawing.Size(196, 17);
            chkAutoApproveAlbums.Text = "Auto-approve albums (no preview)";
            chkAutoApproveAlbums.UseVisualStyleBackColor = true;

            chkPauseBeforeAlbum.AutoSize = true;
            chkPauseBeforeAlbum.Location = new System.Drawing.Point(15, 50);
            chkPauseBeforeAlbum.Name = "chkPauseBeforeAlbum";
            chkPauseBeforeAlbum.Size = new System.Drawing.Size(193, 17);
            chkPauseBeforeAlbum.Text = "Pause before posting each album";
            chkPauseBeforeAlbum.UseVisualStyleBackColor = true;

            lblAlbumPostingMode.AutoSize = true;
            lblAlbumPostingMode.Location = new System.Drawing.Point(15, 85);
            lblAlbumPostingMode.Name = "lblAlbumPostingMode";
            lblAlbumPostingMode.Size = new System.Drawing.Size(149, 13);
            lblAlbumPostingMode.Text = "Default album posting mode:";

            cmbAlbumPostingMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            cmbAlbumPostingMode.Location = new System.Drawing.Point(180, 82);
            cmbAlbumPostingMode.Name = "cmbAlbumPostingMode";
            cmbAlbumPostingMode.Size = new System.Drawing.Size(160, 21);

            lblAlbumRootStyle.AutoSize = true;
            lblAlbumRootStyle.Location = new System.Drawing.Point(15, 115);
            lblAlbumRootStyle.Name = "lblAlbumRootStyle";
            lblAlbumRootStyle.Size = new System.Drawing.Size(132, 13);
            lblAlbumRootStyle.Text = "Default album root style:";

            cmbAlbumRootStyle.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            cmbAlbumRootStyle.Location = new System.Drawing.Point(180, 112);
            cmbAlbumRootStyle.Name = "cmbAlbumRootStyle";
            cmbAlbumRootStyle.Size = new System.Drawing.Size(160, 21);

            btnOK.Location = new System.Drawing.Point(216, 257);
            btnOK.Name = "btnOK";
            btnOK.Size = new System.Drawing.Size(75, 25);
            btnOK.Text = "OK";
            btnOK.UseVisualStyleBackColor = true;
            btnOK.Click += btnOK_Click;

            btnCancel.Location = new System.Drawing.Point(297, 257);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new System.Drawing.Size(75, 25);
            btnCancel.Text = "Cancel";
            btnCancel.UseVisualStyleBackColor = true;
            btnCancel.Click += btnCancel_Click;

            ClientSize = new System.Drawing.Size(384, 293);
            Controls.Add(numMaxUploadsPerSession);
            Controls.Add(lblMaxUploadsPerSession);
            Controls.Add(btnCancel);
            Controls.Add(btnOK);
            Controls.Add(grpAlbumBatch);
            Controls.Add(cmbPostingMode);
            Controls.Add(lblPostingMode);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            Name = "SettingsForm";
            Text = "Settings";
            ((System.ComponentModel.ISupportInitialize)numMaxUploadsPerSession).EndInit();
            grpAlbumBatch.ResumeLayout(false);
            grpAlbumBatch.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
