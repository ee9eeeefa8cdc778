using System.Drawing;
using System.Windows.Forms;
using System.IO.Ports;

namespace ZendaTia
{
    public class cGageTabCtl : TabControl
    {
        public int TabX = -1;
        public int NameX = -1;
        public TextBox tabTextBox;
        public Rectangle[] butR;
        public Rectangle[] NameR;
        public int TabRepeat;

        public cGageTabCtl()
        {
            butR = new Rectangle[32];
            NameR = new Rectangle[32];
            TabX = -1;
            NameX = -1;
            this.Dock = DockStyle.Fill;
            this.Location = new System.Drawing.Point(0, 0);
            this.SelectedIndex = 0;
            this.Size = new System.Drawing.Size(292, 266);
            this.TabIndex = 0;
        }
    }

    public class cGageTabPage : TabPage
    {
        private ProductForm ParentProduct;

        public cGageTabPage(ProductForm MyProduct)
        {
            ParentProduct = MyProduct;
        }
    }

    public class TouchColor
    {
        private static Color[] secondaryColors = new Color[] { Color.Red, Color.LawnGreen, Color.Blue, Color.Cyan, Color.Magenta, Color.Yellow };
        private int cnt;

        public TouchColor()
        {
        }

        public Color GetColor(bool primary)
        {
            if (primary)
                return Color.Black;

            Color res = secondaryColors[cnt];
            cnt = (cnt + 1) % secondaryColors.Length;
            return res;
        }
    }
    public class cFunctionKey
    {
        public TabControl _tab_ctl;
        public int _tab_index;

        public cFunctionKey(TabControl MyTabCtl, int MyTabIndex)
        {
            _tab_ctl = MyTabCtl;
            _tab_index = MyTabIndex;
        }
    }
}
