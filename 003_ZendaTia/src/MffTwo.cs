/*
 * Receives 'H' messages and buffers the layout ones from a start message (minor 2) to an end
 * message (minor 10). It then replays them in a fixed order as rebuilt messages passed to
 * ProductForm.Mff3DecodeMff. During that replay it numbers each settings, table, plot, grid, notes
 * and ball entry with a letter plus a counter (S1, T1, P1, G1, N1, B1). It also records cVarTab
 * maps from each variable to its custom type and selection. Later transfer messages use those maps
 * in both directions: incoming data addressed by custom type is rewritten to a variable, and
 * SendFormatMff2 rewrites outgoing variable-addressed edits back to custom types. All lists, maps
 * and counters are shared instance state, and only Mff2Start resets them.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ZendaTia
{
    public class MffTwo
    {
        /// <summary>
        /// Every rebuilt or passed-through message goes to this form's Mff3DecodeMff.
        /// </summary>
        private ProductForm ParentProduct;

        /// <summary>
        /// Raw layout messages collected since the last start message. It stays null until the
        /// first one arrives, so layout messages that come earlier are dropped.
        /// </summary>
        private List<String> Mff2GuiList;
        /// <summary>
        /// LiveUnit flag of the end message, kept so every replay step can forward it without
        /// taking it as a parameter.
        /// </summary>
        private bool Mff2LiveUnit;
        /// <summary>
        /// Monitor numbers assigned by ReportMinor10 and later joined by ReportMinor03.
        /// </summary>
        private List<int> Mff2MonSelList;
        /// <summary>
        /// Settings lines from ReportMinor11, grouped per custom type by ReportMinor06. The table,
        /// plot, grid and ball lists below likewise hold messages built early in the replay and
        /// sent by a later step.
        /// </summary>
        private List<String> Mff2SettingsList;
        private List<String> Mff2TableList;
        private List<String> Mff2PlotList;
        private List<String> Mff2GridList;
        private List<String> Mff2BallList;
        /// <summary>
        /// Variable-to-tab maps read by the transfer paths. They survive after a build, so edits
        /// can be translated until the next start message; before any build they are empty and
        /// every lookup returns ''.
        /// </summary>
        private List<cVarTab> Mff2SettingsTabList = new List<cVarTab>();
        private List<cVarTab> Mff2TableTabList = new List<cVarTab>();
        private List<cVarTab> Mff2PlotTabList = new List<cVarTab>();
        private List<cVarTab> Mff2NotesTabList = new List<cVarTab>();
        private int Mff2Count;
        /// <summary>
        /// Next number for each variable letter. Each starts at 1, and Mff2Start sets it back to 1.
        /// </summary>
        private int SettingsSelect=1;
        private int TableSelect=1;
        private int PlotSelect=1;
        private int GridSelect=1;
        private int NoteSelect=1;
        private int BallSelect=1;

        public MffTwo(ProductForm MyProduct)
        {
            ParentProduct = MyProduct;
        }

        /// <summary>
        /// Entry point for incoming messages. Only those starting with 'H' are handled, and the two
        /// hex digits at index 5 choose the path. For 'HF92B0203' the pair '02' gives 2, the
        /// transfer path; 1 goes to layout buffering; 3 and 5 go straight to the parent. Any other
        /// value, including an unparsable pair that leaves 0, is ignored.
        /// </summary>
        public void Mff2DecodeMff(String Buff, Boolean LiveUnit)
        {
            // Messages shorter than seven characters are dropped, since they cannot hold the
            // two-character read at index 5.
            if (Buff.Length < 7) { return; }
            if (Buff[0] == 'H') 
            {
                int PduSa = 0;
                int.TryParse(Buff.Substring(5, 2), System.Globalization.NumberStyles.HexNumber, null, out PduSa);
                if (PduSa == 1)
                {
                    Mff2DecodeGui(Buff, LiveUnit);
                }
                if (PduSa == 2)
                {
                    Mff2DecodeXfer(Buff, LiveUnit);
                }
                if (PduSa == 3)
                {
                    ParentProduct.Mff3DecodeMff(Buff, LiveUnit);
                }
                if (PduSa == 5)
                {
                    ParentProduct.Mff3DecodeMff(Buff, LiveUnit);
                }
            }
        }

        /// <summary>
        /// Outgoing rewrite: the first two hex digits are a PGN and the next two a PduSa. Only PGN
        /// 2 with PduSa 3 or 9 is reformatted, so '0203;S2;...' goes through FormatXferData.
        /// Anything else, including buffers of five characters or fewer, is returned unchanged.
        /// </summary>
        public String SendFormatMff2(String Buff)
        {
            if (Buff.Length > 5)
            {
                int Pgn = 0;
                int PduSa = 0;
                int.TryParse(Buff.Substring(0, 2), System.Globalization.NumberStyles.HexNumber, null, out Pgn);
                int.TryParse(Buff.Substring(2, 2), System.Globalization.NumberStyles.HexNumber, null, out PduSa);
                if (Pgn == 2)
                {
                    switch (PduSa)
                    {
                        case 3:  //Xfer
                            Buff = FormatXferData(Buff);
                            break;
                        case 9:  //Notes
                            Buff = FormatXferData(Buff);
                            break;
                    }
                }
            }
            return Buff;
        }

        /// <summary>
        /// Turns a variable-addressed edit 'type;variable;tab,xySel;data' into one addressed by
        /// custom type, the reverse of Mff2DecodeXferData. The first letter of field 1 picks the
        /// layout; if it is not S, T, P or N the result is empty.
        /// </summary>
        private String FormatXferData(String Buff)
        {
            String customType = "";
            String tabDest = "";
            String variable = "";
            String xySel = "";
            String tab = "";
            String cData = "";
            String Outgoing = "";

            String[] customArray = Buff.Split(';');
            if (customArray.Length > 0) { customType = customArray[0]; }
            if (customArray.Length > 1) { tabDest = customArray[1]; }
            if (customArray.Length > 2) { variable = customArray[2]; }
            if (customArray.Length > 3) { cData = customArray[3]; }

            // Field 2 is split into its first item (kept as tab) and its second (kept as xySel);
            // only the T branch uses them separately.
            String[] variableArray = variable.Split(',');
            if (variableArray.Length > 0) { tab = variableArray[0]; }
            if (variableArray.Length > 1) { xySel = variableArray[1]; }
            
            // This lookup is against the maps filled during the last layout replay, so an edit
            // sent before any layout replay finds no tab.
            String inTab = GetTabFromVariable(tabDest);

            // For settings, field 2 is replaced by the stored selection: S3 stored with XSel '1'
            // and YSel '4' gives 'type;<custom type>;S,1,4;data;'.
            if (tabDest.StartsWith("S"))
            {
                variable = GetXySelFromVariable(tabDest);
                Outgoing = customType + ";" + inTab + ";S," + variable + ";" + cData + ";";
            }
            // Tables send the two items of field 2 in swapped order, so 'a,b' leaves as 'T,b,a'.
            if (tabDest.StartsWith("T"))
            {
                Outgoing = customType + ";" + inTab + ";T," + xySel + "," + tab + ";" + cData + ";";
            }
            if (tabDest.StartsWith("P"))
            {
                Outgoing = customType + ";" + inTab + ";P," + variable + ";" + cData + ";";
            }
            // Notes put the stored tab offset in front of the whole of field 2 instead of a
            // letter.
            if (tabDest.StartsWith("N"))
            {
                String notesPage = GetNotesPageFromVariable(tabDest);
                Outgoing = customType + ";" + inTab + ";" + notesPage + "," + variable + ";" + cData + ";";
            }
            return Outgoing;
        }

        /// <summary>
        /// Buffers a layout message. A minor 2 message first resets all state, so it becomes the
        /// first entry of a fresh list. A minor 10 message is added first and then triggers the
        /// replay, which is why GetMinorFirst(10) can find it.
        /// </summary>
        private void Mff2DecodeGui(String Buff, Boolean LiveUnit)
        {
            Mff2Count++;
            int MinorPgn = GetMinorPgn(Buff);
            if (MinorPgn==2) { Mff2Start(); }
            if (Mff2GuiList != null)
            {
                Mff2GuiList.Add(Buff);
                if (MinorPgn==10)
                {
                    BuildMff3FromMff2List(LiveUnit);
                }
            }
        }

        /// <summary>
        /// For transfer messages, minors 2, 4, 5 and 6 are passed through unchanged, 3 and 9 are
        /// readdressed, and any other minor is dropped.
        /// </summary>
        private void Mff2DecodeXfer(String Buff, Boolean LiveUnit)
        {
            int MinorPgn = GetMinorPgn(Buff);
            switch (MinorPgn)
            {
                case 2:
                    ParentProduct.Mff3DecodeMff(Buff, LiveUnit);
                    break;
                case 3:
                    Mff2DecodeXferData(Buff, LiveUnit);
                    break;
                case 4:
                    ParentProduct.Mff3DecodeMff(Buff, LiveUnit);
                    break;
                case 5:
                    ParentProduct.Mff3DecodeMff(Buff, LiveUnit);
                    break;
                case 6:
                    ParentProduct.Mff3DecodeMff(Buff, LiveUnit);
                    break;
                case 9:
                    Mff2DecodeNotesXfer(Buff, LiveUnit);
                    break;
            }
        }

        /// <summary>
        /// Rewrites an incoming data message 'header;custom type;X,xSel,ySel;data' so it is
        /// addressed by the variable found for that custom type. X is the layout letter that
        /// selects which map is searched.
        /// </summary>
        private void Mff2DecodeXferData(String Buff, Boolean LiveUnit)
        {
            String cDest = "";
            String tabSel = "";
            String var = "";
            String xSel = "";
            String ySel = "";
            String cData = "";
            String[] cArray = Buff.Split(';');
            if (cArray.Length > 1) { cDest = cArray[1]; }
            if (cArray.Length > 2) { tabSel = cArray[2]; }
            if (cArray.Length > 3) { cData = cArray[3]; }
            String[] tsArray = tabSel.Split(',');
            if (tsArray.Length > 1) { xSel = tsArray[1]; }
            if (tsArray.Length > 2) { ySel = tsArray[2]; }
            var = Mff2GetDataVariable(cDest, tabSel);
            // Settings keep an empty selection field because the variable already names the tab.
            if (var.StartsWith("S"))
            {
                cData = "HF92B0203;" + var + ";;" + cData + ";";
            }
            // Tables and plots send ySel then xSel: a T match with field 2 'T,3,5' gives
            // 'HF92B0203;T2;5,3;data;'.
            if (var.StartsWith("T"))
            {
                cData = "HF92B0203;" + var + ";" + ySel + "," + xSel + ";" + cData + ";";
            }
            if (var.StartsWith("P"))
            {
                cData = "HF92B0203;" + var + ";" + ySel + "," + xSel + ";" + cData + ";";
            }
            ParentProduct.Mff3DecodeMff(cData, LiveUnit);
        }

        /// <summary>
        /// Notes data is forwarded only when the custom type maps to a notes variable; otherwise it
        /// is dropped. The two items after the first in field 2 go out in the order received, so
        /// 'x,3,4' gives '3,4'.
        /// </summary>
        private void Mff2DecodeNotesXfer(String Buff, Boolean LiveUnit)
        {
            String cDest = "";
            String notesSel = "";
            String ySel = "";
            String xSel = "";
            String cData = "";
            String[] cArray = Buff.Split(';');
            if (cArray.Length > 1) { cDest = cArray[1]; }
            if (cArray.Length > 2) { notesSel = cArray[2]; }
            if (cArray.Length > 3) { cData = cArray[3]; }
            String[] tsArray = notesSel.Split(',');
            if (tsArray.Length > 1) { ySel = tsArray[1]; }
            if (tsArray.Length > 2) { xSel = tsArray[2]; }
            String var = Mff2GetNotesVariable(cDest);
            if (var.StartsWith("N"))
            {
                String Buff3 = "HF92B0209;" + var + ";" + ySel + "," + xSel + ";" + cData + ";00";
                ParentProduct.Mff3DecodeMff(Buff3, LiveUnit);
            }
        }

        /// <summary>
        /// The first notes entry whose custom type equals strTab wins; the result is '' when none
        /// does.
        /// </summary>
        private String Mff2GetNotesVariable(String strTab)
        {
            foreach (cVarTab valid in Mff2NotesTabList)
            {
                if (strTab.Equals(valid.strTab))  { return valid.strVar; }
            }
            return "";
        }
        
        /// <summary>
        /// Maps a custom type to a variable. Settings also need the tab index, the third item of
        /// the selection compared with the stored YSel, because one custom type can own several
        /// settings tabs. Tables and plots return the first entry for the custom type. The result
        /// is '' when nothing matches or the letter is unknown.
        /// </summary>
        private String Mff2GetDataVariable(String strTab, String strVarXySel)
        {
            string strYSel = "";
            string[] arrVarXySel = strVarXySel.Split(',');
            if (arrVarXySel.Length > 2) { strYSel = arrVarXySel[2]; }
            if (strVarXySel.StartsWith("S"))
            {
                foreach (cVarTab valid in Mff2SettingsTabList)
                {
                    if (strTab.Equals(valid.strTab) && strYSel.Equals(valid.strYSel)) { return valid.strVar; }
                }
            }
            if (strVarXySel.StartsWith("T"))
            {
                foreach (cVarTab valid in Mff2TableTabList)
                {
                    if (strTab.Equals(valid.strTab)) { return valid.strVar; }
                }
            }
            if (strVarXySel.StartsWith("P"))
            {
                foreach (cVarTab valid in Mff2PlotTabList)
                {
                    if (strTab.Equals(valid.strTab)) { return valid.strVar; }
                }
            }
            return "";
        }

        /// <summary>
        /// Reverse lookup from a variable to its custom type. Only the map named by the first
        /// letter is searched, and the result is '' when the variable is absent.
        /// </summary>
        private String GetTabFromVariable(String strVar)
        {
            if (strVar.StartsWith("S"))
            {
                foreach (cVarTab valid in Mff2SettingsTabList)
                {
                    if (strVar.Equals(valid.strVar)) { return valid.strTab; }
                }
            }
            if (strVar.StartsWith("T"))
            {
                foreach (cVarTab valid in Mff2TableTabList)
                {
                    if (strVar.Equals(valid.strVar)) { return valid.strTab; }
                }
            }
            if (strVar.StartsWith("P"))
            {
                foreach (cVarTab valid in Mff2PlotTabList)
                {
                    if (strVar.Equals(valid.strVar)) { return valid.strTab; }
                }
            }
            if (strVar.StartsWith("N"))
            {
                foreach (cVarTab valid in Mff2NotesTabList)
                {
                    if (strVar.Equals(valid.strVar)) { return valid.strTab; }
                }
            }
            return "";
        }

        /// <summary>
        /// Returns 'XSel,YSel' of a settings variable, such as '1,4'. The loop does not stop at a
        /// match, so the last equal entry wins; the result is '' when none matches.
        /// </summary>
        private String GetXySelFromVariable(String strVar)
        {
            String xySel = "";
            if (strVar.StartsWith("S"))
            {
                foreach (cVarTab valid in Mff2SettingsTabList)
                {
                    if (strVar.Equals(valid.strVar))
                    {
                        xySel = valid.strXSel + "," + valid.strYSel;
                    }
                }
            }
            return xySel;
        }

        /// <summary>
        /// Returns the tab offset that ReportMinor0C stored as XSel for a notes variable, or ''
        /// when none matches.
        /// </summary>
        private String GetNotesPageFromVariable(String strVar)
        {
            String xySel = "";
            if (strVar.StartsWith("N"))
            {
                foreach (cVarTab valid in Mff2NotesTabList)
                {
                    if (strVar.Equals(valid.strVar))
                    {
                        xySel = valid.strXSel;
                    }
                }
            }
            return xySel;
        }
        
        /// <summary>
        /// Replays the buffered layout in a required order. ReportMinor10 fills the monitor list
        /// before ReportMinor03, and ReportMinor11 fills the settings list before ReportMinor06.
        /// ReportMinor12 and ReportMinor13 fill the table, grid and plot lists before
        /// ReportMinor07, ReportMinor14 and ReportMinor08. Every step that creates ball variables
        /// runs before ReportMinor15, the setup message goes first and the end message last.
        /// </summary>
        private void BuildMff3FromMff2List(Boolean LiveUnit)
        {
            // Counters and lists are reset only by Mff2Start. A second end message without a new
            // start therefore continues numbering from the last replay and adds to the existing
            // lists.
            Mff2LiveUnit = LiveUnit;
            ReportMinor02();
            ReportMinor04();
            ReportMinor0E();
            ReportMinor10();
            ReportMinor0D();
            ReportMinor11();
            ReportMinor12();
            ReportMinor13();
            ReportMinor14();
            ReportMinor0B();
            ReportMinor09();
            ReportMinor05();
            ReportMinor03();
            ReportMinor06();
            ReportMinor07();
            ReportMinor08();
            ReportMinor0C();
            ReportMinor15();
            ReportMinor0A();
        }

        /// <summary>
        /// Resets every counter to 1 and replaces every list and map with an empty one, discarding
        /// the maps the transfer paths used.
        /// </summary>
        private void Mff2Start()
        {
            SettingsSelect = 1;
            TableSelect = 1;
            PlotSelect = 1;
            GridSelect = 1;
            NoteSelect = 1;
            BallSelect = 1;
            Mff2GuiList = new List<String>();
            Mff2MonSelList = new List<int>();
            Mff2SettingsList = new List<string>();
            Mff2TableList = new List<string>();
            Mff2PlotList = new List<string>();
            Mff2GridList = new List<string>();
            Mff2BallList = new List<string>();
            Mff2SettingsTabList = new List<cVarTab>();
            Mff2TableTabList = new List<cVarTab>();
            Mff2PlotTabList = new List<cVarTab>();
            Mff2NotesTabList = new List<cVarTab>();
        }

        //Start Monitor

        private void ReportMinor02()
        {
            // This is the first buffered minor 2 message, which Mff2DecodeGui guarantees is the
            // start message itself.
            String Mff3Buff = GetMinorFirst(2);  //setup data
            ParentProduct.Mff3DecodeMff(Mff3Buff, Mff2LiveUnit);
        }

        private void ReportMinor04()
        {
            // Minor 4 messages, and minor 14 messages in the next step, are forwarded unchanged in
            // arrival order.
            List<String> MyList = GetMinorList(4);  //labels, boxes
            foreach (String Buff in MyList)
            {
                ParentProduct.Mff3DecodeMff(Buff, Mff2LiveUnit);
            }
        }

        private void ReportMinor0E()
        {
            List<String> MyList = GetMinorList(14);  //blackbox
            foreach (String Buff in MyList)
            {
                ParentProduct.Mff3DecodeMff(Buff, Mff2LiveUnit);
            }
        }

        /// <summary>
        /// Turns each minor 3 message into one monitor message per column,row pair. Field 1 such as
        /// 'M4' sets the first number. With field 2 '1,2,3,4' it sends 'HF92B0110;M4;1,2;;;00' and
        /// 'HF92B0110;M5;3,4;;;00' and records 4 and 5.
        /// </summary>
        private void ReportMinor10()
        {
            int Count = 1;
            List<String> MyList = GetMinorList(3);  //data
            foreach (String OrgBuff in MyList)
            {
                String Buff2 = "";
                String[] OrgSplit = OrgBuff.Split(';');
                if (OrgSplit.Length>1) { Buff2 = OrgSplit[1]; }           //tab selection
                // When field 1 is shorter than two characters, the number carries on from the
                // previous message; a non-numeric suffix makes TryParse set it to 0.
                if (Buff2.Length>1) { int.TryParse(Buff2.Substring(1), out Count); }  //tab selection
                String Buff3 = "";
                if (OrgSplit.Length>2) { Buff3 = OrgSplit[2]; }           //tab list
                String[] SplitComma = Buff3.Split(',');
                String Mff3Buff = "";
                int Max = SplitComma.Length;
                // Max / 2 drops a trailing unpaired item.
                for (int i = 0; i < Max / 2; i++)
                {
                    String Col = SplitComma[2 * i];      //col
                    String Row = SplitComma[2 * i + 1];  //row
                    Mff3Buff = "HF92B0110;M" + Count.ToString() + ";" + Col + "," + Row + ";;;00";  //col, row
                    ParentProduct.Mff3DecodeMff(Mff3Buff, Mff2LiveUnit);
                    if (Mff2MonSelList!=null) { Mff2MonSelList.Add(Count); }
                    Count++;
                }
            }
        }

        /// <summary>
        /// Joins the recorded numbers into one selection message: 4 and 5 give
        /// 'HF92B0103;M4,M5;00'. With no numbers recorded, the list part is empty.
        /// </summary>
        private void ReportMinor03()
        {
            if (Mff2MonSelList != null)
            {
                String Mff3List = "HF92B0103;";  //monitor select
                int InitialLength = Mff3List.Length;
                foreach (int num in Mff2MonSelList)
                {
                    // Comparing with the header length puts a comma before every number except the
                    // first.
                    if (Mff3List.Length > InitialLength) { Mff3List += ","; }
                    Mff3List += "M" + num.ToString();
                }
                Mff3List += ";00";
                ParentProduct.Mff3DecodeMff(Mff3List, Mff2LiveUnit);
            }
        }

        //Start Chart

        private void ReportMinor0D()
        {
            // Each minor 13 message is cut down to fields 1 and 5, giving 'HF92B010D;<field
            // 1>;<field 5>;00'; a missing field becomes empty.
            List<String> MyList = GetMinorList(13);
            foreach (String OrgBuff in MyList)
            {
                String CustomType = "";
                String CriticalData = "";
                String[] CustomTypeArray = OrgBuff.Split(';');
                if (CustomTypeArray.Length > 1) { CustomType = CustomTypeArray[1]; }
                if (CustomTypeArray.Length > 5) { CriticalData = CustomTypeArray[5]; }
                String Mff3Buff = "HF92B010D;" + CustomType + ";" + CriticalData + ";00";
                ParentProduct.Mff3DecodeMff(Mff3Buff, Mff2LiveUnit);
            }
        }

        /// <summary>
        /// Builds settings tabs from minor 6 messages after wildcard expansion. Each pair of field
        /// 3 (tab id, tab name) gets its own S variable and a 0x11 message sent at once. It also
        /// gets a settings line for ReportMinor06 and a map entry holding the custom type, '1' and
        /// the tab index. Field 2 gives the first tab index, counted up per pair: '2' with three
        /// pairs gives 2, 3 and 4.
        /// </summary>
        private void ReportMinor11()
        {
            int TabSel = 0;
            List<String> MyList = GetMinorList(6);  //settings tabs
            foreach (String OrgBuff in MyList)
            {
                List<String> ExpandList = Mff2ExpandTabs(OrgBuff);
                foreach (String Buff in ExpandList)
                {
                    //HF92B0106;Selected Page;Tab Ticks;Tab List;00
                    String CustomType = "";
                    String Buff2 = "";
                    String Buff3 = "";
                    String Buff4 = "";
                    String Buff5 = "";
                    String Buff6 = "";
                    String CustomType2 = "";
                    String[] OrgSplit = Buff.Split(';');
                    if (OrgSplit.Length > 1) { CustomType = OrgSplit[1]; }        //selected page
                    if (OrgSplit.Length > 2) { Buff2 = OrgSplit[2]; }             //tab ticks
                    if (OrgSplit.Length > 3) { Buff3 = OrgSplit[3]; }             //tab list
                    // One ball variable is created per expanded message whenever field 4 is
                    // present, and all the tabs of that message share it.
                    if (OrgSplit.Length > 4) { Buff4 = Mff2BallVariable(OrgSplit[4]); }  //ball
                    if (OrgSplit.Length > 5) { Buff5 = OrgSplit[5]; }             //edit select
                    if (OrgSplit.Length > 6) { Buff6 = OrgSplit[6]; }             //edit control
                    if (OrgSplit.Length > 7) { CustomType2 = OrgSplit[7]; }       //custom type 2
                    // TabSel becomes 0 when field 2 is not a number.
                    int.TryParse(Buff2, out TabSel);
                    String[] SplitComma = Buff3.Split(',');
                    int Max = SplitComma.Length;
                    for (int i = 0; i < Max / 2; i++)
                    {
                        String Buff7 = SplitComma[2 * i];     //tab id
                        String Buff8 = SplitComma[2 * i + 1]; //tab name
                        String Buff9 = "S" + SettingsSelect.ToString();  //settings variable
                        String Buff10 = "HF92B0111;" + Buff9 + ";" + Buff7 + ";" + Buff8 + ";" + Buff5 + ";;"; //valid variable, valid tab id, valid tab name, active edit, active control
                        ParentProduct.Mff3DecodeMff(Buff10, Mff2LiveUnit);
                        // Settings line layout is custom type;tab index;variable;ball;edit
                        // select;edit control;custom type 2. ReportMinor06 groups these lines by
                        // their first field.
                        Buff10 = CustomType + ";" + TabSel.ToString() + ";" + Buff9 + ";" + Buff4 + ";" + Buff5 + ";" + Buff6 + ";" + CustomType2;  //custom type; tab selection
                        if (Mff2SettingsList != null) { Mff2SettingsList.Add(Buff10); }
                        if (Mff2SettingsTabList != null) { Mff2SettingsTabList.Add(new cVarTab(Buff9, CustomType, "1", TabSel.ToString())); }
                        TabSel++;
                        SettingsSelect++;
                    }
                }
            }
        }

        private void ReportMinor06()
        {
            if (Mff2SettingsList != null)
            {
                List<String> MyList = new List<string>();
                foreach (String Buff in Mff2SettingsList)
                {
                    String Variable = "";
                    String[] OrgArray = Buff.Split(';');
                    if (OrgArray.Length>0) { Variable = OrgArray[0]; }
                    if (!ContainsItem(MyList, Variable)) {  MyList.Add(Variable); }
                }
                foreach (String Var in MyList)
                {
                    List<String> OrgList = new List<string>();
                    foreach (String Buff in Mff2SettingsList)
                    {
                        String[] OrgArray = Buff.Split(';');
                        if (OrgArray.Length>0 && Var==OrgArray[0])
                        {
                            OrgList.Add(Buff);
                        }
                    }
                    String Buff2 = "";  //tab list
                    String Buff3 = "";  //ball
                    String Buff4 = "";  //edit select
                    foreach (String Buff in OrgList)
                    {
                        String[] OrgArray = Buff.Split(';');
                        if (OrgArray.Length > 2) 
                        {
                            if (Buff2.Length>0) { Buff2 += ","; }
                            Buff2 += OrgArray[2]; 
                        }
                        if (OrgArray.Length > 3) { Buff3 = OrgArray[3]; }
                        if (OrgArray.Length > 4) { Buff4 = OrgArray[4]; }
                    }
                    // A group whose lines all lack field 2 sends nothing.
                    if (Buff2.Length>0)
                    {
                        String Buff5 = "HF92B0106;" + Var + ";1;" + Buff2 + ";" + Buff3 + ";" + Buff4 + ";H1;00";
                        ParentProduct.Mff3DecodeMff(Buff5, Mff2LiveUnit);
                    }
                }
            }
        }

        /// <summary>
        /// Each expanded minor 7 message gets one T variable. A 0x12 message carrying field 2 is
        /// sent at once, while the minor 7 message with custom type, variable and ball variable
        /// waits for ReportMinor07. The map entry stores '1' for both selections.
        /// </summary>
        private void ReportMinor12()
        {
            List<String> MyList = GetMinorList(7);  //table tabs
            foreach (String OrgBuff in MyList)
            {
                List<String> ExpandList = Mff2ExpandTabs(OrgBuff);
                foreach (String Buff in ExpandList)
                {
                    //HF92B0107;Selected Page;Tab Ticks;Tab List;Overall Data
                    String CustomType = "";
                    String Buff2 = "";
                    String Buff3 = "";
                    String[] OrgArray = Buff.Split(';');
                    if (OrgArray.Length > 1) { CustomType = OrgArray[1]; }  
                    if (OrgArray.Length > 2) { Buff2 = OrgArray[2]; }
                    if (OrgArray.Length > 3) { Buff3 = Mff2BallVariable(OrgArray[3]); }
                    String Buff5 = "T" + TableSelect.ToString();
                    String Buff6 = "HF92B0112;" + Buff5 + ";" + Buff2 + ";;H1;00";
                    ParentProduct.Mff3DecodeMff(Buff6, Mff2LiveUnit);
                    Buff6 = "HF92B0107;" + CustomType + ";" + Buff5 + ";" + Buff3 + ";;;00";
                    if (Mff2TableList != null) { Mff2TableList.Add(Buff6); }
                    if (Mff2TableTabList != null) { Mff2TableTabList.Add(new cVarTab(Buff5, CustomType, "1", "1")); }
                    TableSelect++;
                }
            }
        }

        /// <summary>
        /// Sends the table messages stored by ReportMinor12, in the order they were built.
        /// </summary>
        private void ReportMinor07()
        {
            if (Mff2TableList != null)
            {
                foreach (String Buff in Mff2TableList)
                {
                    ParentProduct.Mff3DecodeMff(Buff, Mff2LiveUnit);
                }
            }
        }

        /// <summary>
        /// Each expanded minor 8 message gets a G and a P variable with the same number, because
        /// both counters are reset and advanced together. Items 2 and 3 of field 3 go into the 0x13
        /// message sent now. Items 0, 1, 4 and 5 go into the stored minor 8 message, so
        /// 'a,b,c,d,e,f' gives 'c,d' and 'a,b,e,f'. With fewer than four or six items, those parts
        /// stay empty.
        /// </summary>
        private void ReportMinor13()
        {
            List<String> MyList = GetMinorList(8);  //graph tabs
            foreach (String OrgBuff in MyList)
            {
                List<String> ExpandList = Mff2ExpandTabs(OrgBuff);
                foreach (String Buff in ExpandList)
                {
                    //HF92B0108;Selected Page;Tab Ticks;Tab List;Overall Data
                    String CustomType = "";
                    String Buff2 = "";
                    String Buff3 = "";
                    String Buff4 = "";
                    String Buff5 = "";
                    String Buff6 = "";
                    String[] OrgArray = Buff.Split(';');
                    if (OrgArray.Length > 1) { CustomType = OrgArray[1]; }
                    if (OrgArray.Length > 2) { Buff2 = OrgArray[2]; }
                    if (OrgArray.Length > 3) { Buff3 = OrgArray[3]; }
                    if (OrgArray.Length > 4) { Buff4 = OrgArray[4]; }
                    if (OrgArray.Length > 5) { Buff6 = Mff2BallVariable(OrgArray[5]); }
                    String[] SplitComma = Buff3.Split(',');
                    String Buff7 = "G" + GridSelect.ToString();
                    // Field 4 goes into a 0x14 message held for ReportMinor14.
                    String Buff8 = "HF92B0114;" + Buff7 + ";" + Buff4 + ";00";
                    if (Mff2GridList != null) { Mff2GridList.Add(Buff8); }
                    String Buff9 = "P" + PlotSelect.ToString();
                    if (SplitComma.Length > 3) { Buff5 = SplitComma[2] + "," + SplitComma[3]; }
                    Buff8 = "HF92B0113;" + Buff9 + ",1;" + Buff2 + ";" + Buff5 + ";;H1;00";
                    ParentProduct.Mff3DecodeMff(Buff8, Mff2LiveUnit);
                    Buff5 = "";
                    if (SplitComma.Length > 5) { Buff5 = SplitComma[0] + "," + SplitComma[1] + "," + SplitComma[4] + "," + SplitComma[5]; }
                    Buff8 = "HF92B0108;" + CustomType + ";" + Buff9 + ";" + Buff5 + ";" + Buff7 + ";" + Buff6 + ";;;00";
                    if (Mff2PlotList!=null) { Mff2PlotList.Add(Buff8); }
                    if (Mff2PlotTabList != null) { Mff2PlotTabList.Add(new cVarTab(Buff9, CustomType, "1", "1")); }
                    PlotSelect++;
                    GridSelect++;
                }
            }
        }

        /// <summary>
        /// Runs right after ReportMinor13, before ReportMinor08 sends the plot messages that name
        /// the same G variables.
        /// </summary>
        private void ReportMinor14()
        {
            if (Mff2PlotList!=null)
            {
                foreach (String Buff in Mff2GridList)
                {
                    ParentProduct.Mff3DecodeMff(Buff, Mff2LiveUnit);
                }
            }
        }

        private void ReportMinor08()
        {
            if (Mff2PlotList!=null)
            {
                foreach (String Buff in Mff2PlotList)
                {
                    ParentProduct.Mff3DecodeMff(Buff, Mff2LiveUnit);
                }
            }
        }

        //Start Notes

        private void ReportMinor0C()
        {
            // Each expanded minor 12 message gets one N variable. Field 2 is 'offset,value': the
            // value follows the variable in the 0x0C message, and the offset is stored twice in
            // the map, where GetNotesPageFromVariable reads it back. The parsed values are
            // declared per original message, so an expanded copy without field 2 reuses the
            // previous copy's values.
            List<String> MyList = GetMinorList(12);
            foreach (String OrgBuff in MyList)
            {
                String CustomType = "";
                String Buff2 = "";
                String TabsOffset = "";
                String Buff4 = "";
                String Buff5 = "";
                List<String> ExpandList = Mff2ExpandTabs(OrgBuff);
                foreach (String Buff in ExpandList)
                {
                    String[] OrgArray = Buff.Split(';');
                    if (OrgArray.Length > 1) { CustomType = OrgArray[1]; }  
                    if (OrgArray.Length > 2)
                    {
                        Buff2 = OrgArray[2];
                        String[] Split2 = Buff2.Split(',');
                        if (Split2.Length > 0) { TabsOffset = Split2[0]; }
                        if (Split2.Length > 1) { Buff4 = Split2[1]; }
                    }
                    if (OrgArray.Length > 3) { Buff5 = Mff2BallVariable(OrgArray[3]); }
                    String Buff6 = "N" + NoteSelect.ToString();
                    String Buff7 = "HF92B010C;" + CustomType + ";" + Buff6 + "," + Buff4 + ";" + Buff5 + ";00";
                    ParentProduct.Mff3DecodeMff(Buff7, Mff2LiveUnit);
                    if (Mff2NotesTabList != null) { Mff2NotesTabList.Add(new cVarTab(Buff6, CustomType, TabsOffset, TabsOffset)); }
                    NoteSelect++;
                }
            }
        }

        /// <summary>
        /// Allocates the next B variable for 'shape,where' ball data and queues its 0x15 message
        /// for ReportMinor15. Callers keep only the returned name, such as 'B3'.
        /// </summary>
        private String Mff2BallVariable(String strBallData)
        {
            String ReportShape = "";  //report shape
            String ReportWhere = "";  //report where
            String[] ReportArray = strBallData.Split(',');
            if (ReportArray.Length > 0) { ReportShape = ReportArray[0]; }
            if (ReportArray.Length > 1) { ReportWhere = ReportArray[1]; }
            String BallVar = "B" + BallSelect.ToString();
            String Buff = "HF92B0115;" + BallVar + ";" + ReportShape + ";" + ReportWhere + ";00";
            if (Mff2BallList!=null)  { Mff2BallList.Add(Buff); }
            BallSelect++;
            return BallVar;
        }

        private void ReportMinor0B()
        {
            // Minor 11 messages, and minor 9 messages in the next step, are forwarded unchanged.
            List<String> MyList = GetMinorList(11);  //blank page
            foreach (String Buff in MyList)
            {
                ParentProduct.Mff3DecodeMff(Buff, Mff2LiveUnit);
            }
        }

        private void ReportMinor09()
        {
            List<String> MyList = GetMinorList(9);  //notes pages
            foreach (String Buff in MyList)
            {
                ParentProduct.Mff3DecodeMff(Buff, Mff2LiveUnit);
            }
        }

        private void ReportMinor15()
        {
            if (Mff2BallList!=null)
            {
                foreach (String Buff in Mff2BallList)
                {
                    ParentProduct.Mff3DecodeMff(Buff, Mff2LiveUnit);
                }
            }
        }

        private void ReportMinor05()
        {
            // Main-tab messages go out unchanged, after the settings, table and plot steps have
            // sent theirs. GetTabCount reads these same messages during expansion.
            List<String> MyList = GetMinorList(5);  //main tabs
            foreach (String Buff in MyList)
            {
                ParentProduct.Mff3DecodeMff(Buff, Mff2LiveUnit);
            }
        }

        private void ReportMinor0A()
        {
            // The end message is sent last, after every generated message.
            String Buff = GetMinorFirst(10);  //end setup
            ParentProduct.Mff3DecodeMff(Buff, Mff2LiveUnit);
        }

        /// <summary>
        /// Returns false for an empty item without scanning; otherwise it scans the whole list for
        /// an exact match.
        /// </summary>
        private Boolean ContainsItem(List<String> strList, String strItem)
        {
            Boolean ItemFound = false;
            if (strItem.Length > 0)
            {
                foreach (String Buff in strList)
                {
                    if (Buff.Equals(strItem)) { ItemFound= true; }
                }  
            }
            return ItemFound;
        }

        /// <summary>
        /// Expands a wildcard. Only the first comma item of field 1 is checked, and a '0' there
        /// means one copy per main tab. If GetTabCount(1) returns 3, 'H...;0,2;x' becomes three
        /// messages with field 1 '1,2', '2,2' and '3,2'. Any other first item returns the message
        /// unchanged, and a count of 0 returns an empty list, so the message is skipped.
        /// </summary>
        private List<String> Mff2ExpandTabs(String strWild)
        {
            String Buff4 = "";
            List<String> NewList = new List<string>();
            String[] OrgArray = strWild.Split(';');
            if (OrgArray.Length>1) { Buff4 = OrgArray[1]; }
            String[] CommaOrgArray = Buff4.Split(',');
            int OrgPairs = CommaOrgArray.Length;
            int j = 0;
            // String.Split always yields at least one item, so this test always passes.
            if (j < OrgPairs)
            {
                String ExpandPair = CommaOrgArray[j];
                if (ExpandPair.Equals("0"))
                {
                    int Max = GetTabCount(j + 1);
                    for (int i = 0; i < Max; i++)
                    {
                        String Buff5 = ReplaceField(strWild, (i + 1).ToString(), 1, j);
                        NewList.Add(Buff5);
                    }
                }
                else
                {
                    NewList.Add(strWild);
                }
            }
            return NewList;
        }

        /// <summary>
        /// Rebuilds the message with comma item CommaField of semicolon field SemiField replaced
        /// and every separator put back. If that semicolon field is absent, the message comes back
        /// unchanged.
        /// </summary>
        private String ReplaceField(String strOriginal, String strReplace, int SemiField, int CommaField)
        {
            String Buff4 = "";
            String Buff5 = "";
            String Buff6 = "";
            String[] OrgArray = strOriginal.Split(';');
            if (OrgArray.Length > SemiField) { Buff4 = OrgArray[SemiField]; }
            String[] CommaOrgArray = Buff4.Split(',');
            for (int j = 0; j < CommaOrgArray.Length; j++)
            {
                String Buff7 = CommaOrgArray[j];
                if (j == CommaField) { Buff7 = strReplace; }
                if (j > 0) { Buff5 += ","; }
                Buff5 += Buff7;
            }
            for (int j = 0; j < OrgArray.Length; j++)
            {
                String Buff7 = OrgArray[j];
                if (j == SemiField) { Buff7 = Buff5; }
                if (j > 0) { Buff6 += ";"; }
                Buff6 += Buff7;
            }
            return Buff6;
        }

        /// <summary>
        /// Counts tabs at one level. It takes the first minor 5 message whose field 1 has TabLevel
        /// comma items, so level 1 means no comma. It passes that message's field 2 to
        /// ProductForm.ExpandAll and counts the comma items of the result. It returns 0 when no
        /// main-tab message has that many items.
        /// </summary>
        private int GetTabCount(int TabLevel)
        {
            String Buff2 = "";
            String Buff3 = "";
            List<String> MyList = GetMinorList(5);  //main tabs
            foreach (String OrgBuff in MyList)
            {
                String[] SplitPage = OrgBuff.Split(';');
                if (SplitPage.Length>1) { Buff2 = SplitPage[1]; }  //selected page
                if (SplitPage.Length>2) { Buff3 = SplitPage[2]; }  //tab ticks
                String[] SplitComma = Buff2.Split(',');
                int Levels = SplitComma.Length;
                if (TabLevel==Levels)
                {
                    String MyFillTabs = ParentProduct.ExpandAll(Buff3);
                    String[] SplitFill = MyFillTabs.Split(',');
                    return SplitFill.Length;
                }
            }
            return 0;
        }

        /// <summary>
        /// Returns the first buffered message with the given minor, or '' when there is none. Like
        /// GetMinorList, it needs Mff2Start to have created the list.
        /// </summary>
        private String GetMinorFirst(int MinorPgn)
        {
            foreach (String Buff in Mff2GuiList)
            {
                if (MinorPgn== GetMinorPgn(Buff)) { return Buff; }
            }
            return "";
        }

        /// <summary>
        /// Returns all buffered messages with the given minor in arrival order, or an empty list
        /// when there are none.
        /// </summary>
        private List<String> GetMinorList(int MinorPgn)
        {
            List<String> MyList = new List<string >();
            foreach (String Buff in Mff2GuiList)
            {
                if (MinorPgn == GetMinorPgn(Buff)) { MyList.Add(Buff); }
            }
            return MyList;
        }

        /// <summary>
        /// The minor number is the two hex digits at index 7: 'HF92B010D' gives '0D', which is 13.
        /// An unparsable pair gives 0, and a message shorter than nine characters makes Substring
        /// throw.
        /// </summary>
        private int GetMinorPgn(String Buff)
        {
            int MinorPgn = 0;
            int.TryParse(Buff.Substring(7, 2), System.Globalization.NumberStyles.HexNumber, null, out MinorPgn);
            return MinorPgn;
        }

    }

    /// <summary>
    /// Links a generated variable to the custom type that owns it and to two selection strings.
    /// Settings store '1' and their tab index, tables and plots store '1' and '1', and notes store
    /// their tab offset twice.
    /// </summary>
    public class cVarTab
    {
        public String strVar = "";
        public String strTab = "";
        public String strXSel = "";
        public String strYSel = "";
        public cVarTab(String MyVar, String MyTab, String MyXSel, String MyYSel)
        {
            strVar = MyVar;
            strTab = MyTab;
            strXSel = MyXSel;
            strYSel = MyYSel;
        }
    }
}
