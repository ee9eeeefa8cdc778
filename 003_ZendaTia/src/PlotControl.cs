/*
 * Draws one plot variable's traces in an interactive WinForms control and lets the user select,
 * drag, add and delete trace points, zoom and pan. Each paint reloads the full data range from the
 * PlotVar named by strPlotVariable and recomputes the pixel mapping. Grid dots, axis labels, zero
 * lines and reference lines go into a cached bitmap that is rebuilt only when LastWide/LastHigh
 * are cleared or the drawing size changes. Traces, the monitor line and the zoom rectangle are
 * drawn fresh on top every time. Mouse, keyboard and context-menu handlers share the visible
 * window (the Step fields), the 1-based selection lists and the drag flags, and each change ends
 * with RedrawBmp or Invalidate.
 */
namespace ZendaTia
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using SelriRix;

    public class PlotControl : UserControl
    {
        // Constants
        public const int MAX_TRACES = 32;
        /// <summary>
        /// Margins in pixels around the grid: the left one holds the Y labels and the bottom one
        /// the X labels. Every mapping between raw values and screen pixels adds or removes these
        /// offsets.
        /// </summary>
        private const int X_GRID_OFFSET_LEFT = 25;
        private const int X_GRID_OFFSET_RIGHT = 20;
        private const int Y_GRID_OFFSET_TOP = 10;
        private const int Y_GRID_OFFSET_BOTTOM = 25;

        // public

        public string strPlotVariable = "";
        /// <summary>
        /// The Raw fields hold the full data range and are reloaded from the PlotVar on every
        /// paint. The Step fields hold the visible window, which zoom, pan and the scroll bars
        /// narrow or shift inside the Raw range.
        /// </summary>
        public double xRawMin = -50;
        public double yRawMin = -50;
        public double xRawMax = 50;
        public double yRawMax = 50;
        public double xStepMin = -50;
        public double yStepMin = -50;
        public double xStepMax = 50;
        public double yStepMax = 50;
        public bool PlotDataChange = false;
        public Color[] TraceColor;
        public bool[] TraceOn;

        // Private Langauge Variables

        double xLangMin = 0;
        /// <summary>
        /// Visible range in display units from RawToDisplayDbl, with the spacing chosen by
        /// LangStepSize. These values place grid dots and axis labels, which are then mapped back
        /// to raw values before drawing.
        /// </summary>
        double xLangMax = 100;
        double xLangStep = 10;
        double yLangMin = 0;
        double yLangMax = 100;
        double yLangStep = 10;

        // Variables related to zoom and pan in the bmp.
        Bitmap bgimg;
        /// <summary>
        /// DrawWide/DrawHigh is the client area minus the scroll bars. LastWide/LastHigh record the
        /// size bgimg was built for, and setting them to 0 forces a rebuild on the next paint.
        /// </summary>
        int DrawWide;
        int DrawHigh;
        int LastWide;
        int LastHigh;
        /// <summary>
        /// Scroll bar values written by SetScrollBars, so ReadScrollBars only reacts when the user
        /// has moved a bar since then.
        /// </summary>
        double LastScrollX;
        double LastScrollY;

        // Screen Area
        List<PointD> OldDataList = new List<PointD>();
        /// <summary>
        /// Grid extents in pixels and pixels per raw unit, set by CalcGrid. The Y values count up
        /// from the bottom edge, not down from the top.
        /// </summary>
        int xGridMin = 35;
        int xGridMax = 100;
        double xGridStep = 1;
        int yGridMin = 0;
        int yGridMax = 100;
        double yGridStep = 1;

        // Right mouse menu vars
        private IContainer components = null;
        /// <summary>
        /// The context menu items are created in InitPopUpMenu. RightMouseDown enables or disables
        /// them before the menu is shown.
        /// </summary>
        private ContextMenuStrip PopUpMenu = null;
        private ToolStripMenuItem AddDotMenuItem = null;
        private ToolStripMenuItem DelDotMenuItem = null;
        private ToolStripMenuItem CopyMenuItem = null;
        private ToolStripMenuItem PasteMenuItem = null;
        private ToolStripMenuItem ZoomInMenuItem = null;
        private ToolStripMenuItem ZoomOutMenuItem = null;
        private ToolStripMenuItem ZoomOffMenuItem = null;
        private ToolStripMenuItem ZoomPanMenuItem = null;

        /// <summary>
        /// Position of the last mouse press. The Add Dot and Del Dot menu actions work on this
        /// point, not on where the menu was clicked.
        /// </summary>
        int xMouse = 0;
        int yMouse = 0;

        /// <summary>
        /// Last position shown in TopLabel2, so the label text is only rebuilt when the mouse
        /// really moves.
        /// </summary>
        int LastMouseX = 0;
        int LastMouseY = 0;
        /// <summary>
        /// Press position of a dot drag. A drag only takes effect once the mouse has moved more
        /// than 8 px from it.
        /// </summary>
        public int BeginMouseX = 0;
        public int BeginMouseY = 0;
        public int BeginZoomX = 0;
        public int BeginZoomY = 0;
        /// <summary>
        /// Rubber-band rectangle in screen coordinates. OnPaint draws it only while its width is
        /// positive.
        /// </summary>
        public Rectangle ZoomRectangle = new Rectangle(0, 0, 0, 0);
        /// <summary>
        /// Anchor of a pan. It also matters to LoadMinMax: the visible window is only kept while at
        /// least one of BeginPanX/Y or BeginZoomX/Y is nonzero.
        /// </summary>
        public int BeginPanX = 0;
        public int BeginPanY = 0;

        /// <summary>
        /// Mouse drag mode flags. They are set on mouse down, read on mouse move, and cleared on
        /// mouse up.
        /// </summary>
        bool DragDotsActive = false;
        bool DragWindowOpen = false;
        bool DragPanActive = false;
        bool DragZoomActive = false;

        /// <summary>
        /// Limits derived from the dragged dot's neighbours in StartDragTrace: the previous point's
        /// X plus 1 and the next point's X minus 1.
        /// </summary>
        double xDrawDotMin = 0;
        double xDragDotMax = 0;

        /// <summary>
        /// Point indices are 1-based and 0 means none. MousePointSelected is the dot under the last
        /// press, FirstPointSelected is the anchor for range selection, and LastTraceSelected is
        /// the trace whose dots the selection belongs to.
        /// </summary>
        int MousePointSelected = 0;
        int FirstPointSelected = 0;
        int LastTraceSelected = 0;

        ProductForm ParentProduct = null;
        PagePlot ParentPlot = null;
        /// <summary>
        /// SelectedPointList holds the dots the user picked by clicking. DisplayPointList is the
        /// copy without duplicates, or all dots after select-all. Drawing, keyboard moves, drags
        /// and deletes all act on DisplayPointList.
        /// </summary>
        List<int> DisplayPointList = null;
        List<int> SelectedPointList = null;

        /// <summary>
        /// Turns on user painting with double buffering so the whole plot is painted in OnPaint
        /// without flicker. DrawWide/DrawHigh are taken from Size here only as initial values,
        /// because OnPaint recomputes them.
        /// </summary>
        public PlotControl(ProductForm MyParentProduct, PagePlot MyParentPlot, string MyVariable)
        {

            this.ParentProduct = MyParentProduct;
            this.ParentPlot = MyParentPlot;

            this.strPlotVariable = MyVariable;

            components = new Container();
            AutoScaleMode = AutoScaleMode.Font;
            SetStyle(ControlStyles.UserPaint |
                     ControlStyles.AllPaintingInWmPaint |
                     ControlStyles.DoubleBuffer, true);
            UpdateStyles();

            InitMouse();

            InitPlots();
            InitPopUpMenu();

            DrawWide = Size.Width;
            DrawHigh = Size.Height;

            OldDataList = new List<PointD>();
            DisplayPointList = new List<int>();
            SelectedPointList = new List<int>();
        }

        /// <summary>
        /// Disposes the components container when disposing is true, then lets the base control
        /// release its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Clearing the recorded size makes the next OnPaint rebuild the background bitmap at the
        /// new size.
        /// </summary>
        protected override void OnSizeChanged(EventArgs e)
        {
            LastWide = 0;
            LastHigh = 0;
            base.OnSizeChanged(e);
        }

        /// <summary>
        /// Forces the cached background to be rebuilt and repaints the control. Call this after
        /// changing the Step window, because Invalidate alone reuses the old grid and labels.
        /// </summary>
        public void RedrawBmp()
        {
            LastWide = 0;
            LastHigh = 0;

            Invalidate(true);
        }

        /// <summary>
        /// Gives every one of the MAX_TRACES slots black and off, then turns on slot 0.
        /// </summary>
        private void InitPlots()
        {
            TraceColor = new Color[MAX_TRACES];
            TraceOn = new bool[MAX_TRACES];

            for (int index = 0; index < MAX_TRACES; index++)
            {
                TraceColor[index] = Color.Black;
                TraceOn[index] = false;
            }

            TraceOn[0] = true;
        }

        /// <summary>
        /// Paints in layers: white clear, cached background bitmap, traces, monitor line, zoom
        /// rectangle. Each later layer draws over the earlier ones.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            Color Mycolor = Color.White;
            e.Graphics.Clear(Mycolor);

            // The scroll bars sit inside this control's area, so their width and height are taken
            // off the drawing size.
            DrawWide = Width - ParentPlot.yScroll.Width;
            DrawHigh = Height - ParentPlot.xScroll.Height;

            // LoadMinMax may reset the Step window, and CalcGrid turns that window into pixel
            // scales. Every mapping call made later in this paint relies on both running first.
            LoadMinMax();
            CalcGrid();

            // The background is rebuilt only when the size differs from the one recorded, or when
            // RedrawBmp or OnSizeChanged cleared that record.
            if (LastWide != DrawWide || LastHigh != DrawHigh)
            {
                try
                {
                    // The old bitmap is disposed only after the new one exists. If creation throws
                    // (for example at zero width or height), bgimg keeps the previous image and
                    // LastWide/LastHigh stay unchanged, so the rebuild is tried again on the next
                    // paint.
                    Bitmap OldImg = bgimg;
                    bgimg = new Bitmap(DrawWide, DrawHigh, e.Graphics);
                    if (OldImg != null)
                        OldImg.Dispose();
                    Graphics gr = Graphics.FromImage(bgimg);
                    gr.Clear(Mycolor);

                    // CalcLangGrid must come before the grid and axis drawing, because those read
                    // the Lang range and steps it sets.
                    CalcLangGrid();
                    DrawLangGrid(gr);
                    DrawLangAxisX(gr);
                    DrawLangAxisY(gr);
                    DrawZeroX(gr);
                    DrawZeroY(gr);
                    DrawRefLines(gr);
                    gr.Dispose();
                    SetScrollBars();

                    LastWide = DrawWide;
                    LastHigh = DrawHigh;
                }
                catch
                {
                }
            }

            // Copies the cached grid, labels and reference lines to the screen at the origin.
            if (bgimg != null) e.Graphics.DrawImage(bgimg, 0, 0);

            // An OverflowException while drawing traces shows a message and ends the process.
            try
            {
                DrawPlots(e);
            }
            catch (System.OverflowException)
            {
                MessageBox.Show("Product/File has incorrect format, please check file and reopen.");
                System.Environment.Exit(0);
                return;
            }
            DrawVertLine(e);   // draws a red line on cut-over plots

            // Width stays 0 while no rubber-band zoom is active, because PlotCtrl_MouseUp resets
            // the rectangle.
            if (ZoomRectangle.Width > 0)
            {
                Pen TmpPen = new Pen(Color.Black);
                e.Graphics.DrawRectangle(TmpPen, ZoomRectangle);
                TmpPen.Dispose();
            }
        }

        #region Private ===> Getting data from ParentProduct

        /// <summary>Looks for a var in the PlotList
        /// </summary>

        public void LoadMinMax()
        {
            // Runs on every paint. If the variable is not found, the previous Raw and Step values
            // are kept.
            PlotVar MyVar = ParentProduct.FindPlotVar(strPlotVariable);

            if (MyVar != null)
            {
                xRawMin = MyVar.get_x_raw_min();
                xRawMax = MyVar.get_x_raw_max();
                yRawMin = MyVar.get_y_raw_min();
                yRawMax = MyVar.get_y_raw_max();

                // While no pan or zoom anchor is set, the visible window follows the full data
                // range. Once an anchor is nonzero, the window set by zoom, pan or the scroll bars
                // is kept.
                if (BeginPanX == 0 && BeginPanY == 0 && BeginZoomX == 0 && BeginZoomY == 0)
                {
                    xStepMin = xRawMin;
                    xStepMax = xRawMax;
                    yStepMin = yRawMin;
                    yStepMax = yRawMax;
                }
            }
        }

        /// <summary>
        /// Works out the pixel extents and the pixels per raw unit. Example: DrawWide 445 gives a
        /// grid from 25 to 425 (400 px); a window of -50..50 then gives xGridStep = 400 / 100 = 4.
        /// </summary>
        private void CalcGrid()
        {
            int GridXDelta = DrawWide - X_GRID_OFFSET_RIGHT - X_GRID_OFFSET_LEFT;
            xGridMin = X_GRID_OFFSET_LEFT;
            xGridMax = GridXDelta + xGridMin;

            int GridYDelta = DrawHigh - Y_GRID_OFFSET_TOP - Y_GRID_OFFSET_BOTTOM;
            // Y extents are measured from the bottom: yGridMin is the bottom margin and yGridMax
            // is DrawHigh minus the top margin. yRawToScreen flips them into screen rows.
            yGridMin = Y_GRID_OFFSET_BOTTOM;
            yGridMax = GridYDelta + yGridMin;

            double CommandDelta = xStepMax - xStepMin;
            double ScaleDelta = yStepMax - yStepMin;
            // An empty window would divide by zero, so a span of 1 is used instead.
            if (CommandDelta == 0) CommandDelta = 1;
            if (ScaleDelta == 0) ScaleDelta = 1;

            xGridStep = GridXDelta / CommandDelta;

            yGridStep = GridYDelta / ScaleDelta;

        }

        /// <summary>
        /// Converts the visible raw window into display units and picks a tick spacing for each
        /// axis. If the variable is not found, the previous values stay.
        /// </summary>
        private void CalcLangGrid()
        {
            PlotVar MyVar = ParentProduct.FindPlotVar(strPlotVariable);

            if (MyVar != null)
            {
                xLangMin = MyVar.RawToDisplayDbl(xStepMin, "X");
                xLangMax = MyVar.RawToDisplayDbl(xStepMax, "X");
                yLangMin = MyVar.RawToDisplayDbl(yStepMin, "Y");
                yLangMax = MyVar.RawToDisplayDbl(yStepMax, "Y");

                xLangStep = LangStepSize(xLangMin, xLangMax);
                yLangStep = LangStepSize(yLangMin, yLangMax);
            }
        }

        /// <summary>
        /// Picks a tick spacing of 1, 2, 5 or 10 times a power of ten, near one tenth of the range.
        /// Examples: a range of 100 gives ScaleFactor 10, so the result is 10; a range of 37 gives
        /// 3.7, so 5; a range of 0.8 is scaled to 8 with Mod10 0.01, so 0.1.
        /// </summary>
        private double LangStepSize(double LangMin, double LangMax)
        {
            double DeltaLang = LangMax - LangMin;
            if (DeltaLang == 0) DeltaLang = 1;

            double ScaleFactor = DeltaLang / 10;
            double Mod10 = 1;

            // These two loops bring ScaleFactor into 1..10 and keep Mod10 as the matching power of
            // ten.
            while (ScaleFactor > 10)
            {
                ScaleFactor = ScaleFactor / 10;
                Mod10 = Mod10 * 10;
            }

            while (ScaleFactor < 1)
            {
                ScaleFactor = ScaleFactor * 10;
                Mod10 = Mod10 / 10;
            }

            if (ScaleFactor <= 1) return 1 * Mod10;
            if (ScaleFactor <= 2) return 2 * Mod10;
            if (ScaleFactor <= 5) return 5 * Mod10;
            return 10 * Mod10;
        }

        #endregion

        /// <summary>
        /// Draws a 2 px dot at every grid crossing, starting from the first tick at or above each
        /// Lang minimum and stepping by the Lang steps until the raw value passes the Step maximum.
        /// </summary>
        private void DrawLangGrid(Graphics g)
        {
            PlotVar MyVar = ParentProduct.FindPlotVar(strPlotVariable);

            if (MyVar != null)
            {
                Pen MyPen = new Pen(Color.Black);

                int TmpRaw, ixPos, iyPos;

                /// <summary> Takes care of rounding off for 1.6 point lang to 1.5, or 3.6 to 3.5 </summary>

                int intReduction = (int)(xLangMin / xLangStep);
                // Starts one step below the truncated multiple and then steps up to the first
                // value at or above the minimum. Example: min 1.6 and step 0.5 give 3 − 1 = 2, so
                // 1.0, then 1.5, then 2.0.
                intReduction--;
                double temp = intReduction * xLangStep;

                while (temp < xLangMin)
                    temp += xLangStep;

                double xPos = temp;


                int yintReduction = (int)(yLangMin / yLangStep);
                yintReduction--;
                double ytemp = yintReduction * yLangStep;

                while (ytemp < yLangMin)
                    ytemp += yLangStep;

                double yPos = ytemp;

                // Outer loop over columns. Each column ends once the converted raw X is greater
                // than xStepMax.
                while (true)
                {
                    TmpRaw = MyVar.DisplayDblToRaw(temp, "X");
                    // The comparison is done in raw units, so the loop depends on DisplayDblToRaw
                    // increasing with its input.
                    if (TmpRaw > xStepMax) break;
                    ixPos = xRawToScreen(TmpRaw) - 1;

                    while (true)
                    {
                        int TmpYRaw = MyVar.DisplayDblToRaw(ytemp, "Y");

                        if (TmpYRaw > yStepMax)
                            break;

                        iyPos = yRawToScreen(TmpYRaw) - 1; ;
                        g.DrawEllipse(MyPen, ixPos, iyPos, 2, 2);

                        ytemp += yLangStep;
                    }

                    temp += xLangStep;
                    // The Y start is restored for each column, so every column covers the same
                    // rows.
                    ytemp = yPos;
                }
                MyPen.Dispose();
            }
        }

        /// <summary>
        /// Draws the X labels under the grid, skipping ticks where labels would overlap. A first
        /// pass finds the worst ratio of label width to tick spacing, and the second pass draws
        /// every (1 + reduction)th tick.
        /// </summary>
        private void DrawLangAxisX(Graphics g)
        {
            double xtemp = 0;
            int TmpRaw = 0;
            string TmpBuffer = "";
            double xpixels;
            double rotatePixels = 0;
            int reduction;
            int TmpStep;

            int zpos, oldScreen = 0;
            PlotVar MyVar = ParentProduct.FindPlotVar(strPlotVariable);

            if (MyVar != null)
            {
                SizeF TmpSize = new SizeF();
             
                SolidBrush TmpBrush = new SolidBrush(Color.Black);
                Point TmpPoint = new Point(0, 0);
                TmpPoint.Y = yRawToScreen(yStepMin) + 7;

                int intReduction = (int)(xLangMin / xLangStep);
                intReduction--;
                double temp = intReduction * xLangStep;
                while (temp < xLangMin)
                    temp += xLangStep;

                /// <summary> Get the largest ratio of label width to label spacing and use it as the reduction. </summary>

                xpixels = temp;
                // Measuring pass: for each pair of neighbouring ticks, label width divided by
                // their pixel distance. The largest ratio is kept in xtemp.
                while (xpixels <= xLangMax)
                {
                    TmpRaw = MyVar.DisplayDblToRaw(xpixels, "X");
                    TmpBuffer = MyVar.DisplayDblToStr(xpixels, "XX");
                    TmpSize = g.MeasureString(TmpBuffer, this.Font);
                    TmpStep = xRawToScreen(TmpRaw);

                    // The first tick has no previous screen position, so no ratio is taken there.
                    // A zero pixel distance is skipped to avoid dividing by zero.
                    if (oldScreen > 0)
                    {

                        zpos = TmpStep - oldScreen;
                        if (zpos != 0)
                        {
                            rotatePixels = TmpSize.Width / zpos;
                        }
                    }

                    if (rotatePixels > xtemp)
                        xtemp = rotatePixels;

                    oldScreen = TmpStep;
                    xpixels += xLangStep;
                }

                // Truncating gives how many ticks to skip after each label. Example: 30 px labels
                // 20 px apart give a ratio of 1.5, so reduction 1 labels every other tick.
                reduction = (int)xtemp;

                // Drawing pass: each label is centred under its tick, 7 px below the grid bottom.
                while (temp <= xLangMax)
                {
                    TmpRaw = MyVar.DisplayDblToRaw(temp, "X");
                    TmpBuffer = MyVar.DisplayDblToStr(temp, "XX");
                    TmpSize = g.MeasureString(TmpBuffer, this.Font);
                    TmpPoint.X = xRawToScreen(TmpRaw) - (int)(TmpSize.Width / 2);
                    TmpPoint.Y = yRawToScreen(yStepMin) + 7;

                    // If the label would extend past DrawHigh, it is moved up by the amount of
                    // overflow so it stays visible.
                    double ztemp = TmpPoint.Y + TmpSize.Height - DrawHigh;

                    if (ztemp > 0)
                    {
                        TmpPoint.Y -= (int)ztemp;
                    }

                    g.DrawString(TmpBuffer, this.Font, TmpBrush, TmpPoint);
                    temp += xLangStep;
                    // Advances one step plus reduction steps. With reduction 0 every tick is
                    // labelled.
                    temp += (reduction * xLangStep);
                }
                TmpBrush.Dispose();
            }
        }

        /// <summary>
        /// Draws the Y labels right-aligned in the left margin, one at each Y tick from the first
        /// multiple at or above yLangMin up to yLangMax.
        /// </summary>
        private void DrawLangAxisY(Graphics g) // Doesn't need special strings
        {
            PlotVar MyVar = ParentProduct.FindPlotVar(strPlotVariable);

            if (MyVar != null)
            {
                SizeF TmpSize = new SizeF();
                TmpSize = g.MeasureString("123", this.Font);

                /// <summary> Y axis is low in middle of column to center it. </summary>

                int Ydiv = (int)(TmpSize.Height / 2);  // this.Font.Height, works with fonts like Segoe

                // Ydiv, half the height of a sample string, is subtracted from each label's top so
                // the text is centred on its tick row.
                SolidBrush TmpBrush = new SolidBrush(Color.Black);
                Point TmpPoint = new Point(0, 0);

                /// <summary> Takes care of rounding off for 1.6 point lang to 1.5, or 3.6 to 3.5 </summary>

                int intReduction = (int)(yLangMin / yLangStep);
                // Same start-at-a-multiple rule as the X axis: one step below the truncated
                // quotient, then step up to the first value at or above the minimum.
                intReduction--;
                double temp = intReduction * yLangStep;
                while (temp < yLangMin)
                    temp += yLangStep;

                /// <summary> yPos needs to be a multiple of yLangStep.</summary>

                double yPos = temp;

                while (yPos <= yLangMax)
                {
                    int TmpRaw = MyVar.DisplayDblToRaw(yPos, "Y");
                    TmpPoint.Y = yRawToScreen(TmpRaw) - Ydiv;
                    string TmpBuffer = MyVar.DisplayDblToStr(yPos, "Y");
                    TmpSize = g.MeasureString(TmpBuffer, this.Font);
                    // The label ends 2 px left of the grid. Text wider than the margin is clamped
                    // at x 0 and can then run into the grid.
                    TmpPoint.X = X_GRID_OFFSET_LEFT - (int)TmpSize.Width - 2;

                    if (TmpPoint.X < 0)
                        TmpPoint.X = 0;

                    g.DrawString(TmpBuffer, this.Font, TmpBrush, TmpPoint);
                    yPos += yLangStep;
                }
                TmpBrush.Dispose();

            }

        }

        /// <summary>
        /// Draws the blue horizontal line at raw Y 0 across the visible X range, but only when 0
        /// lies inside the visible Y window.
        /// </summary>
        private void DrawZeroX(Graphics g)
        {
            if (yStepMin <= 0 && yStepMax >= 0)
            {
                Pen TempPen = new Pen(Color.Blue);
                TempPen.Width = 1;

                int ix1 = xRawToScreen(xStepMin);
                int ix2 = xRawToScreen(xStepMax);

                int zeroY = yRawToScreen(0);
                g.DrawLine(TempPen, ix1, zeroY, ix2, zeroY);
                TempPen.Dispose();
            }
        }

        /// <summary>
        /// Draws the blue vertical line at raw X 0 over the visible Y range, but only when 0 lies
        /// inside the visible X window.
        /// </summary>
        private void DrawZeroY(Graphics g)
        {
            if (xStepMin <= 0 && xStepMax >= 0)
            {
                Pen TempPen = new Pen(Color.Blue);
                TempPen.Width = 1;

                int iy1 = yRawToScreen(yStepMin);
                int iy2 = yRawToScreen(yStepMax);

                int zeroX = xRawToScreen(0);
                g.DrawLine(TempPen, zeroX, iy1, zeroX, iy2);
                TempPen.Dispose();
            }
        }

        /// <summary>
        /// Inverse of xRawToScreen, with the pixel clamped to the grid first, so points in the
        /// margins map to the window edges. Example: xGridStep 4 and xStepMin -50 map pixel 225 to
        /// (225 − 25) / 4 − 50 = 0.
        /// </summary>
        public double xScreenToRaw(int xPoint) // Maps x from screen to current XRange
        {
            int TmpPoint = xPoint;

            if (TmpPoint < xGridMin)
                TmpPoint = xGridMin;

            if (TmpPoint > xGridMax + 1)
                TmpPoint = xGridMax + 1;

            // A zero scale is replaced by 1 in the field itself, which also changes later
            // xRawToScreen results until CalcGrid runs again.
            if (xGridStep == 0)
                xGridStep = 1;

            // The subtraction is integer, but dividing by the double step gives a fractional raw
            // value.
            double TmpCommand = (TmpPoint - X_GRID_OFFSET_LEFT) / xGridStep + xStepMin;

            return TmpCommand;
        }

        /// <summary>
        /// Flips the screen row into a distance from the bottom, clamps it to the grid, and inverts
        /// yRawToScreen. A zero yGridStep returns 0.
        /// </summary>
        public double yScreenToRaw(int yPoint) // Maps y from screen to current YRange
        {
            double TmpScale = 0;
            int TmpPoint = yPoint;
            TmpPoint = DrawHigh - TmpPoint;

            if (TmpPoint < yGridMin)
                TmpPoint = yGridMin;

            if (TmpPoint > yGridMax)
                TmpPoint = yGridMax;

            if (yGridStep != 0)
                TmpScale = (TmpPoint - Y_GRID_OFFSET_BOTTOM) / yGridStep + yStepMin;

            return TmpScale;
        }

        /// <summary>
        /// Raw X to a pixel column, truncated toward zero. Example: xGridStep 4, xStepMin -50, raw
        /// 0 gives 200 + 25 = 225.
        /// </summary>
        int xRawToScreen(double xSteps) // Maps x from current XRange to screen
        {
            int xDelta = (int)(xGridStep * (xSteps - xStepMin));
            xDelta += X_GRID_OFFSET_LEFT;
            return xDelta;
        }

        /// <summary>
        /// Same mapping as xRawToScreen but without rounding, for callers that need sub-pixel
        /// positions.
        /// </summary>
        double XStepToScreenPoint(double xSteps) // Maps x from current XRange to screen
        {
            double xDelta = xGridStep * (xSteps - xStepMin);
            xDelta += X_GRID_OFFSET_LEFT;
            return xDelta;
        }

        /// <summary>
        /// Raw Y to a screen row, counted from the top. Example: DrawHigh 235, yGridStep 2,
        /// yStepMin -50: raw 0 gives 235 − (100 + 25) = 110, yStepMin gives 210 and yStepMax gives
        /// 10.
        /// </summary>
        public int yRawToScreen(double ySteps) // Maps y from current YRange to screen
        {
            int yDelta = (int)(yGridStep * (ySteps - yStepMin));
            yDelta += Y_GRID_OFFSET_BOTTOM;
            yDelta = DrawHigh - yDelta;
            return yDelta;
        }

        /// <summary>
        /// While the product is connected, draws a red vertical line across the grid at the current
        /// value of the monitor variable named by ParentPlot.strMonX.
        /// </summary>
        private void DrawVertLine(PaintEventArgs e)
        {
            if (ParentProduct.ProductConnected)
            {
                MonitorVar MyVar = ParentProduct.FindMonitorVar(ParentPlot.strMonX);

                if (MyVar != null)
                {
                    double MonData = MyVar.get_display_dbl();
                    PlotVar MyPlotVar = ParentPlot.GetPlotVar();
                    if (ParentPlot != null && MyPlotVar != null)
                    {
                        // The monitored value is in display units, so it is turned into a
                        // fractional raw X before mapping to a column.
                        double TmpRaw = MyPlotVar.DisplayDblToRawDbl(MonData, "X");
                        int ixPos = xRawToScreen(TmpRaw);

                        Pen TmpPen = new Pen(Color.Red);
                        // Runs from the grid bottom (DrawHigh minus the bottom margin) to the grid
                        // top (DrawHigh − yGridMax).
                        e.Graphics.DrawLine(TmpPen, ixPos, DrawHigh - Y_GRID_OFFSET_BOTTOM, ixPos, DrawHigh - yGridMax);
                        TmpPen.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Draws each reference line as a red vertical with its text stacked word by word above it.
        /// When a label would overlap its neighbour in list order, "::" is drawn for each word
        /// instead.
        /// </summary>
        private void DrawRefLines(Graphics g)
        {
            if (ParentPlot != null)
            {
                PlotVar MyPlotVar = ParentPlot.GetPlotVar();
                if (MyPlotVar != null)
                {
                    if (MyPlotVar.RefLineList != null)
                    {
                        // First pass: the horizontal extent of each label. All its words are
                        // centred on the line, so the extent is the widest word's span.
                        List<float> BeginXPosList = new List<float>();
                        List<float> EndXPosList = new List<float>();

                        Font TextFont = new Font(this.Font.FontFamily, 8f, FontStyle.Bold, this.Font.Unit);
                        Brush TextBrush = new SolidBrush(Color.Black);
                        Pen RefPen = new Pen(Color.Red);

                        /// <summary> Precalculate Begin and End Text Positions </summary>

                        foreach (RefLineData DataRec in MyPlotVar.RefLineList)
                        {
                            int ScreenXPos = xRawToScreen(DataRec.rawValue);
                            string[] Lines = DataRec.strText.Split(' ');

                            float MinX = 1000000;
                            float MaxX = 0;

                            foreach (string Line in Lines)
                            {
                                SizeF LineSize = g.MeasureString(Line, TextFont);
                                float BeginX = ScreenXPos - LineSize.Width / 2;
                                if (MinX > BeginX) MinX = BeginX;
                                float EndX = BeginX + LineSize.Width;
                                if (MaxX < EndX) MaxX = EndX;
                            }
                            BeginXPosList.Add(MinX);
                            EndXPosList.Add(MaxX);
                        }

                        // Second pass: a label is written out only if it starts after the previous
                        // label ends and ends before the next label starts. Only list neighbours
                        // are compared, not neighbours by screen position.
                        int RefIndex = 0;
                        foreach (RefLineData DataRec in MyPlotVar.RefLineList)
                        {
                            float EndLinePos = 0;
                            float BeginLinePos = 1000000;

                            // The first and last labels have no neighbour on one side, so 0 and
                            // 1000000 stand in as limits that always pass.
                            if (RefIndex > 0)
                                EndLinePos = EndXPosList[RefIndex - 1];
                            if (RefIndex < BeginXPosList.Count - 1)
                                BeginLinePos = BeginXPosList[RefIndex + 1];

                            int ScreenXPos = xRawToScreen(DataRec.rawValue);
                            string[] Lines = DataRec.strText.Split(' ');

                            float ypos = 0;
                            foreach (string Line in Lines)
                            {
                                string TempText = "::";
                                // The test is the same for every word of a label, so a label is
                                // either written in full or shown entirely as "::".
                                if (EndLinePos < BeginXPosList[RefIndex] && BeginLinePos > EndXPosList[RefIndex])
                                    TempText = Line;

                                SizeF LineSize = g.MeasureString(TempText, TextFont);

                                float xpos = ScreenXPos - LineSize.Width / 2;
                                ypos = ypos + LineSize.Height;

                                g.DrawString(TempText, TextFont, TextBrush, xpos, ypos);
                            }
                            // The line starts at the grid bottom and ends 5 px below the last text
                            // row, measured from the grid's top margin.
                            ypos = ypos + 5;
                            g.DrawLine(RefPen, ScreenXPos, DrawHigh - Y_GRID_OFFSET_BOTTOM, ScreenXPos, ypos + DrawHigh - yGridMax);
                            RefIndex++;
                        }
                        TextBrush.Dispose();
                        RefPen.Dispose();
                        TextFont.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Draws every trace marked View that has trace data. The trace whose number equals
        /// MyVar.TraceSelected is drawn bold with its dots.
        /// </summary>
        private void DrawPlots(PaintEventArgs e)
        {
            PlotVar MyVar = ParentProduct.FindPlotVar(strPlotVariable);

            if (MyVar != null)
            {
                int maxplots = ParentPlot.PlotTraceList.Count;

                for (int i = 0; i < maxplots; i++)
                {
                    if (ParentPlot.PlotTraceList[i].View == true)
                    {
                        TraceVar MyTraceVar = ParentPlot.PlotTraceList[i].GetTraceVar();

                        if (MyTraceVar != null)
                        {
                            bool TraceSelected = MyVar.TraceSelected == ParentPlot.PlotTraceList[i]._TraceNumber;

                            // When the selected trace changes, the dot selection is cleared once,
                            // because point indices of the old trace mean nothing on the new one.
                            if (TraceSelected && MyVar.TraceSelected != LastTraceSelected)
                            {
                                UnSelectAllDots();
                                LastTraceSelected = MyVar.TraceSelected;
                            }

                            DrawTrace(e, MyTraceVar, TraceSelected);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Draws a trace as connected segments. The first segment starts at xRawMin, level with the
        /// first point, and a level segment after the last point reaches xStepMax when that lies
        /// further right. Dots are drawn only on the bold trace.
        /// </summary>
        private void DrawTrace(PaintEventArgs e, TraceVar MyTraceVar, bool BoldTrace)
        {
            if (MyTraceVar == null)
                return;

            List<ColorDataPoint> PointList = MyTraceVar.get_point_list();

            if (PointList == null)
                return;

            Color DrawColor = MyTraceVar.get_trace_color();
            SolidBrush TraceBrush = new SolidBrush(DrawColor);
            SolidBrush TmpBrush = new SolidBrush(Color.Red);
            Pen TmpPen = new Pen(DrawColor);
            TmpPen.Width = 1;

            // The selected trace is drawn with a 2 px pen.
            if (BoldTrace)
                TmpPen.Width = 2;

            int ixPosOld = 0;
            int ixPos = 0;
            int iyPosOld = 0;
            int iyPos = 0;

            int TmpCounter = 1;
            foreach (ColorDataPoint PointD in PointList)
            {
                // TmpCounter is the 1-based point index, matching the index scheme of the
                // selection lists.
                if (TmpCounter == 1)
                {
                    ixPosOld = xRawToScreen(xRawMin);
                    iyPosOld = yRawToScreen(PointD.yRaw);
                }

                ixPos = xRawToScreen(PointD.xRaw);
                iyPos = yRawToScreen(PointD.yRaw);

                if (BoldTrace)
                {
                    // change color of selected dot
                    if (DisplayPointList.Contains(TmpCounter))
                    {
                        // Selected dots are red with a half-size of 6 px. The dot under the last
                        // press also gets its coordinates printed; other dots get a 3 px dot in
                        // the trace colour.
                        DrawDot(e, ixPos, iyPos, TmpBrush, 6);
                        if (TmpCounter == MousePointSelected)
                        {
                            ShowDotText(e, PointD.xRaw, PointD.yRaw, ixPos, iyPos, TraceBrush);
                        }

                    }
                    else
                        DrawDot(e, ixPos, iyPos, TraceBrush, 3);
                }

                e.Graphics.DrawLine(TmpPen, ixPosOld, iyPosOld, ixPos, iyPos);


                ixPosOld = ixPos;
                iyPosOld = iyPos;
                TmpCounter++;
            }

            // The closing segment is only drawn when the visible right edge lies right of the last
            // point.
            int iOld = ixPos;

            ixPos = xRawToScreen(xStepMax);
            if (ixPos > iOld)
                e.Graphics.DrawLine(TmpPen, ixPosOld, iyPosOld, ixPos, iyPosOld);

            TmpPen.Dispose();
            TraceBrush.Dispose();
            TmpBrush.Dispose();
        }

        /// <summary>
        /// Writes the X and Y display values of a dot next to it, shifting the text 30 px left past
        /// the horizontal middle and 25 px up past yMid (otherwise 5 px down) to keep it inside the
        /// plot.
        /// </summary>
        void ShowDotText(PaintEventArgs e, double xData, double yData, double xpos, double ypos, SolidBrush MyBrush)
        {
            PlotVar MyVar = ParentProduct.FindPlotVar(strPlotVariable);
            if (MyVar != null)
            {
                string MyStr = MyVar.RawToDisplayStr(xData, "XX") + ",  " + MyVar.RawToDisplayStr(yData, "Y");

                // yMid is computed from the bottom-up grid values but compared with the top-down
                // screen ypos.
                int xMid = (xGridMax - xGridMin) / 2 + xGridMin;
                int yMid = (yGridMax - yGridMin) / 2 + yGridMin;

                if (xpos > xMid)
                    xpos = xpos - 30;
                else
                    xpos = xpos + 0;

                if (ypos > yMid)
                    ypos = ypos - 25;
                else
                    ypos = ypos + 5;

                e.Graphics.DrawString(MyStr, this.Font, MyBrush, (float)xpos, (float)ypos);
            }
        }

        /// <summary>
        /// Fills a circle of diameter 2 × HalfDot centred on the given pixel.
        /// </summary>
        private void DrawDot(PaintEventArgs e, int xpos, int ypos, SolidBrush MyBrush, int HalfDot)
        {
            Rectangle MyRect = new Rectangle();

            MyRect.Width = 2 * HalfDot;
            MyRect.Height = 2 * HalfDot;

            MyRect.X = xpos - HalfDot;
            MyRect.Y = ypos - HalfDot;

            e.Graphics.FillEllipse(MyBrush, MyRect);
        }

        /// <summary>
        /// Finds the dot under a click on the selected trace, giving a 1-based index or 0. The hit
        /// box starts at ±20 px and shrinks by 2 px while more than one dot falls inside it.
        /// </summary>
        private int GetSelectedPoint(int XClk, int YClk)
        {
            int MyPointSelected = 0;
            int TmpPointSelected = 0;

            // The right margin value (20) is used as the starting half-size of the hit box.
            int HalfDot = X_GRID_OFFSET_RIGHT;
            PlotVar MyVar = ParentProduct.FindPlotVar(strPlotVariable);
            if (MyVar != null)
            {
                List<ColorDataPoint> PointList = MyVar.get_point_list(MyVar.TraceSelected);
                if (PointList != null)
                {
                    do /* Get closest dot */
                    {
                        int TmpCounter = 1;
                        TmpPointSelected = 0;
                        foreach (ColorDataPoint PointD in PointList)
                        {
                            int ixPos = xRawToScreen(PointD.xRaw);
                            int iyPos = yRawToScreen(PointD.yRaw);

                            // When several dots match in one pass, the last one in list order is
                            // kept.
                            if (Math.Abs(XClk - ixPos) < HalfDot && Math.Abs(YClk - iyPos) < HalfDot)
                            {
                                MyPointSelected = TmpCounter;   // Find closest dot of all dots in window
                                TmpPointSelected++;             // Get number of close dots
                            }
                            TmpCounter++;
                        }
                        // If a smaller box holds no dots, the loop stops and the index from the
                        // previous larger box stays. Example: two dots match at ±10 and none at
                        // ±8, so the later of the two is returned.
                        HalfDot = HalfDot - 2;
                    } while (HalfDot >= 2 && TmpPointSelected > 1);
                }
            }
            return MyPointSelected;
        }

        /// <summary>
        /// Restores the default cursor on key release, since Hand or NoMove2D cursors may have been
        /// set by dragging or panning.
        /// </summary>
        protected override void OnKeyUp(KeyEventArgs e) // Comparing keys
        {
            Cursor.Current = Cursors.Default;
            base.OnKeyUp(e);
        }

        /// <summary>
        /// Handles keys before normal focus handling. Escape clears zoom and selection. With dots
        /// selected, the arrows, Delete and Tab edit points; otherwise Ctrl+arrows zoom and plain
        /// arrows pan.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            const int WM_KEYDOWN = 0x0100;
            const int WM_SYSKEYDOWN = 0x0104;

            if (msg.Msg == WM_KEYDOWN || msg.Msg == WM_SYSKEYDOWN)
            {
                bool ctrlKey = (keyData & Keys.Modifiers) == Keys.Control;

                // keyData also holds the modifier bits, so only Escape without Ctrl, Shift or Alt
                // matches here.
                if (keyData.Equals(Keys.Escape))
                {
                    ZoomOff();
                    UnSelectAllDots();
                    Invalidate(true);
                    return true;
                }

                // The order matters: a selection takes arrow keys before zoom or pan, so
                // Ctrl+arrows do not zoom while dots are selected.
                if (DisplayPointList.Count > 0)
                {
                    if (KeyBoardMoveData(keyData))
                        return true;
                }
                else if (ctrlKey)
                {
                    if (KeyBoardZoom(keyData))
                        return true;
                }
                else if (KeyBoardPan(keyData))
                    return true;

            }

            // Keys not handled, such as Tab with no selection, go on to the base class.
            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// Up and Right zoom in by 25 %; Down and Left zoom out by 42 %, both around the last
        /// BeginZoomX/Y point.
        /// </summary>
        bool KeyBoardZoom(Keys keyData)
        {
            Keys code = keyData & Keys.KeyCode; 
            if (code.Equals(Keys.Up))
            {
                PlotZoomIn();
                return true;
            }

            if (code.Equals(Keys.Down))
            {
                PlotZoomOut();
                return true;
            }

            if (code.Equals(Keys.Right))
            {
                PlotZoomIn();
                return true;
            }
            if (code.Equals(Keys.Left))
            {
                PlotZoomOut();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Shifts the visible window by a quarter of its span. Up and Right move toward higher
        /// values; DeltaPan clamps the shift at the data edges.
        /// </summary>
        bool KeyBoardPan(Keys keyData)
        {
            Keys code = keyData & Keys.KeyCode; 
            if (code.Equals(Keys.Up))
            {
                PecentPan(0, 25);
                return true;
            }

            if (code.Equals(Keys.Down))
            {
                PecentPan(0, -25);
                return true;
            }

            if (code.Equals(Keys.Right))
            {
                PecentPan(25, 0);
                return true;
            }
            if (code.Equals(Keys.Left))
            {
                PecentPan(-25, 0);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Edits the selected dots from the keyboard while editing is enabled. Arrows move them one
        /// raw step, Shift+Up/Down move the whole trace, and Delete removes the first dot in
        /// DisplayPointList. Tab and Shift+Tab move the selection to the next or previous dot,
        /// whether or not editing is enabled.
        /// </summary>
        bool KeyBoardMoveData(Keys keyData)
        {
            // The equality test means Shift together with Ctrl or Alt counts as no Shift.
            bool ShiftKey = (keyData & Keys.Modifiers) == Keys.Shift;

            PlotVar MyVar = ParentProduct.FindPlotVar(strPlotVariable);
            if (MyVar != null)
            {
                var traceList = MyVar.get_point_list(MyVar.TraceSelected);
                var count = traceList.Count;

                if (ParentProduct.EditEnabled())
                {
                    // One step in raw units for each axis, taken from the variable.
                    double x = MyVar.get_raw_step("X");
                    double y = MyVar.get_raw_step("Y");
                    int max = ParentPlot.GetMaxPoints();
                    int min = ParentPlot.GetMinPoints();
                    Keys code = keyData & Keys.KeyCode;

                    if (code.Equals(Keys.Up))
                    {
                        if (ShiftKey)
                        {
                            // With Shift the trace offset moves by ±1 through MoveTraceWithUndo,
                            // instead of moving only the selected points.
                            MyVar.MoveTraceWithUndo(MyVar.TraceSelected, 1);
                        }       
                        else
                        {
                            MyVar.MovePointsWithUndo(MyVar.TraceSelected, DisplayPointList, 0, y, xRawMin, xRawMax, yRawMin, yRawMax, max);
                        }
                        PlotDataChange = true;
                        Invalidate();
                        return true;
                    }
                    
                    if (code.Equals(Keys.Down))
                    {
                        if (ShiftKey)
                        {
                            MyVar.MoveTraceWithUndo(MyVar.TraceSelected, -1);
                        }       
                        else
                        {
                            MyVar.MovePointsWithUndo(MyVar.TraceSelected, DisplayPointList, 0, -y, xRawMin, xRawMax, yRawMin, yRawMax, max);
                        }
                        PlotDataChange = true;
                        Invalidate(true);
                        return true;
                    }


                    if (code.Equals(Keys.Right))
                    {
                        MyVar.MovePointsWithUndo(MyVar.TraceSelected, DisplayPointList, x, 0, xRawMin, xRawMax, yRawMin, yRawMax, max);
                        PlotDataChange = true;
                        Invalidate(true);
                        return true;
                    }

                    if (code.Equals(Keys.Left))
                    {
                        MyVar.MovePointsWithUndo(MyVar.TraceSelected, DisplayPointList, -x, 0, xRawMin, xRawMax, yRawMin, yRawMax, max);
                        PlotDataChange = true;
                        Invalidate(true);
                        return true;
                    }

                    // Delete matches only without modifiers, and only while the trace has more
                    // than GetMinPoints points. Only one dot is removed per key press.
                    if (keyData.Equals(Keys.Delete))
                    {
                        if (count > min && DisplayPointList.Count > 0)
                        {
                            MyVar.RemoveDataPoint(MyVar.TraceSelected, DisplayPointList[0]);
                            PlotDataChange = true;
                            Invalidate(true);
                            return true;
                        }
                    }

                }

                // Tab starts from the first selected dot and wraps within 1..count. Example: count
                // 5 and dot 5 selected gives 1; Shift+Tab on dot 1 gives 5.
                var keycode = keyData & Keys.KeyCode;
                if (keycode == Keys.Tab)
                {
                    if (DisplayPointList.Count > 0)
                        MousePointSelected = DisplayPointList[0];

                    if (ShiftKey)
                    {
                        MousePointSelected--;
                        if (MousePointSelected < 1)
                            MousePointSelected = count;
                    }
                    else
                    {
                        MousePointSelected++;
                        if (MousePointSelected > count)
                            MousePointSelected = 1;
                    }
                    DisplayPointList.Clear();
                    DisplayPointList.Add(MousePointSelected);
                    Invalidate(true);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Builds the context menu once. Add Dot, Del Dot and Paste Trace start disabled;
        /// RightMouseDown sets them each time before the menu is shown.
        /// </summary>
        private void InitPopUpMenu()
        {
            PopUpMenu = new ContextMenuStrip();
            // Assigning ContextMenuStrip lets the control also open the menu on its own, in
            // addition to the PopUpMenu.Show call in RightMouseDown.
            ContextMenuStrip = PopUpMenu;
            AddDotMenuItem = new ToolStripMenuItem();
            DelDotMenuItem = new ToolStripMenuItem();
            PasteMenuItem = new ToolStripMenuItem();
            CopyMenuItem = new ToolStripMenuItem();
            ZoomPanMenuItem = new ToolStripMenuItem();
            ZoomInMenuItem = new ToolStripMenuItem();
            ZoomOutMenuItem = new ToolStripMenuItem();
            ZoomOffMenuItem = new ToolStripMenuItem();

            PopUpMenu.Items.AddRange(new ToolStripItem[] 
            { 
                AddDotMenuItem, DelDotMenuItem, CopyMenuItem, PasteMenuItem, ZoomPanMenuItem, ZoomInMenuItem, 
                ZoomOutMenuItem, ZoomOffMenuItem 
            } );

            PopUpMenu.Name = "PopUpMenu";

            AddDotMenuItem.Name = "AddDotMenuItem";
            AddDotMenuItem.Text = "Add Dot";
            AddDotMenuItem.Enabled = false;
            AddDotMenuItem.Click += new System.EventHandler(AddDotMenuItem_Click);

            DelDotMenuItem.Name = "DelDotMenuItem";
            DelDotMenuItem.Text = "Del Dot";
            DelDotMenuItem.Enabled = false;
            DelDotMenuItem.Click += new System.EventHandler(DelDotMenuItem_Click);

            CopyMenuItem.Name = "CopyMenuItem";
            CopyMenuItem.Text = "Copy Trace";
            CopyMenuItem.Enabled = true;
            CopyMenuItem.Click += new System.EventHandler(CopyMenuItem_Click);

            PasteMenuItem.Name = "PasteMenuItem";
            PasteMenuItem.Text = "Paste Trace";
            PasteMenuItem.Enabled = false;
            PasteMenuItem.Click += new System.EventHandler(PasteMenuItem_Click);

            ZoomPanMenuItem.Name = "ZoomPanMenuItem";
            ZoomPanMenuItem.Text = "Zoom Pan";
            ZoomPanMenuItem.Enabled = true;
            ZoomPanMenuItem.Click += new System.EventHandler(ZoomPanMenuItem_Click);

            ZoomInMenuItem.Name = "ZoomInMenuItem";
            ZoomInMenuItem.Text = "Zoom In";
            ZoomInMenuItem.Enabled = true;
            ZoomInMenuItem.Click += new System.EventHandler(ZoomInMenuItem_Click);

            ZoomOutMenuItem.Name = "ZoomOutMenuItem";
            ZoomOutMenuItem.Text = "Zoom Out";
            ZoomOutMenuItem.Enabled = true;
            ZoomOutMenuItem.Click += new System.EventHandler(ZoomOutMenuItem_Click);

            ZoomOffMenuItem.Name = "ZoomOffMenuItem";
            ZoomOffMenuItem.Text = "Zoom Off";
            ZoomOffMenuItem.Enabled = true;
            ZoomOffMenuItem.Click += new System.EventHandler(ZoomOffMenuItem_Click);
        }


        /// <summary>
        /// Passes copying of the trace to the parent page.
        /// </summary>
        private void CopyMenuItem_Click(object sender, EventArgs e)
        {
            ParentPlot.CopyTrace();
        }

        /// <summary>
        /// Pastes a trace through the parent page, but only while editing is enabled.
        /// </summary>
        private void PasteMenuItem_Click(object sender, EventArgs e)
        {
            if (ParentProduct.EditEnabled())
            {
                ParentPlot.PastePlotTrace();
            }

        }

        /// <summary>
        /// Adds a point at the last mouse-press position, converted to raw values and clamped to
        /// the full data range, through the variable's undo-aware add.
        /// </summary>
        private void AddDotMenuItem_Click(object sender, EventArgs e)
        {
            if (ParentProduct.EditEnabled())
            {

                PlotVar MyVar = ParentProduct.FindPlotVar(strPlotVariable);

                if (MyVar != null)
                {
                    int count = MyVar.GetPointCount(MyVar.TraceSelected);
                    // CalcGrid is run again so the pixel mapping matches the current size and
                    // window before the press position is converted.
                    CalcGrid();

                    double xPox = xScreenToRaw(xMouse);
                    double yPos = yScreenToRaw(yMouse);

                    // Points outside the grid are clamped to the data limits.
                    if (yPos > yRawMax) yPos = yRawMax;
                    if (yPos < yRawMin) yPos = yRawMin;
                    if (xPox > xRawMax) xPox = xRawMax;
                    if (xPox < xRawMin) xPox = xRawMin;

                    double OldXDot = xPox;
                    double NewXDot = xPox;

                    if (xPox <= OldXDot) xPox = OldXDot;
                    if (xPox >= NewXDot) xPox = NewXDot;

                    if (xPox >= OldXDot && xPox <= NewXDot)
                    {
                        // The point goes to the PlotVar's own add method, which decides where it
                        // belongs in the trace.
                        MyVar.AddPointWithUndo(new PointD(xPox, yPos));
                        Invalidate(true);
                        PlotDataChange = true;
                    }
                }
            }
        }

        /// <summary>
        /// Deletes the selected dots, or if none are selected, the dot under the last mouse press.
        /// </summary>
        private void DelDotMenuItem_Click(object sender, EventArgs e)
        {
            if (ParentProduct.EditEnabled())
            {
                if (DisplayPointList.Count > 0)
                {
                    // Deleting from the highest index down keeps the lower indices still to be
                    // removed valid as points shift.
                    DisplayPointList.Sort();
                    DisplayPointList.Reverse();
                    foreach (int DotIndex in DisplayPointList)
                    {
                        PlotVar MyVar = ParentProduct.FindPlotVar(strPlotVariable);
                        if (MyVar != null)
                        {
                            int PointCount = MyVar.GetPointCount(MyVar.TraceSelected);
                            // Deletion stops once the trace is down to one point or to the page's
                            // minimum, so the remaining selected dots stay.
                            if (PointCount <= 1 || PointCount <= ParentPlot.GetMinPoints())
                                break;
                        }
                        DeleteDot(DotIndex);
                    }
                    DisplayPointList.Clear();
                }
                else
                {
                    // Nothing is selected, so the dot under the press is found again with the hit
                    // test.
                    MousePointSelected = GetSelectedPoint(xMouse, yMouse);
                    DeleteDot(MousePointSelected);
                    MousePointSelected = 0;
                }
            }
        }

        /// <summary>
        /// Removes one point by 1-based index from the selected trace and marks the data as
        /// changed.
        /// </summary>
        public void DeleteDot(int PointSel)
        {
            PlotVar MyVar = ParentProduct.FindPlotVar(strPlotVariable);

            if (MyVar != null)
            {
                MyVar.RemoveDataPoint(MyVar.TraceSelected, PointSel);
                Invalidate(true);
                PlotDataChange = true;
            }
        }

        public void ZoomInMenuItem_Click(object sender, EventArgs e)
        {
            PlotZoomIn();
        }

        public void ZoomOutMenuItem_Click(object sender, EventArgs e)
        {
            PlotZoomOut();
        }

        public void ZoomOffMenuItem_Click(object sender, EventArgs e)
        {
            ZoomOff();
        }

        /// <summary>
        /// Turns on pan mode from the menu. The next mouse move pans from the BeginPanX/Y point
        /// that RightMouseDown recorded.
        /// </summary>
        public void ZoomPanMenuItem_Click(object sender, EventArgs e)
        {
            DragPanActive = true;
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Hand;
        }

        /// <summary>
        /// Clearing all four anchors makes the next LoadMinMax reset the visible window to the full
        /// data range.
        /// </summary>
        public void ZoomOff()
        {
            BeginPanX = 0;
            BeginPanY = 0;
            BeginZoomX = 0;
            BeginZoomY = 0;

            RedrawBmp();
        }

        /// <summary>
        /// Zooms in by cutting 25 % of the distance between the focus and each window edge.
        /// </summary>
        void PlotZoomIn()
        {
            ZoomWheel(25);
        }

        /// <summary>
        /// Zooms out by widening each side by 42 % of its distance to the focus, clamped at the
        /// data range. A 25 % zoom-in followed by a 42 % zoom-out gives 0.75 × 1.42 = 1.065 times
        /// the original span.
        /// </summary>
        void PlotZoomOut()
        {
            ZoomWheel(-42);
        }

        /// <summary>
        /// Scales the window around the point at BeginZoomX/Y so that point keeps its relative
        /// position. Positive ZoomDelta shrinks the window and negative widens it, in percent.
        /// </summary>
        void ZoomWheel(int ZoomDelta)
        {
            if (ZoomDelta == 0)
                return;

            // The focus is converted with the current window before any change.
            double FocusX = xScreenToRaw(BeginZoomX);
            double FocusY = yScreenToRaw(BeginZoomY);

            double xDataRange = xStepMax - xStepMin;
            double yDataRange = yStepMax - yStepMin;

            /// <summary> If ZoomDelta = 25, factor = .25 </summary>

            /// <summary> Xmin + (FocusX - xStepMin ) * factor = 0,  xMax + (xStepMax - FocusX) * factor </summary>

            double xDeltaMin = (FocusX - xStepMin) * ZoomDelta / 100.0;
            // Example: window -50..50, focus 10, delta 25. The left side shrinks by 60 × 0.25 = 15
            // to -35, the right by 40 × 0.25 = 10 to 40, and 10 still sits at 60 % of the span.
            double xMyStepMin = xStepMin + xDeltaMin;

            double xDeltaMax = (xStepMax - FocusX) * ZoomDelta / 100.0;
            double xMyStepMax = xStepMax - xDeltaMax;

            double yDeltaMin = (FocusY - yStepMin) * ZoomDelta / 100.0;
            double yMyStepMin = yStepMin + yDeltaMin;

            double yDeltaMax = (yStepMax - FocusY) * ZoomDelta / 100.0;
            double yMyStepMax = yStepMax - yDeltaMax;

            // The new window never extends past the full data range.
            if (xMyStepMin <= xRawMin) xMyStepMin = xRawMin;
            if (xMyStepMax >= xRawMax) xMyStepMax = xRawMax;
            if (yMyStepMin <= yRawMin) yMyStepMin = yRawMin;
            if (yMyStepMax >= yRawMax) yMyStepMax = yRawMax;

            // The zoom is ignored unless both spans stay above 10 raw units, which sets the
            // deepest possible zoom.
            if (xMyStepMax - xMyStepMin > 10 &&
                yMyStepMax - yMyStepMin > 10)
            {
                ShowRawDataZoom(xMyStepMin, yMyStepMin, xMyStepMax, yMyStepMax);
            }
        }

        /// <summary>
        /// Turns a dragged rectangle into a zoom window. Corners are sorted first, and the drag
        /// must exceed 1/16 of the control's width and height; smaller drags only repaint.
        /// </summary>
        private void ShowScreenPosZoom(int MyStartX, int MyStartY, int MyEndx, int MyEndy)
        {
            int StartX = MyStartX;
            int EndX = MyEndx;
            int StartY = MyStartY;
            int EndY = MyEndy;

            if (MyEndx < MyStartX)   // swap if necessary
            {
                StartX = MyEndx;
                EndX = MyStartX;
            }

            if (MyEndy < MyStartY)   // swap if necessary
            {
                StartY = MyEndy;
                EndY = MyStartY;
            }

            if (EndX - StartX > Width / 16 && EndY - StartY > Height / 16)
            {
                double xMyStepMin = xScreenToRaw(StartX);
                double xMyStepMax = xScreenToRaw(EndX);
                // Screen rows run downward, so the bottom row gives the lower Y bound and the top
                // row the upper bound.
                double yMyStepMin = yScreenToRaw(EndY);
                double yMyStepMax = yScreenToRaw(StartY);

                if (xMyStepMax - xMyStepMin > 10 &&
                    yMyStepMax - yMyStepMin > 10)
                {
                    ShowRawDataZoom(xMyStepMin, yMyStepMin, xMyStepMax, yMyStepMax);
                }
            }
            else
            {
                Invalidate(true);
            }
        }

        /// <summary>
        /// Sets the visible window and rebuilds the background. The window only stays past the next
        /// paint while a pan or zoom anchor is nonzero (see LoadMinMax).
        /// </summary>
        private void ShowRawDataZoom(double MyStepMinX, double MyStepMinY, double MyStepMaxX, double MyStepMaxY)
        {
            xStepMin = MyStepMinX;
            xStepMax = MyStepMaxX;
            yStepMin = MyStepMinY;
            yStepMax = MyStepMaxY;

            RedrawBmp();
        }

        /// <summary>
        /// Maps the full range and the visible window onto the parent's integer scroll bars. Values
        /// are shifted by the negative minimum so they start at 0 or higher, and LargeChange is the
        /// visible span.
        /// </summary>
        private void SetScrollBars()
        {
            double xOffset = 0;
            double yOffset = 0;

            // Example: raw range -50..50 gives an offset of 50, so the bar runs 0..100.
            if (xRawMin < 0)
                xOffset = -xRawMin;

            if (yRawMin < 0)
                yOffset = -yRawMin;

            double xMyRawMin = xRawMin + xOffset;
            double xMyRawMax = xRawMax + xOffset;
            double yMyRawMin = yRawMin + yOffset;
            double yMyRawMax = yRawMax + yOffset;

            ParentPlot.xScroll.Minimum = (int)xMyRawMin;
            ParentPlot.xScroll.Maximum = (int)xMyRawMax;
            double pos = xStepMin + xOffset;
            if (pos < xMyRawMin)
                pos = xMyRawMin;
            if (pos > xMyRawMax)
                pos = xMyRawMax;
            LastScrollX = pos;
            // LastScrollX records the value written, so ReadScrollBars can tell a user move from
            // this update.
            ParentPlot.xScroll.Value = (int)pos;
            ParentPlot.xScroll.LargeChange = (int)(xStepMax - xStepMin);

            ParentPlot.yScroll.Minimum = (int)yMyRawMin;
            ParentPlot.yScroll.Maximum = (int)yMyRawMax;
            // The vertical bar is inverted so that its top is the top of the data. Example: range
            // 0..100 after the offset, yStepMax 20 gives 100 − (20 + 50) = 30.
            pos = yMyRawMax - (yStepMax + yOffset);
            if (pos < yMyRawMin)
                pos = yMyRawMin;
            if (pos > yMyRawMax)
                pos = yMyRawMax;
            LastScrollY = pos;
            ParentPlot.yScroll.Value = (int)pos;
            ParentPlot.yScroll.LargeChange = (int)(yStepMax - yStepMin);
        }

        /// <summary>
        /// Reads the scroll bars back into the visible window when a value differs from the one
        /// last written, keeping the span equal to LargeChange, then rebuilds the background.
        /// </summary>
        public void ReadScrollBars()
        {
            bool bRedraw = false;

            if (LastScrollX != ParentPlot.xScroll.Value)
            {
                double xOffset = 0;

                if (xRawMin < 0)
                    xOffset = -xRawMin;

                int xMyMin = ParentPlot.xScroll.Minimum;
                int xMyMax = ParentPlot.xScroll.Maximum;
                int xMyNewPos = ParentPlot.xScroll.Value;

                if (xMyNewPos < xMyMin)
                    xMyNewPos = xMyMin;
                if (xMyNewPos > xMyMax)
                    xMyNewPos = xMyMax;

                // Undoes the offset. The window keeps LargeChange as its span, which is the span
                // truncated to an integer.
                xStepMin = xMyNewPos - xOffset;
                xStepMax = xStepMin + ParentPlot.xScroll.LargeChange;

                bRedraw = true;
            }

            if (LastScrollY != ParentPlot.yScroll.Value)
            {
                double yOffset = 0;

                if (yRawMin < 0)
                    yOffset = -yRawMin;

                int yMyMin = ParentPlot.yScroll.Minimum;
                int yMyMax = ParentPlot.yScroll.Maximum;
                int yMyNewPos = ParentPlot.yScroll.Value;

                if (yMyNewPos < yMyMin)
                    yMyNewPos = yMyMin;
                if (yMyNewPos > yMyMax)
                    yMyNewPos = yMyMax;

                // Inverse of the flipped mapping in SetScrollBars. Example: max 100, value 30,
                // offset 50 gives yStepMax 20 again.
                yStepMax = yMyMax - yMyNewPos - yOffset;
                yStepMin = yStepMax - ParentPlot.yScroll.LargeChange;

                bRedraw = true;
            }

            if (bRedraw)
                RedrawBmp();
        }

        private void DragZoom(int xEnd, int yEnd)
        {
            // ZoomRectangle is in screen coordinates

            int WidthDelta = xEnd - BeginZoomX;
            // Width and height go negative when dragging left or up, and OnPaint only draws the
            // rectangle when the width is positive.
            int HightDelta = yEnd - BeginZoomY;

            ZoomRectangle = new Rectangle(BeginZoomX, BeginZoomY, WidthDelta, HightDelta);
            Invalidate(true);
        }

        /// <summary>
        /// Wires the mouse handlers that drive selection, dragging, panning and zooming.
        /// </summary>
        private void InitMouse()
        {
            MouseDown += PlotCtrl_MouseDown;
            MouseUp += PlotCtrl_MouseUp;
            MouseMove += PlotControl_MouseMove;
            MouseWheel += PlotCtrl_MouseWheel;
        }

        /// <summary>
        /// Records the press position and the dot under it, then hands off by button and modifiers.
        /// Nothing happens while the page is locked or the selected trace is a ghost trace.
        /// </summary>
        void PlotCtrl_MouseDown(object sender, MouseEventArgs e)
        {
            PlotVar MyVar = ParentProduct.FindPlotVar(strPlotVariable);

            if (MyVar != null)
            {
                AddDotMenuItem.Enabled = false;
                DelDotMenuItem.Enabled = false;
                CalcGrid();

                xMouse = e.X;    //  Tells where mouse location is
                yMouse = e.Y;
                // The hit test needs the pixel scales from the CalcGrid call above it.
                MousePointSelected = GetSelectedPoint(e.X, e.Y);

                if (ParentPlot.PageLock == false && (MyVar.is_ghost_trace(MyVar.TraceSelected) == false))
                {
                    // ModifierKeys is compared for equality, so each branch needs exactly those
                    // modifiers.
                    if (e.Button.Equals(MouseButtons.Left))
                    {
                        // Keep the following order, even if it changes the functions

                        if (Control.ModifierKeys == (Keys.Shift | Keys.Control))
                            ControlShiftLeftMouse(e);

                        else if (Control.ModifierKeys == Keys.Control)
                            ControlLeftMouse(e);

                        else if (Control.ModifierKeys == Keys.Shift)
                            ShiftLeftMouse(e);

                        else
                            NoneLeftMouse(e);

                    }
                    // A right press updates the context menu state and opens the menu.
                    if (e.Button.Equals(MouseButtons.Right))
                    {
                        RightMouseDown(sender, e);
                    }
                }
            }
        }

        /// <summary>
        /// A plain click on an unselected dot makes it the only selection. A click on a dot already
        /// selected keeps the group, so the drag moves all of it. A click on empty space clears the
        /// selection and starts a pan.
        /// </summary>
        void NoneLeftMouse(MouseEventArgs e)
        {
            if (MousePointSelected > 0)
            {
                if (!DisplayPointList.Contains(MousePointSelected))
                {
                    SelectedPointList.Clear();
                    SelectedPointList.Add(MousePointSelected);
                    AddFixedPoints();
                }
                // The clicked dot becomes the anchor for a later Shift or Ctrl+Shift range
                // selection.
                FirstPointSelected = MousePointSelected;
                StartDragTrace(e);
            }
            else
            {
                UnSelectAllDots();
                MousePan(e);
            }
            Invalidate(true);
        }

        /// <summary>
        /// Ctrl+Shift+click adds the range from the anchor to the clicked dot to the selection, or
        /// selects all dots when there is no anchor. It does not start a drag.
        /// </summary>
        void ControlShiftLeftMouse(MouseEventArgs e)
        {
            if (MousePointSelected > 0)
            {
                if (FirstPointSelected > 0)
                    SelectRangeDots();
                else
                    SelectAllDots();
            
                Invalidate(true);
            }
        }

        /// <summary>
        /// Ctrl+click toggles one dot in the selection and makes it the new anchor.
        /// </summary>
        void ControlLeftMouse(MouseEventArgs e)
        {
            if (MousePointSelected > 0)
            {
                if (SelectedPointList.Contains(MousePointSelected))
                    SelectedPointList.Remove(MousePointSelected);
                else
                    SelectedPointList.Add(MousePointSelected);
                FirstPointSelected = MousePointSelected;
                AddFixedPoints();
                Invalidate(true);
            }
        }

        /// <summary>
        /// Rebuilds DisplayPointList from SelectedPointList, dropping duplicates.
        /// </summary>
        void AddFixedPoints()
        {
            DisplayPointList.Clear();
            foreach (int s in SelectedPointList)
            {
                if (!DisplayPointList.Contains(s))
                    DisplayPointList.Add(s);
            }
        }

        /// <summary>
        /// Shift+click on a dot replaces the selection with the anchor-to-dot range (or all dots
        /// with no anchor) and starts dragging them. Shift+press on empty space starts a
        /// rubber-band zoom.
        /// </summary>
        void ShiftLeftMouse(MouseEventArgs e)
        {
            if (MousePointSelected > 0)
            {
                if (FirstPointSelected > 0)
                {
                    // Only this range branch clears SelectedPointList first. The select-all branch
                    // leaves it as it was.
                    SelectedPointList.Clear();
                    SelectRangeDots();
                }
                else
                    SelectAllDots();

                StartDragTrace(e);
                Invalidate(true);
            }
            else
            {
                BeginZoomX = e.X;
                BeginZoomY = e.Y;
                DragZoomActive = true;

                UnSelectAllDots();
                Invalidate(true);
            }
        }

        /// <summary>
        /// Adds every index between the anchor and the clicked dot, inclusive and in either order.
        /// Example: anchor 7, click 3 gives 3..7.
        /// </summary>
        void SelectRangeDots()
        {
            int minpoint = FirstPointSelected;
            int maxpoint = MousePointSelected;
            if (minpoint > maxpoint)
            {
                minpoint = MousePointSelected;
                maxpoint = FirstPointSelected;
            }
            for (int i = minpoint; i <= maxpoint; i++)
            {
                if (!SelectedPointList.Contains(i))
                    SelectedPointList.Add(i);
            }
            AddFixedPoints();
            Invalidate(true);
        }

        /// <summary>
        /// Smallest selected index. With nothing selected it returns 65000.
        /// </summary>
        int MinDisplayList()
        {
            int min = 65000;
            foreach (int i in DisplayPointList)
            {
                if (i < min)
                    min = i;
            }
            return min;
        }

        /// <summary>
        /// Largest selected index. With nothing selected it returns 0.
        /// </summary>
        int MaxDisplayList()
        {
            int max = 0;
            foreach (int i in DisplayPointList)
            {
                if (i > max)
                    max = i;
            }
            return max;
        }

        /// <summary>
        /// Puts every index 1..count of the selected trace into DisplayPointList without touching
        /// SelectedPointList.
        /// </summary>
        void SelectAllDots()
        {
            PlotVar MyVar = ParentProduct.FindPlotVar(strPlotVariable);
            if (MyVar != null)
            {
                DisplayPointList.Clear();
                int TraceCount = MyVar.GetPointCount(MyVar.TraceSelected);
                for (int i = 1; i <= TraceCount; i++)
                    DisplayPointList.Add(i);
            }
        }

        /// <summary>
        /// Also clears the anchor, so the next Shift click selects all dots instead of a range.
        /// </summary>
        void UnSelectAllDots()
        {
            SelectedPointList.Clear();
            DisplayPointList.Clear();
            FirstPointSelected = 0;
        }

        /// <summary>
        /// True when either selection list holds an index.
        /// </summary>
        bool AnyDotsSelected()
        {
            if (SelectedPointList.Count > 0 || DisplayPointList.Count > 0)
                return true;
            return false;
        }

        /// <summary>
        /// Prepares a dot drag when editing is enabled. It stores the press point, works out the
        /// neighbour X limits, and copies the trace so the whole drag can be undone as one step on
        /// release.
        /// </summary>
        void StartDragTrace(MouseEventArgs e)
        {
            PlotVar MyVar = ParentProduct.FindPlotVar(strPlotVariable);

            if (MyVar != null)
            {
                int count = MyVar.GetPointCount(MyVar.TraceSelected);

                if (MousePointSelected > 0 && ParentProduct.EditEnabled())
                {
                    // Without neighbours, the limits are the full raw range.
                    xDrawDotMin = xRawMin;
                    xDragDotMax = xRawMax;

                    if (MousePointSelected > 1)
                        xDrawDotMin = MyVar.GetDataPoint(MyVar.TraceSelected, MousePointSelected - 1).X + 1;

                    if (MousePointSelected < count)
                        xDragDotMax = MyVar.GetDataPoint(MyVar.TraceSelected, MousePointSelected + 1).X - 1;

                    BeginMouseX = e.X;
                    BeginMouseY = e.Y;
                    DragDotsActive = true;
                    DragWindowOpen = false;

                    Cursor.Current = Cursors.Hand;

                    // This copy is handed to SaveDragUndo in PlotCtrl_MouseUp.
                    OldDataList = MyVar.GetPointListCopy(MyVar.TraceSelected);
                }
            }
        }

        /// <summary>
        /// Enables Del Dot, Add Dot and Paste Trace from the point counts and the page's limits. It
        /// then records the click as the zoom focus and pan anchor before showing the menu at the
        /// screen position.
        /// </summary>
        void RightMouseDown(object sender, MouseEventArgs e)
        {
            PlotVar MyVar = ParentProduct.FindPlotVar(strPlotVariable);

            if (MyVar != null)
            {
                int MaxPoints = ParentPlot.GetMaxPoints();
                int MinPoints = ParentPlot.GetMinPoints();
                int PointCount = MyVar.GetPointCount(MyVar.TraceSelected);

                Control control = (Control)sender;
                Point MyPoint = control.PointToScreen(new Point(e.X, e.Y));

                // On a dot, only deletion is considered, and it is allowed while the trace has
                // more than one point and more than the minimum.
                if (MousePointSelected > 0)
                {
                    if (PointCount > 1 && PointCount > MinPoints)
                        DelDotMenuItem.Enabled = true;
                    else
                        DelDotMenuItem.Enabled = false;
                }
                else
                {
                    if (AnyDotsSelected())
                    {
                        UnSelectAllDots();
                        Invalidate(true);
                    }

                    if (PointCount < MaxPoints)
                        AddDotMenuItem.Enabled = true;
                    else
                        AddDotMenuItem.Enabled = false;

                    if (PointCount > MinPoints)
                        DelDotMenuItem.Enabled = true;
                    else
                        DelDotMenuItem.Enabled = false;
                }

                // Paste Trace is enabled only when the page is unlocked and main_hub holds a
                // copied trace list.
                if (ParentPlot.PageLock ||  ParentProduct.main_hub.CopyTraceList == null)
                    PasteMenuItem.Enabled = false;
                else
                    PasteMenuItem.Enabled = true;

                ZoomInMenuItem.Enabled = true;
                ZoomOutMenuItem.Enabled = true;

                // Menu zoom then centres on the click, and the nonzero anchors make LoadMinMax
                // keep the zoomed window.
                BeginZoomX = e.X;
                BeginZoomY = e.Y;

                BeginPanX = e.X;
                BeginPanY = e.Y;
                PopUpMenu.Show(MyPoint);
            }
        }

        /// <summary>
        /// Starts a drag pan anchored at the press point and shows the move cursor.
        /// </summary>
        void MousePan(MouseEventArgs e)
        {
            BeginPanX = e.X;
            BeginPanY = e.Y;
            DragPanActive = true;
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.NoMove2D;
        }

        /// <summary>
        /// Finishes the active drag. A dot drag past the threshold is applied one last time and
        /// saved for undo with the press-time copy. A pan takes a final step, and a zoom rectangle
        /// is applied and then cleared.
        /// </summary>
        void PlotCtrl_MouseUp(object sender, MouseEventArgs e)
        {

            if (DragDotsActive)
            {
                if (DragWindow(e.X, e.Y))
                {
                    DragDot(e.X, e.Y);
                    PlotVar MyVar = ParentProduct.FindPlotVar(strPlotVariable);
                    if (MyVar != null)
                        MyVar.SaveDragUndo(OldDataList);
                    PlotDataChange = true;
                }
                DragDotsActive = false;
                DragWindowOpen = false;
            }

            // Several flags can be handled on one release, each in its own block.
            if (DragPanActive)
            {
                DragPanActive = false;
                MousePan(e.X, e.Y);
            }

            if (DragZoomActive)
            {
                DragZoomActive = false;
                ShowScreenPosZoom(BeginZoomX, BeginZoomY, e.X, e.Y);
                ZoomRectangle = new Rectangle(0, 0, 0, 0);
            }
        }

        /// <summary>
        /// Opens the drag once the mouse has moved more than 8 px on either axis from the press
        /// point. Once open it stays open until the next press or release, so small jitter never
        /// moves a dot.
        /// </summary>
        bool DragWindow(int xPos, int yPos)
        {
            if (DragWindowOpen == false)
            {
                int Xdistance = BeginMouseX - xPos;
                if (Xdistance < 0)
                    Xdistance = -Xdistance;

                if (Xdistance > 8)
                    DragWindowOpen = true;

                int Ydistance = BeginMouseY - yPos;
                if (Ydistance < 0)
                    Ydistance = -Ydistance;

                if (Ydistance > 8)
                    DragWindowOpen = true;
            }

            return DragWindowOpen;
        }

        /// <summary>
        /// Updates the coordinate label, then does exactly one of: pan, dot drag or rubber-band
        /// update, in that order of priority.
        /// </summary>
        private void PlotControl_MouseMove(object sender, MouseEventArgs e)
        {
            ShowMousePosition(e);

            // The anchor moves to the current point after each step, so every move pans only by
            // the distance since the last one.
            if (DragPanActive)
            {
                MousePan(e.X, e.Y);
                BeginPanX = e.X;
                BeginPanY = e.Y;
                return;
            }
            if (DragDotsActive)
            {
                if (DragWindow(e.X, e.Y))
                {
                    DragDot(e.X, e.Y);
                }
                return;
            }
            if (DragZoomActive)
            {
                DragZoom(e.X, e.Y);
            }
        }

        /// <summary>
        /// Zooms around the cursor. The usual wheel notch of 120 gives 120 / 15 = 8 % per notch; a
        /// negative delta zooms out.
        /// </summary>
        private void PlotCtrl_MouseWheel(object sender, MouseEventArgs e)
        {
            BeginZoomX = e.X;
            BeginZoomY = e.Y;
            ZoomWheel(e.Delta / 15);
        }

        /// <summary>
        /// Shows the raw position under the cursor, converted to display strings, in the parent's
        /// TopLabel2, but only when the position changed.
        /// </summary>
        void ShowMousePosition(MouseEventArgs e)
        {
            PlotVar MyVar = ParentProduct.FindPlotVar(strPlotVariable);
            if (MyVar != null)
            {
                if (e.X != LastMouseX || e.Y != LastMouseY)
                {
                    LastMouseX = e.X;
                    LastMouseY = e.Y;

                    double xPos = xScreenToRaw(LastMouseX);
                    double yPos = yScreenToRaw(LastMouseY);

                    ParentPlot.TopLabel2.Text = MyVar.RawToDisplayStr(xPos , "XX") + "   " + MyVar.RawToDisplayStr(yPos , "Y");
                }
            }
        }

        /// <summary>
        /// Turns the pixel movement into a raw shift of the window. Subtracting it in DeltaPan
        /// moves the content along with the mouse; for example, a 40 px move right at 4 px per unit
        /// shifts the window 10 units left.
        /// </summary>
        private void MousePan(int xpos, int ypos)
        {
            double xData = xScreenToRaw(xpos) - xScreenToRaw(BeginPanX);
            double yData = yScreenToRaw(ypos) - yScreenToRaw(BeginPanY);

            DeltaPan(xData, yData);
        }

        /// <summary>
        /// Percent of the current span. The sign is flipped so a positive percent shows higher
        /// values.
        /// </summary>
        private void PecentPan(int xPercent, int yPercent)
        {
            double xDelta = xStepMax - xStepMin;
            double xShift = xDelta * xPercent / 100;

            double yDelta = yStepMax - yStepMin;
            double yShift = yDelta * yPercent / 100;

            DeltaPan(-xShift, -yShift);
        }

        /// <summary>
        /// Moves the visible window by the given raw amounts, clamped so it never goes past the
        /// full data range. Example: window -40..10 in raw -50..50 with xDelta 20 clamps to 10,
        /// giving -50..0.
        /// </summary>
        private void DeltaPan(double xDelta, double yDelta)
        {
            double xOffset = xStepMin - xRawMin;

            if (xDelta > xOffset)
                xDelta = xOffset;

            // This second clamp limits shifts to the right, in the same way the first limits
            // shifts to the left.
            xOffset = xStepMax - xRawMax;
            if (xDelta < xOffset)
                xDelta = xOffset;

            xStepMin -= xDelta;
            xStepMax -= xDelta;

            double yOffset = yStepMin - yRawMin;

            if (yDelta > yOffset)
                yDelta = yOffset;

            yOffset = yStepMax - yRawMax;
            if (yDelta < yOffset)
                yDelta = yOffset;

            yStepMin -= yDelta;
            yStepMax -= yDelta;

            RedrawBmp();
        }

        /// <summary>
        /// Applies a drag step to the selected dots and repaints. The RemoveDisplayErrors and
        /// PlotEditTimer calls run before any move.
        /// </summary>
        private void DragDot(int xpos, int ypos)
        {
            PlotVar MyVar = ParentProduct.FindPlotVar(strPlotVariable);
            if (MyVar != null)
            {
                 MyVar.RemoveDisplayErrors(1);
                ParentProduct.PlotEditTimer = 1;

                if (MousePointSelected > 0 && DragDotsActive)
                {
                    MoveDots(MyVar, xpos, ypos);
                    Invalidate(true);
                }
            }
        }

        /// <summary>
        /// Moves all selected dots by the same amount, so the grabbed dot goes to the aligned raw
        /// position under the cursor. The delta is taken from the dot's current position each time,
        /// so repeated calls never add up.
        /// </summary>
        void MoveDots(PlotVar MyVar, int xpos, int ypos)
        {
            PointD TmpPoint = MyVar.GetDataPoint(MyVar.TraceSelected, MousePointSelected);

            double xMove = xScreenToRaw(xpos);
            double yMove = yScreenToRaw(ypos);


            // The target is aligned with AlignRaw before the delta is taken.
            double xAlignMove = MyVar.AlignRaw(xMove, "X");
            double yAlignMove = MyVar.AlignRaw(yMove, "Y");

            double xRawDelta = xAlignMove - TmpPoint.X;
            double yRawDelta = yAlignMove - TmpPoint.Y;

            int MaxPoints = ParentPlot.GetMaxPoints();
            // The data range and the page's point limit are passed to MoveDotList along with the
            // move.
            MyVar.MoveDotList(MyVar.TraceSelected, DisplayPointList, xRawDelta, yRawDelta, xRawMin, xRawMax, yRawMin, yRawMax, MaxPoints);

        }

        /// <summary>
        /// Shifts the whole selected trace up or down so the grabbed dot's Y matches the cursor.
        /// Equal values leave it unchanged.
        /// </summary>
        void MoveTrace(int xpos, int ypos)
        {
            double AdjustedYDelta = 0;
            PlotVar MyVar = ParentProduct.FindPlotVar(strPlotVariable);
            if (MyVar != null)
            {
                double yData = yScreenToRaw(ypos);
                double OldYData = MyVar.get_y_raw_data(MyVar.TraceSelected, MousePointSelected);

                if (yData > OldYData)
                {
                    AdjustedYDelta = yData - OldYData;
                    MyVar.move_trace_up(MyVar.TraceSelected, AdjustedYDelta);
                }

                if (yData < OldYData)
                {
                    AdjustedYDelta = OldYData - yData;
                    MyVar.move_trace_down(MyVar.TraceSelected, AdjustedYDelta);
                }
            }
        }
    }
}
