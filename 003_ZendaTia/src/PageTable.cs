/*
 * Shows one two-dimensional lookup table as an editable grid inside a WinForms panel, with axis
 * labels, heat colouring, a live operating-point marker and an optional 3D view. GetTableVar picks
 * the first enabled variable from a comma-separated list and caches it in TableVariable and
 * strVariable, which most other methods rely on. ShowGuiData copies display values into the grid,
 * and HeatTable recolours the cells and feeds the 3D chart. User edits (typing, paste, offset,
 * scale, interpolate, smooth, page keys, undo and redo) go to the table variable through
 * CopyGuiToTableVar, clear the cell's reply flag, push an undo record and end with
 * ParentProduct.DataChange. Grid row 0 and column 0 hold the axes, and grid rows run in the
 * reverse order of the table's raw rows.
 */
using System;
using SWF = System.Windows.Forms;
using DCG = System.Drawing;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace ZendaTia
{
    /// <summary>
    /// Public fields such as PageLock, BallVarSel and AutoFillTime are read in this class but never
    /// assigned here, so their values come from outside the page.
    /// </summary>
    public class PageTable : SWF.Panel
    {
        /// <summary>
        /// Owning product form: it supplies table, monitor and ball lookups and the shared hub, and
        /// it receives every DataChange notification sent from this page.
        /// </summary>
        ProductForm ParentProduct;
        public System.Windows.Forms.SplitContainer TitleSplit;
        public SWF.SplitContainer TableSplit;
        /// <summary>
        /// Created by ChartButton_MouseDown the first time the 3D button is pressed and null until
        /// then, so every use here checks for null first.
        /// </summary>
        public WireFrame wireFrame1;
        public SWF.StatusStrip PageStatusStrip; 
        public SWF.ToolStripStatusLabel PageLabel; 
        public int MonSelBallEnable;
        public int MonSelBallMatch;

        /// <summary>
        /// Tab identifier passed in at construction. It is used to look up the title text and to
        /// tag no-reply messages, and ShowToolTips compares it with the active tab.
        /// </summary>
        public string strSelectedTab;
        public DataGridBall TableGrid;               
        /// <summary>
        /// Font used for the last full refresh in AdjustGui; when the panel's Font differs from it,
        /// ShowGuiData runs again.
        /// </summary>
        DCG.Font OldFont;

        public SWF.StatusStrip TableTopStrip;
        public SWF.ToolStripStatusLabel TopLabel1;

        public SWF.StatusStrip TableLeftStrip;
        public SWF.ToolStripStatusLabel LeftLabel1;

        public SWF.ToolStripButton ChartButton;
        public SWF.ToolStripButton ImportButton;
        public SWF.ToolStripButton TwoTableMathButton;

        /// <summary>
        /// Name of the table variable currently shown, written by GetTableVar. It is the id sent
        /// with DataChange and the id that LogGuiError compares against.
        /// </summary>
        public string strVariable = "";
        /// <summary>
        /// Help key passed to GetHelpText for the title tooltip. An empty help text leaves the
        /// tooltip off.
        /// </summary>
        public string strHelpSel = "";
        public string strMonX = "";
        public string strMonY = "";
        /// <summary>
        /// Candidate variable names split from the constructor's comma list; GetTableVar shows the
        /// first one that is enabled.
        /// </summary>
        public string[] strVarList;
        /// <summary>
        /// Cache of the last GetTableVar result, or null when no candidate is enabled.
        /// LoadAxisText, DrawGreenBall and the axis-name getters read it without calling
        /// GetTableVar themselves.
        /// </summary>
        TableVar TableVariable;
        /// <summary>
        /// When true the page is read only: AdjustGui locks and greys the grid, ImportTable refuses
        /// files and the context menu offers only Copy.
        /// </summary>
        public bool PageLock;
        /// <summary>
        /// Number of the ball variable used by BallDetect, looked up under the name "B" followed by
        /// this number. Zero or less leaves the marker off.
        /// </summary>
        public int BallVarSel;
        /// <summary>
        /// Any value above zero turns on the periodic table request in TableMonitor; the size of
        /// the value is not used here.
        /// </summary>
        public int AutoFillTime;
        public int EnableVar;
        /// <summary>
        /// One-shot request: the next AdjustGui call clears it and refreshes the grid.
        /// </summary>
        public bool ReqShowGui;
        public int LastColCnt;
        public int LastRowCnt;

        /// <summary>
        /// Context menu for the grid area. PopUpMenu_Popup sets which items are enabled each time
        /// it opens.
        /// </summary>
        SWF.ContextMenu PopUpMenu;
        SWF.MenuItem PopUpItemOne;
        SWF.MenuItem PopUpItemTwo;
        SWF.MenuItem PopUpItemThree;
        SWF.MenuItem PopUpItemFour;
        SWF.MenuItem PopUpItemFive;
        SWF.MenuItem PopUpItemSix;

        SWF.MenuItem SubMenuFiveOne;
        SWF.MenuItem SubMenuFiveTwo;
        SWF.MenuItem SubMenuFiveThree;
        SWF.MenuItem SubMenuSixOne;
        SWF.MenuItem SubMenuSixTwo;

        /// <summary>
        /// Set by BallDetect on every AdjustGui call; it decides whether the marker is drawn or
        /// removed.
        /// </summary>
        bool EnableXyBall;
        /// <summary>
        /// Cleared here when the marker is removed. AdjustGui calls RemoveBall only while this flag
        /// is true.
        /// </summary>
        public bool GreenBallDrawn;

        /// <summary>
        /// Countdown of AdjustGui calls that must repaint the error cells. LogGuiError sets it to 1
        /// and ShowGuiData sets it to 2, because HeatTable overwrites cell backgrounds.
        /// </summary>
        public int ReqGuiErrors;
        /// <summary>
        /// Raw positions of cells whose values were rejected, stored as X = column and Y = row.
        /// Only data cells, with both indices above zero, are added.
        /// </summary>
        public List<DCG.Point> GuiErrorList;

        /// <summary>
        /// Undo history whose entries hold grid row and column indices (not raw ones) together with
        /// the old and new cell values.
        /// </summary>
        public UndoRedo TableUndo;

        /// <summary>
        /// Last horizontal scroll value; DrawGreenBall subtracts it from the marker's x position
        /// unchanged.
        /// </summary>
        public int TableScrollPosX;
        /// <summary>
        /// Last vertical scroll value. DrawGreenBall multiplies it by a row height, so it is
        /// treated as a count of rows.
        /// </summary>
        public int TableScrollPosY;

        public List<int> UserLevelList;
        public SWF.ToolTip TableToolTip;

        System.Windows.Forms.DataVisualization.Charting.Chart chart1;
        /// <summary>
        /// One entry per chart series, each holding that series and the list of its points, so
        /// LoadTable3D can set point values without searching the chart.
        /// </summary>
        List<cSeriesData> seriesList = new List<cSeriesData>();

        /// <summary>
        /// Builds the layout: a title strip with buttons above a split container. The split's upper
        /// panel holds the grid with a top axis label and a left axis label; its lower panel is
        /// collapsed at first and later takes the 3D view. Grid rows and columns are not created
        /// here; AdjustGui creates them later.
        /// </summary>
        public PageTable(ProductForm MyProduct, string MyVariable, string strTabFull)
        {
            ParentProduct = MyProduct;
            // MyVariable may list several names separated by commas; without a comma the array has
            // one element.
            strVarList = MyVariable.Split(',');
            strSelectedTab = strTabFull;
            this.Location = new System.Drawing.Point(4, 22);
            this.Padding = new System.Windows.Forms.Padding(0);
            this.Size = new System.Drawing.Size(680, 340);
            this.BorderStyle = SWF.BorderStyle.None;
            this.Dock = System.Windows.Forms.DockStyle.Fill;

            this.TitleSplit = new System.Windows.Forms.SplitContainer();
            this.Controls.Add(this.TitleSplit);
            this.TitleSplit.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.TitleSplit.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TitleSplit.Location = new System.Drawing.Point(0, 61);
            // A fixed splitter with Panel1 as the fixed panel keeps the title strip at a set
            // height. AdjustGui and SetPageFont later size it from the title font.
            this.TitleSplit.IsSplitterFixed = true;
            this.TitleSplit.Name = "TitleSplit";
            this.TitleSplit.Size = new System.Drawing.Size(735, 298);
            this.TitleSplit.Orientation = SWF.Orientation.Horizontal;
            this.TitleSplit.SplitterDistance = 10;
            this.TitleSplit.FixedPanel = SWF.FixedPanel.Panel1;
            this.TitleSplit.SplitterWidth = 1;
            this.TitleSplit.TabIndex = 5;

            this.PageStatusStrip = new System.Windows.Forms.StatusStrip();
            this.PageStatusStrip.Dock = System.Windows.Forms.DockStyle.Fill;
            TitleSplit.Panel1.Controls.Add(this.PageStatusStrip);

            this.PageLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.PageStatusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { this.PageLabel});
            PageLabel.Text = "";
            PageLabel.Spring = true;
            PageLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            PageLabel.Font = ParentProduct.main_hub.TitleFont;

            this.TwoTableMathButton = new System.Windows.Forms.ToolStripButton();
            this.PageStatusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { this.TwoTableMathButton });
            TwoTableMathButton.AutoSize = true;
            TwoTableMathButton.BackColor = System.Drawing.Color.PaleTurquoise;
            TwoTableMathButton.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            TwoTableMathButton.Text = "";
            // Stays hidden until TwoTableButtonOn gives it a destination name.
            TwoTableMathButton.Visible = false;
            TwoTableMathButton.MouseDown += new System.Windows.Forms.MouseEventHandler(this.TwoTableMathButton_MouseDown);
            var buttonRenderer = new ProductForm.customRenderer();
            this.PageStatusStrip.Renderer = buttonRenderer;

            this.ImportButton = new System.Windows.Forms.ToolStripButton();
            this.PageStatusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { this.ImportButton });
            ImportButton.AutoSize = true;
            ImportButton.BackColor = System.Drawing.Color.PaleTurquoise;
            ImportButton.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            ImportButton.Text = "Import Table ";
            ImportButton.Visible = true;
            ImportButton.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ImportButton_MouseDown);

            this.ChartButton = new System.Windows.Forms.ToolStripButton();
            this.PageStatusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { this.ChartButton });
            ChartButton.AutoSize = true;
            ChartButton.BackColor = System.Drawing.Color.PaleTurquoise;
            ChartButton.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            ChartButton.Text = "Show 3D table ";
            ChartButton.Visible = true;
            ChartButton.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ChartButton_MouseDown);

            this.TableSplit = new System.Windows.Forms.SplitContainer();
            TitleSplit.Panel2.Controls.Add(TableSplit);
            TableSplit.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            TableSplit.Dock = SWF.DockStyle.Fill;
            this.TableSplit.Orientation = SWF.Orientation.Horizontal;
            this.TableSplit.Location = new System.Drawing.Point(0, 0);
            this.TableSplit.SplitterWidth = 6;
            // Putting the splitter at the full height collapses the lower panel, so the 3D area
            // stays hidden until ChartButton_On opens it.
            this.TableSplit.SplitterDistance = this.TableSplit.Height;
            this.TableSplit.Name = "TableSplit";

            this.TableGrid = new DataGridBall(ParentProduct,this);
            this.TableGrid.Name = "TableGrid";
            // The fill-docked grid is added before the two label strips. WinForms docks controls
            // in reverse order of addition, so the strips take their top and left edges first and
            // the grid fills the area that remains.
            this.TableSplit.Panel1.Controls.Add(this.TableGrid);

            this.TableGrid.AllowUserToAddRows = false;
            this.TableGrid.AllowUserToDeleteRows = false;
            this.TableGrid.AutoSizeColumnsMode = SWF.DataGridViewAutoSizeColumnsMode.AllCells;
            this.TableGrid.AutoSizeRowsMode = SWF.DataGridViewAutoSizeRowsMode.AllCells;
            this.TableGrid.ColumnHeadersHeightSizeMode = SWF.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.TableGrid.DefaultCellStyle.Alignment = SWF.DataGridViewContentAlignment.MiddleRight;
            this.TableGrid.Location = new System.Drawing.Point(3, 3);
            this.TableGrid.RowHeadersVisible = false;
            // The built-in headers are hidden. Grid row 0 and column 0 act as the axis headers
            // instead; AdjustGui colours them and freezes them in place.
            this.TableGrid.ColumnHeadersVisible = false;
            this.TableGrid.BackgroundColor = System.Drawing.Color.White;
            this.TableGrid.DefaultCellStyle.SelectionBackColor = System.Drawing.Color.LightSkyBlue;
            this.TableGrid.DefaultCellStyle.SelectionForeColor = System.Drawing.Color.Black;
            this.TableGrid.Dock = SWF.DockStyle.Fill;
            this.TableGrid.Enter += new System.EventHandler(this.TableGrid_Enter);
            this.TableGrid.Leave += new System.EventHandler(this.TableGrid_Leave);
            this.TableGrid.DataError += new SWF.DataGridViewDataErrorEventHandler(this.TableGrid_DataError);
            this.TableGrid.CellPainting += new SWF.DataGridViewCellPaintingEventHandler(this.TableGrid_CellPainting);
            this.TableGrid.Scroll += new System.Windows.Forms.ScrollEventHandler(this.TableGrid_Scroll);
            this.TableGrid.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.TableGrid_Click);
            this.TableGrid.SelectionChanged += new System.EventHandler(this.TableGrid_SelectionChanged);

            this.TableTopStrip = new SWF.StatusStrip();
            this.TableSplit.Panel1.Controls.Add(this.TableTopStrip);
            this.TableLeftStrip = new SWF.StatusStrip();
            this.TableSplit.Panel1.Controls.Add(this.TableLeftStrip);

            this.TopLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
            this.TableTopStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { this.TopLabel1 });
            this.TableTopStrip.Dock = SWF.DockStyle.Top;
            this.TableTopStrip.AutoSize = true;
            this.TopLabel1.AutoSize = true;
            this.TopLabel1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.TopLabel1.Spring = true;
            this.TopLabel1.Text = "";
            TableSplit.Panel1.BackColor = System.Drawing.Color.White;
            TableSplit.Panel2.BackColor = System.Drawing.Color.White;
            TopLabel1.BackColor = TableSplit.Panel1.BackColor;

            this.TableTopStrip.Visible = true;
            this.TopLabel1.Visible = true;
            this.TopLabel1.Font = new DCG.Font("Microsoft Sans Serif", 15F, DCG.FontStyle.Regular, DCG.GraphicsUnit.Point, ((byte)(0)));
            this.TableToolTip = new SWF.ToolTip();

            this.LeftLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
            this.TableLeftStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { this.LeftLabel1 });
            this.TableLeftStrip.Dock = SWF.DockStyle.Left;
            // Vertical text lets the left strip carry the Y axis caption along the side of the
            // grid.
            this.TableLeftStrip.TextDirection = SWF.ToolStripTextDirection.Vertical270;
            this.TableLeftStrip.AutoSize = true;
            this.LeftLabel1.AutoSize = true;
            this.LeftLabel1.TextAlign = DCG.ContentAlignment.MiddleCenter;
            this.LeftLabel1.Spring = true;
            this.LeftLabel1.Text = "";
            this.TableLeftStrip.Visible = true;
            this.LeftLabel1.Visible = true;
            this.LeftLabel1.Font = new System.Drawing.Font("Microsoft Sans Serif", 15F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));

            PopUpMenu = new SWF.ContextMenu();
            // The menu belongs to the panel that holds the grid and both label strips, so a right
            // click anywhere in that area opens it.
            TableSplit.Panel1.ContextMenu = PopUpMenu;

            this.PopUpItemOne = new SWF.MenuItem("Copy");
            PopUpMenu.MenuItems.Add(PopUpItemOne);
            this.PopUpItemTwo = new SWF.MenuItem("Paste");
            PopUpMenu.MenuItems.Add(PopUpItemTwo);
            this.PopUpItemThree = new SWF.MenuItem("Offset");
            PopUpMenu.MenuItems.Add(PopUpItemThree);
            this.PopUpItemFour = new SWF.MenuItem("Scale");
            PopUpMenu.MenuItems.Add(PopUpItemFour);

            this.PopUpItemFive = new SWF.MenuItem("Interpolate");
            PopUpMenu.MenuItems.Add(PopUpItemFive);
            this.SubMenuFiveOne = new SWF.MenuItem("Up Down");
            PopUpItemFive.MenuItems.Add(SubMenuFiveOne);
            this.SubMenuFiveTwo = new SWF.MenuItem("Left Right");
            PopUpItemFive.MenuItems.Add(SubMenuFiveTwo);
            this.SubMenuFiveThree = new SWF.MenuItem("Corners");
            PopUpItemFive.MenuItems.Add(SubMenuFiveThree);

            this.PopUpItemSix = new SWF.MenuItem("Smooth");
            PopUpMenu.MenuItems.Add(PopUpItemSix);
            this.SubMenuSixOne = new SWF.MenuItem("One");
            PopUpItemSix.MenuItems.Add(SubMenuSixOne);
            this.SubMenuSixTwo = new SWF.MenuItem("Two");
            PopUpItemSix.MenuItems.Add(SubMenuSixTwo);

            // Popup is raised every time the menu opens, so the enabled items always follow the
            // current lock state and the shared copy list.
            PopUpMenu.Popup += new System.EventHandler(this.PopUpMenu_Popup);
            PopUpItemOne.Click += new System.EventHandler(this.PopUpItemOne_Click);
            PopUpItemTwo.Click += new System.EventHandler(this.PopUpItemTwo_Click);
            PopUpItemThree.Click += new System.EventHandler(this.PopUpItemThree_Click);
            PopUpItemFour.Click += new System.EventHandler(this.PopUpItemFour_Click);

            SubMenuFiveOne.Click += new System.EventHandler(this.SubMenuFiveOne_Click);
            SubMenuFiveTwo.Click += new System.EventHandler(this.SubMenuFiveTwo_Click);
            SubMenuFiveThree.Click += new System.EventHandler(this.SubMenuFiveThree_Click);

            SubMenuSixOne.Click += new System.EventHandler(this.SubMenuSixOne_Click);
            SubMenuSixTwo.Click += new System.EventHandler(this.SubMenuSixTwo_Click);

            GuiErrorList = new List<DCG.Point>();
            this.TableUndo = new UndoRedo();

            UserLevelList = new List<int>();
        }

        private void TwoTableMathButton_MouseDown(object sender, MouseEventArgs e)
        {
            ParentProduct.StartTwoTableMath(this);
        }
        private void ImportButton_MouseDown(object sender, MouseEventArgs e)
        {
            ParentProduct.FileImportClick();
        }
        /// <summary>
        /// Stops the grid from throwing on a bad cell value. Typed text reaches the table variable
        /// only through CopyGuiToTableVar, called from EndEdit.
        /// </summary>
        void TableGrid_DataError(object sender, SWF.DataGridViewDataErrorEventArgs e)
        {
            e.ThrowException = false;
        }
        /// <summary>
        /// A click on the corner cell (0,0) selects the whole data area, rows and columns 1 onward,
        /// and leaves the axis cells unselected.
        /// </summary>
        void TableGrid_Click(object sender, System.Windows.Forms.DataGridViewCellEventArgs e)
        {
            if (e.RowIndex == 0 && e.ColumnIndex == 0)
            {
                // The current cell moves off the corner before the selection is built, so the
                // corner does not stay current. This indexing needs at least one data row and one
                // data column.
                TableGrid.CurrentCell = TableGrid[1, 1];
                TableGrid[e.ColumnIndex, e.RowIndex].Selected = false;
                for (int col = 1; col < TableGrid.ColumnCount; col++)
                    for (int row = 1; row < TableGrid.RowCount; row++)
                        TableGrid[col, row].Selected = true;
            }
        }

        /// <summary>
        /// Any change of selection marks the 3D view for a redraw and cancels a pending edit.
        /// Cancelling also rewrites every grid cell from the table variable.
        /// </summary>
        private void TableGrid_SelectionChanged(object sender, EventArgs e)
        {
            if (wireFrame1 != null)
                wireFrame1.RedrawWireFrame = true;
            Table_CancelEdit();
        }

        /// <summary>
        /// Takes zero-based data indices in grid order, without the row reversal, and adds one to
        /// skip the axis row and column. For example (0,0) checks grid cell [1,1], the top-left
        /// data cell. Indices outside the grid return false.
        /// </summary>
        public bool isSelectedCell(int rowIndex, int colIndex)
        {
            if (TableGrid != null)
            {
                var rowGui = rowIndex + 1;
                var colGui = colIndex + 1;
                if (colGui < TableGrid.ColumnCount)
                    if (rowGui < TableGrid.RowCount)
                        if (TableGrid[colGui, rowGui].Selected)
                            return true;
            }
            return false;
        }
        /// <summary>
        /// Uses the same index convention as isSelectedCell and replaces the whole selection with
        /// that one cell. Indices outside the grid leave the selection unchanged.
        /// </summary>
        public void setSelectedCell(int rowIndex, int colIndex)
        {
            if (TableGrid != null)
            {
                var rowGui = rowIndex + 1;
                var colGui = colIndex + 1;
                if (colGui < TableGrid.ColumnCount)
                    if (rowGui < TableGrid.RowCount)
                    {
                        TableGrid.ClearSelection();
                        TableGrid[colGui, rowGui].Selected = true;
                    }
            }
        }

        /// <summary>
        /// With this and the Leave handler, the current cell is shown as selected only while the
        /// grid has focus; other selected cells are not affected.
        /// </summary>
        private void TableGrid_Enter(object sender, EventArgs e)
        {
            SelectRow(true);
        }

        private void TableGrid_Leave(object sender, EventArgs e)
        {
            SelectRow(false);
        }

        /// <summary>
        /// Handles keys before the grid sees them. Escape discards the edit, Return or Tab commits
        /// it without the grid moving to another cell, and PageUp or PageDown steps every selected
        /// cell. Each handled key returns true, so the grid never receives it.
        /// </summary>
        protected override Boolean ProcessCmdKey(ref SWF.Message msg, SWF.Keys keyData)
        {
            if (keyData.Equals(SWF.Keys.Escape))
            {
                Table_CancelEdit();
                return true;
            }
            if (keyData.Equals(SWF.Keys.Return) || keyData.Equals(SWF.Keys.Tab))
                if (TableGrid.CurrentCell != null)
                {
                    Table_EndEdit();
                    return true;
                }
            // True only when Control is the sole modifier, so Ctrl+Shift+PageUp steps by the
            // normal amount rather than ten times it.
            bool ControlPressed = (keyData & SWF.Keys.Modifiers) == SWF.Keys.Control;
            SWF.Keys MyKeyCode = keyData & SWF.Keys.KeyCode;
            if (MyKeyCode.Equals(SWF.Keys.PageUp))
            {
                // With Control held, TableEditUpDown multiplies the step by ten.
                TableEditUpDown(true, ControlPressed);
                return true;
            }
            if (MyKeyCode.Equals(SWF.Keys.PageDown))
            {
                TableEditUpDown(false, ControlPressed);
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// Ends the grid's edit mode first, then ShowGuiData overwrites every cell from the table
        /// variable. This discards the typed text instead of storing it.
        /// </summary>
        void Table_CancelEdit()
        {
            TableGrid.EndEdit();
            ShowGuiData();
            if (TableGrid.CurrentCell != null)
            {
                int ColumnIndex = TableGrid.CurrentCell.ColumnIndex;
                int RowIndex = TableGrid.CurrentCell.RowIndex;
                TableGrid[ColumnIndex, RowIndex].Style.ForeColor = DCG.Color.Black;
                TableGrid.DefaultCellStyle.SelectionForeColor = DCG.Color.Black;
            }
        }
        /// <summary>
        /// The current cell is read before the grid leaves edit mode, so the coordinates refer to
        /// the edited cell. EndEdit(int, int) then applies the value and the 3D view is told to
        /// redraw.
        /// </summary>
        void Table_EndEdit()
        {
            if (TableGrid.CurrentCell != null)
            {
                int ColumnIndex = TableGrid.CurrentCell.ColumnIndex;
                int RowIndex = TableGrid.CurrentCell.RowIndex;
                TableGrid.EndEdit();
                EndEdit(ColumnIndex, RowIndex);
                if (wireFrame1 != null)
                    wireFrame1.RedrawWireFrame = true;
            }
        }

        /// <summary>
        /// Applies the text typed into one grid cell. For a data cell, the new value goes to every
        /// selected data cell whose value differs from it; for an axis cell, it goes to that axis
        /// entry only. Successful changes clear each cell's reply flag, are stored as one undo step
        /// and are reported through DataChange.
        /// </summary>
        void EndEdit(int ColumnIndex, int RowIndex)
        {
            // While a transfer is in progress, nothing is written to the table variable.
            if (!ParentProduct.XferIdle)
                return;
            bool AbortUpdate = false;
            int RowSel = 0;
            int ColSel = 0;
            List<cUndoData> UndoDataList = new List<cUndoData>();
            // The flag stays set while this block runs. A call made in that time applies nothing
            // and records no undo.
            if (!CellValueChange_ON)
            {
                CellValueChange_ON = true;
                int edits = 0;
                TableVar obj = GetTableVar();
                if (obj != null)
                            {
                                // The grid indices are mapped to raw and then back again inside
                                // GetGuiCell, so NewValue is the text of the edited cell itself.
                                int RowSel2 = GuiToRaw_Row(RowIndex);
                                int ColSel2 = GuiToRaw_Col(ColumnIndex);
                                string NewValue = GetGuiCell(RowSel2, ColSel2);
                                // Both raw indices above zero means a data cell; otherwise the
                                // edit was made in the axis row or the axis column.
                                if (RowSel2 > 0 && ColSel2 > 0)
                                {
                                    int rows = obj.GetRowCnt();
                                    int cols = obj.GetColCnt();
                                    // Checks that the grid holds the axis row and column plus
                                    // every data cell before indexing it.
                                    if (TableGrid.RowCount > rows && TableGrid.ColumnCount > cols)
                                    {
                                        // The loop variables are grid indices. Each selected cell
                                        // is converted to raw before the table variable is read or
                                        // written.
                                        for (int row = 1; row <= rows; row++)
                                        {
                                            for (int col = 1; col <= cols; col++)
                                            {
                                                if (TableGrid[col, row].Selected)
                                                {
                                                    int rowSel = GuiToRaw_Row(row);
                                                    int colSel = GuiToRaw_Col(col);
                                                    string OldValue = obj.get_display_value(rowSel, colSel);
                                                    // Only cells whose shown value actually changes are
                                                    // written, so retyping an identical value over a
                                                    // block records nothing.
                                                    if (OldValue != NewValue)
                                                    {
                                                        if (obj.CopyGuiToTableVar(rowSel, colSel, NewValue))
                                                        {
                                                            UndoDataList.Add(new cUndoData(row, col, OldValue, NewValue));
                                                            edits++;
                                                            MarkEditCell(rowSel, colSel);
                                                            RowSel = row;
                                                            ColSel = col;
                                                        }
                                                        else
                                                            AbortUpdate = true;
                                                    }
                                                }
                                                // The first value that the table variable refuses
                                                // stops both loops. Cells written before that stay
                                                // written and remain in the undo list.
                                                if (AbortUpdate)
                                                    break;
                                            }
                                            if (AbortUpdate)
                                                break;
                                        }
                                    }
                                }
                                else
                                {
                                    // Axis edit: the value goes only to the axis entry that was
                                    // edited, never to the selection.
                                    if (obj.CopyGuiToTableVar(RowSel2, ColSel2, NewValue))
                                    {
                                        int RawRowSel = GuiToRaw_Row(RowIndex);
                                        int RawColSel = GuiToRaw_Col(ColumnIndex);
                                        string OldValue = obj.get_display_value(RawRowSel, RawColSel);
                                        MarkEditCell(RawRowSel, RawColSel);
                                        // For an axis shared with other tables, the change is
                                        // reported under the axis id instead of the table name.
                                        // The top row is the column axis and the left column is
                                        // the row axis.
                                        if (obj.UsesExternalAxis())
                                        {
                                            string strAxisId = "";
                                            if (RowIndex < 1)
                                                strAxisId = obj.GetColAxisId();
                                            if (ColumnIndex < 1)
                                                strAxisId = obj.GetRowAxisId();
                                            ShowGuiData();
                                            ParentProduct.DataChange(strAxisId, 0, 0);
                                        }
                                        else
                                        {
                                            // For an axis owned by the table, RowSel and ColSel
                                            // hold grid indices here; the DataChange call below
                                            // converts them to raw.
                                            ColSel = ColumnIndex;
                                            RowSel = RowIndex;
                                            edits++;
                                        }
                                    }
                                }
                                // Exactly one change reports its raw cell. Several changes report
                                // 0,0 in place of a cell, and no change reports nothing.
                                if (edits == 1)
                                {
                                    ShowGuiData();
                                    ParentProduct.DataChange(strVariable, GuiToRaw_Row(RowSel), GuiToRaw_Col(ColSel));
                                }
                                if (edits > 1)
                                {
                                    ShowGuiData();
                                    ParentProduct.DataChange(strVariable, 0, 0);
                                }
                            }
                CellValueChange_ON = false;
            }
            // The undo list holds grid coordinates with the old and new text, so UndoTable and
            // RedoTable can put them back into the same cells.
            if (UndoDataList.Count > 0)
                TableUndo.SaveUndo(UndoDataList);
        }

        /// <summary>
        /// Only when editing is enabled: writes a raw number into the table variable at raw
        /// indices, with no text conversion and no undo record, then refreshes the grid and reports
        /// that one cell.
        /// </summary>
        public void save_raw_edit(int RowSel, int ColSel, double RawData)
        {
            if (ParentProduct.EditEnabled())
            {
                TableVar TableVarOne = GetTableVar();
                if (TableVarOne != null)
                {
                    TableVarOne.save_raw_data(RowSel, ColSel, RawData);
                    ShowGuiData();
                    ParentProduct.DataChange(strVariable, RowSel, ColSel);
                }
            }
        }

        /// <summary>
        /// Colours every data cell by its raw value within the table's range, then converts the
        /// range to display units and passes it to the 3D chart.
        /// </summary>
        void HeatTable()
        {
            // Both limits start at zero, so the range always includes zero. For example, raw data
            // from 10 to 50 gives Min 0 and Max 50.
            double MaxValue = 0.0;
            double MinValue = 0.0;
            TableVar obj = GetTableVar();
            if (obj != null)
            {
                if (TableGrid != null)
                {
                    int Rows = obj.GetRowCnt();
                    int Cols = obj.GetColCnt();
                    if (TableGrid.RowCount >= Rows && TableGrid.ColumnCount >= Cols)
                    {
                        // This pass uses raw indices directly; for a search of minimum and
                        // maximum, the order of the cells does not matter.
                        for (int r = 1; r <= Rows; r++)
                            for (int c = 1; c <= Cols; c++)
                            {
                                double RawData = obj.get_raw_data(r, c);
                                if (MaxValue < RawData)
                                    MaxValue = RawData;
                                if (MinValue > RawData)
                                    MinValue = RawData;
                            }

                        for (int row = 1; row <= Rows; row++)
                            for (int col = 1; col <= Cols; col++)
                            {
                                // Here the loops run over grid cells, so each one is mapped to its
                                // raw row before its value is read.
                                int RawRow = GuiToRaw_Row(row);
                                int RawCol = GuiToRaw_Col(col);
                                double RawData = obj.get_raw_data(RawRow, RawCol);
                                DCG.Color MyColor = GetHeatColor(RawData, MinValue, MaxValue);
                                // A failed style assignment is only logged to the console, and the
                                // remaining cells are still coloured.
                                try
                                {
                                    TableGrid[col, row].Style.BackColor = MyColor;
                                    TableGrid[col, row].Style.SelectionBackColor = MyColor;
                                }
                                catch (Exception e)
                                { System.Console.WriteLine("Exception " + e.Message); }
                            }
                    }
                    // Both limits are converted with the rule for data cell (1,1), so the chart's
                    // axis range uses that cell's conversion.
                    double minValue = obj.RawToDisplayDouble(1, 1, MinValue);
                    double maxValue = obj.RawToDisplayDouble(1, 1, MaxValue);
                    LoadTable3D(minValue, maxValue);
                }
            }
        }

        /// <summary>
        /// Maps a value to a shade from yellow to red. Red stays at 255 and blue at 0, while green
        /// falls from 255 at MinValue to 35 at MaxValue. With Min 0 and Max 100, a value of 50
        /// gives 50*220/100 = 110, so the colour is (255,145,0).
        /// </summary>
        DCG.Color GetHeatColor(double RawData, double MinValue, double MaxValue)
        {
            double Delta = MaxValue - MinValue;
            // Because both limits start at zero, Delta is zero only when every value is zero.
            // Using 1 then avoids a division by zero and colours every cell yellow.
            if (Delta == 0)
                Delta = 1;
            double DataPercent = (RawData - MinValue) * 220 / Delta;
            // The clamps keep inputs outside the range within 0..255; inside the range the scale
            // never exceeds 220.
            if (DataPercent < 0)
                DataPercent = 0;
            if (DataPercent > 255)
                DataPercent = 255;
            int red = 255;
            int green = 255 - (int)DataPercent;
            int blue = 0;
            if (green < 0)
                green = 0;
            if (green > 255)
                green = 255;
            DCG.Color MyColor = DCG.Color.FromArgb(red, green, blue);
            return MyColor;
        }

        /// <summary>
        /// Custom painting: a green bar marks each cell whose change has not been confirmed, and a
        /// thick black border outlines the selection, doubled along the outer edge of a selected
        /// block. When neither case applies, e.Handled stays false and the grid also paints the
        /// cell in its usual way.
        /// </summary>
        void TableGrid_CellPainting(object sender, SWF.DataGridViewCellPaintingEventArgs e)  //Show selected rows
        {
            int RowCnt = 0;
            int ColCnt = 0;
            int ColumnIndex = e.ColumnIndex;
            int RowIndex = e.RowIndex;
            TableVar obj = GetTableVar();
            if (obj != null)
                if (TableGrid != null)
                {
                    RowCnt = obj.GetRowCnt();
                    ColCnt = obj.GetColCnt();
                    // Paints every part of the cell except its border.
                    e.Paint(e.CellBounds, SWF.DataGridViewPaintParts.Background | SWF.DataGridViewPaintParts.ContentBackground | SWF.DataGridViewPaintParts.ContentForeground | SWF.DataGridViewPaintParts.ErrorIcon | SWF.DataGridViewPaintParts.Focus | SWF.DataGridViewPaintParts.SelectionBackground);
                    DCG.Rectangle CellBounds = new DCG.Rectangle();
                    CellBounds = e.CellBounds;

                    // The corner cell has no reply state and is skipped.
                    if (RowIndex > 0 || ColumnIndex > 0)
                    {
                        int RowSel = GuiToRaw_Row(RowIndex);
                        int ColSel = GuiToRaw_Col(ColumnIndex);
                        // MarkEditCell clears this flag for each edited cell, so the bar stays
                        // until the reply is marked as saved; ClearDirtyTable does that for every
                        // cell at once.
                        if (!obj.GetReplySaved(RowSel, ColSel))
                        {
                            DCG.Brush thisBrush = new DCG.SolidBrush(DCG.Color.Green);
                            e.Graphics.FillRectangle(thisBrush, CellBounds.Left + 2, CellBounds.Top + 2, 10, CellBounds.Height - 6);
                            thisBrush.Dispose();
                            e.Handled = true;
                        }
                    }

                    if (TableGrid[ColumnIndex, RowIndex].Selected)
                    {
                        DCG.Pen myPen = new DCG.Pen(System.Drawing.Color.Black, 2);
                        // Draw the border of the cell by using the drawline method of the graphics classes
                        if (RowIndex == 0 || RowIndex > 0 && !TableGrid[ColumnIndex, RowIndex - 1].Selected)
                        {
                            e.Graphics.DrawLine(myPen, CellBounds.Left, CellBounds.Top, CellBounds.Right, CellBounds.Top);
                            e.Graphics.DrawLine(myPen, CellBounds.Left, CellBounds.Top + 2, CellBounds.Right, CellBounds.Top + 2);
                        }
                        if (ColumnIndex == 0 || ColumnIndex > 0 && !TableGrid[ColumnIndex - 1, RowIndex].Selected)
                        {
                            e.Graphics.DrawLine(myPen, CellBounds.Left, CellBounds.Top, CellBounds.Left, CellBounds.Bottom);
                            e.Graphics.DrawLine(myPen, CellBounds.Left + 2, CellBounds.Top, CellBounds.Left + 2, CellBounds.Bottom);
                        }
                        // The bottom and right lines are drawn for every selected cell; the
                        // second, inset line is added only on the outer edge of the block.
                        e.Graphics.DrawLine(myPen, CellBounds.Left, CellBounds.Bottom - 1, CellBounds.Right, CellBounds.Bottom - 1);
                        // RowIndex equal to RowCnt is the last grid row, because the grid has one
                        // extra row for the axis.
                        if (RowIndex == RowCnt || RowIndex < RowCnt && !TableGrid[ColumnIndex, RowIndex + 1].Selected)
                            e.Graphics.DrawLine(myPen, CellBounds.Left, CellBounds.Bottom - 3, CellBounds.Right, CellBounds.Bottom - 3);
                        e.Graphics.DrawLine(myPen, CellBounds.Right - 1, CellBounds.Top, CellBounds.Right - 1, CellBounds.Bottom);
                        if (ColumnIndex == ColCnt || ColumnIndex < ColCnt && !TableGrid[ColumnIndex + 1, RowIndex].Selected)
                            e.Graphics.DrawLine(myPen, CellBounds.Right - 3, CellBounds.Top, CellBounds.Right - 3, CellBounds.Bottom);
                        //Clean up
                        myPen.Dispose();
                        e.Handled = true;
                    }
                }
        }

        /// <summary>
        /// Does nothing while the page is hidden. The first call with an enabled table creates the
        /// grid's rows and columns. After that, each call handles pending requests: font changes,
        /// the title, error colours, the live marker, the periodic table request, the 3D view and
        /// tooltips.
        /// </summary>
        public void AdjustGui()
        {
            if (Visible)
            {
                TableVar obj = GetTableVar();
                if (obj != null)
                    if (TableGrid != null)
                        if (TableGrid.ColumnCount == 0)
                        {
                            int ColumnCnt = obj.GetColCnt();
                            // One extra column and one extra row hold the axis values.
                            ColumnCnt++;
                            int RowCnt = obj.GetRowCnt();
                            RowCnt++;
                            if (ColumnCnt > 0 && RowCnt > 0)
                            {
                                while (TableGrid.ColumnCount < ColumnCnt)
                                    TableGrid.Columns.AddRange(new System.Windows.Forms.DataGridViewTextBoxColumn());
                                // Each new row is filled with one empty string per column.
                                string[] TmpList = StrListBlanks(ColumnCnt);
                                while (TableGrid.RowCount < RowCnt)
                                    TableGrid.Rows.Add(TmpList);
                                if (TableGrid.RowCount > 0 && TableGrid.ColumnCount > 0)
                                {
                                    TableGrid[0, 0].ReadOnly = true;
                                    // Minimum width is three font heights; for example, a font 13
                                    // pixels high gives 39 pixels. Axis colours and the cleared
                                    // selection are applied only while that width differs, which
                                    // in practice means the first time.
                                    int Min = 3 * TableGrid.Font.Height;
                                    if(TableGrid.Columns[0].MinimumWidth != Min)
                                    {
                                        for (int c = 0; c < ColumnCnt; c++)
                                            TableGrid.Columns[c].MinimumWidth = Min;
                                        TableGrid.Columns[0].DefaultCellStyle.BackColor = System.Drawing.Color.PaleTurquoise;
                                        TableGrid.Columns[0].DefaultCellStyle.SelectionBackColor = System.Drawing.Color.PaleTurquoise;
                                        TableGrid.Rows[0].DefaultCellStyle.BackColor = System.Drawing.Color.PaleTurquoise;
                                        TableGrid.Rows[0].DefaultCellStyle.SelectionBackColor = System.Drawing.Color.PaleTurquoise;
                                        TableGrid.ClearSelection();
                                    }
                                    // Starts with the top-left data cell as the current cell,
                                    // instead of the axis corner.
                                    TableGrid.CurrentCell = TableGrid[1, 1];
                                }
                            }
                            // Freezing row 0 and column 0 keeps the axis values in view while the
                            // data cells scroll.
                            FreezeBand(TableGrid.Rows[0]);
                            FreezeBand(TableGrid.Columns[0]);
                            PageLabel.Font = ParentProduct.main_hub.TitleFont;
                            // The title panel is one and a half title-font heights tall; a font
                            // height of 20 gives 30.
                            TitleSplit.SplitterDistance = 3 * PageLabel.Font.Height / 2;

                            if (ParentProduct.DataLoaded)
                            {
                                // Once the grid exists and data is already loaded, ReqShowAllGui
                                // asks the product form to show the data.
                                ParentProduct.ReqShowAllGui = true;
                            }
                        }
                if (ParentProduct.DataLoaded)
                    if (OldFont == null || OldFont != Font)
                    {
                        ShowGuiData();
                        OldFont = Font;
                    }
                // An empty title means setup has not yet happened, so this block runs once. It
                // sets the title text, the read-only suffix, the help tooltip and the lock
                // styling.
                if (PageLabel.Text.Length == 0)
                {
                    PageLabel.Text = ParentProduct.FindTabText(strSelectedTab);
                    if (PageLock)
                        PageLabel.Text += "  (Read Only)";
                    string HelpText = ParentProduct.GetHelpText(strHelpSel);
                    if (HelpText.Length > 0)
                    {
                        PageLabel.ToolTipText = HelpText;
                        PageStatusStrip.ShowItemToolTips = true;
                    }
                    if (PageLock)
                    {
                        TableGrid.ReadOnly = true;
                        // A locked page shows every cell, axes included, in the system control
                        // colour.
                        foreach (SWF.DataGridViewRow RowOne in TableGrid.Rows)
                            foreach (SWF.DataGridViewCell CellOne in RowOne.Cells)
                                CellOne.Style.BackColor = DCG.SystemColors.Control;
                    }
                    SelectRow(false);
                }
                if (ReqShowGui)
                {
                    ReqShowGui = false;
                    ShowGuiData();
                }
                // Counts ReqGuiErrors down, so the pink error colouring is applied again after
                // HeatTable has reset the backgrounds.
                if (ReqGuiErrors > 0)
                {
                    ReqGuiErrors--;
                    ShowGuiErrors();
                }
                // BallDetect decides EnableXyBall. The marker is drawn on every call while it is
                // enabled and removed once when it turns off.
                BallDetect();
                if (EnableXyBall)
                    DrawGreenBall();
                else
                    if (GreenBallDrawn)
                    {
                        GreenBallDrawn = false;
                        TableGrid.RemoveBall();
                    }
                TableMonitor();

                // wireFrame1.Timer_100 runs only after the 3D view has been created.
                if (wireFrame1 != null)
                    wireFrame1.Timer_100();

                ShowToolTips();
            }
        }

        public string getPageTitle()
        {
            if (PageLabel != null)
                return PageLabel.Text;
            return "";
        }
        /// <summary>
        /// Reads TableVariable as the last GetTableVar call left it. Returns an empty string when
        /// no monitor matches the selected X name.
        /// </summary>
        public string getAxisNameX()
        {
            MonitorVar obj = ParentProduct.FindMonitorVar(TableVariable.GetMonSelX());
            if (obj != null)
                return obj.get_display_name();
            return "";
        }
        public string getAxisNameY()
        {
            MonitorVar obj = ParentProduct.FindMonitorVar(TableVariable.GetMonSelY());
            if (obj != null)
                return obj.get_display_name();
            return "";
        }

        /// <summary>
        /// Counts AdjustGui calls in which sending is allowed. At 10 a table request is sent and
        /// the count starts again.
        /// </summary>
        int TableMonitorCount = 0;
        /// <summary>
        /// Works only while AutoFillTime is above zero. Every tenth qualifying call sends a request
        /// for this table through ProductSendMsg. A call qualifies only when the page is visible,
        /// the port, file and data are ready, BlueToothBox is not visible and fewer than 100
        /// messages are queued.
        /// </summary>
        void TableMonitor()
        {
            TableVar TableVarOne = GetTableVar();
            if (TableVarOne != null)
                if (TableGrid != null)
                    if (AutoFillTime > 0)
                    {
                        // While a table math page is open or product data is being requested, the
                        // count is reset, which delays the request for ten further qualifying
                        // calls.
                        if (ParentProduct.TableMathPage != null || ParentProduct.ReqProductData)
                            TableMonitorCount = 0; 
                        if (Visible)
                            if (ParentProduct.isTransferIconEnabled())
                                if (ParentProduct.isProductPortReady())
                                    if (ParentProduct.MffLoaded)
                                        if (ParentProduct.DataLoaded)
                                            if (!ParentProduct.BlueToothBox.Visible)
                                                if (ParentProduct.main_hub.port_engine.XmitQueCount < 100)
                                                    TableMonitorCount++;
                        if (TableMonitorCount >= 10)
                        {
                            TableMonitorCount = 0;
                            // VerifyFlag is cleared before every automatic request is sent.
                            ParentProduct.VerifyFlag = false;
                            ParentProduct.ProductSendMsg("0201;0;07;" + TableVarOne.Id + ",0,0;", "PGN");
                        }
                    }
        }

        void FreezeBand(System.Windows.Forms.DataGridViewBand band)
        {
            band.Frozen = true;
        }

        /// <summary>
        /// Selects or deselects only the current cell; any other selected cells are left as they
        /// are.
        /// </summary>
        void SelectRow(bool MySelect)
        {
            if (TableGrid != null)
                if (TableGrid.CurrentCell != null)
                {
                    System.Windows.Forms.DataGridViewCell Cell = TableGrid.CurrentCell;
                    int ColumnIndex = Cell.ColumnIndex;
                    int RowIndex = Cell.RowIndex;
                    TableGrid[ColumnIndex, RowIndex].Selected = MySelect;
                }
        }

        /// <summary>
        /// Stores the scroll values for DrawGreenBall and repaints the grid.
        /// </summary>
        private void TableGrid_Scroll(object sender, System.Windows.Forms.ScrollEventArgs e)
        {
            if (TableGrid != null)
            {
                if (e.ScrollOrientation == System.Windows.Forms.ScrollOrientation.HorizontalScroll)
                    TableScrollPosX = e.NewValue;

                if (e.ScrollOrientation == System.Windows.Forms.ScrollOrientation.VerticalScroll)
                    TableScrollPosY = e.NewValue;
                TableGrid.Invalidate();
            }
        }

        /// <summary>
        /// Places the marker at the point given by the two monitor values selected for the table's
        /// axes. Positions are measured from the grid's top-left corner and then shifted by the
        /// scroll values. The width and height of data cell [1,1] are passed to DrawBall.
        /// </summary>
        void DrawGreenBall()
        {
            TableVar TableVarOne = GetTableVar();
            if (TableVarOne != null)
                if (TableGrid != null)
                    if (TableGrid.Visible)
                    {
                        double xValue = 0.0;
                        int xTarget = 0;
                        double yValue = 0.0;
                        int yTarget = 0;
                        MonitorVar MonitorOne = ParentProduct.FindMonitorVar(TableVariable.GetMonSelX());
                        // If a monitor is missing, that coordinate stays at 0.
                        if (MonitorOne != null)
                        {
                            xValue = MonitorOne.get_display_dbl();
                            xTarget = xDataToScreen(xValue);
                        }
                        MonitorVar MonitorTwo = ParentProduct.FindMonitorVar(TableVariable.GetMonSelY());
                        if (MonitorTwo != null)
                        {
                            yValue = MonitorTwo.get_display_dbl();
                            yTarget = yDataToScreen(yValue);
                        }

                        if (TableGrid.RowCount > 1 && TableGrid.ColumnCount > 1)
                        {
                            SWF.DataGridViewCell Cell = TableGrid.Rows[1].Cells[1];
                            int WidthOne, HeightOne;
                            WidthOne = Cell.Size.Width;
                            HeightOne = Cell.Size.Height;
                            int xScreen = xTarget - TableScrollPosX;
                            // The vertical scroll value is scaled by one row height; the
                            // horizontal one is subtracted unchanged.
                            int yScreen = yTarget - TableScrollPosY * HeightOne;
                            TableGrid.DrawBall(xScreen, yScreen, WidthOne, HeightOne, TableGrid);
                        }
                    }
        }

        /// <summary>
        /// Converts an X value to a pixel position across the grid by interpolating between two
        /// neighbouring column-axis values. Example: axis 1000, 2000 and 3000 in columns 1 to 3,
        /// every column 60 pixels wide, target 2500. Min2 = 2 and Max2 = 3, Position = 0.5*60 = 30,
        /// Width = 60+60+30, so the result is 180, the border between columns 2 and 3.
        /// </summary>
        int xDataToScreen(double xTarget)
        {
            int ret = 0;
            double Position;
            TableVar obj = GetTableVar();
            if (obj != null)
                if (TableGrid != null)
                {

                    int Min2 = 1;
                    int Row = 0;
                    int Cols = TableGrid.Columns.Count;
                    // Finds the last column whose axis value is at most the target. If no value
                    // is, Min2 stays 1.
                    for (int col = 1; col < Cols; col++)
                    {
                        double Data = obj.get_display_dbl(Row, col);
                        if (xTarget >= Data)
                            Min2 = col;
                    }

                    int Max2 = Min2 + 1;
                    // At the right end Max2 is held at the last column. Then both values coincide,
                    // Position stays 0, and the result is the centre of the last column.
                    if (Max2 >= Cols - 1)
                        Max2 = Cols - 1;					// max 1 col ahead of min col

                    // Max holds the axis value of column Min2 and Min holds that of column Max2;
                    // the formula below uses them in that order.
                    double Max = obj.get_display_dbl(Row, Min2);
                    double Min = obj.get_display_dbl(Row, Max2);
                    // Width adds the axis column and every column before Min2, and then half of
                    // column Min2 further down, to reach the centre of column Min2.
                    double Width = TableGrid.Rows[1].Cells[0].Size.Width;
                    for (int i = 1; i < Min2; i++)
                        if (TableGrid.RowCount > 1 && TableGrid.ColumnCount > i)
                            Width += TableGrid.Rows[1].Cells[i].Size.Width;
                    if (TableGrid.RowCount > 1 && TableGrid.ColumnCount > Min2 && TableGrid.ColumnCount > Max2)
                    {
                        double thisWidth = TableGrid.Rows[1].Cells[Min2].Size.Width;
                        Width += thisWidth / 2;
                        Position = 0;
                        if (Min != Max)
                            Position = ((xTarget - Max) / (Min - Max)) * thisWidth;
                        // A target below the first axis value gives a negative offset, which is
                        // clamped so the marker stays at the centre of column 1.
                        if (Position < 0)
                            Position = 0;
                        ret = (int)Width + (int)Position;
                        if (ret < 0)
                            ret = 0;
                    }
                }
            return ret;
        }

        /// <summary>
        /// Converts a Y value to a pixel position down the grid. Raw rows run from bottom to top,
        /// so raw row r sits in grid row Rows - r, and the position moves up as the value grows.
        /// Example: Rows = 4, row axis 10, 20 and 30 for raw rows 1 to 3, rows 20 pixels high,
        /// target 25. Then Min2 = 2, Position = 10, VertAxis = 80 - 40 = 40, and the result is 40 +
        /// 10 - 10 = 40, the border between grid rows 1 and 2.
        /// </summary>
        int yDataToScreen(double yTarget)
        {
            int ret = 0;
            double Position = 0;
            TableVar obj = GetTableVar();
            if (obj != null)
                if (TableGrid != null)
                {
                    int Min2 = 1;
                    int Col = 0;
                    int Rows = TableGrid.Rows.Count;
                    // Finds the last raw row whose axis value is at most the target, reading the
                    // row axis from column 0.
                    for (int row = 1; row < Rows; row++)
                    {
                        double Data = obj.get_display_dbl(row, Col);
                        if (yTarget >= Data)
                            Min2 = row;
                    }
                    int Max2 = Min2 + 1;
                    if (Max2 >= Rows - 1)
                        Max2 = Rows - 1;		// max 1 row ahead of min row
                    double Max = obj.get_display_dbl(Min2, Col);
                    double Min = obj.get_display_dbl(Max2, Col);
                    if (TableGrid.RowCount > 1 && TableGrid.ColumnCount > 1)
                    {
                        double ThisHeight = TableGrid.Rows[1].Cells[1].Size.Height;
                        // Every row, the axis row included, is taken to have the height of data
                        // cell [1,1].
                        double TableHeight = Rows * ThisHeight;
                        // Top edge of grid row Rows - Min2, which is the row that holds raw row
                        // Min2.
                        double VertAxis = TableHeight - ThisHeight * Min2;
                        double HalfRow = ThisHeight / 2;
                        if (Min != Max)
                            Position = ((yTarget - Max) / (Min - Max)) * ThisHeight;
                        ret = (int)VertAxis + (int)HalfRow - (int)Position;
                        if (ret < 0)
                            ret = 0;
                    }
                }
            return ret;
        }
        /// <summary>
        /// Turns the marker on only while the product is connected and the selected monitor's shown
        /// value, or its raw value as text, equals the ball variable's match string. While the
        /// marker is on, the title label is light green.
        /// </summary>
        void BallDetect()
        {
            BallVar BallVarOne = null;
            MonitorVar MonitorOne = null;
            string MonitorSel = "";
            string DataMatch = "";
            string MonitorValue = "";
            string MonitorRawValue = "";
            if (BallVarSel > 0)
            {
                BallVarOne = ParentProduct.FindBallVar("B" + BallVarSel);
                if (BallVarOne != null)
                {
                    MonitorSel = BallVarOne.GetMonitorSel();
                    DataMatch = BallVarOne.GetDataMatch();
                }
                // When no monitor has that name, the selector text itself is compared with the
                // match string.
                MonitorOne = ParentProduct.FindMonitorVar(MonitorSel);
                if (MonitorOne != null)
                {
                    MonitorValue = MonitorOne.get_display_value();
                    MonitorRawValue = MonitorOne.get_raw_data().ToString();
                }
                else
                    MonitorValue = MonitorSel;
            }
            // An empty match string never enables the marker. A BallVarSel of zero or a missing
            // ball variable leaves DataMatch empty.
            EnableXyBall = (ParentProduct.ProductConnected && DataMatch.Length > 0 && (MonitorValue == DataMatch || MonitorRawValue == DataMatch));

            // Exceptions from the colour change are ignored.
            try
            {
                if (EnableXyBall)
                    PageLabel.BackColor = System.Drawing.Color.LightGreen;
                else
                    PageLabel.BackColor = System.Drawing.SystemColors.Control;
            }
            catch
            { }
        }
        /// <summary>
        /// Runs each time the menu opens. A locked page allows only Copy. Otherwise Paste is
        /// enabled only when the copy list kept on main_hub, not on this page, holds cells.
        /// </summary>
        private void PopUpMenu_Popup(object sender, System.EventArgs e)
        {
            if(PageLock)
            {
                PopUpItemOne.Enabled = true;
                PopUpItemTwo.Enabled = false;
                PopUpItemThree.Enabled = false;
                PopUpItemFour.Enabled = false;
                return;
            }
            PopUpItemOne.Enabled = true;
            PopUpItemTwo.Enabled = false;
            if (ParentProduct.main_hub.CopyTableList.Count > 0)
                PopUpItemTwo.Enabled = true;
        }
        private void PopUpItemOne_Click(object sender, System.EventArgs e)
        {
            CopySelectedCells();
        }
        private void PopUpItemTwo_Click(object sender, System.EventArgs e)
        {
            PasteSelectedCells();
        }
        private void PopUpItemThree_Click(object sender, System.EventArgs e)
        {
            OffsetSelectedCells();
        }
        private void PopUpItemFour_Click(object sender, System.EventArgs e)
        {
            ScaleSelectedCells();
        }

        private void SubMenuFiveOne_Click(object sender, System.EventArgs e)
        {
            InterpolateUpDown();
        }
        private void SubMenuFiveTwo_Click(object sender, System.EventArgs e)
        {
            InterpolateLeftRight();
        }
        private void SubMenuFiveThree_Click(object sender, System.EventArgs e)
        {
            InterpolateCorners();
        }

        private void SubMenuSixOne_Click(object sender, System.EventArgs e)
        {
            SmoothBlock(1);
        }
        private void SubMenuSixTwo_Click(object sender, System.EventArgs e)
        {
            SmoothBlock(2);
        }

        /// <summary>
        /// Returns max empty strings, made by splitting max - 1 commas. For example max = 3 gives
        /// ",," and three blanks, while max = 0 or 1 gives one blank.
        /// </summary>
        public string[] StrListBlanks(int max)
        {
            string strList = "";
            for (int t = 0; t < max; t++)
            {
                if (t > 0)
                    strList += ",";
                if (strList == null)
                    strList = "";
            }
            string[] strRowList = strList.Split(',');
            return strRowList;
        }

        /// <summary>
        /// Clears the reply flag of a raw cell, which makes CellPainting draw the green pending bar
        /// on it.
        /// </summary>
        void MarkEditCell(int MyRow, int MyCol)
        {
            TableVar obj = GetTableVar();
            if (obj != null)
                obj.ClearReplyStatus(MyRow, MyCol);
        }

        /// <summary>
        /// If any axis or data cell (the corner excluded) lacks a saved reply, sends one message
        /// for the table naming the tab and the table, however many cells are affected. Returns
        /// whether any such cell was found.
        /// </summary>
        public bool ShowNoReplyTables()
        {
            bool Error = false;
            bool FirstTable = false;
            TableVar objTable = GetTableVar();
            if (objTable != null)
            {
                for (int r = 0; r <= objTable.GetRowCnt(); r++)
                    for (int c = 0; c <= objTable.GetColCnt(); c++)
                        if (r > 0 || c > 0)
                        {
                            if (!objTable.GetReplySaved(r, c))
                            {
                                if (!FirstTable)
                                {
                                    ParentProduct.ShowNoReplyMsg("Tab: " + strSelectedTab + "   Table: " + objTable.Id + "\n");
                                    FirstTable = true;
                                }
                                Error = true;
                            }
                        }
            }
            return Error;
        }
        /// <summary>
        /// Counts axis and data cells, the corner excluded, whose reply has not been saved.
        /// </summary>
        public int DetectNoReplyTables()
        {
            int Cnt = 0;
            TableVar objTable = GetTableVar();
            if (objTable != null)
            {
                for (int r = 0; r <= objTable.GetRowCnt(); r++)
                    for (int c = 0; c <= objTable.GetColCnt(); c++)
                        if (r > 0 || c > 0)
                        {
                            if (!objTable.GetReplySaved(r, c))
                            {
                                Cnt++;
                            }
                        }
            }
            return Cnt;
        }

        /// <summary>
        /// Marks every cell, the corner included, as saved, so all green pending bars disappear on
        /// the next paint.
        /// </summary>
        public void ClearDirtyTable()
        {
            TableVar objTable = GetTableVar();
            if (objTable != null)
                for (int r = 0; r <= objTable.GetRowCnt(); r++)
                    for (int c = 0; c <= objTable.GetColCnt(); c++)
                        objTable.SetReplySaved(r, c);
        }

        /// <summary>
        /// Walks strVarList and returns the first enabled table variable, or null when none is
        /// enabled. Along the way it refreshes the TableVariable cache, makes the grid visible and
        /// stores the chosen name in strVariable. Most methods call it first so that both the table
        /// and these fields are current.
        /// </summary>
        public TableVar GetTableVar()
        {
            foreach (string MyVar in strVarList)
            {
                TableVariable = ParentProduct.FindTableVar(MyVar);
                if (TableVariable.get_enabled())
                {
                    if (TableGrid != null)
                    {
                        TableGrid.Visible = true;
                        if (strVariable != MyVar)
                            strVariable = MyVar;
                    }
                    break;
                }
                // A disabled candidate is discarded, so after the loop TableVariable is null
                // unless the loop stopped on an enabled one.
                TableVariable = null;
            }
            return TableVariable;
        }

        /// <summary>
        /// Returns the enable message of the first name that exists, enabled or not. ShowGuiData
        /// puts it in the top label when no candidate is enabled.
        /// </summary>
        public string GetEnableMessage()
        {
            TableVar objTable = null;
            string rtn = "";
            foreach (string MyVar in strVarList)
            {
                objTable = ParentProduct.FindTableVar(MyVar);
                if (objTable != null)
                {
                    rtn = objTable.GetEnableMessage();
                    break;
                }
            }
            return rtn;
        }

        /// <summary>
        /// Records a rejected raw cell only when the id is the shown table and the cell is a data
        /// cell. The pink colour appears on the next AdjustGui call.
        /// </summary>
        public void LogGuiError(string strId, int RowSel, int ColSel)
        {
            if (strVariable == strId)
                if (GuiErrorList != null)
                    if (RowSel > 0 && ColSel > 0)
                    {
                        GuiErrorList.Add(new DCG.Point(ColSel, RowSel));
                        ReqGuiErrors = 1;
                    }
        }
        /// <summary>
        /// Colours each logged cell pink after mapping its raw position to the grid; positions
        /// outside the grid are skipped.
        /// </summary>
        public void ShowGuiErrors()
        {
            foreach (DCG.Point MyPoint in GuiErrorList)
            {
                int RowIndex = RawToGui_Row(MyPoint.Y);
                int ColumnIndex = RawToGui_Col(MyPoint.X);
                if (RowIndex < TableGrid.RowCount && ColumnIndex < TableGrid.ColumnCount)
                {
                    SWF.DataGridViewCell MyCell = TableGrid.Rows[RowIndex].Cells[ColumnIndex];
                    MyCell.Style.BackColor = System.Drawing.Color.LightPink;
                }
            }
        }
        /// <summary>
        /// Resets each logged cell to white and then empties the list.
        /// </summary>
        public void ClearGuiErrors()
        {
            foreach (DCG.Point MyPoint in GuiErrorList)
            {
                int RowIndex = RawToGui_Row(MyPoint.Y);
                int ColumnIndex = RawToGui_Col(MyPoint.X);
                if (RowIndex <= TableGrid.RowCount && ColumnIndex <= TableGrid.ColumnCount)
                {
                    SWF.DataGridViewCell MyCell = TableGrid.Rows[RowIndex].Cells[ColumnIndex];
                    MyCell.Style.BackColor = DCG.Color.White;
                }
            }
            GuiErrorList.Clear();
        }

        /// <summary>
        /// Copies every axis and data value from the table variable into the grid. When no table is
        /// enabled, it hides the grid and shows the enable message instead. Afterwards HeatTable
        /// recolours the backgrounds, and pending error cells are scheduled to be painted again.
        /// </summary>
        public void ShowGuiData()
        {
            TableVar objTable = GetTableVar();
            if (objTable != null)
            {
                if (TableGrid != null)
                {
                    string RowId = objTable.GetRowAxisId();
                    string ColId = objTable.GetColAxisId();
                    // The loop indices are raw; SetGuiCell maps each raw row to its grid row. The
                    // corner (0,0) is skipped, so it keeps whatever text it already has.
                    for (int RowIndex = 0; RowIndex < TableGrid.Rows.Count; RowIndex++)
                        for (int ColumnIndex = 0; ColumnIndex < TableGrid.Columns.Count; ColumnIndex++)
                            if (RowIndex > 0 || ColumnIndex > 0)
                            {
                                string strValue = objTable.get_display_value(RowIndex, ColumnIndex);
                                SetGuiCell(RowIndex, ColumnIndex, strValue);
                            }
                }

                if (LeftLabel1 != null)
                    LeftLabel1.Visible = true;
                LoadAxisText();

            }
            else
            {
                if (TableGrid != null)
                    TableGrid.Visible = false;
                if(TopLabel1 != null)
                    TopLabel1.Text = GetEnableMessage();
                if(LeftLabel1 != null)
                    LeftLabel1.Visible = false;
            }
            if (TableGrid != null)
            {
                TableGrid.AutoResizeColumns();
                TableGrid.Invalidate();
            }
            HeatTable();
            // HeatTable has just reset the cell backgrounds, so the next two AdjustGui calls paint
            // the error cells pink again.
            if (GuiErrorList.Count > 0)
                ReqGuiErrors = 2;
        }

        /// <summary>
        /// Builds the axis captions from the monitors selected for X and Y, each as its name
        /// followed by three spaces and its unit, or the name alone when there is no unit. It needs
        /// TableVariable to be set, which ShowGuiData ensures before calling it.
        /// </summary>
        public void LoadAxisText()
        {
            string strAxisX = "";
            string strUnitX = "";
            string strAxisY = "";
            string strUnitY = "";
            MonitorVar MonitorOne = ParentProduct.FindMonitorVar(TableVariable.GetMonSelX());
            if (MonitorOne != null)
            {
                strAxisX = MonitorOne.get_display_name();
                strUnitX = MonitorOne.get_display_unit();
            }
            MonitorVar MonitorTwo = ParentProduct.FindMonitorVar(TableVariable.GetMonSelY());
            if (MonitorTwo != null)
            {
                strAxisY = MonitorTwo.get_display_name();
                strUnitY = MonitorTwo.get_display_unit();
            }
            string TopText = strAxisX;
            if (strUnitX.Length > 0)
                TopText += "   " + strUnitX;
            string LeftText = strAxisY;
            if (strUnitY.Length > 0)
                LeftText += "   " + strUnitY;
            TopLabel1.Text = TopText;
            LeftLabel1.Text = LeftText;
            // With a single data row the captions also go into the grid: the corner gets the X
            // text, and the row-axis cell of that row gets the Y text, which replaces the axis
            // value just written there.
            if (TableGrid != null)
                if (TableGrid.Rows.Count == 2)
                {
                    SetGuiCell(0, 0, TopText);
                    SetGuiCell(1, 0, LeftText);
                }
        }

        /// <summary>
        /// Writes text to the grid cell at raw indices. Negative indices, such as -1 for an axis,
        /// are moved to 0, and the cell is assigned only when its text actually changes.
        /// </summary>
        public void SetGuiCell(int RowSel, int ColSel, string strData)
        {
            TableVar objTable = GetTableVar();
            if (objTable != null)
                if(TableGrid != null)
                {
                    int RowIndex = RawToGui_Row(RowSel);
                    int ColumnIndex = RawToGui_Col(ColSel);
                    if (RowIndex < 0)
                        RowIndex = 0;
                    if (ColumnIndex < 0)
                        ColumnIndex = 0;
                    if (RowIndex < TableGrid.RowCount)
                        if (ColumnIndex < TableGrid.ColumnCount)
                        {
                            object obj = TableGrid.Rows[RowIndex].Cells[ColumnIndex].Value;
                            if (obj == null)
                                obj = "";
                            if (strData != obj.ToString())
                                TableGrid.Rows[RowIndex].Cells[ColumnIndex].Value = strData;
                        }
                }
        }
        /// <summary>
        /// Reads grid cell text at raw indices, with the same mapping and clamping as SetGuiCell.
        /// Returns an empty string for positions outside the grid.
        /// </summary>
        public string GetGuiCell(int RowSel, int ColSel)
        {
            string ret = "";
            if (TableGrid != null)
            {
                int RowIndex = RawToGui_Row(RowSel);
                int ColumnIndex = RawToGui_Col(ColSel);
           
                if (RowIndex < 0)
                    RowIndex = 0;
                if (ColumnIndex < 0)
                    ColumnIndex = 0;
                if (TableGrid.RowCount > RowIndex)
                    if (TableGrid.ColumnCount > ColumnIndex)
                { 
                    ret = TableGrid.Rows[RowIndex].Cells[ColumnIndex].Value.ToString();
                }
            } 
            return ret;
        }

        /// <summary>
        /// Raw rows count from the bottom. With RowCount 11 (10 data rows plus the axis row), raw
        /// row 1 is grid row 10 and raw row 10 is grid row 1. Row 0 and negative rows are returned
        /// unchanged.
        /// </summary>
        int RawToGui_Row(int RowSel)
        {
            if (TableGrid != null)
                if (RowSel > 0)
                    RowSel = TableGrid.RowCount - RowSel;
            return RowSel;
        }
        /// <summary>
        /// Uses the same formula as RawToGui_Row, since the mapping is its own inverse: with 11
        /// rows, grid row 3 is raw row 8 and raw row 8 is grid row 3.
        /// </summary>
        public int GuiToRaw_Row(int RowSel)
        {
            if (TableGrid != null)
                if (RowSel > 0)
                    RowSel = TableGrid.RowCount - RowSel;
            return RowSel;
        }

        /// <summary>
        /// Columns keep the same index in grid order and raw order.
        /// </summary>
        int RawToGui_Col(int ColSel)
        {
            return ColSel;
        }
        public int GuiToRaw_Col(int ColIndex)
        {
            return ColIndex;
        }

        /// <summary>
        /// Joins integers with commas: [3, 5, 7] gives "3,5,7", and an empty list gives an empty
        /// string.
        /// </summary>
        public string IntListToString(List<int> MyList)
        {
            string strList = "";
            foreach (int MyInt in MyList)
            {
                if (strList.Length > 0)
                    strList += ",";
                strList += MyInt;
            }
            return strList;
        }

        //===========================================================================
        //===========================================================================
        //  Start of Import/Export.
        //===========================================================================
        //===========================================================================

        public void ImportTable(List<string> strList)
        {
            // Reads lines in the layout that GetExportTable writes: a first line starting with
            // "Table", a line starting with "Data", then the X axis line, one blank line, and the
            // data rows from the top grid row down. Field 1 of each line is the row axis and
            // fields 3 onward are data. Values are converted using the detected number format and
            // written straight to the table variable, with no undo record.
            bool IsEnglish = false;
            if (strList != null)
                if (strList.Count > 1)
                {
                    if (PageLock)
                    {
                        System.Windows.Forms.MessageBox.Show("Can not import to Read Only tab");
                        return;
                    }
                    if (!strList[0].StartsWith("Table"))
                    {
                        SWF.MessageBox.Show("Import file format is not a Table tab\n" + "File format is " + strList[0]);
                        return;
                    }
                    TableVar obj = GetTableVar();
                    if (obj != null)
                        if (TableGrid != null)
                        {
                            int TableLine1 = 0;
                            int LineCnt = 0;
                            // The product form decides from the file's lines whether numbers use
                            // English formatting, and DisplayStrToRaw receives that result.
                            IsEnglish = ParentProduct.IsImportEnglish(strList);
                            foreach (string strLine in strList)
                            {
                                string[] strSplit = strLine.Split(',');
                                if (strLine.StartsWith("Data"))
                                    TableLine1 = LineCnt;
                                if (TableLine1 > 0)
                                {
                                    int ImportRow = LineCnt - TableLine1;
                                    if (ImportRow > 0)
                                    {
                                        int MyRow = -99;
                                        if (ImportRow == 1)
                                            MyRow = -1;		// y-axis header
                                        if (ImportRow >= 3)
                                            MyRow = ImportRow - 2;  // first data row
                                        if (MyRow >= -1)
                                        {
                                            int ImportCol = 0;
                                            foreach (string strValue in strSplit)
                                            {
                                                int MyCol = -99;
                                                // Field 1 is the row-axis value (column -1), field 2
                                                // is skipped, and fields 3 onward are data columns
                                                // 1, 2 and so on. Field 0 is empty in exported
                                                // files.
                                                if (ImportCol == 1)
                                                    MyCol = -1;		// axis header
                                                if (ImportCol > 2)
                                                    MyCol = ImportCol - 2;  // first data col
                                                if (MyCol >= -1)
                                                {
                                                    // Grid row 1 is the highest raw row, matching the
                                                    // export's top-down order; -1 stays -1 and stands
                                                    // for an axis.
                                                    int RowSel = GuiToRaw_Row(MyRow);
                                                    int colSel = GuiToRaw_Col(MyCol);
                                                    // The (-1,-1) pair, from the empty first field of
                                                    // the axis line, is skipped, and so are lines beyond
                                                    // the last grid row, such as the Notes line.
                                                    if ((RowSel > 0 || colSel > 0) && MyRow < TableGrid.RowCount)
                                                    {
                                                        double RawData = obj.DisplayStrToRaw(RowSel, colSel, strValue, IsEnglish);
                                                        obj.CopyImportToTableVar(RowSel, colSel, RawData);
                                                    }
                                                }
                                                ImportCol++;
                                            }
                                        }
                                    }
                                }
                                LineCnt++;
                            }
                            ShowGuiData();
                            ParentProduct.DataChange(strVariable, 0, 0);
                            ParentProduct.ShowTimedMessage("Import successful", 20);
                        }
                }
        }

        /// <summary>
        /// Writes the table as comma-separated text: header lines for the tab name and the
        /// language, a Data line, the X axis line, one blank line, then one line per row from the
        /// highest raw row down. Each row line has its axis value in field 1 and data from field 3.
        /// A 2 by 2 table gives ",,,x1,x2", a blank line, ",y2,,v21,v22", ",y1,,v11,v12" and then
        /// Notes.
        /// </summary>
        public string GetExportTable()
        {
            string strReturn = "";
            TableVar objTable = GetTableVar();
            if (objTable != null)
                if (TableGrid != null)
            {
                strReturn += "Table\n," + ParentProduct.FindTabText(strSelectedTab) + "\n";
                strReturn += "Units\n," + ParentProduct.GetLanguageText() + "\n";
                strReturn += "Axis\n";
                strReturn += "Data\n";
                strReturn += ",,";
                for (int col = 1; col <= objTable.GetColCnt(); col++)
                {
                    strReturn += ",";
                    strReturn += objTable.get_display_value(-1, col);
                }
                strReturn += "\n\n";
                for (int row = objTable.GetRowCnt(); row >= 1; row--)
                {
                    strReturn += ",";
                    strReturn += objTable.get_display_value(row, -1);
                    strReturn += ",";
                    for (int col = 1; col <= objTable.GetColCnt(); col++)
                    {
                        strReturn += ",";
                        strReturn += objTable.get_display_value(row, col);
                    }
                    strReturn += "\n";
                }
                strReturn += "Notes\n";
            }
            return strReturn;
        }

        //===========================================================================
        //===========================================================================
        //  End of Import/Export.
        //===========================================================================
        //===========================================================================


        //===========================================================================
        //===========================================================================
        //  Start of Pop Up Menu Commands.
        //===========================================================================
        //===========================================================================


        public void CopySelectedCells()
        {
            // Replaces the shared copy list with every selected cell, axes included, keyed by grid
            // row and column. Paste later puts the values back at the same grid positions, not
            // relative to the current selection.
            if (TableGrid != null)
            {
                ParentProduct.main_hub.CopyTableList.Clear();
                for (int row = 0; row < TableGrid.RowCount; row++)
                    for (int col = 0; col < TableGrid.ColumnCount; col++)
                    {
                        if (TableGrid.Rows[row].Cells[col].Selected)
                        {
                            object MyValue = TableGrid.Rows[row].Cells[col].Value;
                            ParentProduct.main_hub.CopyTableList.Add(new cCopyData(row, col, MyValue));
                        }
                    }
            }
        }

        public void PasteSelectedCells()
        {
            // Pastes in two passes. The first checks every value against the display range of its
            // position, and any failure cancels the whole paste with a message. The second writes
            // each value to the grid and the table variable, selects the cell, marks it as pending
            // and adds it to one undo step.
            List<cUndoData> UndoDataList = new List<cUndoData>();
            TableVar objTable = GetTableVar();
            if(objTable != null)
                if (TableGrid != null)
            {
                TableGrid.ClearSelection();
                bool CheckError = false;
                foreach (cCopyData MyData in ParentProduct.main_hub.CopyTableList)
                {
                    double MinDbl = objTable.GetDisplayMinDbl(MyData.Row, MyData.Col);
                    double MaxDbl = objTable.GetDisplayMaxDbl(MyData.Row, MyData.Col);
                    double NewDbl = 0.0;
                    string strNew = (string)MyData.Value;
                    // Text that does not parse counts as 0 for the range check.
                    Double.TryParse(strNew, out NewDbl);
                    if (NewDbl < MinDbl || NewDbl > MaxDbl)
                        CheckError = true;
                }
                if (CheckError)
                {
                    ShowTableRangeError();
                    return;
                }
                // Entries outside this grid, for example ones copied from a larger table, are
                // dropped.
                foreach (cCopyData MyData in ParentProduct.main_hub.CopyTableList)
                    if (MyData.Row < TableGrid.RowCount)
                        if (MyData.Col < TableGrid.ColumnCount)
                        {
                            SWF.DataGridViewCell MyCell = TableGrid[MyData.Col, MyData.Row];
                            UndoDataList.Add(new cUndoData(MyData.Row, MyData.Col, MyCell.Value, MyData.Value));
                            MyCell.Value = MyData.Value;
                            MyCell.Selected = true;
                            if (objTable != null)
                            {
                                int RowSel = GuiToRaw_Row(MyData.Row);
                                int ColSel = GuiToRaw_Col(MyData.Col);
                                objTable.CopyGuiToTableVar(RowSel, ColSel, MyData.Value.ToString());
                                MarkEditCell(RowSel, ColSel);
                            }
                        }
                if (UndoDataList.Count > 0)
                    TableUndo.SaveUndo(UndoDataList);
                // The grid cells already hold the pasted text, so only the colours are refreshed
                // before the change is reported.
                HeatTable();
                ParentProduct.DataChange(strVariable, 0, 0);
            }
        }
        /// <summary>
        /// Lists the allowed display ranges for data, X axis and Y axis, each read from one sample
        /// cell: (1,1), (-1,1) and (1,-1).
        /// </summary>
        void ShowTableRangeError()
        {
            TableVar Table = GetTableVar();
            if (Table != null)
            {
                string strMinDataValue = Table.GetDisplayMinStr(1,1);
                string strMaxDataValue = Table.GetDisplayMaxStr(1,1);
                string strMinAxisX = Table.GetDisplayMinStr(-1,1);
                string strMaxAxisX = Table.GetDisplayMaxStr(-1,1);
                string strMinAxisY = Table.GetDisplayMinStr(1,-1);
                string strMaxAxisY = Table.GetDisplayMaxStr(1,-1);
                string strData = "\nData Min value is " + strMinDataValue + "\nData Max value is " + strMaxDataValue;
                string strX = "\nX Axis Min value is " + strMinAxisX + "\nX Axis Max value is " + strMaxAxisX;
                string strY = "\nY Axis Min value is " + strMinAxisY + "\nY Axis Max value is " + strMaxAxisY;
                System.Windows.Forms.MessageBox.Show("Data out of range" + strData + strX + strY);
            }
        }
        /// <summary>
        /// Asks for an amount and adds it to every selected cell. The dialog is disposed whether or
        /// not OK was pressed.
        /// </summary>
        public void OffsetSelectedCells()
        {
            EditPlus TableEdit = new EditPlus();
            TableEdit.Text = "Offset";
            TableEdit.label1.Text = "Enter value to add to all selected cells";
            if (TableEdit.ShowDialog() == SWF.DialogResult.OK)
            {
                ScaleOffset(TableEdit.EditData, "+");
            }
            TableEdit.Dispose();
        }
        /// <summary>
        /// Asks for a factor and multiplies every selected cell by it. The dialog is disposed
        /// either way.
        /// </summary>
        public void ScaleSelectedCells()
        {
            EditPlus TableEdit = new EditPlus();
            TableEdit.Text = "Scale";
            TableEdit.label1.Text = "Enter value to multiply all selected cells by";
            if (TableEdit.ShowDialog() == SWF.DialogResult.OK)
            {
                ScaleOffset(TableEdit.EditData, "*");
            }
            TableEdit.Dispose();
        }

        /// <summary>
        /// Applies + or * with EditData to every selected cell, axes included, in two passes. The
        /// first checks each result against that cell's display range and cancels everything on any
        /// failure; the second writes the grid and the table variable and stores one undo step. For
        /// example, 12.5 with offset 2 gives 14.5, and with scale 1.1 gives 13.75.
        /// </summary>
        void ScaleOffset(double EditData, string strMath)
        {
            TableVar objTable = GetTableVar();
            if (objTable != null)
                if (TableGrid != null)
                {
                    bool CheckError = false;
                    for (int row = 0; row < TableGrid.RowCount; row++)
                        for (int col = 0; col < TableGrid.ColumnCount; col++)
                            if (TableGrid.Rows[row].Cells[col].Selected)
                            {
                                double MinDbl = objTable.GetDisplayMinDbl(row,col);
                                double MaxDbl = objTable.GetDisplayMaxDbl(row,col);
                                SWF.DataGridViewCell MyCell = TableGrid[col, row];
                                double OldDbl = 0.0;
                                // A blank or non-numeric cell is treated as 0.
                                Double.TryParse(MyCell.Value.ToString(), out OldDbl);
                                double NewDbl = 0.0;
                                if (strMath == "+")
                                    NewDbl = OldDbl + EditData;
                                if (strMath == "*")
                                    NewDbl = OldDbl * EditData;
                                if (NewDbl < MinDbl || NewDbl > MaxDbl)
                                    CheckError = true;
                            }

                    if (CheckError)
                    {
                        ShowTableRangeError();
                        return;
                    }
                    List<cUndoData> UndoDataList = new List<cUndoData>();
                    for (int row = 0; row < TableGrid.RowCount; row++)
                        for (int col = 0; col < TableGrid.ColumnCount; col++)
                            if (TableGrid.Rows[row].Cells[col].Selected)
                            {
                                SWF.DataGridViewCell MyCell = TableGrid[col, row];
                                double OldDbl = 0.0;
                                Double.TryParse(MyCell.Value.ToString(), out OldDbl);
                                double NewDbl = 0.0;
                                if (strMath == "+")
                                    NewDbl = OldDbl + EditData;
                                if (strMath == "*")
                                    NewDbl = OldDbl * EditData;
                                string strNew = NewDbl.ToString();
                                UndoDataList.Add(new cUndoData(row, col, MyCell.Value, strNew));
                                // The grid receives the result text unformatted; the next
                                // ShowGuiData replaces it with the table's display value.
                                MyCell.Value = strNew;
                                int RawRow = GuiToRaw_Row(row);
                                int RawCol = GuiToRaw_Col(col);
                                objTable.CopyGuiToTableVar(RawRow, RawCol, strNew);
                                MarkEditCell(RawRow, RawCol);
                            }

                    if (UndoDataList.Count > 0)
                        TableUndo.SaveUndo(UndoDataList);
                    HeatTable();
                    ParentProduct.DataChange(strVariable, 0, 0);
                }
        }

        /// <summary>
        /// Restores the old values of the last undo step to the grid and the table variable and
        /// selects the affected cells. Does nothing when no step is available.
        /// </summary>
        public void UndoTable()
        {
            TableGrid.ClearSelection();
            List<cUndoData> cList = (List<cUndoData>)TableUndo.UndoLast();
            TableVar objTable = GetTableVar();
            if (cList != null)
                if (objTable != null)
                    if (TableGrid != null)
                    {
                        foreach (cUndoData MyData in cList)
                            if (TableGrid.RowCount > MyData.Row)
                                if (TableGrid.ColumnCount > MyData.Col)
                                {
                                    SWF.DataGridViewCell MyCell = TableGrid[MyData.Col, MyData.Row];
                                    MyCell.Value = MyData.OldValue;
                                    MyCell.Selected = true;
                                    if (objTable != null)
                                    {
                                        int RowSel = GuiToRaw_Row(MyData.Row);
                                        int ColSel = GuiToRaw_Col(MyData.Col);
                                        objTable.CopyGuiToTableVar(RowSel, ColSel, MyData.OldValue.ToString());
                                    }
                                }
                        HeatTable();
                        ParentProduct.DataChange(strVariable, 0, 0);
                    }
        }

        /// <summary>
        /// Reapplies the new values of the last undone step to the grid and the table variable and
        /// selects those cells. Does nothing when there is nothing to redo.
        /// </summary>
        public void RedoTable()
        {
            TableGrid.ClearSelection();
            List<cUndoData> cList = (List<cUndoData>)TableUndo.RedoLast();
            TableVar objTable = GetTableVar();
            if (cList != null)
                if (objTable != null)
                    if (TableGrid != null)
                    {
                        foreach (cUndoData MyData in cList)
                            if (TableGrid.RowCount > MyData.Row)
                                if (TableGrid.ColumnCount > MyData.Col)
                                {
                                    SWF.DataGridViewCell MyCell = TableGrid[MyData.Col, MyData.Row];
                                    MyCell.Value = MyData.NewValue;
                                    MyCell.Selected = true;
                                    if (objTable != null)
                                    {
                                        int RowSel = GuiToRaw_Row(MyData.Row);
                                        int ColSel = GuiToRaw_Col(MyData.Col);
                                        objTable.CopyGuiToTableVar(RowSel, ColSel, MyData.NewValue.ToString());
                                    }
                                }
                        HeatTable();
                        ParentProduct.DataChange(strVariable, 0, 0);
                    }
        }


        //===========================================================================
        //===========================================================================
        //  End of Pop Up Menu Commands.
        //===========================================================================
        //===========================================================================


        public void SetPageFont(DCG.Font MyFont, DCG.Font TitleFont)
        {
            // Applies the fonts and sizes the title panel to one and a half title-font heights,
            // capped at the split's height; a 20-pixel font gives 30.
            if (TableGrid != null)
                TableGrid.Font = MyFont;
            PageLabel.Font = TitleFont;
            int MyDistance = 3 * TitleFont.Height / 2;
            if (MyDistance > TitleSplit.Height)
                MyDistance = TitleSplit.Height;
            TitleSplit.SplitterDistance = MyDistance;
        }

        /// <summary>
        /// Selection bounds set by FindCorners; all are -1 when nothing is selected.
        /// </summary>
        int FirstRow = -1;
        int LastRow = -1;
        int FirstCol = -1;
        int LastCol = -1;

        /// <summary>
        /// Finds the bounds of the selection. Columns are scanned left to right, so FirstCol and
        /// LastCol are the outermost selected columns. FirstRow is the topmost selected row of the
        /// first column, and LastRow is the bottommost selected row of the last column. For a
        /// rectangle these are its corners.
        /// </summary>
        void FindCorners()
        {
            FirstRow = -1;
            LastRow = -1;
            FirstCol = -1;
            LastCol = -1;
            for (int col = 0; col < TableGrid.ColumnCount; col++)
            {
                for (int row = 0; row < TableGrid.RowCount; row++)
                {
                    if (TableGrid.Rows[row].Cells[col].Selected)
                    {
                        if (FirstCol < 0)
                            FirstCol = col;
                        if (FirstRow < 0)
                            FirstRow = row;
                        LastRow = row;
                        LastCol = col;
                    }
                }
            }
            // A selection that starts on an axis but reaches further begins at the first data row
            // or column instead. A selection of axis cells alone keeps 0.
            if (FirstRow == 0 && LastRow > 0)
                FirstRow = 1;
            if (FirstCol == 0 && LastCol > 0)
                FirstCol = 1;
        }

        /// <summary>
        /// Fills each selected column linearly between its top and bottom selected cells; the two
        /// end cells keep their values.
        /// </summary>
        void InterpolateUpDown()
        {
            TableVar objTable = GetTableVar();
            if (objTable != null)
            {
                FindCorners();
                if (FirstRow >= 0 && LastRow >= 0 && FirstCol >= 0 && LastCol >= 0)
                {
                    List<cUndoData> UndoDataList = new List<cUndoData>();
                    for (int col = FirstCol; col <= LastCol; col++)
                        InterpolateColumn(col, FirstRow, LastRow, UndoDataList);
                    if (UndoDataList.Count > 0)
                    {
                        TableUndo.SaveUndo(UndoDataList);
                        ParentProduct.DataChange(strVariable, 0, 0);
                    }
                    ShowGuiData();
                }
            }
        }

        /// <summary>
        /// Fills each selected row linearly between its leftmost and rightmost selected cells; the
        /// two end cells keep their values.
        /// </summary>
        void InterpolateLeftRight()
        {
            TableVar objTable = GetTableVar();
            if (objTable != null)
            {
                FindCorners();
                if (FirstRow >= 0 && LastRow >= 0 && FirstCol >= 0 && LastCol >= 0)
                {
                    List<cUndoData> UndoDataList = new List<cUndoData>();
                    for (int row = FirstRow; row <= LastRow; row++)
                        InterpolateRow(row, FirstCol, LastCol, UndoDataList);
                    if (UndoDataList.Count > 0)
                    {
                        TableUndo.SaveUndo(UndoDataList);
                        ParentProduct.DataChange(strVariable, 0, 0);
                    }
                    ShowGuiData();
                }
            }
        }

        /// <summary>
        /// Fills the whole selected block from its four corner values. All changes form a single
        /// undo step.
        /// </summary>
        void InterpolateCorners()
        {
            TableVar objTable = GetTableVar();
            if (objTable != null)
            {
                FindCorners();
                if (FirstRow >= 0 && LastRow >= 0 && FirstCol >= 0 && LastCol >= 0)
                {
                    List<cUndoData> UndoDataList = new List<cUndoData>();
                    // The top and bottom edges are interpolated first, then every column between
                    // them. The column pass reads its end values from the grid, so the grid is
                    // refreshed between the passes.
                    InterpolateRow(FirstRow, FirstCol, LastCol, UndoDataList);
                    InterpolateRow(LastRow, FirstCol, LastCol, UndoDataList);
                    ShowGuiData();
                    for (int col = FirstCol; col <= LastCol; col++)
                        InterpolateColumn(col, FirstRow, LastRow, UndoDataList);
                    if (UndoDataList.Count > 0)
                    {
                        TableUndo.SaveUndo(UndoDataList);
                        ParentProduct.DataChange(strVariable, 0, 0);
                    }
                    ShowGuiData();
                }
            }
        }

        /// <summary>
        /// Writes evenly spaced values between the column's two end cells into the table variable
        /// only. Example: top 10, bottom 20, rows 1 to 5 gives Count 4 and Delta 2.5, so the cells
        /// get 12.5, 15 and 17.5. With fewer than two steps the column is left unchanged.
        /// </summary>
        void InterpolateColumn(int col, int FirstRow, int LastRow, List<cUndoData> UndoDataList)
        {
            TableVar objTable = GetTableVar();
            if (objTable != null)
            {
                double dblTop;
                // End values are read from the grid, which is refreshed only by ShowGuiData.
                // Without a ShowGuiData in between, later lines in one command read values as
                // they were before the command.
                Double.TryParse(TableGrid[col, FirstRow].Value.ToString(), out dblTop);
                double dblBottom;
                Double.TryParse(TableGrid[col, LastRow].Value.ToString(), out dblBottom);
                double dblMyRow;
                int Count = LastRow - FirstRow;
                if (Count > 1)
                {
                    double Delta = (dblBottom - dblTop) / Count;
                    dblMyRow = dblTop;
                    for (int row = FirstRow + 1; row < LastRow; row++)
                    {
                        SWF.DataGridViewCell MyCell = TableGrid[col, row];
                        dblMyRow += Delta;
                        string strNew = dblMyRow.ToString();
                        UndoDataList.Add(new cUndoData(row, col, MyCell.Value, strNew));
                        objTable.CopyGuiToTableVar(GuiToRaw_Row(row), GuiToRaw_Col(col), strNew);
                        int RawRow = GuiToRaw_Row(row);
                        int RawCol = GuiToRaw_Col(col);
                        MarkEditCell(RawRow, RawCol);
                    }
                }
            }
        }

        /// <summary>
        /// Row version of InterpolateColumn. Example: left 0, right 9, columns 1 to 4 gives Count 3
        /// and Delta 3, so the cells between get 3 and 6. Adjacent or identical end columns leave
        /// the row unchanged.
        /// </summary>
        void InterpolateRow(int row, int FirstCol, int LastCol, List<cUndoData> UndoDataList)
        {
            TableVar objTable = GetTableVar();
            if (objTable != null)
            {
                double dblLeft;
                Double.TryParse(TableGrid[FirstCol, row].Value.ToString(), out dblLeft);
                double dblRight;
                Double.TryParse(TableGrid[LastCol, row].Value.ToString(), out dblRight);
                double dblMyCol;
                int Count = LastCol - FirstCol;
                if (Count > 1)
                {
                    double Delta = (dblRight - dblLeft) / Count;
                    dblMyCol = dblLeft;
                    for (int col = FirstCol + 1; col < LastCol; col++)
                    {
                        SWF.DataGridViewCell MyCell = TableGrid[col, row];
                        dblMyCol += Delta;
                        string strNew = dblMyCol.ToString();
                        UndoDataList.Add(new cUndoData(row, col, MyCell.Value, strNew));
                        objTable.CopyGuiToTableVar(GuiToRaw_Row(row), GuiToRaw_Col(col), strNew);
                        int RawRow = GuiToRaw_Row(row);
                        int RawCol = GuiToRaw_Col(col);
                        MarkEditCell(RawRow, RawCol);
                    }
                }
            }
        }

        /// <summary>
        /// Smooths every cell of the selected block. The whole grid is first copied into DataArray,
        /// so each result comes from unsmoothed values and not from neighbours smoothed earlier in
        /// the same pass.
        /// </summary>
        void SmoothBlock(int Span)
        {
            TableVar objTable = GetTableVar();
            if (objTable != null)
            {
                FindCorners();
                int Height = TableGrid.RowCount;
                int Width = TableGrid.ColumnCount;
                if (FirstRow >= 0 && LastRow >= 0 && FirstCol >= 0 && LastCol >= 0)
                {
                    List<cUndoData> UndoDataList = new List<cUndoData>();
                    List2D DataArray = new List2D(Height, Width);
                    for (int col = 0; col < Width; col++)
                        for (int row = 0; row < Height; row++)
                        {
                            SWF.DataGridViewCell MyCell = TableGrid[col, row];
                            double Data = 0.0;
                            // Non-numeric cells enter the copy as 0.
                            Double.TryParse(MyCell.Value.ToString(), out Data);
                            DataArray.SetCell(row, col, Data);
                        }

                    for (int col = FirstCol; col <= LastCol; col++)
                        for (int row = FirstRow; row <= LastRow; row++)
                        {
                            double NewData = SmoothCell(col, row, DataArray, Span);
                            string strNew = NewData.ToString();
                            SWF.DataGridViewCell MyCell = TableGrid[col, row];
                            UndoDataList.Add(new cUndoData(row, col, MyCell.Value, strNew));
                            objTable.CopyGuiToTableVar(GuiToRaw_Row(row), GuiToRaw_Col(col), strNew);
                            int RawRow = GuiToRaw_Row(row);
                            int RawCol = GuiToRaw_Col(col);
                            MarkEditCell(RawRow, RawCol);
                        }

                    if (UndoDataList.Count > 0)
                    {
                        TableUndo.SaveUndo(UndoDataList);
                        ParentProduct.DataChange(strVariable, 0, 0);
                    }
                    ShowGuiData();
                }
            }
        }
        /// <summary>
        /// Averages a square of (2*Span+1)^2 cells around the reference cell, then gives the centre
        /// half of the total weight. For Span 1 that is nine samples plus seven extra centre
        /// weights, divided by 16. A centre of 10 with all neighbours 20 gives (8*20 + 10 + 70)/16
        /// = 15.
        /// </summary>
        double SmoothCell(int RefCol, int RefRow, List2D DataArray, int Span)
        {
            double Total = 0;
            int Cnt = 0;
            int RowMax = DataArray.GetMaxRow();
            int ColMax = DataArray.GetMaxCol();
            int MinCol = RefCol - Span;
            int MinRow = RefRow - Span;
            int MaxCol = RefCol + Span;
            int MaxRow = RefRow + Span;
            for (int col = MinCol; col <= MaxCol; col++)
            {
                int MyCol = col;
                // Indices are clamped into 1 to max-1. Samples past an edge therefore repeat the
                // edge cell, and the axis row and column (index 0) are never used.
                if (MyCol < 1)
                    MyCol = 1;      // not zero axis
                if (MyCol > ColMax - 1)
                    MyCol = ColMax - 1;
                for (int row = MinRow; row <= MaxRow; row++)
                {
                    int MyRow = row;
                    if (MyRow < 1)
                        MyRow = 1;  // not zero axis
                    if (MyRow > RowMax - 1)
                        MyRow = RowMax - 1;
                    Total += DataArray.GetCell(MyRow, MyCol);
                    Cnt++;
                }
            }

            // Adding the centre Cnt - 2 more times and counting those additions gives it a weight
            // of (Cnt - 1)/(2*Cnt - 2), which is always one half. For Span 2, 25 samples become
            // 48, and the centre's weight is 24.
            if (Cnt > 2)
            {
                double CenterCell = DataArray.GetCell(RefRow, RefCol);
                Total += CenterCell * (Cnt - 2);
                Cnt += Cnt - 2;
            }


            if (Cnt > 0)
                Total /= Cnt;
            return Total;
        }

        /// <summary>
        /// Guard that stops EndEdit(int, int) from applying anything while it is already running.
        /// </summary>
        private bool CellValueChange_ON = false;

        /// <summary>
        /// Steps every selected cell, axes included, by one unit of its last decimal place, or by
        /// ten units with Control. Two decimals give 0.01 or 0.1; zero decimals give 1 or 10. All
        /// changes form one undo step, and the grid is then refreshed from the table variable.
        /// </summary>
        void TableEditUpDown(bool directionUp, bool TimesTen)
        {
            TableVar objTable = GetTableVar();
            if (objTable != null)
            {
                List<cUndoData> UndoDataList = new List<cUndoData>();
                for (int col = 0; col < TableGrid.ColumnCount; col++)
                    for (int row = 0; row < TableGrid.RowCount; row++)
                    {
                        SWF.DataGridViewCell MyCell = TableGrid[col, row];
                        if (MyCell.Selected)
                        {
                            double dblOldValue = 0;
                            Double.TryParse(MyCell.Value.ToString(), out dblOldValue);
                            int Decimals = objTable.get_decimal_places(row,col);
                            double Delta = 1.0;
                            while (Decimals-- > 0)
                                Delta *= 0.1;
                            if (TimesTen)
                                Delta *= 10;
                            if (directionUp)
                                dblOldValue += Delta;
                            else
                                dblOldValue -= Delta;
                            string strNewValue = dblOldValue.ToString();
                            UndoDataList.Add(new cUndoData(row, col, MyCell.Value, strNewValue));
                            int RawRow = GuiToRaw_Row(row);
                            int RawCol = GuiToRaw_Col(col);
                            objTable.CopyGuiToTableVar(RawRow, RawCol, strNewValue);
                            MarkEditCell(RawRow, RawCol);
                        }
                    }
                if (UndoDataList.Count > 0)
                {
                    TableUndo.SaveUndo(UndoDataList);
                    ParentProduct.DataChange(strVariable, 0, 0);
                }
                ShowGuiData();
            }
        }
        /// <summary>
        /// Sets the text and shows the button only the first time; later calls keep the first
        /// destination name.
        /// </summary>
        public void TwoTableButtonOn(string strDstName)
        {
            if (TwoTableMathButton.Text.Length == 0)
            {
                TwoTableMathButton.Text = " Export to " + strDstName + " ";
                TwoTableMathButton.Visible = true;
            }
        }

        /// <summary>
        /// Toggles the 3D view according to the button's current text and creates the wire-frame
        /// view on first use. If the wire-frame view reports an error, it is hidden, and a chart
        /// sized from the table's row and column counts is built once instead.
        /// </summary>
        internal void ChartButton_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (ChartButton.Text.Contains("Hide"))
                ChartButton_On(false);
            else
                ChartButton_On(true);
            TableVar TableVarOne = ParentProduct.FindTableVar(strVariable);
            if (TableVarOne != null)
            {
                if (wireFrame1 == null)
                {
                    wireFrame1 = new WireFrame(this, TableVarOne);
                    wireFrame1.Size = new System.Drawing.Size(600, 400);
                    wireFrame1.Dock = SWF.DockStyle.Fill;
                    TableSplit.Panel2.Controls.Add(wireFrame1);
                }
                // The table variable records whether its 3D view is showing; InitChartControls
                // reads this value back.
                TableVarOne.Table3D_On = wireFrame1.Visible;
                if(wireFrame1 != null)
                    if (wireFrame1.WireFrame_Error)
                    {
                        wireFrame1.Visible = false;
                        if (chart1 == null)
                        {
                            int Rows = TableVarOne.GetRowCnt();
                            int Cols = TableVarOne.GetColCnt();
                            InitChart3D(Cols, Rows);
                            // InitChart3D hides the lower panel, so the view is turned off and on
                            // again to open it with the chart inside.
                            ChartButton_On(false);
                            ChartButton_On(true);
                        }
                    }
            }
        }

        /// <summary>
        /// On puts the splitter at half height and shows the lower panel; off moves the splitter to
        /// the full height and hides the 3D area.
        /// </summary>
        void ChartButton_On(bool ButtonOn)
        {
            if (ButtonOn)
            {
                ChartButton.Text = "Hide 3D table ";
                TableSplit.SplitterDistance = TableSplit.Height / 2;
                TableSplit.Panel2.Visible = true;
                if (wireFrame1 != null)
                {
                    wireFrame1.RedrawWireFrame = true;
                }
            }
            else
            {
                ChartButton.Text = "Show 3D table ";
                TableSplit.SplitterDistance = TableSplit.Height;
                TableSplit.Panel2.Visible = false;
            }
        }

        /// <summary>
        /// Last pointer position for which a tooltip was shown; Y = 0 means that no tooltip is up.
        /// </summary>
        System.Drawing.Point LastPos = new System.Drawing.Point(0, 0);

        /// <summary>
        /// Shows the table's help tooltip while the pointer is over the title strip, left of the
        /// space taken by three button widths, on the active tab with no menu open. The tooltip is
        /// shown again only when the pointer moves, stays up for 10 seconds, and is hidden once
        /// when the pointer leaves or the page stops being active.
        /// </summary>
        void ShowToolTips()
        {
            if (strSelectedTab == ParentProduct.MainSelectedTab())
                if (!ParentProduct.ProductMenuOpen())
                    if (PageStatusStrip != null)
                    {
                        DCG.Rectangle rec = PageStatusStrip.RectangleToScreen(PageStatusStrip.ClientRectangle);
                        DCG.Point p = SWF.Control.MousePosition;

                        if (p.Y > rec.Top && p.Y < rec.Bottom && p.X > rec.Left && p.X < (rec.Right - 3*ImportButton.Width))
                        {
                            if (p != LastPos)
                            {
                                LastPos = p;
                                TableToolTip.RemoveAll();
                                string strToolTip = GetTableToolTip();
                                // Placed one strip height below the pointer, measured from the
                                // strip's top-left corner.
                                TableToolTip.Show(strToolTip, this, p.X - rec.Left, p.Y - rec.Top + rec.Height, 10000);
                            }
                        }
                        else
                        {
                            LastPos.Y = 0;
                            TableToolTip.RemoveAll();
                            TableToolTip.Hide(TableGrid);
                        }
                        return;
                    }
            // Hides only if a tooltip may still be up, so an inactive page does not call Hide on
            // every pass.
            if (LastPos.Y != 0)
            {
                LastPos.Y = 0;
                TableToolTip.RemoveAll();
                TableToolTip.Hide(TableGrid);
            }
        }

        /// <summary>
        /// Help text that starts with H is treated as a help key and replaced by the text looked up
        /// for it.
        /// </summary>
        string GetTableToolTip()
        {
            string strRtn = "";
            TableVar objTable = ParentProduct.FindTableVar(strVariable);
            if (objTable != null)
            {
                strRtn = objTable.GetTableHelp();
                if (strRtn.StartsWith("H"))
                    strRtn = ParentProduct.GetHelpText(strRtn);
            }
            return strRtn;
        }

#region Chart
        /// <summary>
        /// Builds the chart into the lower panel and then hides that panel; a caller that wants it
        /// shown must open the panel again.
        /// </summary>
        private void InitChart3D(int xAxis, int yAxis)
        {
            InitChartDrawing(xAxis, yAxis);
            InitChartControls();
            TableSplit.Panel2.Visible = false;
        }

        /// <summary>
        /// Kept so that LoadTable3D and LoadColumnAxis can change the Y interval and the X labels.
        /// </summary>
        System.Windows.Forms.DataVisualization.Charting.ChartArea chartArea1;

        /// <summary>
        /// Creates a 3D column chart with one series per data row (yAxis), each with xAxis points
        /// at X = 1, 2 and so on, all starting at 0. Each series and its points are stored in
        /// seriesList for LoadTable3D.
        /// </summary>
        private void InitChartDrawing(int xAxis, int yAxis)
        {
            chartArea1 = new System.Windows.Forms.DataVisualization.Charting.ChartArea();
            System.Windows.Forms.DataVisualization.Charting.Legend legend1 = new System.Windows.Forms.DataVisualization.Charting.Legend();
            System.Windows.Forms.DataVisualization.Charting.Title title1 = new System.Windows.Forms.DataVisualization.Charting.Title();
            this.chart1 = new System.Windows.Forms.DataVisualization.Charting.Chart();
            this.chart1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(243)))), ((int)(((byte)(223)))), ((int)(((byte)(193)))));
            this.chart1.BackGradientStyle = System.Windows.Forms.DataVisualization.Charting.GradientStyle.TopBottom;
            this.chart1.BorderlineColor = System.Drawing.Color.FromArgb(((int)(((byte)(181)))), ((int)(((byte)(64)))), ((int)(((byte)(1)))));
            this.chart1.BorderlineDashStyle = System.Windows.Forms.DataVisualization.Charting.ChartDashStyle.Solid;
            this.chart1.BorderlineWidth = 2;
            this.chart1.BorderSkin.SkinStyle = System.Windows.Forms.DataVisualization.Charting.BorderSkinStyle.Emboss;
            this.chart1.Dock = System.Windows.Forms.DockStyle.Fill;
            chartArea1.Area3DStyle.Enable3D = true;
            // Inclination and rotation start from the current chartInclination and chartRotation
            // fields, the same values the mouse handler changes.
            chartArea1.Area3DStyle.Inclination = chartInclination;
            chartArea1.Area3DStyle.IsClustered = false;
            chartArea1.Area3DStyle.IsRightAngleAxes = false;
            chartArea1.Area3DStyle.Perspective = 8;
            chartArea1.Area3DStyle.Rotation = chartRotation;
            chartArea1.Area3DStyle.WallWidth = 10;
            chartArea1.Area3DStyle.PointGapDepth = 1;
            chartArea1.Area3DStyle.PointDepth = 100;
            chartArea1.AxisY.Crossing = 0;
            chartArea1.AxisX.IsMarksNextToAxis = false;
            chartArea1.AxisX.Interval = 1;
            chartArea1.AxisX.IsLabelAutoFit = false;
            chartArea1.AxisX.LabelAutoFitStyle = System.Windows.Forms.DataVisualization.Charting.LabelAutoFitStyles.DecreaseFont | System.Windows.Forms.DataVisualization.Charting.LabelAutoFitStyles.StaggeredLabels | System.Windows.Forms.DataVisualization.Charting.LabelAutoFitStyles.LabelsAngleStep30 | System.Windows.Forms.DataVisualization.Charting.LabelAutoFitStyles.WordWrap;
            chartArea1.AxisX.LabelStyle.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Bold);
            chartArea1.AxisX.LineColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            chartArea1.AxisX.MajorGrid.LineColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            chartArea1.AxisY.IsMarksNextToAxis = false;
            chartArea1.AxisY.Interval = 10;
            chartArea1.AxisY.Crossing = 0;
            chartArea1.AxisY.LabelAutoFitStyle = System.Windows.Forms.DataVisualization.Charting.LabelAutoFitStyles.DecreaseFont | System.Windows.Forms.DataVisualization.Charting.LabelAutoFitStyles.StaggeredLabels | System.Windows.Forms.DataVisualization.Charting.LabelAutoFitStyles.LabelsAngleStep30 | System.Windows.Forms.DataVisualization.Charting.LabelAutoFitStyles.WordWrap;
            chartArea1.AxisY.LabelStyle.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Bold);
            chartArea1.AxisY.LineColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            chartArea1.AxisY.MajorGrid.LineColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            chartArea1.BackColor = System.Drawing.Color.OldLace;
            chartArea1.BackSecondaryColor = System.Drawing.Color.White;
            chartArea1.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            chartArea1.Name = "Default";
            chartArea1.ShadowColor = System.Drawing.Color.Transparent;
            chart1.ChartAreas.Add(chartArea1);
            chartArea1.AxisY.IntervalOffset = 1;
            legend1.BackColor = System.Drawing.Color.Transparent;
            legend1.Enabled = false;
            legend1.LegendStyle = System.Windows.Forms.DataVisualization.Charting.LegendStyle.Row;
            legend1.Name = "Default";
            legend1.Position.Auto = false;
            legend1.Position.Height = 5F;
            legend1.Position.Width = 40F;
            legend1.Position.X = 5F;
            legend1.Position.Y = 85F;
            this.chart1.Legends.Add(legend1);
            this.chart1.Location = new System.Drawing.Point(0, 0);
            this.chart1.Name = "chart1";
            this.chart1.Palette = System.Windows.Forms.DataVisualization.Charting.ChartColorPalette.Pastel;

            for (int series = 1; series <= yAxis; series++)
            {
                System.Windows.Forms.DataVisualization.Charting.Series thisSeries = new System.Windows.Forms.DataVisualization.Charting.Series();
                thisSeries.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(180)))), ((int)(((byte)(26)))), ((int)(((byte)(59)))), ((int)(((byte)(105)))));
                thisSeries.ChartArea = "Default";
                thisSeries.ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.Column;
                thisSeries.Color = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(65)))), ((int)(((byte)(140)))), ((int)(((byte)(240)))));
                thisSeries.Name = "Series" + series;
                thisSeries.ShadowColor = System.Drawing.Color.Transparent;
                thisSeries.XValueType = System.Windows.Forms.DataVisualization.Charting.ChartValueType.Double;
                thisSeries.YValueType = System.Windows.Forms.DataVisualization.Charting.ChartValueType.Double;
                List<System.Windows.Forms.DataVisualization.Charting.DataPoint> dataPointList = new List<System.Windows.Forms.DataVisualization.Charting.DataPoint>();
                for (double col = 1; col <= xAxis; col++)
                {
                    System.Windows.Forms.DataVisualization.Charting.DataPoint thisPoint = new System.Windows.Forms.DataVisualization.Charting.DataPoint(col, 0); //Xvalue,Yvalue
                    dataPointList.Add(thisPoint);
                    thisSeries.Points.Add(thisPoint);
                }
                seriesList.Add(new cSeriesData(thisSeries, dataPointList));
                chart1.Series.Add(thisSeries);
            }
            chart1.Size = new System.Drawing.Size(800, 400);
            chart1.TabIndex = 1;

            // These four assignments apply to this panel, not to the chart, so they change the
            // page's own colour, font, name and size.
            this.BackColor = System.Drawing.Color.White;
            TableSplit.Panel2.Controls.Add(this.chart1);
            this.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Name = "chart1";
            this.Size = new System.Drawing.Size(728, 368);

            chart1.Visible = true;

            chart1.MouseMove += new System.Windows.Forms.MouseEventHandler(this.chart1_MouseMove);
        }

        private void InitChartControls()
        {
            TableVar TableVarOne = ParentProduct.FindTableVar(strVariable);
            if (TableVarOne != null)
                ChartButton_On(TableVarOne.Table3D_On);
        }

        /// <summary>
        /// Copies grid values into the chart points, clamped to the rounded axis limits, and gives
        /// each column its cell's heat colour. Series 1 takes grid row 1, the top data row, and
        /// point n takes grid column n. Does nothing until a chart exists.
        /// </summary>
        public void LoadTable3D(double dblMin, double dblMax)
        {
            if (chart1 != null)
                if (TableGrid != null)
                {
                    double minY = CalMinY(dblMin);
                    double maxY = CalMaxY(dblMax);
                    chart1.ChartAreas["Default"].AxisY.Minimum = minY;
                    chart1.ChartAreas["Default"].AxisY.Maximum = maxY;
                    // The Y grid step follows the rounded range; for example, limits -11 and 91
                    // give a range of 102 and a step of 100.
                    chartArea1.AxisY.Interval = CalcInterval(maxY - minY);
                    int Cols = TableGrid.ColumnCount;
                    int Rows = TableGrid.RowCount;
                    int seriesRow = 1;
                    foreach (cSeriesData seriesOne in seriesList)
                    {
                        if (seriesRow < Rows)
                        {
                            int seriesCol = 1;
                            foreach (System.Windows.Forms.DataVisualization.Charting.DataPoint Point in seriesOne.dataPointList)
                            {
                                if (seriesCol < Cols)
                                {
                                    SWF.DataGridViewCell MyCell = TableGrid[seriesCol, seriesRow];
                                    string strData = (string)MyCell.Value;
                                    double thisData = 0.0;
                                    Double.TryParse(strData, out thisData);
                                    // Values are held inside the axis range and then raised by
                                    // 0.001.
                                    if (thisData < minY)
                                        thisData = minY;
                                    if (thisData > maxY)
                                        thisData = maxY;
                                    thisData += 0.001;
                                    Point.SetValueY(thisData);
                                    // HeatTable calls this method after colouring the cells, so
                                    // each chart column matches its cell's colour.
                                    Point.Color = MyCell.Style.BackColor;
                                }
                                seriesCol++;
                            }
                        }
                        seriesRow++;
                    }
                    LoadColumnAxis();
                    LoadRowAxis();
                    chart1.Invalidate();
                }
        }

        /// <summary>
        /// Picks a Y grid step from the value range: below 10 gives 1, below 100 gives 10, below
        /// 1000 gives 100, below 10000 gives 1000, and a negative range gives 0. For example, a
        /// range of 42 gives 10, and 10000 or more falls back to 1.
        /// </summary>
        int CalcInterval(double MyRange)
        {
            if (MyRange < 0)
                return 0;
            if (MyRange < 10)
                return 1;
            if (MyRange < 100)
                return 10;
            if (MyRange < 1000)
                return 100;
            if (MyRange < 10000)
                return 1000;
            return 1;
        }

        /// <summary>
        /// Lower chart limit: rounds down to a multiple of ten with a margin, then subtracts one.
        /// 23 gives (int)2.4 = 2, then 1, 10 and finally 9; 0 gives 0, then -1, -10 and finally
        /// -11.
        /// </summary>
        double CalMinY(double dblMin)
        {
            dblMin = (int)((dblMin + 1) / 10);
            dblMin--;
            dblMin *= 10;
            dblMin--;
            return dblMin;
        }

        /// <summary>
        /// Upper chart limit, built the same way in the other direction. 87 gives (int)8.6 = 8,
        /// then 9, 90 and finally 91; 0 gives (int)-0.1 = 0, then 1, 10 and finally 11.
        /// </summary>
        double CalMaxY(double dblMax)
        {
            dblMax = (int)((dblMax - 1) / 10);
            dblMax++;
            dblMax *= 10;
            dblMax++;
            return dblMax;
        }

        /// <summary>
        /// Labels each chart column with the text of the grid's axis row, spanning X from col - 0.5
        /// to col + 0.5 around the point at X = col.
        /// </summary>
        private void LoadColumnAxis()
        {
            int Row0 = 0;
            int Cols = TableGrid.ColumnCount;
            if (chartArea1 != null)
                if (TableGrid != null)
                {
                    chartArea1.AxisX.CustomLabels.Clear();
                    for (int col = 1; col < Cols; col++)
                    {
                        SWF.DataGridViewCell MyCell = TableGrid[col, Row0];
                        string s = (string)MyCell.Value;
                        double thisCol1 = col - .5;
                        double thisCol2 = col + .5;
                        chartArea1.AxisX.CustomLabels.Add(thisCol1, thisCol2, s);
                    }
                }
        }
        private void LoadRowAxis()
        {
        }
        /// <summary>
        /// Last mouse position over the chart, updated on every move, so a drag starts from
        /// wherever the pointer already was.
        /// </summary>
        int oldChartMouseX = 0;
        int oldChartMouseY = 0;
        /// <summary>
        /// Current view angles, in degrees; InitChartDrawing also uses them when it builds the
        /// chart.
        /// </summary>
        int chartRotation = 30;
        int chartInclination = 18;

        /// <summary>
        /// Dragging with the left button turns the chart: every 4 pixels of sideways movement
        /// change the rotation by one, and every 4 pixels of vertical movement change the
        /// inclination by one. Integer division drops smaller steps, so a 7-pixel move counts as 1.
        /// </summary>
        private void chart1_MouseMove(object sender, SWF.MouseEventArgs e)
        {
            if (e.Button.Equals(System.Windows.Forms.MouseButtons.Left))
                if (chart1 != null)
                {
                    int MouseXMove = e.X - oldChartMouseX;
                    chartRotation -= MouseXMove / 4;
                    // Past 180 the rotation jumps to -180, and past -180 it jumps to 180; the
                    // inclination below wraps the same way at plus and minus 90.
                    if (chartRotation > 180)
                        chartRotation = -180;
                    if (chartRotation < -180)
                        chartRotation = 180;
                    chart1.ChartAreas["Default"].Area3DStyle.Rotation = chartRotation;

                    int MouseYMove = e.Y - oldChartMouseY;
                    chartInclination += MouseYMove / 4;
                    if (chartInclination > 90)
                        chartInclination = -90;
                    if (chartInclination < -90)
                        chartInclination = 90;
                    chart1.ChartAreas["Default"].Area3DStyle.Inclination = chartInclination;
                }

            oldChartMouseX = e.X;
            oldChartMouseY = e.Y;
        }

#endregion Chart
    }
}
