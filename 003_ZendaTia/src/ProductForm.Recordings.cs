/*
 * Downloads recordings from the connected product and hands them to a viewer. Incoming text
 * messages are routed by Mff3DecodeDAQ to handlers chosen by group and code. A listing starts with
 * a free-space reply (DaqDirSize), which requests the names; their replies fill recording_list,
 * and an end-of-directory reply shows RecordingForm. After the user marks rows, XferDaq copies the
 * marks and sets DaqXferReq, and DaqTicTimer then calls XferNextFile, which walks recording_list
 * through the shared index xfer_file_idx and starts one download or delete at a time. Data replies
 * append hex-decoded bytes to xfer_file_fs, the done and delete replies let the batch advance, and
 * the end of the list launches the viewer, while Bluetooth replies are routed the same way to
 * BlueToothBox.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Globalization;

namespace ZendaTia {
    public partial class ProductForm : WMTouchForm {
        private const int MaxGageScreens = 20;
        // Data Access Recorder vars
            private XferFileForm xfer_file_form;
            /// <summary>
            /// Property dialog from the latest DaqFileDone. It outlives the batch so LaunchSelriRix
            /// can read its launch option, and it stays null until that dialog has been shown once.
            /// </summary>
            private FilePropForm xfer_file_prop;
            /// <summary>
            /// Output stream of the file being downloaded. DaqFileXfer writes into it and, when it
            /// is null, opens one through CreateXferFileFs.
            /// </summary>
            private FileStream xfer_file_fs;
            /// <summary>
            /// Set to advance to the next marked recording. DaqTicTimer clears it and calls
            /// XferNextFile, so the step runs on a later tick rather than inside the reply handler
            /// that set it.
            /// </summary>
            public bool DaqXferReq;
            /// <summary>
            /// Set to abort the batch. DaqTicTimer then closes the stream and progress form, resets
            /// the index and tells the product to cancel.
            /// </summary>
            public bool DaqCancelReq;
            /// <summary>
            /// Set by the yes-to-all answer in the delete prompt, so later deletions in the batch
            /// are sent without asking; ShowDaqRecordingList resets it for each new listing.
            /// </summary>
            private bool delete_yestoall;
            public int DaqRecordingsReady;
            private RecordingForm recording_form;
            public bool ReqDaqXfer;
            /// <summary>
            /// Counter for the _LogPlayBackNN suffix added by CreateXferFileFs; it goes up on each
            /// call and is not reset here.
            /// </summary>
            private int LogFileCount;
        // end of daq vars

        public FormCrankCam CrankCamDisplay;
        private bool iniLoaded;
        public int numberOfGUpdate;
        private int TestMsgCnt;
        private bool MonitorMismatchDone; // prevents multiple messages for test version mismatch
        private int MaxMonSel;
        public int GuiUserLevel;
        EventHandler DropDownEvent;
        public bool ReqSaveProdIni;
        private bool SaveProdIniBusy;
        public select_language LangSelect;

        public MainHub main_hub;
        ProductDir product_dir;
        private IContainer components;
        public ProductForm ParentProduct;
        private Queue<ProductPackage> ProductQue;
        private bool ReqMffVersion = false;
        public bool BootLoaderDetect = false;
        public int ReqExitBoot = 0;
        public bool ReqProductMff = false;
        public bool MffLoaded;
        public bool MffError;
        public bool ReloadMff = false;
        private int MffTimer;
        public int MffRetryCnt;
        private int MffCount;
        public bool ReqProductData = false;
        public bool ReqShowAllGui = false;
        public bool ReqRetryData = false;
        public bool DataLoaded;
        private int DataTimer;
        public int DataRetryCnt;
        private int DataCount;
        public bool ForcedSend;
        private int DisconnectRetryCount;
        public bool ProductConnected;
        public UpgradeForm UpgradeBox;
        public int LastRcvTimer;
        public FormTimedMsg TimedMsgBox;
        public int TimedMsgTimer;
        public int ReqXferDirty;
        public int ReqXferAll;
        public int ReqXferRowTrace;
        public int ReqXferCol;
        public int PlotEditTimer;
        public bool DirtyFlag;
        public bool VerifyFlag;
        public int NoReplyRetryCnt;
        public FormRangeError RangeBox;
        public FormRangeError ClampBox;
        public FormRangeError NoReplyBox;
        public FormRangeError CompareBox;
        public FormVerify VerifyBox;
        public MffTwo MffTwoConvert;
        List<cTabCtl> TabControlList;
        List<cTabUserLevel> TabUserLevelList;
        List<cTabUserLevel> UserLevelList;

        public List<TabVariable> TabVarList;
        public List<PageSettings> SettingsPageList;
        public PageSettings SettingsPageTest;
        public List<PageTable> TablePageList;
        public List<PagePlot> PlotPageList;
        List<PageNotes> NotesPageList;
        List<PageGage> GagePageList;
        public List<cTabPage> TabPageList;
        List<SettingVar> SettingsVarList;
        List<TableVar> TableVarList;
        List<AxisVar> AxisVarList;
        List<PlotVar> PlotVarList;
        List<GridVar> GridVarList;
        List<NotesVar> NotesVarList;
        List<UnitVar> UnitsVarList;
        List<LimitVar> LimitsVarList;
        List<TextVar> TextVarList;
        List<EnableVar> EnableVarList;
        List<MonitorVar> MonitorVarList;
        List<ButtonVar> ButtonVarList;
        List<BallVar> BallVarList;
        List<FileSelectVar> FileSelectVarList;
        public List<string> TraceImportList;
        public List<int> CustomColorList;
        public List<cTwoTableMath> TwoTableMathList;
        public int MffVersion;
        public short RawMffVersion;
        public List<String> Mff3GuiListFile;  // used for Light, modified on file load/save
        public List<String> Mff3GuiListA;
        public List<String> Mff3GuiListB;
        public List<String> Mff3GuiListC;

        public List<String> ProductGuiList; // used for monitors otherwise
        public bool BuildTabsDone;
        public Font OrigFont;
        public Algebra ProductAlgebra;
        public HelpVar ProductHelp;
        public bool EnableCheckSum;

        // Data Access Recorder vars
            public FormWindowState m_WindowState;
            /// <summary>
            /// Recordings in the order the product listed them, until ShowDaqRecordingList reverses
            /// the list in place. Row i of RecordingForm then maps to entry i, which XferDaq relies
            /// on when copying marks.
            /// </summary>
            private List<Recording> recording_list;
            /// <summary>
            /// Paths of files written on the log path of DaqFileDone; cleared when a directory
            /// listing ends with error code 0.
            /// </summary>
            private List<string> log_recording_list;
            /// <summary>
            /// Free space parsed as hexadecimal from the size reply and passed to RecordingForm
            /// when the list is shown.
            /// </summary>
            private int daq_free_space;

        List<AlertData> AlertTextList;
        public List<AlertData> ActiveAlertList;
        public List<AlertData> HistoryAlertList;
        public bool ReqHistoryClear;
        public List<TimeBlockItem> LogPlayBackList;
        public int TargetIndex;

        private ErrorForm ConvertBox;
        public BlueToothForm BlueToothBox;
        private TouchColor touchColor;
        private CollectionOfStrokes FinishedStrokes;
        private CollectionOfStrokes ActiveStrokes;
        public List<SplitBar> SplitBarList;
        public int MonReplyTimeout;
        public bool IdRequest;
        public FormMonPlot MonPlot;
        public bool TicTimerBusy;
        private int TicCounter;
        public bool CheckForUpgradeDone2;
        private bool MonitorInProgress;
        private int Mff3GuiOldCnt;
        private int ErrorCounter;
        private int ErrorTimer;
        private bool CheckForUpgradeDone;
        public int TableMathDelay;
        private cTwoTableMath ActiveTableMath;
        public PageTable TableMathPage;
        private int SeqCount;
        public bool show_file_prop_form;
        private MenuStrip menuStrip2;
        private ToolStripMenuItem FileMenuItem;
        private ToolStripMenuItem OpenMenuItem;
        private ToolStripMenuItem LoadMenuItem;
        private ToolStripMenuItem SaveMenuItem;
        private ToolStripMenuItem SaveAsMenuItem;
        private ToolStripMenuItem FileMailToMenuItem;
        private ToolStripMenuItem ImportMenuItem;
        private ToolStripMenuItem ExportMenuItem;
        private ToolStripMenuItem CloseMenuItem;
        private ToolStripMenuItem ExitMenuItem;
        private ToolStripMenuItem EditMenuItem;
        private ToolStripMenuItem defaultMenuItem;
        public ToolStripMenuItem copyMenuItem;
        public ToolStripMenuItem pasteMenuItem;
        public ToolStripMenuItem undoMenuItem;
        public ToolStripMenuItem redoMenuItem;
        private ToolStripMenuItem CommMenuItem;
        private ToolStripMenuItem ConnectMenuItem;
        private ToolStripMenuItem TransferMenuItem;
        private ToolStripMenuItem SendToMenuItem;
        private ToolStripMenuItem LoadFromMenuItem;
        private ToolStripMenuItem CompareMenuItem;
        private ToolStripMenuItem ViewMenuItem;
        private ToolStripMenuItem FontNameMenuItem;
        private ToolStripMenuItem FontSizeMenuItem;
        private ToolStripMenuItem UnitsMenuItem;
        private ToolStripMenuItem AlertMenuItem;
        private ToolStripMenuItem RestoreViewMenuItem;
        private ToolStripMenuItem LargestTextMenuItem;
        private ToolStripMenuItem LargerTextMenuItem;
        private ToolStripMenuItem MediumTextMenuItem;
        private ToolStripMenuItem SmallerTextMenuItem;
        private ToolStripMenuItem SmallestTextMenuItem;
        private ToolStripMenuItem MetricMenuItem;
        private ToolStripMenuItem EnglishMenuItem;
        private ToolStripMenuItem UserLevel_Top_MenuItem;
        private ToolStripMenuItem UserLevel_1_MenuItem;
        private ToolStripMenuItem UserLevel_2_MenuItem;
        private ToolStripMenuItem UserLevel_3_MenuItem;
        private ToolStripMenuItem UserLevel_4_MenuItem;
        private ToolStripMenuItem UserLevel_5_MenuItem;
        private ToolStripMenuItem UserLevel_6_MenuItem;
        private ToolStripMenuItem UserLevel_7_MenuItem;
        private ToolStripMenuItem UserLevel_8_MenuItem;
        private ToolStripMenuItem UserLevel_9_MenuItem;
        private ToolStripMenuItem UserLevel_10_MenuItem;
        private ToolStripMenuItem WireFrame_MenuItem;
        private ToolStripMenuItem DataAcqMenuItem;
        private ToolStripMenuItem SelriRixMenuItem;
        private ToolStripMenuItem RecMenuItem;
        private ToolStripMenuItem MonitorPlotMenuItem;
        private ToolStripMenuItem CrankCamMenuItem;
        private ToolStripMenuItem PnWindowMenuItem;
        private ToolStripMenuItem HelpToolStripMenuItem;
        private ToolStripMenuItem HelpMenuItem;
        private ToolStripMenuItem ProductHelpMenuItem;
        private ToolStripMenuItem BrowseHelpMenuItem;
        private ToolStripMenuItem FileUpgradeProductMenuItem;
        private ToolStripMenuItem WebUpgradeProductMenuItem;
        private ToolStripMenuItem AboutMenuItem;
        private ToolStrip TopToolStrip;
        private ToolStripButton SendToButtonIcon;
        private ToolStripButton LoadFromButtonIcon;
        private ToolStripButton ConnectButtonIcon;
        private ToolStripButton LoadFileButtonIcon;
        private ToolStripButton SaveFileButtonIcon;
        private ToolStripButton RecordingsButtonIcon;
        private ToolStripButton HelpButtonIcon;
        private StatusStrip BottomStatusBar;
        public ToolStripStatusLabel BottomLeftLabelA;
        public ToolStripStatusLabel BottomLeftLabelB;
        public ToolStripStatusLabel BottomConnectLabel;
        public ToolStripStatusLabel BottomErrorLabel;
        public ToolStripButton BottomAlertButton;
        public ToolStripStatusLabel BottomRightLabel;
        public ToolTip BottomToolTip;
        public int OldToolTipX;
        private bool TimeOfDayDone;
        public PageMonitor MonScreen;
        public CustomTabControl TabCtlGages;
        private TabPage MinorMonitor;
        public CustomTabControl TabCtlTop;
        public SplitBar TopSplit;
        private Label MessageDisplay;

        /// <summary>
        /// Each call drives the transfer state machine one step. A lost connection during a batch
        /// becomes a cancel request that is handled later in the same call. A pending advance runs
        /// before a pending cancel, so when both are set the next file is started and then torn
        /// down.
        /// </summary>
        public void DaqTicTimer() {
            // xfer_file_idx is -1 when no batch is running, so the port is checked only during a
            // batch.
            if (xfer_file_idx != -1) {
                if (!isProductPortConnected()) {
                    DaqCancelReq = true;
                }
            }
            if (DaqXferReq) {
                DaqXferReq = false;
                XferNextFile();
            }
            if (DaqCancelReq) {
                DaqCancelReq = false;

                // Nulling the field matters because DaqFileXfer opens a new file whenever it finds
                // null.
                if (xfer_file_fs != null) {
                    xfer_file_fs.Close();
                    xfer_file_fs = null;
                }
                xfer_file_idx = -1;
                show_file_prop_form = false;
                if (xfer_file_form != null) {
                    xfer_file_form.Close();
                    xfer_file_form = null;
                }
                // The product is told to stop too, and main_hub.UnHideAll pairs with the HideAll
                // call made in ShowDaqRecordingList.
                ProductSendReq(ReqFlag.REQ_DAQ_XFER_CANCEL);
                main_hub.UnHideAll();
            }


        }

        /// <summary>
        /// Moves xfer_file_idx past the current entry to the next recording marked Xfer or Delete
        /// and hands it to XferFile, which starts one step and returns. Example with marks (none,
        /// Xfer, none) and index -1: entry 0 is skipped and entry 1 goes to XferFile. On the next
        /// call entry 2 is skipped, the index reaches 3, equal to Count, and the batch ends.
        /// </summary>
        private void XferNextFile() {
            xfer_file_idx++;
            while (xfer_file_idx < recording_list.Count) {
                if (xfer_file_idx < 0) break;
                if (recording_list[xfer_file_idx].Xfer ||
                    recording_list[xfer_file_idx].Delete) {
                    XferFile();
                    break;
                }
                if (xfer_file_idx >= 0) {
                    xfer_file_idx++;
                }
            }
            // Past the last entry, the index returns to -1 so DaqTicTimer stops watching the port,
            // and the viewer is launched for the recordings still marked Xfer.
            if (xfer_file_idx >= recording_list.Count) {
                xfer_file_idx = -1;
                main_hub.UnHideAll();
                LaunchSelriRix();
            }
        }

        /// <summary>
        /// Buff must start with "H" and be at least 10 characters long. Characters 5-6 are read as
        /// the hex group and 7-8 as the hex code, so "05" and "0D" at those positions select
        /// DaqFileXfer. Unparsable hex yields 0.
        /// </summary>
        public void Mff3DecodeDAQ(string Buff) {
            if (Buff.StartsWith("H") && Buff.Length > 9) {
                int Group = 0;
                int Code = 0;
                int.TryParse(Buff.Substring(5, 2), NumberStyles.HexNumber, null, out Group);
                int.TryParse(Buff.Substring(7, 2), NumberStyles.HexNumber, null, out Code);

                if (Group == (int)temp_msg_group.MSG_DAQ) {
                    // Any exception from a handler, such as one raised by a payload with too few
                    // fields, is caught and shown below with the code in decimal.
                    try {
                        switch (Code) {
                            // 05 0B
                            case ((int)daq_msg_code.DAQ_END_DIRECTORY):
                                DaqEndDirectory(Buff);
                                break;
                            // 05 0C
                            case ((int)daq_msg_code.DAQ_REQ_FILE_XFER):
                                DaqReqFileXfer(Buff);
                                break;
                            // 05 0D
                            case ((int)daq_msg_code.DAQ_FILE_XFER):
                                DaqFileXfer(Buff);
                                break;
                            // 05 0E
                            case ((int)daq_msg_code.DAQ_FILE_DONE):
                                DaqFileDone(Buff);
                                break;
                            // 05 0F
                            case ((int)daq_msg_code.DAQ_FILE_ERROR):
                                DaqFileError(Buff);
                                break;
                            // 05 11
                            case ((int)daq_msg_code.DAQ_FILE_DELETE):
                                DaqFileDelete(Buff);
                                break;
                            // 05 12
                            case ((int)daq_msg_code.DAQ_DIR_SIZE):
                                DaqDirSize(Buff);
                                break;
                            // 05 13
                            case ((int)daq_msg_code.DAQ_FILE_NAMES):
                                DaqFileNames(Buff);
                                break;
                        }
                    }
                    catch (Exception ex) {
                        MessageBox.Show("Mff3DecodeDAQ case " + Code.ToString() + "  " + ex.Message);
                    }

                }
            }
        }

        /// <summary>
        /// Closes a directory listing. The error field is read only when the message splits into at
        /// least three ';' fields; otherwise the code stays 0 and the listing is treated as good.
        /// On 0 the log list is cleared and the entries gathered by DaqFileNames are shown, unless
        /// LogGuiName is non-empty.
        /// </summary>
        private void DaqEndDirectory(string msg) {
            int DaqErrorCode = 0;
            string[] v1 = msg.Split(';');
            if (v1.Length > 2) {
                int.TryParse(v1[1], out DaqErrorCode);
                ShowDaqErrorCode(DaqErrorCode);
            }

            if (DaqErrorCode == 0) {
                main_hub.DaqRecordingFound = true;
                log_recording_list.Clear();
                if (LogGuiName.Length == 0) {
                    ShowDaqRecordingList();
                }
            }
        }

        /// <summary>
        /// Reuses one RecordingForm and rebuilds its rows from recording_list. The list is reversed
        /// in place on every call, so showing it twice without a new listing flips it back. Rows
        /// are added in the reversed order, so row i and recording_list[i] remain the same
        /// recording.
        /// </summary>
        public void ShowDaqRecordingList() {
            if (recording_form == null) {
                recording_form = new RecordingForm(ParentProduct);
            }
            if (WindowState == FormWindowState.Minimized) {
                WindowState = FormWindowState.Normal;
            }
            // The form is made visible again after main_hub.HideAll, so it ends up on screen
            // whatever that call did to it.
            this.Visible = false;
            main_hub.HideAll();
            this.Visible = true;
            recording_form.Owner = this;
            recording_form.Location = new Point(Location.X + 100, Location.Y + 100);
            recording_form.FreeSpace = daq_free_space;
            recording_list.Reverse();
            // Only the first row is added with the header flag.
            bool ShowHeader = true;
            recording_form.RemoveAllRows();
            foreach (Recording R in recording_list) {
                recording_form.AddRow(R.Name, R.Size, ShowHeader);
                ShowHeader = false;
            }
            // Every new listing starts with deletions needing confirmation again.
            delete_yestoall = false;
            recording_form.ShowBold();
            recording_form.ShowForm();
        }

        /// <summary>
        /// Returns 0 when the list has not been created yet.
        /// </summary>
        public int RecordingListCount() {
            int cnt = 0;
            if (recording_list != null) {
                cnt = recording_list.Count;
            }
            return cnt;
        }
        /// <summary>
        /// Copies the Transfer and Delete marks of each RecordingForm row into the recording at the
        /// same index, then sets DaqXferReq so the next DaqTicTimer call starts the batch. Without
        /// a form the request is cleared and dropped.
        /// </summary>
        private void XferDaq() {
            if (ReqDaqXfer) {
                ReqDaqXfer = false;
                if (recording_form != null) {
                    for (int i = 0; i < recording_list.Count; i++) {
                        recording_list[i].Xfer = recording_form.Transfer(i);
                        recording_list[i].Delete = recording_form.Delete(i);
                    }
                    DaqXferReq = true;
                }
            }
        }
        /// <summary>
        /// Handles one data reply: the field after the first ';' is a run of hex byte pairs, each
        /// written as one byte. Example: "0A1F" writes 0x0A then 0x1F and adds 2 to progress. A
        /// trailing odd character is dropped, and a pair that does not parse writes 0.
        /// </summary>
        private void DaqFileXfer(string msg) {
            int progress_size = 0;
            int FileByte = 0;
            string[] v1 = msg.Split(';');

            if (v1.Length > 1) {
                // When no stream is open, for example after DaqFileDone closed and nulled it on
                // the log path, the first data reply opens one through CreateXferFileFs.
                if (xfer_file_fs == null) CreateXferFileFs();
                string s0 = v1[1];
                while (s0.Length >= 2) {
                    int.TryParse(s0.Substring(0, 2), NumberStyles.HexNumber, null, out FileByte);
                    try {
                        if (xfer_file_fs != null) {
                            xfer_file_fs.WriteByte((byte)FileByte);
                        }
                    }
                    catch {
                    }
                    s0 = s0.Substring(2);
                    progress_size++;
                }
                // Progress counts bytes; XferFile sets the total to the recording's Size times
                // 1024.
                if (xfer_file_form != null) {
                    xfer_file_form.Progress += progress_size;
                }
            }
        }

        /// <summary>
        /// Opens a numbered file in today's folder under the path from GetReviewFilePath, named
        /// after LastDaqReqFileName. Example: with LastDaqReqFileName "LOG\run1.daq" and
        /// LogFileCount reaching 3, the file is "run1.daq_LogPlayBack03.dqi". A failure is reported
        /// and leaves xfer_file_fs null, so the next data reply tries again with a higher count.
        /// </summary>
        public void CreateXferFileFs() {
            try {
                LogFileCount++;
                // The folder name is the current local date as year-month-day with zero-padded
                // month and day, so files downloaded on the same day share one folder, e.g.
                // 2024-03-07. XferFile and LaunchSelriRix build the same string, so a change
                // here must be made in all three places or the review launch will look in the
                // wrong folder.
                string d = System.DateTime.Now.Year.ToString() + "-" + System.DateTime.Now.Month.ToString("D2") + "-" + System.DateTime.Now.Day.ToString("D2");
                string d1 = main_hub.GetReviewFilePath(GetProductPn());
                d1 += "\\" + d;
                if (!Directory.Exists(d1)) {
                    Directory.CreateDirectory(d1);
                }
                if (Directory.Exists(d1)) {
                    xfer_file_name = String.Format("{0}\\{1}{2}", d1, Path.GetFileName(LastDaqReqFileName), "_LogPlayBack" + LogFileCount.ToString("D02") + ".dqi");
                    // File.Create replaces an existing file of the same name.
                    xfer_file_fs = File.Create(xfer_file_name);
                }
            }
            catch (Exception ex) {
                main_hub.ShowCatchMsg("CreateXferFileFs().  " + ex.Message);
            }
        }

        /// <summary>
        /// Ends one download. With a non-empty LogGuiName the file is closed, passed to
        /// FileAppendMff and added to log_recording_list, and nothing else happens. Otherwise, for
        /// a valid index, the file properties may be asked for and stored. The batch then either
        /// requests the recording's deletion, whose reply lets it continue, or sets DaqXferReq to
        /// move on.
        /// </summary>
        private void DaqFileDone(string msg) {

            if (LogGuiName.Length > 0) {
                if (xfer_file_form != null) {
                    xfer_file_form.Close();
                    xfer_file_form = null;
                }
                if (xfer_file_fs != null) {
                    xfer_file_fs.Close();
                    xfer_file_fs = null;
                }
                FileAppendMff(xfer_file_name);
                log_recording_list.Add(xfer_file_name);
                return;
            }



            if (xfer_file_idx >= 0 && xfer_file_idx < recording_list.Count) {
                if (xfer_file_form != null) {
                    xfer_file_form.Close();
                    xfer_file_form = null;
                }
                if (xfer_file_fs != null) {
                    xfer_file_fs.Close();
                }
                // Cancelling the property dialog ends the batch by resetting the index, and no
                // cancel request is sent to the product. Choosing ApplyToAll stops the dialog from
                // appearing for later files in the batch.
                if (show_file_prop_form) {
                    xfer_file_prop = new FilePropForm();
                    xfer_file_prop.AllowEditing();
                    xfer_file_prop.FileName = recording_list[xfer_file_idx].Name;
                    LoadFilePropINI(xfer_file_prop);
                    xfer_file_prop.Location = new Point(Location.X + 100, Location.Y + 100);
                    if (xfer_file_prop.ShowDialog() != DialogResult.OK) {
                        xfer_file_idx = -1;
                        main_hub.UnHideAll();
                        return;
                    }
                    SaveFilePropINI(xfer_file_prop);
                    if (xfer_file_prop.ApplyToAll) {
                        show_file_prop_form = false;
                    }
                }
                StoreFileProperties();
                // A recording marked both Xfer and Delete is deleted on the product after its
                // download. Yes deletes this one, and the OK result deletes this and later ones
                // without asking. Any other answer keeps the recording and moves on, whereas
                // XferFile cancels the whole batch on a refusal.
                if (recording_list[xfer_file_idx].Delete) {
                    if (!delete_yestoall) {
                        DialogYesNo yn_box = new DialogYesNo();
                        yn_box.SetQuestion("Are you sure you wish to delete " + recording_list[xfer_file_idx].Name + "?");
                        DialogResult yn_result = yn_box.ShowDialog();
                        if (yn_box != null) {
                            if (yn_result == System.Windows.Forms.DialogResult.Yes) {
                                // DaqFileDelete handles the reply and sets DaqXferReq, so the
                                // batch waits for that reply before moving on.
                                ProductSendMsg("0510;" + recording_list[xfer_file_idx].Name + ";", "PGN");
                            }
                            else if (yn_result == DialogResult.OK) {
                                delete_yestoall = true;
                                ProductSendMsg("0510;" + recording_list[xfer_file_idx].Name + ";", "PGN");
                            }
                            else {
                                DaqXferReq = true;
                            }
                            yn_box.Dispose();
                        }
                        else {
                            DaqXferReq = false;
                            DaqCancelReq = true;
                            xfer_file_idx = -1;
                        }
                    }
                    else {
                        ProductSendMsg("0510;" + recording_list[xfer_file_idx].Name + ";", "PGN");
                    }
                }
                else {
                    DaqXferReq = true;
                }
            }
        }

        /// <summary>
        /// Reads the error code from the first field after ';'. A missing or unparsable field gives
        /// 0, which ShowDaqErrorCode ignores.
        /// </summary>
        private void DaqFileError(string msg) {
            int ErrorCode = 0;
            string[] v1 = msg.Split(';');
            if (v1.Length > 1) {
                string s0 = v1[1];
                int.TryParse(s0, out ErrorCode);
                ShowDaqErrorCode(ErrorCode);
            }
        }

        /// <summary>
        /// Does nothing for codes of 0 or less. Code 3 shows only the recording-in-progress
        /// message. Other codes show the error and end the batch when a progress form is open. For
        /// every positive code the stream is closed and main_hub.UnHideAll is called.
        /// </summary>
        private void ShowDaqErrorCode(int DaqErrorCode) {
            if (DaqErrorCode > 0) {
                if (DaqErrorCode == 3) { // DAQ_RUNNING
                    System.Windows.Forms.MessageBox.Show("Can not transfer while DAQ is Recording.");
                }
                else  if (xfer_file_form != null && !xfer_file_form.IsDisposed) {
                    System.Windows.Forms.MessageBox.Show("Error Transferring File: " + DaqErrorCode.ToString());
                    xfer_file_form.Close();
                    xfer_file_idx = -1;
                }
                if (xfer_file_fs != null) {
                    xfer_file_fs.Close();
                    xfer_file_fs = null;
                }
                main_hub.UnHideAll();
            }
        }


        /// <summary>
        /// Maps the delete result code to a short name; 0 and codes outside 1 to 15 show nothing.
        /// DaqXferReq is set in every case, so the batch continues whether or not the delete
        /// succeeded.
        /// </summary>
        private void DaqFileDelete(string msg) {
            int ErrorCode = 0;
            string Message = "";
            string[] v1 = msg.Split(';');
            if (v1.Length > 1) int.TryParse(v1[1], out ErrorCode);
            switch (ErrorCode) {
                case 1:
                    Message = "DISK_ERR";
                    break;
                case 2:
                    Message = "INT_ERR";
                    break;
                case 3:
                    Message = "NOT_READY";
                    break;
                case 4:
                    Message = "NO_FILE";
                    break;
                case 5:
                    Message = "NO_PATH";
                    break;
                case 6:
                    Message = "INVALID_NAME";
                    break;
                case 7:
                    Message = "DENIED";
                    break;
                case 8:
                    Message = "FR_EXIST";
                    break;
                case 9:
                    Message = "INVALID_OBJECT";
                    break;
                case 10:
                    Message = "WRITE_PROTECTED";
                    break;
                case 11:
                    Message = "INVALID_DRIVE";
                    break;
                case 12:
                    Message = "NOT_ENABLED";
                    break;
                case 13:
                    Message = "NO_FILESYSTEM";
                    break;
                case 14:
                    Message = "MKFS_ABORTED";
                    break;
                case 15:
                    Message = "TIMEOUT";
                    break;
            }
            if (Message.Length > 0) {
                System.Windows.Forms.MessageBox.Show("Error Deleting File: " + Message);
            }
            DaqXferReq = true;
        }

        /// <summary>
        /// First step of a listing: takes the second comma field after ';' as hex free space, for
        /// example "0,1F4" gives 500, and then requests the file names. A payload without a comma
        /// throws at v2[1], which Mff3DecodeDAQ reports, and no name request is sent.
        /// </summary>
        private void DaqDirSize(string msg) {
            string[] v1 = msg.Split(';');
            if (v1.Length > 1) {
                string[] v2 = v1[1].Split(',');
                int.TryParse(v2[1], NumberStyles.HexNumber, null, out daq_free_space);
                ProductSendReq(ReqFlag.REQ_DAQ_FILE_NAMES);
            }
        }

        /// <summary>
        /// Handles one reply per recording: comma fields 1 and 2 are the name and the hex size, and
        /// field 0 is not read. Example: "3,run1.daq,1A" adds run1.daq with Size 26. Entries are
        /// only appended here, and main_hub.ReqDaqTimeout is set to 1 for each one.
        /// </summary>
        private void DaqFileNames(string msg) {
            string[] v1 = msg.Split(';');
            if (v1.Length > 1) {
                string[] v2 = v1[1].Split(',');
                if (v2.Length > 2) {
                    int Size = 0;
                    int.TryParse(v2[2], NumberStyles.HexNumber, null, out Size);
                    string Text = v2[1];
                    recording_list.Add(new Recording(Text, Size));
                    main_hub.ReqDaqTimeout = 1;
                }
            }
        }

        /// <summary>
        /// Starts the step for recording_list[xfer_file_idx]. For a transfer it first looks for an
        /// earlier local copy of the same .dqi; if the user opens one or cancels, the recording is
        /// unmarked and the batch moves on. Otherwise it opens a progress form and a new file in
        /// today's folder and requests the file. The data then arrives through DaqFileXfer and ends
        /// with DaqFileDone.
        /// </summary>
        private void XferFile() {
            if (recording_list[xfer_file_idx].Xfer) {
                try {
                    String d = System.DateTime.Now.Year.ToString() + "-" + System.DateTime.Now.Month.ToString("D2") + "-" + System.DateTime.Now.Day.ToString("D2");
                    String d1 = main_hub.GetReviewFilePath(GetProductPn());
                    if (Directory.Exists(d1)) {
                        string FileName = recording_list[xfer_file_idx].Name;
                        string DqiName = LocalDqiName(recording_list[xfer_file_idx].Name);
                        // The search covers today's folder as well, so a file already downloaded
                        // today counts as an earlier copy.
                        List<string> OldDqiFn = FindOldDqi(DqiName, d1);
                        if (OldDqiFn.Count > 0) {
                            string PhName = UseOldImport(OldDqiFn);
                            if (PhName.Length > 0) {
                                DaqXferReq = true;
                                // "Cancel" is what UseOldImport returns when its dialog is not
                                // confirmed. That clears this file's transfer mark, so it is left
                                // out of the viewer list, and the batch moves on. Any other name
                                // opens that earlier copy and also clears the transfer mark.
                                if (PhName != "Cancel") {
                                    StartIxmetorReview("\"" + PhName + "\" ");
                                    recording_list[xfer_file_idx].Xfer = false;
                                }
                                if (PhName == "Cancel") {
                                    recording_list[xfer_file_idx].Xfer = false;
                                }
                            }
                        }

                        // DaqXferReq is false on entry because DaqTicTimer clears it before
                        // calling XferNextFile. Here it is true only when an earlier copy was
                        // opened or the choice was cancelled.
                        if (!DaqXferReq) {
                            xfer_file_form = new XferFileForm(this);
                            xfer_file_form.Location = new Point(Location.X + 100, Location.Y + 100);
                            xfer_file_form.File = recording_list[xfer_file_idx].Name;
                            // The listed Size is scaled by 1024 so it matches the byte count that
                            // DaqFileXfer adds to Progress.
                            xfer_file_form.FileSize = recording_list[xfer_file_idx].Size * 1024;
                            xfer_file_form.Show();
    
                            String d2 = d1 + "\\" + d;
                            if (!Directory.Exists(d2)) {
                                Directory.CreateDirectory(d2);
                            }
                            string FileName2 = d2 + "\\" + DqiName;
                            // The stream is created before the request is sent so that the first
                            // data reply finds it open.
                            xfer_file_fs = File.Create(FileName2);
                            // The product answers this request with data replies of the next code,
                            // 050D, which DaqFileXfer handles.
                            ProductSendMsg("050C;" + recording_list[xfer_file_idx].Name + ";", "PGN");
                        }
                    }
                }
                catch (Exception ex) {
                    main_hub.ShowCatchMsg("XferFile  " + ex.Message);
                }
            }
            else if (recording_list[xfer_file_idx].Delete) {
                if (!delete_yestoall) {
                    DialogYesNo yn_box = new DialogYesNo();
                    yn_box.SetQuestion("Are you sure you wish to delete " + recording_list[xfer_file_idx].Name + "?");
                    DialogResult yn_result = yn_box.ShowDialog();
                    if (yn_box != null) {
                        if (yn_result == DialogResult.Yes) {
                            ProductSendMsg("0510;" + recording_list[xfer_file_idx].Name + ";", "PGN");
                        }
                        else if (yn_result == DialogResult.OK) {
                            delete_yestoall = true;
                            ProductSendMsg("0510;" + recording_list[xfer_file_idx].Name + ";", "PGN");
                        }
                        else {
                            DaqXferReq = false;
                            DaqCancelReq = true;
                            xfer_file_idx = -1;
                        }
                        yn_box.Dispose();
                    }
                    else {
                        DaqXferReq = false;
                        DaqCancelReq = true;
                        xfer_file_idx = -1;
                    }
                }
                else {
                    ProductSendMsg("0510;" + recording_list[xfer_file_idx].Name + ";", "PGN");
                }

            }
            else {
                // Entries with neither mark are skipped by XferNextFile, so this branch only lets
                // the batch move on.
                DaqXferReq = true;
            }
        }


        /// <summary>
        /// Turns a product recording name into the local file name: every ".daq" becomes ".dqi" and
        /// any directory part is dropped, so the file lands directly in the chosen folder. Example:
        /// "LOG\run1.daq" gives "run1.dqi". An empty result, "." or ".." throws ArgumentException,
        /// which the catch blocks in XferFile and LaunchSelriRix report.
        /// </summary>
        private static string LocalDqiName(string recordingName) {
            string name = Path.GetFileName(recordingName.Replace(".daq", ".dqi"));
            if (name.Length == 0 || name == "." || name == "..") {
                throw new ArgumentException("Invalid recording name: " + recordingName);
            }
            return name;
        }

        /// <summary>
        /// Asks whether to overwrite FileName and returns true only when the dialog closes with OK
        /// and its first button was pressed.
        /// </summary>
        private bool OkToXfer(string FileName) {
            bool ok = false;
            Dialog2Button cn_box = new Dialog2Button();
            cn_box.pictureBox1.Image = SystemIcons.Question.ToBitmap();
            cn_box.Text = "File Already Exists";
            cn_box.label1.Text = "File Already Exits\n" + FileName + "\nDo you want to OverWrite\nthe existing file?\n";
            cn_box.button1.Text = "&YES";
            cn_box.Button1Key = 'Y';
            cn_box.button2.Text = "&CANCEL";
            cn_box.Button2Key = 'C';
            DialogResult dr = cn_box.ShowDialog();
            if (dr == DialogResult.OK && cn_box.ButtonPushed == 1) {
                ok = true;
            }
            cn_box.Dispose();
            return ok;
        }

        /// <summary>
        /// Collects every .dqi file in the immediate subfolders of PnPath whose name equals that of
        /// dqiFn, compared with case. PnPath itself and deeper folders are not searched. On an
        /// error the message is shown and the matches found so far are returned.
        /// </summary>
        private List<String> FindOldDqi(string dqiFn, string PnPath) {
            string SearchStr = Path.GetFileName(dqiFn);
            List<string> OldFileList = new List<string>();
            try {
                string[] SubDirs = Directory.GetDirectories(PnPath);
                foreach (string SD in SubDirs) {
                    string[] DqiFiles = Directory.GetFiles(SD, "*.dqi");
                    foreach (string DF in DqiFiles) {
                        if (Path.GetFileName(DF) == SearchStr) {
                            OldFileList.Add(DF);
                        }
                    }
                }
            }
            catch (Exception ex) {
                MessageBox.Show("FindOldDqi()   " + ex.Message);
            }
            return OldFileList;
        }

        /// <summary>
        /// Builds a two-level folder under the user's documents folder. One of two folder-name
        /// pairs is chosen by whether the executable's file name contains a fixed marker, compared
        /// with case, and each missing level is created.
        /// </summary>
        public string get_my_docs_app_dir() {
            string path = Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            string root = Path.GetFileName(Application.ExecutablePath);
            if (root.Contains("MELRIRIX")) {
                path += "\\MELRIRIX";
                if (!Directory.Exists(path)) {
                    Directory.CreateDirectory(path); ;
                }
                path += "\\MELRIRIX ReView";
                if (!Directory.Exists(path)) {
                    Directory.CreateDirectory(path); ;
                }
            }
            else {
                path += "\\IXMETOR";
                if (!Directory.Exists(path)) {
                    Directory.CreateDirectory(path); ;
                }
                path += "\\IXMETOR ReView";
                if (!Directory.Exists(path)) {
                    Directory.CreateDirectory(path); ;
                }
            }
            return path;
        }

        /// <summary>
        /// Lets the user pick one of the earlier copies. It returns the chosen path on OK and
        /// otherwise the literal "Cancel", which XferFile checks for.
        /// </summary>
        private string UseOldImport(List<string> oldFnList) {
            string ImportFn = "Cancel";
            DialogImport diimport_box = new DialogImport(oldFnList);
            if (diimport_box.ShowDialog() == DialogResult.OK) {
                ImportFn = diimport_box.GetFileName();
            }
            diimport_box.Dispose();
            return ImportFn;
        }

        /// <summary>
        /// After a batch, builds a list of quoted paths, each followed by a space, for every
        /// recording still marked Xfer, all placed in today's folder, e.g.
        /// "&lt;folder&gt;\run1.dqi" "&lt;folder&gt;\run2.dqi". Recordings opened from an earlier
        /// copy were unmarked in XferFile and are not listed again. The viewer starts only when the
        /// property dialog has been shown and its LaunchSelriRix option is set.
        /// </summary>
        private void LaunchSelriRix() {
            try {
                string FileList = "";

                String d = System.DateTime.Now.Year.ToString() + "-" + System.DateTime.Now.Month.ToString("D2") + "-" + System.DateTime.Now.Day.ToString("D2");
                String d1 = main_hub.GetReviewFilePath(GetProductPn());
                d1 += "\\" + d;
                if (!Directory.Exists(d1)) {
                    Directory.CreateDirectory(d1);
                }
                if (Directory.Exists(d1)) {
                    foreach (Recording R in recording_list) {
                        if (R.Xfer) {
                            FileList += "\"" + d1 + "\\" + LocalDqiName(R.Name) + "\" ";
                        }
                    }

                    if (xfer_file_prop != null) {
                        if (xfer_file_prop.LaunchSelriRix) {
                            StartIxmetorReview(FileList);
                        }
                    }

                }
            }
            catch (Exception ex) {
                main_hub.ShowCatchMsg("LaunchSelriRix().  " + ex.Message);
            }
        }

        /// <summary>
        /// Sends the erase-all request to the product; nothing is changed locally.
        /// </summary>
        public void DaqEraseRecordings() {
            ProductSendReq(ReqFlag.REQ_DAQ_ERASE_ALL);
        }

        /// <summary>
        /// Uses the same header layout as Mff3DecodeDAQ and forwards the listed codes to
        /// BlueToothBox, which must exist before replies of this group arrive; other codes are
        /// ignored. Unlike the DAQ decoder it has no catch, so exceptions from the handlers reach
        /// the caller.
        /// </summary>
        public void Mff3DecodeBlueTooth(string Buff) {
            // Group 0B replies. A request 0B01;0;NN; is answered by code NN, a command by the code
            // after it (as 050C/050D, 0510/0511):
            //   0B01;0;01; scan      -> 0B01;<n>,<mac>,<name>; per device seen, then 0B04;0;
            //   0B01;0;02; paired    -> 0B02;<n>,<mac>,<name>; per paired device, then 0B03;0;
            //   0B01;0;03; unpair    -> 0B03;0; (the paired list, now empty)
            //   0B06;<mac>; pair     -> 0B07;<0 paired, else error code>;
            //   0B08;<00|01>; radio  -> 0B09;<0 off, 1 on>;
            // The product also sends 0B09 by itself when its Bluetooth button is pressed.
            if (Buff.StartsWith("H") && Buff.Length > 9) {
                int Group = 0;
                int Code = 0;
                int.TryParse(Buff.Substring(5, 2), NumberStyles.HexNumber, null, out Group);
                int.TryParse(Buff.Substring(7, 2), NumberStyles.HexNumber, null, out Code);
                if (Group == (int)temp_msg_group.MSG_BLUETOOTH) {
                    switch (Code) {
                        case 0x01: BlueToothBox.BtScanData(Buff); break;
                        case 0x02: BlueToothBox.BTPairData(Buff); break;
                        case 0x03: BlueToothBox.BTPairEnd(Buff); break;
                        case 0x04: BlueToothBox.BtScanEnd(Buff); break;
                        case 0x07: BlueToothBox.BTPairResult(Buff); break;
                        case 0x09: BlueToothBox.BTEnableResult(Buff); break;
                    }
                }
            }
        }
    }

}
