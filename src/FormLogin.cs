/*
 * Shows a modal login dialog for a Bluesky handle and app password, prefilled from the shared
 * settings object. On Login, the trimmed inputs and the save checkbox are written back to
 * SettingsManager.Current and saved. A BlueskyClient is then built from those settings and exposed
 * through Client, and the dialog closes with OK. Cancel closes with Cancel and leaves Client null.
 * Captions are replaced with localized text on Load.
 */
using System;
using System.Windows.Forms;
using FbZipToBluesky.Services;
using FbZipToBluesky.Localization;

namespace FbZipToBluesky
{
    public class FormLogin : Form
    {
        private System.ComponentModel.IContainer components;
        private TextBox txtHandle;
        private TextBox txtPassword;
        private CheckBox chkSaveCredentials;
        private Button btnLogin;
        private Button btnCancel;
        private Label lblHandle;
        private Label lblPassword;

        /// <summary>
        /// Null until Login is clicked, so callers should read it only after an OK result.
        /// </summary>
        public BlueskyClient? Client { get; private set; }

        public FormLogin()
        {
            InitializeComponent();
            Load += FormLogin_Load;

            // Prefilling must follow InitializeComponent, because the controls exist only after it
            // runs.
            var s = SettingsManager.Current;
            txtHandle.Text = s.BlueskyHandle ?? "";
            txtPassword.Text = s.BlueskyAppPassword ?? "";
            chkSaveCredentials.Checked = s.SaveCredentials;
        }

        private void FormLogin_Load(object? sender, EventArgs e)
        {
            // If a lookup throws, the captions already set stay localized and the rest keep their
            // designer text.
            try
            {
                Text = LocalizationManager.Get("Login_Title");
                lblHandle.Text = LocalizationManager.Get("Login_Handle");
                lblPassword.Text = LocalizationManager.Get("Login_Password");
                chkSaveCredentials.Text = LocalizationManager.Get("Login_SaveCredentials");
                btnLogin.Text = LocalizationManager.Get("Login_Login");
                btnCancel.Text = LocalizationManager.Get("Common_Cancel");
            }
            catch
            {
                // Keep designer defaults if something goes wrong.
            }
        }

        private void btnLogin_Click(object? sender, EventArgs e)
        {
            var s = SettingsManager.Current;
            s.BlueskyHandle = txtHandle.Text.Trim();
            s.BlueskyAppPassword = txtPassword.Text.Trim();
            s.SaveCredentials = chkSaveCredentials.Checked;
            s.Save();

            // The client is built from the settings object just updated, so it sees the trimmed
            // values.
            Client = new BlueskyClient(SettingsManager.Current);
            DialogResult = DialogResult.OK;
            Close();
        }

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

        #region Designer-ish code

        /// <summary>
        /// Localized captions from Load overwrite the literal captions set here.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();

            lblHandle = new Label();
            lblPassword = new Label();
            txtHandle = new TextBox();
            txtPassword = new TextBox();
            chkSaveCredentials = new CheckBox();
            btnLogin = new Button();
            btnCancel = new Button();

            lblHandle.AutoSize = true;
            lblHandle.Text = "Handle:";
            lblHandle.Location = new System.Drawing.Point(12, 15);

            lblPassword.AutoSize = true;
            lblPassword.Text = "App Password:";
            lblPassword.Location = new System.Drawing.Point(12, 55);

            txtHandle.Location = new System.Drawing.Point(120, 12);
            txtHandle.Width = 220;

            txtPassword.Location = new System.Drawing.Point(120, 52);
            txtPassword.Width = 220;
            txtPassword.PasswordChar = '*';

            chkSaveCredentials.AutoSize = true;
            chkSaveCredentials.Text = "Save credentials for next time";
            chkSaveCredentials.Location = new System.Drawing.Point(120, 78);
            chkSaveCredentials.Width = 220;

            btnLogin.Text = "Login";
            btnLogin.Location = new System.Drawing.Point(120, 108);
            btnLogin.Width = 100;
            btnLogin.Click += btnLogin_Click;

            btnCancel.Text = "Cancel";
            btnCancel.Location = new System.Drawing.Point(240, 108);
            btnCancel.Width = 100;
            btnCancel.Click += btnCancel_Click;

            Text = "Bluesky Login";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new System.Drawing.Size(360, 175);

            Controls.Add(lblHandle);
            Controls.Add(txtHandle);
            Controls.Add(lblPassword);
            Controls.Add(txtPassword);
            Controls.Add(chkSaveCredentials);
            Controls.Add(btnLogin);
            Controls.Add(btnCancel);
        }

        #endregion
    }
}
