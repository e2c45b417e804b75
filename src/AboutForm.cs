/*
 * A fixed-size dialog, centred on its parent, showing an information label and an OK button that
 * closes it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace FbZipToBluesky
{
    public class AboutForm : Form
    {
        private System.ComponentModel.IContainer components;
        private Label lblInfo;
        private Button btnOK;

        public AboutForm()
        {
            InitializeComponent();
            Load += AboutForm_Load;
        }
        private void AboutForm_Load(object? sender, EventArgs e)
        {
            // The lookups run in order. If one throws, the empty catch swallows it, and that text
            // and every text after it keep the defaults set in InitializeComponent.
            try
            {
                Text = Localization.LocalizationManager.Get("About_Title");

                lblInfo.Text = Localization.LocalizationManager.Get("About_Info");

                btnOK.Text = Localization.LocalizationManager.Get("Common_OK");
            }
            catch { }
        }


        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            lblInfo = new Label();
            btnOK = new Button();

            lblInfo.Text = "FbZipToBluesky\nCreated by Alex Example\n© 2026";
            lblInfo.AutoSize = true;
            lblInfo.Location = new Point(20, 20);

            btnOK.Text = "OK";
            btnOK.Location = new Point(80, 80);
            btnOK.Size = new Size(75, 30);
            btnOK.Click += (_, __) => Close();

            Text = "About";
            ClientSize = new Size(200, 130);
            Controls.Add(lblInfo);
            Controls.Add(btnOK);
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
        }
    }
}
