using System.Windows.Forms;

namespace ZendaTia
{
    /// <summary>
    /// A child tab control and its tab position ("1,2" is the second tab under the first top tab).
    /// </summary>
    public class cTabCtl
    {
        public CustomTabControl _tab_ctl;
        public string _strTab;

        public cTabCtl(CustomTabControl MyTabCtl, string strTab)
        {
            _tab_ctl = MyTabCtl;
            _strTab = strTab;
        }
    }
}
