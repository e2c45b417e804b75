/*
 * Lists the caller's parsed posts in a checkable ListView, one row per post, and keeps each row's
 * check box in step with that post's IncludePostInUpload flag. Each row keeps its post's index in
 * Tag, so sorting by a column never breaks the link back to the list. The selection buttons and
 * the item-checked handler write the flag straight into the caller's post objects. Post selected
 * visits the checked posts in index order, shows a preview for each, copies the edits back and
 * passes the post to the owner form for upload or dry run. While the code itself sets check boxes,
 * _suppressItemChecked stops those changes from being written back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using FbZipToBluesky.Localization;
using FbZipToBluesky.Models;

namespace FbZipToBluesky
{
    public partial class BatchReviewForm : Form
    {
        /// <summary>
        /// The owner form supplies the dry-run setting, the upload call and the log, so it is
        /// required.
        /// </summary>
        private readonly Form1 _owner;
        /// <summary>
        /// Holds the caller's list itself, so flag changes and preview edits made here are seen by
        /// the caller. A null argument becomes an empty list, which shows an empty grid. Row Tags
        /// index into this list, so its order must stay fixed while the dialog is open.
        /// </summary>
        private readonly List<ParsedPost> _posts;

        public BatchReviewForm(Form1 owner, List<ParsedPost> posts)
        {
            _owner = owner ?? throw new ArgumentNullException(nameof(owner));
            _posts = posts ?? new List<ParsedPost>();
            InitializeComponent();
            // Recomputes the hint's wrap width on every panel resize, so the label wraps to the
            // panel's current width rather than the designer's fixed 560.
            pnlListHost.Resize += (_, _) => UpdateHintWrapWidth();
        }

        private void BatchReviewForm_Load(object sender, EventArgs e)
        {
            // Sets localized header and button texts before the rows are built. RefreshList reads
            // the same localized type names that SelectByType later compares against.
            ApplyLocalization();
            UpdateHintWrapWidth();
            RefreshList();
            UpdateDryRunLabel();
        }

        private void UpdateHintWrapWidth()
        {
            // For example, a panel client width of 536 minus the hint's 12+12 padding gives a
            // maximum width of 512. Math.Max keeps it at least 10 when the panel is tiny. A height
            // of 0 leaves the height unlimited, so the auto-sized label grows downward as it
            // wraps.
            int width = Math.Max(10, pnlListHost.ClientSize.Width - lblHint.Padding.Horizontal);
            lblHint.MaximumSize = new System.Drawing.Size(width, 0);
        }

        /// <summary>
        /// True while the code sets check boxes itself, so lstPosts_ItemChecked skips writing back
        /// to the posts. Each setter resets it in finally, or user clicks would stop being
        /// recorded.
        /// </summary>
        private bool _suppressItemChecked;

        private void BatchReviewForm_Shown(object sender, EventArgs e)
        {
            // Queued with BeginInvoke, so the scroll runs after the Shown handler returns and the
            // form is already on screen.
            BeginInvoke(new Action(ScrollListToTop));
        }

        /// <summary>Applies localized strings to the batch dialog.</summary>
        private void ApplyLocalization()
        {
            // Any exception from a lookup is swallowed. Controls assigned before the failure keep
            // their localized text; the rest keep the designer texts.
            try
            {
                Text = LocalizationManager.Get("Batch_Title");
                lblHint.Text = LocalizationManager.Get("Batch_Hint");
                btnSelectAll.Text = LocalizationManager.Get("Batch_SelectAll");
                btnDeselectAll.Text = LocalizationManager.Get("Batch_DeselectAll");
                btnSelectImages.Text = LocalizationManager.Get("Batch_SelectImages");
                btnSelectVideos.Text = LocalizationManager.Get("Batch_SelectVideos");
                btnSelectBoth.Text = LocalizationManager.Get("Batch_SelectBoth");
                btnSelectTextOnly.Text = LocalizationManager.Get("Batch_SelectTextOnly");
                btnReviewSelected.Text = LocalizationManager.Get("Batch_ReviewSelected");
                btnPostSelected.Text = LocalizationManager.Get("Batch_PostSelected");
                btnClose.Text = LocalizationManager.Get("Common_Close");
                colPost.Text = LocalizationManager.Get("Batch_ColPost");
                colType.Text = LocalizationManager.Get("Batch_ColType");
                colDetails.Text = LocalizationManager.Get("Batch_ColDetails");
                colStatus.Text = LocalizationManager.Get("Batch_ColStatus");
            }
            catch { }
        }

        /// <summary>Status column: default "Not in batch" or "Posted" when already posted. Leave blank when selected for batch.</summary>
        private static string GetStatusDisplayText(ParsedPost p)
        {
            // Order matters: an excluded post shows Not in batch even if it was already posted. An
            // included, posted post shows Posted, and an included, unposted one shows blank.
            if (!p.IncludePostInUpload)
                return LocalizationManager.Get("Batch_StatusNotInBatch");
            if (p.PostedToBluesky)
                return LocalizationManager.Get("Batch_StatusPosted");
            return "";
        }

        /// <summary>Returns type key (Images/Videos/Both/TextOnly) for selection buttons and filtering.</summary>
        private static string GetPostTypeKey(int imgs, int vids)
        {
            // For example, 2 images and 1 video give Both, 0 and 3 give Videos, and 0 and 0 give
            // TextOnly.
            if (imgs > 0 && vids > 0) return "Both";
            if (imgs > 0) return "Images";
            if (vids > 0) return "Videos";
            return "TextOnly";
        }

        private void RefreshList()
        {
            lstPosts.BeginUpdate();
            // Suppressed so that setting Checked on the new rows is not written back through
            // lstPosts_ItemChecked.
            _suppressItemChecked = true;
            try
            {
                lstPosts.Items.Clear();
                var noMediaText = LocalizationManager.Get("Post_NoMedia");
                var imagesWord = LocalizationManager.Get("Post_Images");
                var videosWord = LocalizationManager.Get("Post_Videos");
                string typeImages = LocalizationManager.Get("Batch_TypeImages");
                string typeVideos = LocalizationManager.Get("Batch_TypeVideos");
                string typeBoth = LocalizationManager.Get("Batch_TypeBoth");
                string typeTextOnly = LocalizationManager.Get("Batch_TypeTextOnly");

                for (int i = 0; i < _posts.Count; i++)
                {
                    var p = _posts[i];
                    // A null path list counts as zero media of that kind.
                    int imgs = p.ImagePaths?.Count ?? 0;
                    int vids = p.VideoPaths?.Count ?? 0;
                    var typeKey = GetPostTypeKey(imgs, vids);
                    // Maps the language-neutral key to localized text. SelectByType matches rows
                    // by this displayed text, so both places must use the same localized strings.
                    var typeDisplay = typeKey == "Both" ? typeBoth : typeKey == "Images" ? typeImages : typeKey == "Videos" ? typeVideos : typeTextOnly;
                    // For example, 2 images and 0 videos show "2 {images word}, 0 {videos word}".
                    // Only a post with no media at all shows the no-media text.
                    var details = (imgs + vids == 0) ? noMediaText : $"{imgs} {imagesWord}, {vids} {videosWord}";
                    var status = GetStatusDisplayText(p);

                    // The subitem order must match the designer columns: number, type, details,
                    // status. Index 3, the status, is updated elsewhere, and the shown number is
                    // 1-based.
                    var item = new ListViewItem(new[]
                    {
                        (i + 1).ToString(),
                        typeDisplay,
                        details,
                        status
                    });

                    // Tag keeps the zero-based index into _posts. It survives sorting, and every
                    // handler maps a row back to its post through it.
                    item.Tag = i; // original index
                    item.Checked = p.IncludePostInUpload;
                    lstPosts.Items.Add(item);
                }
            }
            finally
            {
                _suppressItemChecked = false;
            }
            lstPosts.EndUpdate();
            // The rebuilt rows are in list order, so the remembered sort column is cleared and the
            // next header click sorts ascending.
            _lastSortColumn = -1;
            ScrollListToTop();
        }

        /// <summary>Ensures first item is visible and focused.</summary>
        private void ScrollListToTop()
        {
            if (lstPosts.Items.Count == 0) return;
            // If TopItem cannot be set, focus and EnsureVisible still run on the first row.
            try { lstPosts.TopItem = lstPosts.Items[0]; }
            catch (InvalidOperationException) { /* ListView may not be scrolled; safe to ignore */ }
            lstPosts.Items[0].Focused = true;
            lstPosts.Items[0].EnsureVisible();
        }

        /// <summary>Updates the check box and the Status column for the row whose post index matches (avoids full list refresh and preserves sort).</summary>
        private void UpdateRowStatusForPostIndex(int postIndex)
        {
            foreach (ListViewItem item in lstPosts.Items)
            {
                // Matches by Tag rather than by position, because sorting reorders rows; it stops
                // at the first match. The count check guards the status column.
                if (item.Tag is int origIndex && origIndex == postIndex && item.SubItems.Count > 3)
                {
                    // Not suppressed, so ItemChecked fires and writes the same flag back, which
                    // leaves the post unchanged.
                    item.Checked = _posts[postIndex].IncludePostInUpload;
                    item.SubItems[3].Text = GetStatusDisplayText(_posts[postIndex]);
                    return;
                }
            }
        }

        private void lstPosts_ItemChecked(object sender, ItemCheckedEventArgs e)
        {
            if (_suppressItemChecked) return;
            // Ignores rows whose Tag is missing or outside the range of _posts.
            if (e.Item.Tag is not int postIndex || postIndex < 0 || postIndex >= _posts.Count)
                return;
            // A user click updates the post's flag at once, and the status cell follows it.
            _posts[postIndex].IncludePostInUpload = e.Item.Checked;
            if (e.Item.SubItems.Count > 3)
                e.Item.SubItems[3].Text = GetStatusDisplayText(_posts[postIndex]);
        }

        private void UpdateDryRunLabel()
        {
            // Read from the owner on each call. It is called on Load and at the start of each Post
            // selected run, so later changes on the owner show up then.
            lblDryRun.Visible = _owner.IsDryRun;
            lblDryRun.Text = LocalizationManager.Get("Batch_DryRun") + " " + LocalizationManager.Get("Batch_DryRunUncheck");
        }

        private int _lastSortColumn = -1;
        private bool _sortAscending = true;

        private void lstPosts_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            // Clicking the same header again flips the order, and clicking a different header
            // starts ascending. For example, clicking # twice gives descending numbers.
            if (e.Column == _lastSortColumn)
                _sortAscending = !_sortAscending;
            else
                _sortAscending = true;
            _lastSortColumn = e.Column;
            // A new comparer carries the column and direction; Sort reorders the rows but leaves
            // their Tag indices unchanged.
            lstPosts.ListViewItemSorter = new ListViewItemComparer(e.Column, _sortAscending);
            lstPosts.Sort();
        }

        private void btnSelectAll_Click(object sender, EventArgs e)
        {
            foreach (ListViewItem item in lstPosts.Items)
            {
                if (item.Tag is int origIndex && origIndex >= 0 && origIndex < _posts.Count)
                {
                    // Marks every valid row, including already posted ones; their status then
                    // reads Posted instead of blank.
                    _posts[origIndex].IncludePostInUpload = true;
                    _suppressItemChecked = true;
                    try { item.Checked = true; } finally { _suppressItemChecked = false; }
                    if (item.SubItems.Count > 3)
                        item.SubItems[3].Text = GetStatusDisplayText(_posts[origIndex]);
                }
            }
        }

        private void btnDeselectAll_Click(object sender, EventArgs e)
        {
            foreach (ListViewItem item in lstPosts.Items)
            {
                if (item.Tag is int origIndex && origIndex >= 0 && origIndex < _posts.Count)
                {
                    // Unchecking sets every status cell to Not in batch, since
                    // GetStatusDisplayText tests the flag first.
                    _posts[origIndex].IncludePostInUpload = false;
                    _suppressItemChecked = true;
                    try { item.Checked = false; } finally { _suppressItemChecked = false; }
                    if (item.SubItems.Count > 3)
                        item.SubItems[3].Text = GetStatusDisplayText(_posts[origIndex]);
                }
            }
        }

        /// <summary>Checks only rows whose type matches the given key (Images, Videos, Both, TextOnly).</summary>
        private void SelectByType(string typeKey)
        {
            // Re-reads the localized names on each call. A row matches only when its Type cell
            // text equals the name for the requested key.
            string typeImages = LocalizationManager.Get("Batch_TypeImages");
            string typeVideos = LocalizationManager.Get("Batch_TypeVideos");
            string typeBoth = LocalizationManager.Get("Batch_TypeBoth");
            string typeTextOnly = LocalizationManager.Get("Batch_TypeTextOnly");
            foreach (ListViewItem item in lstPosts.Items)
            {
                var typeText = item.SubItems.Count > 1 ? item.SubItems[1].Text : "";
                bool match = (typeKey == "Images" && typeText == typeImages) ||
                    (typeKey == "Videos" && typeText == typeVideos) ||
                    (typeKey == "Both" && typeText == typeBoth) ||
                    (typeKey == "TextOnly" && typeText == typeTextOnly);
                // Only adds to the selection; rows of other types keep their current check state.
                if (match && item.Tag is int origIndex && origIndex >= 0 && origIndex < _posts.Count)
                {
                    _posts[origIndex].IncludePostInUpload = true;
                    _suppressItemChecked = true;
                    try { item.Checked = true; } finally { _suppressItemChecked = false; }
                    if (item.SubItems.Count > 3)
                        item.SubItems[3].Text = GetStatusDisplayText(_posts[origIndex]);
                }
            }
        }

        private void btnSelectImages_Click(object sender, EventArgs e) => SelectByType("Images");
        private void btnSelectVideos_Click(object sender, EventArgs e) => SelectByType("Videos");
        private void btnSelectBoth_Click(object sender, EventArgs e) => SelectByType("Both");
        private void btnSelectTextOnly_Click(object sender, EventArgs e) => SelectByType("TextOnly");

        private void btnReviewSelected_Click(object sender, EventArgs e)
        {
            // GetSelectedIndices returns ascending post indices whatever the sort, so the lowest
            // checked post opens first.
            var indicesToReview = GetSelectedIndices().ToList();
            if (indicesToReview.Count == 0)
            {
                MessageBox.Show(LocalizationManager.Get("Batch_SelectOneReview"));
                return;
            }

            int first = indicesToReview[0];

            using var dlg = new FormPreview(_posts, first);
            dlg.IsDryRun = _owner.IsDryRun;
            // The dialog result is discarded, and nothing from the preview is copied into the
            // posts here.
            _ = dlg.ShowDialog(this);
        }

        private async void btnPostSelected_Click(object sender, EventArgs e)
        {
            var selectedIndices = GetSelectedIndices().ToList();
            if (selectedIndices.Count == 0)
            {
                MessageBox.Show(LocalizationManager.Get("Batch_SelectOnePost"));
                return;
            }

            UpdateDryRunLabel();
            // Captured once for all upload calls in this run, while each preview reads the owner's
            // current value.
            bool dryRun = _owner.IsDryRun;
            // Disabled until the run ends, so a second click cannot start a second run over the
            // same posts while one is being uploaded.
            btnPostSelected.Enabled = false;

            int posted = 0;
            int skipped = 0;

            // The indices are fixed before the loop, so checks changed during the run do not
            // change which posts are visited.
            foreach (var idx in selectedIndices)
            {
                // Closing the window while a post was being uploaded ends the run.
                if (IsDisposed) break;
                var post = _posts[idx];
                using var preview = new FormPreview(post);
                preview.IsDryRun = _owner.IsDryRun;

                // Each post gets its own modal preview; any result other than OK counts as
                // skipped.
                var result = preview.ShowDialog(this);
                if (result != DialogResult.OK)
                {
                    skipped++;
                    continue; // Cancel or Back — skip this post
                }

                // User chose Accept or Edit: apply their choices to the post (edited version)
                post.OriginalText            = preview.FinalText;
                post.AppliedHashtags         = preview.FinalHashtags;
                post.Timestamp              = preview.FinalTimestamp;
                post.AlbumName              = preview.FinalAlbumName;
                post.AlbumDescription       = preview.FinalAlbumDescription;
                post.IncludePostInUpload    = preview.IncludeInUpload;

                if (!post.IncludePostInUpload)
                {
                    // Refreshes the row so its check box clears and its status shows Not in batch.
                    UpdateRowStatusForPostIndex(idx);
                    skipped++;
                    continue; // User unchecked "Include post in upload"
                }

                try
                {
                    // Each await keeps the dialog responsive between uploads. A successful call
                    // counts as posted in both modes, and the row refresh shows Posted if the call
                    // marked the post as posted.
                    await _owner.PostOneAndLogAsync(post, dryRun);
                    posted++;
                    UpdateRowStatusForPostIndex(idx);
                }
                catch (Exception ex)
                {
                    // A failure is logged and shown but counts as neither posted nor skipped, and
                    // the loop goes on. For example, with 5 selected, 2 cancelled and 1 failing,
                    // the summary reads 2 posted and 2 skipped.
                    _owner.AppendLogLines(new[] { $"[ERROR] Batch post failed for post {idx + 1}: {ex.Message}" });
                    MessageBox.Show(string.Format(LocalizationManager.Get("Batch_FailedPostItem"), idx + 1, ex.Message));
                }
            }

            btnPostSelected.Enabled = true;
            MessageBox.Show(string.Format(LocalizationManager.Get("Batch_DonePostedSkipped"), posted, skipped));
        }

        private IEnumerable<int> GetSelectedIndices()
        {
            // Collects the Tag indices of checked rows. Sorting them ascending means posts are
            // processed in original order; for example, checked rows shown as 7 then 3 yield 3, 7.
            var list = new List<int>();
            foreach (ListViewItem item in lstPosts.Items)
            {
                if (item.Checked && item.Tag is int origIndex)
                {
                    list.Add(origIndex);
                }
            }
            return list.OrderBy(x => x);
        }

        private void btnClose_Click(object sender, EventArgs e) => Close();
    }

    /// <summary>
    /// Compares two rows by the text of one column for ListView.Sort; the column and direction are
    /// fixed when it is built.
    /// </summary>
    internal sealed class ListViewItemComparer : IComparer
    {
        private readonly int _column;
        private readonly bool _ascending;

        public ListViewItemComparer(int column, bool ascending)
        {
            _column = column;
            _ascending = ascending;
        }

        public int Compare(object? x, object? y)
        {
            var itemX = (ListViewItem)x!;
            var itemY = (ListViewItem)y!;
            // A row without that subitem compares as an empty string.
            var textX = _column < itemX.SubItems.Count ? itemX.SubItems[_column].Text : "";
            var textY = _column < itemY.SubItems.Count ? itemY.SubItems[_column].Text : "";

            int result;
            // Only the # column compares numerically, so 10 sorts after 9. Other columns, or
            // non-numeric text in column 0, compare as case-insensitive ordinal strings, where
            // "10" comes before "9".
            if (_column == 0 && int.TryParse(textX, out var numX) && int.TryParse(textY, out var numY))
                result = numX.CompareTo(numY);
            else
                result = string.Compare(textX, textY, StringComparison.OrdinalIgnoreCase);

            // Negating the result turns ascending order into descending.
            return _ascending ? result : -result;
        }
    }
}
