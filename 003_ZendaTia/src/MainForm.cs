/*
 * Main window of the program. The constructor queues any .mff paths from the command line, forces
 * the en-US culture, starts the splash thread, builds the controls, creates the MainHub and binds
 * its product list to the grid, then waits up to about two seconds for the splash before showing
 * itself. Most user actions, such as buttons, grid clicks and function keys, do not do the work
 * here: they set request flags or call methods on the hub. Tab handling is replaced by its own
 * walk over grid cells and the three buttons, and the check-box column is painted by hand. WndProc
 * reacts to the single-instance message and to power events, and closing is decided by the hub.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Security.Permissions;
using System.Security;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Resources;
using System.Linq;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using System.Drawing;
using System.Diagnostics;
using System.Media;
using System.Web.Services;
using System.Management;
using System.Xml.Serialization;

namespace ZendaTia
{
    ////////////////////////////////////////////////////////////////////////////////
    public class MainForm : Form
    {
        /// <summary>
        /// Hub that owns the product list and the request flags. It is created in the constructor
        /// after the controls exist, and most handlers check it for null before use.
        /// </summary>
        private MainHub main_hub = null;
        /// <summary>
        /// Set once by RequestFirstHide, so the first hide request is raised only once per run.
        /// </summary>
        public bool FirstHideDone = false;
        [DllImport("user32")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        public FormSplash SplashScreen = null;
        public int SplashTimer;
        /// <summary>
        /// Splash engine that runs on its own thread from the constructor; its Done flag ends the
        /// wait before the form is shown.
        /// </summary>
        public SplashEngine m_SplashEngine;
        /// <summary>
        /// Guards OnFormClosing against re-entry while a close is being decided; it is cleared
        /// again at the end of that handling.
        /// </summary>
        private bool FormClosingActive;
        /// <summary>
        /// Toggled by each click on the View column header, and copied into every product's
        /// Selected. It starts false, so the first header click selects all and the second clears
        /// all.
        /// </summary>
        private bool show_all;

        private IContainer components = null;
        private Button ButtonRefresh;
        public ToolStripStatusLabel toolStripStatusLabel1;
        public ToolStripStatusLabel toolStripStatusLabel2;
        private ToolStripMenuItem ftdiMenuItem;
        private ToolStripMenuItem WebUpgradeMenuItem;
        private ToolStripMenuItem aboutMenuItem;
        private ToolStripMenuItem helpMenuItem;
        private ToolStripMenuItem ViewMenuItem;
        private ToolStripMenuItem FontSizeMenuItem;
        private ToolStripMenuItem LargestTextMenuItem;
        private ToolStripMenuItem LargerTextMenuItem;
        private ToolStripMenuItem MediumTextMenuItem;
        private ToolStripMenuItem SmallerTextMenuItem;
        private ToolStripMenuItem SmallestTextMenuItem;
        private ToolStripMenuItem exitMenuItem;
        private ToolStripMenuItem openMenuItem;
        private ToolStripMenuItem fileMenuItem;
        private Button ButtonApply;
        private Button ButtonMinimize;
        /// <summary>
        /// Static, so it is shared by every MainForm instance; it is created in InitializeComponent
        /// and must exist before DataGridBinding runs.
        /// </summary>
        public static DataGridView dataGridView1;
        private SplitContainer splitContainer1;
        private StatusStrip statusStrip1;
        private MenuStrip menuStrip1;

        /// <summary>
        /// Paths of .mff files found among the command-line arguments, in argument order.
        /// </summary>
        public List<string> mff_arg_List = new List<string>();

        /// <summary>
        /// Static flag so that the CanHub is created only on the first Shift+F1 press of the
        /// process.
        /// </summary>
        public static bool firstInitialize = false;

        //////////////////////////////////////////////////////////////////////
        public MainForm()
        {
            // The first element is the program's own path, so it is scanned along with the real
            // arguments.
            string[] args = System.Environment.GetCommandLineArgs();

            // Support for .mff association
            foreach (string s in args)
            {
                string[] sgmts;
                // Only the text before the first '=' is tested and queued. For example,
                // "job.mff=3" queues "job.mff", while "x=job.mff" queues nothing.
                sgmts = s.Split('=');
                // The test is case-sensitive, so "JOB.MFF" is not queued.
                if (sgmts[0].EndsWith(".mff"))
                {
                    // Queue .mff file
                    mff_arg_List.Add(sgmts[0]);
                }
            }

            // Fix numeric conversion problems on non-English Windows
            System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.CreateSpecificCulture("en-US");
            // Both cultures are set on this thread before the controls and the hub are built, so
            // later parsing and formatting on this thread uses '.' as the decimal separator.
            System.Threading.Thread.CurrentThread.CurrentUICulture = System.Globalization.CultureInfo.CreateSpecificCulture("en-US");

            m_SplashEngine = new SplashEngine();

            //The constructor creates a splash screen thread and then 
            //continues on to create the main form. 
            if (m_SplashEngine != null)
            {
                // The splash thread starts before InitializeComponent, so the splash is up while
                // the form builds.
                m_SplashEngine.StartSplashEngineThread();
            }

            InitializeComponent();

            // Keeps the form hidden until the splash wait below has finished.
            this.Visible = false;
            // Clears the designer placeholder texts from both status labels.
            toolStripStatusLabel1.Text = "";
            toolStripStatusLabel2.Text = "";
            // The hub receives this form and must exist before DataGridBinding, which reads its
            // ProductDirList.
            main_hub = new MainHub(this);
            DataGridBinding();

            if (main_hub != null)
            {
                Icon = main_hub.IxmetorIcon;
                Text = main_hub.ProgramName;
            }

            this.DoubleBuffered = true;
            {
                // Show the form after this timeout
                int time_out = 20;
                // Polls the splash Done flag every 100 ms, at most 20 times. The form is therefore
                // shown after about 2 seconds even if the splash never reports done.
                while (time_out-- > 0)
                {
                    if (m_SplashEngine.Done == true)
                        break;
                    Thread.Sleep(100);
                }

                this.Visible = true;

                // Window is now visible: Need to do the following to get it to the top
                TopMost = true;
                // Switching TopMost on and then off raises the window to the front without keeping
                // it above other windows.
                TopMost = false;
            }            
        }

        //---------------------------------------------------------------------
        // Bind the product list to the grid
        private void DataGridBinding()
        {
            // Columns are generated from the public properties of the bound items. This is where
            // names such as "Selected" and "ProductPn" used below come from.
            dataGridView1.AutoGenerateColumns = true;
            // Mono regenerates the columns when the grid's handle is made, dropping the settings
            // below: make it before binding.
            IntPtr GridHandle = dataGridView1.Handle;
            if (main_hub != null)
            {
                // If the hub is null the grid stays unbound, and each by-name column lookup below
                // finds nothing.
                dataGridView1.DataSource = main_hub.ProductDirList;
            }

            if (dataGridView1.Columns["Selected"] != null)
            {
                // CellClick recognises the toggle column by the header text "View", so changing
                // this text also changes which column toggles.
                dataGridView1.Columns["Selected"].HeaderText = "View";
                dataGridView1.Columns["Selected"].ToolTipText = "Show the selected Products after the View/Hide button is pressed";
                // DisplayIndex only changes the visual order. Column indexes used elsewhere, such
                // as column 0 in painting and tab handling, follow the generated order.
                dataGridView1.Columns["Selected"].DisplayIndex = 0;
            }
            if (dataGridView1.Columns["ProductPn"] != null)
            {
                dataGridView1.Columns["ProductPn"].HeaderText = "Product";
                dataGridView1.Columns["ProductPn"].ToolTipText = "Part Number";
                dataGridView1.Columns["ProductPn"].DisplayIndex = 1;
            }
            if (dataGridView1.Columns["Part_Description"] != null)
            {
                dataGridView1.Columns["Part_Description"].HeaderText = "Description";
                dataGridView1.Columns["Part_Description"].ToolTipText = "Part Description";
                dataGridView1.Columns["Part_Description"].DisplayIndex = 2;
            }
            if (dataGridView1.Columns["ProductSn"] != null)
            {
                dataGridView1.Columns["ProductSn"].HeaderText = "S/N";
                dataGridView1.Columns["ProductSn"].ToolTipText = "Serial Number";
                dataGridView1.Columns["ProductSn"].DisplayIndex = 3;
            }
            if (dataGridView1.Columns["Connect_Status"] != null)
            {
                dataGridView1.Columns["Connect_Status"].HeaderText = "Connection Status";
                dataGridView1.Columns["Connect_Status"].ToolTipText = "USB connection to product";
                dataGridView1.Columns["Connect_Status"].DisplayIndex = 4;
            }

            // Overrides the designer's MultiSelect = false so that SelectRow and SetTabGrid can
            // highlight several cells of one row.
            dataGridView1.MultiSelect = true;
            // Handlers are attached here, and DataGridBinding runs once from the constructor. A
            // second call would attach every handler again, so each event would fire twice.
            dataGridView1.CellClick += new DataGridViewCellEventHandler(dataGridView1_CellClick);
            dataGridView1.Enter += new EventHandler(dataGridView1_Enter);
            dataGridView1.Leave += new EventHandler(dataGridView1_Leave);

            int ColCount = dataGridView1.Columns.Count;
            for (int jj = 0; jj < ColCount; jj++)
            {
                // Every column is read-only, so the check cells never toggle by editing; Selected
                // changes only through the code in CellClick.
                dataGridView1.Columns[jj].ReadOnly = true;
            }
            // The last column by index, not by display order, takes the remaining grid width.
            if (ColCount > 0 && dataGridView1.Columns[ColCount - 1] != null)
            {
                // last column fills the rest of the grid
                dataGridView1.Columns[ColCount - 1].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            }
        }

        //---------------------------------------------------------------------
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            try
            {
                // If re-entrant destroy command
                if (!FormClosingActive)
                {
                    // Set before any hub call, so a close raised again during OkToExit or ShutDown
                    // returns without doing anything.
                    FormClosingActive = true;

                    // If windows is trying to shut down, give opportunity to unload 
                    // before final exit
                    {
                        // The close is cancelled unless a hub ShutDown call returns false. Windows
                        // shutdown and app upgrade go straight to ShutDown, while a normal close
                        // first needs OkToExit to agree.
                        e.Cancel = true;
                        if (e.CloseReason == CloseReason.WindowsShutDown)
                        {
                            e.Cancel = main_hub.ShutDown();
                        }
                        // App upgrade: no ok to exit checking
                        else if (main_hub.AppUpgrade)
                        {
                            e.Cancel = main_hub.ShutDown();
                        }
                        else if (main_hub.OkToExit())
                        {
                            e.Cancel = main_hub.ShutDown();
                        }
                        // The decision in e.Cancel is passed to base.OnClosing, so Closing
                        // subscribers see it.
                        base.OnClosing(e);
                        FormClosingActive = false;
                    }
                }
                
            }
            catch (Exception )
            {
                // Any exception while closing ends the application. Environment.Exit terminates
                // the process with exit code 0.
                Application.Exit();
                Application.ExitThread();
                System.Environment.Exit(0);
                base.OnClosing(e);
                FormClosingActive = false;
            }
        }

        //---------------------------------------------------------------------
        // make window first hide
        public void RequestFirstHide()
        {
            if (FirstHideDone == false)
            {
                FirstHideDone = true;
                // Uses the same hub flag as the Minimize button.
                main_hub.ReqHideConnect = true;
            }
        }

 
        //---------------------------------------------------------------------
        // DataGridView_CellClick
        private void dataGridView1_CellClick(object sender, DataGridViewCellEventArgs e)
        {
	        // Handles three cases. A click on the View header toggles show_all for every product.
	        // A click on a data row in any other column tops that product, selects it and raises
	        // ReqProductTop. A click on a data row in the View column flips only that row's
	        // Selected.
	        if (main_hub != null )
            {
                if (main_hub.ProductDirList != null)
                {
                    // A ColumnIndex of -1 means the row-header area, which is ignored here.
                    if (e.ColumnIndex >= 0 && e.ColumnIndex < dataGridView1.ColumnCount)
                    {
                        // RowIndex -1 is the column header row.
                        if (e.RowIndex == -1 &&
                            dataGridView1.Columns[e.ColumnIndex].HeaderText == "View")
                        {
                            // toggle show_all and select all products
                            show_all = !show_all;
                            foreach (ProductDir Product in main_hub.ProductDirList)
                            {
                                Product.Selected = show_all;
                            }
                        }

                        if (e.RowIndex >= 0 && e.RowIndex < dataGridView1.RowCount && dataGridView1.Columns[e.ColumnIndex].HeaderText != "View")
                        {
                            // click on a product row
                            main_hub.ProductDirList[e.RowIndex].SetTopped(true);
                            // The product is both topped and marked selected before the hub's
                            // ReqProductTop flag is raised.
                            main_hub.ProductDirList[e.RowIndex].Selected = true;
                            main_hub.ReqProductTop = true;
                        }
                    }

                    // The row must be within both the grid's row count and the list count. Each
                    // click flips the flag, so a second click on the same cell undoes the first.
                    if (e.RowIndex >= 0 && e.RowIndex < dataGridView1.RowCount
                        && dataGridView1.Columns[e.ColumnIndex].HeaderText == "View"
                        && e.RowIndex < main_hub.ProductDirList.Count
                        )
                    {
                        // clicked on single product view
                        main_hub.ProductDirList[e.RowIndex].Selected = !main_hub.ProductDirList[e.RowIndex].Selected;
                    }
                }
            }
        }
        //---------------------------------------------------------------------
        // Grid gets the focus
        private void dataGridView1_Enter(object sender, EventArgs e)
        {
            // Entering the grid highlights the current row; dataGridView1_Leave undoes this.
            SelectRow(true);
        }

        //---------------------------------------------------------------------
        // LostFocus
        private void dataGridView1_Leave(object sender, EventArgs e)
        {
            SelectRow(false);
        }

        //-------------------------------------------------------------------
        // Select the current cell, the rest in a row
        private void SelectRow(bool MySelect)
        {
            // Acts only when the current cell is outside column 0. It then sets every cell from
            // column 1 onward in that row and leaves the check cell alone. For example, with 5
            // columns and current cell (2,3), cells 1 to 4 of row 3 change.
            if (dataGridView1.CurrentCell != null)
            {
                DataGridViewCell MyCell;
                MyCell = dataGridView1.CurrentCell;
                if (MyCell.ColumnIndex > 0)
                {
                    int ss = MyCell.RowIndex;
                    for (int jj = 1; jj < dataGridView1.ColumnCount; jj++)
                    {
                        dataGridView1[jj,ss].Selected = MySelect;	// select rest of row
                    }
                }
            }
        }


        //--------------------- Tab Navigation ------------------------------
        // 0 = Dataview, 1 = View/Hide, 2 = Refresh, 3 = Minimize, 0 = DataView ....
        private void NextTabSelect(bool forward)
        {
            // The position comes from which button has focus; anything else, including the grid,
            // counts as 0. The cycle is grid cells, then View/Hide, Refresh, Minimize, and back to
            // the grid.
            int top_sel=0;

            if (ButtonApply.Focused == true)
            {
                top_sel = 1;
            }

            if (ButtonRefresh.Focused == true)
            {
                top_sel = 2;
            }

            if (ButtonMinimize.Focused == true)
            {
                top_sel = 3;
            }

            switch (top_sel)
            {
                // Inside the grid, NextTabCell moves between cells. Focus leaves the grid only
                // when it returns false at either end: forward goes to View/Hide, backward goes to
                // Minimize.
                case 0:
                    // move to next cell
                    if (NextTabCell(forward) == false)
                    {
                        //  DataView complete, move forward
                        if (forward)
                        {
                            top_sel += 1;
                        }
                        else
                        {
                            top_sel = 3;
                        }

                        SetTabSelect(top_sel);
                    }
                    break;
                case 1:
                    if (forward)
                    {
                        top_sel += 1;
                    }
                    else
                    {
                        top_sel = 0;
                        // Shift+Tab from View/Hide lands on the link cell of the last row. For
                        // example, with RowCount 4 it goes to cell (1,3). SetTabSelect(0) then
                        // keeps focus on the grid.
                        SetTabGrid(1, dataGridView1.RowCount - 1);
                    }
                    SetTabSelect(top_sel);
                    break;
                case 2:
                    if (forward)
                    {
                        top_sel += 1;
                    }
                    else
                    {
                        top_sel -= 1;
                    }
                    SetTabSelect(top_sel);
                    break;
                case 3:
                    if (forward)
                    {
                        top_sel = 0;
                        // Tab from Minimize wraps to the check cell of row 0.
                        SetTabGrid(0, 0);
                    }
                    else
                    {
                        top_sel -= 1;
                    }
                    SetTabSelect(top_sel);
                    break;

                default:
                    top_sel = 0;

                    break;
            }



        }
        //--------------------- SetTabSelect --------------
        // 0 = Dataview, 1 = View/Hide, 2 = Refresh, 3 = Minimize, 0 = DataView ....
        private void SetTabSelect(int TopSel)
        {
            // Case 0 only focuses the grid and keeps whatever SetTabGrid selected. The button
            // cases clear the grid's highlight first, so no row stays highlighted while a button
            // has focus.
            switch (TopSel)
            {
                case 0:
                    // move to data grid
                    dataGridView1.Focus();
                    break;
                case 1:
                    ClearGrid();
                    ButtonApply.Select();
                    break;
                case 2:
                    ClearGrid();
                    ButtonRefresh.Select();
                    break;
                case 3:
                    ClearGrid();
                    ButtonMinimize.Select();
                    break;
                default:

                    break;
            }

        }

        //--------------------- SetTabGrid --------------
        private void SetTabGrid(int col,int row)
        {
            // Focusing first can fire Enter, and through it SelectRow(true) on the old current
            // cell. ClearGrid runs afterwards and wipes that highlight before the new cell is set.
            dataGridView1.Focus();
            ClearGrid();
            // Out-of-range targets, such as row 0 in an empty grid, leave the grid focused and
            // cleared with its current cell unchanged.
            if (col >= 0 && row >= 0 && col < dataGridView1.ColumnCount && row < dataGridView1.RowCount)
            {
                dataGridView1.CurrentCell = dataGridView1[col, row];
                dataGridView1.CurrentCell.Selected = true;
                // A link target highlights columns 1 onward of the row; a column-0 target
                // highlights only the check cell.
                if (col > 0)
                {
                    // highlite the link but not the check cell
                    for (int jj = 1; jj < dataGridView1.ColumnCount; jj++)
                    {
                        dataGridView1[jj, row].Selected = true;
                    }
                }
            }
        }



        //--------------- NextTabCell ------------------
        // return true if a next link is available
        private bool NextTabCell(bool forward)
        {
            // Each row has two stops, the check cell in column 0 and the link in columns 1 onward.
            // Forward goes from check to link in the same row, then from link to the next row's
            // check. Backward goes from link to the same row's check, then from check to the
            // previous row's link.
            if (dataGridView1.CurrentCell != null)
            {
                int row = dataGridView1.CurrentCell.RowIndex;
                int col = dataGridView1.CurrentCell.ColumnIndex;

                if (forward)
                {
                    if (col == 0)
                    {
                        // on a link column, move to link
                        SetTabGrid(1, row);
                        return (true);
                    }

                    row += 1;	// move to next row
                    // With 3 rows and the current cell (1,2), row becomes 3 and fails this test,
                    // so the method returns false and focus leaves the grid.
                    if (row < dataGridView1.RowCount)
                    {
                        SetTabGrid(0, row);
                        return (true);
                    }
                }
                else
                {
                    //backwards, check cell is the first cell across, handle the other colums
                    if (col == 0)
                    {
                        row -= 1;	// move to previous row
                        if (row >= 0)
                        {
                            SetTabGrid(1, row);
                            return (true);
                        }
                    }
                    else
                    {
                        // Backward from any column above 0 goes to the check cell of the same row.
                        SetTabGrid(0, row);
                        return (true);
                    }
                }
            }

            // Also reached when there is no current cell, so tabbing then leaves the grid at once.
            return (false);
        }

        //--------------------- ClearGrid ------------------------------
        private void ClearGrid()
        {
            // Deselects every cell, visiting rows × columns cells.
            for (int jj = 0; jj < dataGridView1.RowCount; jj++)
            {
                for (int ii = 0; ii < dataGridView1.ColumnCount; ii++)
                {
                    dataGridView1[ii,jj].Selected = false;
                }
            }
        }

        //--------------------- APPLY ------------------------------
        private void ButtonApplyClick(object sender, EventArgs e)
        {
            // Only raises the hub's show request; nothing is shown or hidden here.
            if (main_hub != null)
                main_hub.ReqProductShow = true;
        }


        //--------------------- Refresh ------------------------------
        private void ButtonRefreshClick(object sender, EventArgs e)
        {
            if (main_hub != null)
                main_hub.ReqDirRefresh = true;
        }

        //--------------------- Minimize ------------------------------
        private void ButtonMinimizeClick(object sender, EventArgs e)
        {
            // Raises the hub's hide request; there is no null check here, unlike the other button
            // handlers.
            main_hub.ReqHideConnect = true;
        }

        //--------------------- Open ------------------------------
        private void OpenMenuItemClick(object sender, EventArgs e)
        {
            // The value returned by UserFileOpen replaces LastHubPath, so the next Open starts
            // from it.
            if (main_hub != null)
                main_hub.LastHubPath = main_hub.UserFileOpen("", main_hub.LastHubPath);
        }

        //--------------------- Exit ------------------------------
        private void ExitMenuItemClick(object sender, EventArgs e)
        {
            // Goes through OnFormClosing, so the hub can still cancel the exit.
            Close();
        }

        //-------------------------------------------------------------------------------

        private void LargestTextMenuItem_Click(object sender, EventArgs e)
        {
            // Each size item only forwards its size to the hub. The menu check marks are set
            // separately through SetMenuFontSizeSelected.
            main_hub.SetFontSize(
                Enums.text_sizes.TEXT_SIZE_LARGEST);
        }

        private void LargerTextMenuItem_Click(object sender, EventArgs e)
        {
            main_hub.SetFontSize(
                Enums.text_sizes.TEXT_SIZE_LARGER);
        }

        private void MediumTextMenuItem_Click(object sender, EventArgs e)
        {
            main_hub.SetFontSize(
                Enums.text_sizes.TEXT_SIZE_MEDIUM);
        }

        private void SmallerTextMenuItem_Click(object sender, EventArgs e)
        {
            main_hub.SetFontSize(
                Enums.text_sizes.TEXT_SIZE_SMALLER);
        }

        private void SmallestTextMenuItem_Click(object sender, EventArgs e)
        {
            main_hub.SetFontSize(
                Enums.text_sizes.TEXT_SIZE_SMALLEST);
        }

        public void SetMenuFontSizeSelected(Enums.text_sizes SizeSel)
        {
            // All five marks are cleared first so exactly one ends up checked; any other enum
            // value falls back to Medium.
            LargestTextMenuItem.Checked = false;
            LargerTextMenuItem.Checked = false;
            MediumTextMenuItem.Checked = false;
            SmallerTextMenuItem.Checked = false;
            SmallestTextMenuItem.Checked = false;


            switch (SizeSel)
            {
                case Enums.text_sizes.TEXT_SIZE_LARGEST:
                    LargestTextMenuItem.Checked = true;
                    break;
                case Enums.text_sizes.TEXT_SIZE_LARGER:
                    LargerTextMenuItem.Checked = true;
                    break;
                case Enums.text_sizes.TEXT_SIZE_MEDIUM:
                    MediumTextMenuItem.Checked = true;
                    break;
                case Enums.text_sizes.TEXT_SIZE_SMALLER:
                    SmallerTextMenuItem.Checked = true;
                    break;
                case Enums.text_sizes.TEXT_SIZE_SMALLEST:
                    SmallestTextMenuItem.Checked = true;
                    break;
                default:
                    MediumTextMenuItem.Checked = true;
                    break;
            }
        }
        public void SetPageFont(Font MyFont)
        {
            // The same Font object is applied to the grid, the three buttons, the menu and both
            // status labels; other controls keep their own fonts.
            dataGridView1.Font = MyFont;
            ButtonApply.Font = MyFont;
            ButtonRefresh.Font = MyFont;
            ButtonMinimize.Font = MyFont;
            menuStrip1.Font = MyFont;
            toolStripStatusLabel1.Font = MyFont;
            toolStripStatusLabel2.Font = MyFont;
        }

        //--------------------- ftdi ------------------------------
        private void ftdiMenuItemClick(object sender, EventArgs e)
        {
            LaunchFtdi();
        }

        //-------------------------------------------------------------------------------
        // Start the FTDI driver installer
        public void LaunchFtdi()
        {
            Process proc_ftdi = new Process();
            // The installer is expected in the program's startup folder, joined with a backslash.
            proc_ftdi.StartInfo.FileName = Application.StartupPath + "\\CDM v2.12.00 WHQL Certified.exe";
            try
            {
                // A failed start, such as a missing file, is reported in an error box instead of
                // being thrown.
                proc_ftdi.Start();
            }
            catch (Exception Fex)
            {
                string msg = "Error Starting FTDI driver install." + "\n" + Fex.Message;
                MessageBox.Show(msg, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }



        //--------------------- Upgrade ------------------------------
        private void WebUpgradeMenuItemClick(object sender, EventArgs e)
        {
            // Forwards both flags as true to the hub's download routine.
            if (main_hub != null)
                main_hub.WebDownload(true, true);

        }

        //-------------------------------------------------------
        // strRight
        //-------------------------------------------------------
        private string strRight(String strLine)
        {
            string ss = "";
            // Returns the text between the first and second '='. For example, "rate=9600" gives
            // "9600", "a=b=c" gives "b", and a line with no '=' gives "".
            string[] svar = strLine.Split(new Char[] { '=' });

            if (svar.Length >= 2)
            {
                ss = svar[1];
            }
            return (ss);
        }

        //-------------------------------------------------------
        // ByteToString
        //-------------------------------------------------------
        private string ByteToString(byte[] bytes)
        {
            string MyString = "";
            // Each byte becomes the char with the same code 0 to 255, so {72, 105} gives "Hi" and
            // an empty array gives "". Each step builds a new string.
            foreach (byte Mb in bytes)
            {
                MyString = MyString + (char)Mb;
            }

            return (MyString);
        }
        //------------------------- About ------------------------------
        private void AboutMenuItemClick(object sender, EventArgs e)
        {
            AboutBox1 my_about = new AboutBox1(main_hub);
            my_about.ClearProdDetails();
            // Shown modally. A form shown with ShowDialog is not disposed on close, so it is
            // disposed on the next line.
            my_about.ShowDialog();
            my_about.Dispose();
        }

		
        //---------------------------------------------------------------------
        // DataGridView_CellPainting
        private void dataGridView1_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            // Only data cells in column 0 are painted here; the header row (-1) keeps default
            // painting.
            if (e.RowIndex >= 0 && e.ColumnIndex == 0)  // check box column
            {
                // Passed as DisplayOn, so the box is always drawn in these cells.
                bool SuppressSN = true;
                bool MySelected = dataGridView1[e.ColumnIndex, e.RowIndex].Selected;
                // A null value paints as unchecked; any other value is cast to bool.
                bool MyChecked = (e.Value != null) && ((bool)e.Value);
                DrawCheckBox(e, SuppressSN, MyChecked, MySelected);
            }
        }

        //----------------------------------------------------------------
        //
        public void DrawCheckBox(DataGridViewCellPaintingEventArgs e, bool DisplayOn, bool CheckMarkOn, bool Selected )
        {
            // A gray fore color marks the cell as disabled, which gives a lighter fill and border
            // below.
            bool Disabled = (e.CellStyle.ForeColor == Color.Gray);
            Brush MyText = new SolidBrush(Color.Green);
            Brush MyCheck = new SolidBrush(Color.White);
            Color MyCheckColor;
            if (Disabled)
            {
                MyCheckColor = Color.FromArgb(230, 230, 230);
            }
            else
            {
                MyCheckColor = Color.White;
            }
            Brush MyBrush = new SolidBrush(MyCheckColor);

            Color MyPenColor;
            if (Disabled)
            {
                MyPenColor = Color.FromArgb(200, 200, 200);
            }
            else
            {

                MyPenColor = Color.Gray;
            }
            Pen MyPen = new Pen(MyPenColor, 2);
            Pen MyPenCheck = new Pen(MyCheck);
            Color BackColor;
            // A selected check cell gets the system highlight color as background.
            if (Selected)
            {
                BackColor = SystemColors.Highlight;
            }
            else
            {
                BackColor = e.CellStyle.BackColor; ;
            }
            Brush BackBrush = new SolidBrush(BackColor);


            int Xs = e.CellBounds.X + e.CellBounds.Width / 2;
            // The centre point is moved up one pixel from the true vertical middle.
            int Ys = e.CellBounds.Y - 1 + e.CellBounds.Height / 2;
            e.Graphics.FillRectangle(BackBrush, e.CellBounds);

            // draw a box around
            e.Graphics.DrawLine(MyPenCheck, e.CellBounds.Left, e.CellBounds.Bottom - 1, e.CellBounds.Right - 1, e.CellBounds.Bottom - 1);
            // Together with the bottom line, these white lines on the right and bottom edges
            // separate the cell from its neighbours.
            e.Graphics.DrawLine(MyPenCheck, e.CellBounds.Right - 1, e.CellBounds.Top, e.CellBounds.Right - 1, e.CellBounds.Bottom);


            if (DisplayOn)
            {
                // The box is half the cell height and centred. For example, a 24 px cell gives a
                // 12 px box.
                int BoxSize = e.CellBounds.Height / 2;
                // draw the box center in the cell
                Rectangle MyBox = new Rectangle(Xs - BoxSize / 2, Ys - BoxSize / 2, BoxSize, BoxSize);
                e.Graphics.FillRectangle(MyBrush, MyBox);
                e.Graphics.DrawRectangle(MyPen, MyBox);

                if (CheckMarkOn)
                {
                    // The pen width is a sixth of the box with a minimum of 2, so a 12 px box gets
                    // 2 px.
                    int PenSize = BoxSize / 6;
                    if (PenSize < 2) { PenSize = 2; }
                    Pen MyCheckMark = new Pen(Color.Black, PenSize);
                    // Shrinks the box by a quarter on each side, so 12 px becomes 6 px. The tick
                    // then runs from (X, Y+3) to (X+2, Y+6) to (X+6, Y).
                    MyBox.Inflate(-BoxSize / 4, -BoxSize / 4);
                    int Wid = MyBox.Height;
                    int X1 = MyBox.X;
                    int Y1 = MyBox.Y + Wid / 2;
                    int Xm = MyBox.X + Wid / 3;
                    int Ym = MyBox.Y + Wid;
                    int X2 = MyBox.X + Wid;
                    int Y2 = MyBox.Y;
                    e.Graphics.DrawLine(MyCheckMark, X1, Y1, Xm, Ym);
                    e.Graphics.DrawLine(MyCheckMark, Xm, Ym, X2, Y2);
                    MyCheckMark.Dispose();
                }
            }

            // Every brush and pen is created on each paint call, so each is disposed here.
            MyText.Dispose();
            MyCheck.Dispose();
            MyBrush.Dispose();
            MyPen.Dispose();
            MyPenCheck.Dispose();
            BackBrush.Dispose();
            // Marks the paint as done, so the grid does not draw its own contents over this cell.
            e.Handled = true;
        }


        //----------------------------------------------------------
        // Show the screen size
        private void ShowScreenSize()
        {
            // Get screen size
            string Mydata = "";
            int ii = 1;
            //Search in this scope for the object "WmiMonitorBasicDisplayParams"
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("\\root\\wmi", "SELECT * FROM WmiMonitorBasicDisplayParams");

            foreach (ManagementObject queryObj in searcher.Get())
            {
                
                // The boxed value is unboxed as byte, and dividing by 2.54 converts centimetres to
                // inches. For example, 52 gives 20.47.
                double Disp_Size = (byte)queryObj["MaxHorizontalImageSize"] / 2.54;
                double Disp_Size2 = (byte)queryObj["MaxVerticalImageSize"] / 2.54;

                // Screens are numbered from 1 in query order. If the query finds no monitors, the
                // message box is empty.
                Mydata = Mydata + "Screen " + ii.ToString() + " size is " + Disp_Size.ToString("F2") + " by " + Disp_Size2.ToString("F2") + "\n";
                ii++;
            }

            MessageBox.Show(Mydata);

        }


        //-------------------------------------------------------
        // Scroll through buttons with Tab, function keys run hub commands
        //
		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // No key is handled here without a hub; all keys then go to the default processing.
            if (main_hub != null)
            {                
                // Shift+F1 builds the CanHub only on its first press in the process and then calls
                // EnablePcan on every press. It does not return true, so the key also goes on to
                // default processing.
                if (keyData == (Keys.F1 | Keys.Shift))
                {
                    if (firstInitialize == false)
                    {
                        main_hub.can_hub = new CanHub(main_hub);
                        firstInitialize = true;
                    }
                    main_hub.EnablePcan();
                }

				if (keyData == Keys.F7) 
				{				
					main_hub.ReqDAQ = true;
                    return (true);
                }

                if (keyData == Keys.F8)
				{
					main_hub.LaunchIxmetorReview(); 
                    return (true);
                }
				
				// Shift+F9 to Shift+F12 each call one hub tool and consume the key.
				if ( keyData == (Keys.F9 | Keys.Shift))
                {
                    main_hub.ShowReportBox("");
                    return (true);
                }
                if ( keyData == (Keys.F10 | Keys.Shift) )
                {
                   main_hub.ShowLogFile();
                    return (true);
                }
                if ( keyData == (Keys.F11 | Keys.Shift))
                {
                    main_hub.KillMonitor();
                    return (true);
                }
                if ( keyData == (Keys.F12 | Keys.Shift))
                {
                    main_hub.StartExplorer();
                    return (true);
                }

                //-------------------------------------
                if ( keyData.Equals(Keys.Tab | Keys.Shift) )
                {
                    // Tab and Shift+Tab are consumed here, so focus follows NextTabSelect instead
                    // of the controls' TabIndex order.
                    NextTabSelect(false);
                    return (true);
                } 
                if ( keyData.Equals(Keys.Tab) )
                {
                    NextTabSelect(true);
                    return (true);
                }
                if ( keyData.Equals(Keys.Enter) || keyData.Equals(Keys.Space) )
                {
                    // Enter or Space on a link cell of the focused grid tops that row's product
                    // like a click. On the check column the key falls through to default
                    // processing.
                    if (dataGridView1.Focused && dataGridView1.CurrentCell != null
                            && dataGridView1.CurrentCell.ColumnIndex != 0)
                    {
                        main_hub.ProductDirList[dataGridView1.CurrentCell.RowIndex].SetTopped(true);
                        main_hub.ReqProductTop = true;
                        return (true);
                    }
                }
            }
			
            return base.ProcessCmdKey(ref msg, keyData);
        }
		
        //-------------------------------------------------------
        // Handle the message that other launches of this app sends to WndProc
        //
        protected override void WndProc(ref Message message)
        {
            // Sent by a later launch of the program. The window is restored from minimized, made
            // visible and raised with the TopMost toggle.
            if (message.Msg == SingleInstance.WM_SHOWFIRSTINSTANCE)
            {
                // Need to do the following to get the window to the top
                TopMost = true;
                this.WindowState = FormWindowState.Normal;
                this.Visible = true;
                TopMost = false;
                // The later launch's .mff paths come through its arguments file (MainHub's
                // FileWatcher), not this instance's own command line.
			}

            // WM_POWERBROADCAST
            if ((message.Msg == 536))
            {
                // The power event code is carried in WParam. SleepTimer stays 1 from the suspend
                // notice until a resume event (0x0007 or 0x0012) sets it back to 0.
                int pc_power = message.WParam.ToInt32();
                
                if (pc_power == 0x0004 && main_hub != null) //PBT_APMSUSPEND
                    main_hub.SleepTimer = 1;    // test_result will equal 1 if sleeping at start

                if ((pc_power == 0x0007 || pc_power == 0x0012) && main_hub != null) //PBT_APMRESUMESUSPEND, PBT_APMRESUMEAUTOMATIC
                    main_hub.SleepTimer = 0;    // test_result will equal 0 if woke some time next second
           }                                
			
            // Every message, including those handled above, still reaches the default window
            // procedure.
            base.WndProc(ref message);
        }

 

        //--------------------- Panel2Paint ----------------------------------
        private void Panel2Paint(object sender, PaintEventArgs e)
        {
        }

        //---------------------------------------------------------------------
        protected override void Dispose(bool disposing)
        {
            // Only the designer components container is disposed here; InitializeComponent never
            // assigns it, so it stays null.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        //---------------------------------------------------------------------
        private void InitializeComponent()
        {
            this.menuStrip1 = new MenuStrip();
            this.fileMenuItem = new ToolStripMenuItem();
            this.openMenuItem = new ToolStripMenuItem();
            this.exitMenuItem = new ToolStripMenuItem();
            this.ViewMenuItem = new ToolStripMenuItem();
            this.FontSizeMenuItem = new ToolStripMenuItem();
            this.LargestTextMenuItem = new ToolStripMenuItem();
            this.LargerTextMenuItem = new ToolStripMenuItem();
            this.MediumTextMenuItem = new ToolStripMenuItem();
            this.SmallerTextMenuItem = new ToolStripMenuItem();
            this.SmallestTextMenuItem = new ToolStripMenuItem();
            this.helpMenuItem = new ToolStripMenuItem();
            this.ftdiMenuItem = new ToolStripMenuItem();
            this.WebUpgradeMenuItem = new ToolStripMenuItem();
            this.aboutMenuItem = new ToolStripMenuItem();
            this.statusStrip1 = new StatusStrip();
            this.toolStripStatusLabel1 = new ToolStripStatusLabel();
            this.toolStripStatusLabel2 = new ToolStripStatusLabel();
            this.splitContainer1 = new SplitContainer();
            dataGridView1 = new DataGridView();
            this.ButtonRefresh = new Button();
            this.ButtonMinimize = new Button();
            this.ButtonApply = new Button();
            this.menuStrip1.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            ((ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            ((ISupportInitialize)(dataGridView1)).BeginInit();
            this.SuspendLayout();
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new ToolStripItem[] {
            this.fileMenuItem,
            this.ViewMenuItem,
            this.helpMenuItem});
            this.menuStrip1.Location = new Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new Size(1000, 24);
            this.menuStrip1.TabIndex = 2;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // fileMenuItem
            // 
            this.fileMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
            this.openMenuItem,
            this.exitMenuItem});
            this.fileMenuItem.Name = "fileMenuItem";
            this.fileMenuItem.Size = new Size(37, 20);
            this.fileMenuItem.Text = "&File";
            // 
            // openMenuItem
            // 
            this.openMenuItem.Name = "openMenuItem";
            this.openMenuItem.Size = new Size(103, 22);
            this.openMenuItem.Text = "&Open";
            this.openMenuItem.Click += new EventHandler(this.OpenMenuItemClick);
            // 
            // exitMenuItem
            // 
            this.exitMenuItem.Name = "exitMenuItem";
            this.exitMenuItem.Size = new Size(103, 22);
            this.exitMenuItem.Text = "E&xit";
            this.exitMenuItem.Click += new EventHandler(this.ExitMenuItemClick);
            // 
            // ViewMenuItem
            // 
            this.ViewMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
            this.FontSizeMenuItem});
            this.ViewMenuItem.Name = "ViewMenuItem";
            this.ViewMenuItem.Size = new Size(44, 20);
            this.ViewMenuItem.Text = "&View";
            // 
            // FontSizeMenuItem
            // 
            this.FontSizeMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
            this.LargestTextMenuItem,
            this.LargerTextMenuItem,
            this.MediumTextMenuItem,
            this.SmallerTextMenuItem,
            this.SmallestTextMenuItem});
            this.FontSizeMenuItem.Name = "FontSizeMenuItem";
            this.FontSizeMenuItem.Size = new Size(118, 22);
            this.FontSizeMenuItem.Text = "&Text Size";
            // 
            // LargestTextMenuItem
            // 
            this.LargestTextMenuItem.Name = "LargestTextMenuItem";
            this.LargestTextMenuItem.Size = new Size(119, 22);
            this.LargestTextMenuItem.Text = "Largest";
            this.LargestTextMenuItem.Click += new EventHandler(this.LargestTextMenuItem_Click);
            // 
            // LargerTextMenuItem
            // 
            this.LargerTextMenuItem.Name = "LargerTextMenuItem";
            this.LargerTextMenuItem.Size = new Size(119, 22);
            this.LargerTextMenuItem.Text = "Larger";
            this.LargerTextMenuItem.Click += new EventHandler(this.LargerTextMenuItem_Click);
            // 
            // MediumTextMenuItem
            // 
            this.MediumTextMenuItem.Name = "MediumTextMenuItem";
            this.MediumTextMenuItem.Size = new Size(119, 22);
            this.MediumTextMenuItem.Text = "Medium";
            this.MediumTextMenuItem.Click += new EventHandler(this.MediumTextMenuItem_Click);
            // 
            // SmallerTextMenuItem
            // 
            this.SmallerTextMenuItem.Name = "SmallerTextMenuItem";
            this.SmallerTextMenuItem.Size = new Size(119, 22);
            this.SmallerTextMenuItem.Text = "Smaller";
            this.SmallerTextMenuItem.Click += new EventHandler(this.SmallerTextMenuItem_Click);
            // 
            // SmallestTextMenuItem
            // 
            this.SmallestTextMenuItem.Name = "SmallestTextMenuItem";
            this.SmallestTextMenuItem.Size = new Size(119, 22);
            this.SmallestTextMenuItem.Text = "Smallest";
            this.SmallestTextMenuItem.Click += new EventHandler(this.SmallestTextMenuItem_Click);
            // 
            // helpMenuItem
            // 
            this.helpMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
            this.ftdiMenuItem,
            this.WebUpgradeMenuItem,
            this.aboutMenuItem});
            this.helpMenuItem.Name = "helpMenuItem";
            this.helpMenuItem.Size = new Size(44, 20);
            this.helpMenuItem.Text = "&Help";
            // 
            // ftdiMenuItem
            // 
            this.ftdiMenuItem.Name = "ftdiMenuItem";
            this.ftdiMenuItem.Size = new Size(180, 22);
            this.ftdiMenuItem.Text = "&FTDI Driver Install";
            this.ftdiMenuItem.Click += new EventHandler(this.ftdiMenuItemClick);
            // 
            // WebUpgradeMenuItem
            // 
            this.WebUpgradeMenuItem.Name = "WebUpgradeMenuItem";
            this.WebUpgradeMenuItem.Size = new Size(180, 22);
            this.WebUpgradeMenuItem.Text = "&Check for Updates...";
            this.WebUpgradeMenuItem.Click += new EventHandler(this.WebUpgradeMenuItemClick);
            // 
            // aboutMenuItem
            // 
            this.aboutMenuItem.Name = "aboutMenuItem";
            this.aboutMenuItem.Size = new Size(180, 22);
            this.aboutMenuItem.Text = "&About";
            this.aboutMenuItem.Click += new EventHandler(this.AboutMenuItemClick);
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new ToolStripItem[] {
            this.toolStripStatusLabel1,
            this.toolStripStatusLabel2});
            this.statusStrip1.Location = new Point(0, 428);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new Size(1000, 22);
            this.statusStrip1.TabIndex = 1;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // toolStripStatusLabel1
            // 
            this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            this.toolStripStatusLabel1.Size = new Size(118, 17);
            this.toolStripStatusLabel1.Text = "toolStripStatusLabel1";
            // 
            // toolStripStatusLabel2
            // 
            this.toolStripStatusLabel2.Name = "toolStripStatusLabel2";
            this.toolStripStatusLabel2.Size = new Size(867, 17);
            this.toolStripStatusLabel2.Spring = true;
            this.toolStripStatusLabel2.Text = "toolStripStatusLabel2";
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = DockStyle.Fill;
            this.splitContainer1.FixedPanel = FixedPanel.Panel2;
            this.splitContainer1.Location = new Point(0, 24);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = Orientation.Horizontal;
            this.splitContainer1.Panel1.Controls.Add(dataGridView1);
            this.splitContainer1.Panel2.Controls.Add(this.ButtonRefresh);
            this.splitContainer1.Panel2.Controls.Add(this.ButtonMinimize);
            this.splitContainer1.Panel2.Controls.Add(this.ButtonApply);
            this.splitContainer1.Panel2.Paint += new PaintEventHandler(this.Panel2Paint);
            this.splitContainer1.Size = new Size(1000, 404);
            this.splitContainer1.SplitterDistance = 325;
            this.splitContainer1.TabIndex = 0;
            // 
            // dataGridView1
            // 
            dataGridView1.AllowUserToAddRows = false;
            dataGridView1.AllowUserToDeleteRows = false;
            dataGridView1.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;
            dataGridView1.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;
            dataGridView1.BackgroundColor = Color.White;
            dataGridView1.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dataGridView1.Dock = DockStyle.Fill;
            dataGridView1.GridColor = Color.White;
            dataGridView1.ImeMode = ImeMode.NoControl;
            dataGridView1.Location = new Point(0, 0);
            dataGridView1.MultiSelect = false;
            dataGridView1.Name = "dataGridView1";
            dataGridView1.RowHeadersVisible = false;
            dataGridView1.RowTemplate.Height = 23;
            dataGridView1.SelectionMode = DataGridViewSelectionMode.CellSelect;
            dataGridView1.Size = new Size(1000, 325);
            dataGridView1.CellPainting += new DataGridViewCellPaintingEventHandler(this.dataGridView1_CellPainting);
            // 
            // ButtonRefresh
            // 
            this.ButtonRefresh.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
            this.ButtonRefresh.Location = new Point(340, 21);
            this.ButtonRefresh.Name = "ButtonRefresh";
            this.ButtonRefresh.Size = new Size(200, 50);
            this.ButtonRefresh.TabIndex = 0;
            this.ButtonRefresh.Text = "Refresh";
            this.ButtonRefresh.UseVisualStyleBackColor = true;
            this.ButtonRefresh.Click += new EventHandler(this.ButtonRefreshClick);
            // 
            // ButtonMinimize
            // 
            this.ButtonMinimize.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
            this.ButtonMinimize.Location = new Point(610, 21);
            this.ButtonMinimize.Name = "ButtonMinimize";
            this.ButtonMinimize.Size = new Size(200, 50);
            this.ButtonMinimize.TabIndex = 1;
            this.ButtonMinimize.Text = "Minimize";
            this.ButtonMinimize.UseVisualStyleBackColor = true;
            this.ButtonMinimize.Click += new EventHandler(this.ButtonMinimizeClick);
            // 
            // ButtonApply
            // 
            this.ButtonApply.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
            this.ButtonApply.Location = new Point(70, 21);
            this.ButtonApply.Name = "ButtonApply";
            this.ButtonApply.Size = new Size(200, 50);
            this.ButtonApply.TabIndex = 2;
            this.ButtonApply.Text = "View/Hide";
            this.ButtonApply.UseVisualStyleBackColor = true;
            this.ButtonApply.Click += new EventHandler(this.ButtonApplyClick);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(1000, 450);
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.menuStrip1);
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "MainForm";
            this.Text = "ZendaTia";
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            ((ISupportInitialize)(dataGridView1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
