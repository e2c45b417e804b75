using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using FbZipToBluesky.Services;

namespace FbZipToBluesky
{
    /// <summary>Multi-select hashtag picker with "add new" and optional "remove from list".</summary>
    public class HashtagPickerForm : Form
    {
        private System.ComponentModel.IContainer? components;
        private ListBox lstAll = null!;
        private TextBox txtNew = null!;
        private Button btnAdd = null!;
        private Button btnRemoveFromList = null!;
        private Button btnOk = null!;
        private Button btnCancel = null!;
        private Label lblHint = null!;
        private readonly List<string> _initialSelected;

        /// <summary>
        /// A null sequence is treated as empty. Tags are normalized before Distinct, so "Travel"
        /// and "#travel" count as one.
        /// </summary>
        public HashtagPickerForm(IEnumerable<string> initialSelected)
        {
            _initialSelected = (initialSelected ?? Array.Empty<string>())
                .Select(Normalize)
                .Where(t => !string.IsNullOrWhiteSpace(t))
                .Distinct()
                .ToList();
            InitializeComponent();
        }

        /// <summary>
        /// Returns lowercase with a leading '#'. For example, "  Travel " becomes "#travel". Null
        /// or whitespace becomes an empty string, which callers filter out.
        /// </summary>
        private static string Normalize(string tag)
        {
            if (string.IsNullOrWhiteSpace(tag)) return string.Empty;
            tag = tag.Trim();
            if (!tag.StartsWith("#")) tag = "#" + tag;
            return tag.ToLowerInvariant();
        }

        /// <summary>
        /// Captions come first, then items, then selection. SelectInitial can only mark rows that
        /// RefreshList has already added.
        /// </summary>
        private void HashtagPickerForm_Load(object? sender, EventArgs e)
        {
            ApplyLocalization();
            RefreshList();
            SelectInitial();
        }

        private void ApplyLocalization()
        {
            try
            {
                Text                  = Localization.LocalizationManager.Get("HashtagPicker_Title");
                lblHint.Text          = Localization.LocalizationManager.Get("HashtagPicker_Hint");
#if NETCOREAPP
                txtNew.PlaceholderText= Localization.LocalizationManager.Get("HashtagPicker_Placeholder");
#endif
                btnAdd.Text           = Localization.LocalizationManager.Get("Common_Add");
                btnRemoveFromList.Text= Localization.LocalizationManager.Get("Common_Remove");
                btnOk.Text            = Localization.LocalizationManager.Get("Common_OK");
                btnCancel.Text        = Localization.LocalizationManager.Get("Common_Cancel");
            }
            catch { }
        }

        private void RefreshList()
        {
            lstAll.Items.Clear();

            // Sorted with the default string comparer, whatever order the store keeps.
            foreach (string tag in HashtagManager.All.OrderBy(t => t))
                lstAll.Items.Add(tag);
        }

        private void SelectInitial()
        {
            for (int i = 0; i < lstAll.Items.Count; i++)
            {
                string? item = lstAll.Items[i]?.ToString();
                if (string.IsNullOrEmpty(item)) continue;
                // Both sides are compared in normalized form, so a stored "Travel" still matches
                // "#travel".
                if (_initialSelected.Contains(Normalize(item)))
                    lstAll.SetSelected(i, true);
            }
        }

        /// <summary>Selected tags in display order.</summary>
        public List<string> GetSelectedHashtags()
        {
            var list = new List<string>();
            for (int i = 0; i < lstAll.Items.Count; i++)
            {
                if (lstAll.GetSelected(i))
                {
                    // Results follow list order, which is sorted order, not the order the user
                    // clicked. Every value is normalized.
                    string? item = lstAll.Items[i]?.ToString();
                    if (!string.IsNullOrWhiteSpace(item))
                        list.Add(Normalize(item));
                }
            }
            return list;
        }

