/*
 * Shows a read-only text report of a ZIP file's contents, produced by
 * FacebookZipParser.InspectZipContent, with a button to copy it to the clipboard. The path is
 * fixed at construction. All the work happens in the Load handler, which localizes captions and
 * then fills the box with either the report or a message.
 */
using System;
using System.Windows.Forms;
using FbZipToBluesky.Services;

namespace FbZipToBluesky
{
    public class ZipInspectForm : Form
    {
        private readonly string _zipPath;
        private System.ComponentModel.IContainer? components = null;
        private TextBox txtReport = null!;
        private Button btnCopy = null!;

        public ZipInspectForm(string zipPath)
        {
            // A null path is stored as an empty string, so the Load check treats it like a missing
            // file.
            _zipPath = zipPath ?? "";
            InitializeComponent();
        }

        private void ZipInspectForm_Load(object? sender, EventArgs e)
        {
            try
            {
                Text = Localization.LocalizationManager.Get("ZipInspect_TitlePrefix")
                    + System.IO.Path.GetFileName(_zipPath);
                btnCopy.Text = Localization.LocalizationManager.Get("ZipInspect_Copy");
            }
            catch { }

            // When the path is empty or the file is absent, a localized notice is shown and
            // parsing is skipped.
            if (string.IsNullOrEmpty(_zipPath) || !System.IO.File.Exists(_zipPath))
            {
                txtReport.Text = Localization.LocalizationManager.Get("ZipInspect_NoZip");
                return;
            }

            try
            {
                txtReport.Text = FacebookZipParser.InspectZipContent(_zipPath);
            }
            catch (Exception ex)
            {
                // Parser failures are shown in the text box rather than propagated, so the window
                // still opens.
                txtReport.Text = Localization.LocalizationManager.Get("ZipInspect_ErrorPrefix") + " " + ex.Message;
            }
        }

        private void btnCopy_Click(object? sender, EventArgs e)
        {
            // An empty report is skipped because Clipboard.SetText rejects an empty string.
            if (!string.IsNullOrEmpty(txtReport.Text))
            {
                Clipboard.SetText(txtReport.Text);
                MessageBox.Show(Localization.LocalizationManager.Get("ZipInspect_ReportCopied"));
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Also subscribes the Load handler, so the constructor needs no other wiring.
        /// </summary>
        private void InitializeComponent()
        {
            this.txtReport = new System.Windows.Forms.TextBox();
            this.btnCopy = new System.Windows.Forms.Button();

            this.txtReport.Multiline = true;
            this.txtReport.ReadOnly = true;
            this.txtReport.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.txtReport.Font = new System.Drawing.Font("Consolas", 9F);
            this.txtReport.Location = new System.Drawing.Point(12, 12);
            this.txtReport.Size = new System.Drawing.Size(660, 420);
            this.txtReport.Anchor = System.Windows.Forms.AnchorStyles.Top
                                  | System.Windows.Forms.AnchorStyles.Bottom
                                  | System.Windows.Forms.AnchorStyles.Left
                                  | System.Windows.Forms.AnchorStyles.Right;

            this.btnCopy.Text = "Copy to clipboard";
            this.btnCopy.Location = new System.Drawing.Point(12, 442);
            this.btnCopy.Size = new System.Drawing.Size(140, 28);
            this.btnCopy.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.btnCopy.Click += new System.EventHandler(this.btnCopy_Click);

            this.ClientSize = new System.Drawing.Size(684, 481);
            this.MinimumSize = new System.Drawing.Size(500, 400);
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Sizable;
            this.Controls.Add(this.txtReport);
            this.Controls.Add(this.btnCopy);

            this.Load += new System.EventHandler(this.ZipInspectForm_Load);
        }
    }
}
