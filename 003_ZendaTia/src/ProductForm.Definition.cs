/*
 * Decodes the H-led lines a product sends, whether live or replayed from a log, and builds or
 * refreshes this form from them. Each line is checked for length, a leading 'H' and a checksum,
 * then sent on by its two hex digits at offset 5 (the group) and, inside a group, by the two at
 * offset 7 (the slice). GUI lines are gathered in Mff3GuiListA until slice 10, then checked
 * against ProductGuiList, a saved match file and earlier reads in lists B and C before UseGui
 * rebuilds the screens. Definition lines must come in order, since page and variable lines look up
 * tabs, plots and monitor variables made by earlier lines. Transfer lines then carry values into
 * those variables, and end of data copies them in or compares them.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;

namespace ZendaTia
{
    // ------------------------------------------------------------------
    public partial class ProductForm : WMTouchForm
    {
        // ------------------------------------------------------------------
        public TabPage FindTabPage(string strTabs)
        {
            // Linear search, first match wins; null entries are skipped. Returns null when no page
            // has that exact tab string, and the page builders below return early in that case.
            foreach (cTabPage page in TabPageList)
            {
                if (page != null && page._strTab == strTabs)
                {
                    return page._tab_page;
                }
            }
            return null;
        }

        // ------------------------------------------------------------------
        public int FindTabUserLevel(string strTabs)
        {
            // The first entry with an exactly equal tab string wins. An unknown tab gives 0, the
            // same value a real level 0 would give.
            foreach (cTabUserLevel ul in TabUserLevelList)
            {
                if (ul._strTab == strTabs)
                {
                    return ul._UserLevel;
                }
            }
            return 0;
        }

        // ------------------------------------------------------------------
        public int MonSelectedTab()
        {
            // Without a tab control this returns 0, which looks the same as having the first tab
            // selected.
            int iTabSel = 0;
            if (TabCtlGages != null)
            {
                iTabSel = TabCtlGages.SelectedIndex;
            }
            return iTabSel;
        }


        // ------------------------------------------------------------------
        // Get help text from product or IXMETOR monitor language files
        public string GetHelpText(string strHelpSel)
        {
            // The product's own help is tried first; the hub's help is asked only when that text
            // is empty. When ProductHelp is null the result is an empty string and the hub's help
            // is not tried.
            string strHelp = "";
            if (ProductHelp != null)
            {
                strHelp = ProductHelp.get_text(strHelpSel);
                if (strHelp.Length == 0 && main_hub != null && main_hub.IxmetorHelp != null)
                {
                    strHelp = main_hub.IxmetorHelp.get_text(strHelpSel);
                }
            }
            return strHelp;
        }

        // ------------------------------------------------------------------
        public GridVar FindGridVar(string strVar)
        {
            // Ids are compared exactly, so case matters, and the first grid variable with that Id
            // is returned, or null.
            foreach (GridVar grid in GridVarList)
            {
                if (grid.Id == strVar)
                {
                    return grid;
                }
            }
            return null;
        }

        // ------------------------------------------------------------------
        public string FindFullTabNumbers(string strVar)
        {
            // Gives the selected-tab string of the first settings page that holds the variable, or
            // an empty string when no page holds it.
            string strSel = "";
            foreach (PageSettings sPage in SettingsPageList)
            {
                if (sPage != null && sPage.HasVariable(strVar))
                {
                    strSel = sPage.strSelectedTab;
                    break;
                }
            }
            return strSel;
        }


        // ==================================================================
        public void Mff3DecodeMff(string Buff, bool LiveUnit)
        {// Parse multi-line message
            // Anything shorter than seven characters cannot carry the 'H' lead, header and command,
            // so it is dropped without logging or an error display.
            if (Buff.Length < 7)
            {
                return;
            }
            // Seven characters are needed so the group digits at offsets 5 and 6 can be read.
            bool Valid = false;
            if (Buff[0] != 'H')
            {
                return;
            }
            // Checksums can be switched off or skipped for some lines; see ValidMessage.
            Valid = ValidMessage(Buff);
            if (Valid)
            {
                int cmd = 0;
                // The group is hex, so group 11 arrives as "0B" and group 12 as "0C". A group that
                // cannot be parsed leaves cmd at 0, which matches no branch, so the line is
                // dropped silently.
                int.TryParse(Buff.Substring(5, 2), NumberStyles.HexNumber, null, out cmd);

                // ***************  GUI messages  ***************
                if (cmd == 1)
                {
                    // Only group 01 lines reach the GUI collector; the log flag decides later
                    // whether a finished definition must be validated before use.
                    Mff3SaveGui(Buff, LiveUnit);
                }

                // ***************  XFER messages  ***************
                if (cmd == 2)	// Mff3Xfer
                {
                    Mff3DecodeXfer(Buff);
                }

                // ***************  BOOT messages  ***************
                if (cmd == 3)	// Mff3Boot
                {
                    Mff3DecodeBoot(Buff);
                }

                // ***************  DAQ messages  ***************
                if (cmd == 5)
                {
                    Mff3DecodeDAQ(Buff);
                }

                // ***************  Bluetooth messages  ***************
                if (cmd == 11)
                {
                    Mff3DecodeBlueTooth(Buff);
                }

                // ***************  Tool Buttons messages  ***************
                if (cmd == 12)
                {
                    Mff3DecodeToolButton(Buff);
                }
            }
            else
            {
                // A bad checksum from a live unit raises MffError and is logged. A bad line from a
                // log only shows the timed error. In both cases the line is dropped.
                if (LiveUnit)
                {
                    MffError = true;        // Error in checksum

                    LogCheckSumError(Buff);
                }
                ShowTimedError();
            }
        }

        // ------------------------------------------------------------------
        private void LogCheckSumError(string strBuff)
        {
            // Builds fixed-width columns. "Error_" is padded and cut to 12 characters. The
            // 23-character timestamp brings it to 35, and padding cut to 39 puts "P/N" at column
            // 39 on every line.
            string strOut = "Error_         ";
            strOut = strOut.Substring(0, 12);
            strOut += DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.fff") + "         ";
            strOut = strOut.Substring(0, 39);
            strOut += "P/N " + ParentProduct.GetProductPn() + ", S/N " + ParentProduct.GetProductSn();
            strOut += ", Checksum Error, " + strBuff + "\n";

            // The line is queued on the hub's log rather than written here.
            main_hub.AddToLogQue(strOut);
        }

        // ------------------------------------------------------------------
        private bool ValidMessage(string Buff)
        {
            // With checksums off, every line that passed the length and 'H' checks is accepted.
            if (EnableCheckSum == false)
            {
                return true;
            }
            bool Valid = false;
            int i = Buff.Length - 2;
            string strEnd = Buff.Substring(i);
            // A trailing "00" is taken to mean the sender added no checksum, so the line is
            // accepted without summing.
            if (strEnd == "00")
            {
                return true;
            }
            // Group 03 lines are accepted without their sum being checked.
            string strCmd = Buff.Substring(5, 2);
            if (strCmd == "03")         // Mff Gui Info
            {
                return true;            // Skip checksum check
            }
            Valid = ValidMsgSum(Buff);
            return Valid;
        }

        // ------------------------------------------------------------------
        public bool ValidMsgSum(string Buff)
        {
            // The last two characters are the checksum and the rest is summed, so Buff needs at
            // least two characters.
            int t = 0;
            int i = Buff.Length - 2;
            string strEnd = Buff.Substring(i);
            string s1 = Buff.Substring(0, i);
            byte[] byteStr = Encoding.UTF8.GetBytes(s1);
            foreach (byte z in byteStr)
            {
                // Byte values are added modulo 256. A UTF-8 character outside ASCII adds all of
                // its bytes.
                t += z;
                t &= 0xFF;
            }
            t &= 0xFF;
            // The sum is negated modulo 256, so the line's bytes plus the checksum total 0 modulo
            // 256. Example: bytes summing to 0x1A5 leave 0xA5, and -0xA5 & 0xFF = 0x5B, so the
            // line must end in "5B".
            t = -t;
            t &= 0xFF;
            // Two uppercase hex digits are compared exactly, so a lowercase checksum such as "5b"
            // fails.
            string sSum = t.ToString("X02");
            if (sSum == strEnd)
            {
                return true;
            }
            return false;
        }

        // ==================================================================
        // Receive boot messages
        private void Mff3DecodeBoot(string Buff)
        {// Mff3Boot

        }

        // ==================================================================
        // Receive Gui data in Raw string format including CheckSum
        private void Mff3SaveGui(string Buff, bool LiveUnit)
        {
            // Parses the group and slice again. It stores every GUI line, and acts on two slices:
            // slice 2, which starts a definition, and slice 10, which ends it.
            if (Buff.StartsWith("H"))
            {
                string[] strA = Buff.Split(';');    // Separate into semicolon seperated sections

                int cmd = 0;
                int sle = 0;

                int.TryParse(Buff.Substring(5, 2), NumberStyles.HexNumber, null, out cmd);      // === 01 ===
                int.TryParse(Buff.Substring(7, 2), NumberStyles.HexNumber, null, out sle);      // MFF slice


                // ******************************
                if (cmd == 1)                   // Receiving MFF guif screen layout commands
                {

                    // Slice 2 is the version line that opens a definition.
                    if (sle == 2)               // Receiving MFF guif screen layout commands - gui Version
                    {
                        // If more than one line is already gathered, this start line is ignored
                        // and not stored, so a definition in progress is not restarted.
                        if (Mff3GuiListA.Count > 1)
                        {
                            return;
                        }
                        Mff3GuiListA.Clear();
                        // A version 2 source has its version line rewritten to the version 3
                        // layout before anything reads it.
                        if (RawMffVersion == 2)
                        {
                            Buff = SetToMff3(Buff);
                        }
                        // The version line is decoded at once, before the rest arrives, and
                        // compared with the first line of the GUI in use. A difference clears
                        // MffLoaded.
                        ShowMffStart();
                        Mff3DecodeGui(Buff, LiveUnit);
                        if (ProductGuiList.Count > 0)
                        {
                            if (MatchStrGui(Buff, ProductGuiList[0]) == false)
                            {
                                MffLoaded = false;
                            }
                        }
                    }
                    // Every slice is appended, the start and end lines included, so the list holds
                    // the whole definition in the order it was received.
                    Mff3GuiListA.Add(Buff);		// Save mff string
                    ShowMffCount();
                    // MffTimer is reset for every line after the first.
                    if (Mff3GuiListA.Count > 1)
                    {
                        MffTimer = 0;
                    }


                    // Slice 10 ends the definition, and the gathered list is judged as a whole.
                    if (sle == 10)          // End of MFF gui screens
                    {
                        // An unchanged definition keeps the screens already built. The product's
                        // data is requested and nothing is rebuilt.
                        if (GuiListMatch(ProductGuiList, Mff3GuiListA))
                        {
                            MffLoaded = true;
                            ReqProductData = true;
                            VerifyFlag = false;
                            return;
                        }
                        // A definition replayed from a log is used as it stands, with no repeat
                        // reads, and all three lists are cleared for the next one.
                        if (LiveUnit == false)	// from Log
                        {
                            UseGui(Mff3GuiListA, LiveUnit);
                            Mff3GuiListA.Clear();
                            Mff3GuiListB.Clear();
                            Mff3GuiListC.Clear();
                            return;
                        }
                        // A live definition must first match a saved match file or an earlier
                        // read. Otherwise ValidateMFF has already rotated or cleared the lists and
                        // asked for a reload.
                        if (ValidateMFF())		// Checks all 4 MFF gui lists
                        {
                            UseGui(Mff3GuiListA, LiveUnit);
                            Mff3GuiListA.Clear();
                            Mff3GuiListB.Clear();
                            Mff3GuiListC.Clear();
                            return;
                        }
                        return;
                    }
                }
            }
        }

        // ------------------------------------------------------------------
        public void ReuseMff()
        {
            // During log playback the hub's log box is told to restart, so the definition is
            // replayed from the log.
            if (LogPlayBackList.Count > 0)
            {
                if (main_hub != null && main_hub.LogBox != null)
                {
                    main_hub.LogBox.LogPlayRestart = 1;
                }
            }
            else
            {
                // With a definition file name on hand, that file is requested again instead of the
                // stored lines being reused.
                if (this.FileGuiName.Length > 0)		// File not plugged in
                {
                    this.ReqFileName = this.FileGuiName;	// Use file that exited
                    return;
                }
                // UseGui clears ProductGuiList before copying from its argument. Passing
                // ProductGuiList itself would empty it first, so a copy is passed.
                List<string> strList = new List<string>(ProductGuiList);
                UseGui(strList, true);
                MffLoaded = true;
                ReqProductData = true;
                VerifyFlag = false;
            }
        }

        // ------------------------------------------------------------------
        private bool ValidateMFF()
        {
            // The match file is read lazily, once, while the list is still empty. Later calls
            // reuse the same list.
            if (Mff3GuiListFile == null)
            {
                Mff3GuiListFile = new List<string>();
            }
            if (Mff3GuiListFile.Count == 0)
            {
                string strMatchFile = CreateMatchFileName();
                Mff3GuiListFile = ParentProduct.ListMffFile(strMatchFile);
            }
            // A read that equals the saved match file is accepted without being saved again.
            if (GuiListMatch(Mff3GuiListA, Mff3GuiListFile))
            {
                return true;
            }
            // Two equal reads are trusted, and the matching list is written as the new match file.
            // Reads are compared in this order: A with B, A with C, then B with C.
            if (GuiListMatch(Mff3GuiListA, Mff3GuiListB))
            {
                SaveMatchFile(Mff3GuiListA);
                return true;
            }
            if (GuiListMatch(Mff3GuiListA, Mff3GuiListC))
            {
                SaveMatchFile(Mff3GuiListA);
                return true;
            }
            if (GuiListMatch(Mff3GuiListB, Mff3GuiListC))
            {
                SaveMatchFile(Mff3GuiListB);
                return true;
            }
            // Trace from empty lists: read 1 fails against empty B, so C gets empty B, B gets read
            // 1, and a reload is asked for. Read 2 is compared with read 1; on failure C gets read
            // 1, B gets read 2, and another reload follows. Read 3 is compared with both, and B
            // with C. Only then is the user asked.
            if (Mff3GuiListC.Count == 0)
            {
                // Last resort for old ProAlign CO2 gage
                ListCopy(Mff3GuiListC, Mff3GuiListB);       // Temporarily save previous MFF
                ListCopy(Mff3GuiListB, Mff3GuiListA);		// Save MFF for next compare
                this.Mff3GuiListA.Clear();		        // Start new read from gage
                ReqProductMff = true;			        // Request reload of MFF
                return false;
            }
            // If the user asks for a reload, every read so far is dropped and gathering starts
            // again from nothing.
            if (AskMffReload())
            {
                this.Mff3GuiListA.Clear();
                this.Mff3GuiListB.Clear();
                this.Mff3GuiListC.Clear();
                ReqProductMff = true;			// Request reload of MFF
                return false;
            }
            // When the user cancels, all three lists stay as they are and the retry count is set
            // to 10.
            this.MffRetryCnt = 10;
            return false;
        }

        // ------------------------------------------------------------------
        private bool AskMffReload()
        {
            bool reload = false;
            Dialog2Button dlg2 = new Dialog2Button();
            dlg2.pictureBox1.Image = SystemIcons.Question.ToBitmap();
            dlg2.Text = "LOAD MFF GUI";
            dlg2.label1.Text = "The MFF GUI did not load.\nDo you want to load again?";
            dlg2.button1.Text = "&LOAD MFF";
            dlg2.Button1Key = 'L';
            dlg2.button2.Text = "&CANCEL";
            dlg2.Button2Key = 'C';
            // A reload is chosen only when the dialog returns OK and the first button was pressed.
            // Closing the dialog any other way counts as cancel.
            if (dlg2.ShowDialog() == DialogResult.OK)
            {
                if (dlg2.ButtonPushed == 1)
                {
                    reload = true;
                }
            }
            dlg2.Dispose();
            return reload;
        }

        // ------------------------------------------------------------------
        private void SaveMatchFile(List<string> strList)
        {
            // An empty name means the product's view folder does not exist, and nothing is
            // written.
            string strFile = CreateMatchFileName();
            if (strFile.Length > 0)
            {

                try
                {
                    // Any existing match file is overwritten, one definition line per text line.
                    // The line order is kept, since comparisons are made line by line.
                    using (StreamWriter sw = new StreamWriter(strFile))
                    {
                        foreach (string str in strList)
                        {
                            sw.WriteLine(str);
                        }

                    }
                }
                catch (Exception myException)
                {
                    // Write failures are shown through the hub and not rethrown, so validation
                    // still returns true.
                    main_hub.ShowCatchMsg("SaveMatchFile  " + myException.Message);
                }
            }
        }

        // ------------------------------------------------------------------
        private string CreateMatchFileName()
        {
            string strFile = "";
            string strPn = ParentProduct.GetProductPn();
            string strPath = main_hub.GetViewFilePath(strPn);
            // The name has the form "<view folder>\<part number>_match.ini". An empty string is
            // returned when the folder is missing.
            if (Directory.Exists(strPath))
            {
                strFile = strPath + "\\" + strPn + "_match.ini";
            }
            return strFile;
        }


        // ------------------------------------------------------------------
        private void UseGui(List<string> MffList, bool LiveUnit)
        {
            // The old screens are removed and ProductGuiList is replaced before decoding, so the
            // stored list always describes the screens on show.
            RemoveScreens();
            ProductGuiList.Clear();
            foreach (string strGui in MffList)
            {
                ProductGuiList.Add(strGui);
            }
            // Lines are decoded in their stored order, because later lines look up tabs, pages and
            // variables that earlier lines made.
            foreach (string strMff in ProductGuiList)
            {
                Mff3DecodeGui(strMff, LiveUnit);
            }
        }

        // ------------------------------------------------------------------
        // Don't include MFF Version in compare
        private bool MatchStrGui(string strGuiA, string strGuiB)
        {
            // Drops the first five characters and the last two, and compares what is left.
            // Example: two 20-character lines are compared on their characters 5 through 17. Any
            // line of five characters or fewer compares as empty.
            string s1 = "";
            string s2 = "";
            int n1 = 0;
            int n2 = 0;
            if (strGuiA.Length > 5)
            {
                s1 = strGuiA.Substring(5);
                n1 = s1.Length;
                if (n1 > 2)
                {
                    s1 = s1.Substring(0, n1 - 2);
                }
            }
            if (strGuiB.Length > 5)
            {
                s2 = strGuiB.Substring(5);
                n2 = s2.Length;
                if (n2 > 2)
                {
                    s2 = s2.Substring(0, n2 - 2);
                }
            }
            if (s1 == s2)
            {
                return true;
            }
            return false;
        }

        // ------------------------------------------------------------------
        // Don't include MFF Version in compare
        private bool GuiListMatch(List<string> MffListA, List<string> MffListB)
        {
            // First Check # of lines
            if (MffListA.Count != MffListB.Count)
            {
                // Lists of different length never match. Two empty lists count as a match.
                return false;
            }
            // all lines should be the same except line#2 which has MFF version
            for (int i = 0; i < MffListA.Count; i++)
            {
                // Lines are paired by position, so the same lines in another order do not match.
                if (MatchStrGui(MffListA[i], MffListB[i]) == false)
                {
                    return false;
                }
            }
            return true;
        }

        // ------------------------------------------------------------------
        private void ListCopy(List<string> dstList, List<string> srcList)
        {
            // The destination comes first. It is cleared before the copy, and nothing happens when
            // either list is null.
            if (srcList != null && dstList != null)
            {
                dstList.Clear();
                foreach (string str in srcList)
                {
                    dstList.Add(str);
                }
            }
        }

        // ------------------------------------------------------------------
        // Receive Gui data in Raw string format including CheckSum
        private void Mff3DecodeGui(string Buff, bool LiveUnit)
        {
            // Slices are hex, so slice 10 arrives as "0A" and slice 44 as "2C". Slices with no
            // case, such as 1, 15, 26 and 30, fall through without effect, as does any group other
            // than 01.
            if (Buff.StartsWith("H"))
            {
                int cmd = 0;
                int sle = 0;
                int.TryParse(Buff.Substring(5, 2), NumberStyles.HexNumber, null, out cmd);
                int.TryParse(Buff.Substring(7, 2), NumberStyles.HexNumber, null, out sle);

                // ******************************
                if (cmd == 1)   // Gui Messages
                {
                    switch (sle)
                    {
                        case 2:	// MFF gui screen layout commands - gui Version
                            DecodeMffId(Buff);
                            break;
                        case 3:	// MFF gui screen layout commands - monitor screen
                            Gui3MonitorScn(Buff);
                            break;
                        case 4:	// MFF gui screen layout commands - variable units
                            // Unit lines are appended in order. Variables defined after them can
                            // then refer to the units.
                            UnitsVarList.Add(new UnitVar(Buff, this));
                            break;
                        case 5:	// MFF gui screen layout commands - build tabs and frames
                            BuildTabs(Buff);
                            break;
                        case 6:	// MFF gui screen layout commands - add settings screen
                            Gui3SettingsScn(Buff);
                            break;
                        case 7:	// MFF gui screen layout commands - add table screen
                            Gui3TableScn(Buff);
                            break;
                        case 8: // MFF gui screen layout commands - add plot screen
                            Gui3PlotScn(Buff);
                            break;
                        case 9:	// MFF gui screen layout commands - add alert list
                            Gui3AlertList(Buff);		// depreciated
                            break;
                        case 10: // MFF gui screen layout commands - all done
                            // Slice 10 closes the definition; GuiEnd finishes the steps that need
                            // every line.
                            GuiEnd(LiveUnit);
                            break;
                        case 11:
                            TabLock(Buff);
                            break;
                        case 12: // MFF gui screen layout commands - add notes screen
                            Gui3NotesScn(Buff);
                            break;
                        case 13: // MFF gui screen layout commands - add enable variable
                            Gui3EnableVariable(Buff);
                            break;
                        case 14: // MFF gui screen layout commands - add text variable
                            Gui3TextVariable(Buff);
                            break;
                        case 16: // MFF gui screen layout commands - add monitor variable
                            Gui3MonVariable(Buff);
                            break;
                        case 17:	// MFF gui screen layout commands - settings page variable
                            Gui3SettingsVar(Buff);
                            break;
                        case 18: // MFF gui screen layout commands - table page variable
                            Gui3TableVariable(Buff);
                            break;
                        case 19: // MFF gui screen layout commands - plot page variable
                            Gui3PlotVariable(Buff);
                            break;
                        case 20: // MFF gui screen layout commands - plot grid variable
                            Gui3GridVariable(Buff);
                            break;
                        case 21: // MFF gui screen layout commands - add balled variable
                            Gui3BallVariable(Buff);
                            break;
                        case 22: // MFF gui screen layout commands - add monitor math for trace
                            Gui3PlotMathTrace(Buff);
                            break;
                        case 23: // MFF gui screen layout commands - add gage arc
                            Gui3GageArc(Buff);
                            break;
                        case 24: // MFF gui screen layout commands - add gage blink 
                            Gui3GageBlink(Buff);
                            break;
                        case 25: // MFF gui screen layout commands - add limit variable
                            Gui3LimitVar(Buff, this);
                            break;

                        case 27: // MFF gui screen layout commands - add plot reference line
                            Gui3PlotRefLine(Buff);
                            break;
                        case 28: // MFF gui screen layout commands - add plot trace highlight
                            Gui3PlotTraceHighLight(Buff);
                            break;
                        case 29: // MFF gui screen layout commands - add button variables
                            Gui3ButtonVar(Buff);
                            break;
                        case 31: // MFF gui screen layout commands - build tabs and userlevels
                            Gui3BuildTabUserLevels(Buff);
                            break;
                        case 32: // MFF gui screen layout commands - add table data math
                            Gui3TwoTableMath(Buff);
                            break;
                        case 33: // MFF gui screen layout commands - add axis variable
                            Gui3AxisVariable(Buff);
                            break;
                        case 34: // MFF gui screen layout commands - Alt text table variable
                            Gui3TableVariableB(Buff);
                            break;
                        case 35: // MFF gui screen layout commands - settings File Select Variable
                            Gui3FileSelectVariable(Buff);
                            break;
                        case 36:
                            Gui3AddMenuText(Buff);
                            break;
                        case 37:
                            Gui3_UL_TabRow(Buff);
                            break;
                        case 38:
                            Gui3_UL_TabVar(Buff);
                            break;
                        case 39:	// 39 All screens hidden by  user level
                            Gui3_UL_SettingsScreen(Buff);
                            break;
                        case 40:
                            Gui3_UL_TableScreen(Buff);
                            break;
                        case 41:
                            Gui3_UL_PlotScreen(Buff);
                            break;
                        case 42:
                            Gui3_UL_NotesScreen(Buff);
                            break;
                        case 43:
                            Gui3_UL_MonScreen(Buff);
                            break;
                        case 44:
                            Gui3TableVariableC(Buff);
                            break;

                    }
                }
            }
        }

        // ------------------------------------------------------------------
        public void Gui3LimitVar(string Buff, ProductForm MyParent)
        {
            // A limit variable is made only when the second field starts with "L". Any other line
            // of this slice is dropped.
            string strRange = "";

            string[] strA = Buff.Split(';');    // Separate into semicolon seperated sections
            if (strA.Length > 1)
            {
                strRange = strA[1];
            }

            if (strRange.StartsWith("L"))    // Limit Variable
            {
                LimitsVarList.Add(new LimitVar(Buff, MyParent));
            }
        }

        // ------------------------------------------------------------------
        // 24; gage blink       variable; control trigger;  blink variable [,default color]
        public void Gui3GageBlink(string Buff)
        {
            string strVar1 = "";
            string strVar2 = "";
            string[] strA = Buff.Split(';');    // Separate into semicolon seperated sections
            if (strA.Length >= 2)
            {
                strVar1 = strA[1];
            }
            if (strA.Length >= 4)
            {
                strVar2 = strA[3];
            }
            // The monitor variable is looked up through ParentProduct, and the trigger field is
            // not read here. An unknown variable drops the line.
            MonitorVar mon = ParentProduct.FindMonitorVar(strVar1);
            if (mon != null)
            {
                mon.strBlinkMath = strVar2;
            }
            return;
        }



        // ------------------------------------------------------------------
        private string SetToMff3(string Buff)
        {
            // Gui       1,2,xx.xx,SIP     Edit Line to turn off
            // Buff = "H0105" + "02" + "03"   + ",1,0.8185,ProAlign"
            // 0123456789.123456789.123456789.123456789.123456789.123456
            // 0         1         2         3         4         5

            // Convert line 2 of MFF version 2
            // H02 96 03,1,1.0501,FTIG                  Ver2 Product Line
            //     0  1  2 3 4 5 6 7 8 0 1 2 3 4 5
            // strA:(0)H0106021 (1)1 (2)1.1700 (3)XXXX (4)00

            string s0 = "";
            string s1 = "";

            // Replaces the first comma item of the third semicolon field with "03" and leaves the
            // other fields as they are. Example: "a;b;X,1,1.17,Y;c" becomes "a;b;03,1,1.17,Y;c". A
            // line with fewer than three fields comes back unchanged.
            string[] strA = Buff.Split(';');    // Separate into semicolon seperated sections
            if (strA.Length > 2)
            {
                s0 = strA[2];
            }

            string[] strB = s0.Split(',');
            s0 = "03";
            for (int z = 1; z < strB.Length; z++)
            {
                s0 += "," + strB[z];
            }
            for (int z = 0; z < strA.Length; z++)
            {
                if (z > 0)
                {
                    s1 += ";";
                }
                if (z == 2)
                {
                    s1 += s0;
                }
                else
                {
                    s1 += strA[z];
                }
            }

            return s1;
        }

        // ------------------------------------------------------------------
        private void ShowMffStart()
        {
            // MffCount counts definition lines and DataCount counts data lines since a start. Each
            // counter method resets the other, so at most one of them is non-zero.
            this.MffCount = 0;
            this.DataCount = 0;
        }

        // ------------------------------------------------------------------
        private void ShowMffCount()
        {
            this.DataCount = 0;
            this.MffCount += 1;
        }

        // ------------------------------------------------------------------
        private void ShowDataCount()
        {
            this.MffCount = 0;
            this.DataCount += 1;
        }

        // ------------------------------------------------------------------
        public void ShowDataEnd()
        {
            this.MffCount = 0;
            this.DataCount = 0;
            // Marks the data as loaded. Only a selected product's form is made visible, and the
            // main form is asked to hide on first show.
            DataLoaded = true;
            if (ProductSelected)
            {
                this.Visible = true;
            }
            if (main_hub != null && main_hub.main_form != null)
            {
                main_hub.main_form.RequestFirstHide();
            }
        }

        // ------------------------------------------------------------------
        public bool ClearNoReplyData()
        {
            bool InPlay = false;
            // Every plot page is cleared. The |= keeps going after a true result, and the method
            // returns true if any page reported one.
            foreach (PagePlot plot in PlotPageList)
            {
                if (plot != null)
                {
                    InPlay |= plot.ClearNoReplyPlots();
                }
            }
            return InPlay;
        }

        // ------------------------------------------------------------------
        private void Gui3MonitorScn(string Buff)
        {
            string strVar = "";

            string[] strA = Buff.Split(';');    // Separate into semicolon seperated sections
            if (strA.Length >= 2)
            {
                strVar = strA[1];
            }
            // Names are expanded, then split by commas. Each gets the next index in MonSelectList,
            // so indices run on across lines. Example: lines of 3 and then 2 names give indices 0
            // to 4.
            string strNewVar = ExpandAll(strVar);
            string[] strVarA = strNewVar.Split(',');    // Separate into individual variables
            foreach (string s in strVarA)
            {
                int sel = MonScreen.MonSelectList.Count;
                MonScreen.MonSelectList.Add(new MonSelectGui(this, s, sel));
            }
        }

        // ------------------------------------------------------------------
        private void Gui3_UL_MonScreen(string Buff)
        {
            string strUL = "";
            string strVar = "";

            string[] strA = Buff.Split(';');    // Separate into semicolon seperated sections
            if (strA.Length > 1)
            {
                strUL = strA[1];
            }
            if (strA.Length > 2)
            {
                strVar = strA[2];
            }
            // Like Gui3MonitorScn, but the names are added only when the current user level is
            // listed in field 1.
            if (UserLevelActive(strUL))
            {
                string strNewVar = ExpandAll(strVar);
                string[] strVarA = strNewVar.Split(',');    // Separate into individual variables
                foreach (string s in strVarA)
                {
                    int sel = MonScreen.MonSelectList.Count;
                    MonScreen.MonSelectList.Add(new MonSelectGui(this, s, sel));
                }
            }
        }

        // ------------------------------------------------------------------
        private bool UserLevelActive(string strUserLevel)
        {
            // The level is loaded from the product's ini on first need. A level still 0 after that
            // becomes 1.
            if (GuiUserLevel == 0)
            {
                LoadProductUserLevelIni();
            }
            if (GuiUserLevel == 0)
            {
                GuiUserLevel = 1;	// default to basic
            }
            string strLvl = GuiUserLevel.ToString();
            string[] strA = strUserLevel.Split(',');
            foreach (string s in strA)
            {
                // Field items are compared as exact strings, and "0" admits every level. Example:
                // "2,3" is active at level 3 but not at level 1, and "03" does not match level 3.
                if (s == "0" || s == strLvl)
                {
                    return true;
                }
            }
            return false;
        }

        // ------------------------------------------------------------------
        private void Gui3SettingsScn(string Buff)
        {
            // Tab rows are built first so FindTabPage can resolve the tab path in field 1.
            BuildAllTabRows();
            PageSettings page = null;
            string strTab = "";
            string strZero = "";
            string strList = "";
            string strVar = "";
            string strHelp = "";

            string[] strA = Buff.Split(';');    // Separate into semicolon seperated sections
            if (strA.Length >= 2)
            {
                strTab = strA[1];
            }
            if (strA.Length >= 3)
            {
                strZero = strA[2];
            }
            if (strA.Length >= 4)
            {
                strList = strA[3];
            }
            if (strA.Length >= 5)
            {
                strVar = strA[4];
            }
            if (strA.Length >= 7)
            {
                strHelp = strA[6];
            }
            string strScreens = "";
            string[] strB = strVar.Split(',');
            if (strB.Length >= 2)
            {
                strScreens = ExpandNames(strB[1]);
                string[] strEd = strScreens.Split(',');
            }

            string sPath = strTab;
            // A line naming an unknown tab is dropped.
            TabPage dlgTab = FindTabPage(sPath);
            if (dlgTab == null)
            {
                return;
            }
            // One settings page per tab: a page already named "SETTINGS" is reused, and this line
            // only adds rows to it. Help text is set only when the page is created.
            Control[] tempCtlA = dlgTab.Controls.Find("SETTINGS", false);
            if (tempCtlA.Length >= 1)
            {
                page = (PageSettings)tempCtlA[0];
            }
            else
            {
                page = new PageSettings(this, sPath);
                this.SettingsPageList.Add(page);
                page.PageLabel.Font = this.main_hub.TitleFont;
                page.strHelpSel = strHelp;
                if (this.main_hub.TitleFont != null)
                {
                    // The title row is 1.5 times the title font height, in integer maths. Example:
                    // a height of 20 gives 30, and 15 gives 22.
                    page.TitleSplit.SplitterDistance = 3 * this.main_hub.TitleFont.Height / 2;
                }
                dlgTab.Controls.Add(page);
                page.Name = "SETTINGS";
            }
            if (page != null)
            {
                int iMainSettings;
                // A field 2 that cannot be parsed gives 0.
                int.TryParse(strZero, out iMainSettings);
                page.Gui3SettingsRow(strList, iMainSettings);
                page.BallVarSel = DecodePrefixCode(strVar, "B");	// BallVaribale,
                int w = page.SettingsGrid.Columns.Count;
                if (w > 0)
                {
                    // The last grid column fills the remaining width.
                    page.SettingsGrid.Columns[w - 1].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
                }
            }
        }

        // ------------------------------------------------------------------
        private void Gui3_UL_SettingsScreen(string Buff)	// 39;DSP,015;0123;TS_DSPanelMain,TabHdr,0;null;B0x0001;(*);Hw = Hx04;	// Disk
        {
            // Each line makes a new settings page, with no reuse. The page is placed at the
            // location of the tab variable named in field 2.
            BuildAllTabRows();
            PageSettings page = null;
            string strUserLvl = "";
            string strTitleVar = "";
            string strZero = "";
            string strList = "";
            string strVar = "";
            string strHelp = "";

            string[] strA = Buff.Split(';');    // Separate into semicolon seperated sections
            if (strA.Length > 1)
            {
                strUserLvl = strA[1];   // [1] DSP,015 - user Levels
            }
            if (strA.Length > 2)
            {
                strTitleVar = strA[2];  // [2] 0123 - Title Tab
            }
            if (strA.Length > 3)
            {
                strZero = strA[3];      // [3] 0
            }
            if (strA.Length > 4)
            {
                strList = strA[4];      // [4] Dummy message field
            }
            if (strA.Length > 5)
            {
                strVar = strA[5];       // [5] TS_DSPanelMain,TabHdr,0
            }
            if (strA.Length > 7)
            {
                strHelp = strA[7];      // [7] B0x0001; ball Var
            }
            if (UserLevelActive(strUserLvl))
            {
                string strScreens = "";
                string[] strB = strVar.Split(',');
                if (strB.Length > 1)
                {
                    strScreens = ExpandNames(strB[1]);
                    string[] strEd = strScreens.Split(',');
                }

                // An unknown tab variable drops the line. A known one whose tab page is missing
                // still creates the page, but it is never added anywhere.
                TabVariable tv = FindTabVar(strTitleVar);
                if (tv != null)
                {
                    string sPath = tv.GetTabLocation();
                    TabPage dlgTab = FindTabPage(sPath);
                    page = new PageSettings(this, sPath);
                    if (page != null && dlgTab != null)
                    {
                        dlgTab.Controls.Add(page);
                        page.Name = "SETTINGS";
                        this.SettingsPageList.Add(page);

                        page.strTabVar = strTitleVar;
                        page.PageLabel.Font = this.main_hub.TitleFont;
                        page.strHelpSel = strHelp;
                        if (this.main_hub.TitleFont != null)
                        {
                            page.TitleSplit.SplitterDistance = 3 * this.main_hub.TitleFont.Height / 2;
                        }
                        int iMainSettings;
                        int.TryParse(strZero, out iMainSettings);
                        page.Gui3SettingsRow(strList, iMainSettings);
                        page.BallVarSel = DecodePrefixCode(strVar, "B");    // BallVaribale,
                        int w = page.SettingsGrid.Columns.Count;
                        if (w > 0)
                        {
                            page.SettingsGrid.Columns[w - 1].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
                        }
                        // Every listed level is stored on the page. An item that cannot be parsed
                        // is stored as 0.
                        string[] strD = strUserLvl.Split(',');
                        foreach (string s in strD)
                        {
                            int UL = 0;
                            int.TryParse(s, out UL);
                            page.UserLevelList.Add(UL);
                        }
                    }
                }
            }
        }

        // ------------------------------------------------------------------
        private void Gui3TableScn(string Buff)
        {
            BuildAllTabRows();
            string strTab = "";
            string strVar = "";
            string strBall = "";
            string strHelp = "";
            string strCtl = "";

            string[] strA = Buff.Split(';');    // Separate into semicolon seperated sections
            if (strA.Length >= 2)
            {
                strTab = strA[1];   // Tab location
            }
            if (strA.Length >= 3)
            {
                strVar = strA[2];   // Expand Table name
            }
            if (strA.Length >= 4)
            {
                strBall = strA[3];  // Ball Variable
            }
            if (strA.Length >= 6)
            {
                strHelp = strA[5];  // Help Variable
            }
            if (strA.Length >= 7)
            {
                strCtl = strA[6];   // Manual or Time fill
            }

            PageTable page = null;
            string sPath = strTab;
            TabPage dlgTab = FindTabPage(sPath);
            if (dlgTab == null)
            {
                return;
            }
            // One table page per tab is reused by name, as for settings. The ball variable and
            // fill mode are applied on every line.
            Control[] tempCtlA = dlgTab.Controls.Find("TABLE", false);
            if (tempCtlA.Length >= 1)
            {
                page = (PageTable)tempCtlA[0];
            }
            else
            {
                // Table and plot pages are built with ParentProduct, while settings and notes
                // pages are built with this form.
                page = new PageTable(this.ParentProduct, strVar, sPath);
                this.TablePageList.Add(page);
                page.PageLabel.Font = this.main_hub.TitleFont;
                page.strHelpSel = strHelp;
                if (this.main_hub.TitleFont != null)
                {
                    page.TitleSplit.SplitterDistance = 3 * this.main_hub.TitleFont.Height / 2;
                }
                dlgTab.Controls.Add(page);
                page.Name = "TABLE";
            }
            if (page != null)
            {
                page.BallVarSel = DecodePrefixCode(strBall, "B");
                // A control field starting with "M" sets AutoFillTime to 1. Any other value leaves
                // it unset.
                if (strCtl.StartsWith("M"))
                {
                    page.AutoFillTime = 1;
                }
            }
        }

        // ------------------------------------------------------------------
        private void Gui3_UL_TableScreen(string Buff)
        {
            BuildAllTabRows();
            string strUserLvl = "";
            string strTabVar = "";
            string strVar = "";
            string strBall = "";
            string strCtl = "";
            string strIxy = "";

            string[] strA = Buff.Split(';');    // Separate into semicolon seperated sections
            if (strA.Length > 1)
            {
                strUserLvl = strA[1];   // User levels
            }
            if (strA.Length > 2)
            {
                strTabVar = strA[2];   // Tab variable
            }
            if (strA.Length > 3)
            {
                strVar = strA[3];   // Expand Table name
            }
            if (strA.Length > 4)
            {
                strBall = strA[4];  // Ball Variable
            }
            if (strA.Length > 6)
            {
                strCtl = strA[6];   // Manual or Time fill
            }
            if (strA.Length > 7)
            {
                strIxy = strA[7];   // Help Variable
            }

            // Only the listed user levels get this page. Each accepted line makes a new page on
            // the location of its tab variable.
            if (UserLevelActive(strUserLvl))
            {
                TabVariable tv = FindTabVar(strTabVar);
                if (tv != null)
                {
                    string sPath = tv.GetTabLocation();
                    TabPage dlgTab = FindTabPage(sPath);
                    PageTable page = new PageTable(this.ParentProduct, strVar, sPath);
                    if (page != null && dlgTab != null)
                    {
                        this.TablePageList.Add(page);
                        dlgTab.Controls.Add(page);
                        page.Name = "TABLE";
                        page.PageLabel.Font = this.main_hub.TitleFont;
                        page.strHelpSel = strIxy;
                        if (this.main_hub.TitleFont != null)
                        {
                            page.TitleSplit.SplitterDistance = 3 * this.main_hub.TitleFont.Height / 2;
                        }
                        page.BallVarSel = DecodePrefixCode(strBall, "B");
                        if (strCtl.StartsWith("M"))
                        {
                            page.AutoFillTime = 1;
                        }
                        string[] strD = strUserLvl.Split(',');
                        foreach (string s in strD)
                        {
                            int UL = 0;
                            int.TryParse(s, out UL);
                            page.UserLevelList.Add(UL);
                        }
                    }
                }
            }
        }

        // ------------------------------------------------------------------
        private void Gui3PlotScn(string Buff)
        {
            BuildAllTabRows();
            string strTab = "";
            string strVar = "";
            string strConv = "";
            string strGrid = "";
            string strBall = "";
            string strHelp = "";

            string[] strA = Buff.Split(';');    // Separate into semicolon seperated sections
            if (strA.Length >= 2)
            {
                strTab = strA[1];   // Tab location
            }
            if (strA.Length >= 3)
            {
                strVar = strA[2];   // Variables to plot
            }
            if (strA.Length >= 4)
            {
                strConv = strA[3];  // Import
            }
            if (strA.Length >= 5)
            {
                strGrid = strA[4];  // Grid Variable
            }
            if (strA.Length >= 6)
            {
                strBall = strA[5];  // BallVariable
            }
            if (strA.Length >= 8)
            {
                strHelp = strA[7];  // Help Variable
            }

            PagePlot page = null;
            string sPath = strTab;
            TabPage dlgTab = FindTabPage(sPath);
            if (dlgTab == null)
            {
                return;
            }
            // One plot page per tab is reused by name. Grid, ball and help are set only when the
            // page is created, while the conversion is loaded for every line.
            Control[] tempCtlA = dlgTab.Controls.Find("PLOT", false);
            if (tempCtlA.Length >= 1)
            {
                page = (PagePlot)tempCtlA[0];
            }
            else
            {
                page = new PagePlot(this.ParentProduct, strVar, sPath);
                this.PlotPageList.Add(page);
                page.PageLabel.Font = this.main_hub.TitleFont;
                page.strGridVar = strGrid;
                page.strBallVar = strBall;
                page.strHelpSel = strHelp;
                if (this.main_hub.TitleFont != null)
                {
                    page.TitleSplit.SplitterDistance = 3 * this.main_hub.TitleFont.Height / 2;
                }
                dlgTab.Controls.Add(page);
                page.Name = "PLOT";
            }
            if (page != null)
            {
                page.LoadPlotConv(strConv);
                page.ImportSel = 1;
            }
        }

        // ------------------------------------------------------------------
        private void Gui3_UL_PlotScreen(string Buff)
        {
            BuildAllTabRows();
            string strUL = "";
            string strTab = "";
            string strVar = "";
            string strConv = "";
            string strMinMax = "";
            string strBall = "";
            string strHelp = "";

            string[] strA = Buff.Split(';');    // Separate into semicolon seperated sections
            if (strA.Length > 1)
            {
                strUL = strA[1];   // User levels
            }
            if (strA.Length > 2)
            {
                strTab = strA[2];   // Tab location
            }
            if (strA.Length > 3)
            {
                strVar = strA[3];   // Variables to plot
            }
            if (strA.Length > 4)
            {
                strConv = strA[4];  // Import
            }
            if (strA.Length > 5)
            {
                strMinMax = strA[5];// Min / Max
            }
            if (strA.Length > 6)
            {
                strBall = strA[6];  // BallVariable
            }
            if (strA.Length > 9)
            {
                strHelp = strA[9];  // Help Variable
            }

            // Field 5 holds the min/max text, which the screen without user levels does not carry.
            // Help sits at field 9.
            if (UserLevelActive(strUL))
            {
                TabVariable tv = FindTabVar(strTab);
                if (tv != null)
                {
                    string sPath = tv.GetTabLocation();
                    TabPage dlgTab = FindTabPage(sPath);
                    PagePlot page = new PagePlot(this.ParentProduct, strVar, sPath);
                    if (page != null && dlgTab != null)
                    {
                        this.PlotPageList.Add(page);
                        dlgTab.Controls.Add(page);
                        page.Name = "PLOT";
                        page.PageLabel.Font = this.main_hub.TitleFont;
                        page.strMinMax = strMinMax;
                        page.strBallVar = strBall;
                        page.strHelpSel = strHelp;
                        if (this.main_hub.TitleFont != null)
                        {
                            page.TitleSplit.SplitterDistance = 3 * this.main_hub.TitleFont.Height / 2;
                        }
                        page.LoadPlotConv(strConv);
                        page.ImportSel = 1;
                        string[] strD = strUL.Split(',');
                        foreach (string s in strD)
                        {
                            int UL = 0;
                            int.TryParse(s, out UL);
                            page.UserLevelList.Add(UL);
                        }
                    }
                }
            }
        }

        // ------------------------------------------------------------------
        private void Gui3NotesScn(string Buff)
        {
            BuildAllTabRows();
            PageNotes page = null;
            string strTab = "";
            string strVar = "";
            string strBall = "";
            string strHelp = "";

            string[] strA = Buff.Split(';');    // Separate into semicolon seperated sections
            if (strA.Length >= 2)
            {
                strTab = strA[1];   // Tab location
            }
            if (strA.Length >= 3)
            {
                strVar = strA[2];   // Expand Notes length
            }
            if (strA.Length >= 4)
            {
                strBall = strA[3];  // Ball Variable
            }
            if (strA.Length >= 6)
            {
                strHelp = strA[5];  // Help Variable
            }
            // When both fields are present, field 6 overrides field 5 as the help selection.
            if (strA.Length >= 7)
            {
                strHelp = strA[6];  // Help Variable
            }

            string sPath = strTab;
            TabPage dlgTab = FindTabPage(sPath);
            if (dlgTab == null)
            {
                return;
            }
            // The page is reused by name, but a NotesVar is added for every line, even on a reused
            // page.
            Control[] tempCtlA = dlgTab.Controls.Find("NOTES", false);
            if (tempCtlA.Length >= 1)
            {
                page = (PageNotes)tempCtlA[0];
            }
            else
            {
                page = new PageNotes(this, strVar, sPath);
                this.NotesPageList.Add(page);
                page.PageLabel.Font = this.main_hub.TitleFont;
                page.strHelpSel = strHelp;
                if (this.main_hub.TitleFont != null)
                {
                    page.TitleSplit.SplitterDistance = 3 * this.main_hub.TitleFont.Height / 2;
                }
                dlgTab.Controls.Add(page);
                page.Name = "NOTES";
            }
            if (page != null)
            {
                string strText = "";
                string strLen = "";
                // The notes field is "text,length". A missing length is passed on as an empty
                // string.
                string[] strB = strVar.Split(',');
                if (strB.Length > 0)
                {
                    strText = strB[0];
                }
                if (strB.Length > 1)
                {
                    strLen = strB[1];
                }
                NotesVarList.Add(new NotesVar(strText, strLen, this));
                page.strVariable = strText;

                // BallVaribale,
                page.BallVarSel = DecodePrefixCode(strBall, "B");
            }
        }

        // ------------------------------------------------------------------
        // The variable lines: each builds its variable from the whole line.
        private void Gui3EnableVariable(string Buff)
        {
            // These builders append in definition order. The order matters for monitor variables,
            // because transfer slice 05 fills them by position.
            EnableVarList.Add(new EnableVar(Buff, this));
        }

        private void Gui3TextVariable(string Buff)
        {
            TextVarList.Add(new TextVar(Buff, this));
        }

        private void Gui3MonVariable(string Buff)
        {
            MonitorVarList.Add(new MonitorVar(Buff, this));
        }

        private void Gui3SettingsVar(string Buff)
        {
            SettingsVarList.Add(new SettingVar(Buff, this));
        }

        // Codes 0x12, 0x22 and 0x2C are the table formats A, B and C; TableVar reads the code.
        private void Gui3TableVariable(string Buff)
        {
            TableVarList.Add(new TableVar(Buff, this));
        }

        private void Gui3TableVariableB(string Buff)
        {
            TableVarList.Add(new TableVar(Buff, this));
        }

        private void Gui3TableVariableC(string Buff)
        {
            TableVarList.Add(new TableVar(Buff, this));
        }

        private void Gui3PlotVariable(string Buff)
        {
            PlotVarList.Add(new PlotVar(Buff, this));
        }

        private void Gui3GridVariable(string Buff)
        {
            GridVarList.Add(new GridVar(Buff, this));
        }

        private void Gui3BallVariable(string Buff)
        {
            BallVarList.Add(new BallVar(Buff, this));
        }

        private void Gui3AxisVariable(string Buff)
        {
            AxisVarList.Add(new AxisVar(Buff, this));
        }

        private void Gui3FileSelectVariable(string Buff)
        {
            FileSelectVarList.Add(new FileSelectVar(Buff, this));
        }

        // ------------------------------------------------------------------
        // 22; plot Id; trace name; math; ; enable; help   The math trace takes the next trace number.
        private void Gui3PlotMathTrace(string Buff)
        {
            string[] strA = Buff.Split(';');
            // Lines naming an unknown plot are dropped.
            PlotVar plot = (strA.Length > 1) ? FindPlotVar(strA[1]) : null;
            if (plot != null)
            {
                // The math trace takes one more than the highest trace number already present, or
                // 1 on a plot with no traces. Example: traces 1, 2 and 4 give 5.
                int TraceNumber = 1;
                foreach (TraceVar tr in plot.TraceList)
                {
                    if (tr.trace_number >= TraceNumber)
                    {
                        TraceNumber = tr.trace_number + 1;
                    }
                }
                plot.AddMathTrace(Buff, TraceNumber);
            }
        }

        // ------------------------------------------------------------------
        // 23; monitor variable; arc math A; arc math B; F or B
        private void Gui3GageArc(string Buff)
        {
            string[] strA = Buff.Split(';');
            // All five fields are required. Otherwise, or when the monitor variable is unknown,
            // the line is dropped.
            if (strA.Length > 4)
            {
                MonitorVar mon = FindMonitorVar(strA[1]);
                if (mon != null)
                {
                    mon.AddGageArc(strA[2], strA[3], strA[4]);
                }
            }
        }

        // ------------------------------------------------------------------
        // 27; plot Id; raw X; text
        private void Gui3PlotRefLine(string Buff)
        {
            string[] strA = Buff.Split(';');
            PlotVar plot = (strA.Length > 1) ? FindPlotVar(strA[1]) : null;
            if (plot != null)
            {
                plot.AddRefLine(Buff);
            }
        }

        // ------------------------------------------------------------------
        // 28; plot Id; setting whose value is the trace row to highlight
        private void Gui3PlotTraceHighLight(string Buff)
        {
            string[] strA = Buff.Split(';');
            // Three fields are needed, since field 2 is read directly.
            PlotVar plot = (strA.Length > 2) ? FindPlotVar(strA[1]) : null;
            if (plot != null)
            {
                plot.strSettingHighLight = strA[2];
            }
        }

        // ------------------------------------------------------------------
        // 29; button Id; text list; help   A text button on the tool bar showing the value the
        // product's 0C replies set.
        private void Gui3ButtonVar(string Buff)
        {
            // The button is made first because the variable keeps it and updates it when replies
            // arrive. Buttons appear on the tool strip in definition order.
            ToolStripButton MyButton = new ToolStripButton();
            ButtonVar MyVar = new ButtonVar(Buff, MyButton, this);
            MyButton.DisplayStyle = ToolStripItemDisplayStyle.Text;
            MyButton.Text = MyVar.get_display_text();
            MyButton.ToolTipText = GetHelpText(MyVar.strHelp);
            ButtonVarList.Add(MyVar);
            TopToolStrip.Items.Add(MyButton);
        }

        // ------------------------------------------------------------------
        // Group 0C: "0Cxx;button Id;value (hex);"
        private void Mff3DecodeToolButton(string Buff)
        {
            string[] strA = Buff.Split(';');
            ButtonVar MyVar = (strA.Length > 2) ? FindButtonVar(strA[1]) : null;
            if (MyVar != null)
            {
                int RawData = 0;
                // The value is hex. Any non-zero value checks the button; "1A" is stored as 26 and
                // checks it. Text that cannot be parsed stores 0 and unchecks it.
                int.TryParse(strA[2], NumberStyles.HexNumber, null, out RawData);
                MyVar.set_raw_data(RawData);
                MyVar.ToolButton.Text = MyVar.get_display_text();
                MyVar.ToolButton.Checked = (RawData != 0);
            }
        }

        // ------------------------------------------------------------------
        // 38; user levels; tab Id (R...); location; text
        private void Gui3_UL_TabVar(string Buff)
        {
            string[] strA = Buff.Split(';');
            // Five fields are needed. A tab is made only for an active user level, and its text is
            // expanded.
            if (strA.Length > 4 && UserLevelActive(strA[1]))
            {
                TabVariable tv = new TabVariable(strA[2], this);
                tv.SetTabLocation(strA[3]);
                tv.SetTabText(ExpandAll(strA[4]));
                TabVarList.Add(tv);
            }
        }

        // ------------------------------------------------------------------
        // 37; user levels; location of the first tab; tab Ids; texts   The tabs of a row count on
        // from the first location, as the tab rows of slice 5 do.
        private void Gui3_UL_TabRow(string Buff)
        {
            string[] strA = Buff.Split(';');
            if (strA.Length > 4 && UserLevelActive(strA[1]))
            {
                // Ids and texts are paired by position. With fewer texts than Ids, the extra tabs
                // get no text.
                string[] strIds = ExpandAll(strA[3]).Split(',');
                string[] strText = ExpandAll(strA[4]).Split(',');
                for (int i = 0; i < strIds.Length; i++)
                {
                    TabVariable tv = new TabVariable(strIds[i], this);
                    tv.SetTabLocation(FindTabPlus(strA[2], i));
                    if (i < strText.Length)
                    {
                        tv.SetTabText(strText[i]);
                    }
                    TabVarList.Add(tv);
                }
            }
        }

        // ------------------------------------------------------------------
        // 42; user levels; tab Id; notes text,length; ball; ; help   As Gui3NotesScn one field on.
        private void Gui3_UL_NotesScreen(string Buff)
        {
            BuildAllTabRows();
            string strUserLvl = "";
            string strTabVar = "";
            string strVar = "";
            string strBall = "";
            string strHelp = "";

            string[] strA = Buff.Split(';');    // Separate into semicolon seperated sections
            if (strA.Length > 1)
            {
                strUserLvl = strA[1];
            }
            if (strA.Length > 2)
            {
                strTabVar = strA[2];
            }
            if (strA.Length > 3)
            {
                strVar = strA[3];
            }
            if (strA.Length > 4)
            {
                strBall = strA[4];
            }
            if (strA.Length > 6)
            {
                strHelp = strA[6];
            }
            if (strA.Length > 7)
            {
                strHelp = strA[7];
            }

            // Each accepted line makes a new notes page on the location of its tab variable. A
            // missing tab page drops the line.
            if (UserLevelActive(strUserLvl))
            {
                TabVariable tv = FindTabVar(strTabVar);
                if (tv != null)
                {
                    string sPath = tv.GetTabLocation();
                    TabPage dlgTab = FindTabPage(sPath);
                    string[] strB = strVar.Split(',');
                    // Split always returns at least one item, so element 0 exists even for an
                    // empty field.
                    string strText = strB[0];
                    string strLen = (strB.Length > 1) ? strB[1] : "";
                    if (dlgTab != null)
                    {
                        PageNotes page = new PageNotes(this, strText, sPath);
                        this.NotesPageList.Add(page);
                        dlgTab.Controls.Add(page);
                        page.Name = "NOTES";
                        page.PageLabel.Font = this.main_hub.TitleFont;
                        page.strHelpSel = strHelp;
                        if (this.main_hub.TitleFont != null)
                        {
                            page.TitleSplit.SplitterDistance = 3 * this.main_hub.TitleFont.Height / 2;
                        }
                        NotesVarList.Add(new NotesVar(strText, strLen, this));
                        page.BallVarSel = DecodePrefixCode(strBall, "B");
                    }
                }
            }
        }

        // ------------------------------------------------------------------
        // 11; tab location   The pages on that tab become read only.
        private void TabLock(string Buff)
        {
            string[] strA = Buff.Split(';');
            if (strA.Length > 1)
            {
                string strTab = strA[1];
                foreach (PageSettings page in SettingsPageList)
                {
                    // Locations are compared exactly. Only pages built by earlier lines are
                    // locked; pages from later lines stay editable.
                    if (page.strSelectedTab == strTab) page.PageLock = true;
                }
                foreach (PageTable page in TablePageList)
                {
                    if (page.strSelectedTab == strTab) page.PageLock = true;
                }
                foreach (PagePlot page in PlotPageList)
                {
                    if (page.strSelectedTab == strTab) page.PageLock = true;
                }
                foreach (PageNotes page in NotesPageList)
                {
                    if (page.strSelectedTab == strTab) page.PageLock = true;
                }
            }
        }

        // ------------------------------------------------------------------
        // 9; alert number,alert text
        private void Gui3AlertList(string Buff)
        {
            string[] strA = Buff.Split(';');
            if (strA.Length > 1)
            {
                // Splitting at the first comma only lets the text hold commas. Example: "5,Low,
                // high" gives alert 5 with the text "Low, high". A number that cannot be parsed is
                // stored as 0.
                string[] strB = strA[1].Split(new char[] { ',' }, 2);
                int Number = 0;
                int.TryParse(strB[0], out Number);
                AlertTextList.Add(new AlertData(Number, (strB.Length > 1) ? strB[1] : ""));
            }
        }

        // ------------------------------------------------------------------
        // End of a definition: what needs all of its lines, then the data is asked for. A file
        // carries its data after the definition, so only a live unit is asked.
        private void GuiEnd(bool LiveUnit)
        {
            // The ini and trace imports are loaded before the table links are set up, in this
            // order.
            LoadProductIni();
            DecodeTraceImportList();
            // The table pages learn their variable in GetTableVar; the links look pages up by it.
            foreach (PageTable MyPage in TablePageList) MyPage.GetTableVar();
            // The table math links are set up only after every table page has learned its
            // variable.
            InitTwoTableMath();
            MffLoaded = true;
            if (LiveUnit)
            {
                ReqProductData = true;
                VerifyFlag = false;
            }
        }

        // ==================================================================
        // Group 02: 03 data, 04 end of data, 05 monitor values, 09 notes.
        private void Mff3DecodeXfer(string Buff)
        {
            int Code = 0;
            // The slice at offset 7 selects the transfer type. Unknown slices are ignored. Monitor
            // lines do not count as data lines.
            int.TryParse(Buff.Substring(7, 2), NumberStyles.HexNumber, null, out Code);
            switch (Code)
            {
                case 3:
                    ShowDataCount();
                    Mff3SaveData(Buff);
                    break;
                case 4:
                    Mff3DataEnd();
                    break;
                case 5:
                    Mff3SaveMonitor(Buff);
                    break;
                case 9:
                    ShowDataCount();
                    Mff3SaveNotes(Buff);
                    break;
            }
        }

        // ------------------------------------------------------------------
        // "0203;Id;select;hex;"  The select is empty for a setting, the first cell for an axis,
        // "row,col" for a table (row -1: its X axis cells along the header row, col -1: its Y axis
        // cells down the header column) and "trace,point" for a plot; the hex holds consecutive
        // values from there, each as wide as its unit.
        private void Mff3SaveData(string Buff)
        {
            string[] strA = Buff.Split(';');
            // Lines with fewer than four fields are dropped. A select that cannot be parsed gives
            // 0.
            if (strA.Length < 4)
            {
                return;
            }
            string strId = strA[1];
            string strHex = strA[3];
            string[] strSel = strA[2].Split(',');
            int SelA = 0;
            int SelB = 0;
            int.TryParse(strSel[0], out SelA);
            if (strSel.Length > 1)
            {
                int.TryParse(strSel[1], out SelB);
            }
            if (strId.StartsWith("S"))
            {
                SettingVar MySetting = FindSettingVar(strId);
                // A setting takes its whole hex field as one value, and an empty field leaves it
                // as it was.
                if (MySetting != null && strHex.Length > 0)
                {
                    MySetting.save_reply_data(MySetting.HexToRawData(strHex));
                }
            }
            if (strId.StartsWith("A"))
            {
                AxisVar MyAxis = FindAxisVar(strId);
                if (MyAxis != null)
                {
                    int Cnt = MyAxis.get_hex_byte_cnt();
                    // Cells are filled from the first one named up to GetCellCnt, that bound
                    // included. Each takes get_hex_byte_cnt characters. Example: a width of 4 with
                    // 11 hex characters from cell 0 fills cells 0 and 1, and the last 3 characters
                    // are dropped.
                    for (; SelA <= MyAxis.GetCellCnt() && strHex.Length >= Cnt; SelA++)
                    {
                        MyAxis.save_reply_data(SelA, MyAxis.HexToRawData(strHex.Substring(0, Cnt)));
                        strHex = strHex.Substring(Cnt);
                    }
                }
            }
            if (strId.StartsWith("T"))
            {
                TableVar MyTable = FindTableVar(strId);
                if (MyTable != null)
                {
                    // A col -1 record runs down the rows; every other record along its row.
                    bool DownRows = (SelB < 1);
                    // Any col below 1, so 0 as well as -1, steps down the rows; the rest step
                    // along the row. Widths are asked per cell, because cells may differ.
                    while (DownRows ? SelA <= MyTable.GetRowCnt() : SelB <= MyTable.GetColCnt())
                    {
                        int Cnt = MyTable.get_hex_byte_cnt(SelA, SelB);
                        if (strHex.Length < Cnt)
                        {
                            break;
                        }
                        MyTable.save_reply_data(SelA, SelB, MyTable.HexToRawData(strHex.Substring(0, Cnt), SelA, SelB));
                        strHex = strHex.Substring(Cnt);
                        if (DownRows) SelA++;
                        else SelB++;
                    }
                }
            }
            if (strId.StartsWith("P"))
            {
                PlotVar MyPlot = FindPlotVar(strId);
                if (MyPlot != null)
                {
                    int xHexCnt = MyPlot.get_x_hex_byte_cnt();
                    int yHexCnt = MyPlot.get_y_hex_byte_cnt();
                    // Each point takes an X then a Y value. The point index steps from the given
                    // one while the trace stays fixed. Example: widths of 4 and 4 with 16
                    // characters add two points.
                    while (strHex.Length >= (xHexCnt + yHexCnt))
                    {
                        double xRaw = MyPlot.HexToRawData(strHex.Substring(0, xHexCnt), "X");
                        double yRaw = MyPlot.HexToRawData(strHex.Substring(xHexCnt, yHexCnt), "Y");
                        strHex = strHex.Substring(xHexCnt + yHexCnt);
                        MyPlot.rcv_data_point(SelA, SelB++, new SelriRix.PointD(xRaw, yRaw));
                    }
                }
            }
        }

        // ------------------------------------------------------------------
        // "0209;notes Id;row,col;text;"
        private void Mff3SaveNotes(string Buff)
        {
            string[] strA = Buff.Split(';');
            // Four fields are needed. The text is taken as field 3, so any semicolon in it ends
            // the text there.
            NotesVar MyNotes = (strA.Length > 3) ? FindNotesVar(strA[1]) : null;
            if (MyNotes != null)
            {
                string[] strSel = strA[2].Split(',');
                int Row = 0;
                int Col = 0;
                int.TryParse(strSel[0], out Row);
                if (strSel.Length > 1)
                {
                    int.TryParse(strSel[1], out Col);
                }
                MyNotes.SetNotesRowText(Row, Col, strA[3]);
            }
        }

        // ------------------------------------------------------------------
        // "0205;first (hex, from 1);values"  The values of the monitor variables in the order of
        // their definition lines, from the first one named, each as wide as its unit.
        private void Mff3SaveMonitor(string Buff)
        {
            string[] strA = Buff.Split(';');
            if (strA.Length > 2)
            {
                int Index = 0;
                // The first index counts from 1 and is turned into a list index. Example: "0A"
                // means 10 and starts at MonitorVarList[9]. A value of 0 fills nothing, but
                // monitoring is still flagged.
                int.TryParse(strA[1], NumberStyles.HexNumber, null, out Index);
                string strHex = strA[2];
                for (Index--; Index >= 0 && Index < MonitorVarList.Count; Index++)
                {
                    MonitorVar MyVar = MonitorVarList[Index];
                    int Cnt = MyVar.get_hex_byte_cnt();
                    // Filling stops at the end of the list or when too few hex characters remain.
                    if (strHex.Length < Cnt)
                    {
                        break;
                    }
                    MyVar.set_raw_data(MyVar.HexToRawData(strHex.Substring(0, Cnt)));
                    strHex = strHex.Substring(Cnt);
                }
                MonitorInProgress = true;
            }
        }

        // ------------------------------------------------------------------
        // "0204;"  The replies become the data, or are compared with it when verifying; a read of
        // one variable (ReqXferVar) is done.
        private void Mff3DataEnd()
        {
            ShowDataEnd();
            // When verifying, the received values are compared and reported. Otherwise they become
            // the form's data.
            if (VerifyFlag)
            {
                CompareRcvToRaw();
                ShowVerifyMsg("P/N " + GetProductPn() + ", S/N " + GetProductSn() + " compared.\nDifferences are listed in the Compare Data Error window.\nOK copies the product's data into this window.");
            }
            else
            {
                CopyRcvToRaw();
            }
            // Clearing the one-variable request makes the next transfer ask for all data.
            ReqXferVar = "";
            ReqShowAllGui = true;
            if (ProductConnected)
            {
                // The time of day is sent only when the product is connected.
                SendTimeOfDay();
            }
        }

        // ------------------------------------------------------------------
        // Asks for all of the product's data, or for the one variable waiting to be read back.
        // A retry goes on counting the data lines of the transfer it repeats.
        public void StartXferFromProduct(bool Retry)
        {
            XferIdle = false;
            DataLoaded = false;
            LastRcvTimer = 0;
            // A first request restarts the data line count, while a retry keeps it.
            if (!Retry)
            {
                DataCount = 0;
            }
            // A single variable is asked for as "0201;0;07;Id,row,col;", but only when a variable
            // is waiting and MffVersion is at least 4. Otherwise a full transfer is requested.
            if (ReqXferVar.Length > 0 && MffVersion >= 4)
            {
                ProductSendPgn("0201;0;07;" + ReqXferVar + "," + ReqXferRowTrace.ToString() + "," + ReqXferCol.ToString() + ";");
            }
            else
            {
                ProductSendReq(ReqFlag.REQ_DATA_FROM_TARGET);
            }
        }



    } // Main Class

    // ------------------------------------------------------------------
} // Name Space