        private void btnAdd_Click(object? sender, EventArgs e)
        {
            string? raw = txtNew.Text?.Trim();
            if (string.IsNullOrWhiteSpace(raw)) return;
            string normalized = Normalize(raw);

            // The selection is read before RefreshList, because clearing Items drops it. The new
            // tag joins it so it shows as selected.
            var currentSelection = GetSelectedHashtags();
            if (!currentSelection.Contains(normalized))
                currentSelection.Add(normalized);

            // The store receives the normalized form, so tags added here are always lowercase with
            // '#'.
            HashtagManager.Add(normalized);
            RefreshList();
            txtNew.Clear();

            for (int i = 0; i < lstAll.Items.Count; i++)
            {
                string? item = lstAll.Items[i]?.ToString();
                if (!string.IsNullOrEmpty(item) && currentSelection.Contains(Normalize(item)))
                    lstAll.SetSelected(i, true);
            }
        }

        private void btnRemoveFromList_Click(object? sender, EventArgs e)
        {
            // In MultiExtended mode SelectedIndex is the lowest selected row, so only that tag is
            // removed.
            if (lstAll.SelectedIndex < 0) return;
            string? item = lstAll.Items[lstAll.SelectedIndex]?.ToString();
            if (string.IsNullOrWhiteSpace(item)) return;
            // The current selection is read before RefreshList drops it, and SelectInitial marks it
            // again; the removed tag is no longer listed.
            _initialSelected.Clear();
            _initialSelected.AddRange(GetSelectedHashtags());
            HashtagManager.Remove(item);
            RefreshList();
            SelectInitial();
        }

        private void btnOk_Click(object? sender, EventArgs e)
        {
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
            if (disposing && components != null) components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            lstAll = new System.Windows.Forms.ListBox();
            txtNew = new System.Windows.Forms.TextBox();
            btnAdd = new System.Windows.Forms.Button();
            btnRemoveFromList = new System.Windows.Forms.Button();
            btnOk = new System.Windows.Forms.Button();
            btnCancel = new System.Windows.Forms.Button();
            lblHint = new System.Windows.Forms.Label();
            SuspendLayout();

            Text = "Select hashtags";
            ClientSize = new System.Drawing.Size(340, 380);
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.Sizable;
            MinimumSize = new System.Drawing.Size(320, 360);

            lblHint.AutoSize = true;
            lblHint.Location = new System.Drawing.Point(12, 10);
            lblHint.Text = "Multi-select from the list. Add new hashtags below.";
            lblHint.MaximumSize = new System.Drawing.Size(300, 0);

            lstAll.Location = new System.Drawing.Point(12, 40);
            lstAll.Size = new System.Drawing.Size(300, 220);
            lstAll.SelectionMode = SelectionMode.MultiExtended;

            txtNew.Location = new System.Drawing.Point(12, 272);
            txtNew.Size = new System.Drawing.Size(180, 26);
#if NETCOREAPP
            txtNew.PlaceholderText = "New hashtag";
#endif

            btnAdd.Location = new System.Drawing.Point(200, 270);
            btnAdd.Size = new System.Drawing.Size(55, 28);
            btnAdd.Text = "Add";
            btnAdd.Click += btnAdd_Click;

            btnRemoveFromList.Location = new System.Drawing.Point(260, 270);
            btnRemoveFromList.Size = new System.Drawing.Size(52, 28);
            btnRemoveFromList.Text = "Remove";
            btnRemoveFromList.Click += btnRemoveFromList_Click;

            btnOk.Location = new System.Drawing.Point(12, 312);
            btnOk.Size = new System.Drawing.Size(75, 32);
            btnOk.Text = "OK";
            btnOk.DialogResult = DialogResult.OK;
            btnOk.Click += btnOk_Click;

            btnCancel.Location = new System.Drawing.Point(95, 312);
            btnCancel.Size = new System.Drawing.Size(75, 32);
            btnCancel.Text = "Cancel";
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Click += btnCancel_Click;

            Controls.Add(lblHint);
            Controls.Add(lstAll);
            Controls.Add(txtNew);
            Controls.Add(btnAdd);
            Controls.Add(btnRemoveFromList);
            Controls.Add(btnOk);
            Controls.Add(btnCancel);
            AcceptButton = btnOk;
            CancelButton = btnCancel;
            Load += HashtagPickerForm_Load;
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
