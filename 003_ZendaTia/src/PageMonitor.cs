using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.ComponentModel;
using System.Collections.Generic;
using System.IO;

namespace ZendaTia
{
    public class PageMonitor : Panel
    {
        // class data
        private string MonFilePath = "";
        private string MonFileName = "";
        private string MonFileHeader = "";

        // class objects
        public ProductForm ParentProduct;
        public SplitBar MonSplit;
        public DataGridView MonSelGrid;
        public ToolTip MonToolTip;
        public DataGridView MonDataGrid;
        public BindingList<MonSelectGui> MonSelectList;
        public BindingList<MonDataGui> MonDataList;

        // other data
        public bool MonSelChanged;
        private int SortedSelect; // 0 = orig, 1 = inc, 2 = dec
        private int SortedData; // 0 = orig, 1 = inc, 2 = dec
        private int LastPosY; // state for tool tips
        private int MonFileLimit; // count to restrict usage of monitor csv files

        // constructor
        public PageMonitor(ProductForm MyProduct)
        {
            // remember the params
            ParentProduct = MyProduct;

            // location for clicks to go through to ProductPanel
            this.Dock = DockStyle.Fill;
            this.DoubleBuffered = true;
            this.BorderStyle = BorderStyle.None;

            // Create the split bars for the monitor
            MonSplit = new SplitBar();
            ParentProduct.SplitBarList.Add(MonSplit);
            MonSplit.Horizonal = true;
            this.Controls.Add(MonSplit);
            MonSplit.Dock = DockStyle.Fill;
            MonSplit.Location = new Point(0, 61);
            MonSplit.Name = "MonSplit";
            MonSplit.Size = new Size(735, 298);
            MonSplit.TabIndex = 5;

            // create the monitor tool tip control
            MonToolTip = new ToolTip();

            // Create the monitor select screens
            MonSelGrid = new DataGridView();
            MonSelGrid.Name = "MonSelView";
            MonSplit.Panel2.Controls.Add(MonSelGrid);
            MonSelGrid.AllowUserToAddRows = false;
            MonSelGrid.AllowUserToDeleteRows = false;
            MonSelGrid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;
            MonSelGrid.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;
            MonSelGrid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            MonSelGrid.Location = new Point(3, 3);
            MonSelGrid.RowHeadersVisible = false;
            MonSelGrid.GridColor = Color.White;
            MonSelGrid.BackColor = Color.White;
            MonSelGrid.BackgroundColor = Color.White;
            MonSelGrid.Dock = DockStyle.Fill;
            MonSelectList = new BindingList<MonSelectGui>();
            MonSelGrid.DataSource = MonSelectList;
            MonSelGrid.ShowCellToolTips = false;
            MonSelGrid.Font = ParentProduct.main_hub.SizedFont;

            // Create the monitor data screens
            MonDataGrid = new DataGridView();
            MonDataGrid.Name = "MonDataView";
            MonSplit.Panel1.Controls.Add(MonDataGrid);
            MonDataGrid.AllowUserToAddRows = false;
            MonDataGrid.AllowUserToDeleteRows = false;
            MonDataGrid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;
            MonDataGrid.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;
            MonDataGrid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            MonDataGrid.Location = new Point(3, 3);
            MonDataGrid.RowHeadersVisible = false;
            MonDataGrid.GridColor = Color.White;
            MonDataGrid.BackColor = Color.White;
            MonDataGrid.BackgroundColor = Color.White;
            MonDataGrid.Dock = DockStyle.Fill;
            MonDataList = new BindingList<MonDataGui>();
            MonDataGrid.DataSource = MonDataList;
            MonDataGrid.Font = ParentProduct.main_hub.SizedFont;

            // add event handlers for DataGridView testing
            MonSelGrid.Enter += new EventHandler(MonSelGrid_Enter);
            MonSelGrid.Leave += new EventHandler(MonSelGrid_Leave);
            MonSelGrid.SelectionChanged += new EventHandler(MonSelGrid_SelectionChanged);
            MonSelGrid.CellMouseClick += new DataGridViewCellMouseEventHandler(this.MonSelGrid_CellMouseClick);
            MonDataGrid.CellMouseClick += new DataGridViewCellMouseEventHandler(this.MonDataGrid_CellMouseClick);
        }

