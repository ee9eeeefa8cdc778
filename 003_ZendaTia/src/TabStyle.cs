namespace System.Windows.Forms
{
    /// <summary>
    /// How CustomTabControl shapes its tabs: None leaves the plain rectangles, Angled slants each
    /// tab's right edge.
    /// </summary>
    public enum TabStyle
    {
        None,
        Angled
    }
}
