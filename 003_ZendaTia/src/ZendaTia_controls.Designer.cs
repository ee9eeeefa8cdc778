using System.Drawing;
using System.Windows.Forms;
using System.IO.Ports;

namespace System.Windows.Forms
{
    /// <summary>
    /// The product window's tab rows: owner-drawn (the owner's DrawItem handler paints each tab), with
    /// the angled tab style and a repaint on focus change when the style provider tracks focus.
    /// </summary>
    public class CustomTabControl : TabControl
    {
        public int TabX = -1;
        public int NameX = -1;
        public TextBox tabTextBox;
        public Rectangle[] butR;
        public Rectangle[] NameR;
        public int TabRepeat;

        public TabStyle DisplayStyle { get; set; }
        public TabStyleProvider DisplayStyleProvider { get; } = new TabStyleProvider();

        public CustomTabControl(Form owner)
        {
            this.DrawMode = TabDrawMode.OwnerDrawFixed;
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

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            base.OnDrawItem(e);
            if (DisplayStyle == TabStyle.Angled && Parent != null)
            {
                // Cut the tab's top right corner at a slant, into the spaces that end every label.
                Rectangle r = e.Bounds;
                Point[] Corner = { new Point(r.Right - r.Height / 3, r.Top), new Point(r.Right, r.Top), new Point(r.Right, r.Bottom) };
                using (Brush MyBrush = new SolidBrush(Parent.BackColor))
                {
                    e.Graphics.FillPolygon(MyBrush, Corner);
                }
                e.Graphics.DrawLine(SystemPens.ControlDark, Corner[0], Corner[2]);
            }
        }

        // The owner's DrawTabText colours the selected tab by Focused, so focus changes repaint it.
        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            if (DisplayStyleProvider.FocusTrack) Invalidate();
        }

        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            if (DisplayStyleProvider.FocusTrack) Invalidate();
        }
    }
}

namespace ZendaTia
{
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
