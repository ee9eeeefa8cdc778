using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZendaTia
{
    /// <summary>
    /// The table page's grid. Over its cells it draws the green ball at the product's live
    /// operating point.
    /// </summary>
    public class DataGridBall : DataGridView
    {
        PageTable ParentTable;
        bool BallOn;
        Rectangle BallRect;

        public DataGridBall(ProductForm MyProduct, PageTable MyTable)
        {
            ParentTable = MyTable;
            DoubleBuffered = true;
        }

        /// <summary>
        /// x and y are the ball's centre in grid pixels, w and h the size of one cell. Only a moved
        /// ball is repainted.
        /// </summary>
        public void DrawBall(int x, int y, int w, int h, DataGridView grid)
        {
            int Size = Math.Min(w, h) * 2 / 3;
            Rectangle NewRect = new Rectangle(x - Size / 2, y - Size / 2, Size, Size);
            if (!BallOn || NewRect != BallRect)
            {
                if (BallOn)
                    grid.Invalidate(Rectangle.Inflate(BallRect, 2, 2));
                BallRect = NewRect;
                BallOn = true;
                grid.Invalidate(Rectangle.Inflate(BallRect, 2, 2));
            }
            ParentTable.GreenBallDrawn = true;
        }

        public void RemoveBall()
        {
            if (BallOn)
            {
                BallOn = false;
                Invalidate(Rectangle.Inflate(BallRect, 2, 2));
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (BallOn)
            {
                e.Graphics.FillEllipse(Brushes.LimeGreen, BallRect);
                e.Graphics.DrawEllipse(Pens.DarkGreen, BallRect);
            }
        }
    }
}
