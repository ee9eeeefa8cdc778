/*
 * Draws the history of monitor channels as line traces on a black, double-buffered grid, with two
 * draggable vertical cursors and a drag-rectangle vertical zoom that is available while paused or
 * stopped. Comma-separated records enter through SaveMonitorData into a MonHistory, which holds
 * the channels, their colors and the play, pause and stop state. The parent FormMonPlot's
 * horizontal scrollbar is sized to the fraction of history on screen, and scroll events turn its
 * position into xSampleOffset, the sample drawn at the right edge. Each OnPaint recomputes the x
 * scale, draws the grid, labels and cursors, then each selected channel's trace while holding the
 * channel-list mutex. Sample indices run from the right edge of the grid toward the left.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using ZendaTia;

namespace ZendaTia
{
    public class PlotMonitor : UserControl
    {
        public int yScreenDataMax = 50;
        public int yScreenDataMin = -50;
        /// <summary>
        /// Number of samples spread across the grid width; it sets the pixel scale, the scrollbar
        /// thumb size, the number of points per trace and the cursor-to-index mapping.
        /// </summary>
        public int xScreenDataMax = 200;
        private int xScreenDataMin = 0;
        /// <summary>
        /// Length of the TraceColor array.
        /// </summary>
        public const int MAX_TRACES = 32;
        /// <summary>
        /// Pixel margins between the control edges and the plot grid: the left margin holds the y
        /// labels and the bottom margin holds the x labels; GetGridHeight also subtracts the
        /// scrollbar height.
        /// </summary>
        private const int X_GRID_OFFSET_LEFT = 70;
        private const int X_GRID_OFFSET_RIGHT = 20;
        private const int Y_GRID_OFFSET_TOP = 10;
        private const int Y_GRID_OFFSET_BOTTOM = 35;
        private IContainer components;
        private ProductForm ParentProduct;
        private FormMonPlot ParentPlot;
        private MonHistory monHistory;
        /// <summary>
        /// Filled with Black by InitPlots; GetTraceColor reads colors from monHistory, not from
        /// this array.
        /// </summary>
        public Color[] TraceColor;

        /// <summary>
        /// Set by a left press while paused or stopped, updated on mouse move, and cleared on mouse
        /// up.
        /// </summary>
        private bool DragZoomActive = false;
        /// <summary>
        /// Rubber-band rectangle shown during a zoom drag; a zero width hides it in DrawZoomRect.
        /// </summary>
        public Rectangle ZoomRectangle = new Rectangle(0, 0, 0, 0);
        public int xBeginZoom = 0;
        public int yBeginZoom = 0;
        /// <summary>
        /// Fractions of grid height (0 at the bottom grid line, 1 at the top) of the last accepted
        /// zoom, handed to each channel's CalcZoomScaleY.
        /// </summary>
        public double yBeginZoomRatio = 0.0;
        public double yEndZoomRatio = 1.0;
        /// <summary>
        /// While true, DrawPlots skips per-paint min/max recalculation so the zoomed range stays in
        /// force; SetAutoScale and SetPlay clear it.
        /// </summary>
        public bool yZoomActive = false;
        /// <summary>
        /// Logical scrollbar range, fixed regardless of sample count; CalcScrollPercent uses the
        /// same 10000 as a literal.
        /// </summary>
        public const int xScrollMax = 10000;
        /// <summary>
        /// Set by HorzScrollBar_Scroll as the distance of the thumb from its rightmost position, so
        /// 0 means the thumb is at the right end.
        /// </summary>
        public int xScrollOffset = 0;
        public double xScrollPercent = 0.0;
        /// <summary>
        /// Sample index plotted at the right edge of the grid; it is added to every drawn index and
        /// to the cursor indices.
        /// </summary>
        public int xSampleOffset = 0;
        private int xGridMax = 100;
        private int xGridMin = 0;
        private double xGridScale = 1.0;
        private double yGridScale = 1.0;
        private double yGridOffset = 1.0;
        /// <summary>
        /// Set when a left press lands within 4 pixels of a cursor line; while set, mouse moves
        /// drag that cursor.
        /// </summary>
        public bool cursor_1_grab = false;
        public bool cursor_2_grab = false;
        /// <summary>
        /// Cursor positions as fractions of grid width measured from the left grid edge.
        /// </summary>
        public double CursorRatio_1 = 0.2;
        public double CursorRatio_2 = 0.3;

        public PlotMonitor(ProductForm MyParentProduct, FormMonPlot MyParentPlot)
        {
            this.ParentProduct = MyParentProduct;
            this.ParentPlot = MyParentPlot;
            this.components = new Container();
            this.AutoScaleMode = AutoScaleMode.Font;
            // User painting with all painting done in WM_PAINT and double buffering means OnPaint
            // redraws the whole control off screen, without a separate background erase.
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
            this.UpdateStyles();            
            // InitPlots runs before monHistory exists; it only fills TraceColor.
            InitPlots();
            monHistory = new MonHistory();
            this.MouseDown += new MouseEventHandler(this.MonPlot_MouseDown);
            this.MouseUp += new MouseEventHandler(this.MonPlot_MouseUp);
            this.MouseMove += new MouseEventHandler(this.MonPlot_MouseMove);

        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            // Grid size is derived from Size at paint time, so a resize only has to invalidate.
            base.OnSizeChanged(e);
            RedrawBmp();
        }

        public void SetSelected(int MyIndex)
        {

            // The selected index makes that trace's pen thicker and picks the channel whose range
            // labels the y axis and whose name is drawn vertically.
            if (monHistory != null)
            {
                monHistory.SelectedIndex = MyIndex;
            }
        }

        public void RedrawBmp()
        {
            // Invalidate(true) also invalidates child controls; the drawing happens on the next
            // paint, not here.
            this.Invalidate(true);
        }

        private void InitPlots()
        {
            int x;

            this.TraceColor = new Color[MAX_TRACES];
            for (x = 0; x < MAX_TRACES; x++)
            {
                this.TraceColor[x] = Color.Black;
            }
        }

        public string GetMonPlotMinMax(int RowIndex)
        {
            // Returns an empty string when monHistory or the channel is missing.
            string strIniLine = "";
            string strActiveMin = "0";
            string strActiveMax = "0";

            if (monHistory != null)
            {
                MonChannel lpMonChan = monHistory.GetMonChan(RowIndex);
                if (lpMonChan != null)
                {
                    if (lpMonChan.UserMinActive == true)
                    {
                        strActiveMin = "1";
                    }
                    if (lpMonChan.UserMaxActive == true)
                    {
                        strActiveMax = "1";
                    }
                    // Format is "index,minActive,maxActive,min,max" with flags "1" or "0"; for
                    // channel 3 with only max active, min 0 and max 5.5 the line is "3,0,1,0,5.5".
                    // Invariant culture keeps '.' as the decimal point to match LoadMonPlotMinMax.
                    strIniLine = RowIndex.ToString() + "," + strActiveMin + "," + strActiveMax + "," + lpMonChan.UserMinY.ToString(CultureInfo.InvariantCulture) + "," + lpMonChan.UserMaxY.ToString(CultureInfo.InvariantCulture);
                }
                RowIndex++;
            }
            return strIniLine;
        }

        public void LoadMonPlotMinMax(string strIniLine)
        {
            int ChanIndex = 0;
            bool bUserMinActive = false;
            bool bUserMaxActive = false;
            double dUserMin = 0;
            double dUserMax = 0;
            MonChannel lpMonChan;

            // Reverses GetMonPlotMinMax; a missing or unparsable field leaves its default of 0 or
            // false, and only the exact text "1" turns a flag on.
            string[] lpStr = strIniLine.Split(',');
            if (lpStr.Length > 0)
            {
                int.TryParse(lpStr[0], out ChanIndex);
            }
            if (lpStr.Length > 1)
            {
                if (lpStr[1] == "1")
                {
                    bUserMinActive = true;
                }
            }
            if (lpStr.Length > 2)
            {
                if (lpStr[2] == "1")
                {
                    bUserMaxActive = true;
                }
            }
            if (lpStr.Length > 3)
            {
                // NumberStyles.Float with the invariant culture accepts signs, a '.' decimal point
                // and exponents such as "1.5e3".
                double.TryParse(lpStr[3], NumberStyles.Float, CultureInfo.InvariantCulture, out dUserMin);
            }
            if (lpStr.Length > 4)
            {
                double.TryParse(lpStr[4], NumberStyles.Float, CultureInfo.InvariantCulture, out dUserMax);
            }

            if (monHistory != null)
            {
                // The index is passed to SetMonChan before the lookup; if GetMonChan still returns
                // null the parsed values are dropped.
                monHistory.SetMonChan(ChanIndex);
                lpMonChan = monHistory.GetMonChan(ChanIndex);
                if (lpMonChan != null)
                {
                    lpMonChan.SetUserMin(dUserMin, bUserMinActive);
                    lpMonChan.SetUserMax(dUserMax, bUserMaxActive);
                }
            }
        }

        public void LoadMonPlotColor(string strIniLine)
        {
            int ChanIndex = 0;
            int colorIndex = 0;
            Color lpColor = Color.Black;

            // Format is "index,color" where color is a 32-bit ARGB integer for Color.FromArgb; a
            // missing second field leaves Color.Black, which GetTraceColor turns into the palette
            // default.
            string[] lpStr = strIniLine.Split(',');
            if (lpStr.Length > 0)
            {
                int.TryParse(lpStr[0], out ChanIndex);
            }
            if (lpStr.Length > 1)
            {
                int.TryParse(lpStr[1], out colorIndex);
                lpColor = Color.FromArgb(colorIndex);
            }

            if (monHistory != null)
            {
                monHistory.SetMonChan(ChanIndex);
                monHistory.SetTraceColor(ChanIndex, lpColor);
            }
        }
        
        public void SaveMonitorData(string strData)
        {
            string[] lpStr;
            // The first field is the timestamp and each later field is one channel's value in
            // channel order; "t,1.0,2.0" sets time "t", channel 0 to "1.0" and channel 1 to "2.0".
            lpStr = strData.Split(',');
            int xIndex = -1;
            foreach(string MyString in lpStr)
            {
                if (xIndex < 0)
                {
                    monHistory.SetMonTime(MyString);
                }
                else
                {
                    monHistory.SetMonChan(xIndex, MyString);
                }
                xIndex++;
            }

            // After the loop xIndex equals the number of channel fields (2 in the example), which
            // is passed to RemoveExtraChan.
            monHistory.RemoveExtraChan(xIndex);
            
            // UpdateScrollBarData moves the thumb to the right end, so it is skipped while paused
            // to keep the position the user scrolled to.
            if (monHistory.GetPause() == false)
            {
                UpdateScrollBarData();
            }
        }

        public string GetExportData()
        {
            string strData = "";
            if (monHistory != null)
            {
                strData = monHistory.GetExportData();
            }
            return strData;
        }

        public double GetMonData(int ChanIndex, int SampleIndex)
        {
            double dData = 0.0;
            if (monHistory != null)
            {
                dData = monHistory.GetMonData(ChanIndex, SampleIndex);
            }
            return dData;
        }

        public string GetDisplayData(int ChanIndex, int SampleIndex)
        {
            string sData = "";
            if (monHistory != null)
            {
                sData = monHistory.GetDisplayData(ChanIndex, SampleIndex);
            }
            return sData;
        }

        public int GetChanCount()
        {
            // Returns 0 when either monHistory or its channel list is null.
            int xChanCount = 0;
            if (monHistory != null)
            {
                if (monHistory.MonChanList != null)
                {
                    xChanCount = monHistory.MonChanList.Count;
                }
            }
            return xChanCount;
        }

        public void HorzScrollBar_Scroll(ScrollEventArgs e)
        {
            int xDataMax = monHistory.GetMaxDataCount();
            int xResult = 0;
            int xRange = ParentPlot.HorzScrollBar.LargeChange;

            // Converts the thumb position to a distance from its rightmost position: with
            // LargeChange 2000, NewValue 8000 gives 0 and NewValue 0 gives 8000; negatives clamp
            // to 0.
            xResult = xScrollMax - xRange;
            xResult = xResult - e.NewValue;

            if (xResult < 0)
            {
                xResult = 0;
            }

            xScrollOffset = xResult;
            // Only updates xSampleOffset; the redraw is left to the caller.
            CalcScrollPercent();
        }

        // update scrollbar data (Value and Max)
        public void UpdateScrollBarData()
        {
            // Thumb size is the on-screen fraction of the history: 1000 samples with 200 on screen
            // gives 10000*200/1000 = 2000, and 200 or fewer samples fill the whole range. Value is
            // then set to the rightmost position, which HorzScrollBar_Scroll maps to offset 0.
            ParentPlot.HorzScrollBar.Maximum = xScrollMax;
            int xDataMax = monHistory.GetMaxDataCount();
            int xNewBarSize = xScrollMax;

            if (xDataMax > xScreenDataMax)
            {
                xNewBarSize = xScrollMax * xScreenDataMax / xDataMax;
            }

            ParentPlot.HorzScrollBar.LargeChange = xNewBarSize;
            ParentPlot.HorzScrollBar.Value = xScrollMax - xNewBarSize;
        }

        // update scrollbar scale 
        public void UpdateScrollBarScale()
        {
            // Resizes the thumb after xScreenDataMax changes and places it from the current
            // xSampleOffset: 1000 samples, offset 500 and 200 on screen give size 2000,
            // xScrollOffset 5000 and position 3000; offset 0 gives position 8000, the right end.
            ParentPlot.HorzScrollBar.Maximum = xScrollMax;
            double xDataMax = monHistory.GetMaxDataCount();
            int xNewBarSize = xScrollMax;

            if (xDataMax > (double)xScreenDataMax)
            {
                xNewBarSize = (int)((double)xScrollMax * (double)xScreenDataMax / xDataMax);
            }

            ParentPlot.HorzScrollBar.LargeChange = xNewBarSize;

            double dPercent = ((double)xSampleOffset / xDataMax);
            xScrollOffset = xScrollMax - (int)(dPercent * xScrollMax);

            SetScrollBarPos(xScrollOffset - xNewBarSize);
        }

        public void SetScrollBarPos(int MyOffset)
        {
            // Clamps to 0..xScrollMax before assigning Value.
            if (MyOffset < 0)
            {
                MyOffset = 0;
            }
            if(MyOffset > xScrollMax)
            {
                MyOffset = xScrollMax;
            }
            ParentPlot.HorzScrollBar.Value = MyOffset;           
        }

        public void SetAutoScale()
        {
            // Clearing yZoomActive lets DrawPlots recompute each channel's min/max on the next
            // paint.
            this.yZoomActive = false;
            monHistory.SetAutoScale();
        }

        public void SetStop()
        {
            monHistory.SetStop();
        }

        public bool GetStop()
        {
            bool Result = false;
            if (monHistory != null)
            {
                Result = monHistory.GetStop();
            }
            return Result;
        }

        public void ClearHistory()
        {
            monHistory.ClearHistory();
        }

        public void SetPlay()
        {
            // Clears the zoom and returns the view to sample 0 at the right edge before redrawing.
            this.yZoomActive = false;
            monHistory.SetPlay();
            xScrollOffset = 0;
            xSampleOffset = 0;
            RedrawBmp();
        }
        public void SetPause()
        {
            monHistory.SetPause();
        }


        public void MonPlot_MouseDown(object sender, MouseEventArgs e)
        {
            int x;
            int y;
            double xPos;

            if ((this.Width == 0) || (this.Height == 0))
            {
                // do not divide by zero
                return;
            }

            if (e.Button == MouseButtons.Left)
            {
                //Get X pos of mouse
                x = e.X;
                y = e.Y;

                // Hit tests run in order with a 4-pixel tolerance: cursor 1 first, so it wins when
                // the two cursors overlap, then cursor 2, and only then a zoom drag.
                xPos = xRatioToScreen(this.CursorRatio_1);
                if ((e.X >= xPos - 4) && (e.X <= xPos + 4))
                {
                    this.cursor_1_grab = true;
                    return;
                }

                xPos = xRatioToScreen(this.CursorRatio_2);
                if ((e.X >= xPos - 4) && (e.X <= xPos + 4))
                {
                    this.cursor_2_grab = true;
                    return;
                }

                // A zoom drag starts only while paused or stopped.
                if ((monHistory.GetPause()) || (monHistory.GetStop()))
                {
                    // zoom in Y
                    // cannot zoom in X, some displays missing data
                    this.xBeginZoom = x;
                    this.yBeginZoom = y;
                    DragZoomActive = true;
                }
            }
        }

        public void MonPlot_MouseUp(object sender, MouseEventArgs e)
        {
            if ((this.Width == 0) || (this.Height == 0))
            {
                // do not divide by zero
                return;
            }

            if (e.Button == MouseButtons.Left)
            {
                // Any left release drops both cursor grabs.
                this.cursor_1_grab = false;
                this.cursor_2_grab = false;
            }

            if (DragZoomActive)
            {
                DragZoomActive = false;
                // yZoomActive is set before ShowScreenZoom, whether or not the rectangle passes
                // that method's size check; the rectangle is then cleared so DrawZoomRect stops
                // drawing it.
                this.yZoomActive = true;
                DragZoom(e.X, e.Y);
                ShowScreenZoom(xBeginZoom, yBeginZoom, e.X, e.Y);
                ZoomRectangle = new Rectangle(0, 0, 0, 0);
            }
        }

        public void MonPlot_MouseMove(object sender, MouseEventArgs e)
        {
            int x;
            int y;
            double xPos;

            if ((this.Width == 0) || (this.Height == 0))
            {
                // do not divide by zero
                return;
            }

            // Only positions strictly inside the control width are handled; anything else falls
            // through to the default pointer.
            if ((e.X > 0) && (e.X < this.Width))
            {
                x = e.X;
                y = e.Y;

                // While a cursor is grabbed, its ratio follows the pointer, and the early return
                // keeps the pointer shape unchanged.
                if (cursor_1_grab == true)
                {
                    this.CursorRatio_1 = xScreenToRatio(e.X);
                    return;
                }

                if (cursor_2_grab == true)
                {
                    this.CursorRatio_2 = xScreenToRatio(e.X);
                    return;
                }

                // if on a cursor, then draw a split bar
                xPos = xRatioToScreen(this.CursorRatio_1);
                if ((e.X >= xPos - 4) && (e.X <= xPos + 4))
                {
                    this.Cursor = Cursors.VSplit;
                    return;
                }
                xPos = xRatioToScreen(this.CursorRatio_2);
                if ((e.X >= xPos - 4) && (e.X <= xPos + 4))
                {
                    this.Cursor = Cursors.VSplit;
                    return;
                }

                if (DragZoomActive)
                {
                    DragZoom(x, y);
                    return;
                }
            }
            this.Cursor = Cursors.Default;
        }

        private void DragZoom(int xEnd, int yEnd)
        {
            // Orders the corners so the rectangle has non-negative size in any drag direction:
            // start (300,50) and end (100,200) give Rectangle(100,50,200,150).
            int xbegin = this.xBeginZoom;
            int xfinish = xEnd;
            int ybegin = this.yBeginZoom;
            int yfinish = yEnd;
            int xWidth;
            int yWidth;

            if (xfinish < xbegin)
            {
                // switch the values
                xbegin = xEnd; 
                xfinish = this.xBeginZoom;
            }

            if (yfinish < ybegin)
            {
                // switch the values
                ybegin = yEnd; 
                yfinish = this.yBeginZoom;
            }

            xWidth = xfinish - xbegin;
            yWidth = yfinish - ybegin;

            ZoomRectangle = new Rectangle(xbegin, ybegin, xWidth, yWidth);

        }

        // show zoom of monitor plots with x,y zoom values
        private void ShowScreenZoom(int MyStartX, int MyStartY, int MyEndx, int MyEndy)
        {
            int xbegin = MyStartX;
            int xfinish = MyEndx;
            int ybegin = MyStartY;
            int yfinish = MyEndy;
            int x;

            if (MyEndx < MyStartX)
            {
                // switch the values
                xbegin = MyEndx; 
                xfinish = MyStartX;
            }

            if (MyEndy < MyStartY)
            {
                // switch the values
                ybegin = MyEndy; 
                yfinish = MyStartY;
            }
            //Screen Y pos from top, convert to traditional y axis
            ybegin = this.Height - ybegin;
            yfinish = this.Height - yfinish;

            // A zoom is applied only when the drag exceeds one sixteenth of the control in both
            // directions, so a click or a thin drag changes nothing.
            if ((xfinish - xbegin > this.Width / 16) && (ybegin - yfinish > this.Height / 16))
            {
                // With Height 400 and no scrollbar (grid height 355), a drag from y 100 to y 300
                // gives bottom-up 100 and 300, so the ratios are (100-35)/355 ≈ 0.183 and
                // (300-35)/355 ≈ 0.746.
                yBeginZoomRatio = yScreenToRatio(yfinish);
                yEndZoomRatio = yScreenToRatio(ybegin);
                if (monHistory != null)
                {
                    if (monHistory.MonChanList != null)
                    {
                        // The channel list is shared with the data path, so it is iterated only
                        // while holding its mutex, as DrawPlots does.
                        lock (monHistory._mutex_mon_chan_list)
                        {
                            x = 0;
                            foreach (MonChannel monChan in monHistory.MonChanList)
                            {
                                monChan.CalcZoomScaleY(yBeginZoomRatio, yEndZoomRatio);
                                x++;
                            }
                        }
                    }
                }
            }
        }

        public double xRatioToScreen(double MyRatio)
        {
            int lpWidth;
            double lpData;
            
            // Ratio 0 maps to the left grid edge at 70 pixels and ratio 1 to the right edge; with
            // Width 500 the grid is 410 wide, so 0.2 maps to 152.
            lpWidth = GetGridWidth();

            lpData = MyRatio * lpWidth;
            lpData = lpData + X_GRID_OFFSET_LEFT;
            return lpData;
        }

        public double xScreenToRatio(float MyPos)
        {
            double lpRatio = 0.5;
            double lpWidth;

            lpWidth = GetGridWidth();

            // Positions left of the grid clamp to ratio 0, but there is no upper clamp, so points
            // right of the grid give ratios above 1.
            MyPos = MyPos - X_GRID_OFFSET_LEFT;
            if (MyPos < 0)
            {
                MyPos = 0;
            }

            // With a zero-width grid the initial 0.5 is returned.
            if (lpWidth != 0)
            {
                lpRatio = (double)MyPos / (double)lpWidth;
            }

            return lpRatio;
        }

        public double yRatioToScreen(double MyRatio)
        {
            int lpHeight = 0;
            double lpData;

            lpHeight = GetGridHeight();
            // The result is measured up from the bottom of the control, not in top-down screen
            // coordinates.
            lpData = MyRatio * lpHeight;
            lpData = lpData + Y_GRID_OFFSET_BOTTOM;
            return lpData;
        }

        public double yScreenToRatio(int MyPos)
        {
            double lpRatio = 0.5;
            double lpHeight;

            lpHeight = GetGridHeight();

            // Expects a bottom-up position; the bottom margin is removed, negatives clamp to 0,
            // and a zero grid height returns 0.5.
            int y = MyPos - Y_GRID_OFFSET_BOTTOM;

            if (y < 0)
            {
                y = 0;
            }

            if (lpHeight != 0)
            {
                lpRatio = (double)y / (double)lpHeight;
            }

            return lpRatio;
        }

        public int GetCursorOneIndex()
        {
            int lpResult = 0;
            lpResult = xRatioToIndex(CursorRatio_1);
            return lpResult;
        }

        public int GetCursorTwoIndex()
        {
            int lpResult = 0;
            lpResult = xRatioToIndex(CursorRatio_2);
            return lpResult;
        }

        public int xRatioToIndex(double MyRatio)
        {
            int lpResult = 0;

            // Ratio 0 (left edge) maps to xScreenDataMax plus the offset and ratio 1 (right edge)
            // to the offset, matching xRawToScreen's right-to-left layout; with 200 samples, ratio
            // 0.25 gives 150.
            lpResult = (int)(xScreenDataMax * (1.0 - MyRatio));
            lpResult = lpResult + xSampleOffset;

            return lpResult;
        }

        public string GetCursorTimeDelta()
        {
            double xResult = 0;
            string lpResult;

            // Index difference divided by 10 with one decimal, the same scale as the x-axis
            // labels; ratios 0.25 and 0.5 give 150 - 100 = 50, shown as "5.0".
            xResult = GetCursorOneIndex() - GetCursorTwoIndex();
            lpResult = (xResult / 10.0).ToString("F1");
            return lpResult;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            // The x scale must be set before anything calls xRawToScreen during this paint.
            CalcScaleX(xScreenDataMin, xScreenDataMax);

            Graphics g = e.Graphics;
            // Clearing to black also sets the background that makes Black trace colors unusable,
            // which GetTraceColor avoids.
            g.Clear(Color.Black);

            // Draw Grid
            DrawMonGrid(g);

            // Cursor
            DrawCursor(g, CursorRatio_1, Color.RoyalBlue);
            DrawCursor(g, CursorRatio_2, Color.Red);

            // Draw Traces
            DrawPlots(g);
            DrawZoomRect(g);
        }

        private void DrawZoomRect(Graphics g)
        {
            // Only the width is tested, so a zoom rectangle with zero height is still drawn.
            if (ZoomRectangle.Width > 0)
            {
                Pen lpPen;

                lpPen = new Pen(Color.White);
                g.DrawRectangle(lpPen, ZoomRectangle);
                lpPen.Dispose();
            }
        }

        private void DrawPlots(Graphics g)
        {
            int ChannelIndex;

            if (monHistory != null)
            {
                if (monHistory.MonChanList != null)
                {
                    lock (monHistory._mutex_mon_chan_list)
                    {
                        // ChannelIndex tracks each channel's position in ParentPlot.MonPlotList;
                        // channels past the end of that list or not selected there are skipped but
                        // still advance the index.
                        ChannelIndex = 0;
                        foreach (MonChannel monChan in monHistory.MonChanList)
                        {
                            if ((ChannelIndex < ParentPlot.MonPlotList.Count) && (ParentPlot.MonPlotList[ChannelIndex].Selected))
                            {
                                // do not calc min, max while zooming
                                if (!this.yZoomActive)
                                {
                                    CalcTraceMinMaxY(monChan);
                                }

                                CalcTraceScaleY(monChan);
                                DrawTrace(g, monChan, ChannelIndex);
                            }
                            ChannelIndex++;
                        }
                    }
                }
            }
        }

        private void CalcTraceMinMaxY(MonChannel MyChannel)
        {
            if (MyChannel != null)
            {
                // Passes the visible window (xScreenDataMax samples from xSampleOffset) so the
                // channel can compute the display range.
                MyChannel.CalcDataMinMaxY(xScreenDataMax, xSampleOffset);
            }
        }

        private void CalcTraceScaleY(MonChannel MyChannel)
        {
            if (MyChannel != null)
            {
                double lpMin;
                double lpMax;
                double lpWidth;
                int lpHeight;
                int lpOffset = Y_GRID_OFFSET_BOTTOM;

                lpMin = MyChannel.GetDisplayMin();
                lpMax = MyChannel.GetDisplayMax();

                lpHeight = this.GetGridHeight();
                lpOffset = Y_GRID_OFFSET_BOTTOM;

                // A flat range is treated as width 1 to avoid dividing by zero.
                lpWidth = (lpMax - lpMin);
                if (lpWidth == 0)
                {
                    lpWidth = 1.0;
                }

                // Pixels per data unit: display range -5..5 on a 355-pixel grid gives 35.5, and
                // the offset -5 puts that value on the bottom grid line.
                MyChannel.yTraceScale = (double)(lpHeight) / (lpWidth);
                MyChannel.yTraceOffset = lpMin;
            }
        }

        private int GetScrollHigh()
        {
            int lpResult = 0;

            if ((ParentPlot != null) && (ParentPlot.HorzScrollBar != null))
            {
                // Returns 0 when there is no parent plot or scrollbar, so the grid then uses the
                // full height.
                lpResult = ParentPlot.HorzScrollBar.Height;
            }
            return lpResult;
        }

        private int GetGridHeight()
        {
            int lpHeight = 0;
            int lpVerticalBorders = 0;
            int lpScrollHigh = 0;

            lpScrollHigh = GetScrollHigh();
            lpVerticalBorders = Y_GRID_OFFSET_TOP + Y_GRID_OFFSET_BOTTOM + lpScrollHigh;
            // Control height 400 with a 17-pixel scrollbar gives 400 - (10 + 35 + 17) = 338;
            // unlike the width, this is not clamped and can go negative on a very short control.
            lpHeight = this.Size.Height - lpVerticalBorders;

            return lpHeight;
        }

        private int GetGridWidth()
        {
            int lpWidth = 0;
            // Negative widths from very narrow controls clamp to 0.
            lpWidth = this.Size.Width - X_GRID_OFFSET_RIGHT - X_GRID_OFFSET_LEFT;

            if (lpWidth < 0)
            {
                lpWidth = 0;
            }
            return lpWidth;
        }

        private void DrawTrace(Graphics g, MonChannel MyChannel, int ChanIndex)
        {
            if (MyChannel != null)
            {
                Color lpColor = GetTraceColor(ChanIndex);
                Pen lpPen = new Pen(lpColor);
                lpPen.Width = 1.0f;
                // The selected channel's trace is drawn twice as wide.
                if (ChanIndex == monHistory.SelectedIndex)
                {
                    lpPen.Width = 2.0f;
                }
                int xBeginTrace = 0;
                int xPlotPoint = 0;
                int yBeginTrace = 0;
                int yPlotPoint = 0;

                int lpDataCount = MyChannel.GetDataCount();
                int lpPlotCount = lpDataCount;

                double lpData = 0.0;

                // At most xScreenDataMax points are plotted, and the count is taken from the
                // channel's total data count regardless of the offset.
                if (lpPlotCount > xScreenDataMax)
                {
                    lpPlotCount = xScreenDataMax;
                }

                bool bStart = false;
                for (int x = 0; x < lpPlotCount; x++)
                {
                    int lpRawIndex = x + xSampleOffset;
                    lpData = MyChannel.GetMonData(x + xSampleOffset);


                    // Point x is placed by its screen slot, counted from the right edge, while its
                    // value comes from sample x plus the offset.
                    xPlotPoint = xRawToScreen(x);
                    yPlotPoint = yRawToScreen(lpData, MyChannel);


                    if (bStart == true)
                    {
                        g.DrawLine(lpPen, xBeginTrace, yBeginTrace, xPlotPoint, yPlotPoint);
                    }


                    xBeginTrace = xPlotPoint;
                    yBeginTrace = yPlotPoint;

                    // A segment to the next point is drawn only if this sample's raw index has a
                    // following sample inside the data, so no line is drawn into indices past the
                    // end.
                    if ((lpRawIndex >= 0) && (lpRawIndex < (lpDataCount - 1)))
                    {
                        bStart = true;
                    }
                    else
                    {
                        bStart = false;
                    }
                }

                lpPen.Dispose();
            }
        }

        private void DrawMonGrid(Graphics g)
        {
            CalcScaleX(xScreenDataMin, xScreenDataMax);
            // The grid uses a fixed 10-division vertical scale, so horizontal lines at values
            // 0..10 span the full grid height whatever the channel ranges.
            CalcGridScaleY(0.0, 100.0);
            DrawNameY(g);
            DrawGridX(g);
            DrawGridY(g);
        }

        #region Horz Scroll Bar

        private void CalcScrollPercent()
        {
            int xDataMax = monHistory.GetMaxDataCount();
            int xRange = ParentPlot.HorzScrollBar.LargeChange;
            int xMaxPos = 10000 - xRange;

            // Fraction of scrollbar travel clamped to 0..1, then scaled over the samples beyond
            // one screen: 1000 samples, LargeChange 2000 and offset 4000 give 4000/8000 = 0.5 and
            // a sample offset of 0.5*800 = 400.
            xScrollPercent = xScrollOffset / (double)xMaxPos;
            if (xScrollPercent > 1.0)
            {
                xScrollPercent = 1.0;
            }
            if (xScrollPercent < 0.0)
            {
                xScrollPercent = 0.0;
            }

            xSampleOffset = (int)(xScrollPercent * (xDataMax - xScreenDataMax));
            // When the history fits on one screen, the product is negative and clamps to 0.
            if (xSampleOffset < 0)
            {
                xSampleOffset = 0;
            }
        }

        #endregion

        private void DrawGridX(Graphics g)
        {
            int xStart;
            int xEnd;
            int yStart;
            int yEnd;
            Point MyRectPt = new Point(0, 0);

            // Raw position xScreenDataMax lands on the left grid edge; lines at or left of it are
            // not drawn.
            int xGridLeft = xRawToScreen(xScreenDataMax);

            Pen lpPen = new Pen(Color.DimGray);
            lpPen.Width = 1.0f;
            SolidBrush lpBrush;
            lpBrush = new SolidBrush(Color.White);

            yStart = yRawToScreen(0.0);
            yEnd = yRawToScreen(10.0);

            int xWindow;
            int lpGridSpacing;
            lpGridSpacing = 10;
            // Vertical lines sit every tenth of the visible window, so 200 samples gives a line
            // every 20 samples.
            xWindow = xScreenDataMax / lpGridSpacing;

            int xHistoryData;

            xHistoryData = monHistory.GetMaxDataCount();
            int xRange = ParentPlot.HorzScrollBar.LargeChange;

            // Lines are aligned to multiples of the window measured from the newest visible count,
            // so they move with the data when scrolling. With 1234 samples, offset 0 and window
            // 20, the remainder is 14 and the first line is at raw 14 labelled "122.0", then raw
            // 34 labelled "120.0", moving left.
            xHistoryData = xHistoryData - xSampleOffset;

            int xRemain;
            xRemain = xHistoryData % xWindow;

            xHistoryData = xHistoryData / xWindow;
            xHistoryData = xHistoryData * xWindow;

            for (int xPos = 0; xPos < 11; xPos++)
            {
                // draw some lines
                xStart = xRawToScreen(xRemain);
                xEnd = xStart;
                string MyStr = GetAxisTextX(xHistoryData);
                SizeF size;
                size = g.MeasureString(MyStr, this.Font);
                MyRectPt.X = xStart - (int)(size.Width / 2.0f);
                // Labels sit in the bottom margin, 30 pixels above the control's bottom edge,
                // centered on their line.
                MyRectPt.Y = this.Size.Height - (Y_GRID_OFFSET_BOTTOM - 5);

                if (xEnd > xGridLeft)
                {
                    g.DrawLine(lpPen, xStart, yStart, xEnd, yEnd);
                    g.DrawString(MyStr, ParentPlot.TextFont, lpBrush, MyRectPt);
                }
                xRemain = xRemain + xWindow;
                xHistoryData = xHistoryData - xWindow;
            }

            lpPen.Dispose();
            lpBrush.Dispose();
        }

        private String GetAxisTextX(double xData)
        {
            string MyStr;

            // Sample counts are shown divided by 10 with one decimal, so 1220 reads "122.0".
            MyStr = (xData/10.0).ToString("F1");
            return MyStr;
        }

        private void DrawGridY(Graphics g)
        {
            int xstart;
            int xend;
            double dataY = 0;
            int ystart;
            int yend;
            int x;
            Point MyRectPt = new Point(0, 0);

            Pen lpPen = new Pen(Color.DimGray);
            SolidBrush lpBrush;
            lpBrush = new SolidBrush(Color.White);
            lpPen.Width = 1.0f;

            // The lines run from the right grid edge (raw xScreenDataMin) to the left grid edge
            // (raw xScreenDataMax).
            xstart = xRawToScreen(xScreenDataMin);
            xend = xRawToScreen(xScreenDataMax);

            int lpMaxDp = CalcAxisDpY();

            for (x = 0; x < 11; x++)
            {
                ystart = yRawToScreen(dataY);
                yend = ystart;
                g.DrawLine(lpPen, xstart, ystart, xend, yend);

                string MyStr = GetAxisTextY(x, lpMaxDp);
                SizeF size;
                size = g.MeasureString(MyStr, this.Font);
                // Labels are right-aligned 10 pixels left of the grid edge and vertically centered
                // on their line.
                MyRectPt.X = xend - (int)size.Width - 10;
                MyRectPt.Y = ystart - (int)(size.Height / 2.0f);
                g.DrawString(MyStr, ParentPlot.TextFont, lpBrush, MyRectPt);
                dataY++;
            }

            lpPen.Dispose();
            lpBrush.Dispose();
        }

        private int CalcAxisDpY()
        {
            int xMaxDp = 0;
            string strTem;

            // Formats the 11 labels with the channel's own decimal count and finds the most
            // decimals any label needs once trailing zeros are dropped; DrawGridY then formats
            // every label with that count.
            for (int xPos = 0; xPos < 11; xPos++)
            {
                int xDp = 0;
                int xZero = 0;
                strTem = GetAxisTextY(xPos);
                if (strTem.Contains("."))
                {
                    int xIndex = strTem.Length;
                    // Scanning back from the end, zeros before the first nonzero digit are skipped
                    // and every digit after that counts: "12.50" gives 1 and "1.2500" gives 2; a
                    // label with no '.' counts 0.
                    while ((--xIndex) > 0)
                    {
                        if (strTem[xIndex] == '.')
                        {
                            break;
                        }
                        if ((xDp == 0) && (strTem[xIndex] == '0'))
                        {
                            xZero++;
                        }
                        else
                        {
                            xDp++;
                        }
                    }
                }
                if (xDp > xMaxDp)
                {
                    xMaxDp = xDp;
                }
            }

            return xMaxDp;
        }

        public string GetAxisTextY(int yPos)
        {
            // Falls back to "0.0" when no channel is selected.
            string MyStr = "0.0";
            MonChannel lpChan = GetSelectedChannel();
            if (lpChan != null)
            {
                MyStr = GetAxisTextY(yPos, lpChan.NumberDp);
            }
            return MyStr;
        }

        private string GetAxisTextY(int yPos, int NumDp)
        {
            string MyStr = "0.0";
            MonChannel lpChan = GetSelectedChannel();

            if (lpChan != null)
            {
                double dMin = lpChan.GetDisplayMin();
                double dMax = lpChan.GetDisplayMax();
                double dWidth = (dMax - dMin) / 10.0;

                // Value at division yPos is min plus yPos tenths of the range: min 0, max 50, yPos
                // 3 and one decimal give "15.0".
                MyStr = (dWidth * yPos + dMin).ToString("F" + NumDp.ToString());
    
                // Any label longer than 10 characters is shown as "0.0".
                if (MyStr.Length > 10)
                {
                    MyStr = "0.0";
                }
            }
            return MyStr;
        }

        private void DrawNameY(Graphics g)
        {
            MonChannel lpChan = GetSelectedChannel();
            if (lpChan != null)
            {
                string MyStr;

                Color lpColor = GetTraceColor(monHistory.SelectedIndex);
                MyStr = GetChannelName(monHistory.SelectedIndex);

                PointF Pt = new PointF(-250.0f, 4.0f);
                SolidBrush lpBrush;
                lpBrush = new SolidBrush(lpColor);

                // After a 270-degree rotation the point (-250,4) lands 4 pixels from the left edge
                // and 250 from the top, and the text reads bottom to top; ResetTransform restores
                // normal coordinates for later drawing.
                g.RotateTransform(270.0f);
                g.DrawString(MyStr, ParentPlot.TextFont, lpBrush, Pt);
                g.ResetTransform();
            }
        }

        private void DrawCursor(Graphics g, double MyCursorRatio, Color MyColor)
        {
            double xScreenRatio;
            xScreenRatio = xRatioToScreen(MyCursorRatio);

            // The line is kept 5 pixels inside each side of the control so a cursor dragged
            // outside the grid stays visible and grabbable.
            if (xScreenRatio < 5)
            {
                xScreenRatio = 5;
            }
            if (xScreenRatio > this.Width - 5)
            {
                xScreenRatio = this.Width - 5;
            }

            Pen lpPen = new Pen(MyColor, 1);
            g.DrawLine(lpPen, (float)(xScreenRatio), (float)(0), (float)(xScreenRatio), (float)(this.Height));
            lpPen.Dispose();
        }

        public MonChannel GetSelectedChannel()
        {
            MonChannel lpResult = null;
            if (monHistory != null)
            {
                lpResult = monHistory.GetMonChan(monHistory.SelectedIndex);
            }
            return lpResult;
        }

        private string GetChannelName(int MyIndex)
        {
            string MyStr = "";
            // Channel names come from ParentProduct.MonScreen.MonDataList at the same index; any
            // missing link or an index out of range gives an empty name.
            if (ParentProduct != null)
            {
                if (ParentProduct.MonScreen != null)
                {
                    if (ParentProduct.MonScreen.MonDataList != null)
                    {
                        if ((MyIndex >= 0) && (MyIndex < ParentProduct.MonScreen.MonDataList.Count))
                        {
                            MyStr = ParentProduct.MonScreen.MonDataList[MyIndex].Name;
                        }
                    }
                }
            }
            return MyStr;
        }

        #region Scale

        private void CalcScaleX(double xMin, double xMax)
        {
            int lpWidth;
            lpWidth = GetGridWidth();

            xGridMin = X_GRID_OFFSET_LEFT;
            xGridMax = lpWidth + xGridMin;

            double lpRange;
            // Pixels per sample; a 410-pixel grid over 0..200 gives 2.05, and a zero range is
            // treated as 1.
            lpRange = xMax - xMin;
            if (lpRange == 0)
            {
                lpRange = 1.0;
            }
            xGridScale = lpWidth / lpRange;
        }

        private void CalcGridScaleY(double xMin, double xMax)
        {
            int lpHeight = GetGridHeight();
            int lpOffset = Y_GRID_OFFSET_BOTTOM;

            double dataRange;

            dataRange = 10.0;

            // Grid value 0..10 spans the grid height with zero offset; with a 338-pixel grid the
            // scale is 33.8.
            yGridScale = lpHeight / dataRange;
            yGridOffset = 0;
        }

        private int xRawToScreen(double xData)
        {
            int lpWidth;

            lpWidth = GetGridWidth();

            // Also refreshes xGridMin and xGridMax from the current width before converting.
            xGridMin = X_GRID_OFFSET_LEFT;
            xGridMax = lpWidth + xGridMin;

            // Raw positions count leftward from the right grid edge: with Width 500 and scale
            // 2.05, 0 maps to 480 and 200 maps to 70.
            int result = xGridMax - (int)(xGridScale * xData);
            return result;
        }

        public int yRawToScreen(double MyDataY)
        {
            // Flips bottom-up grid values into top-down screen y: with Height 400, scrollbar 17
            // and scale 33.8, value 0 gives 365 and value 10 gives 27.
            int result = (int)(yGridScale * (MyDataY - yGridOffset));
            result = result + Y_GRID_OFFSET_BOTTOM;
            result = this.Size.Height - result;
            return result;
        }

        // use channel information to calc y position
        public int yRawToScreen(double MyDataY, MonChannel MyChannel)
        {
            // Same flip as the grid version but with the channel's yTraceScale and yTraceOffset,
            // which CalcTraceScaleY must set first in the same paint.
            int result;
            result = (int)(MyChannel.yTraceScale * (MyDataY - MyChannel.yTraceOffset));
            result = result + Y_GRID_OFFSET_BOTTOM;
            result = this.Size.Height - result;
            return result;
        }
        #endregion

        #region Trace Color
        public void SetTraceColor(int index, Color MyColor)
        {
            if (monHistory != null)
            {
                // After storing the color the parent is told to refresh its trace colors and
                // repaint its grid so they match the plot.
                monHistory.SetTraceColor(index, MyColor);
                ParentPlot.UpdateTraceColors();
                ParentPlot.MonPlotGrid.Refresh();
            }
        }

        public Color GetTraceColor(int index)
        {
            Color MyResult = System.Drawing.Color.Black;
            if (monHistory != null)
            {
                MyResult = monHistory.GetTraceColor(index);
            }
            // Black means no color was set, so it is replaced by the palette default; a trace is
            // therefore never drawn in black on the black background.
            if (MyResult == Color.Black)
            {
                MyResult = GetDefaultTraceColor(index);
            }
            return MyResult;
        }


        public Color GetDefaultTraceColor(int index)
        {
            Color MyResult;

            // Eight colors repeat by index, so channel 9 gets Gold; a negative index gives a
            // negative remainder and falls to White.
            switch (index % 8)
            {
                case 0:
                    MyResult = System.Drawing.Color.Lime;
                    break;
                case 1:
                    MyResult = System.Drawing.Color.Gold;
                    break;
                case 2:
                    MyResult = System.Drawing.Color.Pink;
                    break;
                case 3:
                    MyResult = System.Drawing.Color.Orange;
                    break;
                case 4:
                    MyResult = System.Drawing.Color.Aqua;
                    break;
                case 5:
                    MyResult = System.Drawing.Color.LawnGreen;
                    break;
                case 6:
                    MyResult = System.Drawing.Color.LightCoral;
                    break;
                case 7:
                    MyResult = System.Drawing.Color.OrangeRed;
                    break;
                default:
                    MyResult = System.Drawing.Color.White;
                    break;
            }
            return MyResult;
        }
        #endregion

        private string DblToStr(double MyData)
        {
            // Decimal places shrink as the magnitude grows: above 1 gives 4, above 10 gives 3,
            // above 100 gives 2, above 1000 gives 1 and above 10000 gives 0, so 123.456 becomes
            // "123.46".
            int xFixed = 5;               // number of zeros
            string strTem;
            double xDataTem = MyData;

            if (xDataTem < 0)
            {
                xDataTem = -MyData;
            }
            if (xDataTem > 1)
            {
                xFixed = 4;
                if (xDataTem > 10)
                {
                    xFixed = 3;
                }
                if (xDataTem > 100)
                {
                    xFixed = 2;
                }
                if (xDataTem > 1000)
                {
                    xFixed = 1;
                }
                if (xDataTem > 10000)
                {
                    xFixed = 0;
                }
            }
            else
            {
                // Values up to 1 keep 5 decimals, so exactly 1 gives "1.00000"; below 0.1, 0.01
                // and 0.001 the count grows to 6, 7 and 8, so 0.005 gives "0.0050000".
                if (xDataTem < .1)
                {
                    xFixed = 6;
                }
                if (xDataTem < .01)
                {
                    xFixed = 7;
                }
                if (xDataTem < .001)
                {
                    xFixed = 8;
                }
            }
            if (MyData == 0)
            {
                xFixed = 1; // 0 with 1 zero is displayed as 0.0
            }
            strTem = "F" + xFixed.ToString();
            string MyResult = MyData.ToString(strTem);
            return MyResult;
        }

    }
}
