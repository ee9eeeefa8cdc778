using System.Windows.Forms;

namespace ZendaTia
{
    /// <summary>
    /// Kept in a tab page's Tag: the tab control that holds the page, the tab control placed on
    /// it for the next tab row, and the page's enable field from the definition.
    /// </summary>
    public class cTabPageExtras
    {
        public CustomTabControl ParentTabControl;
        public CustomTabControl ChildTabControl;
        public string strEnable = "";
    }
}
