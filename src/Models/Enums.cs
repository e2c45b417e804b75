namespace FbZipToBluesky.Models
{
    /// <summary>Order matches AlbumPreview's combo items: "Thread", "Multi-Image", "Hybrid".</summary>
    public enum AlbumPostingMode
    {
        Thread,
        MultiImage,
        Hybrid
    }

    /// <summary>Order matches AlbumPreview's combo items.</summary>
    public enum AlbumRootStyle
    {
        TitleOnly,
        TitleFirstImage,
        TitleDescription,
        TitleDescriptionFirstImage
    }

    /// <summary>What the main window's Start button does.</summary>
    public enum PostingMode
    {
        Posts,
        Albums
    }

    public enum ArchiveJsonKind
    {
        FacebookPosts,
        InstagramPosts
    }
}
