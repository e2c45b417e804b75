using System;
using System.Windows.Forms;

using FbZipToBluesky.Services;

namespace FbZipToBluesky
{
    public class LicenseForm : Form
    {
        private System.ComponentModel.IContainer? components;
        private Label lblTitle = null!;
        private Label lblHint = null!;
        private TextBox txtLicenseKey = null!;
        private Button btnActivate = null!;
        private Button btnClose = null!;
        private Label lblStatus = null!;

        public LicenseForm()
        {
            InitializeComponent();
            Load += LicenseForm_Load;
        }

        private void LicenseForm_Load(object? sender, EventArgs e)
        {
            try
            {
                // Runs before IsLicenseApproved below. If it throws, the catch skips everything
                // after it, leaving the English captions and the status hidden.
                LicenseValidator.RefreshAllowedHashes();
                Text                  = Localization.LocalizationManager.Get("License_Title");
                lblTitle.Text         = Localization.LocalizationManager.Get("License_Title");
                lblHint.Text          = Localization.LocalizationManager.Get("License_Hint");
                btnActivate.Text      = Localization.LocalizationManager.Get("License_Activate");
                btnClose.Text         = Localization.LocalizationManager.Get("Common_Close");
#if NETCOREAPP
                txtLicenseKey.PlaceholderText = Localization.LocalizationManager.Get("License_KeyPlaceholder");
#endif

                if (LicenseValidator.IsLicenseApproved())
                {
                    lblStatus.Text = Localization.LocalizationManager.Get("License_AlreadyApproved");
                    lblStatus.Visible = true;
                    lblStatus.ForeColor = System.Drawing.Color.Green;
                }
            }
            catch { }
        }

        private void btnActivate_Click(object? sender, EventArgs e)
        {
            // The key is trimmed before both the empty check and validation, so surrounding spaces
            // never affect the result.
            string key = (txtLicenseKey?.Text ?? "").Trim();
            if (string.IsNullOrEmpty(key))
            {
                MessageBox.Show(Localization.LocalizationManager.Get("License_EnterKey"), Localization.LocalizationManager.Get("License_Title"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            if (!LicenseValidator.IsValidKey(key))
            {
                MessageBox.Show(Localization.LocalizationManager.Get("License_InvalidKey"), Localization.LocalizationManager.Get("License_Title"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // The hash from ComputeKeyHash is stored, not the key text. Both settings are assigned
            // before a single Save.
            SettingsManager.Current.ApprovedKeyHash = LicenseValidator.ComputeKeyHash(key);
            SettingsManager.Current.LicenseApproved = true;
            SettingsManager.Current.Save();
            // Reached only for a key that IsValidKey accepts. Rejected keys return above and leave
            // the settings unchanged.
            lblStatus.Text = Localization.LocalizationManager.Get("License_Approved");
            lblStatus.Visible = true;
            lblStatus.ForeColor = System.Drawing.Color.Green;
            MessageBox.Show(Localization.LocalizationManager.Get("License_ApprovedMessage"), Localization.LocalizationManager.Get("License_Title"), MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null) components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            lblTitle = new System.Windows.Forms.Label();
            lblHint = new System.Windows.Forms.Label();
            txtLicenseKey = new System.Windows.Forms.TextBox();
            btnActivate = new System.Windows.Forms.Button();
            btnClose = new System.Windows.Forms.Button();
            lblStatus = new System.Windows.Forms.Label();
            lblTitle.AutoSize = true;
            lblTitle.Location = new System.Drawing.Point(16, 16);
            lblTitle.Font = new System.Drawing.Font("Segoe UI", 10f, System.Drawing.FontStyle.Bold);
            lblTitle.Text = "License / Payment";

            lblHint.AutoSize = true;
            lblHint.Location = new System.Drawing.Point(16, 44);
            lblHint.MaximumSize = new System.Drawing.Size(360, 0);
            lblHint.Text = "Posting to Bluesky requires an approved license. Enter your license key below to activate.";

            txtLicenseKey.Location = new System.Drawing.Point(16, 80);
            txtLicenseKey.Size = new System.Drawing.Size(360, 26);
#if NETCOREAPP
            txtLicenseKey.PlaceholderText = "License key";
#endif

            btnActivate.Location = new System.Drawing.Point(16, 118);
            btnActivate.Size = new System.Drawing.Size(120, 32);
            btnActivate.Text = "Activate";
            btnActivate.Click += btnActivate_Click;

            btnClose.Location = new System.Drawing.Point(256, 118);
            btnClose.Size = new System.Drawing.Size(120, 32);
            btnClose.Text = "Close";
            btnClose.Click += (_, __) => Close();

            lblStatus.AutoSize = true;
            lblStatus.Location = new System.Drawing.Point(16, 162);
            lblStatus.ForeColor = System.Drawing.Color.Green;
            lblStatus.Visible = false;
            Text = "License";
            ClientSize = new System.Drawing.Size(400, 200);
            Controls.Add(lblTitle);
            Controls.Add(lblHint);
            Controls.Add(txtLicenseKey);
            Controls.Add(btnActivate);
            Controls.Add(btnClose);
            Controls.Add(lblStatus);
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
        }
    }
}
