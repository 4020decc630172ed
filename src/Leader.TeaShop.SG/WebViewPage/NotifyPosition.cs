namespace WebViewPage
{
    /// <summary>
    /// The screen corner where ViewSettings shows its notification.
    /// </summary>
    public enum NotifyPosition
    {
        BottomRight,
        BottomLeft,
        TopRight,
        TopLeft,
    }
}
