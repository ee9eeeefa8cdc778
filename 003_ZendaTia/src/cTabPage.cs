using System.Windows.Forms;

namespace ZendaTia
{
    /// <summary>
    /// A tab page, the tab control that holds it and its tab position.
    /// </summary>
    public class cTabPage
    {
        public CustomTabControl _tab_ctl;
        public TabPage _tab_page;
        public string _strTab;

        public cTabPage(CustomTabControl MyTabCtl, TabPage MyTabPage, string strTab)
        {
            _tab_ctl = MyTabCtl;
            _tab_page = MyTabPage;
            _strTab = strTab;
        }
    }
}
