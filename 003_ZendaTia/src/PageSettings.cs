namespace ZendaTia {
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// One settings tab shown as a grid of Function, Value and Units rows. AllSettingsList holds
    /// every row declared for the tab. SettingsDataList holds only the rows shown, and
    /// SettingsCkDataList mirrors it as check boxes. The grid is bound to one of the two, and many
    /// methods compare SettingsGrid.DataSource with them to tell which. A list that is replaced
    /// must therefore be rebound too.
    /// </summary>
    public class PageSettings : Panel {

        #region Designer
        //-----------------------------------------------------------------------------------
        // Initialize Variables
        //-----------------------------------------------------------------------------------
        public ProductForm ParentProduct;
        public SplitContainer TitleSplit;
        public StatusStrip PageStatusStrip;
        public ToolStripStatusLabel PageLabel;
        public ToolStripButton ImportButton;
        public int MonSelBallEnable = 0;
        public int MonSelBallMatch = 0;
        public string strTabVar = "";
        public string strHelpSel = "";
        public string strSelectedTab = "";
        public string strQuote = '"'.ToString();
        public DataGridView SettingsGrid;
        public StatusStrip SettingsTopStrip;
        public ToolStripStatusLabel TopLabel1;
        public ToolTip SettingsToolTip;
        public List<SettingsData> AllSettingsList;
        public BindingList<SettingsData> SettingsDataList;
        public BindingList<SettingsCkData> SettingsCkDataList;
        public bool PageLock = false;
        public int BallVarSel = 0;
        public int EnableVar = 0;
        public bool ReqShowGui = false;
        public bool EnableChanged = false;
        public int ReqGuiErrors = 0;
        public List<int> GuiErrorList;
        public UndoRedo SettingsUndo;
        private bool DropDownDisable = false;
        private bool ReqEndEdit = false;
        private int EditWidth = 0;
        private ContextMenu PopUpMenu;
        private MenuItem LangMenuItem;
        private int MouseColIndex;
        private int MouseRowIndex;
        private int SortedFunction = 0;
        private int SortedValue = 0;
        private bool SortChanged = false;
        private bool comingC = true;
        public List<int> UserLevelList;
        private bool FirstScrollDone = false;
        /// <summary>
        /// Static, so it is shared by every page. While set, SetBackColor marks only this variable
        /// as awaiting a reply.
        /// </summary>
        public static SettingVar refreshVar;
        public static bool refreshSetting;
        [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern void mouse_event(uint dwFlags, uint dx, uint dy, uint cButtons, uint dwExtraInfo);
        private const int MOUSEEVENTF_LEFTDOWN = 0x02;
        private const int MOUSEEVENTF_LEFTUP = 0x04;
        private const int MOUSEEVENTF_RIGHTDOWN = 0x08;
        private const int MOUSEEVENTF_RIGHTUP = 0x10;
        public void DoMouseClick(uint X, uint Y) {
            mouse_event(MOUSEEVENTF_LEFTDOWN | MOUSEEVENTF_LEFTUP, X, Y, 0, 0);
        }//end doMouseClick

        //-----------------------------------------------------------------------------------
        // PageSettings - Constructor
        //-----------------------------------------------------------------------------------
        public FormTimedMsg SetingsMsgBox = new FormTimedMsg();
        public System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();

        /// <summary>
        /// MyProduct must be non-null, because its main_hub title font is read below.
        /// </summary>
        public PageSettings(ProductForm MyProduct, String strTabFull) {
            this.ParentProduct = MyProduct;
            strSelectedTab = strTabFull;
            this.Location = new Point(4, 22);
            this.Padding = new Padding(0);
            this.Size = new Size(680, 340);
            this.BorderStyle = BorderStyle.None;
            this.Dock = DockStyle.Fill;


            //-------------------------------------------------
            // Initialize Main Split Panel
            //-------------------------------------------------
            this.TitleSplit = new SplitContainer();
            this.Controls.Add(this.TitleSplit);
            this.TitleSplit.BorderStyle = BorderStyle.Fixed3D;
            this.TitleSplit.Dock = DockStyle.Fill;
            this.TitleSplit.Location = new Point(0, 61);
            this.TitleSplit.IsSplitterFixed = true;
            this.TitleSplit.Name = "TitleSplit";
            this.TitleSplit.Size = new Size(735, 298);
            this.TitleSplit.Orientation = Orientation.Horizontal;
            // Starting height only; SetPageFont resizes the title area to fit the font.
            this.TitleSplit.SplitterDistance = 10;
            this.TitleSplit.FixedPanel = FixedPanel.Panel1;
            this.TitleSplit.SplitterWidth = 1;
            this.TitleSplit.TabIndex = 5;

            //-------------------------------------------------
            // Initialize Status Strip
            PageStatusStrip = new StatusStrip();
            PageStatusStrip.Dock = DockStyle.Fill;
            TitleSplit.Panel1.Controls.Add(PageStatusStrip);

            //Page Label
            PageLabel = new ToolStripStatusLabel();
            PageStatusStrip.Items.AddRange(new ToolStripItem[] { PageLabel });
            PageLabel.Text = "";
            PageLabel.Spring = true;
            PageLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            PageLabel.Font = ParentProduct.main_hub.TitleFont;

            ImportButton = new ToolStripButton();
            PageStatusStrip.Items.AddRange(new ToolStripItem[] { ImportButton });
            ImportButton.AutoSize = true;
            ImportButton.BackColor = Color.PaleTurquoise;
            ImportButton.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            ImportButton.Text = "Import Settings";
            ImportButton.Visible = true;
            // Import starts on button press, not on release.
            ImportButton.MouseDown += new MouseEventHandler(this.ImportButton_MouseDown);

            //make a Renderer object to customize the StatusStrip appearance
            var MyRenderButton = new ProductForm.customRenderer();
            //set the Renderer property of the StatusStrip 
            PageStatusStrip.Renderer = MyRenderButton;

            //-------------------------------------------------
            // Initialize Function Tool Tip
            //-------------------------------------------------
            SettingsToolTip = new ToolTip();

            //-------------------------------------------------
            // Initialize Normal Settings Data Grid
            //-------------------------------------------------
            SettingsGrid = new DataGridView();
            SettingsGrid.Name = "SettingsGrid";
            TitleSplit.Panel2.Controls.Add(SettingsGrid);

            SettingsGrid.AllowUserToAddRows = false;
            SettingsGrid.AllowUserToDeleteRows = false;
            SettingsGrid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells; ;
            SettingsGrid.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;
            SettingsGrid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            SettingsGrid.Location = new Point(3, 3);
            SettingsGrid.RowHeadersVisible = false;

            SettingsGrid.MultiSelect = false;
            SettingsGrid.GridColor = Color.White;
            SettingsGrid.BackColor = Color.White;
            SettingsGrid.BackgroundColor = Color.White;
            // Selection colors match the normal ones, so no row highlight shows. The current Value
            // cell is marked instead by the outline drawn in SettingsGrid_CellPainting.
            SettingsGrid.DefaultCellStyle.SelectionBackColor = Color.White;
            SettingsGrid.DefaultCellStyle.SelectionForeColor = Color.Black;
            SettingsGrid.Dock = DockStyle.Fill;
            SettingsGrid.ShowCellToolTips = false;
            // Typing starts an edit; Enter, Tab and F4 are handled in ProcessCmdKey.
            SettingsGrid.EditMode = DataGridViewEditMode.EditOnKeystroke;

            SettingsGrid.CurrentCellDirtyStateChanged += new System.EventHandler(this.SettingsGrid_CurrentCellDirtyStateChanged);
            SettingsGrid.Enter += new System.EventHandler(this.SettingsGrid_Enter);
            SettingsGrid.Leave += new System.EventHandler(this.SettingsGrid_Leave);
            SettingsGrid.CellEnter += new System.Windows.Forms.DataGridViewCellEventHandler(this.SettingsGrid_CellEnter);
            SettingsGrid.CellLeave += new System.Windows.Forms.DataGridViewCellEventHandler(this.SettingsGrid_CellLeave);
            SettingsGrid.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.SettingsGrid_CellClick);
            SettingsGrid.DataError += new System.Windows.Forms.DataGridViewDataErrorEventHandler(this.SettingsGrid_DataError);
            SettingsGrid.CellPainting += new System.Windows.Forms.DataGridViewCellPaintingEventHandler(this.SettingsGrid_CellPainting);
            SettingsGrid.EditingControlShowing += new System.Windows.Forms.DataGridViewEditingControlShowingEventHandler(this.SettingsGrid_EditingControlShowing);
            
            //----------------------------------------------
            // Settings Label
            //----------------------------------------------
            SettingsTopStrip = new StatusStrip();
            TitleSplit.Panel2.Controls.Add(SettingsTopStrip);

            TopLabel1 = new ToolStripStatusLabel();
            SettingsTopStrip.Items.AddRange(new ToolStripItem[] { TopLabel1 });
            SettingsTopStrip.Dock = DockStyle.Top;
            SettingsTopStrip.AutoSize = true;
            TopLabel1.AutoSize = true;            
            TopLabel1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            TopLabel1.Spring = true;
            TopLabel1.Text = "";
            // Hidden while rows show. ShowGuiData shows it with the enable message when the page
            // has no rows.
            SettingsTopStrip.Visible = false;


            TitleSplit.Panel1.BackColor = Color.White;
            TitleSplit.Panel2.BackColor = Color.White;
            TopLabel1.BackColor = TitleSplit.Panel2.BackColor;
            TopLabel1.Visible = true;
            TopLabel1.Font = new Font("Microsoft Sans Serif", 15, FontStyle.Regular);

            //===============================================
            // Initialize datasource object list
            //===============================================
            AllSettingsList = new List<SettingsData>();
            SettingsDataList = new BindingList<SettingsData>();
            SettingsCkDataList = new BindingList<SettingsCkData>();
            // Starts on the normal list. CheckForCheckBox moves the grid to the check box list
            // when every row is a check box.
            SettingsGrid.DataSource = SettingsDataList;

            //===============================================
            // Initialize user level list
            //===============================================
            UserLevelList = new List<int>();

            //===============================================
            // Initialize Units PopUp Menu
            //===============================================
            InitPopUpMenu();

            //===============================================
            // Initialize error list
            //===============================================
            GuiErrorList = new List<int>();

            //-------------------------------------------------------------
            // Initialize Undo/Redo List
            //-------------------------------------------------------------
            SettingsUndo = new UndoRedo();

            //===============================================
            // To fix flash on first scroll
            //===============================================
            SettingsGrid.Scroll += new ScrollEventHandler(this.SettingsGrid_Scroll);
        }//end PageSettings constructor

        //-------------------------------------------------
        // SettingsGrid_Scroll - Event Handlers
        //-------------------------------------------------
        void SettingsGrid_Scroll(object sender, ScrollEventArgs e) {
            // Runs once per page.
            if (FirstScrollDone == false) {
                FirstScrollDone = true;
                SettingsGrid.Select();
            }
        }//end SettingsGrid_Scroll

        //--------------------------------------------------
        // InitPopUpMenu - Events
        //--------------------------------------------------
        private void InitPopUpMenu() {
            // Needs SettingsGrid to exist already, because it hooks the grid's MouseDown.
            SettingsGrid.MouseDown += new MouseEventHandler(SettingsGrid_MouseDown);
            //-----------------------------------------------
            // create new context menu
            //-----------------------------------------------
            PopUpMenu = new ContextMenu();
            PopUpMenu.Name = "PopUpMenu";
            //-----------------------------------------------
            // create new units menu
            //-----------------------------------------------

            LangMenuItem = new MenuItem();
            LangMenuItem.Name = "LangMenuItem";
            LangMenuItem.Text = "Change Units";
            LangMenuItem.Enabled = true;
            PopUpMenu.MenuItems.Add(LangMenuItem);
        }//end InitPopUpMenu

        //-------------------------------------------------
        // ImportButton_MouseDown - Events
        //-------------------------------------------------
        private void ImportButton_MouseDown(object sender, MouseEventArgs e) {
            ParentProduct.FileImportClick();
        }//end ImportButton_MouseDown

        //-------------------------------------------------
        // SettingsGrid_MouseDown - Events
        //-------------------------------------------------
        private void SettingsGrid_MouseDown(object sender, MouseEventArgs e) {

            if (e.Button == System.Windows.Forms.MouseButtons.Right) {
                DataGridView.HitTestInfo HitData;
                HitData = SettingsGrid.HitTest(e.X, e.Y);
                if (HitData.Type == DataGridViewHitTestType.Cell) {
                    MouseColIndex = HitData.ColumnIndex;
                    MouseRowIndex = HitData.RowIndex;
                    // Only the Units column (index 2) of a row inside the list opens the units
                    // menu.
                    if (MouseColIndex == 2 && MouseRowIndex >= 0 && MouseRowIndex < SettingsDataList.Count) {
                        SettingVar MySetVar = SettingsDataList[MouseRowIndex].GetSetVar();
                        if (MySetVar != null) {
                            InitUnitsMenu(MySetVar);
                            int NewX = e.X;
                            // The menu is placed relative to this panel, but the mouse point is
                            // relative to the grid, which sits below the title area of height
                            // SplitterDistance.
                            int NewY = e.Y + TitleSplit.SplitterDistance;
                            PopUpMenu.Show(this, new Point(NewX, NewY));
                        }
                    }
                }
            }

        }//end SettingsGrid_MouseDown

        //----------------------------------------------------------------
        // InitUnitsMenu - Event Handlers
        //----------------------------------------------------------------
        private void InitUnitsMenu(SettingVar MySetVar) {
            if (MySetVar != null) {
                // Rebuilt on every right-click, so the entries always match the variable under the
                // mouse.
                LangMenuItem.MenuItems.Clear();
                int LangCount = MySetVar.get_unique_language_count();
                for (int i = 0; i < LangCount; i++) {
                    cUnitLang MyLang = MySetVar.get_language_var(i);
                    if (MyLang != null) {
                        string MyUnitLabel = MyLang.get_unit_label();
                        MenuItem MyMenuItem = new MenuItem();
                        MyMenuItem.Text = MyUnitLabel;
                        MyMenuItem.Enabled = true;
                        LangMenuItem.MenuItems.Add(MyMenuItem);
                        switch (i) {
                            case 0:
                                MyMenuItem.Click += new System.EventHandler(this.UnitChange_0_Click);
                                break;
                            case 1:
                                MyMenuItem.Click += new System.EventHandler(this.UnitChange_1_Click);
                                break;
                            case 2:
                                MyMenuItem.Click += new System.EventHandler(this.UnitChange_2_Click);
                                break;
                            case 3:
                                MyMenuItem.Click += new System.EventHandler(this.UnitChange_3_Click);
                                break;
                            case 4:
                                MyMenuItem.Click += new System.EventHandler(this.UnitChange_4_Click);
                                break;
                            case 5:
                                MyMenuItem.Click += new System.EventHandler(this.UnitChange_5_Click);
                                break;
                            case 6:
                                MyMenuItem.Click += new System.EventHandler(this.UnitChange_6_Click);
                                break;
                            case 7:
                                MyMenuItem.Click += new System.EventHandler(this.UnitChange_7_Click);
                                break;
                            case 8:
                                MyMenuItem.Click += new System.EventHandler(this.UnitChange_8_Click);
                                break;
                            case 9:
                                MyMenuItem.Click += new System.EventHandler(this.UnitChange_9_Click);
                                break;
                            // Only ten units have their own handler; any entry past the tenth
                            // selects units 0.
                            default:
                                MyMenuItem.Click += new System.EventHandler(this.UnitChange_0_Click);
                                break;
                        }//end switch
                    }//end if MyLang non null
                }//end for i
            }
        }//end InitUnitsMenu

        //-------------------------------------------------
        // UnitChange_X_Click - Event Handlers
        //-------------------------------------------------
        private void UnitChange_0_Click(object sender, EventArgs e) { ChangeUnits(0); }
        private void UnitChange_1_Click(object sender, EventArgs e) { ChangeUnits(1); }
        private void UnitChange_2_Click(object sender, EventArgs e) { ChangeUnits(2); }
        private void UnitChange_3_Click(object sender, EventArgs e) { ChangeUnits(3); }
        private void UnitChange_4_Click(object sender, EventArgs e) { ChangeUnits(4); }
        private void UnitChange_5_Click(object sender, EventArgs e) { ChangeUnits(5); }
        private void UnitChange_6_Click(object sender, EventArgs e) { ChangeUnits(6); }
        private void UnitChange_7_Click(object sender, EventArgs e) { ChangeUnits(7); }
        private void UnitChange_8_Click(object sender, EventArgs e) { ChangeUnits(8); }
        private void UnitChange_9_Click(object sender, EventArgs e) { ChangeUnits(9); }
        /// <summary>
        /// Acts on the row captured by the last right-click, not on the current cell.
        /// </summary>
        private void ChangeUnits(int LangSel) {
            if (MouseRowIndex >= 0 && MouseRowIndex < SettingsDataList.Count) {
                SettingVar MySetVar = SettingsDataList[MouseRowIndex].GetSetVar();
                if (MySetVar != null) {
                    MySetVar.set_language(LangSel);
                    ShowGuiData();
                }
            }
        }//end ChangeUnits

        public void SetDefaultUnits() {
            // Units 1 when the product is in English, else 0. Every declared row is set, including
            // rows hidden as disabled.
            int Lang = 0;
            if (ParentProduct.IsEnglish()) {
                Lang = 1;
            }
            if (AllSettingsList != null) {
                foreach (SettingsData MyDataVar in AllSettingsList) {
                    SettingVar MySetVar = ParentProduct.FindSettingVar(MyDataVar.strVariable);
                    if (MySetVar != null) {
                        MySetVar.set_language(Lang);
                    }
                }
                ShowGuiData();
            }
        }

        //-----------------------------------------------------------
        // Process Settings Keystrokes
        //-----------------------------------------------------------
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData) {
            // Escape is swallowed even when there is no current cell.
            if (keyData.Equals(Keys.Escape)) {
                if (SettingsGrid.CurrentCell != null) {
                    Settings_CancelEdit();
                    MomentaryExitCell();
                }
                return true;
            }
            // Returning true swallows the key, so Tab never moves focus while focus is inside this
            // panel. Like Enter, it ends or starts an edit.
            if (keyData.Equals(Keys.Return) || keyData.Equals(Keys.Tab)) {
                Settings_EnterKey();
                return true;
            }

            if (keyData.Equals(Keys.F4)) {
                Settings_EnterKey();
                return true;
            }
            bool retval = base.ProcessCmdKey(ref msg, keyData);
            return retval;
        }//end ProcessCmdKey

        private void SettingsGrid_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e) {
            
            SetCurrentCell();
            if (SettingsGrid.CurrentCell != null) {
                SettingsGrid.CurrentCell.Style.BackColor = Color.Yellow;
                SettingsGrid.CurrentCell.Style.Alignment = DataGridViewContentAlignment.MiddleLeft;
                if (SettingsGrid.CurrentCell.GetType() == typeof(DataGridViewComboBoxCell)) {
                    // DropDownDisable is set during the first of SettingsGrid_BeginEdit's two
                    // openings, so the list drops down only on the second.
                    if (DropDownDisable == false) {
                        if (e.Control.GetType() == typeof(DataGridViewComboBoxEditingControl)) {
                            DataGridViewComboBoxEditingControl myControl = (DataGridViewComboBoxEditingControl)e.Control;
                            if (myControl != null) {
                                SettingsGrid.EditMode = DataGridViewEditMode.EditOnEnter;
                                myControl.DroppedDown = true;
                                // A committed pick only raises ReqEndEdit. The edit is ended on
                                // the next AdjustGui, outside the combo's own event.
                                myControl.SelectionChangeCommitted += new EventHandler(this.MyEdit_SelectionChangeCommitted);
                            }                            
                        }
                    }
                }
            }

        }//end SettingsGrid_EditingControlShowing


        private void MyEdit_SelectionChangeCommitted(object sender, EventArgs e) {
            ReqEndEdit = true;
        }//end MyEdit_SelectionChangeCommitted

        private void SettingsGrid_CellEnter(object sender, DataGridViewCellEventArgs e) {
            if (SettingsGrid[e.ColumnIndex, e.RowIndex].GetType() == 
                    typeof(DataGridViewComboBoxCell) &&  SettingsGrid.Focused) {
                DataGridViewComboBoxCell MyComboCell =
                    (DataGridViewComboBoxCell)SettingsGrid[e.ColumnIndex, e.RowIndex];
                MyComboCell.FlatStyle = FlatStyle.Flat;
                
            }
        }//end SettingsGrid_CellEnter

        public void SettingsGrid_CellLeave(object sender, DataGridViewCellEventArgs e) {
            //----------------------------------------------------------------------
            // Set it back for drop-list cell
            //----------------------------------------------------------------------         
            if (e.ColumnIndex == 1 && SettingsGrid.DataSource == SettingsDataList) {
                Settings_CancelEdit();
                
                if (SettingsGrid[e.ColumnIndex, e.RowIndex].GetType() == typeof(DataGridViewComboBoxCell)) {
                    DataGridViewComboBoxCell MyComboCell =
                        (DataGridViewComboBoxCell)SettingsGrid[e.ColumnIndex, e.RowIndex];
                    MyComboCell.FlatStyle = FlatStyle.Standard;
                }
            }            
        }//end SettingsGrid_CellLeave

        /// <summary>
        /// Handles Enter, Tab and F4. A combo cell toggles: the first press opens the edit and the
        /// next commits it. Other cells commit. Rows without a setting variable are ignored.
        /// </summary>
        private void Settings_EnterKey() {
            //-------------------------------------------------
            // Verify the type of cell
            //-------------------------------------------------
            SetCurrentCell();
            if (SettingsGrid.CurrentCell != null) {
                int Col = SettingsGrid.CurrentCell.ColumnIndex;
                int Row = SettingsGrid.CurrentCell.RowIndex;
                if (Row >= 0 && Row < SettingsDataList.Count) {
                    SettingVar MySetVar = SettingsDataList[Row].GetSetVar();
                    if (MySetVar != null) {
                        if (SettingsGrid.CurrentCell.GetType() == typeof(DataGridViewComboBoxCell)) {
                            if (SettingsGrid.CurrentCell.IsInEditMode) {
                                Settings_EndEdit();
                                return;
                            } else {
                                SettingsGrid_BeginEdit();
                                return;
                            }
                        } else {
                            Settings_EndEdit();
                        }
                    }//end non null setting var
                }//end if valid index
            }//end non null currentcel
        }//end enter_key_pressed

        private void SetCurrentCell() {
            if (SettingsGrid.SelectedCells.Count > 0) {
                // MultiSelect is off, so the first selected cell is the only one.
                SettingsGrid.CurrentCell = SettingsGrid.SelectedCells[0];
            }
        }//SetCurrentCell

        private void RedrawDropDown() {
            if (SettingsGrid != null && SettingsGrid.ColumnCount > 1 &&
                    SettingsGrid.Columns[1].Width != EditWidth) {
                EditWidth = SettingsGrid.Columns[1].Width;
                // EditOnEnter is set only while an edit opened by SettingsGrid_BeginEdit is open,
                // so a width change during an edit reopens it at the new width.
                if (SettingsGrid.EditMode != DataGridViewEditMode.EditOnKeystroke) {
                    SettingsGrid.EditMode = DataGridViewEditMode.EditOnKeystroke;
                    SettingsGrid_BeginEdit();
                }
            }
        }//end RedrawDropDown

        /// <summary>
        /// Only the Value column with edit method "C" or "N" opens here. Other methods, such as "B"
        /// and "CK", are left to SettingsGrid_CellClick.
        /// </summary>
        private void SettingsGrid_BeginEdit() {
            SetCurrentCell();
            if (SettingsGrid.CurrentCell != null) {
                int Col = SettingsGrid.CurrentCell.ColumnIndex;
                if (Col == 1) {
                    int Row = SettingsGrid.CurrentCell.RowIndex;
                    if (Row >= 0 && Row < SettingsDataList.Count) {
                        SettingVar MySetVar = SettingsDataList[Row].GetSetVar();
                        if (MySetVar != null) {
                            string strMethod = MySetVar.get_edit_method();
                            if (strMethod == "C") {
                                // Open, close, then reopen. The first pass builds the editor with
                                // the drop-down held shut and the second drops it down.
                                // EditOnEnter marks the edit as open until Settings_EndEdit or
                                // Settings_CancelEdit sets EditOnKeystroke again.
                                DropDownDisable = true;
                                SettingsGrid.BeginEdit(true);
                                SettingsGrid.EndEdit();
                                DropDownDisable = false;
                                SettingsGrid.BeginEdit(true);
                                SettingsGrid.EditMode = DataGridViewEditMode.EditOnEnter;
                            }
                            if (strMethod == "N") {
                                SettingsGrid.BeginEdit(true);
                                SettingsGrid.EditMode = DataGridViewEditMode.EditOnEnter;
                            }
                        }
                    }
                }
            }
        }

        //----------------------------------------------------------------
        // SettingsGrid_EndEdit - Event Handlers
        //----------------------------------------------------------------
        private void Settings_EndEdit() {
            // Nothing is committed while a transfer runs; the edit stays open until Enter is
            // pressed again.
            if (ParentProduct.XferIdle) {

                if (SettingsGrid.CurrentCell != null) {
                    // From the first commit on, SetBackColor also sets the cell's BackColor, not
                    // just its selection color.
                    comingC = false;
                    int Col = SettingsGrid.CurrentCell.ColumnIndex;
                    int Row = SettingsGrid.CurrentCell.RowIndex;
                    if (Row >= 0 && Row < SettingsDataList.Count) {
                        SettingVar MySetVar = SettingsDataList[Row].GetSetVar();
                        if (MySetVar != null) {
                            SettingsGrid.EditMode = DataGridViewEditMode.EditOnKeystroke;
                            SettingsGrid.CurrentCell.Style.BackColor = Color.White;
                            SettingsGrid.CurrentCell.Style.Alignment = DataGridViewContentAlignment.MiddleRight;
                            SettingsGrid.EndEdit();
                            if (Row < SettingsDataList.Count) {
                                if (Col == 1) {
                                    SettingVar mySettingVar = SettingsDataList[Row].GetSetVar();
                                    string strValue = SettingsDataList[Row].Value;
                                    if (mySettingVar != null && ParentProduct.MffLoaded && ParentProduct.DataLoaded) {
                                        string strCurrValue = mySettingVar.get_display_value();
                                        string Method = mySettingVar.get_edit_method();
                                        bool IsSame = true;
                                        // "C" values compare as text and the others as numbers, so
                                        // "1.0" against "1" counts as no change and nothing is
                                        // sent. "CK" rows stay unchanged here; their toggles go
                                        // through SettingsGrid_CellClick.
                                        if (Method == "C") {
                                            if (strCurrValue != strValue) {
                                                IsSame = false;
                                            }
                                        } else {
                                            if (Method != "CK") {
                                                double NewValue = 0;
                                                double CurValue = 0;
                                                // Text that does not parse reads as 0, so it counts
                                                // as a change only when the current value is
                                                // nonzero.
                                                double.TryParse(strValue, out NewValue);
                                                double.TryParse(strCurrValue, out CurValue);
                                                int DataLimit = int.MaxValue;
                                                double NewValueAbs = Math.Abs(NewValue);
                                                // Integer division: int.MaxValue / 10 is 214748364.
                                                // An entry of 300000000 is refused with the overflow
                                                // message and nothing is sent; 200000000 passes.
                                                if (NewValueAbs > DataLimit / 10) {
                                                    SendSettingsToast();
                                                    IsSame = true;
                                                } else {
                                                    if (CurValue != NewValue) {
                                                        IsSame = false;
                                                    }
                                                }
                                            }
                                        }
                                        if (!IsSame) {
                                            ProcessEdit(mySettingVar, Row, strCurrValue, strValue);
                                            if (ParentProduct.ProductConnected) {
                                                // After sending, the product is asked to send the
                                                // data back. refreshVar limits the awaiting-reply
                                                // pink to this variable.
                                                System.Threading.Thread.Sleep(100);
                                                refreshSetting = true;
                                                ParentProduct.ReqProductData = true;
                                                ParentProduct.VerifyFlag = false;
                                                refreshVar = mySettingVar;
                                                ParentProduct.StartXferFromProduct(true);
                                            }
                                        } else {
                                            // When unchanged, the next AdjustGui reloads the
                                            // stored display value over the typed text.
                                            ReqShowGui = true;
                                        }
                                    }
                                }
                            }
                        }
                    }//end if valid index
                }//end non null currentcel
            }
        }//end Settings_EndEdit
        
        public void SendSettingsToast() {
            SetingsMsgBox.ShowMsg("Overflow Value", 2000);
            timer.Tick += new EventHandler(STTimedOut_Tick);
            // STTimedOut_Tick hides the message after 2000 ms.
            timer.Interval = 2000;
            timer.Start();

        }

        //----------------------------------------------------------
        //  Settings_TimedOut - Event Handler
        //----------------------------------------------------------
        private void STTimedOut_Tick(Object sender, EventArgs e) {
            SetingsMsgBox.Hide();
            timer.Stop();
        }//end STTimedOut

        public void Settings_CancelEdit() {
            // EndEdit runs first so the grid leaves edit mode; ShowGuiData then overwrites the
            // committed text with the stored values.
            SettingsGrid.EndEdit();
            ShowGuiData();
            SettingsGrid.EditMode = DataGridViewEditMode.EditOnKeystroke;
            if (SettingsGrid.CurrentCell != null) {
                if (SettingsGrid.CurrentCell.ColumnIndex == 1) {
                    SettingsGrid.CurrentCell.Style.BackColor = Color.White;
                    SettingsGrid.CurrentCell.Style.SelectionBackColor = Color.White;
                    SettingsGrid.CurrentCell.Style.Alignment = DataGridViewContentAlignment.MiddleRight;
                }
            }
        }//end SettingsGrid_CancelEdit

        /// <summary>
        /// Marks every shown row's variable as replied and clean, and whitens its Value cell. Row
        /// numbers follow list order, which matches the grid rows because the grid is bound to that
        /// list.
        /// </summary>
        public void ClearDirtySetting() {
            int RowsIndex = 0;
            if (SettingsGrid.DataSource == SettingsCkDataList) {
                RowsIndex = 0;
                foreach (SettingsCkData MyData in SettingsCkDataList) {
                    ClearBackColor(RowsIndex, MyData.strVariable);
                    RowsIndex++;
                }
            } else {
                RowsIndex = 0;
                foreach (SettingsData MyData in SettingsDataList) {
                    ClearBackColor(RowsIndex, MyData.strVariable);
                    RowsIndex++;
                }
            }
            SettingsGrid.Refresh();
        }//end ClearDirtySetting
        private void MomentaryExitCell() {
            if (SettingsGrid.CurrentCell != null) {
                int MyCol = SettingsGrid.CurrentCell.ColumnIndex;
                if (MyCol == 1) {
                    int MyRow = SettingsGrid.CurrentCell.RowIndex;
                    // With MultiSelect off, selecting the Units cell and then the Value cell
                    // leaves the Value cell selected again.
                    SettingsGrid[2, MyRow].Selected = true;
                    SettingsGrid[1, MyRow].Selected = true;
                }
            }
        }//end SettingsGrid_MomentaryExitCell

        //----------------------------------------------------------------
        // SettingsGrid_CellPainting - Event Handlers - Draw Outline
        //----------------------------------------------------------------
        private void SettingsGrid_CellPainting(object sender, DataGridViewCellPaintingEventArgs e) {
            // Only the current, selected Value cell gets the outline.
            if (e.ColumnIndex == 1 &&
                 SettingsGrid.CurrentCell != null &&
                  SettingsGrid.CurrentCell.Selected &&
                  e.ColumnIndex == SettingsGrid.CurrentCell.ColumnIndex &&
                  e.RowIndex == SettingsGrid.CurrentCell.RowIndex) {
                //---------------------------------------
                // Paint in the part that is selected normally
                //---------------------------------------
                e.Paint(e.CellBounds, DataGridViewPaintParts.Background | DataGridViewPaintParts.ContentBackground | DataGridViewPaintParts.ContentForeground|
                        DataGridViewPaintParts.ErrorIcon | DataGridViewPaintParts.Focus | DataGridViewPaintParts.SelectionBackground);

                //---------------------------------------
                // Paint in the custom selected border
                //---------------------------------------
                //Create the Inner Rectangle by using CellBounds && offset it by one pixel.
                Rectangle Gg = e.CellBounds;
                // Lines sit one pixel in, with the bottom and right at minus two, to keep the
                // 2-pixel pen inside CellBounds. For a 100 by 20 cell at 0,0: top at y 1, bottom
                // at y 18, left at x 1, right at x 98.
                using (Pen RectColor = new Pen(Color.Black, 2)) {
                    e.Graphics.DrawLine(RectColor, (Gg.Left + 1), (Gg.Top + 1), (Gg.Right - 1), (Gg.Top + 1));       // Top Line
                    e.Graphics.DrawLine(RectColor, (Gg.Left + 1), (Gg.Top + 1), (Gg.Left + 1), (Gg.Bottom - 1));    // Left Line
                    e.Graphics.DrawLine(RectColor, (Gg.Left + 1), (Gg.Bottom - 2), (Gg.Right - 1), (Gg.Bottom - 2));  // Bottom Line
                    e.Graphics.DrawLine(RectColor, (Gg.Right - 2), (Gg.Top + 1), (Gg.Right - 2), (Gg.Bottom - 1));  // Right Line
                }
                // Stops the grid's default painting of this cell.
                e.Handled = true;
            }
        }//end SettingsGrid_CellPainting

        //----------------------------------------------------------------
        // SettingsGrid_CellClick - Event Handlers
        //----------------------------------------------------------------
        private void SettingsGrid_CellClick(object sender, DataGridViewCellEventArgs e) {
            if (ParentProduct.Visible) {
                // Header clicks (row -1) sort. A header click in Value on the check box page
                // toggles all boxes and returns.
                if (e.RowIndex == -1) {
                    if (e.ColumnIndex == 0) {
                        if (SettingsGrid.DataSource == SettingsCkDataList) {
                            SortCkFunctionColumn();
                        }else {
                            SortFunctionColumn();
                        }
                    }
                    if (e.ColumnIndex == 1) {
                        if (SettingsGrid.DataSource == SettingsCkDataList) {
                            ToggleAllCheckBoxs();
                            return;
                        }else {
                            SortValueColumn();
                        }
                    }
                }
                // A data click in Value toggles a check box, or writes to a "B" row.
                if (e.ColumnIndex == 1) {
                    int MyRowIndex = 0;
                    if (SettingsGrid.DataSource == SettingsCkDataList) {
                        foreach (SettingsCkData MyCkData in SettingsCkDataList) {
                            if (e.RowIndex == MyRowIndex) {
                                ToggleOneCheckBox(MyCkData, !MyCkData.Selected, MyRowIndex);
                                break;
                            }//end if myindex
                            MyRowIndex++;
                        }//end foreach ckdata
                    } else {
                        MyRowIndex = 0;
                        foreach (SettingsData MyData in SettingsDataList) {
                            if (e.RowIndex == MyRowIndex) {
                                SettingVar MyVar = MyData.GetSetVar();
                                if (MyVar != null) {
                                    string MyRule = MyVar.get_edit_method();
                                    // "B" rows are buttons. A press writes "1" to the variable
                                    // and, if the variable accepts it, reports the change.
                                    if (MyRule == "B" && MyVar.CopyGuiToSettingVar("1")) {
                                        ParentProduct.DataChange(MyVar.Id, 0, 0);
                                    }
                                }
                                break;
                            }
                            MyRowIndex++;
                        }//end foreach MyData
                    }//end if SettingsDataList
                }
            }
        }//end SettingsGrid_CellClick
        
        //-----------------------------------------------
        // SettingsGrid_ProcessEdit
        //-----------------------------------------------
        private void ProcessEdit(SettingVar MySetVar, int RowIndex, string strOldData, string strNewData) {
            if (MySetVar != null) {
                // Nothing is recorded or recolored when the variable refuses the value.
                if (MySetVar.CopyGuiToSettingVar(strNewData)) {
                    List<cUndoData> UndoDataList = new List<cUndoData>();
                    // The undo entry stores the row's declaration index from AllSettingsList, not
                    // the grid row, so undo still finds the row after sorting. First throws if the
                    // variable is not declared on this page.
                    UndoDataList.Add(new cUndoData(AllSettingsList.First(d => d.GetSetVar() == MySetVar).RowIndex, 1, strOldData, strNewData));
                    SettingsUndo.SaveUndo(UndoDataList);
                    MySetVar.ClearReplyStatus();
                    SetBackColor(MySetVar, RowIndex);
                    SettingsGrid.EndEdit();
                    ParentProduct.SettingsChange(MySetVar.Id);
                }
            }
        }//end ProcessEdit

        //-----------------------------------------------
        // SettingsGrid_ToggleOneCheckBox
        //-----------------------------------------------
        private void ToggleOneCheckBox(SettingsCkData MyCkData, bool NewSelected, int RowIndex) {
            string OldData = BoolToStr(MyCkData.Selected);
            string NewData = BoolToStr(NewSelected);
            // Old and new states are kept as "1" or "0" for undo.
            MyCkData.Selected = NewSelected;
            SettingVar MySetVar = MyCkData.GetSetVar();
            ProcessEdit(MySetVar, RowIndex, OldData, NewData);
        }//end Toggle_One
         
        /// <summary>
        /// If any box is checked, all are cleared; only when none is checked are all checked. [on,
        /// off, off] ends all off, and [off, off] ends all on.
        /// </summary>
        private void ToggleAllCheckBoxs() {
            bool StateToSelect = false;
            List<cUndoData> UndoDataList = new List<cUndoData>();
            foreach (SettingsCkData MyCkData in SettingsCkDataList) {
                if (MyCkData.Selected) {
                    StateToSelect = true;
                    break;
                }
            }
            StateToSelect = !StateToSelect;
            int RowIndex = 0;
            string OldData;
            string NewData;
            SettingVar MySetVar;
            foreach (SettingsCkData MyCkData in SettingsCkDataList) {
                OldData = BoolToStr(MyCkData.Selected);
                NewData = BoolToStr(StateToSelect);
                MyCkData.Selected = StateToSelect;
                MySetVar = MyCkData.GetSetVar();
                if (MySetVar != null) {
                    // Only accepted values enter the undo group, and the whole group is one undo
                    // step.
                    if (MySetVar.CopyGuiToSettingVar(NewData)) {
                        UndoDataList.Add(new cUndoData(MyCkData.RowIndex, 1, OldData, NewData));
                    }
                    MySetVar.ClearReplyStatus();
                    SetBackColor(MySetVar, RowIndex);
                }
                RowIndex++;
            }
            SettingsUndo.SaveUndo(UndoDataList);
            SettingsGrid.EndEdit();
            SettingsGrid.Refresh();
            // One change report for the page instead of one per row.
            ParentProduct.DataChange("", 0, 0);
        }//end ToggleAllCheckBoxs

        private string BoolToStr(bool MyData) {
            if(MyData){
                return "1";
            }else {
                return "0";
            }
        }//end BoolToStr

        //-------------------------------------------------------------
        // SortFunctionColumn - Event Handlers
        //-------------------------------------------------------------
        private void SortFunctionColumn() {
            // Each header click moves through ascending, descending, then declaration order
            // (RowIndex), and then back to ascending.
            List<SettingsData> MyNewList = null;
            switch (SortedFunction) {
                case 0:     //----- sort unsorted, sort up
                    MyNewList = SettingsDataList.OrderBy(X => X.Function).ToList();
                    SortedFunction = SortedFunction + 1;
                    break;
                case 1:     //----- sorted up, sort down
                    MyNewList = SettingsDataList.OrderByDescending(X => X.Function).ToList();
                    SortedFunction = SortedFunction + 1;
                    break;
                default:     //----- sorted down, sort back to unsorted
                    MyNewList = SettingsDataList.OrderBy(X => X.RowIndex).ToList(); ;
                    SortedFunction = 0;
                    break;
            }

            // Sorting by one column restarts the other column's cycle.
            SortedValue = 0;
            // Cleared before rebinding so that no cell of the old list stays current.
            SettingsGrid.CurrentCell = null;
            // A new list is bound. ShowSettingsGrid reapplies the per-row combo and button cells,
            // which the rebind replaces with default cells.
            SettingsDataList = new BindingList<SettingsData>(MyNewList);
            SettingsGrid.DataSource = SettingsDataList;
            ShowSettingsGrid();
        }//end SortFunctionColumn

        private void SortCkFunctionColumn() {
            List<SettingsCkData> MyCkList = null;
            // The check box list shares the SortedFunction cycle with the normal list.
            switch (SortedFunction) {
                case 0:     //----- sort unsorted, sort up
                    MyCkList = SettingsCkDataList.OrderBy(X => X.Function).ToList();
                    SortedFunction = SortedFunction + 1;
                    break;
                case 1:     //----- sorted up, sort down
                    MyCkList = SettingsCkDataList.OrderByDescending(X => X.Function).ToList();
                    SortedFunction = SortedFunction + 1;
                    break;
                default:     //----- sorted down, sort back to unsorted
                    MyCkList = SettingsCkDataList.OrderBy(X => X.RowIndex).ToList(); ;
                    SortedFunction = 0;
                    break;
            }

            SortedValue = 0;
            SettingsGrid.CurrentCell = null;
            SettingsCkDataList = new BindingList<SettingsCkData>(MyCkList);
            SettingsGrid.DataSource = SettingsCkDataList;
            ShowSettingsGrid();
        }//end SortCkFunctionColumn

        //-------------------------------------------------------------
        // SortValueColumn - Event Handlers
        //-------------------------------------------------------------
        private void SortValueColumn() {
            List<SettingsData> MyNewList = null;
            switch (SortedValue) {
                case 0:     //----- sort unsorted, sort up
                    // Value is sorted as text, so "10" comes before "9".
                    MyNewList = SettingsDataList.OrderBy(X => X.Value).ToList();
                    SortedValue = SortedValue + 1;
                    break;
                case 1:     //----- sorted up, sort down
                    MyNewList = SettingsDataList.OrderByDescending(X => X.Value).ToList();
                    SortedValue = SortedValue + 1;
                    break;
                default:     //----- sorted down, sort back to unsorted
                    MyNewList = SettingsDataList.OrderBy(X => X.RowIndex).ToList();
                    SortedValue = 0;
                    break;
            }

            SortedFunction = 0;
            SettingsGrid.CurrentCell = null;
            SettingsDataList = new BindingList<SettingsData>(MyNewList);
            SettingsGrid.DataSource = SettingsDataList;

            ShowSettingsGrid();
        }//end SortValueColumn
        
        private void ShowSettingsGrid() {
            int MyIndex = 0;
            foreach (SettingsData MyData in SettingsDataList) {
                SettingVar MySetVar = MyData.GetSetVar();
                if (MySetVar != null) {
                    if (SettingsGrid.RowCount > MyIndex && SettingsGrid.ColumnCount > 1) {
                        CheckForComboBox(MySetVar, MyIndex);
                        CheckForButtonBox(MySetVar, MyIndex);
                        SetBackColor(MySetVar, MyIndex);
                        string MyToolTip = ParentProduct.GetHelpText(MySetVar.strHelp);
                        if (MyToolTip.Length > 0) {
                            SettingsGrid[0, MyIndex].ToolTipText = MyToolTip;
                        }
                    }
                }
                MyIndex++;
            }//end foreach MyData
            // May switch the grid to the check box list.
            CheckForCheckBox(); 
            SettingsGrid.Refresh();
        }//end ShowSettingsGrid
        
        //-------------------------------------------------------------
        // SettingsGrid_DataError - Event Handlers
        //------------------------------------------------------------
        private void SettingsGrid_DataError(object sender, DataGridViewDataErrorEventArgs e) {
            // Binding errors, such as a combo value missing from its items, are swallowed.
            e.ThrowException = false;
        }//end SettingsGrid_DataError

        //-------------------------------------------------------------
        // SettingsGrid_CurrentCellDirtyStateChanged - Event Handlers
        //------------------------------------------------------------
        private void SettingsGrid_CurrentCellDirtyStateChanged(object sender, EventArgs e) {
            // Combo picks are committed at once instead of when the cell is left.
            if (SettingsGrid.CurrentCell.EditType == typeof(DataGridViewComboBoxEditingControl)) {
                SettingsGrid.EndEdit();
            }
        }//end SettingsGrid_CurrentCellDirtyStateChanged

        //-------------------------------------------------------------
        // SettingsGrid_Enter/Leave - Event Handlers
        //-------------------------------------------------------------
        private void SettingsGrid_Enter(object sender, EventArgs e) {
            // The current cell shows as selected only while the grid has focus.
            SelectRow(true);
        }//end SettingsGrid_Enter

        private void SettingsGrid_Leave(object sender, EventArgs e) {
            SelectRow(false);
        }//end SettingsGrid_Leave

        //-------------------------------------------------------------
        // AdjustGui
        //-------------------------------------------------------------
        public void AdjustGui() {
            // Periodic driver for the page; it does nothing while the page is hidden. The column
            // layout runs on the first pass after rows exist, which column 0 still being editable
            // marks, or after SortChanged. Pending requests are then served in order: redisplay,
            // errors, then the deferred end of edit.
            if (this.Visible) {
                FirstTimeSettingsList();
                if (SettingsGrid.Columns.Count > 2 && SettingsGrid.RowCount > 0) {
                    if (!SettingsGrid.Columns[0].ReadOnly || SortChanged == true) {
                        SortChanged = false;
                        // Columns are found by the names generated from the bound properties.
                        SettingsGrid.Columns["Function"].DisplayIndex = 0;
                        try {
                            SettingsGrid.Columns["Value"].DisplayIndex = 1;
                        } catch {

                        }
                        SettingsGrid.Columns["Units"].DisplayIndex = 2;

                        // Making column 0 read-only also marks the layout as done.
                        SettingsGrid.Columns[0].ReadOnly = true;
                        SettingsGrid.Columns[2].ReadOnly = true;
                        SettingsGrid.Columns[2].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;

                        SettingsGrid.Columns[1].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;

                        FirstTimeSettingsList();
                        if (SettingsGrid.DataSource == SettingsDataList) {
                            int MyIndex = 0;
                            foreach (SettingsData MyData in SettingsDataList) {
                                SettingVar MySetVar = MyData.GetSetVar();
                                if (MySetVar != null) {
                                    if (SettingsGrid.RowCount > MyIndex && SettingsGrid.ColumnCount > 1) {
                                        CheckForComboBox(MySetVar, MyIndex);
                                        CheckForButtonBox(MySetVar, MyIndex);
                                        SetBackColor(MySetVar, MyIndex);
                                        string MyToolTip = ParentProduct.GetHelpText(MySetVar.strHelp);
                                        if (MyToolTip.Length > 0) {
                                            SettingsGrid[0, MyIndex].ToolTipText = MyToolTip;
                                        }
                                    }
                                }
                                MyIndex++;
                            }//end foreach MyData
                        }

                        // A locked page is read-only and every cell is grey.
                        if (PageLock) {
                            SettingsGrid.ReadOnly = true;
                            foreach (DataGridViewRow MyRow in SettingsGrid.Rows) {
                                foreach (DataGridViewCell MyCell in MyRow.Cells) {
                                    MyCell.Style.BackColor = SystemColors.Control;
                                }
                            }
                        }
                        SelectRow(false);
                        SettingsGrid.Refresh();

                        // Forces ShowGuiData below, so values load after the layout.
                        ReqShowGui = true;
                    }
                }
                if (PageLabel.Text.Length == 0) {
                    ShowTabName();
                }
                if (ReqShowGui) {
                    ReqShowGui = false;
                    ShowGuiData();
                }
                // Counts down, so errors are repainted once per pass for this many passes.
                // ShowGuiData sets 2 because its own recoloring can clear the pink.
                if (ReqGuiErrors > 0) {
                    ReqGuiErrors--;
                    ShowGuiErrors();
                }
                if (ReqEndEdit) {
                    ReqEndEdit = false;
                    Settings_EndEdit();
                }
                BallDetect();
                ShowToolTips();
                RedrawDropDown();
            }
        }//end AdjustGui

        private void ShowTabName() {
            PageLabel.Text = ParentProduct.FindTabText(strSelectedTab);
            if (PageLock) {
                PageLabel.Text += "  (Read Only)";
            }
            string strTooltip = ParentProduct.GetHelpText(strHelpSel);
            if (strTooltip.Length > 0) {
                PageLabel.ToolTipText = strTooltip;
                PageStatusStrip.ShowItemToolTips = true;
            }
        }//end ShowTabName

        /// <summary>
        /// Y of the row whose tip is shown; 0 means no tip is shown.
        /// </summary>
        int LastPosY = 0;
        /// <summary>
        /// Counts passes with a menu open, so the edit is cancelled only once per opening.
        /// </summary>
        int timesCanceled = 0;
        private void ShowToolTips() {
            // Tips show only for the selected tab.
            if (strSelectedTab == ParentProduct.MainSelectedTab()) {
                //-------------------------------------------------
                // If no menus are open
                //-------------------------------------------------
                if (ParentProduct.ProductMenuOpen() == false) {
                    timesCanceled = 0;
                    //-------------------------------------------------
                    // Show tool tips for settings window
                    //-------------------------------------------------
                    if (SettingsGrid != null) {
                        Point MyMouse = SettingsGrid.PointToClient(Control.MousePosition);
                        DataGridView.HitTestInfo HitData = SettingsGrid.HitTest(MyMouse.X, MyMouse.Y);
                        if (HitData.Type == DataGridViewHitTestType.Cell) {
                            int ColIndex = HitData.ColumnIndex;
                            int RowIndex = HitData.RowIndex;
                            if (ColIndex == 0 && RowIndex >= 0) {
                                Rectangle DisplayRect = SettingsGrid.GetCellDisplayRectangle(ColIndex, RowIndex, false);
                                int NewX = TitleSplit.Panel2.Location.X + SettingsGrid.Location.X +DisplayRect.X;
                                int NewY = TitleSplit.Panel2.Location.Y + SettingsGrid.Location.Y + DisplayRect.Y + DisplayRect.Height;
                                // The tip is reshown only when the pointer reaches another row. It
                                // sits under the Function cell for 10 s.
                                if (NewY != LastPosY) {
                                    LastPosY = NewY;
                                    SettingsToolTip.RemoveAll();
                                    string MyFunction = GetSettingToolTip(RowIndex);                                    
                                    SettingsToolTip.Show(MyFunction, this, NewX, NewY, 10000);
                                }
                                // Skips the hide below while the pointer stays on a Function cell.
                                return;
                            } 
                        }//end cell has tooltip
                    }//end non null SettingsGrid
                } else {
                    timesCanceled++;
                    if (timesCanceled == 1) {
                        Settings_CancelEdit();
                    }
                }
            }
            //----------------------------------------------------------
            //  turn off tip if cursor not on handle or gui not visible
            //----------------------------------------------------------
            if (LastPosY != 0) {
                LastPosY = 0;
                SettingsToolTip.RemoveAll();
                SettingsToolTip.Hide(SettingsGrid);
            }
            
        }//end ShowToolTips

        private string GetSettingToolTip(int row) {
            string tip = "";
            if (row >= 0 && row < SettingsDataList.Count) {
                SettingVar MySetVar = SettingsDataList[row].GetSetVar();
                if (MySetVar != null) {
                    tip = MySetVar.GetSettingHelp();
                    // Help strings starting with "H" are keys for GetHelpText; others are shown as
                    // written.
                    if (tip.StartsWith("H")) {
                        tip = ParentProduct.GetHelpText(tip);
                    }
                }
            }
            return tip;
        }//end GetSettingToolTip
         
        //-------------------------------------------------------------
        // CheckForTextBox
        //-------------------------------------------------------------
        private void CheckForTextBox(SettingVar MySetVar, int RowIndex) {
            // A row without a variable also gets a text cell.
            if (MySetVar == null || MySetVar.get_edit_method() == "N") {
                if (SettingsGrid != null) {
                    // Replaced only when the type differs, so an existing cell is not reset on
                    // every refresh.
                    if (SettingsGrid.Rows[RowIndex].Cells[1].EditType != typeof(DataGridViewTextBoxEditingControl)) {
                        DataGridViewTextBoxCell MyTextBox = new DataGridViewTextBoxCell();
                        SettingsGrid.Rows[RowIndex].Cells[1] = MyTextBox;
                    }
                }//end non null SettingsGrid
            }
        }//end CheckForTextBox

        //-------------------------------------------------------------
        // CheckForComboBox
        //-------------------------------------------------------------
        private void CheckForComboBox(SettingVar MySetVar, int RowIndex) {
            if (MySetVar != null) {
                string MyMethod = MySetVar.get_edit_method();
                if (MyMethod == "C") {
                    // The same test keeps the combo from being rebuilt on each refresh.
                    if (SettingsGrid != null && SettingsGrid[1, RowIndex].EditType != typeof(DataGridViewComboBoxEditingControl)) {
                        DataGridViewComboBoxCell MyTempCombo = new DataGridViewComboBoxCell();
                        string MyComboText = MySetVar.get_combo_text();
                        SetComboItems(MyTempCombo, MyComboText);
                        SettingsGrid[1, RowIndex] = MyTempCombo;
                        SettingsGrid[1, RowIndex].Style.SelectionBackColor = Color.LightGray;
                        MyTempCombo.Style.SelectionBackColor = Color.LightGray;
                        MyTempCombo.Style.BackColor = Color.LightGray;
                    }
                }
            }//end non null MySetVar
        }//end CheckForComboBox

        //-------------------------------------------------------------
        // CheckForCheckBox
        //-------------------------------------------------------------
        private void CheckForCheckBox() {
            if (SettingsGrid.DataSource == SettingsDataList) {
                int NumCk = 0;
                int NumOtherWise = 0;
                foreach (SettingsData MyData in SettingsDataList) {
                    SettingVar MySetVar = MyData.GetSetVar();
                    if (MySetVar != null) {
                        if (MySetVar.get_edit_method() == "CK") {
                            NumCk++;
                        } else {
                            NumOtherWise++;
                        }
                    }
                }
                // Switches only when every row with a variable is "CK": 3 "CK" and 0 others
                // switches, while 3 "CK" and 1 "N" stays. Rows without a variable do not count,
                // and nothing here switches back.
                if (NumCk > 0 && NumOtherWise == 0) {
                    SettingsGrid.DataSource = SettingsCkDataList;
                    LoadCkList();
                }
            }
        }//end CheckForCheckBox

        //-------------------------------------------------------------
        // CheckForButtonBox
        //-------------------------------------------------------------
        private void CheckForButtonBox(SettingVar MySetVar, int RowIndex) {
            if (MySetVar != null) {
                string MyMethod = MySetVar.get_edit_method();
                if (MyMethod == "B") {
                    if (SettingsGrid != null) {
                        if (SettingsGrid.Rows[RowIndex].Cells[1].EditType != typeof(DataGridViewButtonCell)) {
                            DataGridViewButtonCell MyButton = new DataGridViewButtonCell();
                            SettingsGrid.Rows[RowIndex].Cells[1] = MyButton;
                            MyButton.ToolTipText = "Press to Reset value";
                            MyButton.Value = MySetVar.GetButtonText();
                            MyButton.FlatStyle = FlatStyle.Standard;
                        }
                    }//end non null SettingsGrid
                }
            }//end non null MySetVar
        }//end CheckForButtonBox

        //-------------------------------------------------------------
        // SetBackColor
        //-------------------------------------------------------------
        private void SetBackColor(SettingVar MySetVar, int RowIndex) {
            Color NewCellColor = Color.White;
            if (MySetVar != null) {
                // Pink marks a value not yet confirmed by the product. While a read-back is
                // pending it applies to refreshVar alone; when refreshVar is null it applies to
                // every such row.
                if (!MySetVar.GetReplySaved()) {
                    if(MySetVar == refreshVar){
                        NewCellColor = Color.LightPink;
                    } else if (refreshVar == null) {
                        NewCellColor = Color.LightPink;
                    }
                }
                if (RowIndex < SettingsGrid.RowCount) {
                    DataGridViewCell MyCell = SettingsGrid[1, RowIndex];
                    // Until the first commit in Settings_EndEdit, comingC is true and only the
                    // selection color changes.
                    if (comingC == false) {
                        MyCell.Style.BackColor = NewCellColor;
                    }
                    MyCell.Style.SelectionBackColor = NewCellColor;
                }
            }//end non null MySetVar
        }//end SetBackColor
        private void ClearBackColor(int RowIndex, string strVariable) {
            Color NewCellColor = Color.White;
            // Looked up by name, so rows without a variable still have their cell whitened.
            SettingVar MySetVar = ParentProduct.FindSettingVar(strVariable);
            if (MySetVar != null) {
                MySetVar.SetReplySaved();
                MySetVar.ClearDirty();
            }
            if (RowIndex < SettingsGrid.RowCount) {
                DataGridViewCell MyCell = SettingsGrid[1, RowIndex];
                MyCell.Style.BackColor = NewCellColor;
                MyCell.Style.SelectionBackColor = NewCellColor;
            }
        }//end ClearBackColor

        //-------------------------------------------------------------
        // UseEditCol
        //-------------------------------------------------------------
        public void UseEditCol() {
            if (SettingsGrid != null && SettingsGrid.CurrentCell != null) {
                DataGridViewCell MyCell = SettingsGrid.CurrentCell;
                int MyCol = MyCell.ColumnIndex;
                if (MyCol != 1) {
                    int MyRow = MyCell.RowIndex;
                    SettingsGrid.CurrentCell = SettingsGrid[1, MyRow];
                    SettingsGrid.CurrentCell.Selected = false;
                }
            }
        }//end UseEditCol

        //-------------------------------------------------------------
        // SelectRow
        //-------------------------------------------------------------
        private void SelectRow(bool MySelect) {
            if (SettingsGrid != null && SettingsGrid.CurrentCell != null) {
                SettingsGrid.CurrentCell.Selected = MySelect;
            }
        }//end SelectRow

        //----------------------------------------------------------------
        // BallDetect
        //----------------------------------------------------------------
        private void BallDetect() {
            BallVar MyBallVar = null;
            MonitorVar MyMonitorVar = null;
            string strSelVar = "";
            string strMatch = "";
            string strDisplayValue = "";
            if (BallVarSel > 0) {
                // BallVarSel 3 looks up "B3". Zero or below leaves the match empty, so the label
                // returns to the control color.
                MyBallVar = ParentProduct.FindBallVar("B" + BallVarSel.ToString());
                if (MyBallVar != null) {
                    strSelVar = MyBallVar.GetMonitorSel();
                    strMatch = MyBallVar.GetDataMatch();
                }
                MyMonitorVar = ParentProduct.FindMonitorVar(strSelVar);
                if (MyMonitorVar != null) {
                    strDisplayValue = MyMonitorVar.get_display_value();
                }
            }
            try {
                // Green only when connected and the monitored display value equals a non-empty
                // match string.
                if (ParentProduct.ProductConnected && strMatch.Length > 0 && strDisplayValue == strMatch) {
                    PageLabel.BackColor = Color.LightGreen;
                } else {
                    PageLabel.BackColor = SystemColors.Control;
                }
            } catch {
            }
        }//end Detect Ball

        //-------------------------------------------------------------
        // Gui3SettingsRow
        //-------------------------------------------------------------
        public void Gui3SettingsRow(string strVariable, int StartRow) {
            string strNewVariable = ParentProduct.ExpandAll(strVariable);
            if (StartRow > 0) {
                // StartRow comes in 1-based and goes out 0-based; 0 stays 0. "a,b,c" with StartRow
                // 5 gives RowIndex 4, 5, 6.
                StartRow--;     // StartRow is 1 based
            }
            string[] mySubStringArray = strNewVariable.Split(',');
            foreach (string strSubString in mySubStringArray) {
                // RowIndex is the declaration order used for unsorting, undo and errors.
                AllSettingsList.Add(new SettingsData(strSubString, this, StartRow++));
            }
        }//end Gui3SettingsRow

        public void LogGuiError(string strId) {
            // Every row of the variable is logged; calling twice adds the row twice.
            foreach (SettingsData MyData in AllSettingsList) {
                SettingVar MySetVar = MyData.GetSetVar();
                if (MySetVar != null && MySetVar.Id == strId) {
                    if (GuiErrorList != null) {
                        GuiErrorList.Add(MyData.RowIndex);
                        // Gives one pass of ShowGuiErrors on the next AdjustGui.
                        ReqGuiErrors = 1;
                    }
                }
            }
        }//end LogError

        public void ShowGuiErrors() {
            foreach (int MyErrorRow in GuiErrorList) {
                if (SettingsGrid.RowCount > MyErrorRow && SettingsGrid.ColumnCount > 1) {
                    DataGridViewCell MyCell = SettingsGrid.Rows[MyErrorRow].Cells[1];
                    MyCell.Style.BackColor = Color.LightPink;
                }
            }
        }//end ShowError

        public void ClearGuiErrors() {
            foreach (int MyErrorRow in GuiErrorList) {
                if (SettingsGrid.RowCount > MyErrorRow && SettingsGrid.ColumnCount > 1) {
                    DataGridViewCell MyCell = SettingsGrid.Rows[MyErrorRow].Cells[1];
                    MyCell.Style.BackColor = Color.White;
                }
            }
            GuiErrorList.Clear();
        }//end ClearGuiErrors

        //-------------------------------------------------------------
        // BuildSettingsList()
        //-------------------------------------------------------------
        public void FirstTimeSettingsList() {
            // Builds only while both lists are empty, so a page whose rows are all disabled
            // rebuilds on every call.
            if (SettingsDataList.Count == 0 && SettingsCkDataList.Count == 0) {
                BuildSettingsList();
                ShowTabName();
            }
        }
        public void BuildSettingsList() {
            int PopulatedCount = 0;
            bool scream = true;
            foreach (SettingsData MyData in AllSettingsList) {
                scream = false;
                SettingVar MySetVar = MyData.GetSetVar();
                if (MySetVar != null) {
                    // A row shows when its variable is enabled or its name is empty, which makes a
                    // blank row. A named row without a variable is dropped.
                    scream = MySetVar.get_enabled();
                }
                if(MyData.strVariable.Length == 0) {
                    scream = true;
                }
                if (scream) {
                    // Slots are overwritten in place and the tail is trimmed, so the bound list
                    // object stays the same.
                    if (PopulatedCount < SettingsDataList.Count) {
                        SettingsDataList[PopulatedCount] = MyData;
                    } else {
                        SettingsDataList.Add(MyData);
                    }
                    //----------------------------------------------------
                    // create checkbox version while we have the data
                    //----------------------------------------------------
                    SettingsCkData MyCkData = new SettingsCkData(MyData.strVariable, this, MyData.RowIndex);
                    MyCkData.Function = MyData.Function;
                    // Anything but "0", including empty, is checked.
                    if (MyData.Value == "0") {
                        MyCkData.Selected = false;
                    } else {
                        MyCkData.Selected = true;
                    }
                    MyCkData.Units = MyData.Units;
                    // Both lists get the same rows in the same order.
                    if (PopulatedCount < SettingsCkDataList.Count) {
                        SettingsCkDataList[PopulatedCount] = MyCkData;
                    } else {
                        SettingsCkDataList.Add(MyCkData);
                    }
                    //  adjust indices
                    PopulatedCount++;
                }
            }//end find variables on current page

            //-----------------------------------
            // eliminate extra rows
            //-----------------------------------
            while (SettingsDataList.Count > PopulatedCount) {
                SettingsDataList.RemoveAt(SettingsDataList.Count - 1);
            }
            while (SettingsCkDataList.Count > PopulatedCount) {
                SettingsCkDataList.RemoveAt(SettingsCkDataList.Count - 1);
            }
            CheckForCheckBox();
        }//end BuildSettingsList

        //-------------------------------------------------------------
        // ShowGuiData
        //-------------------------------------------------------------
        public void ShowGuiData() {
            bool ShowGrid = true;
            if (SettingsGrid != null) {
                // Rebuilds when enable states have changed, before values are loaded.
                if (EnableChanged) {
                    EnableChanged = false;
                    BuildSettingsList();
                }
                if(SettingsGrid.DataSource == SettingsDataList) {
                        // Cell types are set first and values second, so GetDisplayData sees the
                        // combo cells.
                        ShowSettingsData();
                        LoadSetList();
                        if (SettingsDataList.Count > 0) {
                            ShowGrid = true;
                        } else {
                            ShowGrid = false;
                        }
                    }//end if Databox inside Settings
                    if(SettingsGrid.DataSource == SettingsCkDataList) {
                        ShowCkData();
                        LoadCkList();
                    if (SettingsCkDataList.Count > 0) {
                        ShowGrid = true;
                    } else {
                        ShowGrid = false;
                    }
                }//end if Cktextbox inside Settings
                //-------------------------------------------------
                // refresh the grid
                //-------------------------------------------------
                if (ShowGrid) {
                    SettingsGrid.Visible = true;
                    if (TopLabel1 != null) {
                        TopLabel1.Text = "";
                        SettingsTopStrip.Visible = false;
                    }
                } else {
                    SettingsGrid.Visible = false;
                    if (TopLabel1 != null) {
                        TopLabel1.Text = GetEnableMessage();
                        SettingsTopStrip.Visible = true;
                    }
                }
                SettingsGrid.Refresh();
                if (GuiErrorList.Count > 0) {
                    // The pink is reapplied over the next two AdjustGui passes.
                    ReqGuiErrors = 2;
                }
            }//end non null SettingsGrid
        }//end ShowGuiData

        public string GetEnableMessage() {
            string strMessage = "";
            foreach (SettingsData MyData in AllSettingsList) {
                SettingVar MySetVar = MyData.GetSetVar();
                if (MySetVar != null) {
                    // The first row that has a variable supplies the message.
                    strMessage = MySetVar.GetEnableMessage();
                    break;
                }
            }
            return strMessage;
        }//end GetEnableMessage

        /// <summary>
        /// Includes rows hidden as disabled.
        /// </summary>
        public bool HasVariable(string strVar) {
            foreach (SettingsData MyData in AllSettingsList) {
                SettingVar MySetVar = MyData.GetSetVar();
                if (MySetVar != null) {
                    if (MySetVar.Id == strVar) {
                        return true;
                    }
                }
            }
            return false;
        }//end HasVariable

        //-------------------------------------------------------------
        // Show Settings Data
        //-------------------------------------------------------------
        private void ShowSettingsData() {
            int MyIndex = 0;
            foreach (SettingsData MyData in SettingsDataList) {
                SettingVar MySetVar = MyData.GetSetVar();
                if (SettingsGrid != null && SettingsGrid.ColumnCount > 1) {
                        CheckForTextBox(MySetVar, MyIndex);
                        CheckForComboBox(MySetVar, MyIndex);
                        CheckForButtonBox(MySetVar, MyIndex);
                        SetBackColor(MySetVar, MyIndex);
                        if (ParentProduct != null && MySetVar != null) {
                            string MyToolTip = ParentProduct.GetHelpText(MySetVar.strHelp);
                            if (MyToolTip.Length > 0) {
                                SettingsGrid[0, MyIndex].ToolTipText = MyToolTip;
                            }
                        }
                }
                MyIndex++;
            }//end foreach MyData

        }//end ShowSettingsData
        
        private void LoadSetList() {
            int MyIndex = 0;
            foreach (SettingsData MyData in SettingsDataList) {
                string MyName = "";
                string MyValue = "";
                string MyUnits = "";
                SettingVar MySetVar = MyData.GetSetVar();
                if (MySetVar != null) {
                    MyName = MySetVar.get_display_name();
                    MyValue = GetDisplayData(MySetVar, MyIndex);
                    MyUnits = MySetVar.get_display_unit();
                }
                // Fields are assigned only when they differ.
                if (MyData.Function != MyName) {
                    MyData.Function = MyName;
                }
                if (MyData.Value != MyValue) {
                    MyData.Value = MyValue;
                }
                if (MyData.Units != MyUnits) {
                    MyData.Units = MyUnits;
                }
                MyIndex++;
            }//end foreach MyData
        }//end LoadSetList

        //-------------------------------------------------------------
        // Show CkData
        //-------------------------------------------------------------
        private void ShowCkData() {
            int MyIndex = 0;
            foreach (SettingsCkData MyData in SettingsCkDataList) {
                SettingVar MySetVar = MyData.GetSetVar();
                SetBackColor(MySetVar, MyIndex);
                if (ParentProduct != null && MySetVar != null) {
                    string MyToolTip = ParentProduct.GetHelpText(MySetVar.strHelp);
                    if (MyToolTip.Length > 0) {
                        SettingsGrid[0, MyIndex].ToolTipText = MyToolTip;
                    }
                }
                MyIndex++;
            }//end foreach MyData
        }//end ShowCkData
        
        private void LoadCkList() {
            int MyIndex = 0;
            foreach (SettingsCkData MyData in SettingsCkDataList) {
                string MyName = "";
                string MyValue = "";
                string MyUnits = "";
                SettingVar MySetVar = MyData.GetSetVar();
                if (MySetVar != null) {
                    MyName = MySetVar.get_display_name();
                    MyValue = MySetVar.get_display_value();
                    MyUnits = MySetVar.get_display_unit();
                }
                if (MyData.Function != MyName) {
                    MyData.Function = MyName;
                }
                string MyTrueFalse = "0";
                if (MyData.Selected) {
                    MyTrueFalse = "1";
                }
                if (MyTrueFalse != MyValue) {
                    // Any value but "0", including empty, checks the box.
                    if (MyValue != "0") {
                        MyData.Selected = true;
                    } else {
                        MyData.Selected = false;
                    }
                }
                if (MyData.Units != MyUnits) {
                    MyData.Units = MyUnits;
                }
                MyIndex++;
            }//end foreach MyData
        }//end LoadCkList
        //-------------------------------------------------------------
        // GetDisplayData
        //-------------------------------------------------------------
        public string GetDisplayData(SettingVar MySetVar, int RowIndex) {
            string strReturn = MySetVar.get_display_value();
            // For a combo cell, the shown text is the item at the raw value. With combo text
            // "Off,On,Auto" and raw 2.7, the cast gives 2 and the cell shows "Auto". A raw value
            // past the last item keeps the display value.
            if (SettingsGrid.RowCount > RowIndex && SettingsGrid.ColumnCount > 1 && MySetVar.get_edit_method() == "C" &&
                    SettingsGrid.Rows[RowIndex].Cells[1].EditType == typeof(DataGridViewComboBoxEditingControl)) {
                DataGridViewComboBoxCell MyComboCell = (DataGridViewComboBoxCell)SettingsGrid.Rows[RowIndex].Cells[1];
                string MyComboText = MySetVar.get_combo_text();
                SetComboItems(MyComboCell, MyComboText);
                int MyComboIndex = (int)MySetVar.get_raw_data();
                string[] MyComboValueArray = MyComboText.Split(',');
                if (MyComboIndex < MyComboValueArray.Length) {
                    strReturn = MyComboValueArray[MyComboIndex];
                }
            }
            return strReturn;
        }//end GetDisplayData

        private void SetComboItems(DataGridViewComboBoxCell MyComboBox, string MyComboText) {
            bool ItemsAreSame = true;
            string[] MyComboValueArray = MyComboText.Split(',');
            // Items are replaced only when the count or text differs. "Off,On" against items Off
            // and On keeps them; "Off,On,Auto" rebinds.
            if (MyComboBox.Items.Count != MyComboValueArray.Length) {
                ItemsAreSame = false;
            }
            if (ItemsAreSame) {
                int i = 0;
                foreach (var item in MyComboBox.Items) {
                    if (item.ToString() != MyComboValueArray[i]) {
                        ItemsAreSame = false;
                        break;
                    }
                    i++;
                }
            }
            if (!ItemsAreSame) {
                MyComboBox.MaxDropDownItems = MyComboValueArray.Length;
                MyComboBox.DataSource = MyComboValueArray;
            }
        }

        public void ImportSettings(List<string> strList) {
            // Needs at least two lines and a first line starting with "Setting", as
            // GetExportSettings writes.
            if (strList != null && strList.Count > 1) {
                if (PageLock) {
                    System.Windows.Forms.MessageBox.Show("Can not import to Read Only tab");
                } else {
                    if (!strList[0].StartsWith("Setting")) {
                        System.Windows.Forms.MessageBox.Show("Import file format is not a Settings tab\nFile format is " + strList[0]);
                    } else {
                        // Whether the values are in English units is read from the import lines.
                        bool IsEnglish = ParentProduct.IsImportEnglish(strList);
                        int index = 0;
                        int DataIndex = 0;
                        foreach (string strLine in strList) {
                            string[] strItems = strLine.Split(',');
                            // Only lines from the "Data" line on are read, and a row needs more
                            // than six fields. The exported ",Speed,,,12,,mph" splits into 7
                            // fields, with the name at 1 and the value at 4.
                            if (strLine.StartsWith("Data")) {
                                DataIndex = index;
                            }
                            if (DataIndex > 0 && strItems.Length > 6) {
                                string strDisplayName = strItems[1];
                                string strData = strItems[4];
                                SaveByFunctionName(strDisplayName, strData, IsEnglish);
                            }
                            index++;
                        }//end foreach
                        SettingsGrid.EndEdit();
                        SettingsGrid.Refresh();
                        ParentProduct.DataChange("", 0, 0);
                        ParentProduct.ShowTimedMessage("Import successful", 20);
                    }
                }
            }
        }//end ParseSettings

        private void SaveByFunctionName(string DisplayName, string DisplayValue, bool isEnglish) {
            double MyDataValue = 0;
            SettingVar MySetVar = null;

            int LangIndex = 0;
            if (isEnglish) {
                LangIndex = 1;
            }
            // An empty name or value is skipped. Every row with the same display name gets the
            // value.
            if (DisplayName.Length > 0 && DisplayValue.Length > 0) {
                if (SettingsGrid.DataSource == SettingsCkDataList) {
                    foreach (SettingsCkData MyData in SettingsCkDataList) {
                        if (MyData.Function.Equals(DisplayName)) {
                            MySetVar = MyData.GetSetVar();
                            if (MySetVar != null) {
                                bool MyState = false;
                                MyDataValue = 0;
                                // Only "1" checks the box.
                                if (DisplayValue == "1") {
                                    MyState = true;
                                    MyDataValue = 1;
                                }
                                if (MyData.Selected != MyState) {
                                    MyData.Selected = MyState;
                                    MySetVar.SaveRawWithLimits(MyDataValue);
                                }
                            }
                        }
                    }
                } else {
                    foreach (SettingsData MyData in SettingsDataList) {
                        if (MyData.Function.Equals(DisplayName)) {
                            MySetVar = MyData.GetSetVar();
                            if (MySetVar != null) {
                                // The value is converted from the file's units and formatted back.
                                // It is stored only when that text differs from what the row
                                // shows.
                                MyDataValue = MySetVar.DisplayStrToRaw(DisplayValue, LangIndex);
                                string strCurrentValue = MySetVar.RawToDisplayStr(MyDataValue);
                                if (MyData.Value != strCurrentValue) {
                                    MyData.Value = strCurrentValue;
                                    MySetVar.SaveRawWithLimits(MyDataValue);
                                }
                            }
                        }
                    }
                }
            }
        }//end SaveByFunctionName

        public string GetExportSettings() {
            string strDataValue = "";

            // Writes "Setting", the tab text, "Units", the language text and "Data", each value on
            // its own line after a comma. It then writes one ",Function,,,Value,,Units" line per
            // row and a closing "Notes". ImportSettings reads the name and value back from fields
            // 1 and 4.
            string strExportData = "Setting\n," + ParentProduct.FindTabText(strSelectedTab) + "\n";
            strExportData += "Units\n," + ParentProduct.GetLanguageText() + "\n";
            strExportData += "Data\n";
            if (SettingsGrid.DataSource == SettingsCkDataList) {
                foreach (SettingsCkData MyData in SettingsCkDataList) {
                    if (MyData.Selected) {
                        strDataValue = "1";
                    } else {
                        strDataValue = "0";
                    }
                    strExportData += "," + MyData.Function;
                    strExportData += ",,," + strDataValue;
                    strExportData += ",," + MyData.Units + "\n";
                }
            } else {
                foreach (SettingsData MyData in SettingsDataList) {
                    strExportData += "," + MyData.Function;
                    strExportData += ",,," + MyData.Value;
                    strExportData += ",," + MyData.Units + "\n";
                }
            }
            strExportData += "Notes\n";
            return strExportData;
        }//end ExportSettings

        public bool ShowNoReplySettings() {
            bool BadCell = false;
            Color MyColor;
            int MyRow = 0;
            // Index of the Value column.
            int firstindex = 1;
            if(SettingsDataList != null){
                FirstTimeSettingsList();
                foreach (SettingsData MyData in SettingsDataList) {
                    SettingVar MyVar = MyData.GetSetVar();
                    if (MyVar != null) {
                        MyColor = Color.White;
                        // Combo rows go grey, unconfirmed rows pink and the rest white. Returns
                        // true when any row is unconfirmed.
                        if (MyVar.get_edit_method() == "C") {
                            MyColor = Color.LightGray;
                        }
                        if (MyVar.GetReplySaved() == false) {
                            MyColor = Color.LightPink;
                            ParentProduct.ShowNoReplyMsg("Tab: " + strSelectedTab + ",  " + MyVar.get_display_name() + ",  " + MyVar.Id + "\n");
                            BadCell = true;
                        }
                        if (SettingsGrid != null && MyRow < SettingsGrid.RowCount && firstindex < SettingsGrid.ColumnCount) {
                            DataGridViewCell MyCell = SettingsGrid[firstindex, MyRow];
                            if (MyCell != null) {
                                MyCell.Style.BackColor = MyColor;
                                MyCell.Style.SelectionBackColor = MyColor;
                            }
                        }
                    }
                    MyRow++;
                }
            }
            return BadCell;
        }//end ShowNoReplySettings

        public int DetectNoReplySettings() {
            // Counts the unconfirmed rows of whichever list the grid shows.
            int ExcludeData = 0;
            if (SettingsDataList != null) {
                FirstTimeSettingsList();
                if (SettingsGrid != null) {
                    if (SettingsGrid.DataSource == SettingsDataList) {
                        foreach (SettingsData MyData in SettingsDataList) {
                            SettingVar MyVar = MyData.GetSetVar();
                            if(MyVar != null){
                                if (MyVar.GetReplySaved() == false) {
                                    ExcludeData++;
                                }
                            }
                        }
                    }
                    if (SettingsGrid.DataSource == SettingsCkDataList) {
                        foreach (SettingsCkData MyData in SettingsCkDataList) {
                            SettingVar MyVar = MyData.GetSetVar();
                            if (MyVar != null) {
                                if (MyVar.GetReplySaved() == false) {
                                    ExcludeData++;
                                }
                            }
                        }
                    }
                }
            }
            return ExcludeData;
        }//end DetectNoReplySettings

        public void UndoSetting() {
            SettingsGrid.ClearSelection();
            List<cUndoData> UndoDataList = (List<cUndoData>)SettingsUndo.UndoLast();
            if (UndoDataList != null) {
                foreach (cUndoData MyData in UndoDataList) {
                    foreach (SettingsData SetData in SettingsDataList) {
                        // Undo entries hold declaration indexes, so they still match after
                        // sorting.
                        if (SetData.RowIndex == MyData.Row) {
                            string MyValue = (string)MyData.OldValue;
                            SetData.SetValue(MyValue);
                            SaveToSettingVar(SetData.strVariable, MyValue);
                            ParentProduct.DataChange(SetData.strVariable, 0, 0);
                        }
                    }
                }
            }
        }

        public void RedoSetting() {
            SettingsGrid.ClearSelection();
            List<cUndoData> UndoDataList = (List<cUndoData>)SettingsUndo.RedoLast();
            if (UndoDataList != null) {
                foreach (cUndoData MyData in UndoDataList) {
                    foreach (SettingsData SetData in SettingsDataList) {
                        if (SetData.RowIndex == MyData.Row) {
                            string MyValue = (string)MyData.NewValue;
                            SetData.SetValue(MyValue);
                            SaveToSettingVar(SetData.strVariable, MyValue);
                            ParentProduct.DataChange(SetData.strVariable, 0, 0);
                        }
                    }
                }
            }
        }

        private void SaveToSettingVar(string strVariable, string strValue) {
            SettingVar MySetVar = ParentProduct.FindSettingVar(strVariable);
            if(MySetVar != null) {
                MySetVar.CopyGuiToSettingVar(strValue);
            }
        }

        public void SetPageFont(Font MyFont, Font TitleFont) {
            if (SettingsGrid != null) {
                SettingsGrid.Font = MyFont;
            }
            PageLabel.Font = TitleFont;
            // The title area is 1.5 times the font height, capped at the split's height: a
            // 20-pixel font gives 30.
            int TitleSplitHeight = TitleFont.Height * 3 / 2;
            if (TitleSplitHeight > TitleSplit.Height) {
                TitleSplitHeight = TitleSplit.Height;
            }
            TitleSplit.SplitterDistance = TitleSplitHeight;
        }
        #endregion

    }//end class PageSettings
}//end namespace 
