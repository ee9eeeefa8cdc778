/*
 * Handles the product form's file, help, view and upgrade commands, and reads and writes the
 * product's .mff files. Loading clears every page and variable list through RemoveScreens, reads
 * the file's lines, takes the part number first so the matching user-level ini can load, then
 * passes every line to DecodePgn and applies saved trace names. Saving writes the stored GUI
 * definition lines, then one checksummed line per block of each settings, axis, table, plot and
 * notes variable, then trace names in a Properties section; the upgrade backup builds the same
 * lines into a list instead. Edits reach the product through DataChange and SettingsChange, which
 * log the change, mark variables dirty and either send at once or queue a transfer through the
 * shared Req* fields.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Media;
using System.IO;
using ZendaTia;
using System.Windows.Forms.DataVisualization.Charting;

namespace ZendaTia
{
    public partial class ProductForm : WMTouchForm
    {
        /// <summary>
        /// Starts a fresh read of the product's recordings: the list and the ready counter are
        /// cleared before the request goes out, so replies to REQ_DAQ_DIR_SIZE fill an empty list,
        /// and show_file_prop_form is left set for whatever code reads it once those replies
        /// arrive.
        /// </summary>
        public void RequestDAQ()
        {
            // A minimized form is first set back to Normal and then hidden, so it leaves the
            // minimized state without being shown.
            if (WindowState == FormWindowState.Minimized)
            {
                WindowState = FormWindowState.Normal;
                Visible = false;
            }

            recording_list.Clear();
            DaqRecordingsReady = 0;
            ProductSendReq(ReqFlag.REQ_DAQ_DIR_SIZE);
            show_file_prop_form = true;
        }

        private void PnWindowMenuItem_DropDownOpening(object sender, EventArgs e)
        {
            LoadPnWindowDropDown();
        }

        private void HelpMenuItem_Click(object sender, EventArgs e)
        {
            ShowHelpFile();
        }

        /// <summary>
        /// Looks for a help file named from the application flag and the product part number,
        /// preferring the .chm over the .pdf; when neither exists the message names only the .chm
        /// path.
        /// </summary>
        private void ProductHelpMenuItem_Click(object sender, EventArgs e)
        {
            string chm_name = "";
            string pdf_name = "";
            if (main_hub.MELRIRIX_application)
            {
                chm_name = Application.StartupPath + "\\help\\MELRIRIXView-" + GetProductPn() + ".chm";
                pdf_name = Application.StartupPath + "\\help\\MELRIRIXView-" + GetProductPn() + ".pdf";
            }
            else
            {
                chm_name = Application.StartupPath + "\\help\\IxmetorView-" + GetProductPn() + ".chm";
                pdf_name = Application.StartupPath + "\\help\\IxmetorView-" + GetProductPn() + ".pdf";
            }
            if (File.Exists(chm_name))
            {
                Help.ShowHelpIndex(this, "file://" + chm_name);
            }
            else if (File.Exists(pdf_name))
            {
                Help.ShowHelpIndex(this, "file://" + pdf_name);
            }
            else
            {
                MessageBox.Show("Missing Help File " + chm_name);
            }
        }

        /// <summary>
        /// Lets the user pick any .chm or .pdf from the help folder; the filter offers the two
        /// types as separate entries, and a cancelled dialog does nothing.
        /// </summary>
        private void BrowseHelpMenuItem_Click(object sender, EventArgs e)
        {
            OpenFileDialog cOpenFileDialog = new OpenFileDialog();
            cOpenFileDialog.InitialDirectory = Application.StartupPath + "\\help";
            cOpenFileDialog.Filter = "Help Files (*.chm)|*.chm|(*.pdf)|*.pdf";
            if (cOpenFileDialog.ShowDialog() == DialogResult.OK)
            {
                Help.ShowHelpIndex(this, cOpenFileDialog.FileName);
            }
        }

        /// <summary>
        /// Opens the general guide for the running application; unlike the product help it does not
        /// check that the file exists first.
        /// </summary>
        private void ShowHelpFile()
        {
            string help_file_name = "";
            if (main_hub.MELRIRIX_application)
            {
                help_file_name = "file://" + Application.StartupPath + "\\help\\MELRIRIXView-guide.chm";
            }
            else
            {
                help_file_name = "file://" + Application.StartupPath + "\\help\\IxmetorView-guide.chm";
            }
            Help.ShowHelpIndex(this, help_file_name);
        }

        /// <summary>
        /// Fills the About box with the product's part number, description, serial number and
        /// software, hardware and bootloader details, shows it modally and disposes it once the
        /// user closes it.
        /// </summary>
        private void AboutMenuItem_Click(object sender, EventArgs e)
        {
            AboutBox1 cAboutBox1 = new AboutBox1(ParentProduct.main_hub);
            cAboutBox1.ClearProdDetails();
            cAboutBox1.AddProdDetails("P/N: " + GetProductPn());
            cAboutBox1.AddProdDetails("Description: " + GetProductDesc());
            cAboutBox1.AddProdDetails("S/N: " + GetProductSn());
            cAboutBox1.AddProdDetails("SW Version: " + PartAppVersion + " " + PartAppDateCode);
            cAboutBox1.AddProdDetails("HW Version: " + HwdVersion);
            cAboutBox1.AddProdDetails("Manufacturing Date: " + HwdDateCode);
            cAboutBox1.AddProdDetails("BL SW Version: " + BootloaderVersion + " " + BootloaderDateCode);
            cAboutBox1.ShowDialog();
            cAboutBox1.Dispose();
        }

        /// <summary>
        /// Only sets a request flag on the hub; the connection itself is made wherever ReqConnect
        /// is polled.
        /// </summary>
        private void ConnectMenuItem_Click(object sender, EventArgs e)
        {
            main_hub.ReqConnect = true;
        }

        /// <summary>
        /// Each text-size item only passes its size to the hub; the hub's SetFontSize is what leads
        /// back to SetProductFont and the menu check marks.
        /// </summary>
        private void LargestTextMenuItem_Click(object sender, EventArgs e)
        {
            main_hub.SetFontSize(Enums.text_sizes.TEXT_SIZE_LARGEST);
        }

        private void LargerTextMenuItem_Click(object sender, EventArgs e)
        {
            main_hub.SetFontSize(Enums.text_sizes.TEXT_SIZE_LARGER);
        }

        private void MediumTextMenuItem_Click(object sender, EventArgs e)
        {
            main_hub.SetFontSize(Enums.text_sizes.TEXT_SIZE_MEDIUM);
        }

        private void SmallerTextMenuItem_Click(object sender, EventArgs e)
        {
            main_hub.SetFontSize(Enums.text_sizes.TEXT_SIZE_SMALLER);
        }

        private void SmallestTextMenuItem_Click(object sender, EventArgs e)
        {
            main_hub.SetFontSize(Enums.text_sizes.TEXT_SIZE_SMALLEST);
        }

        /// <summary>
        /// Clears all five check marks before setting one, so exactly one size item is checked
        /// afterwards; any value outside the five named sizes checks Medium.
        /// </summary>
        public void SetMenuFontSizeSelected(Enums.text_sizes SizeSel)
        {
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

        /// <summary>
        /// The check marks come from the hub's FontSizeSelect, not from the fonts passed in, so the
        /// hub must update that value before calling here. Gage pages and tab controls get only the
        /// body font, settings, table and notes pages also get the title font, and plot pages get
        /// the bold font as well.
        /// </summary>
        public void SetProductFont(Font MyFont, Font TitleFont, Font BoldFont)
        {
            SetMenuFontSizeSelected(main_hub.FontSizeSelect);
            Font = MyFont;
            this.menuStrip2.Font = MyFont;
            this.BottomStatusBar.Font = MyFont;
            MonScreen.SetPageFont(MyFont);
            TabCtlGages.Font = MyFont;
            foreach (PageGage s in GagePageList)
            {
                s.SetPageFont(MyFont);
            }
            foreach (cTabCtl s in TabControlList)
            {
                s._tab_ctl.Font = MyFont;
            }
            foreach (PageSettings s in SettingsPageList)
            {
                s.SetPageFont(MyFont, TitleFont);
            }
            foreach (PageTable s in TablePageList)
            {
                s.SetPageFont(MyFont, TitleFont);
            }
            foreach (PagePlot s in PlotPageList)
            {
                s.SetPageFont(MyFont, TitleFont, BoldFont);
            }
            foreach (PageNotes s in NotesPageList)
            {
                s.SetPageFont(MyFont, TitleFont);
            }
            // Invalidate makes the form repaint with the new fonts.
            Invalidate();
        }

        /// <summary>
        /// Gives every page label the hub's title font and sizes the title split at one and a half
        /// times the font height in integer pixels; a height of 15 gives 3 * 15 / 2 = 22. Null
        /// lists and null pages are skipped, so this can run before the pages are built.
        /// </summary>
        private void SetTitleFont()
        {
            Font TitleFont = main_hub.TitleFont;
            if (SettingsPageList != null)
            {
                foreach (PageSettings s in SettingsPageList)
                {
                    if (s != null)
                    {
                        s.PageLabel.Font = TitleFont;
                        s.TitleSplit.SplitterDistance = 3 * TitleFont.Height / 2;
                    }
                }
            }
            if (TablePageList != null)
            {
                foreach (PageTable s in TablePageList)
                {
                    if (s != null)
                    {
                        s.PageLabel.Font = TitleFont;
                        s.TitleSplit.SplitterDistance = 3 * TitleFont.Height / 2;
                    }
                }
            }
            if (PlotPageList != null)
            {
                foreach (PagePlot s in PlotPageList)
                {
                    if (s != null)
                    {
                        s.PageLabel.Font = TitleFont;
                        s.TitleSplit.SplitterDistance = 3 * TitleFont.Height / 2;
                    }
                }
            }
            if (NotesPageList != null)
            {
                foreach (PageNotes s in NotesPageList)
                {
                    if (s != null)
                    {
                        s.PageLabel.Font = TitleFont;
                        s.TitleSplit.SplitterDistance = 3 * TitleFont.Height / 2;
                    }
                }
            }
            return;
        }

        private void ixmeTorTermToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Starts a file upgrade with an empty path and sets CheckForUpgrade to 1, leaving the
        /// upgrade check to the code that polls that flag.
        /// </summary>
        private void FileUpgradeProductMenuItem_Click(object sender, EventArgs e)
        {
            UpgradeBox.StartFileUpgrade("");
            CheckForUpgrade = 1;
            main_hub.ReqEnableLatency = true;
            return;
        }

        /// <summary>
        /// Waits for the web download by polling the hub's done flag every 200 ms on the calling
        /// thread, so the form does not respond until the flag is set. Only then is the upgrade
        /// check run; when it finds nothing the user is told.
        /// </summary>
        private void WebUpgradeProductMenuItem_Click(object sender, EventArgs e)
        {
            main_hub.WebDownload(false, false);
            while(!main_hub.webDownloadDone) { Thread.Sleep(200); }
            CheckForUpgrade = 1;
            CheckForUpgradeDone = false;
            main_hub.ReqEnableLatency = true;
            if (!CheckForUpgradeFunc())
            {
                MessageBox.Show("No upgrades found"); 
            }
        }

        /// <summary>
        /// Does the same download, wait and upgrade check as the web upgrade menu item, for callers
        /// other than that menu item.
        /// </summary>
        private void CheckForUpgradeFunc2()
        {
           main_hub.WebDownload(false, false);

           while (!main_hub.webDownloadDone)
           {
               Thread.Sleep(200);
           }

           CheckForUpgrade = 1;
           CheckForUpgradeDone = false;
           main_hub.ReqEnableLatency = true;
           if (!CheckForUpgradeFunc())
           {
               MessageBox.Show("No upgrades found"); 
           }

        }

        /// <summary>
        /// GUI errors are cleared before sending so that the errors left afterwards come from this
        /// send.
        /// </summary>
        private void SendToButtonIcon_Click(object sender, EventArgs e)
        {
            ClearGuiErrors();
            SendToProduct();
        }

        /// <summary>
        /// Asks for a fresh read of the product's data; clearing VerifyFlag means the data is
        /// treated as unverified until the read completes.
        /// </summary>
        private void LoadFromButtonIcon_Click(object sender, EventArgs e)
        {
            ReqProductData = true;
            VerifyFlag = false;
        }

        private void ConnectButtonIcon_Click(object sender, EventArgs e)
        {
            main_hub.ReqConnect = true;
        }

        private void LoadFileButtonIcon_Click(object sender, EventArgs e)
        {
            UserFileLoad();
        }

        private void HelpButtonIcon_Click(object sender, EventArgs e)
        {
            ShowHelpFile();
        }

        /// <summary>
        /// Besides restoring the layout, this turns the file-load report back on; UserFileLoad
        /// skips that report while the hub's DisableFileConvertReport is set.
        /// </summary>
        private void RestoreViewMenuItem_Click(object sender, EventArgs e)
        {
            SetDefaultFont();
            RestoreView();
            CheckForUpgrade = 1;
            main_hub.ReqEnableLatency = true;
            main_hub.DisableFileConvertReport = false;
        }

        /// <summary>
        /// Puts the top and monitor splits back at 75 percent and resets the gage colors and units,
        /// settings units, plot colors and each plot page's split, trace colors and selections.
        /// </summary>
        public void RestoreView()
        {
            TopSplit.SetSplitPercent(75);
            MonScreen.MonSplit.SetSplitPercent(75);

            foreach (ZendaTia.PageGage s in GagePageList)
            {
                s.GageSplit.SetSplitPercent(75);
                s.setDefaultColors();
                s.SetDefaultUnits();
            }
            foreach (PageSettings s in SettingsPageList)
            {
                s.SetDefaultUnits();
            }
            foreach (PlotVar s in PlotVarList)
            {
                s.setDefaultColors();
            }
            foreach (PagePlot s in PlotPageList)
            {
                s.RestorePlotSplit();
                s.ShowTraceColors();
                s.RestoreTraceSelect();
                s.ShowIniView();
                s.ShowIniSelect();
            }
        }

        /// <summary>
        /// The monitor plot window is created once and reused; each opening moves it to the form's
        /// corner and sizes it to two thirds of the form's width and half its height, so a 900 by
        /// 600 form gives 600 by 300.
        /// </summary>
        private void MonitorPlotMenuItem_Click(object sender, EventArgs e)
        {
            if (MonPlot == null)
            {
                MonPlot = new FormMonPlot(this);
            }
            if (MonPlot != null)
            {
                MonPlot.Location = Location;
                MonPlot.Size = new System.Drawing.Size(2 * (Size.Width) / 3, Size.Height / 2);
                MonPlot.Visible = true;
                MonPlot.Focus();
            }
        }

        /// <summary>
        /// Created once and reused in the same way as the monitor plot, with the same placement and
        /// sizing.
        /// </summary>
        private void CrankCamMenuItem_Click(object sender, EventArgs e)
        {
            if (CrankCamDisplay == null)
            {
                CrankCamDisplay = new FormCrankCam(this);
            }
            if (CrankCamDisplay != null)
            {
                CrankCamDisplay.Location = Location;
                CrankCamDisplay.Size = new System.Drawing.Size(2 * (Size.Width) / 3, Size.Height / 2);
                CrankCamDisplay.Visible = true;
                CrankCamDisplay.Focus();
            }
        }

        public void EnableImport(bool MyEnable)
        {
        }

        public void EnableExport(bool MyEnable)
        {
        }

        /// <summary>
        /// Loads a file in place of the current definition; a missing file leaves everything
        /// untouched. The order matters: screens and lists are cleared first, the part number is
        /// read before the user-level ini so that the ini of the right product is loaded, and only
        /// then are the lines decoded.
        /// </summary>
        public void LoadFileAll(string MffFileName)
        {
            if (File.Exists(MffFileName))
            {
                RemoveScreens();
                FileGuiName = MffFileName;
                BottomRightLabel.Text = MffFileName;
                List<string> MffList = ListMffFile(MffFileName);
                LoadFilePartNumber(MffList);
                LoadProductUserLevelIni();
                LoadFileData(MffList, false);
                // XferIdle is set only after all lines are decoded.
                XferIdle = true;
            }
        }

        /// <summary>
        /// Decodes lines onto whatever is already loaded: nothing is cleared first, so the caller
        /// must call RemoveScreens itself if it wants a clean start.
        /// </summary>
        public void LoadFileList(List<string> MffList)
        {
            LoadFileData(MffList, false);
            XferIdle = true;
        }

        /// <summary>
        /// Returns only the file name with its extension; an empty FileGuiName gives an empty
        /// string.
        /// </summary>
        public string GetShortFileName()
        {
            return Path.GetFileName(FileGuiName);
        }

        /// <summary>
        /// The lines of a file; an empty list when it is not there.
        /// </summary>
        public List<string> ListMffFile(string MffFileName)
        {
            // File.ReadAllLines throws before anything is added, so a read failure shows the hub's
            // error message and still returns an empty list.
            List<string> MffList = new List<string>();
            if (File.Exists(MffFileName))
            {
                try
                {
                    MffList.AddRange(File.ReadAllLines(MffFileName));
                }
                catch (Exception ex)
                {
                    main_hub.ShowCatchMsg("ListMffFile  " + ex.Message);
                }
            }
            return MffList;
        }

        /// <summary>
        /// Part number and description from the file's 0102 line, read as DecodeMffId reads them,
        /// so the user-level ini of that part number is found before the definition is decoded.
        /// </summary>
        public void LoadFilePartNumber(List<string> MffList)
        {
            foreach (string strLine in MffList)
            {
                // The line must be longer than 9 characters before the 4 characters at index 5 are
                // compared, which also keeps Substring in range.
                if (strLine.Length > 9 && strLine.Substring(5, 4) == "0102")
                {
                    string[] FieldBuff = strLine.Split(';');
                    if (FieldBuff.Length >= 3)
                    {
                        // The part number is sub-field 3 and the description sub-field 4 of the
                        // third ';' field; fewer than 5 sub-fields leaves both unchanged.
                        string[] SubField = FieldBuff[2].Split(',');
                        if (SubField.Length >= 5)
                        {
                            product_dir.ProductPn = SubField[3];
                            product_dir.Part_Description = SubField[4];
                            ShowProductLabel();
                        }
                    }
                    // Only the first matching line is used: the method returns after it even when
                    // its fields were too short.
                    return;
                }
            }
        }

        /// <summary>
        /// Every line goes through DecodePgn (definition, data, end of data), then the user trace
        /// names of the &lt;Properties&gt; section ("&lt;TraceName&gt;P1.T2=name&lt;/TraceName&gt;") are applied.
        /// </summary>
        public void LoadFileData(List<string> MffList, bool LiveUnit)
        {
            // All lines are decoded before any trace name is applied, so the plot variables that
            // the names refer to already exist.
            foreach (string strLine in MffList)
            {
                DecodePgn(strLine, LiveUnit);
            }
            foreach (string strLine in MffList)
            {
                string strProp = strLine.Trim();
                if (strProp.StartsWith("<TraceName>") && strProp.EndsWith("</TraceName>"))
                {
                    // The 11-character opening tag and the 12-character closing tag (23 in all)
                    // are cut off, and the rest is split at the first '=' only, so a name may
                    // contain '='. For "<TraceName>P1.T2=Intake</TraceName>" this gives "P1.T2"
                    // and "Intake".
                    string[] strA = strProp.Substring(11, strProp.Length - 23).Split(new char[] { '=' }, 2);
                    int Dot = strA[0].IndexOf(".T");
                    // Dot must be above 0, so at least one character of variable id comes before
                    // ".T"; a line without '=' is skipped.
                    if (strA.Length > 1 && Dot > 0)
                    {
                        int TraceSel = 0;
                        // With "P1.T2" the text after ".T" is "2", so TraceSel becomes 2 and "P1"
                        // is looked up; text that does not parse leaves TraceSel at 0.
                        int.TryParse(strA[0].Substring(Dot + 2), out TraceSel);
                        PlotVar MyPlot = FindPlotVar(strA[0].Substring(0, Dot));
                        if (MyPlot != null)
                        {
                            MyPlot.SetTraceName(TraceSel, strA[1]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Loads an .mff into the connected product: the file's data is converted to this
        /// product's definition, sent, and read back. The report lists what was converted, what
        /// the file does not have and what it has that this product does not use.
        /// </summary>
        public void UserFileLoad()
        {
            // The open dialog starts from the last folder used for this product, and a cancelled
            // dialog gives an empty name, which the overload ignores.
            UserFileLoad(main_hub.OpenMffFile(GetProductPn(), LastProductPath));
        }

        public void UserFileLoad(string MffFileName)
        {
            if (MffFileName.Length > 0)
            {
                // MffDataConvert maps the file's lines onto this product's loaded definition
                // (ProductGuiList) and returns the lines to send.
                MffDataConvert MyConvert = new MffDataConvert(this);
                List<string> DataList = MyConvert.GetConvertData(ProductGuiList, ListMffFile(MffFileName));
                foreach (string strPgn in DataList)
                {
                    // Every converted line is sent before the end-of-data send; the product data
                    // is then asked for again and marked unverified, so the screens show what the
                    // product actually holds.
                    ProductSendPgn(strPgn);
                }
                ProductSendEod();
                ReqProductData = true;
                VerifyFlag = false;
                // The report is skipped while the hub's DisableFileConvertReport is set;
                // RestoreViewMenuItem_Click turns it back on.
                if (!main_hub.DisableFileConvertReport)
                {
                    string strReport = "Loaded from " + MffFileName + "\n";
                    foreach (string s in MyConvert.GetConvertDisplayList())
                    {
                        strReport += s;
                    }
                    strReport += "\nNot in the file:\n";
                    foreach (string s in MyConvert.GetMissingList())
                    {
                        strReport += s;
                    }
                    strReport += "\nNot used from the file:\n";
                    foreach (string s in MyConvert.GetUnusedList())
                    {
                        strReport += s;
                    }
                    // The report window is created once and appended to, so reports from later
                    // loads follow the earlier ones in the same window.
                    if (ConvertBox == null)
                    {
                        ConvertBox = new ErrorForm(main_hub, this, "File Load Report");
                    }
                    ConvertBox.AppendText(strReport);
                }
            }
        }

        /// <summary>
        /// Asks for a file of the comma-listed extensions ("csv,mff,plt") in the product's view
        /// folder. Returns "" when cancelled.
        /// </summary>
        public string GetImportFileName(string strExtensions)
        {
            string FileName = "";
            // Turns the list into dialog patterns: "csv,mff" becomes "*.csv;*.mff", and the filter
            // reads "csv,mff files (*.csv;*.mff)|*.csv;*.mff".
            string strPattern = "*." + strExtensions.Replace(",", ";*.");
            OpenFileDialog MyOpenFile = new OpenFileDialog();
            MyOpenFile.InitialDirectory = main_hub.GetViewFilePath(GetProductPn());
            MyOpenFile.Filter = strExtensions + " files (" + strPattern + ")|" + strPattern;
            MyOpenFile.RestoreDirectory = true;
            if (MyOpenFile.ShowDialog() == DialogResult.OK)
            {
                FileName = MyOpenFile.FileName;
            }
            MyOpenFile.Dispose();
            return FileName;
        }

        /// <summary>
        /// The lines of an import file; never null, empty when there is no file.
        /// </summary>
        public List<string> FileImport(string FileName)
        {
            // ListMffFile gives an empty list for an empty or missing name, so a cancelled import
            // passes an empty list on.
            return ListMffFile(FileName);
        }

        /// <summary>
        /// Saves export text as a .csv in the product's view folder, offering the first free
        /// "&lt;label&gt;NN.csv".
        /// </summary>
        public void FileExport(string strText, string strLabel)
        {
            string FolderName = main_hub.GetViewFilePath(GetProductPn());
            SaveFileDialog cSaveFileDialog1 = new SaveFileDialog();
            cSaveFileDialog1.InitialDirectory = FolderName;
            string TempName = "";
            // Offers the first free name from 01 to 98, so a label of "Trace" gives "Trace01.csv",
            // or "Trace02.csv" if that file exists; when all 98 exist the last one tried,
            // "Trace98.csv", is offered.
            for (int i = 1; i < 99; i++)
            {
                TempName = strLabel + i.ToString("D02") + ".csv";
                if (!File.Exists(FolderName + "\\" + TempName))
                {
                    break;
                }
            }
            cSaveFileDialog1.FileName = TempName;
            cSaveFileDialog1.Filter = "csv files (*.csv)|*.csv";
            cSaveFileDialog1.DefaultExt = "csv";
            cSaveFileDialog1.RestoreDirectory = true;
            if (cSaveFileDialog1.ShowDialog() == DialogResult.OK)
            {
                string FileName = cSaveFileDialog1.FileName;
                // The extension is added when the typed name does not already end in csv according
                // to the hub's check.
                if (!main_hub.MatchFileExtention(FileName, "csv"))
                {
                    FileName += ".csv";
                }
                try
                {
                    // A write failure is shown through the hub's error message instead of being
                    // thrown.
                    File.WriteAllText(FileName, strText);
                }
                catch (Exception ex)
                {
                    main_hub.ShowCatchMsg("FileExport  " + ex.Message);
                }
            }
            cSaveFileDialog1.Dispose();
        }

        /// <summary>
        /// Imports a .csv into the settings, table or plot page of the selected tab.
        /// </summary>
        public void FileImportClick()
        {
            // The settings pages are searched first, then the tables, then the plots, and only the
            // first page whose selected tab matches is imported into; when no page matches, no
            // file dialog is shown.
            string strSel = MainSelectedTab();
            foreach (PageSettings MyPage in SettingsPageList)
            {
                if (MyPage.strSelectedTab == strSel)
                {
                    MyPage.ImportSettings(FileImport(GetImportFileName("csv")));
                    return;
                }
            }
            foreach (PageTable MyPage in TablePageList)
            {
                if (MyPage.strSelectedTab == strSel)
                {
                    MyPage.ImportTable(FileImport(GetImportFileName("csv")));
                    return;
                }
            }
            foreach (PagePlot MyPage in PlotPageList)
            {
                if (MyPage.strSelectedTab == strSel)
                {
                    MyPage.ImportPlot(FileImport(GetImportFileName("csv")));
                    return;
                }
            }
        }

        /// <summary>
        /// Clears the loaded definition, every page and every variable list, and resets the load
        /// flags and MffVersion, so the next file or product definition starts from nothing.
        /// </summary>
        public void RemoveScreens()
        {
            if (ProductGuiList != null)
            {
                ProductGuiList.Clear();
            }
            if (log_recording_list != null)
            {
                log_recording_list.Clear();
            }
            if(SplitBarList != null)
            {
                SplitBarList.Clear();
            }
            // The split bar list is reseeded with the two splits that are part of the form itself
            // and survive the clear.
            SplitBarList.Add(TopSplit);
            SplitBarList.Add(MonScreen.MonSplit);
            MonScreen.RemoveMonitorScreens();
            RemoveGageScreens();
            RemoveSettingsScreens();
            RemoveTableScreens();
            RemovePlotScreens();
            RemoveNotesScreens();
            // The screens are removed before the tabs that hold them and before the variable lists
            // they use are cleared.
            RemoveTabs();
            ToolStripButtonRemoveAll();
            if (SettingsVarList != null)
            {
                SettingsVarList.Clear();
            }
            if (TableVarList != null)
            {
                TableVarList.Clear();
            }
            if (AxisVarList != null)
            {
                AxisVarList.Clear();
            }
            if (PlotVarList != null)
            {
                PlotVarList.Clear();
            }
            if (TabVarList != null)
            {
                TabVarList.Clear();
            }
            if (GridVarList != null)
            {
                GridVarList.Clear();
            }
            if (NotesVarList != null)
            {
                NotesVarList.Clear();
            }
            if (UnitsVarList != null)
            {
                UnitsVarList.Clear();
            }
            if (LimitsVarList != null)
            {
                LimitsVarList.Clear();
            }
            if (TextVarList != null)
            {
                TextVarList.Clear();
            }
            if (MonitorVarList != null)
            {
                MonitorVarList.Clear();
            }
            if (EnableVarList != null)
            {
                EnableVarList.Clear();
            }
            // Resetting MffVersion to 0 makes DataChange fall back to its plain path until a new
            // definition sets the version again.
            BuildTabsDone = false;
            iniLoaded = false;
            MffLoaded = false;
            DataLoaded = false;
            MffVersion = 0;

        }

        /// <summary>
        /// Disposes each settings page before clearing the list, since clearing the list alone
        /// would leave the controls undisposed; the setting variables are cleared too.
        /// </summary>
        private void RemoveSettingsScreens()
        {
            if (SettingsPageList != null)
            {
                foreach (PageSettings s in SettingsPageList)
                {
                    if (s != null)
                    {
                        s.Dispose();
                    }
                }
                SettingsPageList.Clear();
            }
            if (SettingsVarList != null)
            {
                SettingsVarList.Clear();
            }
        }

        /// <summary>
        /// Also clears the axis variables, since table pages are where axes are used.
        /// </summary>
        private void RemoveTableScreens()
        {
            if (TablePageList != null)
            {
                foreach (PageTable s in TablePageList)
                {
                    if (s != null)
                    {
                        s.Dispose();
                    }
                }
                TablePageList.Clear();
            }
            if (TableVarList != null)
            {
                TableVarList.Clear();
            }
            if (AxisVarList != null)
            {
                AxisVarList.Clear();
            }
        }

        private void RemovePlotScreens()
        {
            if (PlotPageList != null)
            {
                foreach (PagePlot s in PlotPageList)
                {
                    if (s != null)
                    {
                        s.Dispose();
                    }
                }
                PlotPageList.Clear();
            }
            if (PlotVarList != null)
            {
                PlotVarList.Clear();
            }
        }

        private void RemoveNotesScreens()
        {
            if (SettingsPageList != null)
            {
                foreach (PageNotes s in NotesPageList)
                {
                    if (s != null)
                    {
                        s.Dispose();
                    }
                }
                NotesPageList.Clear();
            }
            if (NotesVarList != null)
            {
                NotesVarList.Clear();
            }
        }

        /// <summary>
        /// Removes the last gage tab repeatedly until only the first one remains; that first tab is
        /// never removed here.
        /// </summary>
        private void RemoveGageScreens()
        {
            while (TabCtlGages.TabCount > 1)
            {
                RemoveLastGageScn();
            }
        }

        /// <summary>
        /// Clears the top tab control's pages and the form's own tab list together so they stay in
        /// step.
        /// </summary>
        public void RemoveTabs()
        {
            if (TabCtlTop != null && TabCtlTop.TabPages != null && TabCtlTop.TabPages.Count > 0)
            {
                TabCtlTop.TabPages.Clear();
            }
            TabPageList.Clear();
        }

        /// <summary>
        /// Saves a copy under a new name and then converts the product to that file, unless a
        /// product is connected with no file loaded; in that case the file is written but the form
        /// stays tied to the product.
        /// </summary>
        private void FileSaveAs()
        {
            string FileName = SaveAsMff(true);
            if (FileName.Length > 0)
            {
                if ((FileGuiName.Length == 0 && ProductConnected == false) || (FileGuiName.Length > 0))
                {
                    ConvertProductToFile(FileName);
                    if (FileName.Contains('.'))
                    {
                        // The folder becomes the product's last path and is stored in the product
                        // ini, so the next open dialog starts there.
                        LastProductPath = Path.GetDirectoryName(FileName);
                        SaveProductIni();
                    }
                    ClearDirtyData();
                    ReqShowAllGui = true;
                }
            }
        }

        /// <summary>
        /// Overwrites the loaded file in place, checking limits first; nothing happens when no file
        /// is loaded or its folder no longer exists.
        /// </summary>
        private void SaveMffFile()
        {
            if (FileGuiName.Length > 0)
            {
                string TempDir = Path.GetDirectoryName(FileGuiName);
                if (Directory.Exists(TempDir))
                {
                    FileWriteMff(FileGuiName, true);
                    ShowDataEnd();
                    ClearDirtyData();
                }
            }
        }

        /// <summary>
        /// Returns the saved file name, or an empty string when the view folder is missing, the
        /// dialog is cancelled or the user declines to save after a limit warning.
        /// </summary>
        public string SaveAsMff(bool CheckLimits)
        {
            string FileName = "";
            string FolderName = main_hub.GetViewFilePath(GetProductPn());
            if (Directory.Exists(FolderName))
            {
                SaveFileDialog cSaveFileDialog1 = new SaveFileDialog();
                cSaveFileDialog1.InitialDirectory = FolderName;
                int i;
                string TempName = "";
                // Offers "User01.mff" or the first free number up to 98, as FileExport does for
                // csv files.
                for (i = 1; i < 99; i++)
                {
                    TempName = "User" + i.ToString("D02") + ".mff";
                    if (!File.Exists(FolderName + "\\" + TempName))
                    {
                        break;
                    }
                }
                cSaveFileDialog1.FileName = TempName;
                cSaveFileDialog1.Filter = "mff files (*.mff)|*.mff";
                cSaveFileDialog1.DefaultExt = "mff";
                cSaveFileDialog1.FilterIndex = 1; //index for first item
                cSaveFileDialog1.RestoreDirectory = true;
                if (cSaveFileDialog1.ShowDialog() == DialogResult.OK && cSaveFileDialog1 != null)
                {
                    FileName = cSaveFileDialog1.FileName;
                    if (!main_hub.MatchFileExtention(FileName, "mff"))
                    {
                        FileName += ".mff";
                    }
                    // Limits are checked here, before writing, which is why FileWriteMff is called
                    // with false just below.
                    string ErrMsg = CheckLimits ? CheckSendLimits() : "";
                    if (ErrMsg.Length > 0 && !AskToSave(ErrMsg))
                    {
                        cSaveFileDialog1.Dispose();
                        return "";
                    }
                    FileWriteMff(FileName, false);
                    // The status label shows the new file name only when the product's serial
                    // number equals the hub's strFile value.
                    if (GetProductSn() == main_hub.strFile)
                    {
                        BottomRightLabel.Text = FileName;
                    }
                    ShowDataEnd();
                    DirtyFlag = false;
                }
                if (cSaveFileDialog1 != null)
                {
                    cSaveFileDialog1.Dispose();
                }
            }
            return FileName;
        }

        /// <summary>
        /// Writes a backup of the current data to a Backups folder under the product's view folder,
        /// creating that folder when needed, with names like "&lt;pn&gt;_&lt;sn&gt;_Backup01.mff".
        /// A write failure is not caught here and reaches the caller.
        /// </summary>
        public void SaveAsMffUpgrade(bool CheckLimits)
        {
            string BackupFolder = "Backups";

            string FolderName = main_hub.GetViewFilePath(GetProductPn()) + "\\" + BackupFolder;
            List<String> TempList = new List<String>();
            if (Directory.Exists(FolderName))
            {
                int i;
                string TempName = "";
                for (i = 1; i < 99; i++)
                {
                    TempName = GetProductPn() + "_" + GetProductSn() + "_Backup" + i.ToString("D02") + ".mff";
                    if (!File.Exists(FolderName + "\\" + TempName))
                    {
                        break;
                    }
                }
                // The lines are built in memory first and written in a single call.
                TempList = SaveLinesForUpgrade(TempName);
                File.WriteAllLines(FolderName + "\\" + TempName, TempList);
            }
            else
            {
                FolderName = main_hub.GetViewFilePath(GetProductPn());
                Directory.CreateDirectory(string.Format("{0}/{1}", FolderName, BackupFolder));
                string BackupPath = FolderName + "\\" + BackupFolder;
                int i;
                string TempName = "";
                for (i = 1; i < 99; i++)
                {
                    TempName = GetProductPn() + "_" + GetProductSn() + "_Backup" + i.ToString("D02") + ".mff";
                    if (!File.Exists(BackupPath + "\\" + TempName))
                    {
                        break;
                    }
                }
                TempList = SaveLinesForUpgrade(TempName);
                File.WriteAllLines(BackupPath + "\\" + TempName, TempList);
            }
        }

        /// <summary>
        /// Builds the same lines as FileWriteMff, in the same order, but into a list; on an
        /// exception the error message names the file and folder, and the lines gathered so far are
        /// returned.
        /// </summary>
        public List<string> SaveLinesForUpgrade(string UserName)
        {
            List<string> TempList = new List<string>();
            string WrBuf;
            string DcAdr = "2B";
            try
            {
                foreach (string s in ProductGuiList)
                {
                    TempList.Add(s);
                }
                foreach (SettingVar v in SettingsVarList)
                {
                    // Every data line is the fixed prefix followed by the variable's own text and
                    // a two-digit hex checksum of everything before it.
                    WrBuf = "HF9" + DcAdr + v.get_mff_data();
                    WrBuf += GetCkSum(WrBuf);
                    TempList.Add(WrBuf);
                }
                foreach (AxisVar v in AxisVarList)
                {
                    // Axis lines step the start index by 4, so an axis of 10 cells gives lines
                    // starting at cells 1, 5 and 9.
                    for (int i = 1; i <= v.GetCellCnt(); i += 4)
                    {
                        WrBuf = "HF9" + DcAdr + v.get_mff_data(i);
                        WrBuf += GetCkSum(WrBuf);
                        TempList.Add(WrBuf);
                    }
                }
                foreach (TableVar v in TableVarList)
                {
                    if (!v.UsesExternalAxis())
                    {
                        for (int i = 1; i <= v.GetRowCnt(); i += 4)
                        {
                            WrBuf = "HF9" + DcAdr + v.get_mff_col_header(i);
                            WrBuf += GetCkSum(WrBuf);
                            TempList.Add(WrBuf);
                        }
                        for (int i = 1; i <= v.GetColCnt(); i += 4)
                        {
                            WrBuf = "HF9" + DcAdr + v.get_mff_row_header(i);
                            WrBuf += GetCkSum(WrBuf);
                            TempList.Add(WrBuf);
                        }
                    }
                    for (int row = 1; row <= v.GetRowCnt(); row++)
                    {
                        for (int col = 1; col <= v.GetColCnt(); col += 4)
                        {
                            WrBuf = "HF9" + DcAdr + v.get_mff_data(row, col);
                            WrBuf += GetCkSum(WrBuf);
                            TempList.Add(WrBuf);
                        }
                    }
                }
                foreach (PlotVar v in PlotVarList)
                {
                    // AllDataBlack is called on each plot before its points are read.
                    v.AllDataBlack();
                    for (int trc = 1; trc <= v.GetTraceCnt(); trc++)
                    {
                        for (int pt = 1; pt <= v.GetPointCount(trc); pt += 4)
                        {
                            WrBuf = "HF9" + DcAdr + v.get_mff_data(trc, pt);
                            WrBuf += GetCkSum(WrBuf);
                            TempList.Add(WrBuf);
                        }
                    }
                }
                foreach (NotesVar v in NotesVarList)
                {
                    List<String> NoteLines = v.get_mff_lines();
                    foreach (string NoteLine in NoteLines)
                    {
                        WrBuf = "HF9" + DcAdr + NoteLine;
                        WrBuf += GetCkSum(WrBuf);
                        TempList.Add(WrBuf);
                    }
                }
                // The fixed 0204 line closes the data lines and comes before the Properties
                // section that LoadFileData reads trace names from.
                WrBuf = "HF9" + DcAdr + "0204;";
                WrBuf += GetCkSum(WrBuf);
                TempList.Add(WrBuf);
                TempList.Add("");
                TempList.Add("<Properties>");
                foreach (PlotVar v in PlotVarList)
                {
                    if (v != null)
                    {
                        foreach (TraceVar t in v.TraceList)
                        {
                            if(t != null)
                            {
                                if (t.UserName.Length > 0)
                                {
                                    // Only traces with a user name are written, in the
                                    // "<TraceName>P1.T2=name</TraceName>" form that LoadFileData
                                    // parses back.
                                    TempList.Add("\t<TraceName>" + v.Id + ".T" + t.trace_number.ToString() + "=" + t.UserName + "</TraceName>");
                                }
                            }
                        }
                    }
                }
                TempList.Add("</Properties>");
            }
            catch (Exception ex)
            {
                main_hub.ShowCatchMsg("SaveLinesForUpgrade " + ex.Message + " File Name: " + UserName + " File Location: " + main_hub.GetViewFilePath(GetProductPn()));
            }
            return TempList;

        }

        /// <summary>
        /// Lets the user save converted data, starting from the given full path; the file is
        /// written without a limit check, and a missing folder or a cancelled dialog writes
        /// nothing.
        /// </summary>
        public void SaveConvertFile(string FileName)
        {
            string NewFileName = "";
            string FolderName = Path.GetDirectoryName(FileName);
            if (Directory.Exists(FolderName))
            {
                SaveFileDialog cSaveFileDialog1 = new SaveFileDialog();
                cSaveFileDialog1.InitialDirectory = FolderName;
                cSaveFileDialog1.FileName = FileName;
                cSaveFileDialog1.Filter = "mff files (*.mff)|*.mff";
                cSaveFileDialog1.DefaultExt = "mff";
                cSaveFileDialog1.FilterIndex = 1; //index for first item
                cSaveFileDialog1.RestoreDirectory = true;
                if (cSaveFileDialog1.ShowDialog() == DialogResult.OK && cSaveFileDialog1 != null)
                {
                    NewFileName = cSaveFileDialog1.FileName;
                    if (!main_hub.MatchFileExtention(NewFileName, "mff"))
                    {
                        NewFileName += ".mff";
                    }
                    FileWriteMff(NewFileName, false);
                }
                if (cSaveFileDialog1 != null)
                {
                    cSaveFileDialog1.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns the view folder joined to the first free name from "Converted01.mff" to
        /// "Converted98.mff"; when the folder is missing the name part is empty and only the folder
        /// with a trailing backslash is returned.
        /// </summary>
        public string GetConvertFileName()
        {
            string FileName = "";
            string FolderName = main_hub.GetViewFilePath(GetProductPn());
            if (Directory.Exists(FolderName))
            {
                int i;
                string TempName = "";
                for (i = 1; i < 99; i++)
                {
                    TempName = "Converted" + i.ToString("D02") + ".mff";
                    if (!File.Exists(FolderName + "\\" + TempName))
                    {
                        break;
                    }
                }
                FileName = TempName;
            }
            return FolderName + "\\" + FileName;
        }

        /// <summary>
        /// With CheckLimits the user can stop the save after a limit warning. The file is created
        /// or overwritten, and a failure shows the hub's error message and may leave a partly
        /// written file.
        /// </summary>
        public void FileWriteMff(string FileName, bool CheckLimits)
        {
            if (CheckLimits)
            {
                string ErrMsg = CheckSendLimits();
                if (ErrMsg.Length > 0)
                {
                    bool SaveIt = AskToSave(ErrMsg);
                    if (!SaveIt)
                    {
                        return;
                    }
                }
            }
            string DcAdr = "2B";
            string WrBuf = "";
            try
            {
                using (StreamWriter writer = new StreamWriter(FileName))
                {
                    // The definition lines come first, unchanged, so the file can be decoded again
                    // in the same order when it is loaded.
                    foreach (string s in ProductGuiList)
                    {
                        writer.WriteLine(s);
                    }
                    foreach (SettingVar v in SettingsVarList)
                    {
                        WrBuf = "HF9" + DcAdr + v.get_mff_data();
                        WrBuf += GetCkSum(WrBuf);
                        writer.WriteLine(WrBuf);
                    }
                    foreach (AxisVar v in AxisVarList)
                    {
                        for (int i = 1; i <= v.GetCellCnt(); i += 4)
                        {
                            WrBuf = "HF9" + DcAdr + v.get_mff_data(i);
                            WrBuf += GetCkSum(WrBuf);
                            writer.WriteLine(WrBuf);
                        }
                    }
                    foreach (TableVar v in TableVarList)
                    {
                        // Tables that use an external axis get no header lines here, since their
                        // axis is written with the axis variables above.
                        if (!v.UsesExternalAxis())
                        {
                            for (int i = 1; i <= v.GetRowCnt(); i += 4)
                            {
                                WrBuf = "HF9" + DcAdr + v.get_mff_col_header(i);
                                WrBuf += GetCkSum(WrBuf);
                                writer.WriteLine(WrBuf);
                            }
                            for (int i = 1; i <= v.GetColCnt(); i += 4)
                            {
                                WrBuf = "HF9" + DcAdr + v.get_mff_row_header(i);
                                WrBuf += GetCkSum(WrBuf);
                                writer.WriteLine(WrBuf);
                            }
                        }
                        // Each table row gets its own lines, with the column start stepping by 4,
                        // so a row of 6 columns gives lines starting at columns 1 and 5.
                        for (int row = 1; row <= v.GetRowCnt(); row++)
                        {
                            for (int col = 1; col <= v.GetColCnt(); col += 4)
                            {
                                WrBuf = "HF9" + DcAdr + v.get_mff_data(row, col);
                                WrBuf += GetCkSum(WrBuf);
                                writer.WriteLine(WrBuf);
                            }
                        }
                    }
                    foreach (PlotVar v in PlotVarList)
                    {
                        v.AllDataBlack();
                        for (int trc = 1; trc <= v.GetTraceCnt(); trc++)
                        {
                            // Each plot trace is written separately, with the point start stepping
                            // by 4 up to that trace's own point count.
                            for (int pt = 1; pt <= v.GetPointCount(trc); pt += 4)
                            {
                                WrBuf = "HF9" + DcAdr + v.get_mff_data(trc, pt);
                                WrBuf += GetCkSum(WrBuf);
                                writer.WriteLine(WrBuf);
                            }
                        }
                    }
                    foreach (NotesVar v in NotesVarList)
                    {
                        List<String> NoteLines = v.get_mff_lines();
                        foreach (string NoteLine in NoteLines)
                        {
                            WrBuf = "HF9" + DcAdr + NoteLine;
                            WrBuf += GetCkSum(WrBuf);
                            writer.WriteLine(WrBuf);
                        }
                    }
                    WrBuf = "HF9" + DcAdr + "0204;";
                    WrBuf += GetCkSum(WrBuf);
                    writer.WriteLine(WrBuf);
                    writer.WriteLine("");
                    writer.WriteLine("<Properties>");
                    foreach (PlotVar v in PlotVarList)
                    {
                        if (v != null)
                        {
                            foreach (TraceVar t in v.TraceList)
                            {
                                if (t != null)
                                {
                                    if (t.UserName.Length > 0)
                                    {
                                        writer.WriteLine("\t<TraceName>" + v.Id + ".T" + t.trace_number.ToString() + "=" + t.UserName + "</TraceName>");
                                    }
                                }
                            }
                        }
                    }
                    writer.WriteLine("</Properties>");
                }
            }
            catch (Exception ex)
            {
                main_hub.ShowCatchMsg("FileWriteMff  " + ex.Message);
            }

        }

        /// <summary>
        /// Adds up the character codes modulo 256 and returns the two's complement as two hex
        /// digits, so the line's codes plus the checksum total 0 modulo 256. For "AB" the sum is 65
        /// + 66 = 131, and -131 &amp; 0xFF = 125, giving "7D"; a sum of 0 gives "00".
        /// </summary>
        private string GetCkSum(string Buff)
        {
            int CkSum = 0;
            int index;
            int BuffLen = Buff.Length;
            for (index = 0; index < BuffLen; index++)
            {
                CkSum += (int)Buff[index];
                CkSum &= 0x0FF;
            }
            CkSum &= 0x0FF;
            CkSum = -CkSum;
            CkSum &= 0x0ff;
            string Cbuf = CkSum.ToString("X02");
            return Cbuf;
        }

        public bool IsEnglish()
        {
            if (LangSelect == select_language.LANGUAGE_ENGLISH)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Called when a value is edited. The change is always logged, marked dirty and flagged for
        /// transfer; with an MffVersion of 4 or more it is also sent or queued by the variable's
        /// first letter. Older versions leave the transfer to the code that reads ReqXferDirty.
        /// </summary>
        public void DataChange(string strVariable, int RowTraceSel, int ColSel)
        {
            LogDataChange(strVariable, RowTraceSel, ColSel);
            SetVariableDirty(strVariable, RowTraceSel, true);
            ReqXferDirty = 1;
            DataRetryCnt = 0;
            if (MffVersion >= 4)
            {
                // A non-empty ReqXferVar means an earlier queued transfer is still pending, so
                // this call only clears it and sends nothing for the new change.
                if (ReqXferVar.Length > 0)
                {
                    ReqXferVar = "";
                }
                else
                {
                    if (strVariable.StartsWith("S"))
                    {
                        // A setting is sent at once, followed by the end-of-data send, its dirty
                        // mark and the pending transfer are cleared, and a read request for that
                        // one variable follows so the shown value comes back from the product.
                        SettingVar MySetting = FindSettingVar(strVariable);
                        if (MySetting != null)
                        {
                            ProductSendPgn(MySetting.get_loaded_mff_data(RawMffVersion));
                            ProductSendEod();
                            SetVariableDirty(strVariable, RowTraceSel, false);
                            ReqXferDirty = 0;
                            ReqProductData = true;
                            VerifyFlag = false;
                            ProductSendPgn("0201;0;07;" + strVariable + ",0,0;");
                        }
                    }
                    if (strVariable.StartsWith("A"))
                    {
                        // Axis changes queue the whole axis, with row and column 0.
                        ReqXferVar = strVariable;
                        ReqXferRowTrace = 0;
                        ReqXferCol = 0;
                    }
                    if (strVariable.StartsWith("T"))
                    {
                        // Table changes queue the edited row and column.
                        ReqXferVar = strVariable;
                        ReqXferRowTrace = RowTraceSel;
                        ReqXferCol = ColSel;
                    }
                    if (strVariable.StartsWith("P"))
                    {
                        PlotVar MyPlot = FindPlotVar(strVariable);
                        if (MyPlot != null)
                        {
                            // The trace's reply is marked as loaded up to its full point count
                            // before the plot is queued.
                            int PointCnt = MyPlot.GetPointCount(RowTraceSel);
                            MyPlot.SetReplyLoaded(RowTraceSel, PointCnt);
                        }
                        ReqXferVar = strVariable;
                    }
                }
            }
            // Set on both paths, so the form counts as unsaved and unverified after any edit.
            DirtyFlag = true;
            VerifyFlag = false;
        }

        /// <summary>
        /// Sends an edited setting at once, marks the form unsaved and asks the parent to redraw
        /// every screen. The read request after the send names the variable only when MffVersion is
        /// 4 or more; an unknown variable sends nothing but still marks the form dirty.
        /// </summary>
        public void SettingsChange(string strVariable)
        {
            DataRetryCnt = 0;
            SettingVar TempVar = FindSettingVar(strVariable);
            if (TempVar != null)
            {
                LogDataChange(strVariable, 0, 0);
                ProductSendPgn(TempVar.get_loaded_mff_data(RawMffVersion));
                ProductSendEod();
                ReqXferVar = strVariable;
                if (MffVersion >= 4)
                {
                    ProductSendPgn("0201;0;07;" + strVariable + ",0,0;");
                }
                else
                {
                    ProductSendPgn("0201;0;03;");
                }
            }
            DirtyFlag = true;
            VerifyFlag = false;
            ParentProduct.ReqShowAllGui = true;
        }

        /// <summary>
        /// Builds a fixed-column log line: "Note_" padded to 12 characters, then the 23-character
        /// timestamp, padded from 35 to 39, then the message. Each Substring cuts the text back
        /// after it has been padded with spaces, which fixes the column widths.
        /// </summary>
        private void LogDataChange(string strVariable, int RowTraceSel, int ColSel)
        {
            string TempString = "Note_";
            TempString += "         ";
            TempString = TempString.Substring(0, 12);
            TempString += DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.fff");
            TempString += "         ";
            TempString = TempString.Substring(0, 39);
            TempString += ("DataChange for P/N " + ParentProduct.GetProductPn() + ", S/N " + ParentProduct.GetProductSn());
            TempString += ", " + strVariable;
            TempString += ", Row " + RowTraceSel.ToString() + ", Col " + ColSel.ToString() + "\n";
                ParentProduct.main_hub.AddToLogQue(TempString);
        }

        /// <summary>
        /// An empty variable name matches every settings, table, axis, plot and notes variable, so
        /// this can mark or clear them all at once.
        /// </summary>
        public void SetVariableDirty(string strVariable, int TraceSel, bool MyDirty)
        {
            foreach (SettingVar v in SettingsVarList)
            {
                if (v.Id == strVariable || strVariable.Length == 0)
                {
                    v.SetDirty(MyDirty);
                }
            }
            foreach (TableVar v in TableVarList)
            {
                if (v.Id == strVariable || strVariable.Length == 0)
                {
                    v.SetDirty(MyDirty);
                }
            }
            foreach (AxisVar v in AxisVarList)
            {
                if (v.Id == strVariable || strVariable.Length == 0)
                {
                    v.SetDirty(MyDirty);
                }
            }
            foreach (PlotVar v in PlotVarList)
            {
                if (v.Id == strVariable || strVariable.Length == 0)
                {
                    v.SetTraceDirty(MyDirty, TraceSel);
                }
            }
            // A plot id with trace 0 also sets trace 0 of every plot variable, not only the one
            // named.
            if (strVariable.StartsWith("P") && TraceSel == 0)
            {
                foreach (PlotVar v in PlotVarList)
                {
                    v.SetTraceDirty(MyDirty, 0);
                }
            }
            foreach (NotesVar v in NotesVarList)
            {
                if (v.Id == strVariable || strVariable.Length == 0)
                {
                    v.SetDirty(MyDirty);
                }
            }
        }

        /// <summary>
        /// When a file is loaded, the select box is shown so the user chooses what to send; with no
        /// file, a full transfer is requested through ReqXferAll.
        /// </summary>
        private void SendToProduct()
        {
            if (FileGuiName.Length > 0)
            {
                main_hub.SelectBox.ShowSelectBox(this);
            }
            else
            {
                ReqXferAll = 1;
            }
        }

    }
}