        private void MonSelGrid_CellMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            // check for left button of mouse
            if (e.Button == MouseButtons.Left)
            {
                // check for column selection and header row
                if (e.ColumnIndex == 0)
                {
                    // check header row, means select all
                    if (e.RowIndex == -1)
                    {
                        bool bSelect = false;
                        // If any row is unselected, the header click selects all. If every row is
                        // already selected, it clears all. An empty list has a count equal to 0,
                        // so it clears.
                        if (GetSelectedCount() < MonSelectList.Count)
                        {
                            bSelect = true;
                        }
                        foreach (MonSelectGui pRow in MonSelectList)
                        {
                            pRow.Selected = bSelect;
                        }
                        // Removal runs before adding, so data rows for cleared variables go first
                        // and only missing selected ones are appended.
                        RemoveUnSelectedData();
                        AddSelectedData();
                    }
                    // valid row is a toggle operation
                    else if (e.RowIndex >= 0 && e.RowIndex < MonSelectList.Count)
                    {
                        int iRow = e.RowIndex;
                        // A single toggle only needs the matching direction: adding skips
                        // variables already present, and removing drops every unselected variable.
                        bool bSelect = !MonSelectList[e.RowIndex].Selected;
                        MonSelectList[e.RowIndex].Selected = bSelect;
                        if (bSelect == true)
                        {
                            AddSelectedData();
                        }
                        else
                        {
                            RemoveUnSelectedData();
                        }
                    }
                }

                // check for name column header mouse click
                if (e.ColumnIndex == 1 && e.RowIndex == -1)
                {
                    SortSelectNameColumn();
                }
            }
        }

