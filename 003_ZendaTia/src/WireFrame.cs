/*
 * Timer_100 polls the table through a weighted sum and invalidates when it changes. Painting goes
 * through DrawTable, which projects each cell with Project into ScreenPoints and sets
 * PixelsPerUnit. The mouse handlers use those two for hit tests and drag scaling. Mouse down
 * either starts turning or picks a cell, move changes Yaw and Pitch or DragValue, and mouse up
 * rounds DragValue and saves it through ParentTable.save_raw_edit. Raw cell indices start at 1,
 * while the selection calls take 0-based ones.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace ZendaTia
{
    /// <summary>
    /// The table page's 3D view, drawn with GDI+: the data cells as a wire-frame surface over the
    /// column (X) and row (Y) axes, heights in display units, selected cells marked red.
    /// Dragging on the empty view turns it; dragging a point selects that cell and moves its value
    /// up or down, which is stored when the mouse is released.
    /// </summary>
    public class WireFrame : UserControl
    {
        PageTable ParentTable;
        TableVar Table;
        /// <summary>
        /// Set when drawing throws; nothing here clears it.
        /// </summary>
        public bool WireFrame_Error;
        /// <summary>
        /// Read and cleared by Timer_100 on its next tick.
        /// </summary>
        public bool RedrawWireFrame;

        double Yaw = -0.6;          // turn about the vertical, radians
        double Pitch = 0.5;         // tilt towards the viewer, radians
        /// <summary>
        /// The sum Timer_100 computed when it last asked for a repaint.
        /// </summary>
        double LastSum;
        PointF[,] ScreenPoints;     // [raw row, raw col] as last drawn
        float PixelsPerUnit;        // vertical pixels per display unit as last drawn
        Point MouseLast;
        bool Turning;
        int DragRow, DragCol;       // raw cell being dragged, 0 when none
        double DragValue;

        public WireFrame(PageTable MyPage, TableVar MyTable)
        {
            ParentTable = MyPage;
            Table = MyTable;
            DoubleBuffered = true;
            BackColor = Color.White;
        }

        /// <summary>
        /// Called every tick: repaints when asked to or when the table's values changed.
        /// </summary>
        public void Timer_100()
        {
            // While hidden the sum is not taken, so LastSum stays old and a change made meanwhile
            // is caught on the first visible tick.
            if (!Visible)
                return;
            double Sum = 0.0;
            for (int r = 0; r <= Table.GetRowCnt(); r++)
                for (int c = 0; c <= Table.GetColCnt(); c++)
                    Sum += Table.get_raw_data(r, c) * (r * 1000 + c + 1);
            if (RedrawWireFrame || Sum != LastSum)
            {
                RedrawWireFrame = false;
                LastSum = Sum;
                Invalidate();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            try
            {
                // base.OnPaint runs first. A throw only sets the flag, so the title may already be
                // drawn and the rest is skipped.
                DrawTable(e.Graphics);
            }
            catch (Exception)
            {
                WireFrame_Error = true;
            }
        }

        double CellValue(int r, int c)
        {
            // The dragged cell shows DragValue instead of the stored value, so the surface follows
            // the mouse before anything is saved.
            if (r == DragRow && c == DragCol)
                return DragValue;
            return Table.get_display_dbl(r, c);
        }

        void DrawTable(Graphics g)
        {
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.DrawString(ParentTable.getPageTitle(), Font, Brushes.Black, 4, 4);
            int Rows = Table.GetRowCnt();
            int Cols = Table.GetColCnt();
            if (Rows < 1 || Cols < 1)
                return;

            double zMin = CellValue(1, 1);
            double zMax = zMin;
            for (int r = 1; r <= Rows; r++)
                for (int c = 1; c <= Cols; c++)
                {
                    zMin = Math.Min(zMin, CellValue(r, c));
                    zMax = Math.Max(zMax, CellValue(r, c));
                }
            // A flat table has no height range. For example, all cells at 5 give zMin 5 and zMax
            // 6, which avoids a division by zero and draws the surface at z -0.5.
            if (zMax <= zMin)
                zMax = zMin + 1.0;

            float Size = Math.Min(Width, Height) * 0.6f;
            // Project scales z by Size*cos(Pitch) on screen, so this is the vertical pixels for
            // one display unit. Example: Size 240, Pitch 0.5 and a range of 10 give about 21.06.
            PixelsPerUnit = (float)(Size * Math.Cos(Pitch) / (zMax - zMin));
            // Sized Rows+1 by Cols+1 so raw indices fit directly. Row 0 and column 0 stay at (0,0)
            // and are skipped by the hit test, which starts at 1.
            ScreenPoints = new PointF[Rows + 1, Cols + 1];
            for (int r = 1; r <= Rows; r++)
                for (int c = 1; c <= Cols; c++)
                {
                    // Columns spread from -0.5 to 0.5. With 5 columns, c 1 gives -0.5, c 3 gives 0
                    // and c 5 gives 0.5, and a single column sits at 0.
                    double x = (Cols > 1) ? (c - 1) / (double)(Cols - 1) - 0.5 : 0.0;
                    double y = (Rows > 1) ? (r - 1) / (double)(Rows - 1) - 0.5 : 0.0;
                    double z = (CellValue(r, c) - zMin) / (zMax - zMin) - 0.5;
                    ScreenPoints[r, c] = Project(x, y, z, Size);
                }

            using (Pen LinePen = new Pen(Color.RoyalBlue, 1))
            {
                for (int r = 1; r <= Rows; r++)
                    for (int c = 1; c <= Cols; c++)
                    {
                        // Each point draws only its right and lower edges, so every edge is drawn
                        // once.
                        if (c < Cols)
                            g.DrawLine(LinePen, ScreenPoints[r, c], ScreenPoints[r, c + 1]);
                        if (r < Rows)
                            g.DrawLine(LinePen, ScreenPoints[r, c], ScreenPoints[r + 1, c]);
                    }
            }
            for (int r = 1; r <= Rows; r++)
                for (int c = 1; c <= Cols; c++)
                    if (ParentTable.isSelectedCell(ParentTable.GuiToRaw_Row(r) - 1, c - 1))
                        g.FillEllipse(Brushes.Red, ScreenPoints[r, c].X - 3, ScreenPoints[r, c].Y - 3, 6, 6);

            // Each axis name sits past the far end of its axis at 0.65, on the low edge of the
            // other axis and at the bottom of the box.
            g.DrawString(ParentTable.getAxisNameX(), Font, Brushes.Black, Project(0.65, -0.5, -0.5, Size));
            g.DrawString(ParentTable.getAxisNameY(), Font, Brushes.Black, Project(-0.5, 0.65, -0.5, Size));
        }

        // x, y, z run from -0.5 to 0.5; the view is turned by Yaw, then tilted by Pitch.
        PointF Project(double x, double y, double z, float Size)
        {
            // Turns the x and y grid about the vertical axis by Yaw.
            double xTurn = x * Math.Cos(Yaw) - y * Math.Sin(Yaw);
            double yTurn = x * Math.Sin(Yaw) + y * Math.Cos(Yaw);
            // Tilting adds part of the turned depth to the height. Screen y is subtracted because
            // GDI y grows downwards.
            double Up = z * Math.Cos(Pitch) + yTurn * Math.Sin(Pitch);
            return new PointF((float)(Width / 2 + xTurn * Size), (float)(Height / 2 - Up * Size));
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            MouseLast = e.Location;
            Turning = true;
            // Before the first paint there are no points, so a press can only start turning.
            if (ScreenPoints == null)
                return;
            for (int r = 1; r < ScreenPoints.GetLength(0); r++)
                for (int c = 1; c < ScreenPoints.GetLength(1); c++)
                    if (Math.Abs(ScreenPoints[r, c].X - e.X) <= 5 && Math.Abs(ScreenPoints[r, c].Y - e.Y) <= 5)
                    {
                        Turning = false;
                        ParentTable.setSelectedCell(ParentTable.GuiToRaw_Row(r) - 1, c - 1);
                        // On a locked page the cell is still selected, but no drag starts.
                        if (!ParentTable.PageLock)
                        {
                            DragRow = r;
                            DragCol = c;
                            DragValue = Table.get_display_dbl(r, c);
                        }
                        Invalidate();
                        return;
                    }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (DragRow > 0)
            {
                // Moving up (negative e.Y delta) raises the value. Example: at 21.06 pixels per
                // unit, 42 pixels up adds about 2.
                DragValue -= (e.Y - MouseLast.Y) / PixelsPerUnit;
                // Clamped on every move to the cell's display minimum and maximum.
                DragValue = Math.Max(Table.GetDisplayMinDbl(DragRow, DragCol), Math.Min(Table.GetDisplayMaxDbl(DragRow, DragCol), DragValue));
                Invalidate();
            }
            else if (Turning)
            {
                Yaw += (e.X - MouseLast.X) * 0.01;
                // Pitch stays within ±1.4 radians so cos(Pitch) stays positive and PixelsPerUnit
                // keeps its sign. Yaw is not limited.
                Pitch = Math.Max(-1.4, Math.Min(1.4, Pitch + (e.Y - MouseLast.Y) * 0.01));
                Invalidate();
            }
            // Updated on every move, so each delta is measured from the previous event.
            MouseLast = e.Location;
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (DragRow > 0)
            {
                int r = DragRow;
                int c = DragCol;
                // Cleared before the save so CellValue and later paints read the table again.
                DragRow = 0;
                DragCol = 0;
                // Rounded to the cell's decimal places. Example: 3.14159 with 2 places becomes
                // 3.14.
                double Value = Math.Round(DragValue, Table.get_decimal_places(r, c));
                // Saved only when the rounded value differs from the stored one. The value goes
                // through its string form and DisplayStrToRaw to become the raw value.
                if (Value != Table.get_display_dbl(r, c))
                    ParentTable.save_raw_edit(r, c, Table.DisplayStrToRaw(r, c, Value.ToString(), Table.is_english()));
                Invalidate();
            }
            Turning = false;
        }
    }
}
