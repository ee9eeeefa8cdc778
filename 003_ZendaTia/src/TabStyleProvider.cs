namespace System.Windows.Forms
{
    /// <summary>
    /// Drawing options of a CustomTabControl: with FocusTrack set, the control repaints its tabs
    /// when it gains or loses focus, so the selected tab's focus colour follows the focus.
    /// </summary>
    public class TabStyleProvider
    {
        public bool FocusTrack;
    }
}