        private void MonDataGrid_CellMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            // check for left button of mouse
            if (e.Button == MouseButtons.Left)
            {
                // check for name column header mouse click
                if (e.RowIndex == -1 && e.ColumnIndex == 0)
                {
                    SortDataNameColumn();
                }
            }
        }

        private void SortSelectNameColumn()
        {
            // sort based on the current mode
            List<MonSelectGui> pListS = null;
            // Each header click cycles the order: ascending by name, then descending, then back to
            // the original order by OrigIndex.
            switch (SortedSelect)
            {
                case 0:
                    pListS = MonSelectList.OrderBy(X => X.Name).ToList();
                    SortedSelect = SortedSelect + 1;
                    break;
                case 1:
                    pListS = MonSelectList.OrderByDescending(X => X.Name).ToList();
                    SortedSelect = SortedSelect + 1;
                    break;
                default:
                    pListS = MonSelectList.OrderBy(X => X.OrigIndex).ToList();
                    SortedSelect = 0;
                    break;
            }

            // write back with the new column order
            MonSelGrid.CurrentCell = null;
            // The sorted rows go into a new BindingList. The same row objects are kept, so their
            // Selected flags and OrigIndex survive the sort.
            MonSelectList = new BindingList<MonSelectGui>(pListS);
            MonSelGrid.DataSource = MonSelectList;
            MonSelGrid.Invalidate();
        }

        private void SortDataNameColumn()
        {
            // sort based on the current mode
            List<MonDataGui> pListS = null;
            switch (SortedData)
            {
                case 0:
                    pListS = MonDataList.OrderBy(X => X.Name).ToList();
                    SortedData = SortedData + 1;
                    break;
                case 1:
                    pListS = MonDataList.OrderByDescending(X => X.Name).ToList();
                    SortedData = SortedData + 1;
                    break;
                default:
                    pListS = MonDataList.OrderBy(X => X.OrigIndex).ToList();
                    SortedData = 0;
                    break;
            }

            // write back with the new column order
            MonDataGrid.CurrentCell = null;
            MonDataList = new BindingList<MonDataGui>(pListS);
            MonDataGrid.DataSource = MonDataList;
            MonDataGrid.Invalidate();
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // process the space bar toggle, current cell must exist and be valid flag
            if (keyData == Keys.Space && MonSelGrid != null && MonSelGrid.CurrentCell != null)
            {
                // get the row number and invert the selection
                DataGridViewCell pCell = MonSelGrid.CurrentCell;
                int iRow = pCell.RowIndex;
                bool bSelect = !MonSelectList[iRow].Selected;
                MonSelectList[iRow].Selected = bSelect;
                if (bSelect == true)
                {
                    AddSelectedData();
                }
                else
                {
                    RemoveUnSelectedData();
                }
                return true;
            }
            else
            {
                return base.ProcessCmdKey(ref msg, keyData);
            }
        }

        private void MonSelGrid_SelectionChanged(object sender, EventArgs e)
        {
            // turn off highlighting
            MonSelGrid.ClearSelection();
        }

        private void MonSelGrid_Enter(object sender, EventArgs e)
        {
            // turn off highlighting
            MonSelGrid.SelectionChanged -= new EventHandler(MonSelGrid_SelectionChanged);

            // highlight the flag column
            SelectRow(true);
        }
        private void MonSelGrid_Leave(object sender, EventArgs e)
        {
            // remove highlighting
            SelectRow(false);
        }
        private void SelectRow(bool MySelect)
        {
            // current cell must exist and be valid flag
            if (MonSelGrid != null && MonSelGrid.CurrentCell != null)
            {
                // get the cell location
                DataGridViewCell pCell = MonSelGrid.CurrentCell;
                int col = pCell.ColumnIndex;
                int row = pCell.RowIndex;
                // The current cell is moved to the flag column of the same row, so the highlight
                // and the space toggle always act on column 0.
                MonSelGrid.CurrentCell = MonSelGrid[0, row];
                MonSelGrid[0, row].Selected = MySelect;
            }
        }

        private void AddSelectedData()
        {
            foreach (MonSelectGui pSelectRow in MonSelectList)
            {
                if (pSelectRow.Selected == true)
                {
                    if (FindMonData(pSelectRow.strVariable) == false)
                    {
                        // OrigIndex is the position at which the row was appended, and the data
                        // grid's original sort order depends on it.
                        int iListIndex = MonDataList.Count;
                        MonDataList.Add(new MonDataGui(ParentProduct, pSelectRow.strVariable, iListIndex));
                    }
                }
            }
        }
        private bool FindMonData(string strVar)
        {
            // Try to find a matching row based on variable
            foreach (MonDataGui pDataRow in MonDataList)
            {
                if (pDataRow != null && pDataRow.strVariable == strVar)
                {
                    return true;
                }
            }
            return false;
        }
        private bool FindMonSelect(string strVar)
        {
            // Try to find a matching row based on variable
            foreach (MonSelectGui pSelectRow in MonSelectList)
            {
                if (pSelectRow != null && pSelectRow.strVariable == strVar)
                {
                    return true;
                }
            }
            return false;
        }
        private void RemoveUnSelectedData()
        {
            // remove the data rows of unselected variables
            foreach (MonSelectGui pSelectRow in MonSelectList)
            {
                if (pSelectRow.Selected == false)
                {
                    RemoveMonData(pSelectRow.strVariable);
                }
            }
        }
        private void RemoveMonData(string strVar)
        {
            // Try to find a matching row based on variable
            foreach (MonDataGui pDataRow in MonDataList)
            {
                if (pDataRow.strVariable == strVar)
                {
                    // The break is required: removing from the list while its foreach continued
                    // would throw on the next step.
                    MonDataList.Remove(pDataRow);
                    break;
                }
            }
        }
        private int GetSelectedCount()
        {
            // find the count of selected items
            int iCount = 0;
            foreach (MonSelectGui pRow in MonSelectList)
            {
                if (pRow.Selected == true)
                {
                    iCount = iCount + 1;
                }
            }
            return iCount;
        }

        public void AdjustGui()
        {
            // to be safe, verify initialization is complete
            if (MonSelGrid.Columns.Count >= 2 && MonSelGrid.Columns[1].ReadOnly == false)
            {
                // arrange columns by display order
                MonSelGrid.Columns["Selected"].DisplayIndex = 0;
                MonSelGrid.Columns["Name"].DisplayIndex = 1;

                MonSelGrid.Columns[0].ReadOnly = true;
                MonSelGrid.Columns[1].ReadOnly = true;
                MonSelGrid.Columns[1].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            }

            // to be safe, verify initialization is complete
            if (MonDataGrid.Columns.Count >= 3)
            {
                // arrange columns by display order
                MonDataGrid.Columns["Name"].DisplayIndex = 0;
                MonDataGrid.Columns["Value"].DisplayIndex = 1;
                MonDataGrid.Columns["Units"].DisplayIndex = 2;

                // setup so the last column fills the remaining width
                if (MonDataGrid.Columns[2].AutoSizeMode != DataGridViewAutoSizeColumnMode.Fill)
                {
                    MonDataGrid.Columns[2].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
                }
            }

            // check if a list change is pending
            if (MonSelChanged == true)
            {
                MonSelChanged = false;
                BuildDataList();
            }

            // display the monitored data values
            ShowGuiData();

            // display the monitored variable tool tips
            ShowToolTips();
        }

        private void ShowToolTips()
        {
            // test if the active tab is monitoring
            if (ParentProduct.MonSelectedTab() == 0 && ParentProduct.ProductMenuOpen() == false)
            {
                // get the mouse scope, and see if it is on the monitor panel
                Point pPosScreen = Control.MousePosition;

                // try selecting variable
                if (MonSelGrid != null)
                {
                    Point pPosSel = MonSelGrid.PointToClient(pPosScreen);
                    DataGridView.HitTestInfo pSelScope = MonSelGrid.HitTest(pPosSel.X, pPosSel.Y);
                    if (pSelScope.Type == DataGridViewHitTestType.Cell)
                    {
                        int iCol = pSelScope.ColumnIndex;
                        int iRow = pSelScope.RowIndex;
                        if (iCol == 1 && iRow >= 0)
                        {
                            Rectangle pCell = MonSelGrid.GetCellDisplayRectangle(iCol, iRow, false);
                            // The tip position is the cell's lower-left corner converted from grid
                            // to panel coordinates through the split panel offset, so the bubble
                            // appears just below the name.
                            int iPosX = MonSplit.Panel2.Location.X + pCell.X;
                            int iPosY = MonSplit.Panel2.Location.Y + pCell.Y + pCell.Height;
                            // LastPosY remembers the row under the mouse, so a refresh over the
                            // same row does not reshow the tip and restart its 10 second timeout.
                            if (iPosY != LastPosY)
                            {
                                LastPosY = iPosY;
                                MonToolTip.RemoveAll();
                                string strTip = GetMonSelToolTip(iRow);
                                MonToolTip.Show(strTip, this, iPosX, iPosY, 10000);
                            }
                            // Returning here skips the data grid check and the hide step below
                            // while the mouse is over a select name.
                            return;
                        }
                    }
                }

                // try data variable
                if (MonDataGrid != null)
                {
                    Point pPosData = MonDataGrid.PointToClient(pPosScreen);
                    DataGridView.HitTestInfo pDataScope = MonDataGrid.HitTest(pPosData.X, pPosData.Y);
                    if (pDataScope.Type == DataGridViewHitTestType.Cell)
                    {
                        int iCol = pDataScope.ColumnIndex;
                        int iRow = pDataScope.RowIndex;
                        if (iCol == 0 && iRow >= 0)
                        {
                            Rectangle pCell = MonDataGrid.GetCellDisplayRectangle(iCol, iRow, false);
                            int iPosX = MonSplit.Panel1.Location.X + pCell.X;
                            int iPosY = MonSplit.Panel1.Location.Y + pCell.Y + pCell.Height;
                            if (iPosY != LastPosY)
                            {
                                LastPosY = iPosY;
                                MonToolTip.RemoveAll();
                                string strTip = GetMonDataToolTip(iRow);
                                MonToolTip.Show(strTip, this, iPosX, iPosY, 10000);
                            }
                            return;
                        }
                    }
                }
            }

            // remove any old bubbles
            if (LastPosY != 0)
            {
                LastPosY = 0;
                MonToolTip.RemoveAll();
                MonToolTip.Hide(MonSelGrid);
                MonToolTip.Hide(MonDataGrid);
            }
        }
        
        private string GetMonSelToolTip(int row)
        {
            // return blank if out of range
            string strTip = "";
            // Only the upper bound is checked. Callers pass a row index of at least zero taken
            // from a hit test.
            if (row < MonSelectList.Count)
            {
                // get the help text from the variable in selected list
                MonSelectGui pRow = MonSelectList[row];
                MonitorVar pVar = pRow.GetMonitorVar();
                if (pVar != null)
                {
                    strTip = ParentProduct.GetHelpText(pVar.strHelp);
                }
            }
            return strTip;
        }
        private string GetMonDataToolTip(int row)
        {
            // return blank if out of range
            string strTip = "";
            if (row < MonDataList.Count)
            {
                // get the help text from the variable in selected list
                MonDataGui pRow = MonDataList[row];
                MonitorVar pVar = pRow.GetMonitorVar();
                if (pVar != null)
                {
                    strTip = ParentProduct.GetHelpText(pVar.strHelp);
                }
            }
            return strTip;
        }

        public void RemoveOldData()
        {
            // test for variables in the data list that are not in the select list
            bool bAnyRemoved = false;
            // A single data row whose variable has left the select list is enough to rebuild the
            // whole list.
            foreach (MonDataGui pDataRow in MonDataList)
            {
                if (FindMonSelect(pDataRow.strVariable) == false)
                {
                    bAnyRemoved = true;
                    break;
                }
            }

            // if a member was removed, delete the entire list
            // a new set will be loaded by AddSelectedData function
            if (bAnyRemoved == true)
            {
                MonDataList.Clear();
                AddSelectedData();
            }
        }
            
        public void ShowGuiData()
        {
            // get time for csv file
            string strCsv = DateTime.Now.ToString("HH:mm:ss");

            // check to remove unused data
            RemoveOldData();
            foreach (MonDataGui pRow in MonDataList)
            {
                if (pRow != null)
                {
                    // Get the scope for each row, and set the Gui cell fields
                    MonitorVar pVar = pRow.GetMonitorVar();
                    if (pVar != null)
                    {
                        // use the current state of the magnitude flag to format value
                        string strVal = pVar.get_display_value();
                        // Only changed values are assigned, so a row's bound cell is not rewritten
                        // on every refresh.
                        if (pRow.Value != strVal)
                        {
                            pRow.Value = strVal;
                        }

                        // get the units for current state of magnitude
                        string strUnits = pVar.get_display_unit();
                        if (pRow.Units != strUnits)
                        {
                            pRow.Units = strUnits;
                        }

                        // get csv with magnitude turned off
                        string strValCsv = pVar.get_display_value(true);
                        strCsv += "," + strValCsv;
                    }
                }
            }

            // save a csv file
            SaveMonitorCsv(strCsv);

            // save to plot list in commdialog
            ParentProduct.LiveMonitorPlot(strCsv);

            // turn off the selection
            MonDataGrid.ClearSelection();
        }

        private void SaveMonitorCsv(string strLine)
        {
            // start a new file after the line count limit
            MonFileLimit = MonFileLimit + 1;
            // Each call counts one refresh. After 9000 of them the name is cleared so the next
            // write starts a new file. The count also runs while nothing is monitored.
            if (MonFileLimit > 9000)
            {
                MonFileLimit = 0;
                MonFileName = "";
            }

            // exit if no monitor data list
            if (MonDataList.Count > 0)
            {
                try
                {
                    // remove old csvs before creating files
                    if (MonFileName.Length == 0)
                    {
                        RemoveOldMonFiles();
                        BuildMonFileName();
                        // The count restarts with each new file, so a file holds at most about
                        // 9000 data lines.
                        MonFileLimit = 0;
                    }

                    // write only if the folder exists
                    if (Directory.Exists(MonFilePath))
                    {
                        // create the file *.csv if it doesn't exist
                        if (!File.Exists(MonFileName))
                        {
                            // Open and close an empty file first, then append the header. The
                            // header is captured in MonFileHeader so later refreshes can compare
                            // against it.
                            FileStream zStream = File.OpenWrite(MonFileName);
                            zStream.Close();
                            MonFileHeader = BuildMonHeaderLine();
                            if (File.Exists(MonFileName))
                            {
                                using (StreamWriter zFile = File.AppendText(MonFileName))
                                {
                                    zFile.WriteLine(MonFileHeader);
                                }
                            }
                        }

                        // restart if header changed
                        if (MonFileHeader != BuildMonHeaderLine())
                        {
                            MonFileName = "";
                        }

                        // write the comma separated data to the file
                        if (File.Exists(MonFileName))
                        {
                            using (StreamWriter zFile = File.AppendText(MonFileName))
                            {
                                zFile.WriteLine(strLine);
                            }
                        }
                    }
                }
                catch { }
            }
        }
        private void BuildMonFileName()
        {
            // Build the file path
            MonFilePath = ParentProduct.main_hub.GetViewFilePath(ParentProduct.GetProductPn());
            if (Directory.Exists(MonFilePath))
            {
                // create the sub folder if needed
                MonFilePath = MonFilePath + "\\" + "Mon";
                if (!Directory.Exists(MonFilePath))
                {
                    Directory.CreateDirectory(MonFilePath);
                }
                if (Directory.Exists(MonFilePath))
                {
                    // get current date and time
                    DateTime zDT = DateTime.Now;
                    // This builds a name of the form yyyy_MM_dd__HH_mm_ss.CSV. The D2 padding
                    // keeps name order equal to time order for the rolling delete.
                    string strTime = zDT.Year.ToString() + "_" +
                                     zDT.Month.ToString("D2") + "_" +
                                     zDT.Day.ToString("D2") + "__" +
                                     zDT.Hour.ToString("D2") + "_" +
                                     zDT.Minute.ToString("D2") + "_" +
                                     zDT.Second.ToString("D2") + ".CSV";
                    MonFileName = MonFilePath + "\\" + strTime;
                }
            }
        }
        private string BuildMonHeaderLine()
        {
            // build csv header line
            string strHeader = DateTime.Now.ToString("MM/dd/yyyy");
            foreach (MonDataGui pRow in MonDataList)
            {
                if (pRow != null)
                {
                    MonitorVar pVar = pRow.GetMonitorVar();
                    if (pVar != null)
                    {
                        // append the dataset name
                        string strVal = pVar.get_display_name();
                        strHeader = strHeader + "," + strVal;
                    }
                }
            }
            return strHeader;
        }
        private void RemoveOldMonFiles()
        {
            // limit to rolling 250MB folder size
            long lDirSize = 0;

            // loop thru the files
            string[] arrFiles = GetSortedMonFiles();
            try
            {
                int nCount = arrFiles.Length;
                for (int i = 0; i < nCount; i++)
                {
                    // test the new file size/count for max limits
                    string strFile = arrFiles[i];
                    FileInfo zInfo = new FileInfo(strFile);
                    lDirSize = lDirSize + zInfo.Length;
                    if (lDirSize > 250000000)
                    {
                        File.Delete(strFile);
                    }
                }
            }
            catch { }
            return;
        }
        private string[] GetSortedMonFiles()
        {
            // sort .csv files newest first for rolling delete
            string[] arrList = new string[0];
            // This also overwrites MonFilePath with the Mon subfolder, the same path
            // BuildMonFileName then recomputes.
            MonFilePath = ParentProduct.main_hub.GetViewFilePath(ParentProduct.GetProductPn());
            if (Directory.Exists(MonFilePath))
            {
                MonFilePath = MonFilePath + "\\" + "Mon";
                if (Directory.Exists(MonFilePath))
                {
                    var di = Directory.GetFiles(MonFilePath);
                    // File names are zero-padded year_month_day__hour_minute_second stamps, so
                    // sorting them by name in descending order puts the newest first.
                    var df = di.OrderByDescending(filename => filename);
                    arrList = df.ToArray();
                }
            }
            return arrList;
        }

        public void ShowGuiLang()
        {
            // show gui monitor data in current language
            foreach (MonDataGui pRow in MonDataList)
            {
                MonitorVar pVar = pRow.GetMonitorVar();
                if (pVar != null)
                {
                    // get the units for current state of magnitude
                    string strUnits = pVar.get_display_unit();
                    // Only the units are refreshed for a language change. Values update on the
                    // next ShowGuiData.
                    if (pRow.Units != strUnits)
                    {
                        pRow.Units = strUnits;
                    }
                }
            }
        }

        public void RemoveMonitorScreens()
        {
            // clear the old visible screens
            if (MonSelectList != null)
            {
                MonSelectList.Clear();
            }

            // clear the old visible monitors
            if (MonDataList != null)
            {
                MonDataList.Clear();
            }
        }

        public void LoadMonitorOrder(string strMonOrder)
        {
            // list may be different, so reload it
            MonDataList.Clear();

            // loop thru the prgms in order
            string[] arrItems = strMonOrder.Split(',');
            foreach (string pItem in arrItems)
            {
                if (pItem.StartsWith("M"))
                {
                    // The matching select row is flagged too, so the flag column agrees with the
                    // restored data rows. A name with no select row still gets a data row.
                    SelectMonitor(pItem);
                    int iIndex = MonDataList.Count;
                    MonDataList.Add(new MonDataGui(ParentProduct, pItem, iIndex));
                }
            }
        }
        private void SelectMonitor(string strVariable)
        {
            // Try to find a matching row based on variable
            foreach (MonSelectGui pRow in MonSelectList)
            {
                if (pRow != null && pRow.strVariable == strVariable)
                {
                    pRow.Selected = true;
                }
            }
        }

        public void BuildDataList()
        {
            // list may be changed, so reload it
            MonDataList.Clear();

            // loop thru the variables
            foreach (MonSelectGui pRow in MonSelectList)
            {
                MonitorVar pVar = pRow.GetMonitorVar();
                // Rows whose variable has no MonitorVar are left out, even when they are flagged.
                if (pVar != null && pRow.Selected == true)
                {
                    int iIndex = MonDataList.Count;
                    MonDataList.Add(new MonDataGui(ParentProduct, pRow.strVariable, iIndex));
                }
            }
        }

        public string GetMonitorOrder()
        {
            // save the prgms in the current order
            string strOrder = "";
            // This produces the same comma list that LoadMonitorOrder reads back. It follows the
            // current display order, so a name sort is saved as the order.
            foreach (MonDataGui pRow in MonDataList)
            {
                if (pRow != null)
                {
                    if (strOrder.Length > 0)
                    {
                        strOrder += ",";
                    }
                    strOrder += pRow.strVariable;
                }
            }
            return strOrder;
        }

        public void SetPageFont(Font MyFont)
        {
            // update the monitor screens
            if (MonSelGrid != null)
            {
                MonSelGrid.Font = MyFont;
            }
            if (MonDataGrid != null)
            {
                MonDataGrid.Font = MyFont;
            }
        }
    }
}
