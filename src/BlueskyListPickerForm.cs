using System;
using System.Linq;
using System.Windows.Forms;
using FbZipToBluesky.Localization;
using FbZipToBluesky.Services;

namespace FbZipToBluesky
{
    public class BlueskyListPickerForm : Form
    {
        private readonly string _initialSelected;

        private System.ComponentModel.IContainer components;
        private ListBox lstLists;
        private TextBox txtNew;
        private Button btnAdd;
        private Button btnRemove;
        private Button btnOk;
        private Button btnCancel;
        private Label lblHint;

        public BlueskyListPickerForm(string initialSelected)
        {
            // Null becomes empty, which selects None. Trimming lets the value match list entries,
            // which are compared exactly and case-sensitively.
            _initialSelected = (initialSelected ?? "").Trim();
            InitializeComponent();
        }
        /// <summary>
        /// The list must be filled before SelectInitial looks up the preselected entry.
        /// </summary>
        private void BlueskyListPickerForm_Load(object sender, EventArgs e)
        {
            ApplyLocalization();
            RefreshList();
            SelectInitial();
        }

        private void ApplyLocalization()
        {
            // If any lookup fails, the designer's default English texts stay in place.
            try
            {
                this.Text = LocalizationManager.Get("FeedPicker_Title");
                lblHint.Text = LocalizationManager.Get("FeedPicker_Hint");
#if NETCOREAPP
                txtNew.PlaceholderText = LocalizationManager.Get("FeedPicker_Placeholder");
#endif
                btnAdd.Text = LocalizationManager.Get("Common_Add");
                btnRemove.Text = LocalizationManager.Get("Common_Remove");
                btnOk.Text = LocalizationManager.Get("Common_OK");
                btnCancel.Text = LocalizationManager.Get("Common_Cancel");
            }
            catch
            {
                // if anything goes wrong, we leave default texts
            }
        }

        private void RefreshList()
        {
            lstLists.Items.Clear();

            // First item always = None
            lstLists.Items.Add(LocalizationManager.Get("FeedPicker_None"));

            // Saved entries are sorted after the None entry, so None always stays at index 0.
            foreach (var s in BlueskyListManager.All.OrderBy(t => t))
                lstLists.Items.Add(s);
        }

        private void SelectInitial()
        {
            if (string.IsNullOrEmpty(_initialSelected))
            {
                lstLists.SelectedIndex = 0; // None
                return;
            }

            for (int i = 0; i < lstLists.Items.Count; i++)
            {
                if (lstLists.Items[i]?.ToString() == _initialSelected)
                {
                    lstLists.SelectedIndex = i;
                    return;
                }
            }

            // if not found, select None
            lstLists.SelectedIndex = 0;
        }

        public string GetSelectedList()
        {
            // Index 0 is the None entry and -1 means nothing is selected, so both give null, which
            // callers read as no feed.
            if (lstLists.SelectedIndex <= 0)
                return null; // None

            string s = lstLists.SelectedItem?.ToString();
            // A saved entry whose text equals the localized None text is also treated as None.
            if (string.IsNullOrEmpty(s) ||
                s == LocalizationManager.Get("FeedPicker_None"))
            {
                return null;
            }

            return s;
        }
        private void btnAdd_Click(object sender, EventArgs e)
        {
            string name = txtNew.Text?.Trim();
            if (string.IsNullOrEmpty(name)) return;

            BlueskyListManager.Add(name);
            RefreshList();
            txtNew.Clear();

            // RefreshList clears the selection and sorting moves the new entry, so it is looked up
            // again by name.
            for (int i = 0; i < lstLists.Items.Count; i++)
            {
                if (lstLists.Items[i]?.ToString() == name)
                {
                    lstLists.SelectedIndex = i;
                    break;
                }
            }
        }

        private void btnRemove_Click(object sender, EventArgs e)
        {
            if (lstLists.SelectedIndex <= 0) return; // cannot delete None

            string s = lstLists.SelectedItem?.ToString();
            if (string.IsNullOrEmpty(s) ||
                s == LocalizationManager.Get("FeedPicker_None"))
            {
                return;
            }

            BlueskyListManager.Remove(s);
            RefreshList();
            // The removed entry's index no longer exists, so the selection falls back to None.
            lstLists.SelectedIndex = 0;
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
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

        private void InitializeComponent()
        {
            lstLists = new ListBox();
            txtNew = new TextBox();
            btnAdd = new Button();
            btnRemove = new Button();
            btnOk = new Button();
            btnCancel = new Button();
            lblHint = new Label();
            SuspendLayout();

            // Form
            Text = "Select feed";
            ClientSize = new System.Drawing.Size(340, 340);
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.Sizable;
            MinimumSize = new System.Drawing.Size(320, 320);

            // lblHint
            lblHint.AutoSize = true;
            lblHint.Location = new System.Drawing.Point(12, 10);
            lblHint.Text = "Select a feed to add this post to, or (None). You can add feed names/URIs below.";
            lblHint.MaximumSize = new System.Drawing.Size(300, 0);

            // lstLists
            lstLists.Location = new System.Drawing.Point(12, 40);
            lstLists.Size = new System.Drawing.Size(300, 180);
            lstLists.SelectionMode = SelectionMode.One;

            // txtNew
            txtNew.Location = new System.Drawing.Point(12, 232);
            txtNew.Size = new System.Drawing.Size(180, 26);
#if NETCOREAPP
            txtNew.PlaceholderText = "Feed name or URI";
#endif

            // btnAdd
            btnAdd.Location = new System.Drawing.Point(200, 230);
            btnAdd.Size = new System.Drawing.Size(55, 28);
            btnAdd.Text = "Add";
            btnAdd.Click += btnAdd_Click;

            // btnRemove
            btnRemove.Location = new System.Drawing.Point(260, 230);
            btnRemove.Size = new System.Drawing.Size(60, 28);
            btnRemove.Text = "Remove";
            btnRemove.Click += btnRemove_Click;

            // btnOk
            btnOk.Location = new System.Drawing.Point(12, 272);
            btnOk.Size = new System.Drawing.Size(75, 32);
            btnOk.Text = "OK";
            btnOk.DialogResult = DialogResult.OK;
            btnOk.Click += btnOk_Click;

            // btnCancel
            btnCancel.Location = new System.Drawing.Point(95, 272);
            btnCancel.Size = new System.Drawing.Size(75, 32);
            btnCancel.Text = "Cancel";
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Click += btnCancel_Click;

            // Add controls
            Controls.Add(lblHint);
            Controls.Add(lstLists);
            Controls.Add(txtNew);
            Controls.Add(btnAdd);
            Controls.Add(btnRemove);
            Controls.Add(btnOk);
            Controls.Add(btnCancel);

            AcceptButton = btnOk;
            CancelButton = btnCancel;

            Load += BlueskyListPickerForm_Load;

            ResumeLayout(false);
            PerformLayout();
        }
    }
}
