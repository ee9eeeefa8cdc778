/*
 * Holds the window side of a product form: the constructor creates the form's lists, dialog boxes
 * and touch handlers, and the close, move and resize overrides keep the window hidden or remember
 * its bounds. ProductTicTimer is the periodic driver; each call runs receive, transfer, alert,
 * monitor, GUI and upgrade steps in a fixed order behind a busy flag. Saved preference lines are
 * applied by the Decode methods, most of which split one "key=value" line on '=' and ignore it
 * unless exactly two parts result. Several of them also split the key on commas and read a page
 * number, plot name or key name from its second field. Trace import lines are buffered by
 * SaveTraceImport and applied later in one pass, and ProductQue is a first-in first-out queue of
 * ProductPackage messages.
 */
using System.Windows.Forms;
using System.Drawing;
using System;
using System.IO;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Threading;
using System.Management;

namespace ZendaTia
{
    public partial class ProductForm : WMTouchForm
    {
        private int xfer_file_idx = -1;
        private string xfer_file_name = "";
        private string LastDaqReqFileName = "";
        /// <summary>
        /// The user level the GUI should show. UserLevel copies it into GuiUserLevel on a tick when
        /// the two differ, then saves the ini and rebuilds the screens.
        /// </summary>
        public int RequestedUserLevel = 1;
        public int DisplayedUserLevel = -1;
        public string LastProductPath = "";
        public string FileGuiName = "";
        public string LogGuiName = "";
        /// <summary>
        /// Set from a preference line by DecodeCheckForUpgrade, which writes 0 here when the value
        /// is not a number.
        /// </summary>
        public int CheckForUpgrade = 1;
        public string ReqFileName = "";
        public string ReqXferVar = "";
        public bool XferIdle = true;
        public string PartAppVersion = "";
        public string PartAppDateCode = "";
        public bool EnableRangeChecking = true;
        public bool ProductSelected = true;
        private string HwdPartNumber = "";
        private string HwdPartDescription = "";
        public string HwdVersion = "";
        private string HwdDateCode = "";
        public string BootloaderVersion = "";
        private string BootloaderDateCode = "";
        /// <summary>
        /// Last size and location seen while the window was in the Normal state. SaveWindowData
        /// leaves them alone while maximized or minimized, so they keep the restored bounds.
        /// </summary>
        public Size m_WindowSize = new Size(0, 0);
        public Point m_WindowLocation = new Point(0, 0);
        private int Mff3GuiListTimeOut = 20;
        public string strTabRowText = "";
        public int TableMathIndex = -1;
        private DateTime MonSyncTime = DateTime.Now;
        /// <summary>
        /// Six text values filled only by DecodeUserFuncKey, one for each key name F1 through F6.
        /// </summary>
        private string strFunctionKey_1 = "";
        private string strFunctionKey_2 = "";
        private string strFunctionKey_3 = "";
        private string strFunctionKey_4 = "";
        private string strFunctionKey_5 = "";
        private string strFunctionKey_6 = "";

