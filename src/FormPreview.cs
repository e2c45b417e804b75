/*
 * Shows a modal editor over a list of parsed posts, one post and one media item at a time, where
 * the user sets text, hashtags, feed, caption mapping and inclusion for each item. A post's images
 * followed by its videos form "slices". Per-slice values live in parallel PerMedia lists on the
 * ParsedPost, while the text box, the feed box, AppliedHashtags and BlueskyListUri hold a working
 * copy of the slice on screen. Each navigation handler calls SaveCurrentSlice before changing an
 * index, then LoadSliceIntoForm or DisplayCurrentPost, so edits flow back into the shared post
 * objects. Handlers are detached around programmatic selection changes so the form's own syncing
 * does not write back. The Final... properties read the live controls and the current post.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using FbZipToBluesky.Localization;
using FbZipToBluesky.Models;
using FbZipToBluesky.Services;

namespace FbZipToBluesky
{
    /// <summary>
    /// Dialog that edits ParsedPost objects in place; the list passed in is kept by reference, so
    /// every slice edit is visible to whoever holds the same posts.
    /// </summary>
    public class FormPreview : Form
    {
        /// <summary>
        /// Never null after construction; may be empty, in which case every handler that touches
        /// CurrentPost returns early.
        /// </summary>
        private readonly List<ParsedPost> _posts;
        /// <summary>
        /// Index of the post on screen; it stays 0 even when _posts is empty, so CurrentPost must
        /// not be read then.
        /// </summary>
        private int _currentPostIndex = 0;
        /// <summary>
        /// Slice index into the post's images-then-videos list; reset to 0 whenever a post is
        /// displayed.
        /// </summary>
        private int _currentImageIndex = 0;

        #region UI elements
        private Panel mainScrollPanel;
        private TextBox txtPostText;
        private DateTimePicker dtpTimestamp;
        private FlowLayoutPanel flowThumbnails;
        private PictureBox pbMain;
        private Label lblMainOverlay;

        private TextBox txtAlbumName;
        private TextBox txtAlbumDescription;
        private Label lblHashtagSummary;
        private Button btnPickHashtags;
        private ComboBox cmbAlbumMode;
        private ComboBox cmbRootStyle;
        private CheckBox chkIncludePost;
        private Button btnCancel;
        private Button btnPost;
        private Button btnPrevImage;
        private Button btnNextImage;
        private Button btnPrevPost;
        private Button btnNextPost;
        private Label lblPostCounter;
        private Label lblImageCounter;
        private Label lblPostText;
        private Label lblTimestamp;
        private Label lblAlbumName;
        private Label lblAlbumDescription;
        private Label lblHashtags;
        private Label lblAlbumMode;
        private Label lblRootStyle;

        private System.ComponentModel.IContainer components = null;

        private ComboBox cmbPostSelector;

        // Bluesky list display
        private Label lblBlueskyList;
        /// <summary>
        /// Shows the feed URI of the current slice; SaveCurrentSlice and FinalBlueskyListUri read
        /// it back trimmed, with empty meaning no feed.
        /// </summary>
        private TextBox txtFeed;
        private Button btnPickBlueskyList;

        // Extracted texts: list all, then user assigns image → text (dropdowns only; nothing pre-assigned)
        private Label lblExtractedFromFacebook;
        private ListBox lstExtractedTexts;
        private Label lblExtractedTextsHint;
        private Label lblAssociateCaption;
        private ComboBox cmbAssociateExtracted;

        // Bluesky preview card
        private Panel pnlBlueskyCard;
        private Panel picBlueskyAvatar;
        private Label lblBlueskyDisplayName;
        private Label lblBlueskyHandle;
        private Label lblBlueskyTime;
        private Label lblBlueskyPostText;
        private PictureBox picBlueskyMedia;
        private Label lblBlueskyPreviewTitle;
        #endregion

        public FormPreview(List<ParsedPost> posts, int startIndex = 0)
        {
            // Controls must exist before anything else runs; the rest of the setup happens in
            // FormPreview_Load, not here.
            InitializeComponent();
            _posts = posts ?? new List<ParsedPost>();
            // Clamps startIndex into range; with an empty list Math.Min gives -1 and Math.Max
            // lifts it to 0, e.g. startIndex 7 with 3 posts gives 2.
            _currentPostIndex = Math.Max(0, Math.Min(startIndex, _posts.Count - 1));
        }

        /// <summary>Current post being edited.</summary>
        public ParsedPost CurrentPost => _posts[_currentPostIndex];

        // ===== Outputs (for main form) =====
        #region Outputs
        public string FinalText => txtPostText?.Text?.Trim() ?? "";
        /// <summary>
        /// Reads the picker, so it reflects whichever post was on screen last; timestamps are not
        /// stored back per post.
        /// </summary>
        public DateTime FinalTimestamp => dtpTimestamp.Value;
        /// <summary>
        /// The empty-list check comes first because CurrentPost would index an empty list; the
        /// result is a copy, so changes to it do not reach the post.
        /// </summary>
        public List<string> FinalHashtags => _posts.Count == 0 ? new List<string>() : CurrentPost?.AppliedHashtags?.ToList() ?? new List<string>();
        /// <summary>
        /// Like the timestamp, album name and description come from the controls for the post on
        /// screen and are not saved per post.
        /// </summary>
        public string FinalAlbumName => txtAlbumName.Text.Trim();
        public string FinalAlbumDescription => txtAlbumDescription.Text.Trim();
        /// <summary>
        /// The combo position is cast straight to the enum; this lines up with the names filled in
        /// at load when the enum values run 0, 1, 2… in order.
        /// </summary>
        public AlbumPostingMode SelectedAlbumMode =>
            (AlbumPostingMode)cmbAlbumMode.SelectedIndex;
        public AlbumRootStyle SelectedRootStyle =>
            (AlbumRootStyle)cmbRootStyle.SelectedIndex;
        /// <summary>
        /// Null rather than empty when the feed box is blank or whitespace, so callers can test for
        /// "no feed" with a null check.
        /// </summary>
        public string? FinalBlueskyListUri
        {
            get
            {
                var listUri = txtFeed?.Text?.Trim();
                return string.IsNullOrEmpty(listUri) ? null : listUri;
            }
        }
        #endregion

        /// <summary>
        /// Single-post convenience overload; it wraps the post in a one-item list and starts at
        /// index 0.
        /// </summary>
        public FormPreview(ParsedPost post) : this(new List<ParsedPost> { post }, 0) { }

        /// <summary>
        /// Read in ApplyPreviewLocalization during Load to pick the post button's caption, so it
        /// must be set before the form is shown.
        /// </summary>
        public bool IsDryRun { get; set; }
        /// <summary>True if the "include this post" checkbox is checked (true when there is no checkbox).</summary>
        public bool IncludeInUpload => chkIncludePost?.Checked ?? true;

        /// <summary>
        /// Load order matters: captions first, then the enum combos, then the post selector, then
        /// DisplayCurrentPost, and only last the text-change hook, so the initial fill does not
        /// refresh the card repeatedly before controls are ready.
        /// </summary>
        private void FormPreview_Load(object? sender, EventArgs? e)
        {
            ApplyPreviewLocalization();

            cmbAlbumMode.Items.Clear();
            // Enum.GetNames returns names ordered by value, which is what SelectedAlbumMode and
            // SelectedRootStyle rely on when they cast the index back.
            foreach (var m in Enum.GetNames(typeof(AlbumPostingMode)))
                cmbAlbumMode.Items.Add(m);
            if (cmbAlbumMode.Items.Count > 0)
                cmbAlbumMode.SelectedIndex = 0;

            cmbRootStyle.Items.Clear();
            foreach (var r in Enum.GetNames(typeof(AlbumRootStyle)))
                cmbRootStyle.Items.Add(r);
            if (cmbRootStyle.Items.Count > 0)
                cmbRootStyle.SelectedIndex = 0;

            // Populate post selector dropdown
            cmbPostSelector.Items.Clear();
            for (int i = 0; i < _posts.Count; i++)
            {
                var post = _posts[i];
                // Summary per entry, e.g. 2 images and 1 video gives "2 image(s), 1 video(s)";
                // with no paths at all it reads "no media".
                string mediaInfo = (post.ImagePaths?.Count ?? 0) + (post.VideoPaths?.Count ?? 0) > 0
                    ? $"{post.ImagePaths?.Count ?? 0} image(s), {post.VideoPaths?.Count ?? 0} video(s)"
                    : "no media";
                // Entry i of the selector corresponds to _posts[i]; the selection handler depends
                // on that one-to-one order.
                cmbPostSelector.Items.Add($"Post {i + 1} of {_posts.Count} — {mediaInfo}");
            }
            if (cmbPostSelector.Items.Count > 0)
            {
                // Detached while selecting the start post so the programmatic change does not run
                // the save-and-switch handler before anything is displayed.
                cmbPostSelector.SelectedIndexChanged -= cmbPostSelector_SelectedIndexChanged;
                cmbPostSelector.SelectedIndex = _currentPostIndex;
                cmbPostSelector.SelectedIndexChanged += cmbPostSelector_SelectedIndexChanged;
            }

            // Fills every control from the start post, including building thumbnails and loading
            // slice 0.
            DisplayCurrentPost();

            // Keep the Bluesky preview card in sync while the user types.
            txtPostText.TextChanged += (s, ev) => RefreshBlueskyPreview();
        }

        /// <summary>
        /// Switches posts from the dropdown, saving the outgoing slice first.
        /// </summary>
        private void cmbPostSelector_SelectedIndexChanged(object? sender, EventArgs? e)
        {
            // Ignores out-of-range indices and reselection of the current post, which also keeps
            // programmatic re-selection from reloading the form.
            if (cmbPostSelector.SelectedIndex >= 0 && cmbPostSelector.SelectedIndex < _posts.Count && cmbPostSelector.SelectedIndex != _currentPostIndex)
            {
                // Must run while _currentPostIndex still points at the old post, otherwise the
                // typed text would be written into the new post's slice.
                SaveCurrentSlice();
                _currentPostIndex = cmbPostSelector.SelectedIndex;
                DisplayCurrentPost();
            }
        }

        /// <summary>
        /// Rebuilds the whole form for _currentPostIndex: post-level fields, the extracted-text
        /// list, the per-slice lists, thumbnails with their per-item controls, the main media, the
        /// card and the counters.
        /// </summary>
        private void DisplayCurrentPost()
        {
            // With no posts, every control is blanked and the counter shows the "no posts" text;
            // nothing reads CurrentPost on this path.
            if (_posts.Count == 0)
            {
                txtPostText.Text = "";
                dtpTimestamp.Value = DateTime.Now;
                txtAlbumName.Text = "";
                txtAlbumDescription.Text = "";
                UpdateHashtagSummary(Array.Empty<string>());
                UpdateBlueskyListSummary(null);
                flowThumbnails.Controls.Clear();
                pbMain.Image = null;
                lblPostCounter.Text = LocalizationManager.Get("Preview_NoPosts");
                if (chkIncludePost != null) chkIncludePost.Checked = true;
                RefreshBlueskyPreview();
                return;
            }

            // The index is checked again because callers change it before calling; an out-of-range
            // value leaves the form as it was.
            int idx = _currentPostIndex;
            if (idx < 0 || idx >= _posts.Count) return;
            var p = _posts[idx];

            // Images come first, then videos; a position in this combined list is the slice index
            // used by every PerMedia list and by thumbnail Tags.
            var images = p.ImagePaths ?? new List<string>();
            var videos = p.VideoPaths ?? new List<string>();
            var all = new List<string>();
            all.AddRange(images);
            all.AddRange(videos);

            // A post with an unset (default) timestamp shows the current time instead of year 1.
            dtpTimestamp.Value = p.Timestamp == default ? DateTime.Now : p.Timestamp;
            txtAlbumName.Text = p.AlbumName ?? "";
            txtAlbumDescription.Text = p.AlbumDescription ?? "";
            if (chkIncludePost != null)
            {
                // Detached so copying the post's flag into the checkbox does not fire the handler
                // while the form is only syncing.
                chkIncludePost.CheckedChanged -= chkIncludePost_CheckedChanged;
                // Sync checkbox from the post's model
                chkIncludePost.Checked = p.IncludePostInUpload;
                chkIncludePost.CheckedChanged += chkIncludePost_CheckedChanged;
            }

            // Extracted texts: list all and dropdown per image; nothing assigned automatically
            EnsureExtractedTextsList(p);
            if (lstExtractedTexts != null)
            {
                lstExtractedTexts.Items.Clear();
                var texts = p.ExtractedTexts ?? new List<string>();
                for (int i = 0; i < texts.Count; i++)
                {
                    var display = (texts[i] ?? "").Trim();
                    // Keeps list rows at most 80 characters: a 100-character text becomes its
                    // first 77 characters plus "...".
                    if (display.Length > 80) display = display.Substring(0, 77) + "...";
                    lstExtractedTexts.Items.Add($"{i + 1}: {display}");
                }
            }
            // Fills the caption dropdown; its selection is set again by LoadSliceIntoForm once
            // _currentImageIndex is reset to 0.
            PopulateAssociateDropdown(p);

            // Only posts with media use slices; the sizing call must come before
            // LoadSliceIntoForm, which returns early when PerMediaText is missing or too short.
            if (all.Count > 0)
            {
                // Use per-slice data for posts with media.
                EnsurePerMediaEdits(p, all.Count);
                _currentImageIndex = 0;
                LoadSliceIntoForm(p, 0);
            }
            else
            {
                // A post without media shows its original text and post-level hashtags and feed
                // directly; SaveCurrentSlice stores nothing for such a post.
                txtPostText.Text = p.OriginalText ?? "";
                UpdateHashtagSummary(p.AppliedHashtags ?? new List<string>());
                UpdateBlueskyListSummary(p.BlueskyListUri);
            }
            // The per-image caption controls only make sense when there is at least one media
            // item.
            bool showImageAssociate = all.Count > 0;
            if (lblExtractedTextsHint != null) lblExtractedTextsHint.Visible = showImageAssociate;
            if (lblAssociateCaption != null) lblAssociateCaption.Visible = showImageAssociate;
            if (cmbAssociateExtracted != null) cmbAssociateExtracted.Visible = showImageAssociate;

            // The old thumbnails and their pictures are released before the new ones are built.
            foreach (var old in flowThumbnails.Controls.Cast<Control>().ToList())
            {
                (old.Controls[0] as PictureBox)?.Image?.Dispose();
                // Disposing each old container also disposes its child controls; the PictureBox
                // image was released separately just above.
                old.Dispose();
            }
            flowThumbnails.Controls.Clear();
            for (int i = 0; i < all.Count; i++)
            {
                var path = all[i];
                Control thumb;
                // Files with a known image extension get a real thumbnail; everything else is
                // treated as a video and gets a black placeholder with its file name.
                if (IsImageFile(path))
                {
                    var pb = new PictureBox
                    {
                        SizeMode = PictureBoxSizeMode.Zoom,
                        Width = 100,
                        Height = 80,
                        Tag = i,
                        Cursor = Cursors.Hand,
                        Margin = new Padding(0)
                    };
                    try
                    {
                        // The decoded image is copied into a new Bitmap so the file stream can
                        // close; an Image from FromStream needs its stream kept open for as long
                        // as it is used.
                        using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read))
                        {
                            using var bmp = System.Drawing.Image.FromStream(fs);
                            pb.Image = new Bitmap(bmp);
                        }
                    }
                    catch
                    {
                        // A file that cannot be read or decoded still gets a clickable gray tile,
                        // so slice indices stay aligned with the media list.
                        pb.BackColor = Color.LightGray;
                    }
                    // Thumbnail_Click reads the slice index from the sender's Tag, which is why
                    // only the PictureBox or the placeholder panel carry an int Tag.
                    pb.Click += Thumbnail_Click;
                    thumb = pb;
                }
                else
                {
                    // Video thumbnail placeholder
                    var pnl = new Panel
                    {
                        Width = 100,
                        Height = 80,
                        BackColor = Color.Black,
                        Tag = i,
                        Cursor = Cursors.Hand,
                        Margin = new Padding(0)
                    };
                    var lbl = new Label
                    {
                        Text = Path.GetFileName(path),
                        ForeColor = Color.White,
                        Dock = DockStyle.Fill,
                        TextAlign = ContentAlignment.MiddleCenter,
                        AutoEllipsis = true
                    };
                    pnl.Controls.Add(lbl);
                    pnl.Click += Thumbnail_Click;
                    // The label fills the panel and takes the clicks, so it selects the panel's media.
                    lbl.Click += (s, ev) => Thumbnail_Click(pnl, ev);
                    thumb = pnl;
                }

                // Container panel for thumbnail plus per-image base text dropdown
                var itemPanel = new Panel
                {
                    Width = 108,
                    Height = 122,
                    Margin = new Padding(4),
                    BorderStyle = BorderStyle.FixedSingle
                };

                // Layout inside the 108×122 container: the 80-pixel-high thumb at y 2, the include
                // checkbox at y 84 and the caption combo at y 100.
                thumb.Location = new Point(2, 2);
                itemPanel.Controls.Add(thumb);

                // Include this image in upload (checked by default)
                bool isInclude = p.PerMediaIncludeInUpload != null && i < p.PerMediaIncludeInUpload.Count
                    ? p.PerMediaIncludeInUpload[i]
                    : true;
                // Reflects PerMediaIncludeInUpload for this slice, defaulting to included when the
                // list is missing or shorter than the media count.
                var chkInclude = new CheckBox
                {
                    Text = LocalizationManager.Get("Preview_IncludeInUpload"),
                    AutoSize = true,
                    Location = new Point(2, 84),
                    Tag = i,
                    Checked = isInclude
                };
                // Per-iteration copy of i; the lambda would otherwise capture the shared loop
                // variable and see its final value.
                var chkIndex = i;
                chkInclude.CheckedChanged += (s, ev) =>
                {
                    var post = CurrentPost;
                    // Writes into whichever post is current when the box is clicked; these
                    // controls are rebuilt on every post switch, so that is always the post they
                    // were made for.
                    if (post?.PerMediaIncludeInUpload != null && chkIndex >= 0 && chkIndex < post.PerMediaIncludeInUpload.Count)
                        post.PerMediaIncludeInUpload[chkIndex] = ((CheckBox)s).Checked;
                };
                itemPanel.Controls.Add(chkInclude);

                // Dropdown per image to choose which extracted text this media belongs to
                var cmb = new ComboBox
                {
                    DropDownStyle = ComboBoxStyle.DropDownList,
                    Location = new Point(2, 100),
                    Width = 100,
                    Tag = i
                };
                // Item 0 is "none", and item k+1 stands for ExtractedTexts[k]; both handlers
                // subtract 1 to get back to the text index.
                cmb.Items.Add(LocalizationManager.Get("Preview_AssociateNone"));
                var extractedTexts = p.ExtractedTexts ?? new List<string>();
                for (int k = 0; k < extractedTexts.Count; k++)
                    cmb.Items.Add(string.Format(LocalizationManager.Get("Preview_AssociateExtractedItem"), k + 1));

                // Show the current mapping, if any
                var currentBaseIndex = (p.PerMediaExtractedTextIndex != null && i < p.PerMediaExtractedTextIndex.Count)
                    ? p.PerMediaExtractedTextIndex[i]
                    : -1;

                // Maps the stored text index to a dropdown position, e.g. stored 1 with 3 texts
                // gives position 2; -1 or an index past the list gives 0 ("none").
                var ddlIndex = currentBaseIndex >= 0 && currentBaseIndex < extractedTexts.Count
                    ? currentBaseIndex + 1
                    : 0;
                if (ddlIndex >= cmb.Items.Count) ddlIndex = 0;
                // Set before the handler is attached, so showing the saved mapping does not
                // overwrite the slice text.
                cmb.SelectedIndex = ddlIndex;

                // Per-iteration copy of i for the closure, for the same reason as chkIndex.
                var idxThumb = i;
                cmb.SelectedIndexChanged += (s, ev) =>
                {
                    var post = CurrentPost;
                    if (post == null) return;
                    // Makes sure the PerMedia lists match the media count before they are indexed
                    // below.
                    EnsurePerMediaEdits(post, (post.ImagePaths?.Count ?? 0) + (post.VideoPaths?.Count ?? 0));

                    var pick = ((ComboBox)s).SelectedIndex - 1; // -1 = None, 0+ = index in ExtractedTexts
                    if (post.PerMediaExtractedTextIndex != null && idxThumb < post.PerMediaExtractedTextIndex.Count)
                        post.PerMediaExtractedTextIndex[idxThumb] = pick;
                    // Picking a text replaces this slice's text with that extracted text, dropping
                    // anything typed for it; choosing "none" sets the text to empty.
                    if (post.PerMediaText != null && idxThumb < post.PerMediaText.Count && post.ExtractedTexts != null)
                        post.PerMediaText[idxThumb] = (pick >= 0 && pick < post.ExtractedTexts.Count) ? (post.ExtractedTexts[pick] ?? "") : "";

                    // Only the slice on screen needs its text box and caption dropdown reloaded;
                    // other slices are read when navigated to.
                    if (_currentImageIndex == idxThumb)
                        LoadSliceIntoForm(post, _currentImageIndex);
                };

                itemPanel.Controls.Add(cmb);

                flowThumbnails.Controls.Add(itemPanel);
            }

            // After building thumbnails, select and show the first media if present
            if (all.Count > 0)
            {
                // _currentImageIndex is 0 here, so the first media item is shown; this also
                // refreshes the card with that image.
                ShowMediaAtIndex(all, _currentImageIndex);
            }
            else
            {
                pbMain.Image = null;
                lblMainOverlay.Visible = false;
                lblImageCounter.Text = string.Format(LocalizationManager.Get("Preview_ImageCounterFormat"), 0, 0);
            }

            RefreshBlueskyPreview();
            // The post counter reuses the "x of y" image format, e.g. the third of five posts
            // shows 3 and 5.
            lblPostCounter.Text = string.Format(LocalizationManager.Get("Preview_ImageCounterFormat"), idx + 1, _posts.Count);

            // Keeps the selector in step when navigation came from the buttons; detached so this
            // does not re-enter the selection handler.
            if (cmbPostSelector.Items.Count > 0 && idx >= 0 && idx < cmbPostSelector.Items.Count)
            {
                cmbPostSelector.SelectedIndexChanged -= cmbPostSelector_SelectedIndexChanged;
                cmbPostSelector.SelectedIndex = idx;
                cmbPostSelector.SelectedIndexChanged += cmbPostSelector_SelectedIndexChanged;
            }
        }

        /// <summary>
        /// Sets captions from the localization table; any exception is swallowed, so a missing
        /// entry leaves the designer defaults in place.
        /// </summary>
        private void ApplyPreviewLocalization()
        {
            try
            {
                this.Text = LocalizationManager.Get("Preview_Title");
                if (lblTimestamp != null)
                    lblTimestamp.Text = LocalizationManager.Get("Preview_Timestamp");
                if (lblPostText != null)
                    lblPostText.Text = LocalizationManager.Get("Preview_PostText");
                if (btnPrevImage != null)
                    btnPrevImage.Text = LocalizationManager.Get("Preview_PrevImage");
                if (btnNextImage != null)
                    btnNextImage.Text = LocalizationManager.Get("Preview_NextImage");
                if (btnPrevPost != null)
                    btnPrevPost.Text = LocalizationManager.Get("Preview_PrevPost");
                if (btnNextPost != null)
                    btnNextPost.Text = LocalizationManager.Get("Preview_NextPost");
                if (lblBlueskyList != null)
                    lblBlueskyList.Text = LocalizationManager.Get("Preview_Feed");
                if (lblAlbumName != null)
                    lblAlbumName.Text = LocalizationManager.Get("Preview_AlbumName");
                if (lblAlbumDescription != null)
                    lblAlbumDescription.Text = LocalizationManager.Get("Preview_AlbumDescription");
                if (lblHashtags != null)
                    lblHashtags.Text = LocalizationManager.Get("Preview_Hashtags");
                if (btnPickHashtags != null)
                    btnPickHashtags.Text = LocalizationManager.Get("Preview_HashtagsButton");
                if (lblAlbumMode != null)
                    lblAlbumMode.Text = LocalizationManager.Get("Preview_AlbumMode");
                if (lblRootStyle != null)
                    lblRootStyle.Text = LocalizationManager.Get("Preview_RootStyle");
                if (btnPickBlueskyList != null)
                    btnPickBlueskyList.Text = LocalizationManager.Get("Preview_FeedButton");
                // The post button reads "save draft" in dry-run mode and "post" otherwise; it is
                // set once, at load.
                if (btnPost != null)
                    btnPost.Text = IsDryRun ? LocalizationManager.Get("Preview_SaveDraft") : LocalizationManager.Get("Preview_PostToBluesky");
                if (btnCancel != null)
                    btnCancel.Text = LocalizationManager.Get("Common_Skip");
                if (lblExtractedFromFacebook != null)
                    lblExtractedFromFacebook.Text = LocalizationManager.Get("Preview_ExtractedTextsList");
                if (lblExtractedTextsHint != null)
                    lblExtractedTextsHint.Text = LocalizationManager.Get("Preview_ExtractedTextsHint");
                if (lblAssociateCaption != null)
                    lblAssociateCaption.Text = LocalizationManager.Get("Preview_AssociateCaption");
                if (lblBlueskyPreviewTitle != null)
                    lblBlueskyPreviewTitle.Text = LocalizationManager.Get("Preview_OnBluesky");
                if (chkIncludePost != null)
                    chkIncludePost.Text = LocalizationManager.Get("Preview_IncludePostInUpload");
            }
            catch { }
        }

        /// <summary>
        /// Stores the post-level include flag straight into the current post; guarded because it
        /// can also fire from the designer default before any post is shown.
        /// </summary>
        private void chkIncludePost_CheckedChanged(object? sender, EventArgs? e)
        {
            if (_posts == null || _currentPostIndex < 0 || _currentPostIndex >= _posts.Count) return;
            if (chkIncludePost == null) return;
            _posts[_currentPostIndex].IncludePostInUpload = chkIncludePost.Checked;
        }

        /// <summary>
        /// Formats tags for display, adding "#" where missing: ["a", "#b"] shows "#a #b"; for more
        /// than three, e.g. five tags starting a, b, it shows "5 hashtags: #a #b …".
        /// </summary>
        private void UpdateHashtagSummary(IList<string>? tags)
        {
            if (lblHashtagSummary == null) return;
            if (tags == null || tags.Count == 0)
            {
                lblHashtagSummary.Text = LocalizationManager.Get("Preview_NoHashtags");
                return;
            }
            if (tags.Count <= 3)
            {
                // Short list: show all tags on one line.
                lblHashtagSummary.Text = string.Join(" ", tags.Select(t => t.StartsWith("#") ? t : "#" + t));
                return;
            }

            lblHashtagSummary.Text =
                $"{tags.Count} hashtags: " +
                string.Join(" ", tags.Take(2).Select(t => t.StartsWith("#") ? t : "#" + t)) +
                " …";
        }
        /// <summary>
        /// Blank or whitespace input clears the feed box; otherwise the value is shown unchanged.
        /// </summary>
        private void UpdateBlueskyListSummary(string? listNameOrUri)
        {
            if (txtFeed == null) return;
            txtFeed.Text = string.IsNullOrWhiteSpace(listNameOrUri) ? "" : listNameOrUri;
        }

        // ---------- Extracted text helpers ----------
        private void EnsureExtractedTextsList(ParsedPost p)
        {
            // An existing non-empty list is kept as is, so texts from parsing are never replaced
            // by OriginalText.
            if (p.ExtractedTexts != null && p.ExtractedTexts.Count > 0)
                return;
            p.ExtractedTexts = !string.IsNullOrWhiteSpace(p.OriginalText)
                ? new List<string> { p.OriginalText.Trim() }
                : new List<string>();
        }

        /// <summary>
        /// Rebuilds the caption dropdown for post p using the same "none plus one item per text"
        /// layout as the per-thumbnail combos, with the handler detached while filling.
        /// </summary>
        private void PopulateAssociateDropdown(ParsedPost p)
        {
            if (cmbAssociateExtracted == null) return;
            cmbAssociateExtracted.SelectedIndexChanged -= cmbAssociateExtracted_SelectedIndexChanged;
            cmbAssociateExtracted.Items.Clear();
            cmbAssociateExtracted.Items.Add(LocalizationManager.Get("Preview_AssociateNone"));
            var texts = p.ExtractedTexts ?? new List<string>();
            for (int i = 0; i < texts.Count; i++)
            {
                cmbAssociateExtracted.Items.Add(string.Format(LocalizationManager.Get("Preview_AssociateExtractedItem"), i + 1));
            }
            // Reads the mapping of _currentImageIndex, which at this point may still be the
            // previous post's index; a missing or out-of-range mapping counts as -1.
            int selected = (p.PerMediaExtractedTextIndex != null && _currentImageIndex >= 0 && _currentImageIndex < p.PerMediaExtractedTextIndex.Count)
                ? p.PerMediaExtractedTextIndex[_currentImageIndex] : -1;
            if (cmbAssociateExtracted.Items.Count > 0)
            {
                // Clamps into the list: mapping -1 gives 0 ("none"), and a stale mapping of 5 with
                // only 2 texts (3 items) gives 2.
                int idx = Math.Min(selected + 1, cmbAssociateExtracted.Items.Count - 1);
                if (idx < 0) idx = 0;
                cmbAssociateExtracted.SelectedIndex = idx;
            }
            cmbAssociateExtracted.SelectedIndexChanged += cmbAssociateExtracted_SelectedIndexChanged;
        }

        /// <summary>
        /// Ensure PerMediaExtractedTextIndex, PerMediaText, PerMediaHashtags, PerMediaFeedUri and PerMediaIncludeInUpload are initialized to the given count.
        /// PerMediaText defaults to the extracted text chosen in PerMediaExtractedTextIndex, or empty when none is chosen.
        /// </summary>
        private void EnsurePerMediaEdits(ParsedPost p, int mediaCount)
        {
            // With no media there are no slices, and the PerMedia lists are left untouched.
            if (mediaCount <= 0) return;
            EnsureExtractedTextsList(p);
            var texts = p.ExtractedTexts ?? new List<string>();

            // Each list is rebuilt only when it is null or its length differs from the media
            // count, so existing per-slice edits survive repeated calls.
            if (p.PerMediaExtractedTextIndex == null || p.PerMediaExtractedTextIndex.Count != mediaCount)
            {
                p.PerMediaExtractedTextIndex = new List<int>();
                for (int i = 0; i < mediaCount; i++)
                    p.PerMediaExtractedTextIndex.Add(-1);
            }

            if (p.PerMediaText == null || p.PerMediaText.Count != mediaCount)
            {
                // New slice texts follow the mappings: a mapping of 0 copies ExtractedTexts[0],
                // and -1 or out-of-range gives empty text; freshly created mappings are all -1, so
                // all texts start empty.
                var baseIdx = p.PerMediaExtractedTextIndex;
                p.PerMediaText = new List<string>();
                for (int i = 0; i < mediaCount; i++)
                {
                    int useIdx = baseIdx != null && i < baseIdx.Count ? baseIdx[i] : -1;
                    string text = (useIdx >= 0 && useIdx < texts.Count) ? (texts[useIdx] ?? "") : "";
                    p.PerMediaText.Add(text);
                }
            }

            if (p.PerMediaHashtags == null || p.PerMediaHashtags.Count != mediaCount)
            {
                p.PerMediaHashtags = new List<List<string>>();
                for (int i = 0; i < mediaCount; i++)
                    p.PerMediaHashtags.Add(i == 0 ? p.AppliedHashtags?.ToList() ?? new List<string>() : new List<string>());
            }

            if (p.PerMediaFeedUri == null || p.PerMediaFeedUri.Count != mediaCount)
            {
                p.PerMediaFeedUri = new List<string?>();
                for (int i = 0; i < mediaCount; i++)
                    p.PerMediaFeedUri.Add(i == 0 ? p.BlueskyListUri : null);
            }
            if (p.PerMediaIncludeInUpload == null || p.PerMediaIncludeInUpload.Count != mediaCount)
            {
                p.PerMediaIncludeInUpload = new List<bool>();
                for (int i = 0; i < mediaCount; i++)
                    p.PerMediaIncludeInUpload.Add(true);
            }
        }

        /// <summary>Load the per-slice text, hashtags, and list for the given slice index into the form.</summary>
        private void LoadSliceIntoForm(ParsedPost p, int sliceIndex)
        {
            // Returns without changing anything if the slice has no stored text, e.g. for a post
            // without media.
            if (p.PerMediaText == null || sliceIndex < 0 || sliceIndex >= p.PerMediaText.Count)
                return;
            // Setting the text raises TextChanged, which refreshes the card once the Load hook is
            // in place.
            txtPostText.Text = p.PerMediaText[sliceIndex] ?? "";
            // AppliedHashtags and BlueskyListUri become the working copy of this slice;
            // SaveCurrentSlice and the pickers write them back to the same slice later.
            p.AppliedHashtags = (p.PerMediaHashtags != null && sliceIndex < p.PerMediaHashtags.Count)
                ? (p.PerMediaHashtags[sliceIndex] ?? new List<string>()).ToList()
                : new List<string>();
            p.BlueskyListUri = (p.PerMediaFeedUri != null && sliceIndex < p.PerMediaFeedUri.Count)
                ? p.PerMediaFeedUri[sliceIndex] : null;
            UpdateHashtagSummary(p.AppliedHashtags);
            UpdateBlueskyListSummary(p.BlueskyListUri);
            RefreshBlueskyPreview();
            // Keep the dropdown in sync with the current image's base mapping.
            if (cmbAssociateExtracted != null && cmbAssociateExtracted.Items.Count > 0)
            {
                cmbAssociateExtracted.SelectedIndexChanged -= cmbAssociateExtracted_SelectedIndexChanged;
                var baseIdx = (p.PerMediaExtractedTextIndex != null && sliceIndex < p.PerMediaExtractedTextIndex.Count)
                    ? p.PerMediaExtractedTextIndex[sliceIndex]
                    : -1;

                // Same clamp as in PopulateAssociateDropdown, with the handler detached so syncing
                // does not reassign the slice text.
                int idx = Math.Min(baseIdx + 1, cmbAssociateExtracted.Items.Count - 1);
                if (idx < 0) idx = 0;
                cmbAssociateExtracted.SelectedIndex = idx;
                cmbAssociateExtracted.SelectedIndexChanged += cmbAssociateExtracted_SelectedIndexChanged;
            }
        }

        /// <summary>Save current text, hashtags, and list back into the current slice.</summary>
        private void SaveCurrentSlice()
        {
            // Counterpart of LoadSliceIntoForm; it must run before _currentImageIndex or
            // _currentPostIndex changes, or edits land in the wrong slice or are lost.
            if (_posts.Count == 0) return;
            var p = CurrentPost;
            var all = (p.ImagePaths ?? new List<string>()).Concat(p.VideoPaths ?? new List<string>()).ToList();
            // Posts without media and slices not yet sized are skipped; nothing is written for
            // them.
            if (all.Count == 0 || p.PerMediaText == null || _currentImageIndex < 0 || _currentImageIndex >= p.PerMediaText.Count)
                return;
            // The untrimmed text is stored; trimming happens only in FinalText and the card.
            p.PerMediaText[_currentImageIndex] = txtPostText?.Text ?? "";
            if (p.PerMediaHashtags != null && _currentImageIndex < p.PerMediaHashtags.Count)
                p.PerMediaHashtags[_currentImageIndex] = (p.AppliedHashtags ?? new List<string>()).ToList();
            var listUri = txtFeed?.Text?.Trim();
            // The feed is taken from the box, not from BlueskyListUri, so text typed directly into
            // the box is saved too.
            p.BlueskyListUri = string.IsNullOrEmpty(listUri) ? null : listUri;
            if (p.PerMediaFeedUri != null && _currentImageIndex < p.PerMediaFeedUri.Count)
                p.PerMediaFeedUri[_currentImageIndex] = p.BlueskyListUri;
        }

        /// <summary>
        /// Lets the user choose a feed for the current slice; cancelling the dialog leaves box,
        /// post and slice unchanged.
        /// </summary>
        private void btnPickBlueskyList_Click(object? sender, EventArgs? e)
        {
            if (_posts.Count == 0) return;
            var p = CurrentPost;
            // Sizes the PerMedia lists first so the slice write below has a slot to write to.
            EnsurePerMediaEdits(p, (p.ImagePaths?.Count ?? 0) + (p.VideoPaths?.Count ?? 0));
            using (var dlg = new BlueskyListPickerForm(txtFeed?.Text?.Trim() ?? ""))
            {
                if (dlg.ShowDialog(this) != DialogResult.OK)
                    return;
                var uri = dlg.GetSelectedList();
                var value = string.IsNullOrEmpty(uri) ? "" : uri!;
                txtFeed!.Text = value;
                // Empty selection is stored as null both on the post and in the slice, matching
                // how SaveCurrentSlice stores a blank box.
                p.BlueskyListUri = string.IsNullOrEmpty(value) ? null : value;
                if (p.PerMediaFeedUri != null && _currentImageIndex >= 0 && _currentImageIndex < p.PerMediaFeedUri.Count)
                    p.PerMediaFeedUri[_currentImageIndex] = p.BlueskyListUri;
            }
        }

        /// <summary>
        /// Switches to the clicked media item; clicking the slice already shown does nothing, so
        /// its text is not reloaded.
        /// </summary>
        private void Thumbnail_Click(object? sender, EventArgs? e)
        {
            if (_posts.Count == 0) return;
            var p = CurrentPost;
            var all = (p.ImagePaths ?? new List<string>()).Concat(p.VideoPaths ?? new List<string>()).ToList();
            if (all.Count == 0) return;
            // The Tag was set to the item's position when the thumbnails were built.
            int clickedIndex = (int)((Control)sender).Tag;
            if (clickedIndex == _currentImageIndex) return;
            SaveCurrentSlice();
            _currentImageIndex = clickedIndex;
            LoadSliceIntoForm(p, _currentImageIndex);
            // The slice is loaded before the media so the card picks up both the new text and the
            // new image.
            ShowMediaAtIndex(all, _currentImageIndex);
        }

        // Show media at index (only for current post)
        private void ShowMediaAtIndex(List<string> mediaList, int index)
        {
            // With no media the main picture is cleared and the counter shows 0 of 0.
            if (mediaList == null || mediaList.Count == 0)
            {
                pbMain.Image = null;
                lblImageCounter.Text = string.Format(LocalizationManager.Get("Preview_ImageCounterFormat"), 0, 0);
                return;
            }

            // Clamps the index, e.g. 9 with 4 items shows item 4 and -2 shows item 1.
            index = Math.Max(0, Math.Min(index, mediaList.Count - 1));
            var path = mediaList[index];

            lblImageCounter.Text = string.Format(LocalizationManager.Get("Preview_ImageCounterFormat"), index + 1, mediaList.Count);

            if (IsImageFile(path))
            {
                lblMainOverlay.Visible = false;
                try
                {
                    using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read))
                    {
                        using var bmp = System.Drawing.Image.FromStream(fs);
                        // The previous image is released only once the new file has decoded; on
                        // failure the picture is simply cleared.
                        pbMain.Image?.Dispose();
                        pbMain.Image = new Bitmap(bmp);
                    }
                }
                catch
                {
                    pbMain.Image = null;
                }
            }
            else
            {
                // A video is not rendered: the picture is cleared and the overlay label, which
                // sits in front of it, shows the file name.
                pbMain.Image?.Dispose();
                pbMain.Image = null;
                pbMain.Refresh();
                lblMainOverlay.Text = Path.GetFileName(path);
                lblMainOverlay.Visible = true;
            }

            // Runs after the main picture changes so the card clones the image now shown, or hides
            // its media box for a video.
            RefreshBlueskyPreview();
        }

        /// <summary>
        /// Fills the preview card from settings, the post text and the main picture; it returns
        /// early if the card controls do not exist yet.
        /// </summary>
        private void RefreshBlueskyPreview()
        {
            if (lblBlueskyDisplayName == null || lblBlueskyHandle == null || lblBlueskyPostText == null || picBlueskyMedia == null)
            {
                return;
            }

            // A leading "@" is removed so it is not doubled: "@name.example" shows display name
            // "name.example" and handle "@name.example".
            var handle = (SettingsManager.Current?.BlueskyHandle ?? "").Trim();
            if (string.IsNullOrEmpty(handle))
            {
                handle = "you";
            }
            else
            {
                handle = handle.StartsWith("@", StringComparison.Ordinal) ? handle.Substring(1) : handle;
            }
            // An empty setting shows "You"; a whitespace-only setting trims to empty, so both
            // names fall back to "you".
            var display = string.IsNullOrEmpty(SettingsManager.Current?.BlueskyHandle) ? "You" : handle;

            lblBlueskyDisplayName.Text = display;
            lblBlueskyHandle.Text = "@" + handle;
            lblBlueskyTime.Text = "· now";
            lblBlueskyPostText.Text = (txtPostText?.Text ?? "").Trim();
            // Blank text is replaced by a single space rather than an empty string.
            if (string.IsNullOrWhiteSpace(lblBlueskyPostText.Text)) lblBlueskyPostText.Text = " ";

            // Any failure while cloning hides the media box instead of raising.
            if (pbMain?.Image != null)
            {
                try
                {
                    // The card gets its own clone because pbMain's image is disposed when the next
                    // media is shown; the card's previous clone is disposed here.
                    picBlueskyMedia.Image?.Dispose();
                    picBlueskyMedia.Image = (Image)pbMain.Image.Clone();
                    picBlueskyMedia.Visible = true;
                }
                catch
                {
                    picBlueskyMedia.Visible = false;
                }
            }
            else
            {
                picBlueskyMedia.Image?.Dispose();
                picBlueskyMedia.Image = null;
                picBlueskyMedia.Visible = false;
            }
        }

        /// <summary>
        /// The comparison ignores case by lowering the extension, so ".JPG" counts as an image; any
        /// other extension, or none, is treated as video.
        /// </summary>
        private bool IsImageFile(string path)
        {
            var ext = Path.GetExtension(path).ToLowerInvariant();
            return ext == ".jpg" || ext == ".jpeg" || ext == ".png" ||
                   ext == ".gif" || ext == ".webp" || ext == ".heic";
        }

        // Change only current image (within current post)
        private void btnPrevImage_Click(object? sender, EventArgs? e)
        {
            if (_posts.Count == 0) return;
            var p = CurrentPost;
            var mediaList = (p.ImagePaths ?? new List<string>()).Concat(p.VideoPaths ?? new List<string>()).ToList();
            if (mediaList.Count == 0) return;
            SaveCurrentSlice();
            // Wraps backwards: from slice 0 of 3, (0 - 1 + 3) % 3 gives 2, the last item.
            _currentImageIndex = (_currentImageIndex - 1 + mediaList.Count) % mediaList.Count;
            LoadSliceIntoForm(p, _currentImageIndex);
            ShowMediaAtIndex(mediaList, _currentImageIndex);
        }

        private void btnNextImage_Click(object? sender, EventArgs? e)
        {
            if (_posts.Count == 0) return;
            var p = CurrentPost;
            var mediaList = (p.ImagePaths ?? new List<string>()).Concat(p.VideoPaths ?? new List<string>()).ToList();
            if (mediaList.Count == 0) return;
            SaveCurrentSlice();
            // Wraps forwards: from the last of 3 slices, (2 + 1) % 3 gives 0.
            _currentImageIndex = (_currentImageIndex + 1) % mediaList.Count;
            LoadSliceIntoForm(p, _currentImageIndex);
            ShowMediaAtIndex(mediaList, _currentImageIndex);
        }

        // Change only current post (resets image to 0)
        private void btnPrevPost_Click(object? sender, EventArgs? e)
        {
            if (_posts.Count == 0) return;
            SaveCurrentSlice();
            // Post navigation wraps too: from post 0 of 5 this goes to post 4.
            _currentPostIndex = (_currentPostIndex - 1 + _posts.Count) % _posts.Count;
            DisplayCurrentPost(); // resets _currentImageIndex
        }

        private void btnNextPost_Click(object? sender, EventArgs? e)
        {
            if (_posts.Count == 0) return;
            SaveCurrentSlice();
            _currentPostIndex = (_currentPostIndex + 1) % _posts.Count;
            DisplayCurrentPost(); // resets _currentImageIndex
        }

        // Open hashtag picker for current post
        private void btnPickHashtags_Click(object? sender, EventArgs? e)
        {
            // Edits the hashtags of the current slice; the dialog starts from the working copy in
            // AppliedHashtags.
            if (_posts.Count == 0) return;
            var p = CurrentPost;
            // Sizes the PerMedia lists first; for a post without media the new tags stay only on
            // AppliedHashtags.
            EnsurePerMediaEdits(p, (p.ImagePaths?.Count ?? 0) + (p.VideoPaths?.Count ?? 0));
            using (var dlg = new HashtagPickerForm(p.AppliedHashtags ?? new List<string>()))
            {
                var result = dlg.ShowDialog(this);
                if (result == DialogResult.OK)
                {
                    p.AppliedHashtags = dlg.GetSelectedHashtags();
                    if (p.PerMediaHashtags != null && _currentImageIndex >= 0 && _currentImageIndex < p.PerMediaHashtags.Count)
                        p.PerMediaHashtags[_currentImageIndex] = (p.AppliedHashtags ?? new List<string>()).ToList();
                    UpdateHashtagSummary(p.AppliedHashtags);
                }
            }
        }

        #region Post and navigation
        private void btnPost_Click(object? sender, EventArgs? e)
        {
            // Save current slice so text, dropdown (extracted text per image), and include checkboxes are stored.
            SaveCurrentSlice();

            // In dry-run mode the dialog stays open and steps to the next post; on the last post
            // it stays put and does nothing more.
            if (IsDryRun)
            {
                // In DRY-RUN mode, don't close; just show the next post if there is one
                if (_posts.Count > 0 && _currentPostIndex < _posts.Count - 1)
                {
                    _currentPostIndex++;
                    // The selector is moved here with its handler detached, because that handler
                    // would see the index already changed and skip its save-and-display.
                    if (cmbPostSelector is { } selector && _currentPostIndex < selector.Items.Count)
                    {
                        selector.SelectedIndexChanged -= cmbPostSelector_SelectedIndexChanged;
                        selector.SelectedIndex = _currentPostIndex;
                        selector.SelectedIndexChanged += cmbPostSelector_SelectedIndexChanged;
                    }
                    DisplayCurrentPost();
                }
                return;
            }

            // Normal (interactive) mode: accept this post
            DialogResult = DialogResult.OK;
            // Only this path returns OK; the caller gets the post on screen through CurrentPost
            // and the Final... properties.
            Close();
        }

        private void btnCancel_Click(object? sender, EventArgs? e)
        {
            // Cancel is the "skip" result; edits already saved into the posts remain on them.
            DialogResult = DialogResult.Cancel;
            Close();
        }
        #endregion

        /// <summary>Assigns the chosen extracted text to the current image and reloads its slice.</summary>
        private void cmbAssociateExtracted_SelectedIndexChanged(object? sender, EventArgs? e)
        {
            // Main-dropdown counterpart of the per-thumbnail combo handler, acting on the current
            // slice only.
            if (_posts.Count == 0 || cmbAssociateExtracted == null) return;
            var p = CurrentPost;
            var all = (p.ImagePaths ?? new List<string>()).Concat(p.VideoPaths ?? new List<string>()).ToList();
            if (all.Count == 0 || _currentImageIndex < 0 || _currentImageIndex >= all.Count) return;
            EnsurePerMediaEdits(p, all.Count);
            // Choosing a text replaces the slice text, as in the per-thumbnail handler; the reload
            // then shows it in the text box and card.
            var pick = cmbAssociateExtracted.SelectedIndex - 1; // -1 = None, 0+ = index in ExtractedTexts
            if (p.PerMediaExtractedTextIndex != null && _currentImageIndex < p.PerMediaExtractedTextIndex.Count)
                p.PerMediaExtractedTextIndex[_currentImageIndex] = pick;
            if (p.PerMediaText != null && _currentImageIndex < p.PerMediaText.Count && p.ExtractedTexts != null)
                p.PerMediaText[_currentImageIndex] = (pick >= 0 && pick < p.ExtractedTexts.Count) ? (p.ExtractedTexts[pick] ?? "") : "";
            LoadSliceIntoForm(p, _currentImageIndex);
        }

        /// <summary>
        /// Disposes the component container along with the form; thumbnails and images are children
        /// of form controls and go with them.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        #region Designer code
        /// <summary>
        /// Creates and places every control at fixed pixel positions inside a scrolling panel and
        /// hooks the designer-time event handlers; Load is hooked last so population waits until
        /// the form is shown.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();

            this.mainScrollPanel = new Panel();
            this.txtPostText = new TextBox();
            this.dtpTimestamp = new DateTimePicker();
            this.flowThumbnails = new FlowLayoutPanel();
            this.pbMain = new PictureBox();
            this.lblMainOverlay = new Label();
            this.txtAlbumName = new TextBox();
            this.txtAlbumDescription = new TextBox();
            this.lblHashtagSummary = new Label();
            this.btnPickHashtags = new Button();
            this.cmbAlbumMode = new ComboBox();
            this.cmbRootStyle = new ComboBox();
            this.chkIncludePost = new CheckBox();
            this.btnCancel = new Button();
            this.btnPost = new Button();
            this.btnPrevImage = new Button();
            this.btnNextImage = new Button();
            this.btnPrevPost = new Button();
            this.btnNextPost = new Button();
            this.lblPostCounter = new Label();
            this.lblImageCounter = new Label();
            this.lblPostText = new Label();
            this.lblTimestamp = new Label();
            this.lblAlbumName = new Label();
            this.lblAlbumDescription = new Label();
            this.lblHashtags = new Label();
            this.lblAlbumMode = new Label();
            this.lblRootStyle = new Label();
            this.cmbPostSelector = new ComboBox();
            this.lblBlueskyList = new Label();
            this.txtFeed = new TextBox();
            this.btnPickBlueskyList = new Button();
            this.lblExtractedFromFacebook = new Label();
            this.lstExtractedTexts = new ListBox();
            this.lblExtractedTextsHint = new Label();
            this.lblAssociateCaption = new Label();
            this.cmbAssociateExtracted = new ComboBox();
            this.lblBlueskyPreviewTitle = new Label();

            // Bluesky preview card (right side preview panel)
            this.pnlBlueskyCard = new Panel();
            this.picBlueskyAvatar = new Panel();
            this.lblBlueskyDisplayName = new Label();
            this.lblBlueskyHandle = new Label();
            this.lblBlueskyTime = new Label();
            this.lblBlueskyPostText = new Label();
            this.picBlueskyMedia = new PictureBox();

            // Bluesky preview title + card
            this.lblBlueskyPreviewTitle.AutoSize = true;
            this.lblBlueskyPreviewTitle.Location = new Point(600, 8);
            this.lblBlueskyPreviewTitle.Text = "Preview on Bluesky";
            this.lblBlueskyPreviewTitle.Font = new Font(this.lblBlueskyPreviewTitle.Font.FontFamily, 9f, FontStyle.Bold);
            this.lblBlueskyPreviewTitle.ForeColor = Color.FromArgb(100, 100, 100);

            this.pnlBlueskyCard.BorderStyle = BorderStyle.FixedSingle;
            this.pnlBlueskyCard.BackColor = Color.White;
            this.pnlBlueskyCard.Location = new Point(600, 28);
            this.pnlBlueskyCard.Size = new Size(300, 200);
            this.pnlBlueskyCard.Padding = new Padding(10);

            this.picBlueskyAvatar.Size = new Size(36, 36);
            this.picBlueskyAvatar.Location = new Point(10, 10);
            this.picBlueskyAvatar.BackColor = Color.Transparent;
            this.picBlueskyAvatar.Paint += (s, ev) =>
            {
                ev.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                using (var brush = new SolidBrush(Color.FromArgb(100, 140, 200)))
                    ev.Graphics.FillEllipse(brush, 0, 0, 35, 35);
            };

            this.lblBlueskyDisplayName.AutoSize = true;
            this.lblBlueskyDisplayName.Location = new Point(52, 10);
            this.lblBlueskyDisplayName.Font = new Font("Segoe UI", 13f, FontStyle.Bold);
            this.lblBlueskyDisplayName.Text = "You";
            this.lblBlueskyDisplayName.ForeColor = Color.Black;

            this.lblBlueskyHandle.AutoSize = true;
            this.lblBlueskyHandle.Location = new Point(52, 30);
            this.lblBlueskyHandle.Font = new Font("Segoe UI", 11f);
            this.lblBlueskyHandle.ForeColor = Color.FromArgb(100, 100, 100);
            this.lblBlueskyHandle.Text = "@you";

            this.lblBlueskyTime.AutoSize = true;
            this.lblBlueskyTime.Location = new Point(120, 30);
            this.lblBlueskyTime.Font = new Font("Segoe UI", 11f);
            this.lblBlueskyTime.ForeColor = Color.FromArgb(130, 130, 130);
            this.lblBlueskyTime.Text = "· now";

            this.lblBlueskyPostText.Location = new Point(52, 52);
            this.lblBlueskyPostText.Size = new Size(238, 72);
            this.lblBlueskyPostText.AutoSize = false;
            this.lblBlueskyPostText.MaximumSize = new Size(238, 0);
            this.lblBlueskyPostText.Font = new Font("Segoe UI", 12f);
            this.lblBlueskyPostText.ForeColor = Color.Black;
            this.lblBlueskyPostText.Text = "";

            this.picBlueskyMedia.Location = new Point(52, 128);
            this.picBlueskyMedia.Size = new Size(238, 62);
            this.picBlueskyMedia.SizeMode = PictureBoxSizeMode.Zoom;
            this.picBlueskyMedia.BorderStyle = BorderStyle.None;
            this.picBlueskyMedia.BackColor = Color.FromArgb(245, 245, 245);

            this.pnlBlueskyCard.Controls.Add(this.picBlueskyAvatar);
            this.pnlBlueskyCard.Controls.Add(this.lblBlueskyDisplayName);
            this.pnlBlueskyCard.Controls.Add(this.lblBlueskyHandle);
            this.pnlBlueskyCard.Controls.Add(this.lblBlueskyTime);
            this.pnlBlueskyCard.Controls.Add(this.lblBlueskyPostText);
            this.pnlBlueskyCard.Controls.Add(this.picBlueskyMedia);

            // Form
            this.Text = "Preview Post";
            this.ClientSize = new Size(980, 880);
            this.StartPosition = FormStartPosition.CenterParent;
            this.FormBorderStyle = FormBorderStyle.Sizable;
            this.MinimumSize = new Size(800, 680);
            this.MaximizeBox = true;
            this.MinimizeBox = true;

            // Labels for Timestamp and PostText
            this.lblTimestamp.AutoSize = true;
            this.lblTimestamp.Location = new Point(16, 12);
            this.lblTimestamp.Text = "Timestamp";

            this.dtpTimestamp.Location = new Point(100, 8);
            this.dtpTimestamp.Size = new Size(220, 26);
            this.dtpTimestamp.Format = DateTimePickerFormat.Custom;
            this.dtpTimestamp.CustomFormat = "yyyy-MM-dd HH:mm";

            // Extracted texts list and image association
            this.lblExtractedFromFacebook.AutoSize = true;
            this.lblExtractedFromFacebook.Location = new Point(16, 44);
            this.lblExtractedFromFacebook.Text = "Extracted texts (from Facebook)";

            this.lstExtractedTexts.Location = new Point(16, 68);
            this.lstExtractedTexts.Size = new Size(560, 56);
            this.lstExtractedTexts.SelectionMode = SelectionMode.One;

            this.lblExtractedTextsHint.AutoSize = true;
            this.lblExtractedTextsHint.Location = new Point(16, 126);
            this.lblExtractedTextsHint.MaximumSize = new Size(560, 0);
            this.lblExtractedTextsHint.ForeColor = Color.Gray;
            this.lblExtractedTextsHint.Text = "Assign the correct text to each image using the dropdown below or on each thumbnail. None are pre-assigned.";

            this.lblAssociateCaption.AutoSize = true;
            this.lblAssociateCaption.Location = new Point(16, 148);
            this.lblAssociateCaption.Text = "Caption for this image:";

            this.cmbAssociateExtracted.Location = new Point(180, 144);
            this.cmbAssociateExtracted.Size = new Size(200, 28);
            this.cmbAssociateExtracted.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbAssociateExtracted.SelectedIndexChanged += cmbAssociateExtracted_SelectedIndexChanged;

            this.lblPostText.AutoSize = true;
            this.lblPostText.Location = new Point(16, 178);
            this.lblPostText.Text = "Post text";

            this.txtPostText.Location = new Point(16, 202);
            this.txtPostText.Multiline = true;
            this.txtPostText.ScrollBars = ScrollBars.Vertical;
            this.txtPostText.Size = new Size(560, 160);

            // Main media preview (unified)
            this.pbMain.Location = new Point(600, 236);
            this.pbMain.Size = new Size(300, 220);
            this.pbMain.BorderStyle = BorderStyle.FixedSingle;
            this.pbMain.SizeMode = PictureBoxSizeMode.Zoom;

            this.lblMainOverlay.Location = new Point(600, 236);
            this.lblMainOverlay.Size = new Size(300, 220);
            this.lblMainOverlay.TextAlign = ContentAlignment.MiddleCenter;
            this.lblMainOverlay.ForeColor = Color.White;
            this.lblMainOverlay.BackColor = Color.Transparent;
            this.lblMainOverlay.Visible = false;

            this.flowThumbnails.Location = new Point(600, 468);
            this.flowThumbnails.Size = new Size(360, 140);
            this.flowThumbnails.AutoScroll = true;
            this.flowThumbnails.BorderStyle = BorderStyle.FixedSingle;
            this.flowThumbnails.WrapContents = false;
            this.flowThumbnails.FlowDirection = FlowDirection.LeftToRight;
            this.flowThumbnails.AutoScrollMinSize = new Size(0, 0);

            this.btnPrevImage.Location = new Point(600, 618);
            this.btnPrevImage.Size = new Size(100, 32);
            this.btnPrevImage.Text = "Prev Image";
            this.btnPrevImage.Click += btnPrevImage_Click;

            this.lblImageCounter.Location = new Point(708, 622);
            this.lblImageCounter.Size = new Size(72, 24);
            this.lblImageCounter.Text = "0/0";
            this.lblImageCounter.TextAlign = ContentAlignment.MiddleCenter;

            this.btnNextImage.Location = new Point(788, 618);
            this.btnNextImage.Size = new Size(100, 32);
            this.btnNextImage.Text = "Next Image";
            this.btnNextImage.Click += btnNextImage_Click;

            this.btnPrevPost.Location = new Point(600, 662);
            this.btnPrevPost.Size = new Size(100, 32);
            this.btnPrevPost.Text = "Prev Post";
            this.btnPrevPost.Click += btnPrevPost_Click;

            this.lblPostCounter.Location = new Point(708, 666);
            this.lblPostCounter.Size = new Size(72, 24);
            this.lblPostCounter.Text = "0/0";
            this.lblPostCounter.TextAlign = ContentAlignment.MiddleCenter;

            this.btnNextPost.Location = new Point(788, 662);
            this.btnNextPost.Size = new Size(100, 32);
            this.btnNextPost.Text = "Next Post";
            this.btnNextPost.Click += btnNextPost_Click;

            this.chkIncludePost.AutoSize = true;
            this.chkIncludePost.Location = new Point(600, 708);
            this.chkIncludePost.Size = new Size(320, 26);
            this.chkIncludePost.Text = "Include this post when posting";
            this.chkIncludePost.Checked = true;
            this.chkIncludePost.CheckedChanged += chkIncludePost_CheckedChanged;

            this.btnPost.Location = new Point(600, 748);
            this.btnPost.Size = new Size(180, 36);
            this.btnPost.Text = "Post to Bluesky";
            this.btnPost.Click += btnPost_Click;

            this.btnCancel.Location = new Point(788, 748);
            this.btnCancel.Size = new Size(100, 36);
            this.btnCancel.Text = "Skip";
            this.btnCancel.Click += btnCancel_Click;


            // Post selector ComboBox
            this.cmbPostSelector.Location = new Point(16, 476);
            this.cmbPostSelector.Size = new Size(200, 28);
            this.cmbPostSelector.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbPostSelector.SelectedIndexChanged += cmbPostSelector_SelectedIndexChanged;

            // Bluesky list display
            this.lblBlueskyList.AutoSize = true;
            this.lblBlueskyList.Location = new Point(328, 656);
            this.lblBlueskyList.Text = "Feed";

            this.txtFeed.Location = new Point(328, 680);
            this.txtFeed.Size = new Size(248, 26);
            this.txtFeed.TabIndex = 0;

            this.btnPickBlueskyList.Location = new Point(328, 712);
            this.btnPickBlueskyList.Size = new Size(100, 28);
            this.btnPickBlueskyList.Text = "Feed...";
            this.btnPickBlueskyList.Click += btnPickBlueskyList_Click;

            this.lblAlbumMode.Location = new Point(328, 600);
            this.cmbAlbumMode.Location = new Point(328, 624);
            this.lblRootStyle.Location = new Point(16, 600);
            this.cmbRootStyle.Location = new Point(16, 624);

            this.lblAlbumName.AutoSize = true;
            this.lblAlbumName.Location = new Point(16, 356);
            this.lblAlbumName.Text = "Album name";
            this.txtAlbumName.Location = new Point(16, 380);
            this.txtAlbumName.Size = new Size(560, 26);
            this.lblAlbumDescription.AutoSize = true;
            this.lblAlbumDescription.Location = new Point(16, 412);
            this.lblAlbumDescription.Text = "Album description";
            this.txtAlbumDescription.Location = new Point(16, 436);
            this.txtAlbumDescription.Size = new Size(560, 60);
            this.txtAlbumDescription.Multiline = true;
            this.txtAlbumDescription.ScrollBars = ScrollBars.Vertical;
            this.lblHashtags.AutoSize = true;
            this.lblHashtags.Location = new Point(16, 504);
            this.lblHashtags.Text = "Hashtags";
            this.lblHashtagSummary.AutoSize = true;
            this.lblHashtagSummary.Location = new Point(16, 528);
            this.lblHashtagSummary.Size = new Size(300, 20);
            this.lblHashtagSummary.Text = "No hashtags";
            this.lblHashtagSummary.MaximumSize = new Size(400, 0);
            this.lblHashtagSummary.AutoEllipsis = true;
            this.btnPickHashtags.Location = new Point(16, 554);
            this.btnPickHashtags.Size = new Size(100, 28);
            this.btnPickHashtags.Text = "Hashtags...";
            this.btnPickHashtags.Click += btnPickHashtags_Click;

            this.lblAlbumMode.AutoSize = true;
            this.lblAlbumMode.Text = "Album mode";
            this.cmbAlbumMode.Size = new Size(248, 28);
            this.cmbAlbumMode.DropDownStyle = ComboBoxStyle.DropDownList;
            this.lblRootStyle.AutoSize = true;
            this.lblRootStyle.Text = "Root style";
            this.cmbRootStyle.Size = new Size(280, 28);
            this.cmbRootStyle.DropDownStyle = ComboBoxStyle.DropDownList;

            // Main scrollable panel – page content scrolls instead of an inner list box
            this.mainScrollPanel.AutoScroll = true;
            this.mainScrollPanel.Dock = DockStyle.Fill;
            this.mainScrollPanel.Padding = new Padding(8);
            this.mainScrollPanel.AutoScrollMinSize = new Size(980, 820);

            // Preview card (top right)
            this.mainScrollPanel.Controls.Add(this.lblBlueskyPreviewTitle);
            this.mainScrollPanel.Controls.Add(this.pnlBlueskyCard);

            // Editing controls
            this.mainScrollPanel.Controls.Add(this.lblTimestamp);
            this.mainScrollPanel.Controls.Add(this.dtpTimestamp);
            this.mainScrollPanel.Controls.Add(this.lblExtractedFromFacebook);
            this.mainScrollPanel.Controls.Add(this.lstExtractedTexts);
            this.mainScrollPanel.Controls.Add(this.lblExtractedTextsHint);
            this.mainScrollPanel.Controls.Add(this.lblAssociateCaption);
            this.mainScrollPanel.Controls.Add(this.cmbAssociateExtracted);
            this.mainScrollPanel.Controls.Add(this.lblPostText);
            this.mainScrollPanel.Controls.Add(this.txtPostText);
            // The overlay goes first so it lies in front of the picture it names.
            this.mainScrollPanel.Controls.Add(this.lblMainOverlay);
            this.mainScrollPanel.Controls.Add(this.pbMain);
            this.mainScrollPanel.Controls.Add(this.flowThumbnails);
            this.mainScrollPanel.Controls.Add(this.btnPrevImage);
            this.mainScrollPanel.Controls.Add(this.lblImageCounter);
            this.mainScrollPanel.Controls.Add(this.btnNextImage);
            this.mainScrollPanel.Controls.Add(this.btnPrevPost);
            this.mainScrollPanel.Controls.Add(this.lblPostCounter);
            this.mainScrollPanel.Controls.Add(this.btnNextPost);
            this.mainScrollPanel.Controls.Add(this.cmbPostSelector);
            this.mainScrollPanel.Controls.Add(this.lblBlueskyList);
            this.mainScrollPanel.Controls.Add(this.txtFeed);
            this.mainScrollPanel.Controls.Add(this.btnPickBlueskyList);
            this.mainScrollPanel.Controls.Add(this.lblAlbumName);
            this.mainScrollPanel.Controls.Add(this.txtAlbumName);
            this.mainScrollPanel.Controls.Add(this.lblAlbumDescription);
            this.mainScrollPanel.Controls.Add(this.txtAlbumDescription);
            this.mainScrollPanel.Controls.Add(this.lblHashtags);
            this.mainScrollPanel.Controls.Add(this.lblHashtagSummary);
            this.mainScrollPanel.Controls.Add(this.btnPickHashtags);
            this.mainScrollPanel.Controls.Add(this.lblAlbumMode);
            this.mainScrollPanel.Controls.Add(this.cmbAlbumMode);
            this.mainScrollPanel.Controls.Add(this.lblRootStyle);
            this.mainScrollPanel.Controls.Add(this.cmbRootStyle);
            this.mainScrollPanel.Controls.Add(this.chkIncludePost);
            this.mainScrollPanel.Controls.Add(this.btnPost);
            this.mainScrollPanel.Controls.Add(this.btnCancel);

            this.Controls.Add(this.mainScrollPanel);

            this.Load += FormPreview_Load;
        }
        #endregion
    }
}
