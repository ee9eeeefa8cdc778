/*
 * Central hub of the desktop viewer. It owns the shared fonts, images, dialogs and message queues,
 * the port engine and connection hubs, and a BindingList of ProductDir entries, each for a
 * detected part/serial pair, an opened .mff file or a log playback, and each possibly backed by a
 * ProductForm window. A 100 ms WinForms timer drives the work: each tick pulls identities from
 * IdListQue, derives every entry's status text, services request flags set elsewhere, routes
 * queued product messages to their windows and flushes the log queue to time-stamped files.
 * Settings are read from and written to an ini file under the user's documents folder, and a
 * watched argument file lets outside code ask for .mff files to be opened. A once-a-day check
 * reads an XML manifest from the web to offer an application upgrade and refresh firmware, sample
 * and help files; ShutDown stops the timer before tearing the rest down.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Net;

using System.Diagnostics;
using System.Management;
using ZendaTia;
using System.Xml;
using SelriRix;

namespace ZendaTia
{
    /// <summary>
    /// Holds all state in public fields that the forms and hubs read and set directly; no locking
    /// is used except around LogQue, so every member apart from AddToLogQue and the FileWatcher
    /// handler is meant to run on the UI thread that owns lp_timer.
    /// </summary>
    public class MainHub
    {
        /// <summary>
        /// OrigFont is the fallback for the three sized fonts when SetFontSize cannot build them;
        /// it is not assigned in this class.
        /// </summary>
        public Font OrigFont;
        public Font SizedFont;
        public Font BoldFont;
        public Font TitleFont;
        /// <summary>
        /// Drives lp_timer_Tick every 100 ms from the constructor until ShutDown disables and
        /// disposes it.
        /// </summary>
        public System.Windows.Forms.Timer lp_timer;
        /// <summary>
        /// One entry per product the hub knows about, keyed by ProductPn plus ProductSn; duplicates
        /// are only added by LoadMffFile, whose entries all carry ProductSn "File".
        /// </summary>
        public BindingList<ProductDir> ProductDirList;
        /// <summary>
        /// Rebuilt from scratch by TrialSelectList and FinalSelectList each time a file transfer
        /// looks for target products.
        /// </summary>
        public BindingList<ProductSelect> ProductSelectList;
        public MainForm main_form;
        public PortEngine port_engine;
        public HelpVar IxmetorHelp;
        public FormSelect SelectBox;
        public ReportForm ReportBox;
        public LogForm LogBox;
        public ErrorForm ErrorBox;
        public AlertForm AlertBox;
        /// <summary>
        /// The Req fields form a one-way mailbox: other code sets them and lp_timer_Tick (or a
        /// method it calls) clears each flag before acting on it, so a request made several times
        /// between two ticks is acted on once.
        /// </summary>
        public bool ReqConnect;
        public bool ReqHideConnect;
        public bool ReqAlertBox;
        /// <summary>
        /// Counter rather than flag: above zero it makes SelectBoxXfer call LoadSelectList every
        /// tick, which raises it each time and drops it to zero once the list is settled or after
        /// 101 tries.
        /// </summary>
        public int ReqSelectList;
        public bool ReqProductShow;
        public bool ReqProductTop;
        public bool ReqDirRefresh;
        public bool ReqDAQ;
        /// <summary>
        /// Zero when idle; DaqRecordings sets it to 1 and then counts ticks until it passes 20.
        /// </summary>
        public int ReqDaqTimeout;
        public bool DaqRecordingsBusy;
        public bool DaqRecordingFound;
        public cProductQue ProductQue;
        public cPortQue PortQue;
        /// <summary>
        /// Lock object for LogQue, the only collection here that other threads are expected to
        /// touch through AddToLogQue.
        /// </summary>
        private object _mutex_log_que;
        /// <summary>
        /// Log lines waiting to be written; LogSerial drains it each tick, so LogQueContains only
        /// ever sees lines queued since the last flush.
        /// </summary>
        private Queue<String> LogQue;
        public cOneStrQue PortNameQue;
        public cOneListQue IdListQue;
        public cCanAddressQue CanAddressQue;
        public int RcvCount;
        /// <summary>
        /// Incremented once per tick, so it counts elapsed tenths of a second while the timer keeps
        /// up.
        /// </summary>
        public int HundMs;
        /// <summary>
        /// Set true every tick and never cleared here; the reader is expected to clear it after
        /// use.
        /// </summary>
        public bool Port100ms;
        /// <summary>
        /// Zero when idle; once set above zero elsewhere, each tick adds one and it falls back to 0
        /// after passing 50, about five seconds.
        /// </summary>
        public int SleepTimer;
        public List<cCopyData> CopyTableList;
        public List<PointD> CopyTraceList;
        public bool DisableFileConvertReport;
        public Image AboutImage;
        public Image BackImage;
        public Image BezelImage;
        public Image SqBezelImage;
        public Image NeedleImage;
        public Image LogoImage;
        public Image DlgBackImage;
        public Image DlgConnect;
        public Image DlgUpGrade;
        public Image LedOffImage;
        public Image LedOnImage;
        public Icon IxmetorIcon;
        public Image PcOutImage;
        public Image PcInImage;
        public Image ConectImage;
        public Image DisConectImage;
        public Image OpenImage;
        public Image SaveImage;
        public Image SdImage;
        public Image HelpImage;
        public Image BtDiscoveryImage;
        public FileSystemWatcher FileWatcher;
        public FormTimedMsg TimedMsgBox;
        public bool FtdiLatencyDone;
        public bool ReqEnableLatency;
        public CanHub can_hub;
        public cConnectHub Connect_Hub;
        public bool MELRIRIX_application;
        /// <summary>
        /// Set once by ShutDown and never cleared, so teardown runs only on the first call.
        /// </summary>
        public bool ShutDownActive;
        /// <summary>
        /// Guards lp_timer_Tick against re-entry: a MessageBox or modal dialog shown inside a tick
        /// pumps messages, which would let the timer fire a nested tick.
        /// </summary>
        private bool TicTimerBusy;

        /// <summary>
        /// Returns false when it performs the shutdown and true when a shutdown was already under
        /// way. The timer is disabled first so no tick touches the objects being torn down.
        /// </summary>
        public bool ShutDown()
        {
            if (!ShutDownActive)
            {
                ShutDownActive = true;
                lp_timer.Enabled = false;
                Thread.Sleep(10);
                // Settings are saved before the dialogs are disposed, because SaveIxmetorSetup
                // reads the alert setting from AlertBox.
                SaveApplicationIni();
                // Product windows are closed before the hubs, port thread and queues that they
                // talk to are stopped.
                foreach (ProductDir Dir in ProductDirList)
                    if (Dir != null)
                        if (Dir.product_form != null)
                        {
                            Dir.product_form.Close();
                            Dir.product_form = null;
                        }
                Thread.Sleep(20);
                // Cleared only after every window is closed, so no entry's form is left open and
                // unreachable.
                ProductDirList.Clear();
                if (main_form != null)
                    main_form.Hide();
                // Each owner is shut down and then set to null, so the null checks in the tick and
                // helper methods skip it from here on.
                if (can_hub != null)
                {
                    can_hub.ShutDown();
                    can_hub = null;
                }
                if (Connect_Hub != null)
                {
                    Connect_Hub.ShutDown();
                    Connect_Hub = null;
                }
                if (port_engine != null)
                {
                    port_engine.ClosePortEngineThread();
                    port_engine = null;
                }
                // Message queues go after the port engine thread that fills them has been closed.
                if (ProductQue != null)
                {
                    ProductQue.KillMsgQue();
                    ProductQue = null;
                }
                if (PortQue != null)
                {
                    PortQue.KillRcvQue();
                    PortQue.KillSendQue();
                    PortQue = null;
                }
                if (SelectBox != null)
                {
                    SelectBox.Dispose();
                    SelectBox = null;
                }
                if (ReportBox != null)
                {
                    ReportBox.Dispose();
                    ReportBox = null;
                }
                if (LogBox != null)
                {
                    LogBox.Dispose();
                    LogBox = null;
                }
                if (AlertBox != null)
                {
                    AlertBox.Dispose();
                    AlertBox = null;
                }
                if (ErrorBox != null)
                {
                    ErrorBox.Dispose();
                    ErrorBox = null;
                }
                if (lp_timer != null)
                {
                    lp_timer.Dispose();
                    lp_timer = null;
                }
                // Returning false tells the caller this call did the work; the true below means an
                // earlier call already did.
                return false;
            }
            return true;
        }
        /// <summary>
        /// Order matters: ErrorBox comes first because GetViewFilePath and LoadImageFiles report
        /// failures through ShowCatchMsg, and the MELRIRIX flag is set before anything builds a
        /// path or a program name.
        /// </summary>
        public MainHub(MainForm MyParent)
        {
            String ProgName;
            main_form = MyParent;
            ProgName = Path.GetFileName(Application.ExecutablePath);
            // Checks the executable file name only; the flag then chooses the documents folder,
            // the ReView launch path and the program name.
            if (ProgName.Contains("MELRIRIX"))
                MELRIRIX_application = true;
            ErrorBox = new ErrorForm(this, null, "Error Report");
            ProductDirList = new BindingList<ProductDir>();
            ProductSelectList = new BindingList<ProductSelect>();
            Connect_Hub = new cConnectHub(this);
            LogQue = new Queue<String>();
            _mutex_log_que = new object();
            ProductQue = new cProductQue();
            PortQue = new cPortQue();
            PortNameQue = new cOneStrQue();
            IdListQue = new cOneListQue();
            CanAddressQue = new cCanAddressQue();
            ProgramName = GetProgramName();
            // The port engine thread starts before the dialogs exist and is handed this hub, so it
            // must only use members already created at this point, such as the queues.
            port_engine = new PortEngine(this);
            if (port_engine != null)
                port_engine.StartPortEngineThread();
            IxmetorHelp = new HelpVar("Help.txt");
            // Images are loaded before ErrorBox can be given IxmetorIcon; if loading fails, the
            // icon stays null.
            LoadImageFiles();
            if (ErrorBox != null)
                ErrorBox.Icon = IxmetorIcon;
            ReportBox = new ReportForm(this);
            LogBox = new LogForm(this);
            // AlertBox must exist before LoadApplicationIni, since an AlertPopUp line calls
            // AlertBox.SetAutoPopUp.
            AlertBox = new AlertForm(this);
            SelectBox = new FormSelect(this);
            CopyTableList = new List<cCopyData>();
            CopyTraceList = new List<PointD>();
            // Runs before any product entry exists, so the font loop inside SetFontSize has
            // nothing to update yet.
            LoadApplicationIni();
            // The timer is created last among the core objects, and it cannot fire until the
            // constructor returns and the message loop runs.
            lp_timer = new System.Windows.Forms.Timer();
            lp_timer.Interval = 100;
            lp_timer.Tick += new EventHandler(lp_timer_Tick);
            lp_timer.Enabled = true;
            // The watcher only sets ArgFileChanged; the file itself is read on the next tick, on
            // the UI thread.
            FileWatcher = new FileSystemWatcher();
            string MyPath = GetViewFilePath("");
            // If the documents folder cannot be made, FileWatcher is left without a path and
            // raises no events.
            if (Directory.Exists(MyPath))
            {
                // The watcher takes the path as it is (MONO_IOMAP does not map it): '/' under Mono.
                FileWatcher.Path = MyPath.Replace('\\', Path.DirectorySeparatorChar);
                FileWatcher.Filter = "IxmetorArgs.Txt";
                FileWatcher.Changed += new FileSystemEventHandler(FileWatcher_Changed);
                FileWatcher.EnableRaisingEvents = true;
            }
            // Builds a fixed-width prefix: "Note_" padded to 12 characters, then the 23-character
            // time stamp padded and cut to 27, so the message text always starts at column 39.
            string Stamp = "Note_         ";
            Stamp = Stamp.Substring(0, 12);
            Stamp = Stamp + DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.fff") + "         ";
            Stamp = Stamp.Substring(0, 12 + 12 + 15);
            Stamp = Stamp + "Start View4 Version " + AssemblyVersion + "\n";
            AddToLogQue(Stamp);
            // Created after the log note, but it must exist before the first tick, which calls
            // TimedMsgBox.TicTimer unconditionally.
            TimedMsgBox = new FormTimedMsg();
            // The three version lists start empty and are filled by LoadVersionFromWeb, which only
            // appends to them.
            ProductFirmwareList = new List<VersionData>();
            ProductSampleList = new List<VersionData>();
            ProductHelpList = new List<VersionData>();
        }

        /// <summary>
        /// Safe to call from any thread; LogQue is checked again inside the lock.
        /// </summary>
        public void AddToLogQue(string strMsg)
        {
            if (LogQue == null) return;
            lock (_mutex_log_que)
            {
                if (LogQue == null) return;
                LogQue.Enqueue(strMsg);
            }
        }

        /// <summary>
        /// Returns "" when the queue is empty, so an empty message that was queued looks the same
        /// as no message and ends LogSerial's drain loop for that tick.
        /// </summary>
        public string RemoveFromLogQue()
        {
            string MyStr = "";
            if (LogQue == null) return MyStr;
            lock (_mutex_log_que)
            {
                if (LogQue.Count > 0)
                    MyStr = LogQue.Dequeue();
            }
            return MyStr;
        }

        public string AssemblyVersion
        {
            get
            {
                return Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        }

        /// <summary>
        /// Returns the per-user documents folder for this program, creating it and the optional
        /// subfolder as needed, for example "...\\IxmetorView\\Log" for "Log". Returns "" on
        /// failure, which callers catch through their Directory.Exists checks.
        /// </summary>
        public string GetViewFilePath(string subDirName)
        {
            string path = "";
            try
            {
                path = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                if (MELRIRIX_application)
                    path = path + "\\MELRIRIX\\MELRIRIXView";
                else
                    path = path + "\\IXMETOR\\IxmetorView";
                if(!Directory.Exists(path))
                    Directory.CreateDirectory(path);
                if (subDirName.Length > 0)
                {
                    path = path + "\\" + subDirName;
                    if(!Directory.Exists(path))
                        Directory.CreateDirectory(path);
                }
            }
            catch(Exception ex)
            {
                path = "";
                ShowCatchMsg("GetViewFilePath().  " + ex.Message);
            }
            return path;
        }

        /// <summary>
        /// Same scheme as GetViewFilePath, but for the ReView program's documents folder; returns
        /// "" and reports to ErrorBox on failure.
        /// </summary>
        public string GetReviewFilePath(string subDirName)
        {
            string path = "";
            try
            {
                path = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                if (MELRIRIX_application)
                    path = path + "\\MELRIRIX\\MELRIRIX ReView";
                else
                    path = path + "\\IXMETOR\\Ixmetor ReView";

                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);
                if (subDirName.Length > 0)
                {
                    path = path + "\\" + subDirName;
                    if (!Directory.Exists(path))
                        Directory.CreateDirectory(path);
                }
            }
            catch (Exception ex)
            {
                path = "";
                ShowCatchMsg("GetReviewFilePath().  " + ex.Message);
            }
            return path;
        }

        /// <summary>
        /// Depends on MELRIRIX_application, so the constructor calls it only after that flag is
        /// set.
        /// </summary>
        public string GetProgramName()
        {
            string ProgName = "IxmetorView";
            if (MELRIRIX_application)
                ProgName = "MELRIRIXView";
            return ProgName;
        }

        /// <summary>
        /// Runs on the UI thread every 100 ms. The order matters: product identities are taken in
        /// before statuses are derived from them, request flags are serviced before HideConnect
        /// acts on ReqHideConnect, and LogSerial flushes only after the bootloader checks have
        /// scanned the pending log lines.
        /// </summary>
        private void lp_timer_Tick(object sender, System.EventArgs e)
        {
            if (TicTimerBusy)
                return;
            TicTimerBusy = true;
            // While a splash screen is up the main form stays hidden; after 20 more ticks, about
            // two seconds, the splash is closed and the main form shown.
            if (main_form.SplashTimer > 0)
            {
                main_form.Visible = false;
                main_form.SplashTimer = main_form.SplashTimer + 1;
                if (main_form.SplashTimer > 20)
                {
                    main_form.SplashTimer = 0;
                    if (main_form.SplashScreen != null)
                        main_form.SplashScreen.Close();
                    main_form.Visible = true;
                }
            }

            if (SleepTimer > 0)
            {
                SleepTimer = SleepTimer + 1;
                if (SleepTimer > 50)
                    SleepTimer = 0;
            }

            // Sets ActiveComPort on every entry, which UpdateProductStatus reads right after.
            UpdateProductList();
            UpdateProductStatus();
            UpdateIxmetorComPorts();
            if (ReqProductShow)
            {
                ReqProductShow = false;
                UpdateProductShow();
            }
            if(ReqProductTop)
            {
                ReqProductTop = false;
                UpdateProductTop();
            }
            if (ReqDirRefresh)
            {
                ReqDirRefresh = false;
                RefreshProductShow();
            }

            // A connect request restores and focuses the main window even if HideConnect hid it
            // earlier.
            if (ReqConnect)
            {
                ReqConnect = false;
                if (main_form != null)
                {
                    main_form.WindowState = FormWindowState.Normal;
                    main_form.Visible = true;
                    main_form.Focus();
                }
            }

            HundMs++;
            Port100ms = true;
            if (Connect_Hub != null)
                Connect_Hub.ConHubHundMs = true;
            // Calls each product window's own tick, then keeps sending the go-to-application
            // command every tick to any product still in its boot loader, unless that window is
            // running an upgrade.
            foreach (ProductDir Dir in ProductDirList)
            {
                if (Dir != null)
                    if (Dir.product_form != null)
                    {
                        Dir.product_form.ProductTicTimer();
                        if ((Dir.GetNoApp()) && (!Dir.product_form.UpgradeActive()))
                        {
                            if (Dir.product_form.MffVersion != 0)
                                Dir.product_form.RemoveScreens();
                            Connect_Hub.SendMsg(Dir.ProductPn, Dir.ProductSn, "PGN", ConnectConstants.BootCommand03GoToApp);
                        }
                    }
            }
            if (AlertBox != null)
                AlertBox.Scan();
            if (ReportBox != null)
                ReportBox.TicTimer();
            SelectBoxXfer();
            DaqRecordings();
            // A changed argument file replaces any pending command-line .mff list rather than
            // adding to it, and asks for the main form to be hidden once a product window shows.
            if (ArgFileChanged)
            {
                ArgFileChanged = false;
                LoadFileArgs();
                main_form.mff_arg_List.Clear();
                ReqHideConnect = true;
            }
            // Each .mff path given on the command line opens its own file entry, and the list is
            // cleared so each path loads only once.
            if (main_form.mff_arg_List.Count > 0)
            {
                foreach (String strArg in main_form.mff_arg_List)
                    LoadMffFile(strArg);
                main_form.mff_arg_List.Clear();
            }
            HideConnect();
            ErrorBoxFocus();
            // Runs every tick, so an entry that has been unselected and is no longer on line
            // disappears within 100 ms.
            RemoveUnusedProducts();
            LogSerial();
            if (LogBox != null)
                LogBox.TicTimer();
            TimedMsgBox.TicTimer();
            if (can_hub != null)
                can_hub.TicTimer();
            ProcessProductMsg();
            UpgradeIxmetorView();
            // Not reset if a call above throws, in which case later ticks return at once.
            TicTimerBusy = false;
        }
        private void ErrorBoxFocus()
        {
            if (ErrorBox != null)
                if (ErrorBox.Visible)
                    ErrorBox.SetActive();
        }

        /// <summary>
        /// Carries out a transfer confirmed in SelectBox: the destination entry is marked selected,
        /// and if XferAllToTarget reports success the source window is hidden and unselected, which
        /// lets RemoveUnusedProducts drop it if it is not on line.
        /// </summary>
        private void SelectBoxXfer()
        {
            if (SelectBox != null)
            {
                if (SelectBox.Visible)
                    SelectBox.AdjustGui();
                if (SelectBox.ReqXfer)
                {
                    SelectBox.ReqXfer = false;
                    if ((SelectBox.DestProduct != null) && (SelectBox.SourceProduct != null))
                    {
                        SetDirCheckBox(SelectBox.DestProduct, true);
                        if (SelectBox.SourceProduct.XferAllToTarget(SelectBox.DestPn, SelectBox.DestSn))
                        {
                            SelectBox.SourceProduct.Visible = false;
                            SetDirCheckBox(SelectBox.SourceProduct, false);
                        }
                        SelectBox.DestProduct.Visible = true;
                        ReqHideConnect = true;
                    }
                }
                // Keeps retrying target discovery while a select request is pending; see
                // LoadSelectList for when it stops.
                if (ReqSelectList > 0)
                    LoadSelectList();
            }
        }

        /// <summary>
        /// Sums the ActiveAlertList counts of every entry that has a window; entries without one
        /// add nothing.
        /// </summary>
        public int TotalActiveAlerts()
        {
            int MyTotal = 0;
            foreach (ProductDir Dir in ProductDirList)
            {
                if (Dir != null)
                    if (Dir.product_form != null)
                        MyTotal += Dir.product_form.ActiveAlertList.Count;
            }
            return MyTotal;
        }

        public bool GetDisableAlertPopUp()
        {
            return AlertBox.GetDisablePopUp();
        }

        
        /// <summary>
        /// Marks or unmarks every entry whose window is MyProduct; an entry's Selected value
        /// decides whether UpdateProductShow shows it and whether RemoveUnusedProducts may remove
        /// it.
        /// </summary>
        public void SetDirCheckBox(ProductForm MyProduct, bool MyCheckMark)
        {
            foreach (ProductDir Item in ProductDirList)
            {
                if (Item != null)
                    if (Item.product_form == MyProduct)
                        Item.Selected = MyCheckMark;
            }
        }

        /// <summary>
        /// Loads every picture from the "images" folder beside the executable. The first file that
        /// fails stops the rest, which then stay null, and the error goes to ErrorBox.
        /// </summary>
        private void LoadImageFiles()
        {
            try
            {
                string MyPath = Path.Combine(Application.StartupPath, "images") + Path.DirectorySeparatorChar;
                AboutImage = Image.FromFile(MyPath + "ixmetor_about.gif");
                BezelImage = Image.FromFile(MyPath + "bezel5.gif");
                NeedleImage = Image.FromFile(MyPath + "Needle2.gif");
                LogoImage = Image.FromFile(MyPath + "msdgage3.png");
                DlgBackImage = Image.FromFile(MyPath + "WinBak.jpg");
                DlgUpGrade = Image.FromFile(MyPath + "UpGrade.png");
                DlgConnect = Image.FromFile(MyPath + "ConnectUSB.png");
                LedOffImage = Image.FromFile(MyPath + "LedOff.gif");
                LedOnImage = Image.FromFile(MyPath + "LedOn.gif");
                IxmetorIcon = Icon.ExtractAssociatedIcon(MyPath + "IconD.ico");
                SqBezelImage = Image.FromFile(MyPath + "sq_bezel.gif");
                PcOutImage = Image.FromFile(MyPath + "pcout.jpg");
                PcInImage = Image.FromFile(MyPath + "pcin.jpg");
                ConectImage = Image.FromFile(MyPath + "conect.jpg");
                DisConectImage = Image.FromFile(MyPath + "disconect.jpg");
                OpenImage = Image.FromFile(MyPath + "open.jpg");
                SaveImage = Image.FromFile(MyPath + "save.jpg");
                SdImage = Image.FromFile(MyPath + "sd.jpg");
                HelpImage = Image.FromFile(MyPath + "help.jpg");
                BtDiscoveryImage = Image.FromFile(MyPath + "Bt_Dialogue.png");
            }
            catch (Exception ex)
            {
                ShowCatchMsg("LoadImageFiles  " + ex.Message);
            }
        }
        /// <summary>
        /// Reads key=value lines from IxmetorView.ini. Each line is tested against every key
        /// prefix; unknown lines are ignored, and a missing file, folder or FontSize line leaves
        /// TitleFont null, which selects medium text.
        /// </summary>
        public void LoadApplicationIni()
        {
            string MyPath = GetViewFilePath("");
            if (Directory.Exists(MyPath))
            {
                string IniPath = MyPath + "\\IxmetorView.ini";
                if (File.Exists(IniPath))
                {
                    try
                    {
                        using (StreamReader sr = File.OpenText(IniPath))
                        {
                            string s;
                            while ((s = sr.ReadLine()) != null)
                            {
                                if (s.StartsWith("AlertPopUp"))
                                    DecodeAlertPopUp(s);
                                if (s.StartsWith("FontSize"))
                                    DecodeFontSize(s);
                                if (s.StartsWith("CheckLatency"))
                                    DecodeCheckLatency(s);
                                if (s.StartsWith("ConvertPopUp"))
                                    DecodeConvertPopUp(s);
                                if (s.StartsWith("UpgradeDate"))
                                    DecodeUpgradeDate(s);
                                if (s.StartsWith("LastHubPath"))
                                    DecodeLastHubPath(s);
                                if (s.StartsWith("UseBetaUpgrade"))
                                    DecodeUseBetaUpgrade(s);

                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ShowCatchMsg("LoadApplicationIni  " + ex.Message);
                    }
                }

            }
            if (TitleFont == null)
                SetFontSize(Enums.text_sizes.TEXT_SIZE_MEDIUM);
        }
        /// <summary>
        /// Only a line with exactly one '=' counts; a value starting with "F" disables the pop-up
        /// and anything else enables it, so "AlertPopUp=False" gives false and "AlertPopUp=Yes"
        /// gives true.
        /// </summary>
        private void DecodeAlertPopUp(string Buff)
        {
            bool PopUp = true;
            string[] sArray;
            sArray = Buff.Split('=');
            if (sArray.Length == 2)
            {
                if (sArray[1].StartsWith("F"))
                    PopUp = false;
                AlertBox.SetAutoPopUp(PopUp);
            }
        }

        /// <summary>
        /// Same rule as DecodeAlertPopUp: a value starting with "F" gives false, otherwise true,
        /// and the result is stored directly in DisableFileConvertReport.
        /// </summary>
        private void DecodeConvertPopUp(string Buff)
        {
            bool PopUp = true;
            string[] sArray;
            sArray = Buff.Split('=');
            if (sArray.Length == 2)
            {
                if (sArray[1].StartsWith("F"))
                    PopUp = false;
                DisableFileConvertReport = PopUp;
            }
        }

        /// <summary>
        /// Status texts compared against ProductDir.Connect_Status; strOnLine is the value that
        /// marks an entry as usable for transfers and exempts it from removal.
        /// </summary>
        public string strOnLine = "On Line";
        public string strOffLine = "Disconnected";
        public string strFile = "File";
        /// <summary>
        /// A value starting with "F" turns CheckForLatency off; any other value after a single '='
        /// turns it on.
        /// </summary>
        private void DecodeCheckLatency(string Buff)
        {
            bool PopUp = true;
            string[] sArray;
            sArray = Buff.Split('=');
            if (sArray.Length == 2)
            {
                if (sArray[1].StartsWith("F"))
                    PopUp = false;
                CheckForLatency = PopUp;
            }
        }

        /// <summary>
        /// A value that does not parse makes TryParse write DateTime.MinValue, which makes the next
        /// daily upgrade check run.
        /// </summary>
        private void DecodeUpgradeDate(string Buff)
        {
            string[] sArray;
            sArray = Buff.Split('=');
            if (sArray.Length == 2)
            {
                DateTime.TryParse(sArray[1], out LastUpgradeDate);
            }
        }

        /// <summary>
        /// Looks for "False" anywhere in the line, not just in the value; any other line with a
        /// single '=' turns beta upgrades on.
        /// </summary>
        private void DecodeUseBetaUpgrade(string Buff)
        {
            string[] sArray;
            sArray = Buff.Split('=');
            if (sArray.Length == 2)
            {
                if (Buff.Contains("False"))
                    UseBetaUpgrades = false;
                else
                    UseBetaUpgrades = true;
            }
        }

        /// <summary>
        /// These defaults stand until LoadApplicationIni overrides them, and SaveIxmetorSetup
        /// writes them back under the same keys.
        /// </summary>
        public Enums.text_sizes FontSizeSelect = Enums.text_sizes.TEXT_SIZE_MEDIUM;
        public string CopyTraceName = "";
        public string LogFilePath = "";
        public string LogFileName = "";
        public bool CheckForLatency = true;
        public bool UseBetaUpgrades = true;

        public string ProgramName = "View";
        public bool EnableBlueToothOpen = true;
        /// <summary>
        /// Only the date part matters: it is saved with ToShortDateString and compared with
        /// DateTime.Today in UpgradeIxmetorView.
        /// </summary>
        public DateTime LastUpgradeDate = DateTime.MinValue;
        public string strVersionCurrent = "";
        public string strVersionBeta = "";
        public string strVersionRelease = "";
        public string strUrlBeta = "";
        public string strUrlRelease = "";
        public string LastHubPath = "";


        /// <summary>
        /// A value that does not parse leaves SizeNum at 0, not 2, because TryParse overwrites its
        /// out argument; a number outside the known sizes falls to the 11-point default in
        /// GetFontSize.
        /// </summary>
        private void DecodeFontSize(string Buff)
        {
            int SizeNum = 2;
            string[] sArray;
            sArray = Buff.Split('=');
            if (sArray.Length == 2)
            {
                Int32.TryParse(sArray[1], out SizeNum);
                SetFontSize((Enums.text_sizes)SizeNum);
            }
        }

        /// <summary>
        /// Maps a size choice to points; medium gives 12, so SetFontSize builds an 18-point bold
        /// title font (1.5 × 12).
        /// </summary>
        private float GetFontSize(Enums.text_sizes SizeSel)
        {
            float MySize = 11F;
            switch (SizeSel)
            {
                case Enums.text_sizes.TEXT_SIZE_LARGEST:
                    MySize = 24F;
                    break;
                case Enums.text_sizes.TEXT_SIZE_LARGER:
                    MySize = 16F;
                    break;
                case Enums.text_sizes.TEXT_SIZE_MEDIUM:
                    MySize = 12F;
                    break;
                case Enums.text_sizes.TEXT_SIZE_SMALLER:
                    MySize = 11F;
                    break;
                case Enums.text_sizes.TEXT_SIZE_SMALLEST:
                    MySize = 8.25F;
                    break;
                default:
                    MySize = 11F;
                    break;
            }
            return MySize;
        }
        /// <summary>
        /// Rebuilds the three shared fonts in the main form's font family and pushes them to the
        /// main form and to every product window that exists. If a Font cannot be built, all three
        /// fall back to OrigFont.
        /// </summary>
        public void SetFontSize(Enums.text_sizes SizeSel)
        {
            FontSizeSelect = SizeSel;
            main_form.SetMenuFontSizeSelected(SizeSel);
            float MySize = GetFontSize(FontSizeSelect);
            try
            {
                SizedFont = new Font(main_form.Font.FontFamily.Name, MySize);
                TitleFont = new Font(main_form.Font.FontFamily.Name, 1.5F * MySize, FontStyle.Bold);
                BoldFont = new Font(main_form.Font.FontFamily.Name, MySize, FontStyle.Bold);
            }
            catch
            {
                SizedFont = OrigFont;
                TitleFont = OrigFont;
                BoldFont = OrigFont;
            }
            main_form.SetPageFont(SizedFont);
            // Unlike most loops here this one does not skip null entries.
            foreach (ProductDir Item in ProductDirList)
            {
                if (Item.product_form != null)
                    Item.product_form.SetProductFont(SizedFont, TitleFont, BoldFont);
            }
        }

        /// <summary>
        /// Keeps the text after the '=' as it stands; a path that itself holds '=' splits into more
        /// than two parts and is ignored.
        /// </summary>
        public void DecodeLastHubPath(string Buff)
        {
            string[] sArray;
            sArray = Buff.Split('=');
            if (sArray.Length == 2)
            {
                LastHubPath = sArray[1];
            }
        }

        /// <summary>
        /// Rewrites the whole ini file, replacing any earlier content; it is skipped when the
        /// documents folder cannot be found or made.
        /// </summary>
        public void SaveApplicationIni()
        {
            try
            {
                string MyPath = GetViewFilePath("");
                if (Directory.Exists(MyPath))
                {
                    string IniPath = MyPath + "\\IxmetorView.ini";
                    using (StreamWriter sw = new StreamWriter(IniPath))
                        SaveIxmetorSetup(sw);
                }
            }
            catch (Exception ex)
            {
                ShowCatchMsg("SaveApplicationIni.  " + ex.Message);
            }
        }

        /// <summary>
        /// Compares the text after the last '.' case-insensitively: "a.b.MFF" with "mff" gives
        /// true, and a name with no dot is compared as a whole.
        /// </summary>
        public bool MatchFileExtention(string FileName, string FileExtention)
        {
            string[] MatchExt = FileName.Split('.');
            int MyLen = MatchExt.Length;
            if ((MyLen > 0) && (MatchExt[MyLen - 1].ToLower() == FileExtention.ToLower()))
                return true;
            return false;
        }


        /// <summary>
        /// Writes the same keys, with the same value forms, that LoadApplicationIni decodes; bools
        /// are written as "True" or "False", which the decoders read by their leading letter or by
        /// the word "False".
        /// </summary>
        private void SaveIxmetorSetup(StreamWriter sw)
        {
            try
            {
                sw.WriteLine("AlertPopUp=" + GetDisableAlertPopUp().ToString());

                sw.WriteLine("FontSize=" + ((int)FontSizeSelect).ToString());
                sw.WriteLine("CheckLatency=" + CheckForLatency.ToString());
                sw.WriteLine("ConvertPopUp=" + DisableFileConvertReport.ToString());
                sw.WriteLine("UpgradeDate=" + LastUpgradeDate.ToShortDateString());
                sw.WriteLine("UseBetaUpgrade=" + UseBetaUpgrades.ToString());
                sw.WriteLine("LastHubPath=" + LastHubPath);
            }
            catch (Exception ex)
            {
                ShowCatchMsg("SaveIxmetorSetup  " + ex.Message);
            }
        }

        /// <summary>
        /// Lets the user pick a file, loads it, and returns its folder so the next dialog can start
        /// there; a cancelled dialog returns "", which LoadMffFile ignores.
        /// </summary>
        public string UserFileOpen(string strPn, string Path)
        {
            string MyFileName;
            MyFileName = OpenMffFile(strPn, Path);
            LoadMffFile(MyFileName);
            string MyLastPath = "";
            if (MyFileName.Contains("."))
                MyLastPath = System.IO.Path.GetDirectoryName(MyFileName);
            return MyLastPath;
        }

        /// <summary>
        /// Each call adds a new entry even for a file that is already open, marked selected, with
        /// ProductSn set to strFile, and its window is told the file name before ShowProduct so
        /// that it loads from the file.
        /// </summary>
        public void LoadMffFile(string MffFileName)
        {
            if(!File.Exists(MffFileName))
                MffFileName = "";

            if (MffFileName.Length > 0)
            {
                ProductDir NewDir;
                NewDir = new ProductDir();
                if (NewDir != null)
                {
                    ProductDirList.Add(NewDir);
                    NewDir.Selected = true;
                    if(NewDir.product_form == null)
                        NewDir.product_form = new ProductForm(NewDir, this, false);
                    NewDir.ProductSn = strFile;
                    NewDir.product_form.ReqFileName = MffFileName;
                    NewDir.product_form.ShowProduct();
                }
            }
        }

        /// <summary>
        /// Reuses the entry whose ProductSn equals strId, or adds one, then starts playback from a
        /// copy of BlockList so that later changes to the caller's list do not reach the window. An
        /// empty list does nothing.
        /// </summary>
        public void LoadBlockList(List<TimeBlockItem> BlockList, string strId)
        {
            if (BlockList.Count > 0)
            {
                ProductDir MyDir = FindLogProductDir(strId);
                if (MyDir == null)
                {
                    MyDir = new ProductDir();
                    ProductDirList.Add(MyDir);
                }
                if (MyDir != null)
                {
                    MyDir.Selected = true;
                    if(MyDir.product_form == null)
                    {
                        // LogGuiName is set only when the window is created here, and
                        // LogPlayBackDone uses it to pick out playback windows.
                        MyDir.product_form = new ProductForm(MyDir, this, false);
                        MyDir.product_form.LogGuiName = strId;
                    }
                    MyDir.product_form.RemoveScreens();
                    MyDir.ProductSn = strId;
                    MyDir.product_form.LogPlayBackList = new List<TimeBlockItem>(BlockList);
                    MyDir.product_form.ShowProduct();
                    MyDir.product_form.BottomRightLabel.Text = MyDir.ProductSn;
                    // Playback restarts from the first block each time a list is loaded.
                    MyDir.product_form.TargetIndex = 0;
                }
            }
        }

        /// <summary>
        /// Rewinds every playback window to its first block; RunToTargetTime then advances them
        /// together.
        /// </summary>
        public void ClearTargetIndex()
        {
            foreach (ProductDir Dir in ProductDirList)
                if (Dir != null)
                    if (Dir.product_form != null)
                        Dir.product_form.TargetIndex = 0;
        }

        /// <summary>
        /// Passes the same target time to every window so that several playbacks stay aligned;
        /// unlike ClearTargetIndex it does not skip null entries.
        /// </summary>
        public void RunToTargetTime(DateTime TargetTime)
        {
            foreach (ProductDir Dir in ProductDirList)
            {
                if (Dir.product_form != null)
                {
                    Dir.product_form.RunToTargetTime(TargetTime);
                }
            }
        }

        /// <summary>
        /// Opens the file dialog in strPath or, when that is empty, in the product's documents
        /// subfolder. Returns "" if the folder is missing, the user cancels, or the chosen file no
        /// longer exists.
        /// </summary>
        public string OpenMffFile(string strPn, string strPath)
        {
            string MyMffPath = "";
            string MyPath = strPath;
            if (MyPath.Length == 0)
                MyPath = GetViewFilePath(strPn);
            if (Directory.Exists(MyPath))
            {
                OpenFileDialog MyOpenFile = new OpenFileDialog();
                MyOpenFile.InitialDirectory = MyPath;
                MyOpenFile.Filter = "mff files (*.mff)|*.mff";
                MyOpenFile.FilterIndex = 1;
                MyOpenFile.RestoreDirectory = true;
                if (MyOpenFile.ShowDialog() == DialogResult.OK)
                {
                    MyMffPath = MyOpenFile.FileName;
                    if (!File.Exists(MyMffPath))
                        MyMffPath = "";
                }
                MyOpenFile.Dispose();
            }
            return MyMffPath;
        }

        /// <summary>
        /// The last matching entry with a window wins, and any non-empty file name overrides the
        /// result with "File".
        /// </summary>
        public string GetConnectStatus(string Pn, string Sn, string strFileName)
        {
            string Stat = "";
            foreach (ProductDir Item in ProductDirList)
            {
                if (Item != null)
                    if ((Pn == Item.ProductPn) && (Sn == Item.ProductSn) && (Item.product_form != null))
                        Stat = Item.Connect_Status;
            }

            if (strFileName.Length > 0)
                Stat = "File";
            return Stat;
        }
        
        /// <summary>
        /// Moves a proposed window position 40 pixels right and down until no product window shares
        /// its X or its Y, rescanning the whole list after each move. For example, (100,100) next
        /// to a window at (100,300) becomes (140,140) and is then checked again. A result outside
        /// the screen holding the original point, or within 50 pixels of its right or bottom edge,
        /// is reset to (100,100).
        /// </summary>
        public Point AdjustLocation(Point MyLocation)
        {
            int MyX = MyLocation.X;
            int MyY = MyLocation.Y;
            int PrX;
            int PrY;
            Rectangle MyRectangle;
            bool MyFlag;
            bool yourFlag = true;

            while (yourFlag)
            {
                yourFlag = false;
                foreach (ProductDir MyDir in ProductDirList)
                {
                    if (MyDir != null)
                        if (MyDir.product_form != null)
                        {
                            PrX = MyDir.product_form.Location.X;
                            PrY = MyDir.product_form.Location.Y;
                            if ((MyX == PrX) || (MyY == PrY))
                            {
                                MyX = MyX + 40;
                                MyY = MyY + 40;
                                yourFlag = true;
                            }
                        }
                }
            }

            // Bounds come from the original location, so the screen checked is the one the caller
            // asked for.
            MyRectangle = Screen.GetBounds(MyLocation);
            MyFlag = false;
            if (MyX < MyRectangle.Left)
                MyFlag = true;
            if (MyY < MyRectangle.Top)
                MyFlag = true;
            if (MyX > MyRectangle.Right - 50)
                MyFlag = true;
            if (MyY > MyRectangle.Bottom - 50)
                MyFlag = true;
            if (MyFlag)
            {
                MyX = 100;
                MyY = 100;
            }
            return new Point(MyX, MyY);
        }

        /// <summary>
        /// All caught errors in this class end up in the ErrorBox text; ErrorBoxFocus brings that
        /// box forward on each tick while it is visible.
        /// </summary>
        public void ShowCatchMsg(string strMsg)
        {
            ErrorBox.AppendText(strMsg);
        }

        public void ShowReportBox(string PartNumber)
        {
            if (ReportBox != null)
                ReportBox.Restart(PartNumber);
        }

        public void ShowLogFile()
        {
            LogBox.Restart();
        }

        public bool EnablePcanFlag = false;
        /// <summary>
        /// Toggles the flag on each call and shows the new state both in the second status-bar
        /// label and in a timed message.
        /// </summary>
        public void EnablePcan()
        {
            string MyMsg = "";
            EnablePcanFlag = !EnablePcanFlag;
            if (EnablePcanFlag)
                MyMsg = "PCAN ON";
            else
                MyMsg = "PCAN OFF";
            ShowTestOnOff(MyMsg);
            TimedMsgBox.ShowMsg(MyMsg, 20);
        }

        public bool KillMonitorFlag = false;
        /// <summary>
        /// Same toggle pattern as EnablePcan; note that true here means the monitor is off.
        /// </summary>
        public void KillMonitor()
        {
            string MyMsg = "";
            KillMonitorFlag = !KillMonitorFlag;
            if (KillMonitorFlag)
                MyMsg = "Monitor OFF";
            else
                MyMsg = "Monitor ON";
            ShowTestOnOff(MyMsg);
            TimedMsgBox.ShowMsg(MyMsg, 20);
        }

        /// <summary>
        /// Called every tick while ReqSelectList is above zero. Each call counts one try, and after
        /// 101 tries the counter resets to 0 and the search stops. With no candidate at all it
        /// warns and stops; otherwise it waits until FinalSelectList sees every candidate's GUI
        /// definition loaded, then warns on no match, asks directly on one match, and shows
        /// SelectBox on two or more.
        /// </summary>
        public void LoadSelectList()
        {
            int PreCount, PostCount;
            ReqSelectList = ReqSelectList + 1;
            if (ReqSelectList > 101)
                ReqSelectList = 0;
            TrialSelectList();
            PreCount = ProductSelectList.Count;
            if (PreCount == 0)
            {
                ReqSelectList = 0;
                System.Windows.Forms.MessageBox.Show("NO COMPATIBLE PRODUCTS ARE CONNECTED.\n\nCAN NOT TRANSFER FILE.", "File Transfer to Connected Product", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }

            // FinalSelectList returning false leaves ReqSelectList above zero so the next tick
            // tries again.
            if ((PreCount > 0) && FinalSelectList())
            {
                ReqSelectList = 0;
                PostCount = ProductSelectList.Count;
                if (PostCount == 0)
                    System.Windows.Forms.MessageBox.Show("NO COMPATIBLE PRODUCTS ARE CONNECTED.\n\nCAN NOT TRANSFER FILE.", "File Transfer to Connected Product", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

                if (PostCount == 1)
                {
                    SelectBox.DestPn = ProductSelectList[0].ProductPn;
                    SelectBox.DestSn = ProductSelectList[0].ProductSn;
                    SelectBox.DestProduct = ProductSelectList[0].product_form;
                    if ((SelectBox.DestPn.Length > 0) && (SelectBox.DestSn.Length > 0) && (SelectBox.DestProduct != null))
                        SelectBox.AskToXfer();
                }
                if (PostCount >= 2)
                    SelectBox.Visible = true;
            }
        }

        /// <summary>
        /// Collects candidates without checking their GUI definitions, creating a window for any
        /// entry that lacks one so that its definition starts loading.
        /// </summary>
        public void TrialSelectList()
        {
            ProductSelectList.Clear();
            foreach (ProductDir Item in ProductDirList)
            {
                if ((Item != null) && SelectListTakes(Item) && (Item.ProductPn == SelectBox.SourcePn))
                {
                    if (Item.product_form == null)
                    {
                        Item.product_form = new ProductForm(Item, this, true);
                        // In use: RemoveUnusedProducts would drop it while its definition loads.
                        Item.Selected = true;
                    }
                    ProductSelectList.Add(new ProductSelect(Item));
                }
            }
        }

        // On line, or with a window in use that is still loading ("Loading GUI ..." / "Loading Data ...",
        // with their retries): the window the lists created for it. Judged by the status this tick
        // began with, as a window may finish its data load later in the same tick.
        private bool SelectListTakes(ProductDir Item)
        {
            return (Item.Connect_Status == strOnLine) || (Item.Selected && Item.Connect_Status.Contains("Loading "));
        }

        /// <summary>
        /// Returns false as soon as any candidate's definition is still loading, leaving the list
        /// partly built. Otherwise it keeps only the entries whose GUI list matches the source
        /// window's.
        /// </summary>
        public bool FinalSelectList()
        {
            ProductSelectList.Clear();
            foreach (ProductDir Item in ProductDirList)
            {
                if ((Item != null) && SelectListTakes(Item) && (Item.ProductPn == SelectBox.SourcePn))
                {
                    if (Item.product_form == null)
                    {
                        Item.product_form = new ProductForm(Item, this, true);
                        // In use: RemoveUnusedProducts would drop it while its definition loads.
                        Item.Selected = true;
                    }
                    if(!(Item.product_form.MffLoaded))
                        return false;
                    if(MatchMff(Item, SelectBox.SourceProduct))
                        ProductSelectList.Add(new ProductSelect(Item));
                }
            }
            return true;
        }

        /// <summary>
        /// Two windows match when both exist and their ProductGuiList entries compare equal at the
        /// same positions, starting from index 1; lists of different length never match.
        /// </summary>
        public bool MatchMff(ProductDir MyDir, ProductForm MySrc)
        {
            if (MyDir == null) return false;
            ProductForm MyDest = MyDir.product_form;
            if (MySrc == null) return false;
            if (MyDest == null) return false;
            if(MySrc.ProductGuiList.Count != MyDest.ProductGuiList.Count) return false;
            for (int i = 1; i < MySrc.ProductGuiList.Count; i++)
            {
                if (MySrc.ProductGuiList[i] != MyDest.ProductGuiList[i])
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Adds an on-line entry for each new part/serial pair in the dequeued list, then refreshes
        /// the ports and boot-loader state of every listed entry. Entries that are not in the list
        /// get AllComPorts "," and an empty ActiveComPort, which UpdateProductStatus reads as not
        /// connected.
        /// </summary>
        private void UpdateProductList()
        {
            if (IdListQue != null)
            {
                List<IdPackage> FunctionalList = IdListQue.DeQueue();
                foreach (IdPackage MyD in FunctionalList)
                {
                    if (!ProductDirContains(MyD.PartNumber, MyD.SerialNumber))
                    {
                        ProductDirList.Add(new ProductDir(MyD.PartNumber, MyD.Description, MyD.SerialNumber, strOnLine, MyD.ComPort, MyD.SubPort, MyD.AllPorts));
                    }
                }
                foreach (ProductDir MyDir in ProductDirList)
                {
                    bool FoundFlag = false;
                    foreach (IdPackage MyPak in FunctionalList)
                    {
                        if ((MyDir.ProductPn == MyPak.PartNumber) && (MyDir.ProductSn == MyPak.SerialNumber))
                        {
                            MyDir.ActiveComPort = MyPak.ComPort;
                            MyDir.CopyNoApp(MyPak.NoApplication_id);
                            MyDir.AllComPorts = MyPak.AllPorts;
                            FoundFlag = true;
                            break;
                        }
                    }
                    if (!FoundFlag)
                    {
                        MyDir.AllComPorts = ",";
                        MyDir.ActiveComPort = "";
                    }
                }

            }
        }

        /// <summary>
        /// Returns the window of the first entry matching both numbers, or null if there is no such
        /// entry or it has no window yet.
        /// </summary>
        private ProductForm GetProductForm(string strPn, string strSn)
        {
            foreach (ProductDir MyDir in ProductDirList)
            {
                if (MyDir != null)
                {
                    if ((MyDir.ProductPn == strPn) && (MyDir.ProductSn == strSn))
                        return MyDir.product_form;
                }
            }
            return null;
        }

        /// <summary>
        /// Derives each entry's status text in priority order: upgrade running, boot loader, GUI
        /// definition loading, data loading, on line. Entries without a port show their file GUI
        /// name or strOffLine. Retry counts above 6 turn the loading text into a failure text, and
        /// Connect_Status is assigned only when the text changes.
        /// </summary>
        private void UpdateProductStatus()
        {
            string MyStat = "";
            int RtnCnt;
            int DatCnt;

            foreach (ProductDir MyDir in ProductDirList)
            {
                if (MyDir != null)
                {
                    if (MyDir.ActiveComPort.Length > 0)
                    {
                        if ((MyDir.product_form != null) && (MyDir.product_form.UpgradeActive()))
                        {
                            MyStat = "Upgrade in progress";
                        }
                        else if (MyDir.GetNoApp())
                        {
                            MyStat = ProductStatusLabel.BootLoader;
                            if (ProductStatusLabel.state.Length > 0)
                                MyStat = MyStat + " - " + ProductStatusLabel.state;
                        }
                        else if ((MyDir.product_form != null) && (!MyDir.product_form.MffLoaded))
                        {
                            RtnCnt = MyDir.product_form.MffRetryCnt;
                            if (RtnCnt == 0)
                                MyStat = "Loading GUI Line " + MyDir.product_form.GetMffCount().ToString();
                            if (RtnCnt > 0)
                                MyStat = "Retry " + RtnCnt.ToString() + ", Loading GUI Line " + MyDir.product_form.GetMffCount().ToString();
                            // Checked after the retry text, so with 7 or more retries the failure
                            // text replaces it.
                            if (RtnCnt > 6)
                                MyStat = "Can not load GUI";

                        }
                        else if ((MyDir.product_form != null) && (!MyDir.product_form.DataLoaded))
                        {
                            DatCnt = MyDir.product_form.DataRetryCnt;
                            if (DatCnt == 0)
                                MyStat = "Loading Data Line " + MyDir.product_form.GetDataCount().ToString();
                            // After a failed data load, a module found in boot-loader state 03 is
                            // told to start its application and its screens are cleared so they
                            // rebuild.
                            if (DatCnt > 0)
                            {
                                MyStat = "Retry " + DatCnt.ToString() + ", Loading Data Line " + MyDir.product_form.GetDataCount().ToString();
                                if (ModuleOnBootloaderState03(MyDir.ProductPn, MyDir.ProductSn))
                                {
                                    Connect_Hub.SendMsg(MyDir.ProductPn, MyDir.ProductSn, "PGN", ConnectConstants.BootCommand03GoToApp);
                                    MyDir.product_form.RemoveScreens();
                                }
                            }
                            // From the fourth retry on, a module in boot-loader state 07 gets its
                            // own go-to-application request.
                            if ((DatCnt > 3) && ModuleOnBootloaderState07(MyDir.ProductPn, MyDir.ProductSn))
                                Connect_Hub.SendMsg(MyDir.ProductPn, MyDir.ProductSn, "PGN", ConnectConstants.ReqGoToApp07);
                            if (DatCnt > 6)
                                MyStat = "Can not load Data";
                        }
                        else
                            MyStat = strOnLine;
                    }
                    else if ((MyDir.product_form != null) && (MyDir.product_form.FileGuiName.Length > 0))
                    {
                        MyStat = MyDir.product_form.FileGuiName;
                    }
                    else
                    {
                        MyStat = strOffLine;
                    }
                    if (!MyDir.Connect_Status.Equals(MyStat))
                        MyDir.Connect_Status = MyStat;
                }
            }
        }

        /// <summary>
        /// Scans only lines still waiting in LogQue; LogSerial runs later in the same tick and
        /// empties the queue, so a reply has to be queued between ticks to be seen here.
        /// </summary>
        private bool LogQueContains(string strMatch)
        {
            if (LogQue == null) return false;
            lock (_mutex_log_que)
            {
                foreach (string MyStr in LogQue)
                    if (MyStr.Contains(strMatch))
                        return true;
            }
            return false;
        }

        /// <summary>
        /// A response marker for either boot-loader state counts as state 03. Without one it sends
        /// a part/serial request and returns false, and a later call looks for the reply.
        /// </summary>
        public bool ModuleOnBootloaderState03(string partN, string serialN)
        {
            if (LogQueContains(ConnectConstants.BootResponse03PnSn))
                return true;
            if (LogQueContains(ConnectConstants.PnSn07))
                return true;
            Connect_Hub.SendMsg(partN, serialN, "PGN", ConnectConstants.BootCommand03ReqPnSn);
            return false;
        }

        /// <summary>
        /// Same pattern as ModuleOnBootloaderState03, but only the state 07 marker counts and the
        /// state 07 request is sent.
        /// </summary>
        public bool ModuleOnBootloaderState07(string partN, string serialN)
        {
            if (LogQueContains(ConnectConstants.PnSn07))
                return true;
            Connect_Hub.SendMsg(partN, serialN, "PGN", ConnectConstants.ReqPnSn07);          
            return false;
        }

        private bool ProductDirContains(string strPn, string strSn)
        {
            foreach (ProductDir MyDir in ProductDirList)
            {
                if (MyDir != null)
                {
                    if ((MyDir.ProductPn == strPn) && (MyDir.ProductSn == strSn))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Overwrites the first status-bar label every tick with whatever the port-name queue
        /// returns.
        /// </summary>
        private void UpdateIxmetorComPorts()
        {
            if (PortNameQue != null)
                (main_form.toolStripStatusLabel1).Text = PortNameQue.DeQueue();
        }

        public void ShowTestOnOff(string strOnOff)
        {
            (main_form.toolStripStatusLabel2).Text = strOnOff;
        }

        /// <summary>
        /// Shows every selected entry and hides every unselected one. Minimized windows are
        /// restored to normal first, so that a hidden window comes back at normal size later.
        /// </summary>
        private void UpdateProductShow()
        {
            foreach (ProductDir MyDir in ProductDirList)
            {
                if (MyDir != null)
                {
                    if (MyDir.Selected)
                    {
                        ShowProductForm(MyDir);
                    }
                    else
                    {
                        if (MyDir.product_form != null)
                        {
                            if (MyDir.product_form.WindowState == FormWindowState.Minimized)
                                MyDir.product_form.WindowState = FormWindowState.Normal;
                            if (MyDir.product_form.Visible)
                                MyDir.product_form.HideProduct();
                        }
                    }
                }
            }
            ReqHideConnect = true;
        }

        /// <summary>
        /// Brings forward each entry flagged as topped and clears its flag, so each topping request
        /// acts once.
        /// </summary>
        private void UpdateProductTop()
        {
            foreach (ProductDir MyDir in ProductDirList)
            {
                if ((MyDir != null) && (MyDir.GetTopped()))
                {
                    ShowProductForm(MyDir);
                    MyDir.SetTopped(false);
                }
            }
            ReqHideConnect = true;
        }

        /// <summary>
        /// Creates a missing window, but shows it only once its data is loaded or the product is in
        /// its boot loader. A window still loading is just brought to front and shows on a later
        /// request.
        /// </summary>
        private void ShowProductForm(ProductDir MyDir)
        {
            if (MyDir != null)
            {
                if (MyDir.product_form == null)
                    MyDir.product_form = new ProductForm(MyDir, this, true);
                if (MyDir.product_form != null)
                {
                    if (MyDir.product_form.WindowState == FormWindowState.Minimized)
                        MyDir.product_form.WindowState = FormWindowState.Normal;
                    if (!MyDir.product_form.Visible && MyDir.product_form.DataLoaded)
                        MyDir.product_form.ShowProduct();
                    if (!MyDir.product_form.Visible && MyDir.GetNoApp())
                        MyDir.product_form.ShowProduct();
                    MyDir.product_form.BringToFront();
                }
            }
        }

        /// <summary>
        /// Unlike ShowProductForm this marks the entry selected and shows its window whether or not
        /// data has loaded, then gives it focus.
        /// </summary>
        public void ShowProduct(ProductDir MyDir)
        {
            if (MyDir != null)
            {
                if (!MyDir.Selected)
                    MyDir.Selected = true;
                if (MyDir.product_form == null)
                    MyDir.product_form = new ProductForm(MyDir, this, true);
                if(MyDir.product_form != null)
                {
                    if (MyDir.product_form.WindowState == FormWindowState.Minimized)
                        MyDir.product_form.WindowState = FormWindowState.Normal;
                    if (!MyDir.product_form.Visible)
                    {
                        MyDir.product_form.ShowProduct();
                        ReqHideConnect = true;
                    }
                    MyDir.product_form.Focus();
                }
            }
        }

        /// <summary>
        /// Hides the main form only once some product window is visible. Until then the request
        /// stays set and is retried on each tick.
        /// </summary>
        public void HideConnect()
        {
            //hide connect as requested
            if (ReqHideConnect)
            {
                foreach (ProductDir Item in ProductDirList)
                {
                    if ((Item != null) && (Item.product_form != null) && (Item.product_form.Visible))
                    {
                        main_form.Visible = false;
                        ReqHideConnect = false;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Drops unused entries first, so the reload requests go only to windows that remain.
        /// </summary>
        private void RefreshProductShow()
        {
            RemoveUnusedProducts();
            ReloadConnectedProducts();
        }

        /// <summary>
        /// Removes an entry when it is unselected, not on line and not in its boot loader, hiding
        /// its window first. An unselected, window-less entry whose status is exactly
        /// "Disconnected" is also removed. After each removal the scan restarts, because changing
        /// the list during a foreach would invalidate the enumerator.
        /// </summary>
        private void RemoveUnusedProducts()
        {
            bool FlagAgain = true;
            while (FlagAgain)
            {
                FlagAgain = false;
                foreach (ProductDir MyDir in ProductDirList)
                {
                    if (MyDir != null)
                    {
                        if ((MyDir.Selected == false) && (MyDir.Connect_Status.Equals(strOnLine) == false) && (!MyDir.GetNoApp()))
                        {
                            if (MyDir.product_form != null)
                                MyDir.product_form.HideProduct();
                            ProductDirList.Remove(MyDir);
                            FlagAgain = true;
                            break;
                        }
                        else if ((MyDir.Selected == false) && (MyDir.product_form == null) && (MyDir.Connect_Status.Equals("Disconnected")))
                        {
                            ProductDirList.Remove(MyDir);
                            FlagAgain = true;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Hides and removes one entry per pass, restarting the foreach after each removal for the
        /// same reason as in RemoveUnusedProducts.
        /// </summary>
        public void RemoveAllProducts()
        {
            while (ProductDirList.Count > 0)
            {
                foreach (ProductDir MyDir in ProductDirList)
                {
                    if (MyDir != null)
                    {
                        if (MyDir.product_form != null)
                            MyDir.product_form.HideProduct();
                        ProductDirList.Remove(MyDir);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Only windows that are visible, on line and connected are asked to reload their GUI
        /// definition; hidden ones keep what they have.
        /// </summary>
        private void ReloadConnectedProducts()
        {
            foreach (ProductDir MyDir in ProductDirList)
            {
                if ((MyDir != null) && (MyDir.Connect_Status.Equals(strOnLine)))
                {
                    if (MyDir.product_form != null)
                        if ((MyDir.product_form.ProductConnected) && (MyDir.product_form.Visible))
                            MyDir.product_form.ReloadMff = true;
                }
            }
        }

        /// <summary>
        /// Asks every entry for its DAQ recordings, creating a hidden window where one is missing;
        /// such entries are marked selected so the next tick does not remove them.
        /// </summary>
        public void RequestDaq()
        {
            foreach (ProductDir MyDir in ProductDirList)
            {
                if (MyDir != null)
                {
                    if (MyDir.product_form == null)
                    {
                        MyDir.product_form = new ProductForm(MyDir, this, true);
                        MyDir.product_form.Hide();
                        // In use: RemoveUnusedProducts would drop it while its definition loads.
                        MyDir.Selected = true;
                    }
                    if (MyDir.product_form != null)
                        MyDir.product_form.RequestDAQ();
                }
            }
        }

        /// <summary>
        /// The timeout block comes before the request block, so a new request starts counting on
        /// the next tick. After 21 ticks, about two seconds, it warns if nothing has set
        /// DaqRecordingFound. The busy flag keeps a nested tick from counting while that message
        /// box is open.
        /// </summary>
        private void DaqRecordings()
        {
            if ((ReqDaqTimeout > 0) && (!DaqRecordingsBusy))
            {
                DaqRecordingsBusy = true;
                ReqDaqTimeout = ReqDaqTimeout + 1;
                if (ReqDaqTimeout > 20)
                {
                    ReqDaqTimeout = 0;
                    if (!DaqRecordingFound)
                    {
                        System.Windows.Forms.MessageBox.Show("No DAQ recording found");
                    }
                }
                DaqRecordingsBusy = false;
            }

            if (ReqDAQ)
            {
                ReqDAQ = false;
                DaqRecordingFound = false;
                ReqDaqTimeout = 1;
                RequestDaq();
            }
        }

        /// <summary>
        /// Returns only the identities that are not sub-ports from the list IdListQue hands out.
        /// </summary>
        public List<IdPackage> GetPrimeConnect()
        {
            List<IdPackage> IdList = new List<IdPackage>();
            if (IdListQue != null)
            {
                List<IdPackage> MyList = IdListQue.DeQueue();
                foreach (IdPackage Id in MyList)
                {
                    if (!Id.SubPort)
                        IdList.Add(Id);
                }
            }
            return IdList;
        }

        public ProductDir FindProductDir(string strPn, string strSn)
        {
            foreach (ProductDir MyDir in ProductDirList)
            {
                if (MyDir != null)
                    if ((MyDir.ProductPn == strPn) && (MyDir.ProductSn == strSn))
                        return MyDir;
            }
            return null;
        }
        /// <summary>
        /// Matches on ProductSn alone, which LoadBlockList sets to the playback id.
        /// </summary>
        public ProductDir FindLogProductDir(string strId)
        {
            foreach (ProductDir MyDir in ProductDirList)
            {
                if (MyDir != null)
                    if (MyDir.ProductSn == strId)
                        return MyDir;
            }
            return null;
        }

        public void LoadProductUserLevel()
        {
            ProductForm MyForm;
            foreach (ProductDir MyDir in ProductDirList)
            {
                if (MyDir != null)
                {
                    MyForm = MyDir.product_form;
                    if (MyForm != null)
                        MyForm.LoadProductUserLevelIni();
                }
            }
        }

        /// <summary>
        /// Holds the windows that were visible when HideAll last ran, so that UnHideAll can show
        /// them again; it is cleared on each HideAll.
        /// </summary>
        List<ProductForm> HideProductList;
        /// <summary>
        /// Records every visible window but hides only those with recordings; the rest stay
        /// visible, yet are made visible again by UnHideAll all the same.
        /// </summary>
        public void HideAll()
        {
            if(HideProductList == null)
                HideProductList = new List<ProductForm>();
            HideProductList.Clear();
            foreach (ProductDir MyDir in ProductDirList)
            {
                if (MyDir != null)
                {
                    if ((MyDir.product_form != null) && (MyDir.product_form.Visible))
                    {
                        HideProductList.Add(MyDir.product_form);
                        if (MyDir.product_form.RecordingListCount() > 0)
                            MyDir.product_form.Visible = false;
                    }
                }
            }
            ReqHideConnect = true;
        }

        public void UnHideAll()
        {
            if (HideProductList != null)
            {
                foreach (ProductForm MyForm in HideProductList)
                {
                    if(MyForm != null)
                        MyForm.Visible = true;
                }
            }
        }


        /// <summary>
        /// Asks each window for an exit level and keeps the highest. A 3 refuses at once; a highest
        /// level of 0 with at least one selected entry asks the user to confirm; 1 and 2 exit
        /// without asking.
        /// </summary>
        public bool OkToExit()
        {
            int MyMax = 0;
            int MyNext = 0;
            int MyCnt = 0;
            foreach (ProductDir MyDir in ProductDirList)
            {
                if (MyDir != null)
                {
                    if (MyDir.Selected)
                        MyCnt++;
                    if (MyDir.product_form != null)
                    {
                        MyNext = MyDir.product_form.OkToExit();
                        if (MyMax < MyNext)
                            MyMax = MyNext;
                        if (MyMax == 3)
                            return false;
                    }
                }
            }
            if ((MyCnt > 0) && (MyMax == 0))
                if (!ConfirmExit())
                    return false;
            return true;
        }

        /// <summary>
        /// Returns true only when the dialog closes with OK and the first button, "YES", was the
        /// one pressed; Escape or Cancel give false.
        /// </summary>
        private bool ConfirmExit()
        {
            bool exitflag = false;
            Dialog2Button MyBox;

            MyBox = new Dialog2Button();
            MyBox.pictureBox1.Image = (Image)(System.Drawing.SystemIcons.Question.ToBitmap());
            MyBox.Text = "Confirm Exit";
            MyBox.label1.Text = "Do you want to exit?\n";
            MyBox.button1.Text = "&YES";
            MyBox.Button1Key = 'Y';
            MyBox.button2.Text = "&CANCEL";
            MyBox.Button2Key = 'C';

            if (MyBox.ShowDialog() == DialogResult.OK)
                if (MyBox.ButtonPushed == 1)
                    exitflag = true;
            MyBox.Dispose();
            return exitflag;
        }

        /// <summary>
        /// With more than one entry it only shows the main form and returns false; otherwise it
        /// closes the main form and returns true.
        /// </summary>
        public bool TryExitAll()
        {
            bool RtnValue = false;
            if (ProductDirList.Count > 1)
            {
                main_form.Show();
            }
            else
            {
                ExitAll();
                RtnValue = true;
            }
            return RtnValue;
        }

        public void ExitAll()
        {
            main_form.Close();
        }

        /// <summary>
        /// Shows every entry whose menu text equals strPnSn, not just the first.
        /// </summary>
        public void ShowWindow(string strPnSn)
        {
            foreach (ProductDir MyDir in ProductDirList)
            {
                if ((MyDir != null) && (MyDir.strMenuText.Equals(strPnSn)))
                    ShowProduct(MyDir);
            }
        }

        /// <summary>
        /// Starts the ReView executable from a sibling folder of this program's folder; any start
        /// failure shows the install message for the variant in use.
        /// </summary>
        public void LaunchIxmetorReview()
        {
            Process MyClient = new Process();
            if (MELRIRIX_application)
                MyClient.StartInfo.FileName = Application.StartupPath + "\\..\\MELRIRIX ReView\\MELRIRIX_ReView.exe";
            else
                MyClient.StartInfo.FileName = Application.StartupPath + "\\..\\IXMETOR ReView\\IXMETOR_ReView.exe"; 
            try
            {
                MyClient.Start();
            }
            catch
            {
                if(MELRIRIX_application)
                    System.Windows.Forms.MessageBox.Show("Error Starting MELRIRIX ReView. Please make sure MELRIRIX ReView is installed.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                else
                    System.Windows.Forms.MessageBox.Show("Error Starting IXMETOR ReView. Please make sure IXMETOR ReView is installed.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        /// <summary>
        /// Set from the FileWatcher callback, which does not run on the UI thread; lp_timer_Tick
        /// clears it and reloads the argument file.
        /// </summary>
        public bool ArgFileChanged = false;
        private void FileWatcher_Changed(Object source, FileSystemEventArgs e)
        {
            ArgFileChanged = true;
        }

        /// <summary>
        /// Opens each line of IxmetorArgs.Txt that contains ".mff" as a file entry; other lines are
        /// ignored, and nonexistent paths are dropped by LoadMffFile.
        /// </summary>
        private void LoadFileArgs()
        {
            string MyPath = GetViewFilePath("");
            if (Directory.Exists(MyPath))
            {
                string ArgPath = MyPath + "\\IxmetorArgs.Txt";
                if (File.Exists(ArgPath))
                {
                    try
                    {
                        using (StreamReader sr = File.OpenText(ArgPath))
                        {
                            string s;
                            while ((s = sr.ReadLine()) != null)
                            {
                                if (s.Contains(".mff"))
                                    LoadMffFile(s);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        System.Windows.Forms.MessageBox.Show("ReadFileArgs  " + ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// File names such as "yyyy_MM_dd__HH_mm_ss.LOG" use zero-padded fields, so sorting them by
        /// name also sorts them by time, which GetSortedLogFiles and RemoveOldLogFiles rely on.
        /// </summary>
        private void BuildLogFileName()
        {
            string Stamp;

            LogFilePath = GetViewFilePath("Log");
            if (Directory.Exists(LogFilePath))
            {
                DateTime dt = DateTime.Now;
                Stamp = dt.Year.ToString() + "_" + dt.Month.ToString("D2") + "_" + dt.Day.ToString("D2") + "__" + dt.Hour.ToString("D2") + "_" + dt.Minute.ToString("D2") + "_" + dt.Second.ToString("D2") + ".LOG";
                LogFileName = LogFilePath + "\\" + Stamp;
            }
        }

        /// <summary>
        /// Counts ticks; past 36000, about an hour at 100 ms per tick, the file name is cleared so
        /// the next write starts a new log file.
        /// </summary>
        int LogCounter = 0;
        /// <summary>
        /// When a line is waiting, it prunes old files and builds a new name if none is set,
        /// creates the file if needed, and then writes every queued line through one writer. An
        /// empty line ends the drain early and the rest waits for the next tick; any exception is
        /// swallowed here.
        /// </summary>
        private void LogSerial()
        {
            LogCounter++;
            if(LogCounter > 36000)
            {
                LogCounter = 0;
                LogFileName = "";
            }
            string LogData = RemoveFromLogQue();
            if (LogData.Length > 0)
            {
                try
                {
                    if (LogFileName.Length == 0)
                    {
                        RemoveOldLogFiles();
                        BuildLogFileName();
                    }
                    if (Directory.Exists(LogFilePath))
                    {
                        if (!File.Exists(LogFileName))       
                        {
                            FileStream myStream = File.OpenWrite(LogFileName);
                            myStream.Close();
                        }
                        if (File.Exists(LogFileName))
                        {
                            using (StreamWriter sw = File.AppendText(LogFileName))
                            {
                                while(LogData.Length > 0)
                                {
                                    LogData = FormatLogMsg(LogData);
                                    FileWriteLog(LogData, sw);
                                    LogData = RemoveFromLogQue();
                                }
                            }
                        }
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Walks the files from newest to oldest and keeps a running total of their sizes; once the
        /// total passes 250,000,000 bytes, each further, older file is deleted. With files of 200
        /// MB, 40 MB and 30 MB, the third pushes the total to 270 MB and is removed.
        /// </summary>
        private void RemoveOldLogFiles()
        {
            long SumLength = 0L;

            string[] files = GetSortedLogFiles();
            try
            {
                int MyLen = files.Length;
                for (int i = 0; i < MyLen; i++)
                {
                    FileInfo fi = new FileInfo(files[i]);
                    SumLength += fi.Length;
                    if (SumLength > (250 * 1000000))
                    {
                        File.Delete(fi.FullName);
                    }
                }
            }
            catch
            {
            }

        }

        /// <summary>
        /// Each line after the first in a message is indented by the run of spaces below, and each
        /// line gets a trailing "\n". For example, "A\nB\n" splits into "A", "B" and "", so it is
        /// written as three lines, the last blank apart from the indent.
        /// </summary>
        private string FormatLogMsg(string strMsg)
        {
            string strRtnMsg = "";
            string[] sArray;
            sArray = strMsg.Split('\n');
            int i = 0;
            foreach (var MyItem in sArray)
            {
                if (i > 0)
                {
                    strRtnMsg = strRtnMsg + "                                       ";
                }
                strRtnMsg = strRtnMsg + MyItem + "\n";
                i++;
            }
            return strRtnMsg;
        }

        /// <summary>
        /// Write errors go to ErrorBox rather than stopping LogSerial's loop.
        /// </summary>
        public void FileWriteLog(String strLogData, TextWriter w)
        {
            try
            {
                w.Write(strLogData);
            }
            catch (Exception ex)
            {
                ShowCatchMsg("FileWriteLog.  " + ex.Message);
            }
        }

        /// <summary>
        /// Only windows with a LogGuiName, that is playback windows made by LoadBlockList, are told
        /// that playback has finished.
        /// </summary>
        public void LogPlayBackDone()
        {
            foreach (ProductDir Item in ProductDirList)
            {
                if ((Item != null) && (Item.product_form != null))
                    if (Item.product_form.LogGuiName.Length > 0)
                        Item.product_form.LogPlayBackDone();
            }
        }

        /// <summary>
        /// Drains the whole product queue on each tick and hands each package to MsgToProduct.
        /// </summary>
        public void ProcessProductMsg()
        {
            if (ProductQue != null)
            {
                while (ProductQue.ReadMsgQueCount() > 0)
                {
                    ProductPackage MyPak = ProductQue.RemoveFromMsgQue();
                    MsgToProduct(MyPak.MsgPn, MyPak.MsgSn, MyPak.MsgType, MyPak.MsgData);
                }
            }
        }
        /// <summary>
        /// Delivers a fresh package to every entry with a window whose part and serial match, and
        /// mirrors each delivery to ReportBox; a message for an unknown product is dropped.
        /// </summary>
        public void MsgToProduct(string strPn, string strSn, string strType, string strMsg)
        {
            ProductPackage MyPak;
            foreach (ProductDir Item in ProductDirList)
            {
                if ((strPn == Item.ProductPn) && (strSn == Item.ProductSn) && (Item != null) && (Item.product_form != null))
                {
                    MyPak = new ProductPackage(strPn, strSn, strType, strMsg);
                    Item.product_form.AddToProductQue(MyPak);
                    if (ReportBox != null)
                        ReportBox.ShowRcvMsg(MyPak);
                }
            }
        }

        /// <summary>
        /// Opens Explorer with the newest log file selected, since the sorted list starts with the
        /// latest name; any failure is ignored.
        /// </summary>
        public void StartExplorer()
        {
            try
            {
                string[] files = GetSortedLogFiles();
                if (files.Length > 0)
                {
                    string argument = string.Format("/Select, {0}", files[0]);
                    ProcessStartInfo MyInfo = new ProcessStartInfo("Explorer.exe", argument);
                    Process.Start(MyInfo);
                }
            }
            catch { }
        }

        /// <summary>
        /// Full paths of every file in the Log folder, newest first by name; empty if the folder is
        /// missing.
        /// </summary>
        public string[] GetSortedLogFiles()
        {
            string[] SortedList = new string[0];
            string MyPath = GetViewFilePath("Log");
            if(Directory.Exists(MyPath))
            {
                var SortedFiles = from file in Directory.GetFiles(MyPath)
                                  orderby file descending
                                  select file;
                SortedList = SortedFiles.ToArray();                
            }
            return SortedList;
        }

        public bool IsBlueToothPort(string PortName)
        {
            bool MyReturn = false;
            if (Connect_Hub != null)
                MyReturn = Connect_Hub.isBlueToothPort(PortName);
            return MyReturn;
        }

        /// <summary>
        /// Returns 0 when there is no port engine; other values come from PortEngine.GetPortBusy.
        /// </summary>
        public int GetPortBusy(string strPortName)
        {
            int BusyState = 0;
            if (port_engine != null)
                BusyState = port_engine.GetPortBusy(strPortName);
            return BusyState;
        }

        /// <summary>
        /// UpgradeCount stops at 100, so the value 10 is reached once per run, about one second
        /// after start. The date is recorded before the download, so a failed check is not retried
        /// until the next day.
        /// </summary>
        private void UpgradeIxmetorView()
        {
            if (UpgradeCount < 100)
                UpgradeCount++;
            if ((UpgradeCount == 10) && (LastUpgradeDate != System.DateTime.Today))
            {
                LastUpgradeDate = System.DateTime.Today;
                WebDownload(false, true);
            }
        }

        int UpgradeCount = 0;
        public void WebDownload(bool UserRequested, bool ReqIxmetorView)
        {
            bool useBeta = false;
            string strWebUpgradeVersion = "";
            string strWebUrl = "";
            bool MyResult;
            MyResult = LoadVersionFromWeb(UserRequested);
            if (!MyResult)//error in web downloads, skip performing upgrade downloads
                return;
            
            strVersionCurrent = AssemblyVersion;
            int LastChar = strVersionCurrent.LastIndexOf('.');
            if ((LastChar > 0)&&(LastChar < strVersionCurrent.Length))
                strVersionCurrent = strVersionCurrent.Substring(0, LastChar);
            
            // A build that matches the beta version but not the release one switches to beta
            // upgrades so that it is not offered the release build.
            if ((strVersionCurrent == strVersionBeta) && (strVersionCurrent != strVersionRelease))
                UseBetaUpgrades = true;
            
            strWebUpgradeVersion = strVersionRelease;
            if (UseBetaUpgrades)
                strWebUpgradeVersion = strVersionBeta;
            if (ReqIxmetorView)
            {
                if ((UserRequested) || UpgradeRequired(strVersionCurrent, strWebUpgradeVersion))
                {
                    DialogWebUpgrade UpGradeBox = new DialogWebUpgrade(this, "DalveRia");
                    UpGradeBox.StartPosition = FormStartPosition.CenterParent;
                    UpGradeBox.UseBeta = UseBetaUpgrades;
                    UpGradeBox.strVersionCurrent = strVersionCurrent;
                    UpGradeBox.strVersionBeta = strVersionBeta;
                    UpGradeBox.strVersionRelease = strVersionRelease;
                    UpGradeBox.LoadDisplayText();
                    if (UpGradeBox.ShowDialog() == DialogResult.OK)
                    {
                        UseBetaUpgrades = UpGradeBox.UseBeta;
                        strVersionBeta = UpGradeBox.strVersionBeta;
                        strVersionRelease = UpGradeBox.strVersionRelease;
                        // Despite its name, useBeta records only that the dialog closed with OK;
                        // the beta choice itself is in UseBetaUpgrades.
                        useBeta = true;
                    }
                    UpGradeBox.Dispose();
                    if (useBeta)
                    {
                        strWebUpgradeVersion = strVersionRelease;
                        strWebUrl = strUrlRelease;
                        if (UseBetaUpgrades)
                        {
                            strWebUpgradeVersion = strVersionBeta;
                            strWebUrl = strUrlBeta;
                        }
                        if (UpgradeRequired(strVersionCurrent, strWebUpgradeVersion))
                        {
                            if (OkToUpgrade(strVersionCurrent, strWebUpgradeVersion, "DalveRia"))
                                DownloadUpgrade(strWebUrl);
                        }
                        else
                            System.Windows.Forms.MessageBox.Show("DalveRia is up to date");
                    }
                }
            }
            // bwIsDone runs after the last firmware download has been started, not after it
            // completes, because DownLoadFile returns at once.
            int FirmCount = ProductFirmwareList.Count;
            foreach (VersionData MyProduct in ProductFirmwareList)
            {
                UpgradeFirmwareFile(MyProduct);
                FirmCount--;
                if (FirmCount == 0)
                    bwIsDone();
            }
            foreach (VersionData MyProduct in ProductSampleList)
            {
                UpgradeSampleFile(MyProduct);
            }

            foreach (VersionData MyProduct in ProductHelpList)
            {
                UpgradeHelpFile(MyProduct);
            }
        }

        /// <summary>
        /// Downloads the firmware list first if it is empty, then fetches every firmware file
        /// whether or not its version changed.
        /// </summary>
        public void WebDownloadTest()
        {
            //force a firmware update
            int FirmCount = ProductFirmwareList.Count;
            if (ProductFirmwareList.Count == 0)
            {
                ProductFirmwareList = new List<VersionData>();
                LoadVersionFromWeb(false);
                FirmCount = ProductFirmwareList.Count;
            }
            foreach (VersionData MyProduct in ProductFirmwareList)
            {
                UpgradeFirmwareFile(MyProduct);
                FirmCount--;
                if (FirmCount == 0)
                    bwIsDone();
            }
        }

        /// <summary>
        /// Saves to the application-data "ehe" folder under a name built from the manifest, for
        /// example name "Abc" and version "2.1" give "Abcv2.1.ehe".
        /// </summary>
        private void UpgradeFirmwareFile(VersionData MyProduct)
        {
            string MyPath = GetApplicationDataFilePath("ehe");
            if (Directory.Exists(MyPath))
            {
                string strFileName = MyProduct.strName + "v" + MyProduct.strVersion + ".ehe";
                string strPathFileName = MyPath + "\\" + strFileName;
                DownLoadFile(MyProduct.strUrl, strPathFileName);
            }
        }

        /// <summary>
        /// Saves the sample as "&lt;name&gt;_sample.mff" in the product's documents subfolder,
        /// where OpenMffFile looks by default.
        /// </summary>
        private void UpgradeSampleFile(VersionData MyProduct)
        {
            string MyPath = GetViewFilePath(MyProduct.strName);
            if (Directory.Exists(MyPath))
            {
                string strFileName = MyProduct.strName + "_sample.mff";
                string strPathFileName = MyPath + "\\" + strFileName;
                DownLoadFile(MyProduct.strUrl, strPathFileName);
            }
        }

        private void UpgradeHelpFile(VersionData MyProduct)
        {
            string MyPath = GetApplicationDataFilePath("help");
            if (Directory.Exists(MyPath))
            {
                string strFileName = MyProduct.strName + ".txt";
                string strPathFileName = MyPath + "\\" + strFileName;
                DownLoadFile(MyProduct.strUrl, strPathFileName);
            }
        }

        /// <summary>
        /// Like GetViewFilePath but under the roaming application-data folder, always in the
        /// IXMETOR\IxmetorView branch whatever the executable's name; returns "" on failure.
        /// </summary>
        public string GetApplicationDataFilePath(string subDirName)
        {
            string path = "";
            try
            {
                path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

                path = path + "\\IXMETOR\\IxmetorView";

                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);
                if (subDirName.Length > 0)
                {
                    path = path + "\\" + subDirName;
                    if (!Directory.Exists(path))
                        Directory.CreateDirectory(path);
                }
            }
            catch (Exception ex)
            {
                path = "";
                ShowCatchMsg("GetUpgradeFilePath().  " + ex.Message);
            }
            return path;
        }

        /// <summary>
        /// Runs on a BackgroundWorker. The loop body runs up to nine times (10 is decremented
        /// before each test). It stops when the download is empty or equals the file on disk, and
        /// otherwise writes the file and downloads again to confirm it.
        /// </summary>
        private void DownLoadFile(string strUrl, string strPathFileName)
        {
            BackgroundWorker bw = new BackgroundWorker();
            bw = new BackgroundWorker();
            bw.WorkerReportsProgress = true;
            bw.DoWork += new DoWorkEventHandler((o, args) =>
            {
                byte[] MyWebData;
                byte[] MyFileData;
                int MyCount = 10;
                while ((MyCount = MyCount - 1) > 0)
                {
                    MyWebData = ReadFromWeb(strUrl);
                    if (MyWebData.Length <= 0)
                        break;
                    MyFileData = ReadFromFile(strPathFileName);
                    if (ByteArrayCompare(MyWebData, MyFileData))
                        break;
                    BytesToFile(MyWebData, strPathFileName);
                }
                bw.CancelAsync();
                main_form.Cursor = Cursors.Default;
            }); bw.RunWorkerAsync();
            
        }

        
        public bool webDownloadDone = false;
        public bool serverUnreachable = false;
        /// <summary>
        /// Sleeps a second on the calling thread before raising webDownloadDone.
        /// </summary>
        private void bwIsDone()
        {
            Thread.Sleep(1000);
            webDownloadDone = true;
        }

        /// <summary>
        /// Writes nothing for an empty buffer or a missing folder, so an existing file is never
        /// replaced by an empty one.
        /// </summary>
        private void BytesToFile(byte[] MyByteData, string strPathFileName)
        {
            if (MyByteData.Length > 0)
            {
                string MyPath = Path.GetDirectoryName(strPathFileName);
                if (Directory.Exists(MyPath))
                {
                    File.WriteAllBytes(strPathFileName, MyByteData);
                }
            }
        }

        /// <summary>
        /// On any failure it shows a message and returns an empty array, which DownLoadFile takes
        /// as the signal to stop.
        /// </summary>
        private byte[] ReadFromWeb(string strUrl)
        {
            byte[] RtnBuff;
            try
            {
                using(var MyWeb = new System.Net.WebClient())
                {
                    RtnBuff = MyWeb.DownloadData(strUrl);
                }
            }
            catch
            {
                main_form.Cursor = Cursors.Default;
                MessageBox.Show("Can not connect to server");
                RtnBuff = new byte[0];
            }
            return RtnBuff;
        }

        private byte[] ReadFromFile(string strPathFileName)
        {
            if (File.Exists(strPathFileName))
            {
                byte[] readBuff = File.ReadAllBytes(strPathFileName);
                return readBuff;
            }
            return new byte[0];
        }

        /// <summary>
        /// Compares length and every byte in turn, so two empty arrays count as equal.
        /// </summary>
        public bool ByteArrayCompare(byte[] a1, byte[] a2)
        {
            return System.Collections.StructuralComparisons.StructuralEqualityComparer.Equals(a1, a2);
        }

        /// <summary>
        /// Reads the product attribute of the running assembly, or "" if it has none.
        /// </summary>
        public string AssemblyProduct
        {
            get
            {
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyProductAttribute), false);
                if (attributes.Length == 0)
                    return "";
                return ((AssemblyProductAttribute)attributes[0]).Product;
            }
        }

        public List<VersionData> ProductFirmwareList;
        public List<VersionData> ProductSampleList;
        public List<VersionData> ProductHelpList;
        /// <summary>
        /// Fills the beta and release versions and URLs for the application entry and appends
        /// firmware, sample and help entries without clearing, so each call adds to what earlier
        /// calls loaded. Returns false only when the server is unreachable or the download fails;
        /// XML errors are shown, but it still returns true.
        /// </summary>
        public bool LoadVersionFromWeb(bool UserRequested)
        {
            byte[] readBuff = new byte[0]; 
            string UrlString = "HTTP://updates.example/Upgrades.xml";
            if (!checkRechableServer(UrlString))
            {
                webDownloadDone = true;
                MessageBox.Show("Server Unreachable, Can not connect");
                return false;
            }
            try
            {
                using (var MyWeb = new System.Net.WebClient())
                {
                    // A null Proxy makes WebClient connect directly instead of using the system
                    // proxy settings.
                    MyWeb.Proxy = null;
                    readBuff = MyWeb.DownloadData(UrlString);
                }
            }
            catch(System.Net.WebException ex)
            {
                webDownloadDone = true;
                if (UserRequested)
                    MessageBox.Show("Can not connect to server" + ex);
                return false;
            }
            try
            {
                string xmlString = ByteToString(readBuff);
                XmlDocument xml = new XmlDocument();
                // A null XmlResolver stops XmlDocument from fetching any external DTD or entity
                // that the manifest refers to.
                xml.XmlResolver = null;
                xml.LoadXml(xmlString);
                XmlNodeList upgradeList = xml.SelectNodes("//upgrades/application");
                foreach (XmlNode node in upgradeList)
                {
                    // A node that lacks any of the expected child elements makes SelectSingleNode
                    // return null, and the exception it then raises ends parsing through the catch
                    // below.
                    string strName = node.SelectSingleNode("./name").InnerText;
                    if (strName == "DalveRia")
                    {
                        string strLevel = node.SelectSingleNode("./level").InnerText;
                        if (strLevel == "Beta")
                        {
                            strVersionBeta = node.SelectSingleNode("./version").InnerText;
                            strUrlBeta = node.SelectSingleNode("./url").InnerText;
                        }
                        if (strLevel == "Release")
                        {
                            strVersionRelease = node.SelectSingleNode("./version").InnerText;
                            strUrlRelease = node.SelectSingleNode("./url").InnerText;
                        }
                    }
                }
                string strName2;
                string strLevel2;
                string strVersion2;
                string strUrl2;

                upgradeList = xml.SelectNodes("//upgrades/firmware");
                foreach (XmlNode node in upgradeList)
                {
                    strName2 = node.SelectSingleNode("./name").InnerText;
                    strLevel2 = node.SelectSingleNode("./level").InnerText;
                    strVersion2 = node.SelectSingleNode("./version").InnerText;
                    strUrl2 = node.SelectSingleNode("./url").InnerText;
                    ProductFirmwareList.Add(new VersionData(strName2, strLevel2, strVersion2, strUrl2));
                }
                upgradeList = xml.SelectNodes("//upgrades/sample");
                foreach (XmlNode node in upgradeList)
                {
                    strName2 = node.SelectSingleNode("./name").InnerText;
                    strLevel2 = node.SelectSingleNode("./level").InnerText;
                    strVersion2 = "";
                    strUrl2 = node.SelectSingleNode("./url").InnerText;
                    ProductSampleList.Add(new VersionData(strName2, strLevel2, strVersion2, strUrl2));
                }
                upgradeList = xml.SelectNodes("//upgrades/help");
                foreach (XmlNode node in upgradeList)
                {
                    strName2 = node.SelectSingleNode("./name").InnerText;
                    strLevel2 = node.SelectSingleNode("./level").InnerText;
                    strVersion2 = "";
                    strUrl2 = node.SelectSingleNode("./url").InnerText;
                    ProductHelpList.Add(new VersionData(strName2, strLevel2, strVersion2, strUrl2));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Download Version  " + ex.Message);
            }
            return true;
        }

        /// <summary>
        /// Sends a GET with a 1.8 second timeout; only a 200 response counts as reachable, and a
        /// WebException or non-OK status gives false.
        /// </summary>
        public bool checkRechableServer(string url)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Timeout = 1800;
            try
            {
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    return response.StatusCode == HttpStatusCode.OK;
                }
            }
            catch (WebException)
            {
                return false;
            }
        }


        /// <summary>
        /// Maps each byte to the char of the same code, so only single-byte text comes through
        /// unchanged.
        /// </summary>
        public string ByteToString(byte[] bytes)
        {
            string s = "";
            foreach (byte Value in bytes)
                s += (char)Value;
            return s;
        }

        /// <summary>
        /// Compares numeric parts position by position, only where both versions have one, and
        /// reports any difference, older or newer. "1.2.3" against "1.2.4" gives true; "1.2"
        /// against "1.2.3" gives false; a part that does not parse counts as 0.
        /// </summary>
        public bool UpgradeRequired(string runVersion, string webVersion)
        {
            int runNum = 0;
            int webNum = 0;
            string[] webVerStr = webVersion.Split('.');
            string[] runVerStr = runVersion.Split('.');
            for (int i = 0; i < webVerStr.Length; i++)
            {
                if (runVerStr.Length > i)
                {
                    runNum = 0;
                    webNum = 0;
                    Int32.TryParse(runVerStr[i], out runNum);
                    Int32.TryParse(webVerStr[i], out webNum);
                    if (runNum != webNum)
                        return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Same dialog pattern as ConfirmExit: true only for OK with the first button, here
        /// labelled "UPGRADE".
        /// </summary>
        public bool OkToUpgrade(string runVersion, string webVersion, string strPn)
        {
            bool exitflag = false;
            Dialog2Button MyBox;

            MyBox = new Dialog2Button();
            MyBox.pictureBox1.Image = (Image)(System.Drawing.SystemIcons.Question.ToBitmap());
            MyBox.Text = "Upgrade Dialog";
            MyBox.label1.Text = strPn + " version\nCurrent " + runVersion + "\nAvaliable " + webVersion;
            MyBox.button1.Text = "&UPGRADE";
            MyBox.Button1Key = 'U';
            MyBox.button2.Text = "&CANCEL";
            MyBox.Button2Key = 'C';

            if (MyBox.ShowDialog() == DialogResult.OK)
                if (MyBox.ButtonPushed == 1)
                    exitflag = true;
            MyBox.Dispose();
            return exitflag;
        }

        /// <summary>
        /// Downloads the installer into the documents "Upgrade" folder, asks ReView processes to
        /// close, starts the installer, flags AppUpgrade and closes the main form. A failed
        /// download restores the cursor and shows a message.
        /// </summary>
        private void DownloadUpgrade(string strUrl)
        {
            main_form.Cursor = Cursors.WaitCursor;
            byte[] readBuff;
            try
            {
                using (var MyWeb = new System.Net.WebClient())
                {
                    readBuff = MyWeb.DownloadData(strUrl);
                }
            }
            catch
            {
                main_form.Cursor = Cursors.Default;
                MessageBox.Show("Can not connect to server");
                return;
            }
            if (readBuff.Length > 0)
            {
                string MyPath = GetViewFilePath("Upgrade");
                if (Directory.Exists(MyPath))
                {
                    string MyFileName = MyPath + "\\DalveRia.exe";
                    File.WriteAllBytes(MyFileName, readBuff);
                    CloseIxmetorReview();
                    StartUpGrade(MyFileName);
                    AppUpgrade = true;
                    main_form.Close();
                }
            }
            main_form.Cursor = Cursors.Default;
        }

        public bool AppUpgrade = false;
        /// <summary>
        /// Matches the process name case-insensitively and asks each match to close its main
        /// window, which the process may decline.
        /// </summary>
        private void CloseIxmetorReview()
        {
            Process[] Tasks;
            Tasks = Process.GetProcesses();
            string s;
            foreach(Process prc in Tasks)
            {
                s = prc.ProcessName;
                s = s.ToLower();
                if (s == "ixmetor_review")
                    prc.CloseMainWindow();
            }
        }
        /// <summary>
        /// Start failures are only reported, and DownloadUpgrade still closes the main form
        /// afterwards.
        /// </summary>
        private void StartUpGrade(string FileName)
        {
            Process MyClient = new Process();
            try
            {
                MyClient.StartInfo.FileName = FileName;
                MyClient.Start();
            }
            catch(Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("StartUpGrade " + ex.Message);
            }
        }


    }
}