        /// <summary>
        /// All lists and dialog boxes are created here before InitProductForm and SetProductFont
        /// run. The form starts hidden, and a live unit also gets upgraded icons and sets
        /// ReloadMff.
        /// </summary>
        public ProductForm(ProductDir MyDir, MainHub MyHub, bool LiveUnit)
        {
            main_hub = MyHub;
            product_dir = MyDir;
            FormBorderStyle = FormBorderStyle.Sizable;
            MaximizeBox = true;
            MinimizeBox = true;
            // ParentProduct has to point at this form before ProductAlgebra is built, because the
            // Algebra constructor receives ParentProduct as its argument.
            ParentProduct = this;
            this.Visible = false;
            Size = new Size(800, 600);
            Location = new Point(100, 100);
            // The minimum is set after Size, and WinForms grows a form that is smaller than its
            // MinimumSize, so the starting 800 by 600 size becomes 800 by 700.
            this.MinimumSize = new Size(700, 700);
            OrigFont = this.Font;
            BlueToothBox = new BlueToothForm(this);
            RangeBox = new FormRangeError(this, "Data Out of Range");
            ClampBox = new FormRangeError(this, "Out of Range Data Clamped");
            NoReplyBox = new FormRangeError(this, "No Reply Errors");
            CompareBox = new FormRangeError(this, "Compare Data Error");
            VerifyBox = new FormVerify(main_hub, this);
            SplitBarList = new List<SplitBar>();
            TabControlList = new List<cTabCtl>();
            TabUserLevelList = new List<cTabUserLevel>();
            UserLevelList = new List<cTabUserLevel>();
            SettingsPageList = new List<PageSettings>();
            TablePageList = new List<PageTable>();
            PlotPageList = new List<PagePlot>();
            NotesPageList = new List<PageNotes>();
            GagePageList = new List<PageGage>();
            TabPageList = new List<cTabPage>();
            TabVarList = new List<TabVariable>();
            SettingsVarList = new List<SettingVar>();
            TableVarList = new List<TableVar>();
            AxisVarList = new List<AxisVar>();
            PlotVarList = new List<PlotVar>();
            GridVarList = new List<GridVar>();
            NotesVarList = new List<NotesVar>();
            UnitsVarList = new List<UnitVar>();
            LimitsVarList = new List<LimitVar>();
            TextVarList = new List<TextVar>();
            MonitorVarList = new List<MonitorVar>();
            ButtonVarList = new List<ButtonVar>();
            BallVarList = new List<BallVar>();
            EnableVarList = new List<EnableVar>();
            FileSelectVarList = new List<FileSelectVar>();
            TwoTableMathList = new List<cTwoTableMath>();
            TraceImportList = new List<string>();
            ProductQue = new Queue<ProductPackage>();
            Mff3GuiListFile = new List<string>();
            Mff3GuiListA = new List<string>();
            Mff3GuiListB = new List<string>();
            Mff3GuiListC = new List<string>();
            ProductGuiList = new List<string>();
            ProductAlgebra = new Algebra(ParentProduct);
            recording_list = new List<Recording>();
            log_recording_list = new List<string>();
            CustomColorList = new List<int>();
            MffTwoConvert = new MffTwo(this);
            InitProductForm();
            SetProductFont(main_hub.SizedFont, main_hub.TitleFont, main_hub.BoldFont);
            ProductHelp = new HelpVar(GetProductPn() + ".txt");
            Icon = main_hub.IxmetorIcon;
            ShowProductLabel();
            // The touch handlers later overwrite this label with contact coordinates.
            BottomRightLabel.Text = GetProductPn() + "  S/N " + GetProductSn();
            AlertTextList = new List<AlertData>();
            ActiveAlertList = new List<AlertData>();
            HistoryAlertList = new List<AlertData>();
            if (LiveUnit)
            {
                UpgradeIcons(true);
                ReloadMff = true;
            }
            LogPlayBackList = new List<TimeBlockItem>();
            MonPlot = new FormMonPlot(this);
            touchColor = new TouchColor();
            ActiveStrokes = new CollectionOfStrokes();
            FinishedStrokes = new CollectionOfStrokes();
            // These three handlers keep ActiveStrokes, which holds strokes in progress by contact
            // id, and FinishedStrokes, which holds strokes that have ended.
            Touchdown += OnTouchDownHandler;
            Touchup += OnTouchUpHandler;
            TouchMove += OnTouchMoveHandler;
            TimedMsgBox = new FormTimedMsg();
        }
        /// <summary>
        /// Each owned dialog is disposed and then set to null, so a second call to Dispose skips
        /// it. The designer components are disposed only when disposing is true.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (ConvertBox != null)
            {
                ConvertBox.Dispose();
                ConvertBox = null;
            }
            if (RangeBox != null)
            {
                RangeBox.Dispose();
                RangeBox = null;
            }
            if (CompareBox != null)
            {
                CompareBox.Dispose();
                CompareBox = null;
            }
            if (VerifyBox != null)
            {
                VerifyBox.Dispose();
                VerifyBox = null;
            }
            if (UpgradeBox != null)
            {
                UpgradeBox.Dispose();
                UpgradeBox = null;
            }
            if (BlueToothBox != null)
            {
                BlueToothBox.Dispose();
                BlueToothBox = null;
            }
            if (MonPlot != null)
            {
                MonPlot.Dispose();
                MonPlot = null;
            }
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Closing is cancelled by default, so the close box only hides the window. It really
            // closes only during a hub-wide or Windows shutdown, and then the product preferences
            // are saved first.
            e.Cancel = true;
            if (e.CloseReason == CloseReason.WindowsShutDown)
            {
                SaveProductIni();
                e.Cancel = false;
                base.OnFormClosing(e);
                return;
            }
            // Outside a Windows shutdown, a close that the hub started saves the ini and lets the
            // form close. Any other close asks the hub to exit everything.
            if (e.CloseReason != CloseReason.WindowsShutDown)
            {
                if (main_hub.ShutDownActive)
                {
                    SaveProductIni();
                    e.Cancel = false;
                    base.OnClosing(e);
                    return;
                }
                // If TryExitAll returns false, the close stays cancelled and the window is hidden
                // and marked unselected. If it returns true, nothing else happens here and
                // e.Cancel stays true.
                if (!main_hub.TryExitAll())
                {
                    product_dir.Selected = false;
                    this.Visible = false;
                }
            }
        }
        /// <summary>
        /// Returns 0 when there are no unsaved changes. Otherwise it returns the PromptFileSave
        /// result: 1 after a save, 2 for no, 3 for cancel.
        /// </summary>
        public int OkToExit()
        {
            int Answer = 0;
            if (DirtyFlag)
            {
                Answer = PromptFileSave();
            }
            return Answer;
        }
        /// <summary>
        /// Resize end, move and load each capture the current bounds, so m_WindowSize and
        /// m_WindowLocation follow the window while it is in the Normal state.
        /// </summary>
        protected override void OnResizeEnd(EventArgs e)
        {
            base.OnResizeEnd(e);
            SaveWindowData();
        }
        protected override void OnMove(EventArgs e)
        {
            base.OnMove(e);
            SaveWindowData();
        }
        protected override void OnLoad(EventArgs e)
        {
            // The bounds are captured before base.OnLoad raises the Load event.
            SaveWindowData();
            base.OnLoad(e);
        }
        /// <summary>
        /// Shows the contact point in the title and the bottom-right label, replacing the part and
        /// serial text. A stroke already active under the same id is finished and a repaint is
        /// requested, and no new stroke starts. Otherwise a new stroke is opened for that id,
        /// colored by whether this is the primary contact.
        /// </summary>
        private void OnTouchDownHandler(object sender, WMTouchEventArgs e)
        {
            string sMsg = "TouchDown X = " + e.ContactX.ToString() + "  Y = " + e.ContactY.ToString();
            this.Text = sMsg;
            BottomRightLabel.Text = sMsg;
            // A second touch-down with an id that is still active closes the earlier stroke
            // instead of starting another one.
            Stroke MyStroke = ActiveStrokes.Get(e.Id);
            if (MyStroke != null)
            {
                FinishedStrokes.Add(MyStroke);
                ActiveStrokes.Remove(e.Id);
                this.Invalidate();
                return;
            }
            Stroke NewStroke = new Stroke();
            NewStroke.Color = touchColor.GetColor(e.IsPrimaryContact);
            NewStroke.Id = e.Id;
            ActiveStrokes.Add(NewStroke);
        }
        /// <summary>
        /// Ends the stroke for this contact id, if one is active, by moving it to FinishedStrokes
        /// and invalidating the form. An unknown id only updates the text.
        /// </summary>
        private void OnTouchUpHandler(object sender, WMTouchEventArgs e)
        {
            string sMsg = "TouchUp X = " + e.ContactX.ToString() + "  Y = " + e.ContactY.ToString();
            this.Text = sMsg;
            BottomRightLabel.Text = sMsg;
            Stroke MyStroke = ActiveStrokes.Get(e.Id);
            if (MyStroke != null)
            {
                FinishedStrokes.Add(MyStroke);
                ActiveStrokes.Remove(e.Id);
                this.Invalidate();
            }
        }
        /// <summary>
        /// Adds the contact location to the active stroke for this id and draws only the newest
        /// segment at once. The using block disposes the Graphics from CreateGraphics. Moves for
        /// ids with no active stroke only update the text.
        /// </summary>
        private void OnTouchMoveHandler(object sender, WMTouchEventArgs e)
        {
            string sMsg = "TouchMove X = " + e.ContactX.ToString() + "  Y = " + e.ContactY.ToString();
            this.Text = sMsg;
            BottomRightLabel.Text = sMsg;
            Stroke MyStroke = ActiveStrokes.Get(e.Id);
            if (MyStroke != null)
            {
                MyStroke.Add(new Point(e.LocationX, e.LocationY));
                using (Graphics MyGraphics = this.CreateGraphics())
                {
                    MyStroke.DrawLast(MyGraphics);
                }
            }
        }
        /// <summary>
        /// A minimized window changes nothing. A maximized one records only its state, so the saved
        /// size and location stay those of the restored window.
        /// </summary>
        private void SaveWindowData()
        {
            if (WindowState == FormWindowState.Normal)
            {
                m_WindowSize = Size;
                m_WindowLocation = Location;
                m_WindowState = WindowState;
            }
            if (WindowState == FormWindowState.Maximized)
            {
                m_WindowState = WindowState;
            }
        }
        /// <summary>
        /// One periodic pass over every product task. The TicTimerBusy flag makes a call return at
        /// once if an earlier call is still inside the guarded steps. The flag is cleared before
        /// TableMathSeq, UserLevel, TrySaveProdIni and the ShowAllGuiData request, so those steps
        /// run outside the guard.
        /// </summary>
        public void ProductTicTimer()
        {
            if (!TicTimerBusy)
            {
                TicTimerBusy = true;
                // While the product reports no application, screens built from a loaded file
                // (MffVersion not 0) are removed, and a console line is written on every tick.
                if (product_dir.GetNoApp())
                {
                    if (MffVersion != 0)
                    {
                        RemoveScreens();
                    }
                    Console.WriteLine("-----No Application on --" + product_dir.ProductPn);
                }
                ProcessRcvData();
                StartXferMff();
                ProcessConnect();
                ShowAlertButton();
                DaqTicTimer();
                SendXferDirty();
                SendXferAll();
                StartXferData();
                HistoryClear();
                LoadFile();
                XferDaq();
                MenuEnable();
                ReqMonitor();
                ProcessGui();
                if (MonPlot != null)
                {
                    MonPlot.AdjustGui();
                }
                ShowPorts(product_dir.AllComPorts);
                // The post-increment compares the old value. Counting from 0, RangeBoxFocus runs
                // on every 12th call, when the old value 11 exceeds 10, and the counter then
                // restarts.
                if (TicCounter++ > 10)
                {
                    TicCounter = 0;
                    RangeBoxFocus();
                }
                TimedMsgBox.TicTimer();
                ErrorTicTimer();
                CrankCamTimer();
                MinSplitBar();
                NoAppUpgrade();
                BlueToothBox.TicTimer();
                TicTimerBusy = false;
                TableMathSeq();
                UserLevel();
                TrySaveProdIni();
                // ReqShowAllGui is a one-shot request. It is cleared before ShowAllGuiData runs,
                // so one request causes one refresh.
                if (ReqShowAllGui)
                {
                    ReqShowAllGui = false;
                    ShowAllGuiData();
                }
            }
        }
        /// <summary>
        /// Acts only when user levels are defined and the requested level differs from the shown
        /// level. Because GuiUserLevel is set first, a change is applied once, followed by an ini
        /// save and ReuseMff.
        /// </summary>
        private void UserLevel()
        {
            if ((UserLevelList.Count > 0) && (RequestedUserLevel != GuiUserLevel))
            {
                GuiUserLevel = RequestedUserLevel;
                SaveProductIni();
                ReuseMff();
            }
        }
        /// <summary>
        /// Asks every settings, table and plot page to show its no-reply items. Plot pages are
        /// asked about both plots and settings. The non-short-circuit |= calls every page even
        /// after one returns true.
        /// </summary>
        public bool ShowNoReplys()
        {
            bool NoReply = false;
            foreach (PageSettings MyPage in SettingsPageList)
            {
                if (MyPage != null)
                {
                    NoReply |= MyPage.ShowNoReplySettings();
                }
            }
            foreach (PageTable MyPage in TablePageList)
            {
                if (MyPage != null)
                {
                    NoReply |= MyPage.ShowNoReplyTables();
                }
            }
            foreach (PagePlot MyPage in PlotPageList)
            {
                if (MyPage != null)
                {
                    NoReply |= MyPage.ShowNoReplyPlots();
                    NoReply |= MyPage.ShowNoReplySettings();
                }
            }
            // DataRetryCnt counts passes in a row that found no-replies and goes back to 0 on the
            // first clean pass.
            if (NoReply)
            {
                DataRetryCnt++;
            }
            else
            {
                DataRetryCnt = 0;
            }
            return NoReply;
        }
        /// <summary>
        /// Same walk as ShowNoReplys, but it adds up counts. For example, 2 from a settings page
        /// plus 1 from a plot page's plots returns 3 and adds one to DataRetryCnt.
        /// </summary>
        public int DetectNoReplys()
        {
            int NoReplyCnt = 0;
            foreach (PageSettings MyPage in SettingsPageList)
            {
                if (MyPage != null)
                {
                    NoReplyCnt += MyPage.DetectNoReplySettings();
                }
            }
            foreach (PageTable MyPage in TablePageList)
            {
                if (MyPage != null)
                {
                    NoReplyCnt += MyPage.DetectNoReplyTables();
                }
            }
            foreach (PagePlot MyPage in PlotPageList)
            {
                if (MyPage != null)
                {
                    NoReplyCnt += MyPage.DetectNoReplyPlots();
                    NoReplyCnt += MyPage.DetectNoReplySettings();
                }
            }
            if (NoReplyCnt > 0)
            {
                DataRetryCnt++;
            }
            else
            {
                DataRetryCnt = 0;
            }
            return NoReplyCnt;
        }
        /// <summary>
        /// Runs only while the product has no application. The first call runs the hub's web
        /// download test and then blocks the calling thread for 750 ms. CheckForUpgradeDone2 keeps
        /// that from happening again. CheckForUpgradeFunc runs on every such tick.
        /// </summary>
        private void NoAppUpgrade()
        {
            if ((product_dir != null) && product_dir.GetNoApp())
            {
                if (!CheckForUpgradeDone2)
                {
                    main_hub.WebDownloadTest();
                    Thread.Sleep(750);
                    CheckForUpgradeDone2 = true;
                }
                CheckForUpgradeFunc();
            }
        }
        /// <summary>
        /// Gives each split bar its timer call on every tick, skipping null entries.
        /// </summary>
        private void MinSplitBar()
        {
            foreach (SplitBar MyBar in SplitBarList)
            {
                if (MyBar != null)
                {
                    MyBar.SplitTimer();
                }
            }
        }
        public string GetAllComPorts()
        {
            return product_dir.AllComPorts;
        }
        /// <summary>
        /// Shows the first two entries of a comma-separated port list. For example,
        /// "COM3,COM7,COM9" shows COM3 and COM7 and drops COM9, and an empty string blanks both
        /// labels. strAllPorts must not be null, or Split throws.
        /// </summary>
        private void ShowPorts(string strAllPorts)
        {
            string PortA = "";
            string PortB = "";
            string[] sPorts = strAllPorts.Split(',');
            if (sPorts.Length > 0)
            {
                PortA = sPorts[0];
            }
            if (sPorts.Length > 1)
            {
                PortB = sPorts[1];
            }
            BottomLeftLabelA.Text = PortA;
            BottomLeftLabelB.Text = PortB;
        }
        private void RangeBoxFocus()
        {
            // ParentProduct is this form, as set in the constructor, so the visibility check and
            // the Focus call act on the same RangeBox.
            if ((ParentProduct != null) && (ParentProduct.RangeBox != null) && ParentProduct.RangeBox.Visible)
            {
                RangeBox.Focus();
            }
        }
        /// <summary>
        /// A value starting with "Metric" selects metric units. Any other value, including an empty
        /// one, selects English, and the two menu checks are kept opposite.
        /// </summary>
        private void DecodeLangUnits(string Buff)
        {
            string[] sFields;
            sFields = Buff.Split('=');
            if (sFields.Length == 2)
            {
                if (sFields[1].StartsWith("Metric"))
                {
                    LangSelect = select_language.LANGUAGE_METRIC;
                    MetricMenuItem.Checked = true;
                    EnglishMenuItem.Checked = false;
                }
                else
                {
                    LangSelect = select_language.LANGUAGE_ENGLISH;
                    EnglishMenuItem.Checked = true;
                    MetricMenuItem.Checked = false;
                }
            }
        }
        private void DecodeWindowState(string Buff)
        {
            string[] sFields;
            sFields = Buff.Split('=');
            if (sFields.Length == 2)
            {
                // Only a value starting with "Normal" restores a normal window. Any other value,
                // such as Minimized, opens the window maximized.
                if (sFields[1].StartsWith("Normal"))
                {
                    this.WindowState = FormWindowState.Normal;
                }
                else
                {
                    this.WindowState = FormWindowState.Maximized;
                }
            }
        }
        /// <summary>
        /// Expects "key=width,height". A part that does not parse becomes 0 through TryParse and is
        /// raised to 400. For example, "key=300,abc" gives 400 by 400, and "key=1024,768" gives
        /// 1024 by 768.
        /// </summary>
        private void DecodeWindowSize(string Buff)
        {
            string[] sFields;
            int Width = 0;
            int Height = 0;
            sFields = Buff.Split('=');
            if (sFields.Length == 2)
            {
                string[] sSelect;
                sSelect = sFields[1].Split(',');
                if (sSelect.Length == 2)
                {
                    int.TryParse(sSelect[0], out Width);
                    int.TryParse(sSelect[1], out Height);
                    if (Width < 400)
                    {
                        Width = 400;
                    }
                    if (Height < 400)
                    {
                        Height = 400;
                    }
                    this.Width = Width;
                    this.Height = Height;
                }
            }
        }
        /// <summary>
        /// Negative coordinates are clamped to 0 before the hub adjusts the point. StartPosition
        /// must be Manual, or the form's start position setting would replace the Location assigned
        /// here.
        /// </summary>
        private void DecodeWindowLocation(string Buff)
        {
            string[] sFields;
            int X = 0;
            int Y = 0;
            sFields = Buff.Split('=');
            if (sFields.Length == 2)
            {
                string[] sSelect;
                sSelect = sFields[1].Split(',');
                if (sSelect.Length == 2)
                {
                    int.TryParse(sSelect[0], out X);
                    int.TryParse(sSelect[1], out Y);
                    if (X < 0)
                    {
                        X = 0;
                    }
                    if (Y < 0)
                    {
                        Y = 0;
                    }
                    this.StartPosition = FormStartPosition.Manual;
                    Point MyPt = new Point();
                    MyPt = main_hub.AdjustLocation(new Point(X, Y));
                    this.Location = MyPt;
                }
            }
        }
        /// <summary>
        /// Only the font family comes from the value; the current size is kept. If building the
        /// Font throws, the hub shows the message and the old font stays.
        /// </summary>
        private void DecodeFormFont(string Buff)
        {
            string[] sFields;
            sFields = Buff.Split('=');
            if (sFields.Length == 2)
            {
                try
                {
                    this.Font = new Font(sFields[1], this.Font.Size);
                }
                catch (Exception ex)
                {
                    main_hub.ShowCatchMsg("DecodeFormFont  " + ex.Message);
                }
            }
        }
        /// <summary>
        /// The value is clamped to 5 through 95 by DecodeSplitPercent before being applied to the
        /// top splitter.
        /// </summary>
        public void DecodeSplitTop(string Buff)
        {
            string[] sFields;
            sFields = Buff.Split('=');
            if (sFields.Length == 2)
            {
                int Percent;
                Percent = DecodeSplitPercent(sFields[1]);
                this.TopSplit.SetSplitPercent(Percent);
            }
        }
        /// <summary>
        /// Same clamped percentage, applied to the monitor screen's splitter.
        /// </summary>
        public void DecodeSplitMon(string Buff)
        {
            string[] sFields;
            sFields = Buff.Split('=');
            if (sFields.Length == 2)
            {
                int Percent;
                Percent = DecodeSplitPercent(sFields[1]);
                MonScreen.MonSplit.SetSplitPercent(Percent);
            }
        }
        /// <summary>
        /// The key's second comma field is a page number counted from 1 and matched against
        /// GagePageList order. For example, "key,2=40" sets the second gage page to 40 percent. A
        /// missing or zero number matches no page.
        /// </summary>
        public void DecodeSplitGage(string Buff)
        {
            string[] sFields;
            sFields = Buff.Split('=');
            if (sFields.Length == 2)
            {
                int Select;
                int Percent;
                Select = DecodeGageSelect(sFields[0]);
                Percent = DecodeSplitPercent(sFields[1]);
                int sel = 1;
                foreach (PageGage MyPage in GagePageList)
                {
                    if (Select == sel)
                    {
                        MyPage.GageSplit.SetSplitPercent(Percent);
                    }
                    sel++;
                }
            }
        }
        /// <summary>
        /// Expects "key,PlotName=horizontal,vertical". If the value does not have exactly two
        /// fields, both distances stay 100. If one field does not parse, TryParse sets that
        /// distance to 0. Nothing is applied unless the plot page and both splitters exist.
        /// </summary>
        public void DecodeSplitPlot(string Buff)
        {
            string[] sFields;
            int PlotHorzDist = 100;
            int PlotVertDist = 100;
            sFields = Buff.Split('=');
            if (sFields.Length == 2)
            {
                string[] sSelect;
                sSelect = sFields[0].Split(',');
                if (sSelect.Length == 2)
                {
                    string PlotName = sSelect[1];
                    sSelect = sFields[1].Split(',');
                    if (sSelect.Length == 2)
                    {
                        int.TryParse(sSelect[0], out PlotHorzDist);
                        int.TryParse(sSelect[1], out PlotVertDist);
                    }
                    PagePlot MyPlot = this.FindPlotPage(PlotName);
                    if (
                        (MyPlot != null)
                        && (MyPlot.PlotSplitContainer != null)
                        && (MyPlot.PlotViewSplit != null)
                        )
                    {
                        MyPlot.PlotSplitContainer.SplitterDistance = PlotHorzDist;
                        MyPlot.PlotViewSplit.SplitterDistance = PlotVertDist;
                    }
                }
            }
        }
        /// <summary>
        /// Key "key,PlotName", value a comma list of flags in trace order. Every trace is switched
        /// off first, so traces past the end of the list stay off. For example, "1,0,1" on four
        /// traces turns on only the first and third traces. Only an exact "1" turns a trace on.
        /// </summary>
        public void DecodeTraceOn(string Buff)
        {
            string[] sFields;
            sFields = Buff.Split('=');
            if (sFields.Length == 2)
            {
                string[] MySelect = sFields[0].Split(',');
                if (MySelect.Length == 2)
                {
                    string PlotName = MySelect[1];
                    PlotVar MyPlotVar = FindPlotVar(PlotName);
                    PagePlot MyPlot = FindPlotPage(PlotName);
                    if ((MyPlot != null) && (MyPlotVar != null))
                    {
                        foreach (TraceVar MyVar in MyPlotVar.TraceList)
                        {
                            MyVar.IniViewOn = false;
                        }
                        MySelect = sFields[1].Split(',');
                        int BitSel = 0;
                        foreach (TraceVar MyVar in MyPlotVar.TraceList)
                        {
                            if (BitSel >= MySelect.Length)
                            {
                                break;
                            }
                            if (MySelect[BitSel] == "1")
                            {
                                MyVar.IniViewOn = true;
                            }
                            BitSel++;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Sets the selected trace of the named plot and turns its view on. A value that does not
        /// parse selects trace 0.
        /// </summary>
        public void DecodeTraceSelect(string Buff)
        {
            string[] sFields = Buff.Split('=');
            if (sFields.Length == 2)
            {
                string[] MySelect = sFields[0].Split(',');
                if (MySelect.Length == 2)
                {
                    string PlotName = MySelect[1];
                    PlotVar MyPlotVar = FindPlotVar(PlotName);
                    if (MyPlotVar != null)
                    {
                        int Select = 0;
                        int.TryParse(sFields[1], out Select);
                        MyPlotVar.TraceSelected = Select;
                        MyPlotVar.SetTraceView(Select, true);
                    }
                }
            }
        }
        /// <summary>
        /// The tab index is applied only when it lies between 0 and TabCount minus 1. A value that
        /// does not parse becomes 0 and selects the first tab.
        /// </summary>
        private void DecodeGageTab(string Buff)
        {
            int Select = 0;
            string[] sFields;
            sFields = Buff.Split('=');
            if (sFields.Length == 2)
            {
                int.TryParse(sFields[1], out Select);
                if ((Select >= 0) && (Select < TabCtlGages.TabCount))
                {
                    TabCtlGages.SelectedIndex = Select;
                }
            }
        }
        /// <summary>
        /// The number from DecodeGageSelect is used here as a tab index counted from 0, while
        /// FindGagePage counts pages from 1.
        /// </summary>
        private void DecodeTabText(string Buff)
        {
            string[] sFields = Buff.Split('=');
            if (sFields.Length == 2)
            {
                int Select = DecodeGageSelect(sFields[0]);
                if (Select >= 0 && Select < TabCtlGages.TabPages.Count)
                {
                    TabCtlGages.TabPages[Select].Text = sFields[1];
                }
            }
        }
        /// <summary>
        /// The whole value is passed to the monitor screen without further parsing.
        /// </summary>
        private void DecodeMonSel(string Buff)
        {
            string[] sFields = Buff.Split('=');
            if (sFields.Length == 2)
            {
                MonScreen.LoadMonitorOrder(sFields[1]);
            }
        }
        /// <summary>
        /// A PageSel of 0 applies the line whatever page it names. Otherwise, only the line for
        /// that page is applied. Missing pages are added until GagePageList.Count reaches the page
        /// number, so the loop depends on each AddGageScreen call growing that list.
        /// </summary>
        private void DecodeGagePos(string Buff, int PageSel)
        {
            string[] sFields;
            sFields = Buff.Split('=');
            if (sFields.Length == 2)
            {
                int Select = DecodeGageSelect(sFields[0]);
                if ((PageSel != 0) && (PageSel != Select))
                {
                    return;
                }
                while (GagePageList.Count < Select)
                {
                    AddGageScreen();
                }
                PageGage MyPage = FindGagePage(Select);
                if (MyPage != null)
                {
                    MyPage.SetGageSelectStr(sFields[1]);
                }
            }
        }
        /// <summary>
        /// Key "key,page,GageName", value a 32-bit ARGB integer. For example, -16777216
        /// (0xFF000000) is opaque black. A value that does not parse becomes 0, which is fully
        /// transparent black. The page filter and page growth work as in DecodeGagePos.
        /// </summary>
        public void DecodeGageColor(string Buff, int PageSel)
        {
            int MyColor = 0;
            int Select = 0;
            string GageName = "";
            string[] sFields;
            Color MyCol;
            sFields = Buff.Split('=');
            if (sFields.Length == 2)
            {
                int.TryParse(sFields[1], out MyColor);
                MyCol = Color.FromArgb(MyColor);
                string[] sSelect;
                sSelect = sFields[0].Split(',');
                if (sSelect.Length >= 3)
                {
                    int.TryParse(sSelect[1], out Select);
                    GageName = sSelect[2];
                    if ((PageSel != 0) && (PageSel != Select))
                    {
                        return;
                    }
                    while (GagePageList.Count < Select)
                    {
                        AddGageScreen();
                    }
                    PageGage MyPage = FindGagePage(Select);
                    if (MyPage != null)
                    {
                        MyPage.SetGageColor(GageName, MyCol);
                    }
                }
            }
        }
        /// <summary>
        /// Key "key,page,gageNumber", value a translation number passed to SetGageLanguage. Pages
        /// are filtered and added as in DecodeGagePos.
        /// </summary>
        public void DecodeGageLanguage(string Buff, int PageSel)
        {
            int MyXlation = 0;
            int PageNum = 0;
            int GageNum = 0;
            string[] sFields;
            sFields = Buff.Split('=');
            if (sFields.Length == 2)
            {
                int.TryParse(sFields[1], out MyXlation);
                string[] sSelect;
                sSelect = sFields[0].Split(',');
                if (sSelect.Length >= 3)
                {
                    int.TryParse(sSelect[1], out PageNum);
                    int.TryParse(sSelect[2], out GageNum);
                    if ((PageSel != 0) && (PageSel != PageNum))
                    {
                        return;
                    }
                    while (GagePageList.Count < PageNum)
                    {
                        AddGageScreen();
                    }
                    PageGage MyPage = FindGagePage(PageNum);
                    if (MyPage != null)
                    {
                        MyPage.SetGageLanguage(GageNum, MyXlation);
                    }
                }
            }
        }
        /// <summary>
        /// Key "key,page,variable". Unlike the other gage decoders, it adds no pages; a missing
        /// page or gage simply drops the line. The limit text is passed on unparsed.
        /// </summary>
        public void DecodeGageLimits(string Buff)
        {
            int Select;
            string[] sFields;
            sFields = Buff.Split('=');
            if (sFields.Length == 2)
            {
                string[] sSelect;
                sSelect = sFields[0].Split(',');
                if (sSelect.Length >= 3)
                {
                    int.TryParse(sSelect[1], out Select);
                    string sVar = sSelect[2];
                    PageGage MyPage;
                    MyPage = FindGagePage(Select);
                    if (MyPage != null)
                    {
                        cGageData theGage;
                        theGage = MyPage.GetGageData(sVar);
                        if (theGage != null)
                        {
                            theGage.SetUserLimits(sFields[1]);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Key "key,SettingName", value a language number. An unknown setting name drops the line,
        /// and a value that does not parse passes 0.
        /// </summary>
        public void DecodeSettingLang(string Buff)
        {
            int Select = 0;
            string[] sFields;
            sFields = Buff.Split('=');
            if (sFields.Length == 2)
            {
                int.TryParse(sFields[1], out Select);
                string[] sSelect;
                sSelect = sFields[0].Split(',');
                if (sSelect.Length >= 2)
                {
                    SettingVar MyVar;
                    MyVar = FindSettingVar(sSelect[1]);
                    if (MyVar != null)
                    {
                        MyVar.set_language(Select);
                    }
                }
            }
        }
        /// <summary>
        /// Any value other than 0 turns the named table's 3D view on. A 0 or a value that does not
        /// parse turns it off.
        /// </summary>
        public void DecodeTable3D(string Buff)
        {
            int Select = 0;
            string[] sFields;
            sFields = Buff.Split('=');
            if (sFields.Length == 2)
            {
                int.TryParse(sFields[1], out Select);
                string[] sSelect;
                sSelect = sFields[0].Split(',');
                if (sSelect.Length >= 2)
                {
                    TableVar MyVar;
                    MyVar = FindTableVar(sSelect[1]);
                    if (MyVar != null)
                    {
                        MyVar.Table3D_On = false;
                        if (Select != 0)
                        {
                            MyVar.Table3D_On = true;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Unlike most decoders, everything is on the value side: "PlotName,index,argb". For
        /// example, "key=P1,2,-65536" makes trace 2 of P1 opaque red (0xFFFF0000). Fields after the
        /// third are ignored.
        /// </summary>
        public void DecodeTraceColor(string Buff)
        {
            int Select = 0;
            int MyCol = 0;
            string[] sFields;
            sFields = Buff.Split('=');
            if (sFields.Length == 2)
            {
                string[] sSelect;
                sSelect = sFields[1].Split(',');
                if (sSelect.Length > 2)
                {
                    string PlotName = sSelect[0];
                    string sIndex = sSelect[1];
                    string sColor = sSelect[2];
                    int.TryParse(sIndex, out Select);
                    int.TryParse(sColor, out MyCol);
                    Color MyColor = Color.FromArgb(MyCol);
                    PlotVar MyPlotVar;
                    MyPlotVar = ParentProduct.FindPlotVar(PlotName);
                    if (MyPlotVar != null)
                    {
                        MyPlotVar.set_trace_color(Select, MyColor);
                    }
                }
            }
        }
        /// <summary>
        /// Value "PlotName,index,name". Because the value is split on commas, a name with a comma
        /// is cut short: "P1,1,My,Name" names the trace "My".
        /// </summary>
        private void DecodeTraceName(string Buff)
        {
            int Select = 0;
            string[] sFields;
            sFields = Buff.Split('=');
            if (sFields.Length == 2)
            {
                string[] sSelect;
                sSelect = sFields[1].Split(',');
                if (sSelect.Length > 2)
                {
                    string PlotName = sSelect[0];
                    string sIndex = sSelect[1];
                    string sName = sSelect[2];
                    int.TryParse(sIndex, out Select);
                    PlotVar MyPlotVar;
                    MyPlotVar = ParentProduct.FindPlotVar(PlotName);
                    if (MyPlotVar != null)
                    {
                        MyPlotVar.SetTraceName(Select, sName);
                    }
                }
            }
        }
        /// <summary>
        /// Returns the second comma field of the key as an integer, or 0 when it is missing or not
        /// a number. For example, "key,3" gives 3.
        /// </summary>
        public int DecodeGageSelect(string strLeft)
        {
            int Select = 0;
            string[] sSelect;
            sSelect = strLeft.Split(',');
            if (sSelect.Length >= 2)
            {
                int.TryParse(sSelect[1], out Select);
            }
            return Select;
        }
        /// <summary>
        /// On a value that does not parse, TryParse writes 0 into CheckForUpgrade.
        /// </summary>
        public void DecodeCheckForUpgrade(string Buff)
        {
            string[] sFields;
            sFields = Buff.Split('=');
            if (sFields.Length == 2)
            {
                int.TryParse(sFields[1], out CheckForUpgrade);
            }
        }
        /// <summary>
        /// The value is a path of tab indices through nested tab controls. The first index selects
        /// in TabCtlTop. Each selected page is then searched for a direct child named "TabControl",
        /// which receives the next index. For example, "key=2,0" selects the third top tab and then
        /// the first tab of its nested control. An index at or above TabCount, or a page without
        /// such a child, stops the walk.
        /// </summary>
        private void DecodeTabSel(string Buff)
        {
            int Select = 0;
            string[] sFields;
            sFields = Buff.Split('=');
            if (sFields.Length == 2)
            {
                string[] sSelect;
                sSelect = sFields[1].Split(',');
                int Index;
                int SelCnt = sSelect.Length;
                TabControl MyTabControl = TabCtlTop;
                if (MyTabControl != null)
                {
                    for (Index = 0; Index < SelCnt; Index++)
                    {
                        int.TryParse(sSelect[Index], out Select);
                        if (Select >= MyTabControl.TabCount)
                        {
                            return;
                        }
                        MyTabControl.SelectedIndex = Select;
                        if (Select < MyTabControl.TabPages.Count)
                        {
                            TabPage MyTab = MyTabControl.TabPages[Select];
                            Control[] found = MyTab.Controls.Find("TabControl", false);
                            if (found != null)
                            {
                                if (found.Length == 0)   //NAME NOT FOUND
                                {
                                    return;
                                }
                                // The child found under that name must be a TabControl, or this
                                // cast throws.
                                MyTabControl = (TabControl)found[0];
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Key "key,F1" through "key,F6", compared case-sensitively. The value is stored as text in
        /// the matching field, and any other key name is ignored.
        /// </summary>
        private void DecodeUserFuncKey(string Buff)
        {
            string[] sFields;
            sFields = Buff.Split('=');
            if (sFields.Length == 2)
            {
                string[] sSelect;
                sSelect = sFields[0].Split(',');
                if (sSelect.Length >= 2)
                {
                    string sKeyNum = sSelect[1];
                    if (sKeyNum == "F1")
                    {
                        strFunctionKey_1 = sFields[1];
                    }
                    if (sKeyNum == "F2")
                    {
                        strFunctionKey_2 = sFields[1];
                    }
                    if (sKeyNum == "F3")
                    {
                        strFunctionKey_3 = sFields[1];
                    }
                    if (sKeyNum == "F4")
                    {
                        strFunctionKey_4 = sFields[1];
                    }
                    if (sKeyNum == "F5")
                    {
                        strFunctionKey_5 = sFields[1];
                    }
                    if (sKeyNum == "F6")
                    {
                        strFunctionKey_6 = sFields[1];
                    }
                }
            }
        }
        /// <summary>
        /// Clamps a percentage to 5 through 95. For example, "120" gives 95, and "abc" parses as 0
        /// and gives 5.
        /// </summary>
        public int DecodeSplitPercent(string strLeft)
        {
            int Percent = 0;
            int.TryParse(strLeft, out Percent);
            if (Percent < 5)
            {
                Percent = 5;
            }
            if (Percent > 95)
            {
                Percent = 95;
            }
            return Percent;
        }
        /// <summary>
        /// Page numbers count from 1, so 1 returns GagePageList[0]. Zero, negative numbers and
        /// numbers past the count return null.
        /// </summary>
        public PageGage FindGagePage(int PageNumber)
        {
            PageGage PgFound = null;
            if (PageNumber > 0 && PageNumber <= GagePageList.Count)
            {
                PgFound = GagePageList[PageNumber - 1];
            }
            return PgFound;
        }
        /// <summary>
        /// Raw trace import lines are kept until DecodeTraceImportList applies and clears them.
        /// </summary>
        private void SaveTraceImport(string Buff)
        {
            if (TraceImportList != null)
            {
                TraceImportList.Add(Buff);
            }
        }
        private void SaveTextName(string Buff)
        {
            string[] sFields;
            sFields = Buff.Split('=');
            if (sFields.Length == 2)
            {
                string[] sSelect;
                sSelect = sFields[1].Split(',');
                if (sSelect.Length > 1)
                {
                    string Page = sSelect[0];
                    string sName = sSelect[1];
                    TextVar MyVar;
                    MyVar = ParentProduct.FindTextVar(Page);
                    if (MyVar != null)
                    {
                        MyVar.set_user_name(sName);
                    }
                }
            }
        }
        /// <summary>
        /// Applies the buffered lines in the order they arrived, then clears the buffer, so each
        /// line is applied only once.
        /// </summary>
        private void DecodeTraceImportList()
        {
            if (TraceImportList != null)
            {
                foreach (string buff in TraceImportList)
                {
                    DecodeTraceImport(buff);
                }
                TraceImportList.Clear();
            }
        }

        /// <summary>
        /// Format: "key=PlotName,timeType,Tag;column,count,column,count...". The imported trace is
        /// added first, then each column and count pair becomes one point numbered from 1. For
        /// example, ";3,10,5,20,7" makes point 1 (3,10) and point 2 (5,20), and the unpaired 7 is
        /// dropped because the loop needs 2*Ind fields. Points are always created with Black
        /// colors.
        /// </summary>
        private void DecodeTraceImport(string Buff)
        {
            string[] sFields;
            sFields = Buff.Split('=');
            if (sFields.Length > 1)
            {
                string[] sSelect;
                sSelect = sFields[1].Split(';');
                if (sSelect.Length > 1)
                {
                    string[] sData;
                    sData = sSelect[0].Split(',');
                    if (sData.Length > 2)
                    {
                        int TimeType = 0;
                        string Tag = sData[2];
                        string PlotName = sData[0];
                        string sType = sData[1];
                        int.TryParse(sType, out TimeType);
                        PlotVar ThePlot;
                        ThePlot = FindPlotVar(PlotName);
                        if (ThePlot != null)
                        {
                            ThePlot.AddImportedTrace(Tag, 0);
                            sData = sSelect[1].Split(',');
                            for (int Ind = 1; sData.Length >= 2 * Ind; Ind++)
                            {
                                int ColNum = 0;
                                int PtCount = 0;
                                int ActInd;
                                ActInd = (Ind - 1) * 2;
                                int.TryParse(sData[ActInd], out ColNum);
                                int.TryParse(sData[ActInd + 1], out PtCount);
                                var NewData = new ColorDataPoint(ColNum, PtCount, "Black", "Black");
                                ThePlot.SetColorDataPoint(TimeType, Ind, NewData, false);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Asks whether to save, naming the file when FileGuiName is set and the serial number
        /// otherwise. Yes saves through SaveAsMff and returns 1. No returns 2. Cancel, or any
        /// result other than OK, keeps the starting value 3. The dialog is disposed before
        /// returning.
        /// </summary>
        public int PromptFileSave()
        {
            int To_Return = 3;
            var MyBox = new Dialog3Button();
            MyBox.pictureBox1.Image = SystemIcons.Question.ToBitmap();
            MyBox.Text = "File To product";
            if (FileGuiName.Length > 0)
            {
                MyBox.label1.Text = "Save Product Data to File\nP/N " + GetProductPn()
                    + "  " + GetShortFileName() + "?";
             }
            else
            {
                MyBox.label1.Text = "Save Product Data to File\nP/N "
                    + GetProductPn() + "  S/N " + GetProductSn() + "?";
            }
            MyBox.button1.Text = "&YES"; MyBox.Button1Key = 'Y';
            MyBox.button2.Text = "&NO"; MyBox.Button2Key = 'N';
            MyBox.button3.Text = "&CANCEL"; MyBox.Button3Key = 'C';
            if (MyBox.ShowDialog() == DialogResult.OK)
            {
                if (MyBox.ButtonPushed == 1)
                {
                    SaveAsMff(true);
                    To_Return = 1;
                }
                if (MyBox.ButtonPushed == 2)
                {
                    To_Return = 2;
                }
            }
            MyBox.Dispose();
            return To_Return;
        }
        /// <summary>
        /// Looks for a row whose first field is "Units", then reads the first later row that has an
        /// empty first field and a non-empty second field. That row returns true only when the
        /// field is exactly "English". A row with a non-empty first field before then ends the
        /// block. For example, "Units," then ",English" gives true, and ",Metric" gives false.
        /// </summary>
        public bool IsImportEnglish(List<string> strList)
        {
            bool ImportEnglish = false;
            int index;
            int BlockCnt = 0;
            for (index = 0; index < strList.Count; index++)
            {
                string[] strFields;
                strFields = strList[index].Split(',');
                if (strFields.Length > 0)
                {
                    if (strFields[0].Length > 0)
                    {
                        BlockCnt = 0;
                    }
                    if (strFields[0] == "Units")
                    {
                        BlockCnt = index;
                    }
                    if (BlockCnt > 0 && index > BlockCnt
                        && strFields.Length > 1 && strFields[1].Length > 0)
                    {
                        if (!strFields[1].Equals("English"))
                        {
                            break;
                        }
                        ImportEnglish = true;
                        break;
                    }
                }
            }
            return ImportEnglish;
        }
        /// <summary>
        /// Messages are appended at the end of ProductQue and are dropped if the queue is null.
        /// </summary>
        public void AddToProductQue(ProductPackage MyMsg)
        {
            if (ProductQue != null)
            {
                ProductQue.Enqueue(MyMsg);
            }
        }
        /// <summary>
        /// Takes the oldest queued message, or returns null when the queue is empty or missing, so
        /// callers must check for null.
        /// </summary>
        public ProductPackage RemoveFromProductQue()
        {
            ProductPackage MyMsg = null;
            if (ProductQue != null)
            {
                if (ProductQue.Count > 0)
                {
                    MyMsg = ProductQue.Dequeue();
                }
            }
            return MyMsg;
        }
    }
}
