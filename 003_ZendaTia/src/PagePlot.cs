/*
 * Hosts one plot page as a WinForms panel: a settings grid, a trace list grid, a point data grid
 * and a PlotControl drawing area, laid out in nested SplitContainers under a title strip. The
 * constructor splits the variable list into one plot id and several setting ids, builds the
 * controls and binds each grid to a BindingList of row objects. Most event handlers only set
 * request flags (ReqShowTrace, ReqTraceDraw, ReqShowGui, ReqGuiErrors, the RestoreSplit flags),
 * and the next AdjustGui call carries them out in a fixed order. Point edits in the data grid
 * reach the PlotVar through CopyGuiToPlotVar, which records an undo step and calls
 * ParentProduct.DataChange. Traces can also be copied, pasted, imported from CSV, MFF or PLT files
 * and exported as CSV with Plot, Units, Axis, Data and Notes sections.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using SelriRix;

namespace ZendaTia
{
    /// <summary>
    /// DoubleBuffered is set in the constructor so the nested grids and the plot repaint without
    /// flicker; all state below is per page except the static comingFromPlot.
    /// </summary>
    public class PagePlot : Panel
    {
        /// <summary>
        /// Owner form; every lookup of plot, trace, monitor, setting, grid and ball variables,
        /// every file dialog, message box and DataChange notification goes through it.
        /// </summary>
        public ProductForm ParentProduct;
        public SplitContainer TitleSplit;
        public SplitContainer PlotSplitContainer;
        public SplitContainer PlotSettingSplit;
        public SplitContainer PlotViewSplit;

        public StatusStrip PageStatusStrip;
        public ToolStripStatusLabel PageLabel;
        public ToolStripButton ImportButton;

        /// <summary>
        /// Both scroll bars are docked into the plot panel; Escape resets their ranges and each
        /// AdjustGui pass lets plotControl read their positions.
        /// </summary>
        public HScrollBar xScroll;
        public VScrollBar yScroll;
        public int MonSelBallEnable = 0;
        public int MonSelBallMatch = 0;

        public PlotControl plotControl;
        public StatusStrip PlotTopStrip;
        public ToolStripStatusLabel TopLabel1;
        public ToolStripStatusLabel TopLabel2;
        public StatusStrip PlotBottomStrip;
        public ToolStripStatusLabel BottomLabel1;
        public StatusStrip PlotLeftStrip;
        public ToolStripStatusLabel LeftLabel1;
        public ToolTip TraceToolTip;
        /// <summary>
        /// Set by trace view, colour, selection, undo and redo handlers; AdjustGui invalidates
        /// plotControl with its children and clears the flag, so several requests in one pass cause
        /// one redraw.
        /// </summary>
        public bool ReqTraceDraw = false;
        /// <summary>
        /// Set by RestorePlotSplit and kept until the trace grid has generated more than one
        /// column, so the left panel width is measured only once real columns exist.
        /// </summary>
        public bool RestoreSplitPlot = false;

        /// <summary>
        /// When set, the next AdjustGui pass selects trace 1, marks all traces for initial view and
        /// refreshes the edit radio buttons.
        /// </summary>
        public bool RestoreTraceSel = false;
        /// <summary>
        /// Full tab identifier given to the constructor; compared with the product's selected tab
        /// before tooltips are shown and used to build the title and export text.
        /// </summary>
        public string strSelectedTab = "";
        /// <summary>
        /// Cache for GetPlotVar; stays null while the lookup fails, so each later call retries the
        /// lookup.
        /// </summary>
        public PlotVar PlotVariable = null;

        /// <summary>
        /// Ids from the constructor argument that start with "S", in their given order;
        /// ShowPlotSettingGui builds one settings row per entry.
        /// </summary>
        public List<string> PlotSettingVarList;
        /// <summary>
        /// The plot variable id, taken from the constructor entries starting with "P"; with several
        /// such entries the last one is kept.
        /// </summary>
        public string strPlotVariable = "";
        /// <summary>
        /// Id of the ball variable used by BallDetect to colour the title; empty means the title
        /// keeps the default colour.
        /// </summary>
        public string strBallVar = "";
        /// <summary>
        /// Help key resolved through GetHelpText for the title tooltip; an empty help text leaves
        /// the title without a tooltip.
        /// </summary>
        public string strHelpSel = "";
        /// <summary>
        /// Read-only page: data and settings grids become read-only with grey cells, and paste,
        /// import and plot import are refused.
        /// </summary>
        public bool PageLock = false;

        /// <summary>
        /// Monitor variable ids for the X and Y axes, filled by LoadPlotConv; they supply axis
        /// labels, data grid headers and export headers.
        /// </summary>
        public string strMonX = "";
        public string strMonY = "";
        /// <summary>
        /// -1 means not loaded yet; GetMinPoints and GetMaxPoints call LoadMinMaxPointCnt while the
        /// value is still negative.
        /// </summary>
        private int MinPoints = -1;
        private int MaxPoints = -1;
        /// <summary>
        /// Third and fourth comma-separated fields of the conversion string given to LoadPlotConv.
        /// </summary>
        public string strMathSelX = "";
        public string strMathSelY = "";
        /// <summary>
        /// Grid variable id read by LoadMinMaxPointCnt when strMinMax is empty.
        /// </summary>
        public string strGridVar = "";
        /// <summary>
        /// Output fields of GetPasteLimits, in order: vertical offset, first X, last X and maximum
        /// point count, all as the text the user left in the dialog.
        /// </summary>
        public string strUserData1 = "";
        public string strUserData2 = "";
        public string strUserData3 = "";
        public string strUserData4 = "";
        /// <summary>
        /// Optional "min,max" point count text, for example "2,20"; when not empty it overrides the
        /// grid variable limits.
        /// </summary>
        public string strMinMax = "";
        public int EnableVar = 0;
        /// <summary>
        /// A value above 0 makes AddImportSel append a "Load from file" row after the trace rows.
        /// </summary>
        public int ImportSel = 0;
        /// <summary>
        /// Trace grid row count for which cell tooltips were last applied; ShowTraceList resets it
        /// to 0 so the next PlotTraceAdjustGui reapplies them.
        /// </summary>
        private int ToolTipRowCount = 0;
        /// <summary>
        /// Countdown of passes that repaint error cells; LogGuiError sets 1 and ShowGuiData sets 2
        /// when errors remain, so the pink cells come back after a refresh.
        /// </summary>
        public int ReqGuiErrors = 0;
        /// <summary>
        /// Cells reported by LogGuiError as trace, row and column; ShowGuiErrors paints those of
        /// the selected trace and ClearGuiErrors empties the list.
        /// </summary>
        public List<PlotLog> GuiErrorList;
        /// <summary>
        /// Request for ShowGuiData; set after settings edits and consumed by AdjustGui or
        /// AdjustPlotSetting, whichever runs first.
        /// </summary>
        public bool ReqShowGui = false;
        /// <summary>
        /// Set when a combo box selection is committed; AdjustPlotSetting then calls
        /// Settings_EndEdit, outside the combo box event.
        /// </summary>
        private bool ReqEndEdit = false;
        /// <summary>
        /// True only during the first BeginEdit and EndEdit pair in Settings_BeginEdit, so the
        /// editing-control handler does not open the drop-down list for that pass.
        /// </summary>
        private bool DropDownDisable = false;
        /// <summary>
        /// Row of the data grid whose X duplicates another point; -1 means none. PlotDataAdjustGui
        /// shows it once and resets it.
        /// </summary>
        public int DuplicateIndex = -1;

        /// <summary>
        /// Target cell for the next AdjustGui pass, set by NextEditCell and EditOutOfRange; -1
        /// means no pending move.
        /// </summary>
        private int GuiEditRow = -1;
        private int GuiEditCol = -1;

        /// <summary>
        /// Start as true so the first AdjustGui pass sizes the settings panel and clears
        /// comingFromPlot.
        /// </summary>
        public bool RestoreSplitSetting = true;
        public bool RestoreSplitTrace = true;
        public ToolStripMenuItem CopyItem;
        public ToolStripMenuItem PasteItem;
        public ToolStripMenuItem LoadMffItem;
        public ToolStripMenuItem RenameItem;
        public ToolStripMenuItem ExportItem;
        public ToolStripMenuItem ImportItem;
        /// <summary>
        /// Created on the first CopyFromTrace or CopyToTrace call and reused afterwards.
        /// </summary>
        public FormCopyTrace CopyTraceBox = null;

        /// <summary>
        /// Row under the last right-click in the trace grid; every mouse press resets it to -1
        /// first, and the context menu actions act on this row.
        /// </summary>
        public int MouseRowSel = 0;
        /// <summary>
        /// Set by SelectTrace and PlotDataGrid_CancelEdit; the next AdjustGui pass reloads the data
        /// grid from the selected trace, which also drops text the user did not confirm.
        /// </summary>
        private bool ReqShowTrace = false;
        /// <summary>
        /// Row whose X or Y is still blank after Enter; while it is 0 or more, CellValidating does
        /// not cancel, so the user can finish the other coordinate. -1 means none.
        /// </summary>
        private int DataEditRow = -1;
        /// <summary>
        /// Trace number captured when a data cell starts editing; GuiMatchPlotVar compares the grid
        /// against this trace.
        /// </summary>
        public int DataEditTrace = -1;
        public List<int> UserLevelList;

        /// <summary>
        /// Shared by all plot pages. True after a mouse edit in the plot, and while true the trace
        /// list builders keep the existing rows instead of rebuilding them; AdjustGui clears it
        /// when RestoreSplitTrace is handled.
        /// </summary>
        public static bool comingFromPlot;

        /// <summary>
        /// Y position of the tooltip last shown for the trace grid; 0 means none is shown, so
        /// ShowToolTips hides it only once.
        /// </summary>
        private int LastPosY;
        public DataGridView PlotDataGrid;
        /// <summary>
        /// One row per point of the selected trace, plus a trailing blank row for a new point while
        /// the trace is below its maximum point count.
        /// </summary>
        public BindingList<PlotData> PlotDataList;
        public DataGridView PlotSettingGrid;
        /// <summary>
        /// Every setting named in PlotSettingVarList, built once; PlotSettingDisplayList holds only
        /// those that are enabled or have no id.
        /// </summary>
        public List<PlotSettingData> PlotSettingFullList;
        public BindingList<PlotSettingData> PlotSettingDisplayList;
        /// <summary>
        /// True only while Settings_EndEdit calls SetTraceSelect, so TraceHighLight selects the
        /// trace chosen in the drop-down instead of only colouring its row.
        /// </summary>
        public bool comingFromDropbox;
        public DataGridView PlotTraceGrid;
        /// <summary>
        /// Trace grid rows: enabled device traces first, then imported traces, then the optional
        /// "Load from file" row; rows are numbered from 1 in that order.
        /// </summary>
        public BindingList<PlotTrace> PlotTraceList;

        /// <summary>
        /// MyVariable is a comma list such as "P12,S3,S4": "P12" becomes the plot id and "S3" and
        /// "S4" the settings rows; entries starting with any other letter are ignored.
        /// </summary>
        public PagePlot(ProductForm MyProduct, string MyVariable, string strTabFull)
        {
            ParentProduct = MyProduct;
            DoubleBuffered = true;

            string[] strList = MyVariable.Split(',');
            PlotSettingVarList = new List<string>();
            foreach (string strVar in strList)
            {
                if (strVar.StartsWith("P"))
                {
                    strPlotVariable = strVar;
                }
                if (strVar.StartsWith("S"))
                {
                    PlotSettingVarList.Add(strVar);
                }
            }
            strSelectedTab = strTabFull;

            Location = new Point(4, 22);
            Padding = new Padding(0);
            Size = new Size(680, 340);
            BorderStyle = BorderStyle.None;
            Dock = DockStyle.Fill;

            // Horizontal split whose fixed top panel holds the title strip; SetPageFont later sets
            // its height from the title font.
            TitleSplit = new SplitContainer();
            Controls.Add(TitleSplit);
            TitleSplit.BorderStyle = BorderStyle.Fixed3D;
            TitleSplit.Dock = DockStyle.Fill;
            TitleSplit.Location = new Point(0, 61);
            TitleSplit.IsSplitterFixed = true;
            TitleSplit.Name = "TitleSplit";
            TitleSplit.Size = new Size(735, 298);
            TitleSplit.Orientation = Orientation.Horizontal;
            TitleSplit.SplitterDistance = 10;
            TitleSplit.FixedPanel = FixedPanel.Panel1;
            TitleSplit.SplitterWidth = 1;
            TitleSplit.TabIndex = 5;

            PageStatusStrip = new StatusStrip();
            PageStatusStrip.Dock = DockStyle.Fill;
            TitleSplit.Panel1.Controls.Add(PageStatusStrip);
            PageLabel = new ToolStripStatusLabel();
            PageStatusStrip.Items.AddRange(new ToolStripItem[] { PageLabel });
            PageLabel.Text = "";
            PageLabel.Spring = true;
            PageLabel.TextAlign = ContentAlignment.MiddleCenter;
            // The title uses the hub's title font from the start; SetPageFont can replace it
            // later.
            PageLabel.Font = ParentProduct.main_hub.TitleFont;

            // Import button on the title strip; it reacts on mouse down and hands the import to
            // the product form.
            ImportButton = new ToolStripButton();
            PageStatusStrip.Items.AddRange(new ToolStripItem[] { ImportButton });
            ImportButton.AutoSize = true;
            ImportButton.BackColor = Color.PaleTurquoise;
            ImportButton.TextAlign = ContentAlignment.MiddleCenter;
            ImportButton.Text = "Import Plot";
            ImportButton.Visible = true;
            ImportButton.MouseDown += new System.Windows.Forms.MouseEventHandler(ImportButton_MouseDown);

            var MyRender = new ProductForm.customRenderer();
            PageStatusStrip.Renderer = MyRender;

            // Vertical split: the fixed left panel holds the settings, trace and data grids, the
            // right panel the plot with its scroll bars and label strips.
            PlotSplitContainer = new SplitContainer();
            TitleSplit.Panel2.Controls.Add(PlotSplitContainer);
            PlotSplitContainer.BorderStyle = BorderStyle.Fixed3D;
            PlotSplitContainer.IsSplitterFixed = false;
            PlotSplitContainer.Orientation = Orientation.Vertical;
            PlotSplitContainer.FixedPanel = FixedPanel.Panel1;
            PlotSplitContainer.Location = new Point(0, 0);
            PlotSplitContainer.Size = new Size(768, 576);
            PlotSplitContainer.Dock = DockStyle.Fill;
            PlotSplitContainer.SplitterDistance = 300;
            PlotSplitContainer.Visible = true;

            // Scroll bars and label strips dock to the plot panel edges; plotControl is later set
            // to fill the space that remains.
            xScroll = new HScrollBar();
            xScroll.Dock = DockStyle.Bottom;
            PlotSplitContainer.Panel2.Controls.Add(xScroll);
            yScroll = new VScrollBar();
            yScroll.Dock = DockStyle.Right;
            PlotSplitContainer.Panel2.Controls.Add(yScroll);
            // plotControl receives this page and the plot id, so it can read the plot through the
            // same product form.
            plotControl = new PlotControl(ParentProduct, this, strPlotVariable);
            PlotSplitContainer.Panel2.Controls.Add(plotControl);
            PlotTopStrip = new StatusStrip();
            PlotSplitContainer.Panel2.Controls.Add(PlotTopStrip);
            PlotBottomStrip = new StatusStrip();
            PlotSplitContainer.Panel2.Controls.Add(PlotBottomStrip);
            PlotLeftStrip = new StatusStrip();
            PlotSplitContainer.Panel2.Controls.Add(PlotLeftStrip);

            PlotSplitContainer.TabIndex = 1;
            // Settings split: the settings grid goes into its top panel, the trace and data split
            // into the bottom one.
            PlotSettingSplit = new SplitContainer();
            PlotSplitContainer.Panel1.Controls.Add(PlotSettingSplit);
            PlotSettingSplit.BorderStyle = BorderStyle.Fixed3D;
            PlotSettingSplit.IsSplitterFixed = false;
            PlotSettingSplit.Orientation = Orientation.Horizontal;
            PlotSettingSplit.FixedPanel = FixedPanel.Panel1;
            PlotSettingSplit.Location = new Point(0, 0);
            PlotSettingSplit.Size = new Size(200, 576);
            PlotSettingSplit.Dock = DockStyle.Fill;
            PlotSettingSplit.SplitterDistance = 100;
            PlotSettingSplit.Visible = true;
            PlotSettingSplit.TabIndex = 1;

            // InitSettingGrid adds the grid to PlotSettingSplit.Panel1, so it must run after that
            // split exists.
            InitSettingGrid();

            // Trace and data split: trace list above, point data grid below.
            PlotViewSplit = new SplitContainer();
            PlotSettingSplit.Panel2.Controls.Add(PlotViewSplit);
            PlotViewSplit.BorderStyle = BorderStyle.Fixed3D;
            PlotViewSplit.IsSplitterFixed = false;
            PlotViewSplit.Orientation = Orientation.Horizontal;
            PlotViewSplit.FixedPanel = FixedPanel.Panel1;
            PlotViewSplit.Location = new Point(0, 0);
            PlotViewSplit.Size = new Size(200, 576);
            PlotViewSplit.Dock = DockStyle.Fill;
            PlotViewSplit.SplitterDistance = 300;
            PlotViewSplit.Visible = true;
            PlotViewSplit.TabIndex = 1;

            TraceToolTip = new ToolTip();

            // The trace grid must exist before InitPlotTraceMenu, which attaches the context menu
            // to it.
            InitPlotTraceGrid();
            InitPlotTraceMenu();

            InitPlotDataGrid();

            plotControl.Dock = DockStyle.Fill;
            plotControl.Location = new Point(0, 0);
            plotControl.Size = new Size(447, 334);
            plotControl.TabIndex = 0;

            // TopLabel1 springs to carry the "Y vs X" title from LoadAxisText; TopLabel2 is a
            // fixed 100 by 100 yellow label.
            TopLabel1 = new ToolStripStatusLabel();
            TopLabel2 = new ToolStripStatusLabel();
            PlotTopStrip.Items.AddRange(new ToolStripItem[] { TopLabel1, TopLabel2 });
            PlotTopStrip.Dock = DockStyle.Top;
            PlotTopStrip.AutoSize = true;
            TopLabel1.AutoSize = true;
            TopLabel1.TextAlign = ContentAlignment.MiddleCenter;
            TopLabel1.Spring = true;
            TopLabel1.Text = "";
            PlotTopStrip.Visible = true;
            TopLabel1.Visible = true;
            TopLabel2.AutoSize = false;
            TopLabel2.Size = new Size(100, 100);
            TopLabel2.TextAlign = ContentAlignment.MiddleCenter;
            TopLabel2.BackColor = Color.Yellow;
            TopLabel2.Visible = true;

            // The bottom strip carries the X axis name and units, right-aligned.
            BottomLabel1 = new ToolStripStatusLabel();
            PlotBottomStrip.Items.AddRange(new ToolStripItem[] { BottomLabel1 });
            PlotBottomStrip.Dock = DockStyle.Bottom;
            BottomLabel1.Alignment = ToolStripItemAlignment.Right;
            PlotBottomStrip.AutoSize = true;
            BottomLabel1.AutoSize = true;
            BottomLabel1.TextAlign = ContentAlignment.MiddleCenter;
            BottomLabel1.Spring = true;
            BottomLabel1.Text = "Bottom Label";
            PlotBottomStrip.Visible = true;
            BottomLabel1.Visible = true;

            // The left strip shows the Y axis name and units as vertical text.
            LeftLabel1 = new ToolStripStatusLabel();
            PlotLeftStrip.Items.AddRange(new ToolStripItem[] { LeftLabel1 });
            PlotLeftStrip.Dock = DockStyle.Left;
            PlotLeftStrip.TextDirection = ToolStripTextDirection.Vertical270;
            PlotLeftStrip.AutoSize = true;
            LeftLabel1.AutoSize = true;
            LeftLabel1.TextAlign = ContentAlignment.MiddleCenter;
            LeftLabel1.Spring = true;
            LeftLabel1.Text = "";
            PlotLeftStrip.Visible = true;
            LeftLabel1.Visible = true;

            // The settings grid is bound to the display list here; ShowPlotSettingGui only rebinds
            // when DataSource is null.
            PlotSettingDisplayList = new BindingList<PlotSettingData>();
            PlotSettingGrid.DataSource = PlotSettingDisplayList;
            GuiErrorList = new List<PlotLog>();
            UserLevelList = new List<int>();
        }

        /// <summary>
        /// Mouse down, not click, starts the product's file import.
        /// </summary>
        private void ImportButton_MouseDown(object sender, MouseEventArgs e)
        {
            ParentProduct.FileImportClick();
        }

        /// <summary>
        /// Keys are taken at the panel before the focused grid sees them; returning true consumes
        /// the key.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Space acts like a left click on the trace grid's current cell, but only while that
            // cell is selected.
            if (keyData.Equals(Keys.Space))
            {
                if (PlotTraceGrid != null)
                {
                    DataGridViewCell PlotTraceCell = PlotTraceGrid.CurrentCell;
                    if (PlotTraceCell != null && PlotTraceCell.Selected)
                    {
                        PlotTraceView_UserEdit(PlotTraceCell.ColumnIndex, PlotTraceCell.RowIndex);
                        return true;
                    }
                }
            }
            if (keyData.Equals(Keys.Escape))
            {
                // Escape sets both scroll bar ranges to twice the page's current size and shows
                // them.
                xScroll.Minimum = 0;
                xScroll.Maximum = 2 * Size.Width;
                xScroll.Visible = true;
                yScroll.Maximum = 0;
                yScroll.Maximum = 2 * Size.Height;
                yScroll.Visible = true;

                // Any unconfirmed data grid edit is cancelled and reloaded on the next pass.
                PlotDataGrid_CancelEdit();
                // The settings edit is cancelled only when the settings grid has a current cell,
                // because cancelling calls ShowGuiData and moves the selection.
                if (PlotSettingGrid.CurrentCell != null) //collides with graph pan cancel
                {
                    PlotSetting_CancelEdit();
                    MomentaryExitCell();
                }
                return true;
            }
            // Return confirms a settings edit when that grid has focus, then commits the data grid
            // edit; PlotData_EndEdit reads CurrentCell, hence the null check.
            if (keyData.Equals(Keys.Return))
            {
                Settings_EnterKey();
                if (PlotDataGrid.CurrentCell != null)
                {
                    PlotData_EndEdit();
                }
                return true;
            }
            // F4 follows the same settings path as Return without touching the data grid; on a
            // combo cell it opens or closes the list.
            if (keyData.Equals(Keys.F4))
            {
                Settings_EnterKey();
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// Ending the edit is deferred through ReqEndEdit to the next AdjustPlotSetting call.
        /// </summary>
        private void MyEdit_SelectionChangeCommitted(object sender, EventArgs e)
        {
            ReqEndEdit = true;
        }

        /// <summary>
        /// Refresh pass that carries out the pending request flags; it does nothing while the page
        /// is hidden, and its flag work needs the plot variable to be found.
        /// </summary>
        public void AdjustGui()
        {
            if (Visible)
            {
                PlotVar MyPlotVar = GetPlotVar();

                if (MyPlotVar != null && Visible)
                {
                    // Column layout and widths are applied before the flags, so split sizing below
                    // measures the adjusted grids.
                    PlotTraceAdjustGui(MyPlotVar);
                    PlotDataAdjustGui(MyPlotVar);
                    // The title is built once, on the first pass that finds the plot variable, and
                    // kept while its text is not empty.
                    if (PageLabel.Text.Length == 0)
                    {
                        PageLabel.Text = ParentProduct.FindTabText(strSelectedTab);
                        if (PageLock)
                        {
                            PageLabel.Text += "  (Read Only)";
                        }

                        string strHelp = ParentProduct.GetHelpText(strHelpSel);
                        if (strHelp.Length > 0)
                        {
                            PageLabel.ToolTipText = strHelp;
                            PageStatusStrip.ShowItemToolTips = true;
                        }
                    }

                    // Reloads the data grid from the selected trace after a selection change or a
                    // cancelled edit.
                    if (ReqShowTrace)
                    {
                        ReqShowTrace = false;
                        ShowSelectedTrace();
                    }
                    if (ReqTraceDraw)
                    {
                        plotControl.Invalidate(true);
                        ReqTraceDraw = false;
                    }
                    // A mouse edit in the plot sets PlotDataChange; the grid is reloaded,
                    // comingFromPlot keeps the trace rows from being rebuilt during the refresh,
                    // and DataChange is told which trace changed.
                    if (plotControl != null && plotControl.PlotDataChange) //redraw after mouse changes plot
                    {
                        ShowSelectedTrace();
                        plotControl.PlotDataChange = false;
                        ParentProduct.ReqShowAllGui = false;
                        ParentProduct.PlotEditTimer = 1;
                        comingFromPlot = true;
                        ParentProduct.DataChange(strPlotVariable, MyPlotVar.TraceSelected, 0);
                    }
                    // A pending cell move from NextEditCell or EditOutOfRange is applied once,
                    // then cleared.
                    if (GuiEditRow >= 0)
                    {
                        SetDataEditCell();
                        GuiEditRow = -1;
                        GuiEditCol = -1;
                    }
                    // Without focus no data cell stays selected, so the thick current-cell border
                    // from PlotDataGrid_CellPainting disappears.
                    if (!PlotDataGrid.Focused)
                    {
                        PlotDataGrid.ClearSelection();
                    }
                    BallDetect();
                    if (ParentProduct.ProductConnected) {
                        plotControl.Invalidate();
                    }

                    // The flag stays set until the trace grid has more than one column, so the
                    // width is measured on real columns.
                    if (RestoreSplitPlot && PlotTraceGrid.ColumnCount > 1)
                    {
                        RestoreSplitPlot = false;
                        RestoreSplitVertical(PlotTraceGrid, PlotSplitContainer);
                    }
                    if (RestoreSplitSetting)
                    {
                        RestoreSplitSetting = false;
                        RestoreSplitHorzonal(PlotSettingGrid, PlotSettingSplit);
                    }
                    // Only clears comingFromPlot, so later refreshes rebuild the trace rows from
                    // the plot variable again.
                    if (RestoreSplitTrace)
                    {
                        RestoreSplitTrace = false;
                        comingFromPlot = false;
                    }
                    // RestoreTraceSelect sets trace 1 and the initial view flags; ShowIniSelect
                    // then moves the edit radio button to it.
                    if (RestoreTraceSel)
                    {
                        RestoreTraceSel = false;
                        RestoreTraceSelect();
                        ShowIniSelect();
                    }
                }
                if (ReqShowGui)
                {
                    ReqShowGui = false;
                    ShowGuiData();
                }
                // AdjustPlotSetting, called at the end of this method, also decrements this
                // counter, so a value of 2 is used up in one call: 2 becomes 1 here and 0 there,
                // each time repainting the error cells.
                if (ReqGuiErrors > 0)
                {
                    ReqGuiErrors--;
                    ShowGuiErrors();
                }
                // Scroll bar positions are handed to the plot on every visible pass, whether or
                // not the plot variable was found.
                if (plotControl != null) {
                    plotControl.ReadScrollBars();
                }
                ShowToolTips();
                AdjustPlotSetting();
            }
        }

        /// <summary>
        /// Sizes the settings panel to its rows. Example: a 24 pixel header and 3 rows of 22 give
        /// 10 + 24 + 66 = 100 pixels. All rows are taken as tall as the first one.
        /// </summary>
        private void RestoreSplitHorzonal(DataGridView MyGrid, SplitContainer MySplit)
        {
            if (MyGrid.RowCount > 0)
            {
                int split = 10;
                split += MyGrid.ColumnHeadersHeight;

                if (MyGrid.RowCount > 0)
                {
                    split += MyGrid.Rows[0].Height * MyGrid.RowCount;
                }
                else
                {
                    split += MyGrid.ColumnHeadersHeight;
                }

                MySplit.SplitterDistance = split;
                MyGrid.Visible = true;
            }
            else
            {
                // With no rows the grid is hidden and the panel keeps a small fixed size.
                MySplit.SplitterDistance = 10; // needs to always be larger than the splitter's FixedPanel
                MyGrid.Visible = false; //minimum display size
            }
            MyGrid.ScrollBars = ScrollBars.Vertical;
        }
        /// <summary>
        /// Sets the left panel width to the trace grid's full column width plus 10, with the name
        /// column measured at its content width rather than its fill width.
        /// </summary>
        private void RestoreSplitVertical(DataGridView MyGrid, SplitContainer MySplit)
        {
            if (MyGrid.ColumnCount >= 4)
            {
                // The name column is switched to AllCells only for the measurement and back to
                // Fill afterwards, so it still stretches with the panel.
                MyGrid.Columns[3].AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
                MySplit.SplitterDistance = MyGrid.Columns.GetColumnsWidth(DataGridViewElementStates.None) + 10;

                MyGrid.Visible = true;
                MyGrid.Columns[3].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            }
            else
            {
                // Fewer than four columns means the grid has not generated its columns yet; the
                // grid is hidden and RestorePlotSplit can size it later.
                MySplit.SplitterDistance = 300; //will be restored after data is available;
                MyGrid.Visible = false; //minimum display size
            }
        }
        /// <summary>
        /// Selects trace 1 for editing and marks every trace for view when shown initially; it
        /// looks the plot up directly rather than through the GetPlotVar cache.
        /// </summary>
        public void RestoreTraceSelect()
        {
            PlotVar MyPlotVar = ParentProduct.FindPlotVar(strPlotVariable);
            if (MyPlotVar != null)
            {
                MyPlotVar.TraceSelected = 1;
                if (MyPlotVar.TraceList != null)
                {
                    foreach (TraceVar MyTraceVar in MyPlotVar.TraceList)
                    {
                        MyTraceVar.IniViewOn = true;
                    }
                }
            }
        }

        /// <summary>
        /// Shows the plot trace help for the name column cell under the mouse; any exception here
        /// is swallowed, so tooltip trouble never stops the refresh pass.
        /// </summary>
        private void ShowToolTips()
        {
            try
            {
                // Tooltips appear only on the tab the product has selected and while no product
                // menu is open.
                if (strSelectedTab == ParentProduct.MainSelectedTab() && !ParentProduct.ProductMenuOpen())
                {
                    if (PlotTraceGrid != null)
                    {
                        Point GridPoint = PlotTraceGrid.PointToClient(Control.MousePosition);
                        DataGridView.HitTestInfo ClickCell = PlotTraceGrid.HitTest(GridPoint.X, GridPoint.Y);
                        if (ClickCell.Type == DataGridViewHitTestType.Cell)
                        {
                            int col = ClickCell.ColumnIndex;
                            int row = ClickCell.RowIndex;
                            // Only the name column has a tooltip; the other columns fall through
                            // and hide it.
                            if (col == 3)
                            {
                                if (row >= 0 && row < PlotTraceGrid.RowCount)
                                {
                                    Rectangle CellRect = PlotTraceGrid.GetCellDisplayRectangle(col, row, false);
                                    // The position is in this panel's coordinates: the panel
                                    // offsets are added to the cell rectangle so the tip appears
                                    // at the cell's bottom-right corner.
                                    int CellX = TitleSplit.Panel2.Location.X + PlotViewSplit.Panel1.Location.X + CellRect.X + CellRect.Width;
                                    int CellY = TitleSplit.Panel2.Location.Y + PlotSettingSplit.Panel2.Location.Y + PlotViewSplit.Panel1.Location.Y + CellRect.Y + CellRect.Height;
                                    // The tip is reshown only when the mouse reaches a cell at a
                                    // new height, so moving within one row does not restart the 10
                                    // second display.
                                    if (CellY != LastPosY)
                                    {
                                        LastPosY = CellY;
                                        TraceToolTip.RemoveAll();
                                        string strToolTip = GetTraceToolTip(row);
                                        TraceToolTip.Show(strToolTip, this, CellX, CellY, 10000);
                                    }
                                    return; //if tool tip is shown on grid, done
                                }
                            }
                        }
                    }
                }
                // Reached whenever no name cell is under the mouse; LastPosY makes the hide run
                // once rather than on every pass.
                if (LastPosY != 0)
                {
                    LastPosY = 0;
                    TraceToolTip.RemoveAll();
                    TraceToolTip.Hide(PlotTraceGrid);
                }
            }
            catch { }
        }
        /// <summary>
        /// Returns the trace help for a grid row, or an empty string for rows outside the list or
        /// without a trace variable.
        /// </summary>
        private string GetTraceToolTip(int row)
        {
            string strHelpText = "";
            if (row >= 0 && row < PlotTraceList.Count)
            {
                PlotTrace MyPlotTrace = PlotTraceList[row];
                if (MyPlotTrace != null)
                {
                    TraceVar MyTraceVar = MyPlotTrace.GetTraceVar();
                    if (MyTraceVar != null)
                    {
                        strHelpText = MyTraceVar.GetTraceHelp();
                        // Help text beginning with "H" is a help key and is replaced by the text
                        // GetHelpText gives for it.
                        if (strHelpText.StartsWith("H"))
                        {
                            strHelpText = ParentProduct.GetHelpText(strHelpText);
                        }
                    }
                }
            }
            return strHelpText;
        }

        /// <summary>
        /// Requests settings panel sizing and clearing of comingFromPlot on the next pass, without
        /// touching the left panel width.
        /// </summary>
        public void AdjustPlotSplit()
        {
            RestoreSplitSetting = true;
            RestoreSplitTrace = true;
        }

        /// <summary>
        /// Also resizes the left panel and resets trace selection and initial view on the next
        /// pass.
        /// </summary>
        public void RestorePlotSplit()
        {
            RestoreSplitSetting = true;
            RestoreSplitTrace = true;
            RestoreSplitPlot = true;
            RestoreTraceSel = true;
        }

        /// <summary>
        /// Loaded on first use. If strMinMax holds only one number, MaxPoints stays -1 and every
        /// call parses the text again.
        /// </summary>
        public int GetMaxPoints()
        {
            if (MaxPoints < 0)
            {
                LoadMinMaxPointCnt();
            }
            return MaxPoints;
        }

        public int GetMinPoints()
        {
            if (MinPoints < 0)
            {
                LoadMinMaxPointCnt();
            }
            return MinPoints;
        }

        /// <summary>
        /// Order of sources: strMinMax, then the grid variable, then 0 and 32. Example: "2,20"
        /// gives 2 and 20; a field that does not parse becomes 0 through TryParse.
        /// </summary>
        private void LoadMinMaxPointCnt()
        {
            if (strMinMax.Length > 0)
            {
                string[] minMax = strMinMax.Split(',');
                if (minMax.Length > 0)
                {
                    int.TryParse(minMax[0], out MinPoints);
                }
                if (minMax.Length > 1)
                {
                    int.TryParse(minMax[1], out MaxPoints);
                }
                return;
            }
            GridVar MyGrid = ParentProduct.FindGridVar(strGridVar);
            if (MyGrid != null)
            {
                // The grid variable limits are cast to int, dropping any fraction.
                MaxPoints = (int) MyGrid.MaxPoints;
                MinPoints = (int) MyGrid.MinPoints;
                return;
            }
            MinPoints = 0;
            MaxPoints = 32;
        }

        /// <summary>
        /// Renames the right-clicked row; a cancelled dialog returns the old name, which is written
        /// back unchanged.
        /// </summary>
        private void RenameItem_Click(object sender, EventArgs e)
        {
            int TraceSel = MouseRowSel;
            string strName = "";
            PlotVar MyPlotVar = GetPlotVar();
            if (MyPlotVar != null)
            {
                if (TraceSel >= 0 && TraceSel < PlotTraceList.Count)
                {
                    PlotTrace MyPlotTrace = PlotTraceList[TraceSel];
                    TraceVar MyTraceVar = MyPlotTrace.GetTraceVar();
                    if (MyTraceVar != null)
                    {
                        string strDefault = MyTraceVar.get_default_name();
                        string strName1 = MyTraceVar.get_display_name();
                        // The dialog shows the current display name for editing and the default
                        // name for reference.
                        strName = DialogUserName(strDefault, strName1);
                        // The name goes to both the grid row and the trace variable, and the
                        // settings rows are refreshed after it.
                        MyPlotTrace.Name = strName;
                        MyTraceVar.set_trace_name(strName);
                        ShowPlotSettingGui();
                    }
                }
            }
        }

        /// <summary>
        /// Exports the right-clicked trace to CSV; the file label joins the page title and the
        /// trace name.
        /// </summary>
        private void ExportItem_Click(object sender, EventArgs e)
        {
            string strCsv;
            if (MouseRowSel >= 0 && MouseRowSel < PlotTraceList.Count)
            {
                TraceVar MyTraceVar = PlotTraceList[MouseRowSel].GetTraceVar();
                if (MyTraceVar != null)
                {
                    // GetExportPlot takes the trace number, not the row, and searches only the
                    // plot's trace list.
                    int TraceSel = MyTraceVar.trace_number;
                    strCsv = GetExportPlot(TraceSel);
                    string strFileLabel = PageLabel.Text + " " + MyTraceVar.get_display_name() + "  ";
                    if (strCsv.Length > 0)
                    {
                        ParentProduct.FileExport(strCsv, strFileLabel);
                    }
                }

            }
        }

        /// <summary>
        /// Asks for a CSV file, reads its lines and hands them to ImportPlot, which asks which
        /// traces to take.
        /// </summary>
        private void ImportItem_Click(object sender, System.EventArgs e)
        {
            string strFileName = ParentProduct.GetImportFileName("csv");
            List<string> strList = ParentProduct.FileImport(strFileName);
            ImportPlot(strList);
        }

        /// <summary>
        /// Shows the rename dialog and returns the edited text on OK, otherwise the old name; the
        /// dialog is disposed either way.
        /// </summary>
        private string DialogUserName(string defaultName, string oldName)
        {
            string newName = oldName;
            DialogUserName MyDialog = new DialogUserName();
            MyDialog.Text = "Rename Trace";
            MyDialog.TextBox1.Text = oldName;
            MyDialog.TextBox2.Text = defaultName;
            if (MyDialog.ShowDialog() == DialogResult.OK)
            {
                newName = MyDialog.TextBox1.Text;
            }
            MyDialog.Dispose();
            return newName;
        }

        /// <summary>
        /// Keeps lines whose text after the first FilterOffset characters starts with strFilter.
        /// Example: offset 5 and filter "AB;" keep "12345AB;7" and drop "12345XB;7"; lines no
        /// longer than the offset are dropped.
        /// </summary>
        private List<string> FilterList(List<string> strList, int FilterOffset, string strFilter)
        {
            List<string> MyList = new List<string>();
            foreach (string strFull in strList)
            {
                if (strFull.Length > FilterOffset)
                {
                    string strName = strFull.Substring(FilterOffset);
                    if (strName.StartsWith(strFilter))
                    {
                        MyList.Add(strFull);
                    }
                }
            }
            return MyList;
        }

        /// <summary>
        /// Writes one MFF record into the plot. The record splits on ';' into at least four fields:
        /// field 2 is "trace,row" and field 3 a string of X and Y hex values packed pair after
        /// pair.
        /// </summary>
        private void SavePgnTrace(string strPgn, int TraceOffset, List<string> NameList, string MffFileName)
        {
            PlotVar CurrentPlot = GetPlotVar();
            if (CurrentPlot != null)
            {
                string[] Args = strPgn.Split(';');
                if (Args.Length >= 4)
                {
                    string[] RowCol = Args[2].Split(',');
                    if (RowCol.Length >= 2)
                    {
                        int TraceSel = 0;
                        int RowNum = 0;
                        string strArg = Args[3];

                        // Fields that do not parse leave trace and row at 0.
                        int.TryParse(RowCol[0], out TraceSel);
                        int.TryParse(RowCol[1], out RowNum);
                        {
                            // The file's trace number is 1-based; its 0-based form picks the name
                            // from NameList, prefixed with the MFF file name without extension.
                            int TraceCnt = TraceSel - 1;
                            string strTrace = "Trace" + TraceCnt.ToString();
                            string strFileName = Path.GetFileNameWithoutExtension(MffFileName);
                            if (TraceCnt < NameList.Count)
                            {
                                strTrace = strFileName + " " + NameList[TraceCnt];
                            }
                            // Adding TraceOffset places the file's traces after the traces the
                            // plot already had; a user trace is created only when that number is
                            // past the current trace and import count.
                            int TraceTotal = TraceSel + TraceOffset;
                            int ImportedCnt = CurrentPlot.GetTraceCnt() + CurrentPlot.GetImportCnt();
                            if (TraceTotal > ImportedCnt)
                            {
                                CurrentPlot.AddUserTrace(strTrace);
                            }

                            // Each point takes xHexCnt then yHexCnt characters. Example: 4 and 4
                            // on a 20 character string read two points; the last 4 characters are
                            // too short for a point and are ignored.
                            int xHexCnt = CurrentPlot.get_x_hex_byte_cnt();
                            int yHexCnt = CurrentPlot.get_y_hex_byte_cnt();
                            while (strArg.Length >= (xHexCnt + yHexCnt))
                            {
                                double xReal = CurrentPlot.HexToRawData(strArg.Substring(0, xHexCnt), "X");
                                strArg = strArg.Substring(xHexCnt);
                                double yReal = CurrentPlot.HexToRawData(strArg.Substring(0, yHexCnt), "Y");
                                strArg = strArg.Substring(yHexCnt);
                                ColorDataPoint MyPoint = new ColorDataPoint(xReal, yReal, "Black", "Black");
                                // Points are written from the record's start row upward in black,
                                // one row per pair.
                                CurrentPlot.SetColorDataPoint(TraceTotal, RowNum, MyPoint, false);
                                RowNum++;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns a new list with every Y raised by OffsetY; X values and the source list are
        /// unchanged.
        /// </summary>
        private List<PointD> OffsetTrace(List<PointD> SrcTrace, double OffsetY)
        {
            List<PointD> DstTrace = new List<PointD>();
            foreach (PointD SrcPoint in SrcTrace)
            {
                PointD DstPoint = new PointD(SrcPoint.X, SrcPoint.Y + OffsetY);
                DstTrace.Add(DstPoint);
            }
            return DstTrace;
        }

        /// <summary>
        /// Builds a point at xData with Y interpolated from the trace by GetTraceY.
        /// </summary>
        private PointD GetPointFromX(List<PointD> SrcTrace, double xData)
        {
            double yData = GetTraceY(SrcTrace, xData);
            PointD MyPointD = new PointD(xData, yData);
            return MyPointD;
        }

        /// <summary>
        /// Both copy commands share one FormCopyTrace instance, created on first use; only the
        /// argument to SelectTraces differs.
        /// </summary>
        public void CopyFromTrace()
        {
            if (CopyTraceBox == null)
            {
                CopyTraceBox = new FormCopyTrace(this);
            }
            CopyTraceBox.SelectTraces(0);
        }

        public void CopyToTrace()
        {
            if (CopyTraceBox == null)
            {
                CopyTraceBox = new FormCopyTrace(this);
            }
            CopyTraceBox.SelectTraces(1);
        }

        /// <summary>
        /// Colours the title light green while the product is connected and the ball's monitor
        /// shows exactly the ball's match text; otherwise it uses the control colour.
        /// </summary>
        private void BallDetect()
        {
            BallVar MyBallVar = null;
            MonitorVar MyMonitorVar = null;
            string strMonSel = "";
            string strDataMatch = "";
            string strMatchValue = "";
            // With no ball id, both strings stay empty and the title keeps the default colour.
            if (strBallVar.Length > 0)
            {
                MyBallVar = ParentProduct.FindBallVar(strBallVar);
                if (MyBallVar != null)
                {
                    strMonSel = MyBallVar.GetMonitorSel();
                    strDataMatch = MyBallVar.GetDataMatch();
                }
                MyMonitorVar = ParentProduct.FindMonitorVar(strMonSel);
                if (MyMonitorVar != null)
                {
                    strMatchValue = MyMonitorVar.get_display_value();
                }
            }
            try
            {
                // An empty match text never turns the title green, even when the monitor value is
                // also empty.
                if (ParentProduct.ProductConnected && strDataMatch.Length > 0 && strMatchValue == strDataMatch)
                {
                    PageLabel.BackColor = Color.LightGreen;
                }
                else
                {
                    PageLabel.BackColor = SystemColors.Control;
                }
            }
            catch { }
        }

        /// <summary>
        /// Records an error cell only when the id is this page's plot id; ReqGuiErrors 1 repaints
        /// it on the next pass.
        /// </summary>
        public void LogGuiError(string strId, int TraceSel, int RowSel, int ColSel)
        {
            if (strPlotVariable == strId && GuiErrorList != null)
            {
                GuiErrorList.Add(new PlotLog(TraceSel, RowSel, ColSel));
                ReqGuiErrors = 1;
            }
        }

        public void SetReplyLoaded()
        {
            PlotVar MyPlotVar = GetPlotVar();
            if (MyPlotVar != null)
            {
                MyPlotVar.SetReplyLoaded();
            }
        }

        /// <summary>
        /// Rebuilds the plot side and the settings rows and asks for the panels to be resized;
        /// errors still listed get two repaint passes, which outlasts the cell styles lost in the
        /// rebuild.
        /// </summary>
        public void ShowGuiData()
        {
            ShowPlotPlotGui();
            ShowPlotSettingGui();

            AdjustPlotSplit();
            if (GuiErrorList.Count > 0)
            {
                ReqGuiErrors = 2;
            }
        }

        /// <summary>
        /// Order matters: math traces are recalculated before the rows and points are read,
        /// imported rows follow the device rows, and the plot redraws last.
        /// </summary>
        public void ShowPlotPlotGui()
        {
            PlotVar MyPlotVar = GetPlotVar();
            if (MyPlotVar != null)
            {
                MyPlotVar.CalcMathTraces();
                ShowTraceList();
                ShowReferenceList();
                ShowSelectedTrace();
                ShowTraceViewOn();
                ShowTraceColors();
                LoadAxisText();
                plotControl.Invalidate(true);
            }
        }

        /// <summary>
        /// Returns the red text of edited cells in both grids to black.
        /// </summary>
        public void ClearDirtyPlot()
        {
            SetFontColor(Color.Black);
        }

        /// <summary>
        /// Looks the plot up by strPlotVariable once and caches it; a failed lookup is repeated on
        /// the next call.
        /// </summary>
        public PlotVar GetPlotVar()
        {
            if (PlotVariable == null)
            {
                PlotVariable = ParentProduct.FindPlotVar(strPlotVariable);
            }
            return PlotVariable;
        }

        public static void PlotColorDefaults()
        {
        }

        /// <summary>
        /// Rebuilds the trace rows from the plot variable; with no rows the data grid, trace grid
        /// and plot are hidden.
        /// </summary>
        public void ShowTraceList()
        {
            PlotVar MyPlotVar = GetPlotVar();
            if (MyPlotVar != null)
            {
                BuildMffTraceList(MyPlotVar);
                bool bShowPlot = true;
                if (PlotTraceList.Count == 0)
                {
                    bShowPlot = false;
                }
                PlotDataGrid.Visible = bShowPlot;
                PlotTraceGrid.Visible = bShowPlot;
                plotControl.Visible = bShowPlot;

                foreach (PlotTrace MyPlotTrace in PlotTraceList)
                {
                    // Only the row whose number equals the selected trace gets the edit radio
                    // button.
                    MyPlotTrace.SetTraceEdit(MyPlotTrace._TraceNumber == MyPlotVar.TraceSelected);
                }
                ShowTraceColors();
                PlotTraceGrid.ClearSelection();
                TraceHighLight();
                // Resetting the count makes PlotTraceAdjustGui reapply the row tooltips after the
                // rebuild.
                ToolTipRowCount = 0;
            }
        }

        /// <summary>
        /// Marks the selected trace for editing and forces it visible; other rows lose the edit
        /// mark but keep their visibility.
        /// </summary>
        public void ShowIniSelect()
        {
            PlotVar MyPlotVar = GetPlotVar();
            if (MyPlotVar != null)
            {
                foreach (PlotTrace MyPlotTrace in PlotTraceList)
                {
                    if (MyPlotTrace._TraceNumber == MyPlotVar.TraceSelected)
                    {
                        MyPlotTrace.View = true;
                        MyPlotTrace.SetTraceEdit(true);
                    }
                    else
                    {
                        MyPlotTrace.SetTraceEdit(false);
                    }
                }
            }
        }

        /// <summary>
        /// Turns every row's view off, then turns on row i when the i-th trace variable has
        /// IniViewOn set, on the page the product finds for this plot's id.
        /// </summary>
        public void ShowIniView()
        {
            PlotVar MyPlotVar = GetPlotVar();
            PagePlot MyPagePlot = ParentProduct.FindPlotPage(MyPlotVar.Id);
            if (MyPlotVar != null && MyPagePlot != null)
            {
                foreach (PlotTrace MyPlotTrace in MyPagePlot.PlotTraceList)
                {
                    MyPlotTrace.View = false;
                }
                int i = 0;
                foreach (TraceVar MyTraceVar in MyPlotVar.TraceList)
                {
                    if (MyPagePlot.PlotTraceList.Count > i && MyTraceVar.IniViewOn)
                    {
                        MyPagePlot.PlotTraceList[i].View = true;
                    }
                    i++;
                }
            }
        }

        /// <summary>
        /// Appends the imported traces and the optional "Load from file" row after the device rows.
        /// </summary>
        public void ShowReferenceList()
        {
            PlotVar MyPlotVar = GetPlotVar();
            if (MyPlotVar != null)
            {
                BuildReferenceList(MyPlotVar);
                AddImportSel();
            }
        }

        /// <summary>
        /// A highlight setting holds a row index: all trace cells are whitened first, then that row
        /// is selected (after a drop-down edit) or painted light green. Example: raw value 2 marks
        /// the third row.
        /// </summary>
        private void TraceHighLight()
        {
            PlotVar MyPlotVar = GetPlotVar();
            if (MyPlotVar != null && MyPlotVar.strSettingHighLight.Length > 0)
            {
                SettingVar MySetVar = ParentProduct.FindSettingVar(MyPlotVar.strSettingHighLight);
                if (MySetVar != null && PlotTraceGrid != null)
                {
                    int col;
                    int row;
                    int colCount = PlotTraceGrid.ColumnCount;
                    for (row = 0; row < PlotTraceGrid.RowCount; row++)
                    {
                        for (col = 0; col < colCount; col++)
                        {
                            PlotTraceGrid[col, row].Style.BackColor = Color.White;
                        }
                    }
                    // The setting's raw value is truncated to an int row index.
                    int RowHighlight = (int)MySetVar.get_raw_data();
                    if (comingFromDropbox)
                    {
                        SelectTrace(RowHighlight);
                    }
                    else
                    {
                        // An index at or past the row count paints nothing.
                        if (RowHighlight < PlotTraceGrid.RowCount)
                        {
                            for (int col2 = 0; col2 < colCount; col2++)
                            {
                                PlotTraceGrid[col2, RowHighlight].Style.BackColor = Color.LightGreen;
                            }
                            PlotTraceGrid.Invalidate();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True when the non-imported rows match the enabled trace variables in count and, in
        /// order, in display name.
        /// </summary>
        private bool MatchTraceList(PlotVar MyPlotVar)
        {
            int PageTraceCnt = 0;
            foreach (PlotTrace MyPlotTrace in PlotTraceList)
            {
                if (!MyPlotTrace.ImportedCsv)
                {
                    PageTraceCnt++;
                }
            }

            int TraceVarCnt = 0;
            foreach (TraceVar MyTrace in MyPlotVar.TraceList)
            {
                if (MyTrace.get_enabled())
                {
                    TraceVarCnt++;
                }
            }
            if (PageTraceCnt != TraceVarCnt)
            {
                return false;
            }
            int TraceSel = 0;
            foreach (TraceVar MyTrace in MyPlotVar.TraceList)
            {
                if (MyTrace.get_enabled())
                {
                    if (TraceSel >= PlotTraceList.Count)
                    {
                        return false;
                    }
                    if (MyTrace.get_display_name() != PlotTraceList[TraceSel].Name)
                    {
                        return false;
                    }
                    TraceSel++;
                }
            }
            return true;
        }

        /// <summary>
        /// Rebuilds the device trace rows while keeping each trace's visibility.
        /// </summary>
        private void BuildMffTraceList(PlotVar MyPlotVar)
        {
            TraceVar MyTraceVar;
            // Each row's View is saved into its trace variable first, so a checkbox change
            // survives the rebuild.
            foreach (PlotTrace MyPlotTrace in PlotTraceList)
            {
                MyTraceVar = MyPlotTrace.GetTraceVar();
                if (MyTraceVar != null)
                {
                    MyTraceVar.SetTraceViewOn(MyPlotTrace.View);
                }
            }

            // After a mouse edit in the plot the rows are kept as they are instead of being
            // rebuilt.
            if (!comingFromPlot)
            {
                PlotTraceList.Clear();
                foreach (TraceVar MyTrace in MyPlotVar.TraceList)
                {
                    if (MyTrace.get_enabled())
                    {
                        // Only enabled traces get rows, numbered 1, 2, … in order through the
                        // first constructor argument.
                        PlotTraceList.Add(new PlotTrace(PlotTraceList.Count + 1, MyTrace.get_display_name(), this, MyTrace));
                    }
                }
            }
            // Visibility is read back from the trace variables after the rebuild.
            foreach (PlotTrace MyPlotTrace in PlotTraceList)
            {
                MyTraceVar = MyPlotTrace.GetTraceVar();
                if (MyTraceVar != null)
                {
                    MyPlotTrace.View = MyTraceVar.TraceViewOn;
                }
            }
        }

        /// <summary>
        /// Copies each trace variable's TraceViewOn to its row.
        /// </summary>
        private void ShowTraceViewOn()
        {
            TraceVar MyTraceVar;
            foreach (PlotTrace MyPlotTrace in PlotTraceList)
            {
                MyTraceVar = MyPlotTrace.GetTraceVar();
                if (MyTraceVar != null)
                {
                    MyPlotTrace.View = MyTraceVar.TraceViewOn;
                }
            }
        }

        /// <summary>
        /// Adds one row per imported trace, numbered after the rows already present; after a mouse
        /// edit in the plot no rows are added, so the existing ones stay.
        /// </summary>
        private void BuildReferenceList(PlotVar MyPlotVar)
        {
            foreach (TraceVar MyTrace in MyPlotVar.ImportList)
            {
                if (MyTrace != null)
                {
                    PlotTrace MyPlotTrace = new PlotTrace(PlotTraceList.Count + 1, MyTrace.get_display_name(), this, MyTrace);
                    if (MyPlotTrace != null)
                    {
                        MyPlotTrace.View = MyTrace.TraceViewOn;
                        if (!comingFromPlot)
                        {
                            PlotTraceList.Add(MyPlotTrace);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes rows, points, colours and axis labels, then has the plot redraw its bitmap.
        /// </summary>
        public void ShowGuiLang()
        {
            PlotVar MyPlotVar = GetPlotVar();
            if (MyPlotVar != null)
            {
                ShowTraceList();
                ShowSelectedTrace();
                ShowTraceColors();
                LoadAxisText();

                plotControl.RedrawBmp();
            }
        }

        /// <summary>
        /// Returns the view flag of the row with this trace number, or false when no row has it.
        /// </summary>
        public bool GetTraceOn(int TraceNumber)
        {
            foreach (PlotTrace MyTrace in PlotTraceList)
            {
                if (MyTrace._TraceNumber == TraceNumber)
                {
                    return MyTrace.View;
                }
            }
            return false;
        }

        private void ShowSelectedTrace()
        {
            PlotVar MyPlotVar = GetPlotVar();
            if (MyPlotVar != null)
            {
                ShowGuiTrace(MyPlotVar.TraceSelected);
            }
        }

        /// <summary>
        /// The string is "monX,monY,mathX,mathY"; missing fields leave earlier values. Example:
        /// "M1,M2" sets only the two axis monitors.
        /// </summary>
        public void LoadPlotConv(string strConv)
        {
            string[] MySplit = strConv.Split(',');
            if (MySplit.Length >= 1)
            {
                strMonX = MySplit[0];
            }
            if (MySplit.Length >= 2)
            {
                strMonY = MySplit[1];
            }
            if (MySplit.Length >= 3)
            {
                strMathSelX = MySplit[2];
            }
            if (MySplit.Length >= 4)
            {
                strMathSelY = MySplit[3];
            }
        }

        /// <summary>
        /// Builds the title and axis labels from the axis monitors; a missing monitor leaves its
        /// name and unit empty, giving for example "  vs  X".
        /// </summary>
        public void LoadAxisText()
        {
            string strXName = "";
            string strXUnits = "";
            string strYName = "";
            string strYUnits = "";

            MonitorVar MyMonX = ParentProduct.FindMonitorVar(strMonX);
            if (MyMonX != null)
            {
                strXName = MyMonX.get_display_name();
                strXUnits = MyMonX.get_display_unit();
            }
            MonitorVar MyMonY = ParentProduct.FindMonitorVar(strMonY);
            if (MyMonY != null)
            {
                strYName = MyMonY.get_display_name();
                strYUnits = MyMonY.get_display_unit();
            }

            TopLabel1.Text = strYName + "  vs  " + strXName;
            BottomLabel1.Text = strXName + "   " + strXUnits;
            LeftLabel1.Text = strYName + "    " + strYUnits;
        }

        /// <summary>
        /// Stores each trace's colour as the fore colour of its colour cell, which DrawColorBox
        /// uses to fill the box; row i is trace i + 1.
        /// </summary>
        public void ShowTraceColors()
        {
            PlotVar MyPlotVar = GetPlotVar();
            if (MyPlotVar != null && PlotTraceGrid.ColumnCount >= 4)
            {
                for (int TraceIndex = 0; TraceIndex < PlotTraceGrid.RowCount; TraceIndex++)
                {
                    Color RowColor = MyPlotVar.get_trace_color(TraceIndex + 1);
                    PlotTraceGrid[2, TraceIndex].Style.ForeColor = RowColor;
                }
            }
        }

        /// <summary>
        /// Imported rows show a button: "-" removes a ghost trace and "+" loads a file, matching
        /// the actions in PlotTraceView_UserEdit.
        /// </summary>
        public string GetButtonText(int row)
        {
            string strText = "+";
            if (row >= 0 && row < PlotTraceList.Count)
            {
                PlotTrace MyPlotTrace = PlotTraceList[row];
                if (MyPlotTrace != null)
                {
                    TraceVar MyTraceVar = MyPlotTrace.GetTraceVar();
                    if (MyTraceVar != null && MyTraceVar.is_ghost_trace())
                    {
                        strText = "-";
                    }
                }
            }
            return strText;
        }

        /// <summary>
        /// Loads a file into an imported row; the extension picks the reader, and a name with none
        /// of the three extensions, as after a cancelled dialog, loads nothing.
        /// </summary>
        private void LoadFileTrace(int row)
        {
            PlotVar MyPlotVar = GetPlotVar();
            if (MyPlotVar != null)
            {
                string strFileName = ParentProduct.GetImportFileName("csv,mff,plt");
                string strTraceName = Path.GetFileNameWithoutExtension(strFileName);
                string strType = Path.GetExtension(strFileName).ToLower();

                if (strType == ".csv")
                {
                    List<string> strList = ParentProduct.FileImport(strFileName);
                    // A CSV file supplies its first trace, which becomes a new user trace attached
                    // to this row and shown.
                    List<PointD> MyPointList = GetImportTraceData(strList, 1);
                    if (MyPointList == null)
                    {
                        return;
                    }
                    TraceVar MyTraceVar = MyPlotVar.AddUserTrace(strTraceName);
                    MyTraceVar.set_point_list(MyPointList, 0, "Black", true);
                    PlotTraceList[row].SetTraceVar(MyTraceVar);
                    SetTraceView(MyTraceVar.trace_number, true);
                    ShowGuiData();
                    AdjustPlotSplit();
                }
                if (strType == ".mff")
                {
                    ImportMffPlot(strFileName);
                }
                if (strType == ".plt")
                {
                    ImportPltTrace(row, strFileName);
                }
            }
        }

        /// <summary>
        /// Splits a hex string into two-character bytes. Example: "0A1F" gives 10 and 31; a
        /// trailing odd character is dropped and an invalid pair gives 0.
        /// </summary>
        private List<int> HexStrToByteList(string strData)
        {
            string strByte = "";
            int Val = 0;

            string strTemp = strData;
            List<int> MyList = new List<int>();
            while (strTemp.Length >= 2)
            {
                strByte = strTemp.Substring(0, 2);
                strTemp = strTemp.Substring(2);
                int.TryParse(strByte, System.Globalization.NumberStyles.HexNumber, null, out Val);
                MyList.Add(Val);
            }
            return MyList;
        }

        /// <summary>
        /// Returns each value multiplied by Mpy as a float. Example: 20 with 0.05 gives 1.
        /// </summary>
        private List<float> MpyList(List<int> SrcList, float Mpy)
        {
            List<float> DstList = new List<float>();
            float Ftemp;
            foreach (int Val in SrcList)
            {
                Ftemp = (float)Val;
                DstList.Add(Ftemp * Mpy);
            }
            return DstList;
        }

        /// <summary>
        /// Removes an imported row and its trace variable from the import list, then has the
        /// imported traces renumbered and the page refreshed.
        /// </summary>
        private void DeleteFileTrace(int RowIndex)
        {
            PlotVar MyPlotVar = GetPlotVar();
            if (MyPlotVar != null)
            {
                if (RowIndex >= 0 && RowIndex < PlotTraceList.Count)
                {
                    PlotTrace MyPlotTrace = PlotTraceList[RowIndex];
                    TraceVar MyTraceVar = MyPlotTrace.GetTraceVar();
                    if (MyTraceVar != null)
                    {
                        MyPlotVar.ImportList.Remove(MyTraceVar);
                    }
                }
                PlotTraceList.RemoveAt(RowIndex);
                MyPlotVar.ImportReNumber();
            }
            ShowGuiData();
            AdjustPlotSplit();
        }

        /// <summary>
        /// Replaces the hub's shared copy buffer with the given points; clearing the clipboard
        /// keeps a CSV path left there from being pasted as well. A null source leaves the buffer
        /// empty.
        /// </summary>
        public void SetCopyTraceList(List<PointD> SrcList)
        {
            Clipboard.Clear();
            List<PointD> DstList = ParentProduct.main_hub.CopyTraceList;
            DstList.Clear();
            if (SrcList != null)
            {
                foreach (PointD SrcPtD in SrcList)
                {
                    DstList.Add(SrcPtD);
                }
            }
        }

        /// <summary>
        /// Fills DstList from the shared buffer, stopping at MaxPoints when it is above 0. Example:
        /// 8 buffered points with MaxPoints 5 give the first 5; 0 copies all.
        /// </summary>
        public void SendCopyTraceList(List<PointD> DstList, int MaxPoints)
        {
            List<PointD> SrcList = ParentProduct.main_hub.CopyTraceList;
            DstList.Clear();
            foreach (PointD SrcPtD in SrcList)
            {
                DstList.Add(SrcPtD);
                if (MaxPoints > 0)
                {
                    if (DstList.Count >= MaxPoints)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Copies the right-clicked trace, using row + 1 as the trace number, into the shared
        /// buffer, creating the buffer first if the hub has none.
        /// </summary>
        public void CopyTrace()
        {
            PlotVar MyPlotVar = GetPlotVar();
            if (MyPlotVar != null)
            {
                if (ParentProduct.main_hub.CopyTraceList == null)
                {
                    ParentProduct.main_hub.CopyTraceList = new List<PointD>();
                }
                SetCopyTraceList(MyPlotVar.GetPointListCopy(MouseRowSel + 1));
            }
        }

        /// <summary>
        /// Imported traces are set directly in red with no undo step; other traces go through the
        /// plot's undo path.
        /// </summary>
        public void SetPointListWithUndo(int TraceSel, List<PointD> MyPointList, int MaxPoints, bool ForceColor)
        {
            PlotVar MyPlotVar = GetPlotVar();
            if (MyPlotVar != null)
            {
                if (MyPlotVar.is_imported_trace(TraceSel))
                {
                    MyPlotVar.SetPointList(TraceSel, MyPointList, MaxPoints, "Red", ForceColor);
                }
                else
                {
                    MyPlotVar.SetPointListWithUndo(TraceSel, MyPointList, MaxPoints, ForceColor);
                }
            }
        }

        /// <summary>
        /// Shows all errors in one message box, one per line; an empty list shows nothing.
        /// </summary>
        private void ShowErrorList(List<string> ErrorList)
        {
            if (ErrorList.Count > 0)
            {
                string MyFullList = "";
                foreach (string strError in ErrorList)
                {
                    MyFullList += strError + "\n";
                }
                MessageBox.Show(MyFullList);
            }
        }

        /// <summary>
        /// Returns a copy with each Y clamped to the range. Example: MinY 0 and MaxY 100 turn 120
        /// into 100 and -5 into 0.
        /// </summary>
        private List<PointD> LimitTraceY(List<PointD> SrcTrace, double MinY, double MaxY)
        {
            List<PointD> DstTrace = new List<PointD>();
            PointD Temp;
            foreach (PointD SrcPoint in SrcTrace)
            {
                Temp = SrcPoint;
                if (Temp.Y > MaxY)
                {
                    Temp.Y = MaxY;
                }
                if (Temp.Y < MinY)
                {
                    Temp.Y = MinY;
                }
                DstTrace.Add(Temp);
            }
            return DstTrace;
        }

        /// <summary>
        /// Divides X by xScale and Y by yScale for each point of a new list.
        /// </summary>
        private List<PointD> ScaleXY(List<PointD> SrcTrace, int xScale, int yScale)
        {
            List<PointD> DstTrace = new List<PointD>();
            foreach (PointD SrcPoint in SrcTrace)
            {
                PointD DstPoint = new PointD(SrcPoint.X / xScale, SrcPoint.Y / yScale);
                DstTrace.Add(DstPoint);
            }
            return DstTrace;
        }

        /// <summary>
        /// Adds the source point farthest from the polyline through DstTrace; ReduceTracePoints
        /// calls it once per extra point, so the detail that deviates most is kept first.
        /// </summary>
        private void AddBestPoint(List<PointD> DstTrace, List<PointD> SrcTrace)
        {
            double xDstMin = DstTrace[0].X;
            double xDstMax = DstTrace[DstTrace.Count - 1].X;
            double maxDeltaY = 0;
            double xData = 0;
            double yData = 0;
            bool PointFound = false;
            foreach (PointD SrcPoint in SrcTrace)
            {
                double xSrc = SrcPoint.X;
                // Source points at or outside the current first and last X are never candidates.
                if (xSrc <= xDstMin || xSrc >= xDstMax)
                {
                    continue;
                }
                double ySrc = SrcPoint.Y;
                double yPlot = GetTraceY(DstTrace, xSrc);
                // Deviation is the absolute difference between the interpolated polyline Y and the
                // source Y. Example: DstTrace (0,0),(10,0) with source points (5,4) and (7,1)
                // picks (5,4).
                double deltaY = yPlot - ySrc;
                if (deltaY < 0)
                {
                    deltaY = -deltaY;
                }
                if (deltaY > maxDeltaY)
                {
                    maxDeltaY = deltaY;
                    xData = xSrc;
                    yData = ySrc;
                    PointFound = true;
                }
            }
            // If every candidate lies on the polyline nothing is added, so the result can have
            // fewer points than asked for.
            if (PointFound)
            {
                PointD PrevPoint = DstTrace[0];
                // The point is inserted between the first neighbours whose X values enclose it,
                // keeping X order.
                for (int CheckIndex = 0; CheckIndex < DstTrace.Count; CheckIndex++)
                {
                    PointD CheckPoint = DstTrace[CheckIndex];
                    if (xData > PrevPoint.X && xData < CheckPoint.X)
                    {
                        DstTrace.Insert(CheckIndex, new PointD(xData, yData));
                        break;
                    }
                    PrevPoint = CheckPoint;
                }
            }
        }

        /// <summary>
        /// Linear interpolation on a trace sorted by X, holding the end values outside its range.
        /// Example: (0,0),(10,20) at x 4 gives 0 + 4·20/10 = 8; an empty list throws.
        /// </summary>
        private double GetTraceY(List<PointD> SrcTrace, double xData)
        {
            PointD FirstPointD = SrcTrace[0];
            PointD LastPointD = SrcTrace[SrcTrace.Count - 1];
            if (xData <= FirstPointD.X)
            {
                return FirstPointD.Y;
            }
            if (xData >= LastPointD.X)
            {
                return LastPointD.Y;
            }
            PointD PrevPointD = FirstPointD;
            foreach (PointD ThisPointD in SrcTrace)
            {
                // An exact X match returns that point's Y without interpolating.
                if (ThisPointD.X == xData)
                {
                    return (ThisPointD.Y);
                }
                if (xData > PrevPointD.X && xData < ThisPointD.X)
                {
                    double yData = PrevPointD.Y + ((xData - PrevPointD.X) * (ThisPointD.Y - PrevPointD.Y) / (ThisPointD.X - PrevPointD.X));
                    return yData;
                }
                PrevPointD = ThisPointD;
            }
            // Reached only when no pair of neighbours encloses xData.
            return 0;
        }

        /// <summary>
        /// Applies fonts to the grids, plot and title, then sets the title panel to 1.5 times the
        /// title font height, capped at the split's height. Example: a 16 pixel font gives 24.
        /// </summary>
        public void SetPageFont(Font MyFont, Font TitleFont, Font BoldFont)
        {
            if (PlotSettingGrid != null)
            {
                PlotSettingGrid.Font = MyFont;
            }
            if (PlotTraceGrid != null)
            {
                PlotTraceGrid.Font = MyFont;
            }
            if (PlotDataGrid != null)
            {
                PlotDataGrid.Font = MyFont;
            }
            if (plotControl != null)
            {
                plotControl.Font = BoldFont;
            }
            PageLabel.Font = TitleFont;
            int Tall = 3 * TitleFont.Height / 2;
            if (Tall > TitleSplit.Height)
            {
                Tall = TitleSplit.Height;
            }
            TitleSplit.SplitterDistance = Tall;
        }

        /// <summary>
        /// Columns are generated from PlotData properties; cells edit on keystroke and data errors
        /// are swallowed.
        /// </summary>
        private void InitPlotDataGrid()
        {
            PlotDataGrid = new DataGridView();
            PlotViewSplit.Panel2.Controls.Add(PlotDataGrid);
            PlotDataGrid.Name = "PlotTraceData";
            PlotDataGrid.AllowUserToAddRows = false;
            PlotDataGrid.AllowUserToDeleteRows = false;
            PlotDataGrid.AutoGenerateColumns = true;
            PlotDataGrid.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;
            PlotDataGrid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            PlotDataGrid.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
            PlotDataGrid.Dock = DockStyle.Fill;
            PlotDataGrid.Location = new Point(0, 0);
            PlotDataGrid.RowHeadersVisible = false;
            PlotDataGrid.EditMode = DataGridViewEditMode.EditOnKeystroke;
            PlotDataGrid.Size = new Size(200, 200);
            PlotDataGrid.BackColor = Color.White;
            PlotDataGrid.BackgroundColor = Color.White;
            PlotDataGrid.DefaultCellStyle.SelectionBackColor = System.Drawing.Color.LightSkyBlue;
            PlotDataGrid.DefaultCellStyle.SelectionForeColor = System.Drawing.Color.Black;
            PlotDataGrid.TabIndex = 1;

            PlotDataList = new BindingList<PlotData>();
            PlotDataGrid.DataSource = PlotDataList;
            PlotDataGrid.KeyDown += new KeyEventHandler(PlotDataGrid_KeyDown);
            PlotDataGrid.Enter += new System.EventHandler(PlotDataGrid_Enter);
            PlotDataGrid.DataError += new DataGridViewDataErrorEventHandler(PlotDataGrid_DataError);
            PlotDataGrid.CellBeginEdit += new DataGridViewCellCancelEventHandler(PlotDataGrid_CellBeginEdit);
            PlotDataGrid.CellValidating += new DataGridViewCellValidatingEventHandler(PlotDataGrid_CellValidating);
            PlotDataGrid.CellPainting += new DataGridViewCellPaintingEventHandler(PlotDataGrid_CellPainting);
        }

        /// <summary>
        /// Puts the X column before the Y column and splits the left panel width between them, once
        /// columns and rows exist.
        /// </summary>
        private void PlotDataAdjustGui(PlotVar MyPlotVar)
        {
            if (PlotDataGrid.Columns.Count > 1 && PlotDataGrid.RowCount > 0)
            {
                PlotDataGrid.Columns["X_Data"].DisplayIndex = 0;
                PlotDataGrid.Columns["Y_Data"].DisplayIndex = 1;
                // Example: a 210 pixel panel gives 200, so each column is 100, or 92 when the
                // grid's vertical scroll bar is shown.
                int SplitDistance = PlotSplitContainer.Panel1.Width - 10;
                int CellWidth = SplitDistance / 2;
                if (PlotDataGrid.Controls[1].Visible)
                {
                    CellWidth -= 8;
                }
                PlotDataGrid.Columns[0].Width = CellWidth;
                PlotDataGrid.Columns[1].Width = CellWidth;
                // A locked page makes the grid read-only and greys every cell.
                if (PageLock)
                {
                    PlotDataGrid.ReadOnly = true;
                    foreach (DataGridViewRow Row in PlotDataGrid.Rows)
                    {
                        foreach (DataGridViewCell Cell in Row.Cells)
                        {
                            Cell.Style.BackColor = SystemColors.Control;
                        }
                    }
                }
                // Selected cells keep the normal background; the thick border from
                // PlotDataGrid_CellPainting marks the current cell instead.
                PlotDataGrid.DefaultCellStyle.SelectionBackColor = PlotDataGrid.DefaultCellStyle.BackColor;

                {
                    MonitorVar MonX = ParentProduct.FindMonitorVar(strMonX);
                    if (MonX != null)
                    {
                        PlotDataGrid.Columns[0].HeaderText = MonX.get_display_name();
                    }
                    MonitorVar MonY = ParentProduct.FindMonitorVar(strMonY);
                    if (MonY != null)
                    {
                        PlotDataGrid.Columns[1].HeaderText = MonY.get_display_name();
                    }
                }
            }
            // A duplicate X found during validation is shown once here, then forgotten.
            if (DuplicateIndex >= 0)
            {
                ShowDuplicateEdit(DuplicateIndex);
                DuplicateIndex = -1;
            }
            // The current cell is kept selected because the custom border is drawn only for a
            // selected current cell.
            if (PlotDataGrid != null && PlotDataGrid.CurrentCell != null && !PlotDataGrid.CurrentCell.Selected)
            {
                PlotDataGrid.CurrentCell.Selected = true;
            }
        }

        /// <summary>
        /// Confirms a data cell edit with Enter; nothing happens while the product reports a
        /// transfer in progress.
        /// </summary>
        private void PlotData_EndEdit()
        {
            if (!ParentProduct.XferIdle)
            {
                return;
            }

            int MyCol = PlotDataGrid.CurrentCell.ColumnIndex;
            int MyRow = PlotDataGrid.CurrentCell.RowIndex;
            // Enter confirms the edit: CellValidating, raised by EndEdit, must not cancel it.
            CellValidatingActive = true;
            try
            {
                PlotDataGrid.EndEdit();
            }
            finally
            {
                CellValidatingActive = false;
            }

            // Checks run only when the grid differs from the plot variable: first the edited cell,
            // then the whole row. Any error shows a range message, requests a full refresh and
            // stops before the plot is changed.
            string strError = "";
            PlotVar MyPlotVar = GetPlotVar();
            if (MyPlotVar != null && !GuiMatchPlotVar())
            {
                strError = CheckCellLimit(MyCol, MyRow);
                if (strError.Length == 0)
                {
                    strError = CheckPointLimits(MyRow);
                }
                if (strError.Length > 0)
                {
                    ParentProduct.ShowRangeMsg(strError, true);
                    ParentProduct.ReqShowAllGui = true;
                    return;
                }

                // A row with both X and Y filled is written to the plot in red; a row missing one
                // side is held in DataEditRow so leaving the cell does not cancel it.
                if (MyRow < PlotDataGrid.RowCount && PlotDataGrid.ColumnCount > 1)
                {
                    if (PlotDataGrid[0, MyRow].Value.ToString().Length > 0 && PlotDataGrid[1, MyRow].Value.ToString().Length > 0)
                    {
                        PlotDataGrid.DefaultCellStyle.SelectionForeColor = Color.Red;
                        PlotDataGrid[MyCol, MyRow].Style.ForeColor = Color.Red;
                        CopyGuiToPlotVar(-1);
                        PlotDataGrid[MyCol, MyRow].Selected = true;
                        DataEditRow = -1;
                    }
                    else
                    {
                        DataEditRow = MyRow;
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the current cell selected and records the trace being edited, so GuiMatchPlotVar
        /// compares with that trace even after the selection changes.
        /// </summary>
        private void PlotDataGrid_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
        {
            PlotVar MyPlotVar = GetPlotVar();
            if (MyPlotVar != null && PlotDataGrid.CurrentCell != null)
            {
                PlotDataGrid.CurrentCell.Selected = true;
                DataEditTrace = MyPlotVar.TraceSelected;
            }
        }

        private bool CellValidatingActive = false;
        /// <summary>
        /// Runs when a cell loses focus: the edit is committed and, when no half-filled row is
        /// pending and the grid differs from the plot, cancelled so the grid is reloaded from the
        /// plot.
        /// </summary>
        private void PlotDataGrid_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
        {
            // EndEdit raises CellValidating again under Mono: that inner call returns at once.
            if (CellValidatingActive)
                return;
            CellValidatingActive = true;
            try
            {
                PlotDataGrid.EndEdit();
                PlotVar MyPlotVar = GetPlotVar();
                if (MyPlotVar != null && DataEditRow < 0 && !GuiMatchPlotVar())
                {
                    PlotDataGrid_CancelEdit();
                }
            }
            finally
            {
                CellValidatingActive = false;
            }
        }

        /// <summary>
        /// Cancelling does not set the validation Cancel flag; ReqShowTrace makes the next pass
        /// overwrite the grid from the plot, and the user is told Enter confirms an edit.
        /// </summary>
        private void PlotDataGrid_CancelEdit()
        {
            PlotDataGrid.EndEdit();
            ReqShowTrace = true;
            if (PlotDataGrid.CurrentCell != null)
            {
                PlotDataGrid.CurrentCell.Style.ForeColor = Color.Black;
                PlotDataGrid.DefaultCellStyle.SelectionForeColor = Color.Black;
                ParentProduct.ShowTimedMessage("Edit canceled\nMust press enter to comfirm edit.", 30);
                PlotDataGrid.CurrentCell.Selected = true;
            }
        }

        /// <summary>
        /// Bad cell values are kept from throwing; validation reports them instead.
        /// </summary>
        private void PlotDataGrid_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
            e.ThrowException = false;
        }

        /// <summary>
        /// Return records the next cell to edit and Delete removes the current point row.
        /// </summary>
        private void PlotDataGrid_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyData == Keys.Return)
            {
                NextEditCell();
            }
            if (e.KeyData == Keys.Delete)
            {
                DeleteEditRow();
            }
        }

        /// <summary>
        /// Entering the grid on a row other than a pending half-filled row above row 0 cancels the
        /// edit when the grid differs from the plot.
        /// </summary>
        private void PlotDataGrid_Enter(object sender, System.EventArgs e)
        {
            if (DataEditRow > 0 && PlotDataGrid != null && PlotDataGrid.CurrentCell != null && PlotDataGrid.CurrentCell.RowIndex != DataEditRow && !GuiMatchPlotVar())
            {
                PlotDataGrid_CancelEdit();
            }
            SelectRowDataGrid(true);
        }

        private void SelectRowDataGrid(bool MySelect)
        {
            if (PlotDataGrid != null && PlotDataGrid.CurrentCell != null)
            {
                PlotDataGrid.CurrentCell.Selected = MySelect;
            }
        }

        /// <summary>
        /// Paints pink the logged cells that belong to the selected trace and lie inside the grid.
        /// </summary>
        public void ShowGuiErrors()
        {
            PlotVar MyPlotVar = GetPlotVar();
            if (MyPlotVar != null)
            {
                foreach (PlotLog GuiLog in GuiErrorList)
                {
                    if (MyPlotVar.TraceSelected == GuiLog.TraceSel)
                    {
                        if (PlotDataGrid.RowCount > GuiLog.RowSel && PlotDataGrid.ColumnCount > GuiLog.ColSel)
                        {
                            PlotDataGrid.Rows[GuiLog.RowSel].Cells[GuiLog.ColSel].Style.BackColor = Color.LightPink;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Whitens the logged cells of the selected trace, then empties the whole list, entries of
        /// other traces included.
        /// </summary>
        public void ClearGuiErrors()
        {
            PlotVar MyPlotVar = GetPlotVar();
            if (MyPlotVar != null)
            {
                foreach (PlotLog GuiLog in GuiErrorList)
                {
                    if (MyPlotVar.TraceSelected == GuiLog.TraceSel)
                    {
                        if (PlotDataGrid.RowCount > GuiLog.RowSel && PlotDataGrid.ColumnCount > GuiLog.ColSel)
                        {
                            PlotDataGrid.Rows[GuiLog.RowSel].Cells[GuiLog.ColSel].Style.BackColor = Color.White;
                        }
                    }
                }
            }
            GuiErrorList.Clear();
        }

        /// <summary>
        /// Deletes the current row only when the list has more than two rows; the 1-based row
        /// number goes to CopyGuiToPlotVar, which writes the grid and removes that point.
        /// </summary>
        private void DeleteEditRow()
        {
            if (PlotDataGrid != null && PlotDataGrid.CurrentCell != null && PlotDataList != null && PlotDataList.Count > 2)
            {
                int RowIndex = PlotDataGrid.CurrentCell.RowIndex;
                int RowToDelete = RowIndex + 1;
                CopyGuiToPlotVar(RowToDelete);
                DataEditRow = -1;
            }
        }

        /// <summary>
        /// Puts a rejected cell back: its value comes from the matching plot point (point number =
        /// row + 1), and cells past the last point are blanked. The cell becomes the next pass's
        /// edit target.
        /// </summary>
        private void EditOutOfRange(DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < PlotDataList.Count)
            {
                PlotVar MyPlotVar = GetPlotVar();
                if (MyPlotVar != null)
                {
                    if (e.RowIndex < MyPlotVar.GetPointCount(MyPlotVar.TraceSelected))
                    {
                        PointD MyPoint = MyPlotVar.GetDataPoint(MyPlotVar.TraceSelected, e.RowIndex + 1);
                        if (e.ColumnIndex == 0)
                        {
                            PlotDataList[e.RowIndex].X_Data = MyPlotVar.RawToDisplayStr(MyPoint.X, "X");
                        }
                        else
                        {
                            PlotDataList[e.RowIndex].Y_Data = MyPlotVar.RawToDisplayStr(MyPoint.Y, "Y");
                        }
                    }
                    else
                    {
                        if (e.ColumnIndex < PlotDataGrid.Columns.Count && e.RowIndex < PlotDataGrid.RowCount)
                        {
                            PlotDataGrid[e.ColumnIndex, e.RowIndex].Value = "";
                        }
                    }
                }
                GuiEditRow = e.RowIndex;
                GuiEditCol = e.ColumnIndex;
            }
        }


        /// <summary>
        /// Checks a row with both values filled against the display limits and for an X equal to
        /// another point of the selected trace; messages are joined and "" means the row is valid.
        /// </summary>
        public string CheckPointLimits(int RowIndex)
        {
            string strList = "";
            PlotVar MyPlotVar = GetPlotVar();
            if (MyPlotVar != null && RowIndex < PlotDataList.Count)
            {
                PlotData MyPlotData = PlotDataList[RowIndex];
                if (MyPlotData.X_Data.Length > 0 && MyPlotData.Y_Data.Length > 0)
                {
                    strList += MyPlotVar.CheckDisplayLimits(MyPlotData.X_Data, "X");
                    strList += MyPlotVar.CheckDisplayLimits(MyPlotData.Y_Data, "Y");
                    string strDup = MyPlotVar.CheckDuplicateX(MyPlotVar.TraceSelected, RowIndex + 1, MyPlotData.X_Data);
                    if (strDup.Length > 0)
                    {
                        strList += strDup;
                        // A duplicate is recorded and both conflicting rows are selected at once.
                        DuplicateIndex = RowIndex;
                        ShowDuplicateEdit(DuplicateIndex);
                    }
                }
            }
            return strList;
        }

        /// <summary>
        /// Checks only the edited column; only X is checked for duplicates, against point number
        /// row + 1 of the selected trace.
        /// </summary>
        private string CheckCellLimit(int ColumnIndex, int RowIndex)
        {
            string strList = "";
            PlotVar MyPlotVar = GetPlotVar();
            if (MyPlotVar != null && RowIndex < PlotDataGrid.RowCount && ColumnIndex < PlotDataGrid.Columns.Count)
            {
                string CellValue = PlotDataGrid[ColumnIndex, RowIndex].Value.ToString();
                if (CellValue.Length > 0)
                {
                    if (ColumnIndex == 0)
                    {
                        strList += MyPlotVar.CheckDisplayLimits(CellValue, "X");
                        string strDup = MyPlotVar.CheckDuplicateX(MyPlotVar.TraceSelected, RowIndex + 1, CellValue);
                        if (strDup.Length > 0)
                        {
                            strList += strDup;
                            DuplicateIndex = RowIndex;
                            ShowDuplicateEdit(DuplicateIndex);
                        }
                    }
                    if (ColumnIndex == 1)
                    {
                        strList += MyPlotVar.CheckDisplayLimits(CellValue, "Y");
                    }
                }
            }
            return strList;
        }

        /// <summary>
        /// Checks each raw X and Y against the limits of the given trace and joins the messages; ""
        /// means every point is inside.
        /// </summary>
        private string CheckListLimits(List<PointD> MyList, int TraceSel)
        {
            string strList = "";
            PlotVar MyPlotVar = GetPlotVar();
            if (MyPlotVar != null && MyList != null)
            {
                foreach (PointD MyPoint in MyList)
                {
                    strList += MyPlotVar.CheckRawLimits(MyPoint.X, "X", TraceSel);
                    strList += MyPlotVar.CheckRawLimits(MyPoint.Y, "Y", TraceSel);
                }
            }
            return strList;
        }

        /// <summary>
        /// Clamps only Y to the plot's raw Y range; X is kept. Example: with Y limits 0 to 50, (3,
        /// 70) becomes (3, 50). A null list gives an empty one.
        /// </summary>
        private List<PointD> ClampDataPoints(List<PointD> MyList)
        {
            List<PointD> NewList = new List<PointD>();
            PlotVar MyPlotVar = GetPlotVar();
            if (MyPlotVar != null && MyList != null)
            {
                double ymin = MyPlotVar.get_y_raw_min();
                double ymax = MyPlotVar.get_y_raw_max();
                foreach (PointD MyPoint in MyList)
                {
                    double x = MyPoint.X;
                    double y = MyPoint.Y;
                    if (y < ymin)
                    {
                        y = ymin;
                    }
                    if (y > ymax)
                    {
                        y = ymax;
                    }
                    NewList.Add(new PointD(x, y));
                }
            }
            return NewList;
        }

        /// <summary>
        /// Selects the X cell of the earlier duplicate, stored 1-based by the plot, and of the
        /// edited row, after clearing any other selection.
        /// </summary>
        private void ShowDuplicateEdit(int EditRowIndex)
        {
            PlotVar MyPlotVar = GetPlotVar();
            if (MyPlotVar != null)
            {
                PlotDataGrid.ClearSelection();
                int RowIndex = MyPlotVar.LastDuplicateSelect - 1;
                if (RowIndex >= 0 && RowIndex < PlotDataGrid.RowCount)
                {
                    PlotDataGrid[0, RowIndex].Selected = true;
                }
                if (EditRowIndex >= 0 && EditRowIndex < PlotDataGrid.RowCount)
                {
                    PlotDataGrid[0, EditRowIndex].Selected = true;
                }
            }
        }

        /// <summary>
        /// True when each grid row shows the same display text as the matching point of the trace
        /// captured at edit start, and rows past the last point are blank.
        /// </summary>
        private bool GuiMatchPlotVar()
        {
            bool DataMatch = true;
            PlotVar MyPlotVar = GetPlotVar();
            if (MyPlotVar != null)
            {
                List<ColorDataPoint> PointList = MyPlotVar.get_point_list(DataEditTrace);
                if (PointList != null)
                {
                    int RowIndex = 0;
                    foreach (PlotData MyData in PlotDataList)
                    {
                        if (RowIndex < PointList.Count)
                        {
                            // X is formatted with the "XX" code and Y with "Y", as display strings
                            // rather than raw values.
                            string strXord = MyPlotVar.RawToDisplayStr(PointList[RowIndex].xRaw, "XX");
                            string strYord = MyPlotVar.RawToDisplayStr(PointList[RowIndex].yRaw, "Y");
                            if (strXord != MyData.X_Data)
                            {
                                DataMatch = false;
                            }
                            if (strYord != MyData.Y_Data)
                            {
                                DataMatch = false;
                            }
                        }
                        else
                        {
                            string strXord = (string)PlotDataGrid[0, RowIndex].Value;
                            string strYord = (string)PlotDataGrid[1, RowIndex].Value;
                            if (strXord.Length > 0 || strYord.Length > 0)
                            {
                                DataMatch = false;
                            }
                        }
                        RowIndex++;
                    }
                }
            }
            return DataMatch;
        }

        /// <summary>
        /// Writes the data grid into the selected trace; only allowed when the product reports
        /// editing enabled.
        /// </summary>
        public void CopyGuiToPlotVar(int RowToDelete)
        {
            if (ParentProduct.EditEnabled())
            {
                PlotVar MyPlotVar = GetPlotVar();
                if (MyPlotVar != null)
                {
                    // The points before the change are kept for the undo step recorded at the end.
                    List<PointD> fromPoints = MyPlotVar.GetPointListCopy(MyPlotVar.TraceSelected);
                    ClearGuiErrors();
                    MyPlotVar.ClearDisplayBlank();
                    // Blank rows are dropped first so point numbers follow only the filled rows.
                    RemoveBlankDataLines();
                    int PointNumber = 1;
                    foreach (PlotData MyPlotData in PlotDataList)
                    {
                        // Rows missing X or Y are skipped; filled rows become points 1, 2, … in
                        // grid order.
                        if (MyPlotData.X_Data.Length > 0 && MyPlotData.Y_Data.Length > 0)
                        {
                            double xRaw = MyPlotVar.DisplayStrToRaw(MyPlotData.X_Data, "X");
                            double yRaw = MyPlotVar.DisplayStrToRaw(MyPlotData.Y_Data, "Y");
                            // An existing point is updated in place and only a coordinate whose
                            // raw value changed turns red; a new point is red on both.
                            ColorDataPoint MyPoint = MyPlotVar.GetColorDataPoint(MyPlotVar.TraceSelected, PointNumber);
                            if (MyPoint != null)
                            {
                                if (MyPoint.xRaw != xRaw)
                                {
                                    MyPoint.strColorX = "Red";
                                }
                                if (MyPoint.yRaw != yRaw)
                                {
                                    MyPoint.strColorY = "Red";
                                }
                                MyPoint.xRaw = xRaw;
                                MyPoint.yRaw = yRaw;
                            }
                            else
                            {
                                MyPoint = new ColorDataPoint(xRaw, yRaw, "Red", "Red");
                            }
                            MyPlotVar.SetColorDataPoint(MyPlotVar.TraceSelected, PointNumber, MyPoint, false);
                            PointNumber++;
                        }
                    }
                    // RowToDelete is 1-based; -1 deletes nothing. Example: three rows with
                    // RowToDelete 2 leave two rows and remove point 2.
                    int RowIndex = RowToDelete - 1;
                    if (RowIndex >= 0 && RowIndex < PlotDataList.Count)
                    {
                        PlotDataList.RemoveAt(RowIndex);
                        MyPlotVar.RemoveDataPoint(MyPlotVar.TraceSelected, RowToDelete);
                    }
                    // RemoveDataPoint is called with the first point past the list, so it removes
                    // the leftover old points until the two counts agree.
                    while (MyPlotVar.GetPointCount(MyPlotVar.TraceSelected) > PlotDataList.Count)
                    {
                        MyPlotVar.RemoveDataPoint(MyPlotVar.TraceSelected, PlotDataList.Count + 1);
                    }
                    // The trace is sorted and deduplicated before the refresh, so the grid shows
                    // the final order.
                    MyPlotVar.SortTrace(MyPlotVar.TraceSelected);
                    MyPlotVar.RemoveDuplicates(MyPlotVar.TraceSelected);
                    ShowGuiData();
                    List<PointD> toPoints = MyPlotVar.GetPointListCopy(MyPlotVar.TraceSelected);
                    // The blank entry row is added only while the trace is below its maximum point
                    // count.
                    if (toPoints.Count < GetMaxPoints())
                    {
                        AddBlankDataLine();
                    }
                    // One undo entry holds the trace's full before and after point lists.
                    List<cUndoTrace> MyUndoList = new List<cUndoTrace>();
                    MyUndoList.Add(new cUndoTrace(MyPlotVar.TraceSelected, fromPoints, toPoints));
                    MyPlotVar.SaveUndo(MyPlotVar.TraceSelected, MyUndoList);
                    ParentProduct.PlotEditTimer = 1;
                    ParentProduct.DataChange(strPlotVariable, MyPlotVar.TraceSelected, 0);
                }
            }
        }

        /// <summary>
        /// Moves the current cell to the pending edit target when it is inside the grid, then
        /// selects it.
        /// </summary>
        public void SetDataEditCell()
        {
            int CurrentRow = -1;
            int CurrentCol = -1;
            if (GuiEditRow >= 0 && GuiEditCol >= 0 && GuiEditCol < PlotDataGrid.Columns.Count && GuiEditRow < PlotDataGrid.RowCount)
            {
                if (PlotDataGrid.CurrentCell != null)
                {
                    CurrentRow = PlotDataGrid.CurrentCell.RowIndex;
                    CurrentCol = PlotDataGrid.CurrentCell.ColumnIndex;
                }
                if (CurrentRow != GuiEditRow || CurrentCol != GuiEditCol)
                {
                    if (PlotDataGrid.CurrentCell != PlotDataGrid[GuiEditCol, GuiEditRow])
                    {
                        PlotDataGrid.CurrentCell = PlotDataGrid[GuiEditCol, GuiEditRow];
                    }
                }
                if (PlotDataGrid.CurrentCell != null)
                {
                    PlotDataGrid.CurrentCell.Selected = true;
                }
            }
        }

        /// <summary>
        /// Loads the trace's points into the data grid as "x,y" or "x,y,xpos,ypos" strings, reusing
        /// existing rows to limit grid churn and dropping extra rows at the end.
        /// </summary>
        public void ShowGuiTrace(int MyTrace)
        {
            string strXord = "";
            string strYord = "";
            string strXpos = "";
            string strYpos = "";
            PlotVar MyPlotVar = GetPlotVar();
            if (MyPlotVar != null)
            {
                List<string> strList = MyPlotVar.GetStrPointList(MyTrace);
                if (strList != null)
                {
                    int RowIndex = 0;
                    foreach (string strXY in strList)
                    {
                        string[] MySplit = strXY.Split(',');
                        if (MySplit.Length > 1)
                        {
                            strXord = MySplit[0];
                            strYord = MySplit[1];
                            // Position fields are declared outside the loop, so a two-field entry
                            // keeps the positions of the last entry that had four.
                            if (MySplit.Length > 3)
                            {
                                strXpos = MySplit[2];
                                strYpos = MySplit[3];
                            }
                            if (RowIndex < PlotDataList.Count)
                            {
                                PlotDataList[RowIndex].Set_X_Data(strXord, strXpos);
                                PlotDataList[RowIndex].Set_Y_Data(strYord, strYpos);
                            }
                            else
                            {
                                PlotDataList.Add(new PlotData(strXord, strYord, this, RowIndex, "Black", "Black"));
                            }
                            RowIndex++;
                        }
                    }
                    while (PlotDataList.Count > strList.Count)
                    {
                        PlotDataList.RemoveAt(PlotDataList.Count - 1);
                    }
                    // A blank row for a new point is added only while below the maximum point
                    // count.
                    if (strList.Count < GetMaxPoints())
                    {
                        AddBlankDataLine();
                    }
                }
                PlotDataGrid.Invalidate();
            }
        }
        /// <summary>
        /// Appends one blank row when the last row has any text; an empty list or one already
        /// ending in a blank row is left alone.
        /// </summary>
        public void AddBlankDataLine()
        {
            if (PlotDataList.Count > 0)
            {
                PlotData FinalBlank = PlotDataList[PlotDataList.Count - 1];
                if (FinalBlank.X_Data.Length > 0 || FinalBlank.Y_Data.Length > 0)
                {
                    PlotDataList.Add(new PlotData("", "", this, PlotDataList.Count, "Black", "Black"));
                }
            }
        }

        /// <summary>
        /// Removes every row with both values empty, walking backwards so removals do not shift
        /// rows not yet visited.
        /// </summary>
        public void RemoveBlankDataLines()
        {
            int ListCount = PlotDataList.Count;
            if (ListCount > 0)
            {
                ListCount--;
                for (int RowIndex = ListCount; RowIndex >= 0; RowIndex--)
                {
                    PlotData PlotLine = PlotDataList[RowIndex];
                    if (PlotLine.X_Data.Length == 0 && PlotLine.Y_Data.Length == 0)
                    {
                        PlotDataList.RemoveAt(RowIndex);
                    }
                }
            }
        }

        /// <summary>
        /// Sets the next edit target: from X to Y in the same row, or from Y to X of the next row.
        /// Example: row 2 column 1 goes to row 3 column 0; on the last row the column stays 1.
        /// </summary>
        private void NextEditCell()
        {
            if (PlotDataGrid != null && PlotDataGrid.CurrentCell != null)
            {
                GuiEditRow = PlotDataGrid.CurrentCell.RowIndex;
                GuiEditCol = PlotDataGrid.CurrentCell.ColumnIndex;
                if (GuiEditCol == 0)
                {
                    GuiEditCol++;
                }
                else
                {
                    if (GuiEditRow >= 0 && GuiEditRow < PlotDataGrid.RowCount - 1)
                    {
                        GuiEditCol = 0;
                        GuiEditRow++;
                    }
                }
            }
        }

        /// <summary>
        /// Sets the text colour of every cell in both grids and resets the selected text colour to
        /// black.
        /// </summary>
        public void SetFontColor(Color MyColor)
        {
            if (PlotDataGrid != null)
            {
                for (int col = 0; col < PlotDataGrid.ColumnCount; col++)
                {
                    for (int row = 0; row < PlotDataGrid.RowCount; row++)
                    {
                        PlotDataGrid[col, row].Style.ForeColor = MyColor;
                        PlotDataGrid.DefaultCellStyle.SelectionForeColor = Color.Black;
                    }
                }
            }
            if (PlotSettingGrid != null)
            {
                for (int col = 0; col < PlotSettingGrid.ColumnCount; col++)
                {
                    for (int row = 0; row < PlotSettingGrid.RowCount; row++)
                    {
                        PlotSettingGrid[col, row].Style.ForeColor = MyColor;
                        PlotSettingGrid.DefaultCellStyle.SelectionForeColor = Color.Black;
                    }
                }
            }
        }

        /// <summary>
        /// True when any non-ghost trace lacks replies. The non-short-circuit |= runs both calls
        /// for each trace, so every trace is painted and reported.
        /// </summary>
        public bool ShowNoReplyPlots()
        {
            bool NoReplyFound = false;
            if (PlotTraceList != null)
            {
                foreach (PlotTrace MyPlotTrace in PlotTraceList)
                {
                    TraceVar MyTraceVar = MyPlotTrace.GetTraceVar();
                    if (MyTraceVar != null && !MyTraceVar.is_ghost_trace())
                    {
                        NoReplyFound |= MyTraceVar.GetNoReplyTrace();
                        NoReplyFound |= ShowNoReplyGrid(MyTraceVar);
                    }
                }
            }

            return NoReplyFound;
        }

        /// <summary>
        /// Sums missing replies over non-ghost traces, from the trace itself and from its points.
        /// </summary>
        public int DetectNoReplyPlots()
        {
            int NoReplyCount = 0;
            if (PlotTraceList != null)
            {
                foreach (PlotTrace MyPlotTrace in PlotTraceList)
                {
                    TraceVar MyTraceVar = MyPlotTrace.GetTraceVar();
                    if (MyTraceVar != null && !MyTraceVar.is_ghost_trace())
                    {
                        NoReplyCount += MyTraceVar.DetectNoReplyTrace();
                        NoReplyCount += DetectNoReplyGrid(MyTraceVar);
                    }
                }
            }
            return NoReplyCount;
        }

        /// <summary>
        /// Runs ClearNoReplyTrace on each trace that has a variable and reports whether any had
        /// missing replies.
        /// </summary>
        public bool ClearNoReplyPlots()
        {
            bool NoReplyFound = false;
            if (PlotTraceList != null)
            {
                foreach (PlotTrace MyPlotTrace in PlotTraceList)
                {
                    TraceVar MyTraceVar = MyPlotTrace.GetTraceVar();
                    if (MyTraceVar != null)
                    {
                        NoReplyFound |= ClearNoReplyTrace(MyTraceVar);
                    }
                }
            }
            return NoReplyFound;
        }

        /// <summary>
        /// Paints each point without a saved reply pink and the others white; the grid is painted
        /// only when this trace is selected. A trace with no points also counts as missing.
        /// </summary>
        private bool ShowNoReplyGrid(TraceVar MyTraceVar)
        {
            bool NoReplyfound = false;
            Color Bgcolor;
            PlotVar MyPlotVar = GetPlotVar();
            if (MyPlotVar != null)
            {
                int PointCount = MyTraceVar.get_point_count();
                if (PointCount == 0)
                {
                    NoReplyfound = true;
                }
                for (int RowIndex = 0; RowIndex < PointCount; RowIndex++)
                {
                    Bgcolor = Color.White;
                    if (!MyTraceVar.GetReplySaved(RowIndex + 1) && RowIndex < PointCount)
                    {
                        Bgcolor = Color.LightPink;
                        NoReplyfound = true;
                    }
                    if (MyPlotVar.TraceSelected == MyTraceVar.trace_number && PlotDataGrid != null && PlotDataGrid.ColumnCount >= 2 && PlotDataGrid.RowCount > RowIndex)
                    {
                        PlotDataGrid[0, RowIndex].Style.BackColor = Bgcolor;
                        PlotDataGrid[1, RowIndex].Style.BackColor = Bgcolor;
                        PlotDataGrid[0, RowIndex].Style.SelectionBackColor = Bgcolor;
                        PlotDataGrid[1, RowIndex].Style.SelectionBackColor = Bgcolor;
                    }
                    // All data colours of the trace are reset to black for each point checked.
                    MyTraceVar.AllDataBlack();
                }
            }
            if (NoReplyfound)
            {
                // One message names the tab, plot and trace ids.
                ParentProduct.ShowNoReplyMsg("Tab: " + strSelectedTab + "  Plot: " + strPlotVariable + "  Trace: " + MyTraceVar.Id);
            }
            return NoReplyfound;
        }

        /// <summary>
        /// Counts missing replies: 1 for an empty trace, else the number of points without a saved
        /// reply. Example: 5 points with 2 unsaved give 2.
        /// </summary>
        private int DetectNoReplyGrid(TraceVar MyTraceVar)
        {
            int NoReplyCount = 0;
            PlotVar MyPlotVar = GetPlotVar();
            if (MyPlotVar != null)
            {
                int PointCount = MyTraceVar.get_point_count();
                if (PointCount == 0)
                {
                    NoReplyCount++;
                }
                for (int RowIndex = 0; RowIndex < PointCount; RowIndex++)
                {
                    if (!MyTraceVar.GetReplySaved(RowIndex + 1) && RowIndex < PointCount)
                    {
                        NoReplyCount++;
                    }
                }
            }
            return NoReplyCount;
        }

        /// <summary>
        /// For each point N without a saved reply the trace's point count is set to N - 1; the loop
        /// still runs to the count read at the start.
        /// </summary>
        private bool ClearNoReplyTrace(TraceVar MyTraceVar)
        {
            bool NoReplyfound = false;
            PlotVar MyPlotVar = GetPlotVar();
            if (MyPlotVar != null)
            {
                int PointCount = MyTraceVar.get_point_count();
                for (int PointNumber = 1; PointNumber <= PointCount; PointNumber++)
                {
                    if (!MyTraceVar.GetReplySaved(PointNumber))
                    {
                        MyTraceVar.set_point_count(PointNumber - 1);
                        NoReplyfound = true;
                    }
                }
            }
            return NoReplyfound;
        }


        /// <summary>
        /// Colours the value column: white, light grey for edit method "C", or pink when no reply
        /// is saved, which overrides grey.
        /// </summary>
        public bool ShowNoReplySettings()
        {
            bool NoReplyFound = false;
            Color Bgcolor;
            int RowIndex = 0;
            int ColIndex = 1;

            if (PlotSettingDisplayList != null)
            {
                foreach (PlotSettingData MyPlotSetData in PlotSettingDisplayList)
                {
                    SettingVar MySetVar = MyPlotSetData.GetSetVar();
                    if (MySetVar != null)
                    {
                        Bgcolor = Color.White;
                        if (MySetVar.get_edit_method() == "C")
                        {
                            Bgcolor = Color.LightGray;
                        }
                        if (!MySetVar.GetReplySaved())
                        {
                            Bgcolor = Color.LightPink;
                            NoReplyFound = true;
                        }
                        if (PlotSettingGrid != null && RowIndex < PlotSettingGrid.RowCount && ColIndex < PlotSettingGrid.ColumnCount)
                        {
                            DataGridViewCell MyCell = PlotSettingGrid[ColIndex, RowIndex];
                            if (MyCell != null)
                            {
                                MyCell.Style.BackColor = Bgcolor;
                                MyCell.Style.SelectionBackColor = Bgcolor;
                                MyCell.Style.ForeColor = Color.Black;
                                MyCell.Style.SelectionForeColor = Color.Black;
                            }
                        }
                        // The row counter advances only for rows that have a setting variable.
                        RowIndex++;
                    }
                }
            }
            return NoReplyFound;
        }

        /// <summary>
        /// Counts settings rows whose setting has no saved reply.
        /// </summary>
        public int DetectNoReplySettings()
        {
            int NoReplyCount = 0;

            if (PlotSettingDisplayList != null)
            {
                foreach (PlotSettingData MyPlotSetData in PlotSettingDisplayList)
                {
                    SettingVar MySetVar = MyPlotSetData.GetSetVar();
                    if (MySetVar != null && !MySetVar.GetReplySaved())
                    {
                        NoReplyCount++;
                    }
                }
            }
            return NoReplyCount;
        }

        /// <summary>
        /// Undo and redo act on the selected trace: the grid is reloaded, the plot redrawn on the
        /// next pass and the product notified.
        /// </summary>
        public void UndoPlot()
        {
            PlotVar MyPlotVar = GetPlotVar();
            if (MyPlotVar != null)
            {
                PlotDataGrid.ClearSelection();
                MyPlotVar.UndoLast(MyPlotVar.TraceSelected);
                ShowSelectedTrace();
                ReqTraceDraw = true;
                ParentProduct.PlotEditTimer = 1;
                ParentProduct.DataChange(strPlotVariable, MyPlotVar.TraceSelected, 0);
            }
        }

        public void RedoPlot()
        {
            PlotVar MyPlotVar = GetPlotVar();
            if (MyPlotVar != null)
            {
                PlotDataGrid.ClearSelection();
                MyPlotVar.RedoLast(MyPlotVar.TraceSelected);
                ShowSelectedTrace();
                ReqTraceDraw = true;
                ParentProduct.PlotEditTimer = 1;
                ParentProduct.DataChange(strPlotVariable, MyPlotVar.TraceSelected, 0);
            }
        }

        /// <summary>
        /// Single-select settings grid with white grid lines; cells edit on keystroke, and the
        /// handlers drive combo boxes and the custom border.
        /// </summary>
        private void InitSettingGrid()
        {
            PlotSettingGrid = new DataGridView();
            PlotSettingGrid.Name = "PlotSettingGrid";
            PlotSettingSplit.Panel1.Controls.Add(PlotSettingGrid);
            PlotSettingGrid.AllowUserToAddRows = false;
            PlotSettingGrid.AllowUserToDeleteRows = false;
            PlotSettingGrid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;
            PlotSettingGrid.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;
            PlotSettingGrid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            PlotSettingGrid.Location = new System.Drawing.Point(3, 3);
            PlotSettingGrid.RowHeadersVisible = false;
            PlotSettingGrid.MultiSelect = false;
            PlotSettingGrid.GridColor = Color.White;
            PlotSettingGrid.BackColor = Color.White;
            PlotSettingGrid.BackgroundColor = Color.White;
            PlotSettingGrid.DefaultCellStyle.SelectionBackColor = System.Drawing.Color.LightSkyBlue;
            PlotSettingGrid.DefaultCellStyle.SelectionForeColor = System.Drawing.Color.Black;
            PlotSettingGrid.Dock = DockStyle.Fill;
            PlotSettingGrid.ShowCellToolTips = false;
            PlotSettingGrid.EditMode = DataGridViewEditMode.EditOnKeystroke;
            PlotSettingGrid.CurrentCellDirtyStateChanged += new EventHandler(PlotSettingGrid_CurrentCellDirtyStateChanged);
            PlotSettingGrid.Enter += new System.EventHandler(PlotSettingGrid_Enter);
            PlotSettingGrid.Leave += new System.EventHandler(PlotSettingGrid_Leave);
            PlotSettingGrid.CellEnter += new DataGridViewCellEventHandler(PlotSettingGrid_CellEnter);
            PlotSettingGrid.CellLeave += new DataGridViewCellEventHandler(PlotSettingGrid_CellLeave);
            PlotSettingGrid.CellClick += new DataGridViewCellEventHandler(PlotSettingGrid_CellClick);
            PlotSettingGrid.DataError += new DataGridViewDataErrorEventHandler(PlotSettingGrid_DataError);
            PlotSettingGrid.CellPainting += new DataGridViewCellPaintingEventHandler(SettingsGrid_CellPainting);
            PlotSettingGrid.EditingControlShowing += new DataGridViewEditingControlShowingEventHandler(PlotSettingGrid_EditingControlShowing);
        }

        /// <summary>
        /// Column setup runs once: it sets column 0 to read-only, which the guard checks, so later
        /// passes skip it.
        /// </summary>
        public void AdjustPlotSetting()
        {
            if (Visible && PlotSettingGrid != null && PlotSettingDisplayList != null && PlotSettingDisplayList.Count > 0
                     && PlotSettingGrid.Columns.Count > 2 && !PlotSettingGrid.Columns[0].ReadOnly)
            {
                PlotSettingGrid.Columns["Func"].DisplayIndex = 0;
                PlotSettingGrid.Columns["Value"].DisplayIndex = 1;
                PlotSettingGrid.Columns["Units"].DisplayIndex = 2;
                PlotSettingGrid.Columns[0].ReadOnly = true;
                PlotSettingGrid.Columns[2].ReadOnly = true;
                PlotSettingGrid.Columns[2].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
                PlotSettingGrid.Columns[1].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;

                int row = 0;
                foreach (PlotSettingData MyPlotSetData in PlotSettingDisplayList)
                {
                    SettingVar MySetVar = MyPlotSetData.GetSetVar();

                    if (MySetVar != null && PlotSettingGrid.RowCount > row && PlotSettingGrid.ColumnCount > 1)
                    {
                        // Each row with a setting may get a combo cell and a help tooltip on its
                        // name.
                        CheckForComboBox(MySetVar, row);
                        string strHelp = ParentProduct.GetHelpText(MySetVar.strHelp);
                        if (strHelp.Length > 0)
                        {
                            PlotSettingGrid.Rows[row].Cells[0].ToolTipText = strHelp;
                        }
                    }
                    row++;
                    PlotSettingGrid.Visible = true;
                    // Set for every row, so the setup pass also resizes the settings panel on the
                    // next AdjustGui call.
                    RestoreSplitSetting = true;
                }                
                if (PageLock)
                {
                    PlotSettingGrid.ReadOnly = true;
                    foreach (DataGridViewRow Row in PlotSettingGrid.Rows)
                    {
                        foreach (DataGridViewCell Cell in Row.Cells)
                        {
                            Cell.Style.BackColor = SystemColors.Control;
                        }
                    }
                }
            }
            // These flags are handled even when the page is hidden or the grid is empty.
            if (ReqShowGui)
            {
                ReqShowGui = false;
                ShowGuiData();
            }
            if (ReqGuiErrors > 0)
            {
                ReqGuiErrors--;
                ShowGuiErrors();
            }
            if (ReqEndEdit)
            {
                ReqEndEdit = false;
                Settings_EndEdit();
            }
        }

        /// <summary>
        /// Switching the selection to the units cell and back drops the value cell out of edit
        /// mode.
        /// </summary>
        private void MomentaryExitCell()
        {
            if (PlotSettingGrid.CurrentCell != null && PlotSettingGrid.CurrentCell.ColumnIndex == 1)
            {
                int MyRow = PlotSettingGrid.CurrentCell.RowIndex;
                PlotSettingGrid[2, MyRow].Selected = true;   //exit edit
                PlotSettingGrid[1, MyRow].Selected = true;   //return focus
            }
        }

        /// <summary>
        /// On a combo cell Enter toggles editing: it ends an open edit or starts one that opens the
        /// list; on other cells it confirms the edit.
        /// </summary>
        private void Settings_EnterKey()
        {
            if (PlotSettingGrid.Focused && PlotSettingGrid.CurrentCell != null)
            {
                if (PlotSettingGrid.CurrentCell.GetType() == typeof(DataGridViewComboBoxCell))
                {
                    if (PlotSettingGrid.CurrentCell.IsInEditMode)
                    {
                        Settings_EndEdit();
                    }
                    else
                    {
                        Settings_BeginEdit();
                    }
                }
                else
                {
                    Settings_EndEdit();
                }
            }
        }

        /// <summary>
        /// Entering and leaving the grid selects and deselects the current cell, which turns the
        /// custom border on and off.
        /// </summary>
        private void PlotSettingGrid_Enter(object sender, System.EventArgs e)
        {
            SelectRow(true);
        }

        private void PlotSettingGrid_Leave(object sender, System.EventArgs e)
        {
            SelectRow(false);
        }

        private void SelectRow(bool MySelect)
        {
            if (PlotSettingGrid != null && PlotSettingGrid.CurrentCell != null)
            {
                PlotSettingGrid.CurrentCell.Selected = MySelect;
            }
        }

        private void PlotSettingGrid_CurrentCellDirtyStateChanged(object sender, EventArgs e)
        {
            if (PlotSettingGrid != null && PlotSettingGrid.CurrentCell != null && PlotSettingGrid.CurrentCell.EditType == typeof(DataGridViewComboBoxEditingControl))
            {
                PlotSettingGrid.EndEdit();           //ends edit for combo box when selection committed
            }
        }

        /// <summary>
        /// A combo cell turns flat when entered while the grid has focus.
        /// </summary>
        private void PlotSettingGrid_CellEnter(object sender, DataGridViewCellEventArgs e)
        {
            if (e.ColumnIndex < PlotSettingGrid.ColumnCount && e.RowIndex < PlotSettingGrid.RowCount)
            {
                if (PlotSettingGrid[e.ColumnIndex, e.RowIndex].GetType() == typeof(DataGridViewComboBoxCell))
                {
                    if (PlotSettingGrid.Focused)
                    {
                        DataGridViewComboBoxCell MyCell = (DataGridViewComboBoxCell)PlotSettingGrid[e.ColumnIndex, e.RowIndex];
                        MyCell.FlatStyle = FlatStyle.Flat;
                    }
                }
            }
        }

        /// <summary>
        /// Leaving a value cell discards unconfirmed text by rewriting the values, so edits must be
        /// confirmed with Enter, F4 or a combo choice first.
        /// </summary>
        private void PlotSettingGrid_CellLeave(object sender, DataGridViewCellEventArgs e)
        {
            if (e.ColumnIndex < PlotSettingGrid.ColumnCount && e.RowIndex < PlotSettingGrid.RowCount && e.ColumnIndex == 1)
            {
                PlotSetting_CancelEdit();
                if (PlotSettingGrid[e.ColumnIndex, e.RowIndex].GetType() == typeof(DataGridViewComboBoxCell))
                {
                    DataGridViewComboBoxCell MyCell = (DataGridViewComboBoxCell)PlotSettingGrid[e.ColumnIndex, e.RowIndex];
                    MyCell.FlatStyle = FlatStyle.Standard;
                }
            }
        }
        /// <summary>
        /// EndEdit stores the typed text in the bound row, then ShowGuiData rewrites each value
        /// from its setting, which drops text that Settings_EndEdit never applied.
        /// </summary>
        private void PlotSetting_CancelEdit()
        {
            PlotSettingGrid.EndEdit();
            ShowGuiData();
            PlotSettingGrid.EditMode = DataGridViewEditMode.EditOnKeystroke;
            if (PlotSettingGrid.CurrentCell != null && PlotSettingGrid.CurrentCell.ColumnIndex == 1)
            {
                PlotSettingGrid.CurrentCell.Style.BackColor = Color.White;
                PlotSettingGrid.CurrentCell.Style.ForeColor = Color.Black;
                PlotSettingGrid.DefaultCellStyle.SelectionForeColor = Color.Black;
                PlotSettingGrid.CurrentCell.Style.Alignment = DataGridViewContentAlignment.MiddleRight;
            }
        }

        /// <summary>
        /// A click on the value of an edit method "B" setting writes "1" to it, and the product is
        /// notified when the write succeeds; any click then starts editing.
        /// </summary>
        private void PlotSettingGrid_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            int RowIndex = 0;
            foreach (PlotSettingData MyPlotSetData in PlotSettingDisplayList)
            {
                if (e.ColumnIndex == 1 && e.RowIndex == RowIndex)
                {
                    SettingVar MySetVar = MyPlotSetData.GetSetVar();
                    if (MySetVar != null && MySetVar.get_edit_method() == "B")
                    {
                        if (MySetVar.CopyGuiToSettingVar("1"))
                        {
                            ParentProduct.DataChange(MySetVar.Id, 0, 0);
                        }
                    }
                }
                RowIndex++;
            }
            Settings_BeginEdit();
        }

        private void PlotSettingGrid_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
            e.ThrowException = false;
        }

        /// <summary>
        /// Draws the current selected value cell with a thin top and left edge and a thick bottom
        /// and right edge; other cells paint normally.
        /// </summary>
        private void SettingsGrid_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            if (e.ColumnIndex < PlotSettingGrid.ColumnCount && e.RowIndex < PlotSettingGrid.RowCount && e.ColumnIndex == 1)
            {
                if (PlotSettingGrid.CurrentCell != null && PlotSettingGrid.CurrentCell.Selected && e.ColumnIndex == PlotSettingGrid.CurrentCell.ColumnIndex && e.RowIndex == PlotSettingGrid.CurrentCell.RowIndex)
                {
                    e.Paint(e.CellBounds, DataGridViewPaintParts.Background | DataGridViewPaintParts.ContentBackground | DataGridViewPaintParts.ContentForeground | DataGridViewPaintParts.ErrorIcon | DataGridViewPaintParts.Focus | DataGridViewPaintParts.SelectionBackground);
                    Rectangle r = e.CellBounds;
                    using (Pen PenThin = new Pen(Color.Black, 1))
                    {
                        e.Graphics.DrawLine(PenThin, r.Left + 1, r.Top + 1, r.Right - 1, r.Top + 1);
                        e.Graphics.DrawLine(PenThin, r.Left + 1, r.Top + 1, r.Left + 1, r.Bottom - 1);
                    }
                    using (Pen PenThick = new Pen(Color.Black, 2))
                    {
                        e.Graphics.DrawLine(PenThick, r.Left + 1, r.Bottom - 2, r.Right - 1, r.Bottom - 2);
                        e.Graphics.DrawLine(PenThick, r.Right - 2, r.Top + 1, r.Right - 2, r.Bottom - 1);
                    }
                    e.Handled = true;
                }
            }
        }
        
        /// <summary>
        /// While editing, the cell turns yellow and left-aligned; a combo cell also opens its list
        /// unless DropDownDisable is set, and its commit is forwarded through ReqEndEdit.
        /// </summary>
        private void PlotSettingGrid_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
        {
            SetCurrentCell();
            if (PlotSettingGrid.CurrentCell != null)
            {
                PlotSettingGrid.CurrentCell.Style.BackColor = Color.Yellow;    //color when cell in edit mode
                PlotSettingGrid.CurrentCell.Style.Alignment = DataGridViewContentAlignment.MiddleLeft;    //show all the items available when showing combo box
                if (PlotSettingGrid.CurrentCell.GetType() == typeof(DataGridViewComboBoxCell) && !DropDownDisable)
                {
                    if (e.Control.GetType() == typeof(DataGridViewComboBoxEditingControl))
                    {
                        DataGridViewComboBoxEditingControl CmbEdtControl = (DataGridViewComboBoxEditingControl)e.Control;
                        if (CmbEdtControl != null)
                        {
                            PlotSettingGrid.EditMode = DataGridViewEditMode.EditOnEnter;        //keydown will put cell into edit mode  
                            CmbEdtControl.DroppedDown = true;
                            CmbEdtControl.SelectionChangeCommitted += new EventHandler(MyEdit_SelectionChangeCommitted);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Starts editing a value cell. The first BeginEdit and EndEdit pair runs with the
        /// drop-down suppressed; the second BeginEdit then shows the editing control with its list
        /// open.
        /// </summary>
        private void Settings_BeginEdit()
        {
            SetCurrentCell();
            if (PlotSettingGrid.CurrentCell != null && PlotSettingGrid.CurrentCell.ColumnIndex == 1) // Action Items
            {
                DropDownDisable = true;
                PlotSettingGrid.BeginEdit(true);
                PlotSettingGrid.EndEdit();
                DropDownDisable = false;
                PlotSettingGrid.BeginEdit(true);
                PlotSettingGrid.EditMode = DataGridViewEditMode.EditOnEnter; //keydown will put cell into edit mode
            }
        }

        /// <summary>
        /// Makes the first selected cell current, so editing follows the selection.
        /// </summary>
        private void SetCurrentCell()
        {
            if (PlotSettingGrid.SelectedCells.Count > 0)
            {
                PlotSettingGrid.CurrentCell = PlotSettingGrid.SelectedCells[0];
            }
        }
        
        /// <summary>
        /// Confirms a settings edit: the cell returns to white and right-aligned, the text is
        /// committed, and a changed value is written to its setting.
        /// </summary>
        private void Settings_EndEdit()
        {
            int ColIndex = PlotSettingGrid.CurrentCell.ColumnIndex;
            int RowIndex = PlotSettingGrid.CurrentCell.RowIndex;

            PlotSettingGrid.EditMode = DataGridViewEditMode.EditOnKeystroke; //keydown will put cell into edit mode
            PlotSettingGrid.CurrentCell.Style.BackColor = Color.White;    //change color after edit
            PlotSettingGrid.CurrentCell.Style.Alignment = DataGridViewContentAlignment.MiddleRight;

            PlotSettingGrid.EndEdit();
            
            if (RowIndex < PlotSettingDisplayList.Count && ColIndex == 1)
            {
                SettingVar MySetVar = PlotSettingDisplayList[RowIndex].GetSetVar();
                string strInput = PlotSettingDisplayList[RowIndex].Value;
                // Values are written only while the product reports both its MFF and data loaded.
                if (MySetVar != null && ParentProduct.MffLoaded && ParentProduct.DataLoaded)
                {
                    string strSetting = MySetVar.get_display_value();
                    string strMethod = MySetVar.get_edit_method();
                    bool StringsAreEqual = true;
                    // Combo settings compare display text; others compare as numbers, where text
                    // that does not parse counts as 0, so "abc" against "0" counts as equal.
                    if (strMethod == "C")
                    {
                        if (strSetting != strInput)    // NOTE, For labels, input is display value
                        {
                            StringsAreEqual = false;
                        }
                    }
                    else
                    {
                        double PlcVal = 0;
                        double InputVal = 0;
                        double.TryParse(strInput, out PlcVal);
                        double.TryParse(strSetting, out InputVal);
                        if (InputVal != PlcVal)
                        {
                            StringsAreEqual = false;
                        }
                    }
                    if (!StringsAreEqual)
                    {
                            // A successful write turns the text red, notifies the product and lets
                            // TraceHighLight select the chosen trace while comingFromDropbox is
                            // true.
                            if (MySetVar.CopyGuiToSettingVar(strInput))
                            {
                                PlotSettingGrid.DefaultCellStyle.SelectionForeColor = Color.Red;   //change color after edit
                                PlotSettingGrid[ColIndex, RowIndex].Style.ForeColor = Color.Red;

                                ParentProduct.DataChange(MySetVar.Id, 0, 0);
                                comingFromDropbox = true;
                                SetTraceSelect(MySetVar);
                                ReqShowGui = true;
                            }
                            comingFromDropbox = false;
                    }
                    else
                    {
                        // An unchanged value still requests a refresh, which restores the
                        // setting's own formatting.
                        ReqShowGui = true;
                    }
                }
            }
        }

        private void SetTraceSelect(SettingVar MySetVar)
        {
            if (MySetVar != null)
            {
                if (MySetVar.get_edit_method() == "C")
                {
                    string EditList = MySetVar.GetEditList();
                    if (EditList.Contains("@T"))
                    {
                        PlotTraceGrid.ClearSelection();
                        TraceHighLight();
                    }
                }
            }
        }

        /// <summary>
        /// Turns the value cell of an edit method "C" setting into a combo box filled from its
        /// comma-separated text. Example: "Off,On" gives two items; rows that already hold a combo
        /// are left alone.
        /// </summary>
        private void CheckForComboBox(SettingVar MySetVar, int RowIndex)
        {
            if (MySetVar.get_edit_method() == "C" && PlotSettingGrid[1, RowIndex].EditType != typeof(DataGridViewComboBoxEditingControl))
            {
                DataGridViewComboBoxCell DropDown = new DataGridViewComboBoxCell();
                string strCombo = MySetVar.get_combo_text();
                string[] list = strCombo.Split(',');
                DropDown.DataSource = list;
                DropDown.MaxDropDownItems = list.Length;
                PlotSettingGrid.Rows[RowIndex].Cells[1] = DropDown;
            }
        }

        /// <summary>
        /// Keeps the display list in step with the settings: entries are replaced only where their
        /// id changed, added at the end or trimmed, so the bound grid keeps unchanged rows.
        /// </summary>
        public void ShowPlotSettingGui()
        {
            if (PlotSettingFullList == null)
            {
                PlotSettingFullList = new List<PlotSettingData>();
                foreach (string strVar in PlotSettingVarList)
                {
                    PlotSettingData MyPlotSetData = new PlotSettingData(strVar, this);
                    PlotSettingFullList.Add(MyPlotSetData);
                }
            }

            int SrcIndex = 0;
            foreach (PlotSettingData MyPlotSetData in PlotSettingFullList)
            {
                bool EnableVariable = false;
                SettingVar MySetVar = MyPlotSetData.GetSetVar();
                if (MySetVar != null)
                {
                    EnableVariable = MySetVar.get_enabled();
                }
                // An entry with an empty id is always shown, as a blank row.
                if (MyPlotSetData.strVariable.Length == 0)
                {
                    EnableVariable = true;  //launch blank for missing variables 
                }
                if (EnableVariable)
                {
                    if (SrcIndex < PlotSettingDisplayList.Count)
                    {
                        PlotSettingData DisPlotSetData = PlotSettingDisplayList[SrcIndex];
                        if (DisPlotSetData.strVariable != MyPlotSetData.strVariable)
                        {
                            PlotSettingDisplayList[SrcIndex] = MyPlotSetData;
                        }
                    }
                    else
                    {
                        PlotSettingDisplayList.Add(MyPlotSetData);
                    }
                    SrcIndex++;
                }
            }
            while (PlotSettingDisplayList.Count > SrcIndex)
            {
                PlotSettingDisplayList.RemoveAt(PlotSettingDisplayList.Count - 1);
            }
            if (PlotSettingGrid.DataSource == null)
            {
                PlotSettingGrid.DataSource = PlotSettingDisplayList;
            }

            SrcIndex = 0;
            foreach (PlotSettingData MyPlotSetData in PlotSettingDisplayList)
            {
                string strName = "";
                string strValue = "";
                string strUnits = "";

                SettingVar MySetVar = MyPlotSetData.GetSetVar();
                if (MySetVar != null)
                {
                    strName = MySetVar.get_display_name();
                    strValue = GetDisplayData(MySetVar, SrcIndex);
                    strUnits = MySetVar.get_display_unit();
                }
                // since most cells don't change, we check to minimize numbers of cell changes
                // changing all cells would slow down the display
                if (MyPlotSetData.Func != strName)
                {
                    MyPlotSetData.Func = strName;
                }
                if (MyPlotSetData.Value != strValue)
                {
                    MyPlotSetData.Value = strValue;
                }
                if (MyPlotSetData.Units != strUnits)
                {
                    MyPlotSetData.Units = strUnits;
                }
                SrcIndex++;
            }
        }

        /// <summary>
        /// For a combo row the text is the list item at the setting's raw index. Example: raw 1
        /// with "Low,Mid,High" gives "Mid"; an index past the end falls back to the display value.
        /// </summary>
        public string GetDisplayData(SettingVar MySetVar, int RowIndex)
        {
            string strValue = MySetVar.get_display_value();
            if (PlotSettingGrid.RowCount > RowIndex && PlotSettingGrid.ColumnCount > 1 && 
                MySetVar.get_edit_method() == "C" && PlotSettingGrid.Rows[RowIndex].Cells[1].EditType == typeof(DataGridViewComboBoxEditingControl))
            {
                DataGridViewComboBoxCell DropDown = (DataGridViewComboBoxCell)PlotSettingGrid.Rows[RowIndex].Cells[1];
                string strCombo = MySetVar.get_combo_text();
                string[] list = strCombo.Split(',');
                DropDown.DataSource = list;
                DropDown.MaxDropDownItems = list.Length;
                int ComboIndex = (int)MySetVar.get_raw_data();
                if (ComboIndex < list.Length)
                {
                    strValue = list[ComboIndex];
                }
            }
            return strValue;
        }

        /// <summary>
        /// Trace grid bound to PlotTraceList; columns are generated from PlotTrace properties and
        /// painted by PlotTraceView_CellPainting.
        /// </summary>
        private void InitPlotTraceGrid()
        {
            PlotTraceGrid = new DataGridView();
            PlotViewSplit.Panel1.Controls.Add(PlotTraceGrid);
            PlotTraceGrid.Name = "PlotTraceView";
            PlotTraceGrid.AllowUserToAddRows = false;
            PlotTraceGrid.AllowUserToDeleteRows = false;
            PlotTraceGrid.AutoGenerateColumns = true;
            PlotTraceGrid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;
            PlotTraceGrid.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;
            PlotTraceGrid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            PlotTraceGrid.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
            PlotTraceGrid.Dock = DockStyle.Fill;
            PlotTraceGrid.Location = new Point(0, 0);
            PlotTraceGrid.RowHeadersVisible = false;
            PlotTraceGrid.Size = new Size(200, 300);
            PlotTraceGrid.GridColor = Color.White;
            PlotTraceGrid.BackColor = Color.White;
            PlotTraceGrid.BackgroundColor = Color.White;
            PlotTraceGrid.TabIndex = 1;

            PlotTraceList = new BindingList<PlotTrace>();
            PlotTraceGrid.DataSource = PlotTraceList;
            PlotTraceGrid.CellPainting += new DataGridViewCellPaintingEventHandler(PlotTraceView_CellPainting);
            PlotTraceGrid.CellMouseClick += new DataGridViewCellMouseEventHandler(PlotTraceView_CellMouseClick);
            PlotTraceGrid.Enter += new EventHandler(PlotTraceGrid_Enter);
            PlotTraceGrid.Leave += new EventHandler(PlotTraceGrid_Leave);
            PlotTraceGrid.MouseDown += new MouseEventHandler(PlotTraceGrid_MouseDown);
            PlotTraceGrid.DataError += new DataGridViewDataErrorEventHandler(PlotTraceGrid_DataError);
            PlotTraceGrid.ShowCellToolTips = false;
        }

        /// <summary>
        /// Builds the trace grid context menu; Paste starts disabled and PlotTraceGrid_MouseDown
        /// updates all three enable states on every press.
        /// </summary>
        private void InitPlotTraceMenu()
        {
            ContextMenuStrip MyLeftSideMenu = new ContextMenuStrip();
            CopyItem = new ToolStripMenuItem();
            CopyItem.Name = "CopyItem";
            CopyItem.Size = new System.Drawing.Size(152, 22);
            CopyItem.Text = "Copy";
            CopyItem.Enabled = true;
            CopyItem.Click += new System.EventHandler(CopyItem_Click);
            PasteItem = new ToolStripMenuItem();
            PasteItem.Name = "PasteItem";
            PasteItem.Size = new System.Drawing.Size(152, 22);
            PasteItem.Text = "Paste";
            PasteItem.Enabled = false;
            PasteItem.Click += new System.EventHandler(PasteItem_Click);
            LoadMffItem = new ToolStripMenuItem();
            LoadMffItem.Name = "LoadMffTraces";
            LoadMffItem.Size = new System.Drawing.Size(152, 22);
            LoadMffItem.Text = "Load Mff Traces";
            LoadMffItem.Enabled = true;
            LoadMffItem.Click += new System.EventHandler(LoadMffItem_Click);
            RenameItem = new ToolStripMenuItem();
            RenameItem.Name = "RenameTrace";
            RenameItem.Size = new System.Drawing.Size(152, 22);
            RenameItem.Text = "Rename Trace";
            RenameItem.Enabled = true;
            RenameItem.Click += new System.EventHandler(RenameItem_Click);
            ExportItem = new ToolStripMenuItem();
            ExportItem.Name = "ExportTrace";
            ExportItem.Size = new System.Drawing.Size(152, 22);
            ExportItem.Text = "Export Trace";
            ExportItem.Enabled = true;
            ExportItem.Click += new System.EventHandler(ExportItem_Click);
            ImportItem = new ToolStripMenuItem();
            ImportItem.Name = "ImportTrace";
            ImportItem.Size = new System.Drawing.Size(152, 22);
            ImportItem.Text = "Import Trace";
            ImportItem.Enabled = true;
            ImportItem.Click += new System.EventHandler(ImportItem_Click);

            MyLeftSideMenu.Items.AddRange(new ToolStripItem[] { CopyItem, PasteItem, LoadMffItem, RenameItem, ExportItem, ImportItem });
            PlotTraceGrid.ContextMenuStrip = MyLeftSideMenu;
        }

        /// <summary>
        /// Column setup runs once, after the first rows exist; afterwards column 0 is read-only and
        /// the guard fails.
        /// </summary>
        private void PlotTraceAdjustGui(PlotVar MyPlotVar)
        {
            if (PlotTraceGrid.Columns.Count > 3 && !PlotTraceGrid.Columns[0].ReadOnly && PlotTraceGrid.RowCount > 0)
            {
                PlotTraceGrid.Columns["Select"].DisplayIndex = 0;
                PlotTraceGrid.Columns["View"].DisplayIndex = 1;
                PlotTraceGrid.Columns["Color"].DisplayIndex = 2;
                PlotTraceGrid.Columns["Name"].DisplayIndex = 3;
                PlotTraceGrid.Columns[0].ReadOnly = true;
                PlotTraceGrid.Columns[1].ReadOnly = true;
                PlotTraceGrid.Columns[2].ReadOnly = true;
                PlotTraceGrid.Columns[3].ReadOnly = true;
                PlotTraceGrid.Columns[3].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
                // The first row starts selected for editing and visible, then ShowIniView and
                // ShowIniSelect apply the stored initial state.
                PlotTraceList[0].SetTraceEdit(true);
                PlotTraceList[0].View = true;
                PlotTraceGrid.Columns[0].HeaderCell.Value = "Sel";
                PlotTraceGrid.Columns[0].HeaderCell.ToolTipText = "Select Trace for Edit";
                PlotTraceGrid.Columns[1].HeaderCell.ToolTipText = "Show Trace Plot";
                PlotTraceGrid.Columns[2].HeaderCell.Value = "";
                PlotTraceGrid.Columns[2].HeaderCell.ToolTipText = "Trace Color";
                PlotTraceGrid.Columns[3].HeaderCell.ToolTipText = "Trace Name";
                PlotTraceGrid.Columns[3].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
                ShowTraceColors();
                PlotTraceGrid.ClearSelection();
                ShowIniView();
                ShowIniSelect();
            }
            // Help tooltips and the current row are refreshed only when the row count changes.
            if (PlotTraceGrid.Columns.Count > 3 && PlotTraceGrid.RowCount != ToolTipRowCount)
            {
                ToolTipRowCount = PlotTraceGrid.RowCount;
                string strHelp = ParentProduct.GetHelpText(MyPlotVar.strHelp);
                if (strHelp.Length > 0)
                {
                    for (int row = 0; row < PlotTraceGrid.RowCount; row++)
                    {
                        for (int col = 0; col < PlotTraceGrid.ColumnCount; col++)
                        {
                            PlotTraceGrid[col, row].ToolTipText = strHelp;
                        }
                    }
                }
                if (MyPlotVar.TraceSelected <= PlotTraceGrid.Rows.Count) //don't select non existent plot
                {
                    // The selected trace number is 1-based, so trace 2 is row 1.
                    PlotTraceGrid.CurrentCell = PlotTraceGrid.Rows[MyPlotVar.TraceSelected - 1].Cells[0];
                }
            }
        }

        private void PlotTraceGrid_Enter(object sender, System.EventArgs e)
        {
            SelectRowTraceGrid(true);
        }

        private void PlotTraceGrid_Leave(object sender, System.EventArgs e)
        {
            SelectRowTraceGrid(false);
        }

        /// <summary>
        /// Copies the right-clicked trace into the shared buffer with its name; a row without a
        /// trace variable uses trace number 0.
        /// </summary>
        private void CopyItem_Click(object sender, System.EventArgs e)
        {
            int TraceSel = 0;
            if (PlotTraceList != null)
            {
                if (MouseRowSel >= 0 && MouseRowSel < PlotTraceList.Count )
                {
                    TraceVar MyTraceVar = PlotTraceList[MouseRowSel].GetTraceVar();
                    if (MyTraceVar != null)
                    {
                        TraceSel = MyTraceVar.trace_number;
                    }
                }
            }
            PlotVar MyPlotVar = GetPlotVar();
            if (MyPlotVar != null && ParentProduct != null && ParentProduct.main_hub.CopyTraceList != null)
            {
                SelectGridCell(3, MouseRowSel);
                SetCopyTraceList(MyPlotVar.GetPointListCopy(TraceSel));
                ParentProduct.main_hub.CopyTraceName = MyPlotVar.GetTraceName(TraceSel);
            }
        }

        /// <summary>
        /// A locked page ignores Paste.
        /// </summary>
        private void PasteItem_Click(object sender, System.EventArgs e)
        {
            if (!PageLock)
            {
                PastePlotTrace();
            }
        }

        private void PlotTraceGrid_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
            e.ThrowException = false;
        }

        /// <summary>
        /// Only left clicks act, with the same handler Space uses.
        /// </summary>
        private void PlotTraceView_CellMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                PlotTraceView_UserEdit(e.ColumnIndex, e.RowIndex);
                PlotTraceGrid.Invalidate();
            }
        }

        /// <summary>
        /// Every press resets the right-clicked row to -1; only a right press inside a cell sets it
        /// and selects that trace, before the menu enable states are worked out.
        /// </summary>
        private void PlotTraceGrid_MouseDown(object sender, MouseEventArgs e)
        {
            MouseRowSel = -1;
            DataGridView.HitTestInfo ClickCell = PlotTraceGrid.HitTest(e.X, e.Y);
            int col = ClickCell.ColumnIndex;
            int row = ClickCell.RowIndex;
            if (col >= 0 && col < PlotTraceGrid.ColumnCount && row >= 0 && row < PlotTraceGrid.RowCount)
            {
                if (e.Button == MouseButtons.Right)
                {
                    MouseRowSel = ClickCell.RowIndex;
                    SelectTrace(MouseRowSel);
                }
            }
            CopyItemEnable();
            PasteItemEnable();
            ImportItemEnable();
            PlotTraceGrid.Invalidate();
        }

        private void SelectRowTraceGrid(bool MySelect)
        {
            if (PlotTraceGrid != null && PlotTraceGrid.CurrentCell != null)
            {
                PlotTraceGrid.CurrentCell.Selected = MySelect;
            }
        }

        /// <summary>
        /// Clears the selection and selects one cell when it lies inside the grid.
        /// </summary>
        private void SelectGridCell(int MyCol, int MyRow)
        {
            PlotTraceGrid.ClearSelection();
            if (MyCol < PlotTraceGrid.ColumnCount && MyRow < PlotTraceGrid.RowCount)
            {
                PlotTraceGrid[MyCol, MyRow].Selected = true;
            }
        }

        /// <summary>
        /// Acts on a trace grid click by column: 0 selects or loads and removes files, 1 toggles
        /// visibility, 2 picks a colour, 3 selects.
        /// </summary>
        private void PlotTraceView_UserEdit(int col, int row)
        {
            PlotVar MyPlotVar = GetPlotVar();
            if (MyPlotVar != null)
            {
                PlotTraceGrid.ClearSelection();

                if (col == 0 && row >= 0 && row < PlotTraceList.Count)
                {
                    SelectTrace(row);
                    // Rows with no trace variable, such as "Load from file", count as imported
                    // here; a ghost trace is removed, any other imported row loads a file.
                    if (isTraceImportedCsv(row))
                    {
                        if (isGhostTrace(row))
                        {
                            DeleteFileTrace(row);
                        }
                        else
                        {
                            LoadFileTrace(row);
                        }
                    }
                }
                if (col == 1)
                {
                    // A header click shows all traces when any is hidden, else hides all; the
                    // selected trace always stays visible.
                    if (row == -1)
                    {
                        bool TurnAllOn = false;
                        foreach (PlotTrace MyPlotTrace in PlotTraceList)
                        {
                            if (!MyPlotTrace.View)
                            {
                                TurnAllOn = true;
                            }
                        }
                        foreach (PlotTrace MyPlotTrace in PlotTraceList)
                        {
                            if (MyPlotTrace._TraceNumber == MyPlotVar.TraceSelected)
                            {
                                MyPlotTrace.View = true;
                            }
                            else
                            {
                                MyPlotTrace.View = TurnAllOn;
                            }
                        }
                    }
                    // A row click toggles that trace, except the selected trace, which stays
                    // visible.
                    if (row >= 0)
                    {
                        foreach (PlotTrace MyPlotTrace in PlotTraceList)
                        {
                            if (MyPlotTrace._TraceNumber == MyPlotVar.TraceSelected)
                            {
                                MyPlotTrace.View = true;
                            }
                            else if (MyPlotTrace._TraceNumber == row + 1)
                            {
                                MyPlotTrace.View = !MyPlotTrace.View;
                            }
                        }
                    }
                    ReqTraceDraw = true;
                }
                if (col == 2 && row >= 0 && row < PlotTraceList.Count)
                {
                    // The colour dialog shares the product's custom colours and saves them back on
                    // OK.
                    ColorDialog MyDialog = new ColorDialog();
                    MyDialog.CustomColors = ParentProduct.GetCustomColors();
                    MyDialog.Color = MyPlotVar.get_trace_color(row + 1);
                    if (MyDialog.ShowDialog(this) == DialogResult.OK)
                    {
                        ParentProduct.PutCustomColors(MyDialog.CustomColors);
                        MyPlotVar.set_trace_color(row + 1, MyDialog.Color);
                        ReqTraceDraw = true;
                    }
                    MyDialog.Dispose();
                    ShowTraceColors();
                }
                if (col == 3 && row >= 0 && row < PlotTraceList.Count)
                {
                    SelectTrace(row);
                }
            }
        }

        /// <summary>
        /// Selects a device trace for editing; imported rows, rows out of range and the trace
        /// already selected are ignored. The data reload and redraw wait for the next pass.
        /// </summary>
        public void SelectTrace(int RowIndex)
        {
            PlotVar MyPlotVar = GetPlotVar();
            if (MyPlotVar != null)
            {
                if (RowIndex >= 0 && RowIndex < PlotTraceList.Count && !isTraceImportedCsv(RowIndex))
                {
                    PlotTraceGrid.ClearSelection();
                    int TraceSel = RowIndex + 1;
                    if (MyPlotVar.TraceSelected != TraceSel)
                    {
                        MyPlotVar.TraceSelected = TraceSel;
                        ReqShowTrace = true;
                        foreach (PlotTrace MyPlotTrace in PlotTraceList)
                        {
                            if (MyPlotTrace._TraceNumber == MyPlotVar.TraceSelected)
                            {
                                MyPlotTrace.View = true;
                                MyPlotTrace.SetTraceEdit(true);
                            }
                            else
                            {
                                MyPlotTrace.SetTraceEdit(false);
                            }
                        }
                        ReqTraceDraw = true;
                    }
                }
            }
        }

        /// <summary>
        /// Custom painting for columns 0 to 2; the name column paints normally.
        /// </summary>
        private void PlotTraceView_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            if (e.RowIndex >= 0)
            {
                bool DisplayOn = true;
                int RowIndex = e.RowIndex;
                if (RowIndex >= 0 && RowIndex < PlotTraceList.Count)
                {
                    bool Selected = PlotTraceList[RowIndex].Select;
                    switch (e.ColumnIndex)
                    {
                        case 0:
                            // Imported rows show a button in column 0, others a radio button
                            // showing the edit selection.
                            if (isTraceImportedCsv(RowIndex))
                            {
                                DrawButtonBox(e, GetButtonText(RowIndex));
                            }
                            else
                            {
                                DrawTraceRadioButton(e, DisplayOn, Selected);
                            }
                            break;
                        case 1:
                            DrawTraceCheckBox(e, DisplayOn, Selected);
                            break;
                        case 2:
                            DrawColorBox(e, DisplayOn, Selected);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// The current selected data cell gets a double black border on every edge; other cells
        /// paint normally.
        /// </summary>
        private void PlotDataGrid_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            if (PlotDataGrid.CurrentCell != null && PlotDataGrid.CurrentCell.Selected && e.ColumnIndex == PlotDataGrid.CurrentCell.ColumnIndex && e.RowIndex == PlotDataGrid.CurrentCell.RowIndex)
            {
                e.Paint(e.CellBounds, DataGridViewPaintParts.Background | DataGridViewPaintParts.ContentBackground | DataGridViewPaintParts.ContentForeground | DataGridViewPaintParts.ErrorIcon | DataGridViewPaintParts.Focus | DataGridViewPaintParts.SelectionBackground);
                Rectangle r = e.CellBounds;
                using (Pen PenThick = new Pen(Color.Black, 2))
                {
                    e.Graphics.DrawLine(PenThick, r.Left, r.Top, r.Right, r.Top);
                    e.Graphics.DrawLine(PenThick, r.Left, r.Top + 2, r.Right, r.Top + 2);
                    e.Graphics.DrawLine(PenThick, r.Left, r.Top, r.Left, r.Bottom);
                    e.Graphics.DrawLine(PenThick, r.Left + 2, r.Top, r.Left + 2, r.Bottom);
                    e.Graphics.DrawLine(PenThick, r.Left + 1, r.Bottom - 1, r.Right - 1, r.Bottom - 1);
                    e.Graphics.DrawLine(PenThick, r.Left + 1, r.Bottom - 3, r.Right - 1, r.Bottom - 3);
                    e.Graphics.DrawLine(PenThick, r.Right - 1, r.Top + 1, r.Right - 1, r.Bottom - 1);
                    e.Graphics.DrawLine(PenThick, r.Right - 3, r.Top + 1, r.Right - 3, r.Bottom - 1);
                }
                e.Handled = true;
            }
        }

        /// <summary>
        /// Fills a centered square half the cell height with the cell's fore colour. Example: a 22
        /// pixel cell gives an 11 pixel square offset by 5 from the center.
        /// </summary>
        public void DrawColorBox(DataGridViewCellPaintingEventArgs e, bool DisplayOn, bool Selected)
        {
            Pen MyBlackPen = new Pen(Color.Black);
            Brush WhiteBrush = new SolidBrush(Color.White);
            Pen MyWhitePen = new Pen(WhiteBrush);
            Brush BoxBrush = new SolidBrush(e.CellStyle.ForeColor);
            int CenterX = e.CellBounds.X + (e.CellBounds.Width / 2);
            int CenterY = e.CellBounds.Y - 1 + (e.CellBounds.Height / 2);
            Brush CellBrush = new SolidBrush(e.CellStyle.BackColor);
            e.Graphics.FillRectangle(CellBrush, e.CellBounds);
            // White bottom and right lines stand in for the grid lines the custom paint covers.
            e.Graphics.DrawLine(MyWhitePen, e.CellBounds.Left, e.CellBounds.Bottom - 1, e.CellBounds.Right - 1, e.CellBounds.Bottom - 1);
            e.Graphics.DrawLine(MyWhitePen, e.CellBounds.Right - 1, e.CellBounds.Top, e.CellBounds.Right - 1, e.CellBounds.Bottom);
            if (DisplayOn)
            {
                int BoxSize = e.CellBounds.Height / 2;
                int HalfBox = BoxSize / 2;
                Rectangle BoxRect = new Rectangle(CenterX - HalfBox, CenterY - HalfBox, BoxSize, BoxSize);
                e.Graphics.FillRectangle(BoxBrush, BoxRect);
                e.Graphics.DrawRectangle(MyBlackPen, BoxRect);
                if (Selected)
                {
                    BoxRect = new Rectangle(e.CellBounds.X, e.CellBounds.Y, e.CellBounds.Width - 1, e.CellBounds.Height - 1);
                    e.Graphics.DrawRectangle(MyBlackPen, BoxRect);
                }
            }
            MyWhitePen.Dispose();
            WhiteBrush.Dispose();
            CellBrush.Dispose();
            BoxBrush.Dispose();
            MyBlackPen.Dispose();
            e.Handled = true;
        }

        /// <summary>
        /// Draws the row's visibility flag as a checkbox.
        /// </summary>
        public void DrawTraceCheckBox(DataGridViewCellPaintingEventArgs e, bool DisplayOn, bool Selected)
        {
            if (PlotTraceList != null && e.RowIndex < PlotTraceList.Count)
            {
                bool CheckOn = PlotTraceList[e.RowIndex].View;
                DrawCheckBox(e, DisplayOn, CheckOn, Selected);
            }
        }

        /// <summary>
        /// Draws the row's edit selection as a radio button.
        /// </summary>
        public void DrawTraceRadioButton(DataGridViewCellPaintingEventArgs e, bool DisplayOn, bool Selected)
        {
            if (PlotTraceList != null && e.RowIndex < PlotTraceList.Count)
            {
                bool ButtonOn = PlotTraceList[e.RowIndex].Select;
                DrawRadioButton(e, DisplayOn, ButtonOn, Selected);
            }
        }

        /// <summary>
        /// A grey fore colour means disabled, giving a lighter circle and border. Example: a 24
        /// pixel cell gives a 12 pixel circle and a 2 pixel inset for the green dot.
        /// </summary>
        public void DrawRadioButton(DataGridViewCellPaintingEventArgs e, bool DisplayOn, bool ButtonOn, bool Selected)
        {
            bool Disabled = (e.CellStyle.ForeColor == Color.Gray);

            Brush MarkBrush = new SolidBrush(Color.Green);
            Brush Whitebrush = new SolidBrush(Color.White);

            Color BoxColor;
            if (Disabled)
            {
                BoxColor = Color.FromArgb(230, 230, 230);
            }
            else
            {
                BoxColor = Color.White;
            }

            Brush BoxBrush = new SolidBrush(BoxColor);

            Color LineColor;
            if (Disabled)
            {
                LineColor = Color.FromArgb(200, 200, 200);
            }
            else
            {
                LineColor = Color.Gray;
            }

            Pen BorderPen = new Pen(LineColor, 2);
            Pen WhitePen = new Pen(Whitebrush);
            Color CellColor;
            if (Selected)
            {
                CellColor = SystemColors.Highlight;
            }
            else
            {
                CellColor = e.CellStyle.BackColor;                           //change color after edit
            }
            Brush CellBrush = new SolidBrush(CellColor);

            int CenterX = e.CellBounds.X + (e.CellBounds.Width / 2);
            int CenterY = e.CellBounds.Y - 1 + (e.CellBounds.Height / 2);
            e.Graphics.FillRectangle(CellBrush, e.CellBounds);
            e.Graphics.DrawLine(WhitePen, e.CellBounds.Left, e.CellBounds.Bottom - 1, e.CellBounds.Right - 1, e.CellBounds.Bottom - 1);
            e.Graphics.DrawLine(WhitePen, e.CellBounds.Right - 1, e.CellBounds.Top, e.CellBounds.Right - 1, e.CellBounds.Bottom);
            if (DisplayOn)
            {
                int BoxSize = e.CellBounds.Height / 2;
                int HalfBox = BoxSize / 2;
                int MarkOffset = BoxSize / 6;
                Rectangle BoxRect = new Rectangle(CenterX - HalfBox, CenterY - HalfBox, BoxSize, BoxSize);
                e.Graphics.FillEllipse(BoxBrush, BoxRect);
                e.Graphics.DrawEllipse(BorderPen, BoxRect);
                BoxRect.Inflate(-MarkOffset, -MarkOffset);
                if (ButtonOn)
                {
                    e.Graphics.FillEllipse(MarkBrush, BoxRect);
                }
            }
            BoxBrush.Dispose();
            MarkBrush.Dispose();
            Whitebrush.Dispose();
            BorderPen.Dispose();
            WhitePen.Dispose();
            CellBrush.Dispose();
            e.Handled = true;
        }

        /// <summary>
        /// Draws a push button with centered text; the cell value must be a bool and true draws it
        /// pushed.
        /// </summary>
        public void DrawButtonBox(DataGridViewCellPaintingEventArgs e, String ButtonText)
        {
            bool ButtonOn = (bool)e.Value;
            bool Disabled = (e.CellStyle.ForeColor == Color.Gray);
            Brush WhiteBrush = new SolidBrush(Color.White);
            Pen WhitePen = new Pen(WhiteBrush);
            Brush CellBrush = new SolidBrush(e.CellStyle.BackColor);
            Brush TextBrush = new SolidBrush(e.CellStyle.ForeColor);
            e.Graphics.FillRectangle(CellBrush, e.CellBounds);

            e.Graphics.DrawLine(WhitePen, e.CellBounds.Left, e.CellBounds.Bottom - 1, e.CellBounds.Right - 1, e.CellBounds.Bottom - 1);
            e.Graphics.DrawLine(WhitePen, e.CellBounds.Right - 1, e.CellBounds.Top, e.CellBounds.Right - 1, e.CellBounds.Bottom);

            ButtonState State = ButtonState.Normal;
            if (ButtonOn)
            {
                State |= ButtonState.Pushed;
            }
            if (Disabled)
            {
                State |= ButtonState.Inactive;
            }
            ControlPaint.DrawButton(e.Graphics, e.CellBounds, State);

            int Width = e.CellBounds.Width;
            SizeF StringSize = new SizeF();
            StringSize = e.Graphics.MeasureString(ButtonText, Font);
            int XAdjusted = (Width - (int)StringSize.Width) / 2;
            // Text is centered horizontally by its measured width and starts one seventh of the
            // cell height from the top.
            Point StringPosition = new Point(e.CellBounds.Left + XAdjusted, e.CellBounds.Top + e.CellBounds.Height / 7);
            e.Graphics.DrawString(ButtonText, Font, TextBrush, StringPosition);

            WhiteBrush.Dispose();
            WhitePen.Dispose();
            CellBrush.Dispose();
            TextBrush.Dispose();
            e.Handled = true;
        }

        /// <summary>
        /// Sets the edit mark of one trace row.
        /// </summary>
        private void SetRadioButtonData(int row, bool EditOn)
        {
            PlotTraceList[row].SetTraceEdit(EditOn);
        }

        /// <summary>
        /// Draws a checkbox half the cell height with a black tick. Example: a 24 pixel cell gives
        /// a 12 pixel box, a 2 pixel tick and a 6 pixel tick area after a 3 pixel inset.
        /// </summary>
        public void DrawCheckBox(DataGridViewCellPaintingEventArgs e, bool DisplayOn, bool CheckMarkOn, bool Selected)
        {
            bool Disabled = (e.CellStyle.ForeColor == Color.Gray);

            Brush CheckBrush = new SolidBrush(Color.Green);
            Brush Whitebrush = new SolidBrush(Color.White);

            Color BoxColor;
            if (Disabled)
            {
                BoxColor = Color.FromArgb(230, 230, 230);
            }
            else
            {
                BoxColor = Color.White;
            }
            Brush BoxBrush = new SolidBrush(BoxColor);

            Color LineColor;
            if (Disabled)
            {
                LineColor = Color.FromArgb(200, 200, 200);
            }
            else
            {
                LineColor = Color.Gray;
            }
            Pen BorderPen = new Pen(LineColor, 2);
            Pen WhitePen = new Pen(Whitebrush); 
            
            Color CellColor;
            if (Selected)
            {
                CellColor = SystemColors.Highlight;
            }
            else
            {
                CellColor = e.CellStyle.BackColor;                           //change color after edit
            }
            Brush CellBrush = new SolidBrush(CellColor);

            int CenterX = e.CellBounds.X + (e.CellBounds.Width / 2);
            int CenterY = e.CellBounds.Y - 1 + (e.CellBounds.Height / 2);
            e.Graphics.FillRectangle(CellBrush, e.CellBounds);
            e.Graphics.DrawLine(WhitePen, e.CellBounds.Left, e.CellBounds.Bottom - 1, e.CellBounds.Right - 1, e.CellBounds.Bottom - 1);
            e.Graphics.DrawLine(WhitePen, e.CellBounds.Right - 1, e.CellBounds.Top, e.CellBounds.Right - 1, e.CellBounds.Bottom);
            if (DisplayOn)
            {
                int BoxSize = e.CellBounds.Height / 2;
                Rectangle BoxRect = new Rectangle(CenterX - BoxSize / 2, CenterY - BoxSize / 2, BoxSize, BoxSize);
                e.Graphics.FillRectangle(BoxBrush, BoxRect);
                e.Graphics.DrawRectangle(BorderPen, BoxRect);
                if (CheckMarkOn)
                {
                    // Tick thickness is a sixth of the box, at least 2 pixels.
                    int Thick = BoxSize / 6;
                    if (Thick < 2)
                    {
                        Thick = 2;
                    }
                    Pen CheckPen = new Pen(Color.Black, Thick);
                    BoxRect.Inflate(-BoxSize / 4, -BoxSize / 4);
                    int rectHeight = BoxRect.Height;
                    int Left = BoxRect.X;
                    int MidLeft = BoxRect.Y + rectHeight / 2;
                    int MidRight = BoxRect.X + rectHeight / 3;
                    int Bottom = BoxRect.Y + rectHeight;
                    int Right = BoxRect.X + rectHeight;
                    int Top = BoxRect.Y;
                    // The tick runs from the left middle down to a third across the bottom, then
                    // up to the top right.
                    e.Graphics.DrawLine(CheckPen, Left, MidLeft, MidRight, Bottom);
                    e.Graphics.DrawLine(CheckPen, MidRight, Bottom, Right, Top);
                    CheckPen.Dispose();
                }
            }
            CheckBrush.Dispose();
            BoxBrush.Dispose();
            Whitebrush.Dispose();
            BorderPen.Dispose();
            WhitePen.Dispose();
            CellBrush.Dispose();
            e.Handled = true;
        }

        /// <summary>
        /// Copy is enabled only for a right-clicked row whose trace is visible.
        /// </summary>
        private void CopyItemEnable()
        {
            if (PlotTraceGrid.Visible && PlotTraceList != null && MouseRowSel >= 0 && MouseRowSel < PlotTraceList.Count)
            {
                PlotTrace MyPlotTrace = PlotTraceList[MouseRowSel];
                if (MyPlotTrace != null && MyPlotTrace.View)
                {
                    CopyItem.Enabled = true;
                    return;
                }
            }
            CopyItem.Enabled = false;
        }
        /// <summary>
        /// Paste rules: a CSV path on the clipboard may go to a row without a trace or to an
        /// imported trace; a non-empty copy buffer may go to a row without a trace, never to a math
        /// trace, and otherwise only to a visible trace.
        /// </summary>
        private void PasteItemEnable()
        {
            bool TraceEnabled = false;
            TraceVar MyTraceVar = null;
            if (PlotTraceGrid.Visible && !PageLock)
            {
                if (PlotTraceList != null && MouseRowSel >= 0 && MouseRowSel < PlotTraceList.Count)
                {
                    PlotTrace MyPlotTrace = PlotTraceList[MouseRowSel];
                    if (MyPlotTrace != null)
                    {
                        MyTraceVar = MyPlotTrace.GetTraceVar();
                        TraceEnabled = MyPlotTrace.View;
                    }
                }
                if (ClipBoard_Contains_Csv())
                {
                    if (MyTraceVar == null || MyTraceVar.is_imported_trace())
                    {
                        PasteItem.Enabled = true;
                        return;
                    }
                }
                if (ParentProduct.main_hub.CopyTraceList.Count > 0)
                {
                    if (MyTraceVar == null)
                    {
                        PasteItem.Enabled = true;
                        return;
                    }
                    if (MyTraceVar != null && MyTraceVar.is_math_trace())
                    {
                        PasteItem.Enabled = false;
                        return;
                    }
                    if (TraceEnabled)
                    {
                        PasteItem.Enabled = true;
                        return;
                    }
                }
            }
            PasteItem.Enabled = false;
        }

        /// <summary>
        /// Import Trace is enabled only for a right-clicked device trace on an unlocked, visible
        /// grid.
        /// </summary>
        private void ImportItemEnable()
        {
            TraceVar MyTraceVar = null;
            if (PlotTraceGrid.Visible && !PageLock)
            {
                if (PlotTraceList != null && MouseRowSel >= 0 && MouseRowSel < PlotTraceList.Count)
                {
                    PlotTrace MyPlotTrace = PlotTraceList[MouseRowSel];
                    if (MyPlotTrace != null)
                    {
                        MyTraceVar = MyPlotTrace.GetTraceVar();
                        if (MyTraceVar != null && !MyTraceVar.is_imported_trace())
                        {
                            ImportItem.Enabled = true;
                            return;
                        }
                    }
                }
            }
            ImportItem.Enabled = false;
        }

        /// <summary>
        /// The clipboard CSV is tried first; when it imports, it clears the copy buffer, so one
        /// action never pastes both.
        /// </summary>
        public void PastePlotTrace()
        {
            PasteFromClipBoard();
            PasteFromCopyBuffer();
        }

        /// <summary>
        /// Imports the first trace of the CSV file named on the clipboard as a new user trace,
        /// after the path is checked to exist and end with ".csv".
        /// </summary>
        private void PasteFromClipBoard()
        {
            PlotVar MyPlotVar = GetPlotVar();
            if (MyPlotVar != null)
            {
                IDataObject data = Clipboard.GetDataObject();
                if (data != null && data.GetDataPresent(DataFormats.Text))
                {
                    string strFileName = (string)data.GetData(DataFormats.Text);
                    if (File.Exists(strFileName) && strFileName.EndsWith(".csv"))
                    {
                        // The last grid row loses its edit mark before the new trace is added.
                        int RowIndex = PlotTraceGrid.RowCount - 1;
                        SetRadioButtonData(RowIndex, false);
                        Clipboard.Clear();
                        ParentProduct.main_hub.CopyTraceList.Clear();
                        string strTraceName = Path.GetFileNameWithoutExtension(strFileName);
                        List<string> strList = ParentProduct.FileImport(strFileName);
                        List<PointD> MyPointList = GetImportTraceData(strList, 1);

                        TraceVar MyTraceVar = MyPlotVar.AddUserTrace(strTraceName);
                        if (MyTraceVar != null)
                        {
                            MyTraceVar.set_point_list(MyPointList, 0, "Black", true);
                            SetTraceView(MyTraceVar.trace_number, true);
                        }
                        ShowGuiData();
                        AdjustPlotSplit();
                    }
                }
            }
        }

        /// <summary>
        /// Three targets. A device trace under the mouse is overwritten after resampling, with
        /// undo. A row past the device count creates an imported copy. No trace creates an
        /// imported copy too. The buffer is cleared afterwards, so one copy pastes once.
        /// </summary>
        private void PasteFromCopyBuffer()
        {
            int TraceSel = 0;
            TraceVar MyTraceVar = null;

            if (ParentProduct.main_hub.CopyTraceList.Count > 0)
            {
                string strCopyName = ParentProduct.main_hub.CopyTraceName;
                List<PointD> MyCopyList = ParentProduct.main_hub.CopyTraceList;
                if (PlotTraceList != null)
                {
                    if (MouseRowSel >= 0 && MouseRowSel < PlotTraceList.Count)
                    {
                        PlotTrace MyPlotTrace = PlotTraceList[MouseRowSel];
                        if (MyPlotTrace != null)
                        {
                            MyTraceVar = MyPlotTrace.GetTraceVar();
                        }
                    }
                    if (MyTraceVar != null)
                    {
                        TraceSel = MyTraceVar.trace_number;
                    }
                    PlotVar MyPlotVar = GetPlotVar();
                    if (MyPlotVar != null)
                    {
                        string toName = MyPlotVar.GetTraceName(TraceSel);
                        if (TraceSel > 0 && TraceSel <= MyPlotVar.TraceList.Count)
                        {
                            SelectGridCell(3, TraceSel - 1);
                            // A device trace target goes through the resampling dialog, then is
                            // padded up to the minimum count, then written with undo.
                            int MaxPoints = GetMaxPoints();
                            int MinPoints = GetMinPoints();
                            MyCopyList = ReduceTracePoints(MyCopyList, MaxPoints, toName, strCopyName, TraceSel);
                            MyCopyList = IncreaseTracePoints(MyCopyList, MinPoints);
                            SetPointListWithUndo(TraceSel, MyCopyList, GetMaxPoints(), false);
                            SetTraceView(TraceSel, true);
                            ShowGuiData();
                            ParentProduct.PlotEditTimer = 1;
                            ParentProduct.DataChange(MyPlotVar.Id, TraceSel, 0);
                        }
                        // Imported traces are numbered past the device traces.
                        if (TraceSel > MyPlotVar.TraceList.Count)
                        {
                            // Example: "Trace 1" becomes "Trace 1 Copy"; a name already ending in
                            // "Copy" is kept.
                            if (!strCopyName.EndsWith("Copy"))
                            {
                                strCopyName = strCopyName + " Copy";
                            }
                            TraceSel = MyPlotVar.AddImportedTrace(strCopyName, TraceSel);
                            MyPlotVar.SetPointList(TraceSel, MyCopyList, 0, "Red", false);
                            SetTraceView(TraceSel, true);
                            ShowGuiData();
                        }
                        if (TraceSel == 0)
                        {
                            if (!strCopyName.EndsWith("Copy"))
                            {
                                strCopyName = strCopyName + " Copy";
                            }
                            TraceSel = MyPlotVar.AddImportedTrace(strCopyName, TraceSel);
                            MyPlotVar.SetPointList(TraceSel, MyCopyList, 0, "Red", false);
                            SetTraceView(TraceSel, true);
                            AdjustPlotSplit();
                            ShowGuiData();
                        }
                    }
                }
                // The buffer is emptied whatever the target, so one copy pastes once.
                ParentProduct.main_hub.CopyTraceList.Clear();
            }
        }

        /// <summary>
        /// Appends the "Load from file" row with no trace variable; after a mouse edit in the plot
        /// no row is added, but the last row is still set hidden.
        /// </summary>
        public void AddImportSel()
        {
            if (ImportSel > 0)
            {
                PlotTrace MyPlotTrace = new PlotTrace(PlotTraceList.Count + 1, "Load from file", this, null);
                MyPlotTrace.ImportedCsv = true;
                if (!comingFromPlot)
                {
                    PlotTraceList.Add(MyPlotTrace);
                }
                PlotTraceList[PlotTraceList.Count - 1].View = false;
            }
        }

        /// <summary>
        /// Reads the MFF file's lines and writes every record for this plot id, placing its traces
        /// after the plot's current device and imported traces.
        /// </summary>
        private void ImportMffPlot(string MffFileName)
        {
            if (MffFileName.Length > 0)
            {
                PlotVar CurrentPlot = GetPlotVar();
                if (CurrentPlot != null)
                {
                    int TraceCnt = CurrentPlot.GetTraceCnt() + CurrentPlot.GetImportCnt();
                    List<string> NameList = CurrentPlot.get_trace_name_list();
                    List<string> strList = ParentProduct.ListMffFile(MffFileName);
                    // The filter skips the first five characters of each line and keeps lines
                    // continuing with "0203;" and this plot's id.
                    List<string> PlotList = FilterList(strList, 5, "0203;" + strPlotVariable + ";");
                    foreach (string strPgn in PlotList)
                    {
                        SavePgnTrace(strPgn, TraceCnt, NameList, MffFileName);
                    }
                    AdjustPlotSplit();
                    ShowGuiData();
                }
            }
        }

        /// <summary>
        /// Fills strUserData1 to strUserData4 with the user's answers. On cancel, max points is
        /// "0", which leaves the destination unchanged.
        /// </summary>
        private void GetPasteLimits(string strOffsetY, string strMinX, string strMaxX, string strMaxPoints, string strDstName, string strSrcName, string strError)
        {
            strUserData1 = "";
            strUserData2 = "";
            strUserData3 = "";

            DialogUserValue MyDialogUserValue = new DialogUserValue();
            MyDialogUserValue.Text = "Paste Properties";
            MyDialogUserValue.labelTop.Text = strSrcName + "  >>>>  " + strDstName;

            MyDialogUserValue.TextBox1.Visible = true;
            MyDialogUserValue.TextBox2.Visible = true;
            MyDialogUserValue.TextBox3.Visible = true;
            MyDialogUserValue.TextBox4.Visible = true;
            MyDialogUserValue.label1.Text = "Vertical Offset";
            MyDialogUserValue.label2.Text = "Horizonal First Point";
            MyDialogUserValue.label3.Text = "Horizonal Last Point";
            MyDialogUserValue.label4.Text = "Max Points";
            MyDialogUserValue.label5.Text = strError;

            MyDialogUserValue.TextBox1.Text = strOffsetY;
            MyDialogUserValue.TextBox2.Text = strMinX;
            MyDialogUserValue.TextBox3.Text = strMaxX;
            MyDialogUserValue.TextBox4.Text = strMaxPoints;
            // The letters in the button texts are the dialog's key shortcuts, E for OK and C for
            // cancel.
            MyDialogUserValue.button1.Text = "&OK";
            MyDialogUserValue.Button1Key = 'E';
            MyDialogUserValue.button2.Text = "&CANCEL";
            MyDialogUserValue.Button2Key = 'C';
            if (MyDialogUserValue.ShowDialog() == DialogResult.OK)
            {
                strUserData1 = MyDialogUserValue.TextBox1.Text;
                strUserData2 = MyDialogUserValue.TextBox2.Text;
                strUserData3 = MyDialogUserValue.TextBox3.Text;
                strUserData4 = MyDialogUserValue.TextBox4.Text;
            }
            else
            {
                strUserData1 = MyDialogUserValue.TextBox1.Text;
                strUserData2 = MyDialogUserValue.TextBox2.Text;
                strUserData3 = MyDialogUserValue.TextBox3.Text;
                strUserData4 = "0";     // 0 max points holds the destination unchanged
            }
            MyDialogUserValue.Dispose();
        }

        /// <summary>
        /// Reads a PLT file: the line after ".Xplot" holds the X hex bytes and the line after
        /// ".Yplot" the Y bytes.
        /// </summary>
        private void ImportPltTrace(int RowIndex, string MyFileName)
        {
            bool FoundX = false;
            bool FoundY = false;
            string strX = "";
            string strY = "";
            List<string> MyList = ParentProduct.FileImport(MyFileName);
            if (MyList != null)
            {
                foreach (string strFull in MyList)
                {
                    if (FoundX)
                    {
                        strX = strFull;
                        FoundX = false;
                    }
                    if (FoundY)
                    {
                        strY = strFull;
                        FoundY = false;
                    }
                    if (strFull.StartsWith(".Xplot"))
                    {
                        FoundX = true;
                    }
                    if (strFull.StartsWith(".Yplot"))
                    {
                        FoundY = true;
                    }
                }
                if (strX.Length > 0 && strY.Length > 0)
                {
                    List<int> Xhex = HexStrToByteList(strX);
                    List<int> Yhex = HexStrToByteList(strY);
                    // Bytes are scaled before use. Example: 20 in X gives 1.0 and 10 in Y gives
                    // -5.
                    List<float> Xfloat = MpyList(Xhex, 0.05F);
                    List<float> Yfloat = MpyList(Yhex, -0.5F);
                    XyListToTrace(RowIndex, MyFileName, Xfloat, Yfloat);
                    ShowGuiData();
                    AdjustPlotSplit();
                }
                else
                {
                    MessageBox.Show("Can not inport the selected file data");
                }
            }
        }

        /// <summary>
        /// Adds an imported trace and writes X and Y pairs into trace number RowIndex + 1, up to
        /// the shorter list.
        /// </summary>
        private void XyListToTrace(int RowIndex, string MyFileName, List<float> xList, List<float> yList)
        {
            double MinX = double.MinValue;
            bool isEnglish = false;
            string strTraceName = Path.GetFileNameWithoutExtension(MyFileName);
            PlotVar MyPlotVar = GetPlotVar();
            if (MyPlotVar != null)
            {
                MyPlotVar.AddImportedTrace(strTraceName, 0);
                int Maxrow = xList.Count;
                if (Maxrow > yList.Count)
                {
                    Maxrow = yList.Count;
                }
                for (int SrcIndex = 0; SrcIndex < Maxrow; SrcIndex++)
                {
                    double xReal = MyPlotVar.DisplayStrToRaw(xList[SrcIndex].ToString(), "X", isEnglish);
                    double yReal = MyPlotVar.DisplayStrToRaw(yList[SrcIndex].ToString(), "Y", isEnglish);
                    // X must not decrease: the first point whose X is smaller than the one before
                    // ends the import, keeping the points already written.
                    if (xReal < MinX)
                    {
                        return;
                    }
                    MinX = xReal;
                    ColorDataPoint MyPoint = new ColorDataPoint(xReal, yReal, "Black", "Black");
                    MyPlotVar.SetColorDataPoint(RowIndex + 1, SrcIndex + 1, MyPoint, false);
                }
            }
        }

        /// <summary>
        /// Imports the traces the user picks from a sectioned CSV, each matched to a plot trace by
        /// name; imported traces are skipped.
        /// </summary>
        public void ImportPlot(List<string> strList)
        {
            int ImportCnt = 0;
            int MaxPoints = 0;
            int MinPoints = 0;

            PlotVar MyPlotVar = GetPlotVar();
            if (MyPlotVar != null && strList != null)
            {
                if (PageLock)
                {
                    MessageBox.Show("Can not import to Read Only tab");
                    return;
                }
                MaxPoints = GetMaxPoints();
                MinPoints = GetMinPoints();
                List<string> TraceCntList = GetImportNameList(strList);

                foreach (string strName in TraceCntList)
                {
                    int TraceCount = GetImportTraceSeq(strList, strName);
                    List<PointD> PointList = GetImportTraceData(strList, TraceCount);
                    int PlotTraceSelect = MyPlotVar.GetPlotNameMatch(strName);
                    if (!MyPlotVar.is_imported_trace(PlotTraceSelect))
                    {
                        // ReduceTracePoints opens the paste-properties dialog. If the dialog is
                        // cancelled it returns the trace's own points, because the cancel path sets
                        // max points to 0.
                        if (PointList.Count > MaxPoints)
                        {
                            PointList = ReduceTracePoints(PointList, MaxPoints, "", "", PlotTraceSelect);
                        }
                        if (PointList.Count < MinPoints)
                        {
                            PointList = IncreaseTracePoints(PointList, MinPoints);
                        }
                        SetPointListWithUndo(PlotTraceSelect, PointList, 0, false);
                        SetTraceView(PlotTraceSelect, true);
                        ImportCnt++;
                    }
                }
                ShowGuiData();
                AdjustPlotSplit();
                ParentProduct.DataChange(strPlotVariable, 0, 0);
                ParentProduct.ShowTimedMessage("Imported " + ImportCnt.ToString() + " traces", 20);
            }
        }

        /// <summary>
        /// Picks the format from the first line: "Plot" means sectioned data and TraceSelect picks
        /// the trace; two or more comma fields means plain x,y lines; anything else shows a message
        /// and returns an empty list.
        /// </summary>
        private List<PointD> GetImportTraceData(List<string> strList, int TraceSelect)
        {
            List<PointD> PointList = new List<PointD>();
            if (strList.Count > 0)
            {
                string strLine = strList[0];
                string[] MySplit = strLine.Split(',');
                if (strLine.StartsWith("Plot"))
                {
                    PointList = GetImportTraceFmt2(strList, TraceSelect);
                }
                else if (MySplit.Length >= 2)
                {
                    PointList = GetImportTraceFmt1(strList);
                }
                else
                {
                    MessageBox.Show("Can not import the selected file data");
                }
            }
            return PointList;
        }

        /// <summary>
        /// Counts trace name lines in the Data section, 1 for plain x,y data, 0 otherwise.
        /// </summary>
        private int GetImportTraceCount(List<string> strList)
        {
            int Count;
            int TraceStart = 0;
            int TraceCount = 0;
            if (strList.Count > 0)
            {
                string strLine = strList[0];
                string[] MySplit = strLine.Split(',');
                if (strLine.StartsWith("Plot"))
                {
                    for (Count = 0; Count < strList.Count; Count++)
                    {
                        string[] MyLine = strList[Count].Split(',');
                        if (MyLine.Length > 0)
                        {
                            // A line with a non-empty first field ends the Data section, and
                            // "Data" then starts it again, so only rows after "Data" are scanned.
                            if (MyLine[0].Length > 0)
                            {
                                TraceStart = 0;
                            }
                            if (MyLine[0] == "Data")
                            {
                                TraceStart = Count;
                            }
                            if (TraceStart > 0 && Count > TraceStart)
                            {
                                if (MyLine.Length > 1 && MyLine[1].Length > 0)
                                {
                                    TraceCount++;
                                }
                            }
                        }
                    }
                }
                else if (MySplit.Length == 2)
                {
                    TraceCount = 1;
                }
                else
                {
                    TraceCount = 0;
                }
            }
            return TraceCount;
        }

        /// <summary>
        /// Returns the points of the TraceSelect-th trace. Example: after "Data", ",Trace A",
        /// ",,1,2", ",Trace B", ",,3,4", a TraceSelect of 2 gives only (3,4).
        /// </summary>
        private List<PointD> GetImportTraceFmt2(List<string> strList, int TraceSelect)
        {
            List<PointD> PointList = new List<PointD>();
            bool isEnglish = false;
            int Count;
            int TraceStart = 0;
            int TraceLine = 0;
            int TraceCnt = 0;
            PlotVar MyPlotVar = GetPlotVar();
            if (MyPlotVar != null)
            {
                isEnglish = ParentProduct.IsImportEnglish(strList);

                for (Count = 0; Count < strList.Count; Count++)
                {
                    string[] MyLine = strList[Count].Split(',');
                    if (MyLine.Length > 0)
                    {
                        if (MyLine[0].Length > 0)
                        {
                            TraceStart = 0;
                        }
                        if (MyLine[0] == "Data")
                        {
                            TraceStart = Count;
                        }
                        if (TraceStart > 0 && Count > TraceStart)
                        {
                            // A non-empty second field names a trace and starts the next trace
                            // number; point rows need more than three fields.
                            if (MyLine.Length > 1 && MyLine[1].Length > 0)
                            {
                                TraceLine = Count;
                                TraceCnt++;
                            }
                            if (TraceCnt == TraceSelect && Count > TraceLine && MyLine.Length > 3)
                            {
                                double xReal = MyPlotVar.DisplayStrToRaw(MyLine[2], "X", isEnglish);
                                double yReal = MyPlotVar.DisplayStrToRaw(MyLine[3], "Y", isEnglish);
                                PointList.Add(new PointD(xReal, yReal));
                            }
                        }
                    }
                }
            }
            return PointList;
        }

        /// <summary>
        /// Converts every line with at least two fields as X and Y, with no header rows skipped.
        /// </summary>
        private List<PointD> GetImportTraceFmt1(List<string> strList)
        {
            List<PointD> PointList = new List<PointD>();
            bool isEnglish = false;
            PlotVar MyPlotVar = GetPlotVar();
            if (MyPlotVar != null)
            {
                for (int Count = 0; Count < strList.Count; Count++)
                {
                    string[] MySplit = strList[Count].Split(',');
                    if (MySplit.Length >= 2)
                    {
                        double xReal = MyPlotVar.DisplayStrToRaw(MySplit[0], "X", isEnglish);
                        double yReal = MyPlotVar.DisplayStrToRaw(MySplit[1], "Y", isEnglish);
                        PointList.Add(new PointD(xReal, yReal));
                    }
                }
            }
            return PointList;
        }

        /// <summary>
        /// Builds a CSV with the same sections import reads: the title under Plot, the language
        /// under Units, axis names and units under Axis, then for each chosen trace a name row
        /// followed by ",,x,y" rows, ending with Notes.
        /// </summary>
        public string GetExportPlot()
        {
            string strCsv = "";
            PlotVar MyPlotVar = GetPlotVar();
            if (MyPlotVar != null)
            {
                List<string> TraceCntList = GetExportNameList(MyPlotVar);
                // A cancelled trace dialog gives no names and an empty result.
                if (TraceCntList.Count > 0)
                {
                    string strXName = "";
                    string strXUnits = "";
                    string strYName = "";
                    string strYUnits = "";
                    strCsv += "Plot\n," + ParentProduct.FindTabText(strSelectedTab) + "\n";
                    strCsv += "Units\n," + ParentProduct.GetLanguageText() + "\n";
                    strCsv += "Axis\n";
                    MonitorVar MyMonX = ParentProduct.FindMonitorVar(strMonX);
                    if (MyMonX != null)
                    {
                        strXName = MyMonX.get_display_name();
                        strXUnits = MyMonX.get_display_unit();
                    }
                    MonitorVar MyMonY = ParentProduct.FindMonitorVar(strMonY);
                    if (MyMonY != null)
                    {
                        strYName = MyMonY.get_display_name();
                        strYUnits = MyMonY.get_display_unit();
                    }
                    strCsv += "," + strXName + ",," + strYName + "\n";
                    strCsv += "," + strXUnits + ",," + strYUnits + "\n";
                    strCsv += "Data\n";
                    foreach (string strTrace in TraceCntList)
                    {
                        TraceVar MyTraceVar = MyPlotVar.FindTraceByName(strTrace);
                        strCsv += "," + MyTraceVar.get_display_name() + "\n";
                        List<ColorDataPoint> MyList = MyTraceVar.get_point_list();
                        foreach (ColorDataPoint MyPoint in MyList)
                        {
                            string strX = MyPlotVar.RawToDisplayStr(MyPoint.xRaw, "X");
                            string strY = MyPlotVar.RawToDisplayStr(MyPoint.yRaw, "Y");
                            strCsv += ",," + strX + "," + strY + "\n";
                        }
                    }
                    strCsv += "Notes\n";
                }
            }
            return strCsv;
        }

        /// <summary>
        /// Exports only the plot trace whose number matches; when none matches, the Data section is
        /// left empty.
        /// </summary>
        public string GetExportPlot(int TraceSel)
        {
            string strCsv = "";
            PlotVar MyPlotVar = GetPlotVar();
            if (MyPlotVar != null)
            {
                strCsv += "Plot\n," + ParentProduct.FindTabText(strSelectedTab) + "\n";
                strCsv += "Units\n," + ParentProduct.GetLanguageText() + "\n";
                strCsv += "Axis\n";
                string strXName = "";
                string strXUnits = "";
                string strYName = "";
                string strYUnits = "";
                MonitorVar MyMonX = ParentProduct.FindMonitorVar(strMonX);
                if (MyMonX != null)
                {
                    strXName = MyMonX.get_display_name();
                    strXUnits = MyMonX.get_display_unit();
                }
                MonitorVar MyMonY = ParentProduct.FindMonitorVar(strMonY);
                if (MyMonY != null)
                {
                    strYName = MyMonY.get_display_name();
                    strYUnits = MyMonY.get_display_unit();
                }
                strCsv += "," + strXName + ",," + strYName + "\n";
                strCsv += "," + strXUnits + ",," + strYUnits + "\n";
                strCsv += "Data\n";

                foreach (TraceVar MyTraceVar in MyPlotVar.TraceList)
                {
                    if (MyTraceVar.trace_number == TraceSel)
                    {
                        strCsv += "," + MyTraceVar.get_display_name() + "\n";
                        List<ColorDataPoint> MyList = MyTraceVar.get_point_list();
                        foreach (ColorDataPoint MyPoint in MyList)
                        {
                            string strX = MyPlotVar.RawToDisplayStr(MyPoint.xRaw, "X");
                            string strY = MyPlotVar.RawToDisplayStr(MyPoint.yRaw, "Y");
                            strCsv += ",," + strX + "," + strY + "\n";
                        }
                    }
                }
                strCsv += "Notes\n";
            }
            return strCsv;
        }

        /// <summary>
        /// Lets the user choose among the plot's transfer traces; cancel returns an empty list.
        /// </summary>
        public List<string> GetExportNameList(PlotVar MyPlotVar)
        {
            List<string> FullList = new List<string>();
            List<string> SelectList = new List<string>();
            if (MyPlotVar != null)
            {
                FullList = MyPlotVar.get_xfer_trace_list();
                DialogTraceSelect MyDialog = new DialogTraceSelect(FullList);
                if (MyDialog.ShowDialog() == DialogResult.OK)
                {
                    SelectList = MyDialog.GetSelectList();
                }
                MyDialog.Dispose();
            }
            return SelectList;
        }

        /// <summary>
        /// Collects the non-empty second fields of lines between "Data" and "Notes" as trace names,
        /// then lets the user choose; point rows have an empty second field and are left out.
        /// </summary>
        public List<string> GetImportNameList(List<string> strList)
        {
            bool TraceData = false;
            List<string> FullList = new List<string>();
            List<string> SelectList = new List<string>();
            foreach (string strLine in strList)
            {
                if (TraceData)
                {
                    string[] MySplit = strLine.Split(',');
                    if (MySplit.Length > 1 && MySplit[1].Length > 0)
                    {
                        FullList.Add(MySplit[1]);
                    }
                }
                if (strLine.StartsWith("Data"))
                {
                    TraceData = true;
                }
                if (strLine.StartsWith("Notes"))
                {
                    TraceData = false;
                }
            }

            DialogTraceSelect MyDialog = new DialogTraceSelect(FullList);
            if (MyDialog.ShowDialog() == DialogResult.OK)
            {
                SelectList = MyDialog.GetSelectList();
            }
            MyDialog.Dispose();
            return SelectList;
        }

        /// <summary>
        /// Returns the 1-based position of strName among the trace names. Example: names A, B, C
        /// give 2 for "B"; a missing name gives the total count.
        /// </summary>
        private int GetImportTraceSeq(List<string> strList, string strName)
        {
            int Count = 0;
            bool TraceData = false;
            foreach (string strLine in strList)
            {
                if (TraceData)
                {
                    string[] MySplit = strLine.Split(',');
                    if (MySplit.Length > 1 && MySplit[1].Length > 0)
                    {
                        Count++;
                        if (strName == MySplit[1])
                        {
                            break;
                        }
                    }
                }
                if (strLine.StartsWith("Data"))
                {
                    TraceData = true;
                }
                if (strLine.StartsWith("Notes"))
                {
                    TraceData = false;
                }
            }
            return Count;
        }

        /// <summary>
        /// Pads a short trace in place by repeating the last Y at X steps of one raw step. Example:
        /// last point (10,5), step 1 and MinPoints 4 with 2 points add (11,5) and (12,5).
        /// </summary>
        public List<PointD> IncreaseTracePoints(List<PointD> SrcTrace, int MinPoints)
        {
            if (SrcTrace.Count >= MinPoints)
            {
                return SrcTrace;
            }
            PlotVar MyPlotVar = GetPlotVar();
            if (MyPlotVar != null)
            {
                double xStep = MyPlotVar.get_raw_step("X");
                double xMin = MyPlotVar.get_x_raw_min();
                double yMin = MyPlotVar.get_y_raw_min();
                // An empty trace first gets the plot's minimum X and Y as its only point.
                if (SrcTrace.Count == 0)
                {
                    SrcTrace.Add(new PointD(xMin, yMin));
                }
                int Last = SrcTrace.Count - 1;
                PointD LastPoint = SrcTrace[Last];
                double xData = LastPoint.X;
                double yData = LastPoint.Y;
                while (SrcTrace.Count < MinPoints)
                {
                    xData += xStep;
                    SrcTrace.Add(new PointD(xData, yData));
                }
            }
            return SrcTrace;
        }

        /// <summary>
        /// Resamples a trace to at most the point count the user confirms in a dialog. The dialog
        /// also takes a y offset and the x range. The first and last points are read off the source
        /// at the chosen x ends. Each further point is the source point that lies farthest from the
        /// current polyline. Traces with fewer than two points are only clamped to the y limits.
        /// Cancel or 0 max points returns the destination's own points.
        /// </summary>
        public List<PointD> ReduceTracePoints(List<PointD> SrcTrace, int MaxPoints, string strDstName, string strSrcName, int TraceSel)
        {
            string strError = "";
            List<PointD> DstTrace = new List<PointD>();
            PlotVar MyPlotVar = GetPlotVar();
            if (MyPlotVar == null)
            {
                return SrcTrace;
            }
            if (SrcTrace.Count < 2)
            {
                strError = CheckListLimits(SrcTrace, TraceSel);
                if (strError.Length > 0)
                {
                    ParentProduct.ShowClampMsg(strError);
                    SrcTrace = ClampDataPoints(SrcTrace);
                }
                return SrcTrace;
            }

            int NewMaxPoints = MaxPoints;

            // Dialog defaults are the overlap of the plot's X range and the trace. Example: plot 0
            // to 100 and trace 10 to 80 propose 10 and 80; the plot maximum is truncated to an
            // integer first.
            double xMin = MyPlotVar.get_x_raw_min();
            double xFirst = SrcTrace[0].X;
            if (xFirst > xMin)
            {
                xMin = xFirst;
            }
            double xMax = (int)MyPlotVar.get_x_raw_max();
            double xLast = SrcTrace[SrcTrace.Count - 1].X;
            if (xLast < xMax)
            {
                xMax = xLast;
            }

            string strxMin = MyPlotVar.RawToDisplayStr(xMin, "X");
            string strxMax = MyPlotVar.RawToDisplayStr(xMax, "X");
            GetPasteLimits("0.0", strxMin, strxMax, NewMaxPoints.ToString(), strDstName, strSrcName, strError);

            bool isEnglish = ParentProduct.IsEnglish();
            double OffsetY = MyPlotVar.DisplayStrToRaw(strUserData1, "Y", isEnglish);
            double xFirstPoint = MyPlotVar.DisplayStrToRaw(strUserData2, "X", isEnglish);
            double xLastPoint = MyPlotVar.DisplayStrToRaw(strUserData3, "X", isEnglish);
            // A max points field that does not parse becomes 0, which returns the destination's
            // own points.
            int.TryParse(strUserData4, out NewMaxPoints);

            if (NewMaxPoints > 0)
            {
                // An entry above the allowed maximum is taken as the maximum. An inverted x range
                // sets the count to 0, which leaves the destination unchanged.
                if (NewMaxPoints > MaxPoints)
                {
                    MessageBox.Show("MaxPoints out of range.\n Limits are from 2 to " + MaxPoints.ToString() + ".\nUsing MaxPoints of " + MaxPoints.ToString());
                    NewMaxPoints = MaxPoints;
                }
                if (xFirstPoint >= xLastPoint)
                {
                    MessageBox.Show("MinX must be less than MaxX");
                    xFirstPoint = xMin;
                    xLastPoint = xMax;
                    NewMaxPoints = 0;
                }
                if (NewMaxPoints > 0)
                {
                    PointD FirstPointD = GetPointFromX(SrcTrace, xFirstPoint);
                    PointD LastPointD = GetPointFromX(SrcTrace, xLastPoint);
                    DstTrace.Add(FirstPointD);
                    DstTrace.Add(LastPointD);

                    // After the two ends, AddBestPoint runs once for each remaining point.
                    // Example: 5 max points gives 2 ends and 3 calls.
                    int Cnt = NewMaxPoints - 2;
                    while (Cnt-- > 0)
                    {
                        AddBestPoint(DstTrace, SrcTrace);
                    }

                    // The offset is applied after selecting points, and the result is clamped when
                    // it breaks the trace limits.
                    DstTrace = OffsetTrace(DstTrace, OffsetY);
                    strError = CheckListLimits(DstTrace, TraceSel);
                    if (strError.Length > 0)
                    {
                        ParentProduct.ShowClampMsg(strError);
                        DstTrace = ClampDataPoints(DstTrace);
                    }
                }
            }
            if (NewMaxPoints <= 0)
            {
                // Falls back to the empty result when the plot has no copy of that trace.
                return MyPlotVar.GetPointListCopy(TraceSel) ?? DstTrace;
            }
            return DstTrace;
        }

        /// <summary>
        /// True when any row is marked as an imported CSV row, such as "Load from file".
        /// </summary>
        private bool allows_imported_trace()
        {
            foreach (PlotTrace MyPlotTrace in PlotTraceList)
            {
                if (MyPlotTrace.ImportedCsv)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks only that the clipboard text ends with ".csv"; PasteFromClipBoard also checks
        /// that the file exists.
        /// </summary>
        private bool ClipBoard_Contains_Csv()
        {
            IDataObject data = Clipboard.GetDataObject();
            if (data != null && data.GetDataPresent(DataFormats.Text))
            {
                string strFile = (string)data.GetData(DataFormats.Text);
                if (strFile.EndsWith(".csv"))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Opens an MFF file starting from the last product folder; a returned name containing a
        /// dot updates that folder and saves the product settings.
        /// </summary>
        private void LoadMffItem_Click(object sender, EventArgs e)
        {
            if (ParentProduct != null && ParentProduct.main_hub != null)
            {
                string strPn = ParentProduct.GetProductPn();
                string strFileName = ParentProduct.main_hub.OpenMffFile(strPn, ParentProduct.LastProductPath);
                ImportMffPlot(strFileName);
                if (strFileName.Contains("."))
                {
                    ParentProduct.LastProductPath = Path.GetDirectoryName(strFileName);
                    ParentProduct.SaveProductIni();
                }
            }
        }

        /// <summary>
        /// Rows without a trace variable and rows out of range count as imported, which is why
        /// SelectTrace never selects them.
        /// </summary>
        public bool isTraceImportedCsv(int row)
        {
            bool bResult = true;
            if (row >= 0 && row < PlotTraceList.Count)
            {
                PlotTrace MyPlotTrace = PlotTraceList[row];
                TraceVar MyTraceVar = MyPlotTrace.GetTraceVar();
                if (MyTraceVar != null)
                {
                    bResult = MyTraceVar.is_imported_trace();
                }
            }
            return bResult;
        }

        /// <summary>
        /// False unless the row's trace variable reports a ghost trace.
        /// </summary>
        public bool isGhostTrace(int row)
        {
            bool bResult = false;
            if (row >= 0 && row < PlotTraceList.Count)
            {
                PlotTrace MyPlotTrace = PlotTraceList[row];
                TraceVar MyTraceVar = MyPlotTrace.GetTraceVar();
                if (MyTraceVar != null)
                {
                    bResult = MyTraceVar.is_ghost_trace();
                }
            }
            return bResult;
        }

        /// <summary>
        /// Sets the visibility of the matching row and of the trace in the plot variable, so a
        /// later list rebuild keeps it.
        /// </summary>
        public void SetTraceView(int TraceSel, bool status)
        {
            foreach (PlotTrace MyPlotTrace in PlotTraceList)
            {
                if (TraceSel == MyPlotTrace._TraceNumber)
                {
                    MyPlotTrace.View = status;
                }
            }
            PlotVar MyPlotVar = GetPlotVar();
            if (MyPlotVar != null)
            {
                MyPlotVar.SetTraceView(TraceSel, status);
            }
        }
    }
}
