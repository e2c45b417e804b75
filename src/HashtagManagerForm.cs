/*
 * Lets the user view, add and remove entries in the shared HashtagManager store through a
 * fixed-size dialog. The constructor builds the controls, fills the list from HashtagManager.All,
 * and hooks Load so localized captions replace the English defaults. Each add or remove writes to
 * the store first and then reloads the whole list, so the list mirrors the store instead of being
 * edited in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using FbZipToBluesky.Services;

namespace FbZipToBluesky
{
    public class HashtagManagerForm : Form
    {
        private System.ComponentModel.IContainer? components;
        private ListBox listTags = null!;
        private TextBox txtNewTag = null!;
        private Button btnAdd = null!;
        private Button btnRemove = null!;
        private Button btnClose = null!;
        private Label lblExisting = null!;
        private Label lblNew = null!;

        public HashtagManagerForm()
        {
            InitializeComponent();
            Load += HashtagManagerForm_Load;
            // Runs in the constructor, before Load fires, so the list is already filled when the
            // form first shows.
            LoadTags();
        }

        private void HashtagManagerForm_Load(object? sender, EventArgs e)
        {
            // If any lookup throws, the captions not yet assigned keep their English defaults from
            // InitializeComponent.
            try
            {
                Text                  = Localization.LocalizationManager.Get("HashtagManager_Title");
                lblExisting.Text      = Localization.LocalizationManager.Get("HashtagManager_Existing");
                lblNew.Text           = Localization.LocalizationManager.Get("HashtagManager_AddNew");
                btnAdd.Text           = Localization.LocalizationManager.Get("Common_Add");
                btnRemove.Text        = Localization.LocalizationManager.Get("HashtagManager_RemoveSelected");
                btnClose.Text         = Localization.LocalizationManager.Get("Common_Close");
            }
            catch { }
        }

        private void LoadTags()
        {
            // Clearing first keeps repeated reloads from adding duplicate rows.
            listTags.Items.Clear();

            foreach (string t in HashtagManager.All)
                listTags.Items.Add(t);
        }

        private void btnAdd_Click(object? sender, EventArgs e)
        {
            // Text is only trimmed. Case and any leading '#' reach the store as typed.
            string t = txtNewTag.Text.Trim();
            if (string.IsNullOrWhiteSpace(t))
                return;

            HashtagManager.Add(t);
            txtNewTag.Clear();
            LoadTags();
        }

        private void btnRemove_Click(object? sender, EventArgs e)
        {
            if (listTags.SelectedItem == null)
                return;

            // The removed value is the displayed text, which came from HashtagManager.All.
            HashtagManager.Remove(listTags.SelectedItem.ToString()!);
            LoadTags();
        }

        private void btnClose_Click(object? sender, EventArgs e) => Close();

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null) components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            listTags = new ListBox();
            txtNewTag = new TextBox();
            btnAdd = new Button();
            btnRemove = new Button();
            btnClose = new Button();
            lblExisting = new Label();
            lblNew = new Label();
            SuspendLayout();

            // ==== lblExisting ====
            lblExisting.AutoSize = true;
            lblExisting.Location = new System.Drawing.Point(12, 15);
            lblExisting.Text = "Existing Hashtags:";

            // ==== listTags ====
            listTags.Location = new System.Drawing.Point(15, 35);
            listTags.Size = new System.Drawing.Size(200, 260);

            // ==== lblNew ====
            lblNew.AutoSize = true;
            lblNew.Location = new System.Drawing.Point(230, 15);
            lblNew.Text = "Add New Hashtag:";

            // ==== txtNewTag ====
            txtNewTag.Location = new System.Drawing.Point(233, 35);
            txtNewTag.Size = new System.Drawing.Size(180, 23);

            // ==== btnAdd ====
            btnAdd.Location = new System.Drawing.Point(233, 65);
            btnAdd.Size = new System.Drawing.Size(180, 30);
            btnAdd.Text = "Add";
            btnAdd.Click += btnAdd_Click;

            // ==== btnRemove ====
            btnRemove.Location = new System.Drawing.Point(15, 305);
            btnRemove.Size = new System.Drawing.Size(200, 30);
            btnRemove.Text = "Remove Selected";
            btnRemove.Click += btnRemove_Click;

            // ==== btnClose ====
            btnClose.Location = new System.Drawing.Point(233, 305);
            btnClose.Size = new System.Drawing.Size(180, 30);
            btnClose.Text = "Close";
            btnClose.Click += btnClose_Click;

            // ==== Form ====
            ClientSize = new System.Drawing.Size(430, 350);
            Controls.Add(btnClose);
            Controls.Add(btnRemove);
            Controls.Add(btnAdd);
            Controls.Add(txtNewTag);
            Controls.Add(lblNew);
            Controls.Add(listTags);
            Controls.Add(lblExisting);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Hashtag Manager";
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
