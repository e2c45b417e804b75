/*
 * Main window that loads posts from one or more ZIP exports, or from a posts JSON plus a media
 * folder, and keeps the parsed result with its source path. Start either hands all posts to the
 * batch review dialog or walks the albums one by one, pausing and previewing each as settings say,
 * before BlueskyPostingEngine posts it. Live posting needs an approved licence and respects a
 * per-session upload cap counted in _uploadsThisSession, which the per-post and album paths share.
 * Review edits can be saved to and reapplied from a JSON file, and every outcome is appended to
 * the log box.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Forms;
using FbZipToBluesky.Localization;
using FbZipToBluesky.Models;
using FbZipToBluesky.Services;

namespace FbZipToBluesky
{
    /// <summary>
    /// Main window: loads an export, opens every dialog, and posts through BlueskyPostingEngine.
    /// </summary>
    public class Form1 : Form
    {
        private System.ComponentModel.IContainer? components;
        /// <summary>
        /// Every control field is assigned by InitializeComponent in the constructor, so the null!
        /// placeholders are never seen once construction ends.
        /// </summary>
        private MenuStrip menuMain = null!;
        private ToolStripMenuItem mnuFile = null!;
        private ToolStripMenuItem mnuOpenZip = null!;
        private ToolStripMenuItem mnuImportFacebookJson = null!;
        private ToolStripMenuItem mnuImportInstagramJson = null!;
        private ToolStripMenuItem mnuSaveReview = null!;
        private ToolStripMenuItem mnuLoadReview = null!;
        private ToolStripMenuItem mnuExit = null!;
        private ToolStripMenuItem mnuTools = null!;
        private ToolStripMenuItem mnuLogin = null!;
        private ToolStripMenuItem mnuLicense = null!;
        private ToolStripMenuItem mnuSettings = null!;
        private ToolStripMenuItem mnuHashtags = null!;
        private ToolStripMenuItem mnuAlbumDryRun = null!;
        private ToolStripMenuItem mnuHelp = null!;
        private ToolStripMenuItem mnuAbout = null!;
        private CheckBox chkDryRun = null!;
        private Button btnStart = null!;
        private Label lblStatus = null!;
        private TextBox txtLog = null!;

        /// <summary>
        /// Null until a ZIP or JSON import succeeds; each successful import replaces it whole, and
        /// a failed one leaves the previous result in place.
        /// </summary>
        private FacebookZipParser.ParseResult? _result;
        /// <summary>The first ZIP, or the posts JSON, that the loaded posts came from.</summary>
        private string? _sourcePath;
        /// <summary>
        /// Built on first use by GetClient from the settings current at that moment, or replaced by
        /// the client a successful login hands over; it is then reused for every later post.
        /// </summary>
        private BlueskyClient? _client;
        /// <summary>Posts that went out live and succeeded in this session.</summary>
        private int _uploadsThisSession;

        public Form1()
        {
            InitializeComponent();
            // Hooked after InitializeComponent because the handler overwrites the English texts of
            // the controls created there.
            Load += Form1_Load;
        }

        /// <summary>
        /// The checkbox starts checked, so nothing is posted live until the user clears it.
        /// </summary>
        public bool IsDryRun => chkDryRun.Checked;

        private void Form1_Load(object? sender, EventArgs e)
        {
            // One try covers every assignment: if a lookup throws part-way, the items already set
            // keep their localized text and the rest keep the English from InitializeComponent.
            try
            {
                Text = LocalizationManager.Get("Main_Title");
                mnuFile.Text = LocalizationManager.Get("Main_File");
                mnuOpenZip.Text = LocalizationManager.Get("Main_OpenZip");
                mnuImportFacebookJson.Text = LocalizationManager.Get("Main_ImportFacebookJson");
                mnuImportInstagramJson.Text = LocalizationManager.Get("Main_ImportInstagramJson");
                mnuSaveReview.Text = LocalizationManager.Get("Main_SaveReview");
                mnuLoadReview.Text = LocalizationManager.Get("Main_LoadReview");
                mnuExit.Text = LocalizationManager.Get("Main_Exit");
                mnuTools.Text = LocalizationManager.Get("Main_Tools");
                mnuLogin.Text = LocalizationManager.Get("Main_Login");
                mnuLicense.Text = LocalizationManager.Get("Main_License");
                mnuSettings.Text = LocalizationManager.Get("Main_Settings");
                mnuHashtags.Text = LocalizationManager.Get("Main_Hashtags");
                mnuAlbumDryRun.Text = LocalizationManager.Get("Main_AlbumDryRun");
                mnuHelp.Text = LocalizationManager.Get("Main_Help");
                mnuAbout.Text = LocalizationManager.Get("Main_About");
                chkDryRun.Text = LocalizationManager.Get("Main_DryRun");
                btnStart.Text = LocalizationManager.Get("Main_Start");
                UpdateStatus();
            }
            catch
            {
                // Keep designer defaults if something goes wrong.
            }
        }

        public void AppendLogLines(IEnumerable<string> lines)
        {
            foreach (var line in lines)
                txtLog.AppendText(line + Environment.NewLine);
        }

        private void UpdateStatus()
        {
            // Arguments go in as {0} = post count and {1} = album count; for example 12 posts in 3
            // albums fill the status format with 12 and 3.
            lblStatus.Text = _result == null
                ? LocalizationManager.Get("Main_StatusNone")
                : string.Format(LocalizationManager.Get("Main_StatusFormat"), _result.AllPosts.Count, _result.Albums.Count);
        }

        private void SetResult(FacebookZipParser.ParseResult result, string sourcePath)
        {
            // Replacing the result drops any unsaved review edits made on the earlier posts.
            _result = result;
            _sourcePath = sourcePath;
            AppendLogLines(result.MediaMatchLog);
            UpdateStatus();
        }

        /// <summary>Says so in a message box when nothing is loaded yet.</summary>
        private bool HasPosts()
        {
            // A result holding zero posts counts as nothing loaded, so every caller stops here
            // with the same message.
            if (_result != null && _result.AllPosts.Count > 0)
                return true;
            MessageBox.Show(this, LocalizationManager.Get("Main_NoPostsLoaded"), Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
            return false;
        }

        /// <summary>
        /// The ??= creates the client only on the first call, so settings changed afterwards do not
        /// reach it unless a login replaces it.
        /// </summary>
        private BlueskyClient GetClient() => _client ??= new BlueskyClient(SettingsManager.Current);

        private bool CanUploadMore()
        {
            int max = SettingsManager.Current.MaxUploadsPerSession;
            // Zero or a negative maximum means no limit. With a maximum of 5, attempts pass while
            // the counter is 0 to 4 and are refused once it reaches 5.
            return max <= 0 || _uploadsThisSession < max;
        }

        public async Task PostOneAndLogAsync(ParsedPost post, bool dryRun)
        {
            // Both gates apply to live posts only and throw instead of showing a message, leaving
            // the caller to report the failure.
            if (!dryRun && !LicenseValidator.IsLicenseApproved())
                throw new InvalidOperationException(LocalizationManager.Get("Main_LicenseRequired"));
            if (!dryRun && !CanUploadMore())
                throw new InvalidOperationException(string.Format(LocalizationManager.Get("Main_UploadLimitReached"), SettingsManager.Current.MaxUploadsPerSession));

            var (logs, success) = await BlueskyPostingEngine.PostAsync(post, GetClient(), dryRun);
            AppendLogLines(logs);
            if (success)
            {
                // The counter raised here is what CanUploadMore compares with the maximum for the
                // rest of the session.
                post.PostedToBluesky = true;
                _uploadsThisSession++;
            }
        }

        private void mnuOpenZip_Click(object? sender, EventArgs e)
        {
            using var dlg = new OpenFileDialog { Filter = LocalizationManager.Get("Main_ZipFilter"), Multiselect = true };
            if (dlg.ShowDialog(this) != DialogResult.OK)
                return;
            try
            {
                // Several ZIPs are parsed together as one result, but only the first file name is
                // kept as the source path.
                SetResult(new FacebookZipParser().ParseMultiple(dlg.FileNames), dlg.FileNames[0]);
            }
            catch (Exception ex)
            {
                AppendLogLines(new[] { "[ERROR] " + ex.Message });
                // After a parse failure the first ZIP's structure is shown in ZipInspectForm; the
                // earlier result stays loaded.
                using var inspect = new ZipInspectForm(dlg.FileNames[0]);
                inspect.ShowDialog(this);
            }
        }

        private void ImportJson(ArchiveJsonKind kind)
        {
            using var dlg = new OpenFileDialog { Filter = LocalizationManager.Get("Main_JsonFilter") };
            if (dlg.ShowDialog(this) != DialogResult.OK)
                return;
            // Cancelling either the JSON or the media-folder dialog returns before anything is
            // parsed, leaving the loaded result unchanged.
            using var folder = new FolderBrowserDialog { Description = LocalizationManager.Get("Main_SelectMediaFolder") };
            if (folder.ShowDialog(this) != DialogResult.OK)
                return;
            try
            {
                SetResult(new FacebookZipParser().ParseJsonWithMedia(kind, dlg.FileName, folder.SelectedPath), dlg.FileName);
            }
            catch (Exception ex)
            {
                // Import failures are only logged, with no message box and no inspection dialog,
                // unlike the ZIP path.
                AppendLogLines(new[] { "[ERROR] " + ex.Message });
            }
        }

        private void mnuSaveReview_Click(object? sender, EventArgs e)
        {
            if (!HasPosts())
                return;
            using var dlg = new SaveFileDialog { Filter = LocalizationManager.Get("Main_JsonFilter") };
            if (dlg.ShowDialog(this) != DialogResult.OK)
                return;
            try
            {
                // HasPosts has already confirmed _result is set; the source path is stored
                // alongside the post edits.
                ReviewStateIo.WriteToFile(ReviewStateIo.SaveFromPosts(_sourcePath, _result!.AllPosts), dlg.FileName);
                AppendLogLines(new[] { string.Format(LocalizationManager.Get("Main_ReviewSaved"), dlg.FileName) });
            }
            catch (Exception ex)
            {
                ReportReviewError(ex);
            }
        }

        private void mnuLoadReview_Click(object? sender, EventArgs e)
        {
            // Posts must already be loaded, because the saved states are applied onto the current
            // post list rather than creating posts.
            if (!HasPosts())
                return;
            using var dlg = new OpenFileDialog { Filter = LocalizationManager.Get("Main_JsonFilter") };
            if (dlg.ShowDialog(this) != DialogResult.OK)
                return;
            try
            {
                ReviewStateIo.ApplyToPosts(_result!.AllPosts, ReviewStateIo.ReadFromFile(dlg.FileName));
                AppendLogLines(new[] { string.Format(LocalizationManager.Get("Main_ReviewLoaded"), dlg.FileName) });
            }
            catch (Exception ex)
            {
                ReportReviewError(ex);
            }
        }

        private void ReportReviewError(Exception ex)
        {
            string message = string.Format(LocalizationManager.Get("Main_ReviewFailed"), ex.Message);
            AppendLogLines(new[] { "[ERROR] " + message });
            MessageBox.Show(this, message, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        private void mnuLogin_Click(object? sender, EventArgs e)
        {
            using var dlg = new FormLogin();
            // Only an OK result replaces the client; cancelling keeps whatever client existed
            // before.
            if (dlg.ShowDialog(this) == DialogResult.OK)
                _client = dlg.Client;
        }

        private void mnuAlbumDryRun_Click(object? sender, EventArgs e)
        {
            if (!HasPosts())
                return;
            using var dlg = new AlbumDryRunPreview(_result!.Albums);
            dlg.ShowDialog(this);
        }

        /// <summary>
        /// Takes ownership of a freshly built dialog and disposes it when the modal loop ends, so
        /// callers pass a new instance each time and keep no reference.
        /// </summary>
        private static void ShowDialogOf(Form dlg, IWin32Window owner)
        {
            using (dlg)
                dlg.ShowDialog(owner);
        }

        private async void btnStart_Click(object? sender, EventArgs e)
        {
            if (!HasPosts())
                return;
            // In Posts mode posting is handed to the batch review dialog, which receives this
            // window and the full post list; any other mode posts album by album here.
            if (SettingsManager.Current.PostingMode == PostingMode.Posts)
                ShowDialogOf(new BatchReviewForm(this, _result!.AllPosts), this);
            else
                await PostAlbumsAsync();
        }

        private async Task PostAlbumsAsync()
        {
            var s = SettingsManager.Current;
            // Settings and the dry-run flag are read once, so changing the checkbox while albums
            // are posting does not affect this run.
            bool dryRun = IsDryRun;
            // The licence is checked once before the loop; without it no album is posted and the
            // licence dialog opens instead.
            if (!dryRun && !LicenseValidator.IsLicenseApproved())
            {
                AppendLogLines(new[] { "[ERROR] " + LocalizationManager.Get("Main_LicenseRequired") });
                ShowDialogOf(new LicenseForm(), this);
                return;
            }

            foreach (var album in _result!.Albums)
            {
                if (s.PauseBeforeAlbum)
                {
                    // Yes posts this album, No skips to the next one, and Cancel stops all
                    // remaining albums.
                    var answer = MessageBox.Show(this, string.Format(LocalizationManager.Get("Main_PauseBeforeAlbum"), album.AlbumName),
                        Text, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                    if (answer == DialogResult.Cancel)
                        return;
                    if (answer == DialogResult.No)
                        continue;
                }

                // The defaults from settings are used as they are only when albums are
                // auto-approved; otherwise the preview's choices replace them.
                var mode = s.DefaultAlbumPostingMode;
                var rootStyle = s.DefaultAlbumRootStyle;
                if (!s.AutoApproveAlbums)
                {
                    using var preview = new AlbumPreview(album);
                    var result = preview.ShowDialog(this);
                    // Abort is the preview's Skip button.
                    if (result == DialogResult.Abort)
                        continue;
                    // Any result other than OK or Abort, such as closing the preview window, ends
                    // the whole run rather than skipping one album.
                    if (result != DialogResult.OK)
                        return;
                    // Edits are written back onto the album object, so they stay in _result and
                    // show again in later previews and runs.
                    album.AlbumName = preview.FinalAlbumName;
                    album.AlbumDescription = preview.FinalAlbumDescription;
                    album.Posts = preview.FinalPostOrder;
                    mode = preview.SelectedAlbumMode;
                    rootStyle = preview.SelectedRootStyle;
                }

                // The cap is passed as a check and an increment rather than tested here, so the
                // engine can consult it per upload and the count stays shared with the per-post
                // path.
                var logs = await BlueskyPostingEngine.PostAlbumAsync(album, mode, rootStyle, GetClient(), dryRun,
                    CanUploadMore, () => _uploadsThisSession++);
                AppendLogLines(logs);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// The English texts set here are fallbacks that Form1_Load replaces; menu items get their
        /// click handlers through the ToolStripMenuItem constructor, and several build a new form
        /// for ShowDialogOf on every click.
        /// </summary>
        private void InitializeComponent()
        {
            menuMain = new MenuStrip();
            mnuFile = new ToolStripMenuItem("File");
            mnuOpenZip = new ToolStripMenuItem("Open ZIP(s)...", null, mnuOpenZip_Click);
            mnuImportFacebookJson = new ToolStripMenuItem("Import Facebook posts JSON...", null, (_, __) => ImportJson(ArchiveJsonKind.FacebookPosts));
            mnuImportInstagramJson = new ToolStripMenuItem("Import Instagram posts JSON...", null, (_, __) => ImportJson(ArchiveJsonKind.InstagramPosts));
            mnuSaveReview = new ToolStripMenuItem("Save review...", null, mnuSaveReview_Click);
            mnuLoadReview = new ToolStripMenuItem("Load review...", null, mnuLoadReview_Click);
            mnuExit = new ToolStripMenuItem("Exit", null, (_, __) => Close());
            mnuTools = new ToolStripMenuItem("Tools");
            mnuLogin = new ToolStripMenuItem("Login...", null, mnuLogin_Click);
            mnuLicense = new ToolStripMenuItem("License...", null, (_, __) => ShowDialogOf(new LicenseForm(), this));
            mnuSettings = new ToolStripMenuItem("Settings...", null, (_, __) => ShowDialogOf(new SettingsForm(), this));
            mnuHashtags = new ToolStripMenuItem("Hashtags...", null, (_, __) => ShowDialogOf(new HashtagManagerForm(), this));
            mnuAlbumDryRun = new ToolStripMenuItem("Album dry-run preview...", null, mnuAlbumDryRun_Click);
            mnuHelp = new ToolStripMenuItem("Help");
            mnuAbout = new ToolStripMenuItem("About...", null, (_, __) => ShowDialogOf(new AboutForm(), this));
            chkDryRun = new CheckBox();
            btnStart = new Button();
            lblStatus = new Label();
            txtLog = new TextBox();
            SuspendLayout();

            mnuFile.DropDownItems.AddRange(new ToolStripItem[]
            {
                mnuOpenZip, mnuImportFacebookJson, mnuImportInstagramJson, new ToolStripSeparator(),
                mnuSaveReview, mnuLoadReview, new ToolStripSeparator(), mnuExit
            });
            mnuTools.DropDownItems.AddRange(new ToolStripItem[] { mnuLogin, mnuLicense, mnuSettings, mnuHashtags, mnuAlbumDryRun });
            mnuHelp.DropDownItems.Add(mnuAbout);
            menuMain.Items.AddRange(new ToolStripItem[] { mnuFile, mnuTools, mnuHelp });

            chkDryRun.AutoSize = true;
            chkDryRun.Location = new System.Drawing.Point(12, 36);
            chkDryRun.Text = "Dry run";
            chkDryRun.Checked = true;

            btnStart.Location = new System.Drawing.Point(120, 32);
            btnStart.Size = new System.Drawing.Size(100, 28);
            btnStart.Text = "Start";
            btnStart.Click += btnStart_Click;

            lblStatus.AutoSize = true;
            lblStatus.Location = new System.Drawing.Point(240, 38);
            lblStatus.Text = "No posts loaded.";

            txtLog.Multiline = true;
            txtLog.ReadOnly = true;
            txtLog.ScrollBars = ScrollBars.Both;
            txtLog.WordWrap = false;
            txtLog.Location = new System.Drawing.Point(12, 70);
            txtLog.Size = new System.Drawing.Size(760, 480);
            txtLog.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

            Text = "FbZipToBluesky";
            ClientSize = new System.Drawing.Size(784, 562);
            MinimumSize = new System.Drawing.Size(600, 400);
            StartPosition = FormStartPosition.CenterScreen;
            MainMenuStrip = menuMain;
            Controls.Add(txtLog);
            Controls.Add(lblStatus);
            Controls.Add(btnStart);
            Controls.Add(chkDryRun);
            Controls.Add(menuMain);
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
