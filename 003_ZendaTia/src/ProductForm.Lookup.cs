/*
 * Appends file-property records and an MFF text dump to log files, remembers the last file
 * properties in an ini file, and launches a review program on recorded logs. Received or
 * played-back lines pass through DecodePgn, which picks a decoder from the version found in the ID
 * message; RawMffVersion is kept between calls, so one ID line steers every later line. GUI
 * records build nested tab rows, and each new tab control and page is recorded in TabControlList
 * and TabPageList with a 1-based position string such as "2,1". MainSelectedTab and SelectTab
 * later read and set the selection through those strings. Comma-list helpers expand bracket ranges
 * and text-variable references, and the Find methods look variables up by Id.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.IO.Ports;
using System.Drawing.Drawing2D;
using ZendaTia;
using System.Management;
using Microsoft.Win32;

namespace ZendaTia

{
    public partial class ProductForm : WMTouchForm
    {
        //
        // START IXMETOR REVIEW
        private void StartIxmetorReview(string launch_string)
        {
            // An empty launch string does nothing. Otherwise it becomes the command line of the
            // review program, and main_hub's flag chooses which of the two programs to start.
            if (launch_string != "")
            {
                System.Diagnostics.Process procIxmetorReview = new System.Diagnostics.Process();
                procIxmetorReview.StartInfo.Arguments = launch_string;

                if (main_hub.MELRIRIX_application)
                {
                    // The path goes from the startup folder up one level to a sibling install
                    // folder, so it depends on how the two programs sit on disk.
                    procIxmetorReview.StartInfo.FileName = Application.StartupPath + @"\..\ACCEL ReView\MELRIRIX_ReView.exe";
                    try
                    {
                        // Start throws when the file is missing or cannot run. The catch turns
                        // that into a message box, so the caller never sees an exception.
                        procIxmetorReview.Start();
                    }
                    catch
                    {
                        MessageBox.Show("Error Starting MELRIRIX ReView. Please make sure MELRIRIX ReView is installed.", 
                            "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                else
                {
                    procIxmetorReview.StartInfo.FileName = Application.StartupPath + @"\..\IXMETOR ReView\IXMETOR_ReView.exe";
                    try
                    {
                        procIxmetorReview.Start();
                    }
                    catch (Exception ex)
                    {
                        // Only this branch also writes the exception to the console before showing
                        // the message.
                        Console.WriteLine(ex);
                        MessageBox.Show("Error Starting IXMETOR ReView. Please make sure IXMETOR ReView is installed.", 
                            "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
        }

        private void StoreFileProperties()
        {
            try
            {
                // Opens the file that xfer_file_fs names and moves to its end, so the record is
                // appended after whatever is already written.
                FileStream FilePropfs = File.Open(xfer_file_fs.Name, FileMode.Open);

                FilePropfs.Position = FilePropfs.Length;

                // Each char is written as one byte, its low eight bits. The record is therefore
                // single-byte text and has no encoding preamble.
                string data_string = xfer_file_prop.GetDateTime().Replace(',', ';');
                foreach (char datum in data_string)
                    FilePropfs.WriteByte((byte)datum);

                // Eleven fields are separated by ten commas and ended by a NUL; keep this order,
                // since readers go by position. A comma typed in a field is written as ';'.
                FilePropfs.WriteByte((byte)',');

                data_string = xfer_file_prop.GetLocationStr().Replace(',', ';');
                foreach (char datum in data_string)
                    FilePropfs.WriteByte((byte)datum);
                FilePropfs.WriteByte((byte)',');

                data_string = xfer_file_prop.GetElapsedTime60ft().Replace(',', ';');
                foreach (char datum in data_string)
                    FilePropfs.WriteByte((byte)datum);
                FilePropfs.WriteByte((byte)',');

                data_string = xfer_file_prop.GetTemp().Replace(',', ';');
                foreach (char datum in data_string)
                    FilePropfs.WriteByte((byte)datum);
                FilePropfs.WriteByte((byte)',');

                data_string = xfer_file_prop.GetHumidity().Replace(',', ';');
                foreach (char datum in data_string)
                    FilePropfs.WriteByte((byte)datum);
                FilePropfs.WriteByte((byte)',');

                data_string = xfer_file_prop.GetNotes().Replace(',', ';');
                foreach (char datum in data_string)
                    FilePropfs.WriteByte((byte)datum);
                FilePropfs.WriteByte((byte)',');

                data_string = xfer_file_prop.GetElapsedTime330ft().Replace(',', ';');
                foreach (char datum in data_string)
                    FilePropfs.WriteByte((byte)datum);
                FilePropfs.WriteByte((byte)',');

                data_string = xfer_file_prop.GetElapsedTime8mi().Replace(',', ';');
                foreach (char datum in data_string)
                    FilePropfs.WriteByte((byte)datum);
                FilePropfs.WriteByte((byte)',');

                data_string = xfer_file_prop.GetElapsedTime1000ft().Replace(',', ';');
                foreach (char datum in data_string)
                    FilePropfs.WriteByte((byte)datum);
                FilePropfs.WriteByte((byte)',');

                data_string = xfer_file_prop.GetElapsedTime4mi().Replace(',', ';');
                foreach (char datum in data_string)
                    FilePropfs.WriteByte((byte)datum);
                FilePropfs.WriteByte((byte)',');

                data_string = xfer_file_prop.GetSpeed().Replace(',', ';');
                foreach (char datum in data_string)
                    FilePropfs.WriteByte((byte)datum);

                // The NUL marks the end of the record, the same way FileAppendMff closes its own
                // trailer with a NUL.
                FilePropfs.WriteByte((byte)0);

                // The stream is closed only on this success path. A failure in any field goes to
                // main_hub.ShowCatchMsg with this method's name prefixed.
                FilePropfs.Close();

            }
            catch (Exception ex)
            {
                main_hub.ShowCatchMsg("StoreFileProperties()  " + ex.Message);
            }




        }
        private void LoadFilePropINI(ZendaTia.FilePropForm form)
      {
            // Nothing happens when the view folder is missing or holds no fileprop.ini, so the
            // form keeps the values it already had.
            String ViewFilePath = main_hub.GetViewFilePath("");

            if (Directory.Exists(ViewFilePath))
            {
                string FilePropPath = ViewFilePath + @"\fileprop.ini";

                if (File.Exists(FilePropPath))
                {
                    // The date is not stored in the ini file. It is set to today's short date
                    // before the stored fields are read.
                    form.SetDateTime(DateTime.Now.ToShortDateString());
                    try
                    {
                        using (StreamReader IniFile = File.OpenText(FilePropPath))
                        {
                            while (IniFile.EndOfStream == false)
                            {
                                string line_buff = IniFile.ReadLine();
                                // The line is split at the first '=' only, so a value may itself
                                // contain '='. A line with no '=' and no key, such as the section
                                // header, matches no branch and is skipped.
                                string[] sub_str = line_buff.Split(new char[] { '=' }, 2);
                                // Keys are matched by Contains, in this order, so the tab indent
                                // that SaveFilePropINI writes does not matter. A line that names a
                                // key but has no '=' throws, which ends the read; fields already
                                // applied stay set.
                                if (sub_str[0].Contains("Location"))
                                {
                                    form.cmbLocation.Text = sub_str[1];
                                }
                                else if (sub_str[0].Contains("ElapsedTime60ft"))
                                {
                                    form.SetElapsedTime60ft(sub_str[1]);
                                }
                                else if (sub_str[0].Contains("ElapsedTime330ft"))
                                {
                                    form.SetElapsedTime330ft(sub_str[1]);
                                }
                                else if (sub_str[0].Contains("ElapsedTime8mi"))
                                {
                                    form.SetElapsedTime8mi(sub_str[1]);
                                }
                                else if (sub_str[0].Contains("ElapsedTime1000ft"))
                                {
                                    form.SetElapsedTime1000ft(sub_str[1]);
                                }
                                else if (sub_str[0].Contains("ElapsedTime4mi"))
                                {
                                    form.SetElapsedTime4mi(sub_str[1]);
                                }
                                else if (sub_str[0].Contains("Speed"))
                                {
                                    form.SetSpeed(sub_str[1]);
                                }
                                else if (sub_str[0].Contains("Temperature"))
                                {
                                    form.SetTemp(sub_str[1]);
                                }
                                else if (sub_str[0].Contains("Humidity"))
                                {
                                    form.SetHumidity(sub_str[1]);
                                }
                                else if (sub_str[0].Contains("Notes"))
                                {
                                    // SaveFilePropINI stores newlines in the notes as tabs to keep
                                    // them on one line, and this reverses that.
                                    form.SetNotes(sub_str[1].Replace('\t', '\n'));
                                }
                                else if (sub_str[0].Contains("ApplyToAll"))
                                {
                                    // The value is text such as "True" or "False", written by
                                    // bool.ToString. Anything that does not parse gives false.
                                    form.ApplyToAll = ConvertToBoolean(sub_str[1]);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        main_hub.ShowCatchMsg("LoadFilePropINI  " + ex.Message);
                    }
                }
            }
        }
        private void SaveFilePropINI(ZendaTia.FilePropForm form)
        {
            String ViewFilePath = main_hub.GetViewFilePath("");

            if (Directory.Exists(ViewFilePath))
            {
                // StreamWriter with a path overwrites the file. Each save therefore replaces the
                // whole set of values that LoadFilePropINI reads back.
                string FilePropPath = ViewFilePath + @"\fileprop.ini";
                try
                {
                    using (StreamWriter outputFile = new StreamWriter(FilePropPath))
                    {
                        outputFile.WriteLine("[File Properties]");
                        outputFile.WriteLine("\t" + "Location=" + form.GetLocationStr());
                        outputFile.WriteLine("\t" + "ElapsedTime60ft=" + form.GetElapsedTime60ft());
                        outputFile.WriteLine("\t" + "ElapsedTime330ft=" + form.GetElapsedTime330ft());
                        outputFile.WriteLine("\t" + "ElapsedTime8mi=" + form.GetElapsedTime8mi());
                        outputFile.WriteLine("\t" + "ElapsedTime1000ft=" + form.GetElapsedTime1000ft());
                        outputFile.WriteLine("\t" + "ElapsedTime4mi=" + form.GetElapsedTime4mi());
                        outputFile.WriteLine("\t" + "Speed=" + form.GetSpeed());
                        outputFile.WriteLine("\t" + "Temperature=" + form.GetTemp());
                        outputFile.WriteLine("\t" + "Humidity=" + form.GetHumidity());
                        string notes = form.GetNotes();
                        // Notes may span several lines, but each key must stay on one line, so
                        // newlines become tabs here and turn back into newlines on load.
                        notes = notes.Replace('\n', '\t');
                        outputFile.WriteLine("\t" + "Notes=" + notes);
                        outputFile.WriteLine("\t" + "ApplyToAll=" + xfer_file_prop.ApplyToAll.ToString());
                    }
                }
                catch (Exception ex)
                {
                    main_hub.ShowCatchMsg("SaveFilePropINI  " + ex.Message);
                }

            }
        }

        private bool ConvertToBoolean(object data)
        {
            // Convert.ToBoolean on a string accepts "true" or "false" in any letter case. Other
            // text throws, and the empty catch turns that into false; a null object also gives
            // false.
            bool Data_bool = false;
            try
            {
                Data_bool = Convert.ToBoolean(data);
            }
            catch { }
            return Data_bool;
        }


        //
        // STEP 1. FIRST DUMP THE TEXT
        public void FileAppendMff(string FileName)
        {
            // An empty name returns at once and writes nothing.
            if (FileName.Length == 0)
                return;

            // This constant is written after "HF9" on every record line below.
            string checksum_mask = "2B";
            string Buff = "";

            try
            {
                using (StreamWriter file = File.AppendText(FileName))
                {
                    // AppendText adds to the end of the existing file. The leading NUL separates
                    // this dump from the bytes before it, and the GUI lines that follow are
                    // written as they are, with no prefix.
                    file.Write('\0');
                    // 1. GUI
                    foreach (string line in ProductGuiList)
                    {
                        file.WriteLine(line);
                    }

                    // Each setting gives one record line.
                    foreach (SettingVar spt_var in SettingsVarList)
                    {
                        Buff = spt_var.get_mff_data();
                        file.WriteLine("HF9" + checksum_mask + Buff);
                    }

                    foreach (AxisVar axis in AxisVarList)
                    {
                        // Axes are written four cells per record, with i stepping 1, 5, 9 and so
                        // on. An axis of 10 cells gives three lines, starting at cells 1, 5 and 9.
                        for (int i = 1; i <= axis.GetCellCnt(); i += 4)
                        {
                            Buff = axis.get_mff_data(i);
                            file.WriteLine("HF9" + checksum_mask + Buff);
                        }
                    }
                    //
                    //TABLES
                    foreach (TableVar tbl in TableVarList)
                    {
                        // print row header
                        // also print column header
                        if (false == tbl.UsesExternalAxis())
                        {
                            // Tables with their own axes first write header records:
                            // get_mff_col_header steps over the rows and get_mff_row_header over
                            // the columns, four at a time. Tables using an external axis skip
                            // both.
                            for (int i = 1; i <= tbl.GetRowCnt(); i += 4)
                            {
                                Buff = tbl.get_mff_col_header(i);
                                file.WriteLine("HF9" + checksum_mask + Buff);
                            }

                            for (int i = 1; i <= tbl.GetColCnt(); i += 4)
                            {
                                Buff = tbl.get_mff_row_header(i);
                                file.WriteLine("HF9" + checksum_mask + Buff);
                            }
                        }
                        // print table contents
                        for (int i = 1; i <= tbl.GetRowCnt(); i++)
                        {
                            // Table contents go row by row, with up to four columns per record, so
                            // a 3 x 6 table gives 3 x 2 = 6 lines.
                            for (int j = 1; j <= tbl.GetColCnt(); j += 4)
                            {
                                Buff = tbl.get_mff_data(i, j);
                                file.WriteLine("HF9" + checksum_mask + Buff);
                            }
                        }
                    }
                    // Each trace of a plot is written four points per record, starting over at
                    // point 1 for every trace.
                    foreach (PlotVar plot in PlotVarList)
                    {
                        for (int i = 1; i <= plot.GetTraceCnt(); i++)
                        {
                            for (int j = 1; j <= plot.GetPointCount(i); j += 4)
                            {
                                Buff = plot.get_mff_data(i, j);
                                file.WriteLine("HF9" + checksum_mask + Buff);
                            }
                        }
                    }
                    //
                    //NOTES
                    foreach (NotesVar notes in NotesVarList)
                    {
                        // Notes variables supply their own ready-made lines, which only get the
                        // record prefix.
                        List<string> notesList = notes.get_mff_lines();
                        foreach (string line in notesList)
                        {
                            file.WriteLine("HF9" + checksum_mask + line);
                        }
                    }

                    // 3. CLOSE FILE BUFFER
                    file.WriteLine("HF9" + checksum_mask + "0204;");

                    // The "0204;" record above closes the record stream. The trailer that follows
                    // matches the layout of StoreFileProperties: today's date, ten commas for the
                    // ten empty property fields, then a NUL.
                    string save_date = DateTime.Now.ToShortDateString();
                    file.Write('\0' + save_date + ",,,,,,,,,," + '\0');
                    //
                }//close file



            }
            catch (Exception ex)
            {
                // Any write error, including a failure to open the file, ends the dump and is
                // shown in a message box.
                MessageBox.Show("FileAppendMff() " + ex.Message);
            }
        }

        public void LogPlayBackDone()
        {
            // Each recorded file is quoted and followed by a space, so names with spaces stay
            // whole. The files "a.log" and "b.log" give "\"a.log\" \"b.log\" ".
            String launch_string = "";

            // A null or empty list builds nothing and starts no program.
            if (log_recording_list != null)
            {
                if (log_recording_list.Count > 0)
                {
                    foreach (string str_file in log_recording_list)
                    {
                        launch_string += '\"' + str_file + '\"' + ' ';
                    }
                    StartIxmetorReview(launch_string);
                }
            }
            
        }

        // Log playback: decodes the lines of LogPlayBackList up to TargetTime, from where the
        // last call stopped (TargetIndex; 0 starts again from the first line).
        public void RunToTargetTime(DateTime TargetTime)
        {
            // The loop stops at the first line whose time is after TargetTime and leaves
            // TargetIndex there. A later call with a later time resumes from that line, and lines
            // are decoded with LiveUnit false.
            while ((TargetIndex < LogPlayBackList.Count) && (LogPlayBackList[TargetIndex].BlockTime <= TargetTime))
            {
                DecodePgn(LogPlayBackList[TargetIndex].BlockData, false);
                TargetIndex++;
            }
        }
        public void DaqReqFileXfer(string Buff)
        {
            // The name is cleared first, so a record that fails to parse leaves it empty rather
            // than holding the previous request's name.
            LastDaqReqFileName = "";
            // ;DaqReq
            // String tag, field1  We want Field# 2 
            //H1C00010008;DaqReq;08000000427.drq;08;080;V1.00  Dec 17 2014 10:31:48 5;#
            string[] FieldBuff = Buff.Split(new char[] { ';' });
            if (FieldBuff.Length > 1)
            {
                string data_name = FieldBuff[1];
                // Only the part before the first '.' is kept. The field "abc.drq" gives "abc", and
                // a field without a '.' leaves the name empty.
                string[] data_file = data_name.Split(new char[] { '.' });
                if (data_file.Length > 1)
                {
                    LastDaqReqFileName = data_file[0];
                }
            }
        }
        public void DecodeRcvData(string RcvData)
        {
            // Live data from the unit goes to the same decoder as playback, marked with LiveUnit
            // true.
            DecodePgn(RcvData,true);
        }

        public void DecodePgn(string Buff, bool LiveUnit)
        {
            // Trailing CR and LF are removed first, so the length test and the decoders see the
            // bare record.
            Buff = Buff.TrimEnd(new char[] { '\n', '\r' });
            // Drop out until we get "HF901xx;"
            if (Buff.Length >= 10)
            {
                // Only lines of at least 10 characters that begin with 'H' are decoded. Anything
                // else is dropped silently and does not reset LastRcvTimer.
                if (Buff[0] == 'H' )
                {
                    // Resetting LastRcvTimer records that a decodable line has just arrived.
                    LastRcvTimer = 0;
                    DetectMffVersion(Buff);
                    // RawMffVersion keeps its value between calls. Only an ID record changes it,
                    // and until then every line goes to the decoder the current value selects.
                    if (RawMffVersion == 2)
                        MffTwoConvert.Mff2DecodeMff(Buff,LiveUnit);
                    else
                        Mff3DecodeMff(Buff,LiveUnit);
                }
            }
        }
        //
        // H1C0001405;1.2.0 Apr 17 2014 15:52:43 3;#            
        // H1E0001E03;1;2,Boost;2,Freq;#           

        private void DetectMffVersion(string Buff)
        {
            // A line of exactly 10 characters passes DecodePgn's test but fails this one, so it
            // cannot change the version.
            if (Buff.Length > 10)
            {
                int MsgId = 0;
                int MsgVer = 0;

                // Characters 5-6 and 7-8 are read as hex message id and version. A header whose
                // characters 5-8 are "0102" gives id 1 and version 2, which is the ID record this
                // method looks for.
                int.TryParse(Buff.Substring(5, 2), System.Globalization.NumberStyles.HexNumber,null, out MsgId);
                int.TryParse(Buff.Substring(7, 2), System.Globalization.NumberStyles.HexNumber, null, out MsgVer);
                 if (( MsgId == 1 ) && ( MsgVer == 2))
                {
                    string MyVer = "";
                    string[] FieldBuff = Buff.Split(new char[] { ';' });
                    if (FieldBuff.Length > 2)
                    {
                        MyVer = FieldBuff[2];
                    }
                    string[] SubField = MyVer.Split(new char[] { ',' });

                    // The version is the first comma part of the third ';' field. When that field
                    // is missing or not numeric, TryParse sets RawMffVersion to 0, which selects
                    // the non-version-2 decoder.
                    Int16.TryParse(SubField[0],out RawMffVersion);
                }
            }

        }
        
        private void DecodeMffId(string Buff)
        {
            // H1C0001405;1.2.0 Apr 17 2014 15:52:43 3;#
            string[] FieldBuff = Buff.Split(new char[] { ';' });
            // The third ';' field must split on commas into at least five parts: MFF version, app
            // version, date code, part number and part description. A shorter field changes
            // nothing.
            if (FieldBuff.Length >= 3)
            {
                string[] SubField = FieldBuff[2].Split(new char[] { ',' });
                if ( SubField.Length >= 5 )
                {
                    int.TryParse(SubField[0],out MffVersion);
                    PartAppVersion = SubField[1];
                    PartAppDateCode = SubField[2];
                    product_dir.ProductPn = SubField[3];
                    product_dir.Part_Description = SubField[4];

                    // The build year only ever switches the two flags one way. A year of 2011 or
                    // earlier turns range checking off, 2014 or later turns checksums on, and the
                    // years in between leave both as they were; an unparsed date gives year 0,
                    // which turns range checking off.
                    int appyear = DecodeAppYear(PartAppDateCode);
                    if (appyear <= 2011)
                        EnableRangeChecking = false;
                    if (appyear >= 2014)
                        EnableCheckSum = true;
                }
            }
        }
        //
        // Apr 17 2014 15:52:43 
        // 01234567890123456789
        private int DecodeAppYear(string strDateTime)
        {
            // The year is taken as the token just before the first token that contains ':'. For "a
            // b 1999 t:t" the time is token 3, so token 2 gives 1999.
            int Year = 0;
            int j = 0;
            // look for time
            int TimeIdx = 0;
            string[] strList = strDateTime.Split(new char[] { ' ' });
            // The search starts at token 1, so a time in token 0 is never found. A time in token 1
            // makes TimeIdx 0, which the test below treats as no year, and the result is 0.
            for ( j = 1; j < strList.Length; j++ )
            {
                if (strList[j].Contains(":"))
                {
                    TimeIdx = j - 1;
                    break;
                }
            }
            if (TimeIdx > 0)
            {
                int.TryParse(strList[TimeIdx], out Year);
            }
            return Year;
        }

        private void BuildTabs(string Buff)
        {
            string CustQual = "";
            string strCommaText = "";
            string TabMgr = "";

            // Field 1 is the comma list of 1-based tab numbers, field 2 the tab labels and field 3
            // the enable flags. The enable flags are read only when the record has at least five
            // ';' fields, and both lists go through ExpandAll.
            string[] FieldBuff = Buff.Split(new char[] { ';' });
            if (FieldBuff.Length >= 1)
            {
                string Mgr = FieldBuff[0];

            }
            if ( FieldBuff.Length >= 2 ) 
            {
                CustQual = FieldBuff[1];

            }
            if ( FieldBuff.Length >= 3 )
            {
                strCommaText = ExpandAll(FieldBuff[2]);
               
            }
            if (FieldBuff.Length >= 5)
            {
                TabMgr = ExpandAll(FieldBuff[3]);
            }

            CustomTabControl MyTabCtl = TabCtlTop;
            // TabLine holds one number per level, up to 32 levels. Entries that do not parse stay
            // 0.
            int[] TabLine = new int[32];

            string[] TabSeq = CustQual.Split(new char[] { ',' });
            int depth = TabSeq.Length;
            for (int i = 0; i < depth; i++)
            {
                Int32.TryParse(TabSeq[i], out TabLine[i]);
            }

            // Split always returns at least one element, so depth is at least 1. The top row is
            // filled from this record only while TabCtlTop has no pages, and TabControlList is
            // cleared then, because no child controls can exist yet.
            if (depth > 0)
            {
                if (TabCtlTop.Controls.Count < 1)
                {
                    AddTabRow(TabCtlTop,strCommaText,TabMgr,"1");
                    TabControlList.Clear();
                }
                MyTabCtl = TabCtlTop;

            }
            for (int level = 1; level < depth; level++)
            {
                
                // Every entry except the last picks the page to go down through, and the last
                // entry is used only as the first tab number of the new row. A 0 entry adds child
                // rows under every page of the current control; any other number adds a child row
                // only under that page.
                int count = TabLine[level-1];
                if ( 0 == count )
                {
                    int ControlCnt = MyTabCtl.Controls.Count;
                    for (int i = 0; i < ControlCnt; i++)
                    {
                        AddTabPage(i + 1, MyTabCtl, strCommaText, TabMgr, CustQual, level);
                    }
                }
                else
                {
                    AddTabPage(count, MyTabCtl, strCommaText, TabMgr, CustQual, level);
                }
                // The walk goes down into the chosen page's child control. For "2,1" it enters
                // page 2 of the top row, and the new row there gets positions "2,1", "2,2" and so
                // on. A 0 entry gives index -1, so the walk stays on the same control.
                int index = count - 1;

                if ( ( index >= 0 ) && ( index < MyTabCtl.Controls.Count ))
                {
                    TabPage MyTabPage = (TabPage)MyTabCtl.Controls[index];
                    MyTabCtl = (CustomTabControl)MyTabPage.Controls[0];

                }
            }

        }
        private void Gui3AddMenuText(string Buff)
        {
            string CustQual = "";
            string strCommaText = "";
            // Field 1 becomes the title of the top user-level menu and field 2 the comma list of
            // level names. Missing fields stay empty.
            string[] FieldBuff = Buff.Split(new char[] { ';' });
            if (FieldBuff.Length >= 1)
            {
                string Mgr = FieldBuff[0];

            }
            if (FieldBuff.Length >= 2)
            {
                CustQual = FieldBuff[1];

            }
            if (FieldBuff.Length >= 3)
            {
                strCommaText = ExpandAll(FieldBuff[2]);
            }

            string[] strList = strCommaText.Split(new char[] { ',' });
            int i = 1;
            foreach (string strLevel in strList)
            {
                // Names are numbered from 1 in list order. Names past the tenth still go into
                // UserLevelList but show no menu item.
                EnableUserLevel(i, strLevel);
                UserLevelList.Add(new cTabUserLevel(i, strLevel));
                i++;
            }
            UserLevel_Top_MenuItem.Text = CustQual;
            UserLevel_Top_MenuItem.Visible = true;
           
        }

        private void EnableUserLevel(int MyUserLevel, string strName)
        {
            // Only levels 1 to 10 have menu items. Any other number does nothing.
            switch (MyUserLevel)
            {
                case 1:
                    UserLevel_1_MenuItem.Visible = true;
                    UserLevel_1_MenuItem.Text = strName;
                    break;

                case 2:
                    UserLevel_2_MenuItem.Visible = true;
                    UserLevel_2_MenuItem.Text = strName;
                    break;

                case 3:
                    UserLevel_3_MenuItem.Visible = true;
                    UserLevel_3_MenuItem.Text = strName;
                    break;

                case 4:
                    UserLevel_4_MenuItem.Visible = true;
                    UserLevel_4_MenuItem.Text = strName;
                    break;

                case 5:
                    UserLevel_5_MenuItem.Visible = true;
                    UserLevel_5_MenuItem.Text = strName;
                    break;

                case 6:
                    UserLevel_6_MenuItem.Visible = true;
                    UserLevel_6_MenuItem.Text = strName;
                    break;

                case 7:
                    UserLevel_7_MenuItem.Visible = true;
                    UserLevel_7_MenuItem.Text = strName;
                    break;

                case 8:
                    UserLevel_8_MenuItem.Visible = true;
                    UserLevel_8_MenuItem.Text = strName;
                    break;

                case 9:
                    UserLevel_9_MenuItem.Visible = true;
                    UserLevel_9_MenuItem.Text = strName;
                    break;

                case 10:
                    UserLevel_10_MenuItem.Visible = true;
                    UserLevel_10_MenuItem.Text = strName;
                    break;
            }
        }
        private void Gui3BuildTabUserLevels(string Buff)
        {
            string CustQual = "";
            string strCommaText = "";
            string[] FieldBuff = Buff.Split(new char[] { ';' });
            if (FieldBuff.Length >= 1)
            {
                string Mgr = FieldBuff[0];

            }
            if (FieldBuff.Length >= 2)
            {
                CustQual = FieldBuff[1];

            }
            if (FieldBuff.Length >= 3)
            {
                strCommaText = ExpandAll(FieldBuff[2]);
            }

           
            // Field 1 is the tab position of the first tab and field 2 a comma list of user
            // levels, one per tab from there on.
            string[] strList = strCommaText.Split(new char[] { ',' });
            for ( int i=0; i < strList.Length; i++)
            {
                // The i-th level belongs to the tab whose last position number is advanced by i.
                // Base "2,1" with levels "3,5" gives ("2,1", 3) and ("2,2", 5), and a level that
                // does not parse is stored as 0.
                string TabSel = FindTabPlus(CustQual, i);
                int level = 0;
                Int32.TryParse(strList[i],out level);
                TabUserLevelList.Add(new cTabUserLevel(level, TabSel));
                UserLevel_Top_MenuItem.Visible = true;
            }
        }

        private string FindTabPlus(string strTabSel,int offset)
        {
            // Every entry but the last is copied unchanged, and the last one gets the offset
            // added. "2,1" with offset 2 gives "2,3".
            string strOut = "";
            int count = 0;
            string[] strList = strTabSel.Split(new char[] { ',' });
            int Max = strList.Length - 1;
            for (int i = 0; i < Max; i++)
            {
                strOut += strList[i];
                strOut += ",";
            }
            // Split always returns at least one element, so this branch always runs. An empty or
            // non-numeric last entry counts as 0, so "" with offset 3 gives "3".
            if ( Max >= 0 )
            {
                Int32.TryParse(strList[Max], out count);

                count += offset;
                strOut += count.ToString();
            }

            return strOut;
        }

        private string CalcTabPos(string strTabSel, int level)
        {
            // Joins the first level entries, so "3,2,5" with level 2 gives "3,2". The level must
            // not be more than the number of entries.
            string strOut = "";

            string[] strList = strTabSel.Split(new char[] { ',' });
            for ( int i=0; i < level; i++)
            {
                if ( i > 0 )
                    strOut += ",";
                strOut += strList[i];
            }
            return strOut;
        }
        private void AddTabPage(int page, System.Windows.Forms.TabControl OldTabCtl, string strTextList, string strEnable,string strTabStart,int level)
        {
            // A page number beyond the control's pages returns at once, so a bad number adds
            // nothing.
            int index = page - 1;
            // avoid infinite loop
            if ( index >= OldTabCtl.Controls.Count )
                return;

            // The new child control is registered under the first level entries of the record's
            // position list, which is the path of the page that holds it.
            string TabPos = CalcTabPos(strTabStart, level);
            TabPage MyTabPage = (TabPage)OldTabCtl.Controls[page-1];
            AddTabCtl(MyTabPage,TabPos);
            OldTabCtl = (TabControl)MyTabPage.Controls[0];
            // A row is added only while the child control is empty. A later record that reaches
            // the same page leaves the existing tabs as they are.
            if (OldTabCtl.Controls.Count < 1)
            {
                CustomTabControl MyTabCtl = (CustomTabControl)MyTabPage.Controls[0];
                AddTabRow(MyTabCtl, strTextList, strEnable,strTabStart);
                
            }

        }

        private void AddTabCtl(TabPage OldTabPage,string strTabPos)
        {
            // A page gets at most one child control. When Controls[0] already exists, nothing
            // changes, and callers read that existing control as the child.
            if (OldTabPage.Controls.Count < 1)
            {

                CustomTabControl aTabControl = new CustomTabControl(this);
                aTabControl.DisplayStyle = TabStyle.Angled;
                aTabControl.DisplayStyleProvider.FocusTrack = true;
                aTabControl.Name = "TabControl";
                aTabControl.Dock = DockStyle.Fill;
                aTabControl.AutoSize = true;
                
                aTabControl.SizeMode = TabSizeMode.FillToRight;
                OldTabPage.Controls.Add(aTabControl);
                // Registering the position string lets FindTabControl, MainSelectedTab and
                // SelectTab find this control later by its path.
                TabControlList.Add(new cTabCtl(aTabControl,strTabPos));
                // All child controls share the top control's draw handler, so they are drawn the
                // same way.
                aTabControl.DrawItem +=new DrawItemEventHandler(TabCtlTop_DrawItem);
                // The page's Tag holds a cTabPageExtras, created when missing, which links the
                // page to its child control.
                if (OldTabPage.Tag == null)
                {
                    OldTabPage.Tag = new cTabPageExtras();
                }
                ((cTabPageExtras)OldTabPage.Tag).ChildTabControl = aTabControl;
            }
        }
        //
        //
        // H1C00011414;0101;23,12.0 1,+,R,6,#

        private void Gui3TwoTableMath(string Buff)
        {
            string TableVar1 = "";
            string TableVar2 = "";
            string AssignVar = "";

            // The three ';' fields after the manager name are two table variables and the variable
            // that takes the result. A missing field stays empty.
            string[] FieldBuff = Buff.Split(new char[] { ';' });
            if (FieldBuff.Length >= 1)
            {
                string Mgr = FieldBuff[0];

            }
            if (FieldBuff.Length >= 2)
            {
                TableVar1 = FieldBuff[1];

            }
            if (FieldBuff.Length >= 3)
            {
                TableVar2 = FieldBuff[2];
            }
            if (FieldBuff.Length >= 4)
            {
                AssignVar = FieldBuff[3];
            }
            // A null list skips the record without error.
            if (TwoTableMathList != null)
            {
                TwoTableMathList.Add(new cTwoTableMath(TableVar1, TableVar2, AssignVar));
            }
        }

        public string ExpandBracket(string strIn)
        {
            string strOut = "";
            // Each comma item goes through ExpandNames, so every bracket range becomes its
            // comma-separated names.
            string[] strList = strIn.Split(new char[] { ',' });
            for (int i = 0; i < strList.Length; i++)
            {
                if (i > 0)
                    strOut += ",";
                strOut += ExpandNames(strList[i]);
            }

            return strOut;

        }
        public string ExpandAll(string strIn)
        {
            // Bracket ranges are expanded first, so the text-variable references they produce are
            // then resolved item by item.
            string strOut = ExpandBracket(strIn);
            string[] strList = strOut.Split(new char[] { ',' });
            strOut = "";
            for (int i = 0; i < strList.Length; i++)
            {
                if (i > 0)
                    strOut += ",";
                strOut += ExpandTextList(strList[i]);
            }

            return strOut;
        }

        public string ExpandTextList(string strTextList)
        {
            string strOut = strTextList;

            // Each pass resolves or trims every item that contains "@T", and the loop runs until
            // none is left.
            while (strOut.Contains("@T"))
            {
                strOut = ExpandSubText(strOut);
            }
            return strOut;
        }

        public string ExpandSubText(string strTextList)
        {
            string strOut = "";
            string strAssembled = "";
            string[] strList = strTextList.Split(new char[] { ',' });

            int count = strList.Length;
            for (int i = 0; i < count; i++)
            {
                strAssembled = strList[i];
                // The first character is dropped and the rest is used as the text-variable Id, so
                // "@T5" looks up "T5". When no variable matches, the item stays as "T5" and no
                // "@T" is left in it.
                if (strAssembled.Contains("@T"))
                {
                    strAssembled = strAssembled.Substring(1);
                    TextVar TextVar = FindTextVar(strAssembled);
                    if (TextVar != null)
                    {
                        // The display value can itself be a comma list, or contain another "@T"
                        // reference that ExpandTextList resolves on the next pass.
                        strAssembled = TextVar.get_display_value();
                    }
                }
                // Empty items, including empty display values, are left out, so the output has no
                // ",," gaps.
                if ( strAssembled.Length > 0 )
                {
                    if ( strOut.Length > 0 )
                        strOut += ',';
                    strOut += strAssembled;
                }

            }

            return strOut;
        }

        //
        // expand @othertext
        // expand [447 1 3] -> 447,448,449 
        //
        public string ExpandAtAll(string strIn)
        {
            // Unlike ExpandAll, this keeps a reference whose target is not another reference. Only
            // chains of "@T" references are followed.
            string MyStr = ExpandBracket(strIn);
            string[] strList = MyStr.Split(new char[] { ',' });

            string strOut = "";
            for (int i = 0; i < strList.Length; i++)
            {
                if (i > 0)
                    strOut += ",";

                strOut += ExpandAtOne(strList[i]);
            }

            return strOut;

        }

        public string ExpandAtOne(string strText)
        {
            string strOld = strText;
            string strNew = "";
            // ExpandAtSub runs again until its output no longer changes.
            while (true)
            {
                strNew = ExpandAtSub(strOld);
                if (strNew.Equals(strOld))
                    break;
                else
                    strOld = strNew;
            }
            return strOld;
        }

        public string ExpandAtSub(string strText)
        {
            string strOut = "";
            string[] strList = strText.Split(new char[] { ',' });

            int count = strList.Length;
            for (int i = 0; i < count; i++)
            {
                string strMid = "";
                string strAssembled = strList[i];

                // Only items that begin with "@T" are looked up. The item is replaced only when
                // the variable's display value contains another "@T"; otherwise the reference
                // stays as written.
                if (strAssembled.StartsWith("@T"))
                {
                    TextVar TextVar = FindTextVar(strAssembled.Substring(1));
                    if (TextVar != null)
                    {
                        strMid = TextVar.get_display_value();
                        if (strMid.Contains("@T"))
                        {
                            strAssembled = strMid;
                        }
                    }

                }
                // Empty items are dropped here too, so an empty input gives an empty result.
                if (strAssembled.Length > 0)
                {
                    if (strOut.Length > 0)
                        strOut += ',';
                    strOut += strAssembled;
                }

            }

            return strOut;
        }


        private void AddTabRow(CustomTabControl MyTabCtl, string strCommaText,string strCommaEnable,string strTabStart)
        {
            // Labels and enable flags are matched by position. An enable list shorter than the
            // labels gives "" for the missing tabs.
            string[] strText = strCommaText.Split(new char[] { ',' });
            string[] strEnable = strCommaEnable.Split(new char[] { ',' });
            int count = strText.Length;
            for (int i = 0; i < count; i++)
            {
                // The two added spaces widen each tab's label text.
                string TabName = strText[i] + "  "; // add space to end
                string Enable = "";
                if (strEnable.Length > i)
                {
                    Enable = strEnable[i];
                }

                // Tab i of the row gets the start position with i added to its last number. Start
                // "2,1" gives "2,1", "2,2", and the top row's start "1" gives "1", "2", "3".
                string TabPos = FindTabPlus(strTabStart, i);

                LoadOneTab(MyTabCtl, TabName, Enable,TabPos);

            }
        }

        private void LoadOneTab(CustomTabControl MyTabCtl, string strLabel, string strEnable,string strTabPos)
        {
            TabPage MyTabPage = new TabPage();
            
            MyTabPage.Dock = DockStyle.Fill;
            MyTabPage.Text = strLabel;
            MyTabPage.Name = "TabPage";
            MyTabCtl.Controls.Add(MyTabPage);
            // TabPageList keeps the page with its owning control and position string.
            TabPageList.Add(new cTabPage(MyTabCtl,MyTabPage, strTabPos));

            // The Tag carries the enable flags and the owning control in a cTabPageExtras.
            // AddTabCtl reuses the same object to store the child control.
            if (MyTabPage.Tag == null)
            {
                MyTabPage.Tag = new cTabPageExtras();
            }
            ((cTabPageExtras)MyTabPage.Tag).strEnable = strEnable;
            ((cTabPageExtras)MyTabPage.Tag).ParentTabControl = MyTabCtl;
        }

 
        //H1D101C03B;1,1.Accumulators [ 121 1 16 ]].;14,17,45,100,104,108,120,109,227,239,243,256,269,265,424,125 [ 216 29 2 ]],28,2B,2E,31,34,150,167;45,46,47,48,49,4A,4B,19[ 448 1 2 ]],61,65,67,74[ 449 1 3 ]],61,65,67,74[ 450 1 3 ]],61,65,67,74[ 451 1 3 ]],61,65,67,74[ 452 1 3 ]],61,65,67,74[ 453 1 3 ]],61,65,67,74[ 454 1 3 ]],61,65,67,74[ 455 1 3 ]],61,65,67,74[ 456 1 3 ]],61,65,67,74[ 457 1 3 ]],61,65,67,74[ 458 1 3 ]],61,65,67,74[ 459 1 3 ]],61,65,67,74[ 460 1 3 ]],61,65,67,74[ 461 1 3 ]],61,65,67,74[ 462 1 3 ]],61,65,67,74[ 463 1 3 ]],61,65,67,74[ 466 1 11 ]],146,147,148,149,149;0,1,2,3,4#
        public string ExpandNames(string Buff)
        {
            // Each comma item is expanded on its own, and the results are joined with commas
            // again.
            string strOut = "";
            string[] strList = Buff.Split(new char[] { ',' });

            for (int i = 0; i < strList.Length; i++)
            {
                if (i > 0)
                    strOut += ",";

                strOut += ExpandOneName(strList[i]);

            }

            return strOut;
        }
        public string ExpandOneName(string Buff)
        {
            string strOut = "";
            // Splitting on both '[' and ']' gives exactly three parts only when the item holds one
            // '[' and one ']'. Other items are returned unchanged.
            string[] strList = Buff.Split(new char[] { '[', ']' });
            if (strList.Length == 3)
            {
                // The bracket body must split on spaces into exactly three parts; padding spaces
                // as in "[ 447 1 3 ]" are ignored.
                string[] strParts = strList[1].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                // A bracket body that does not split into exactly three numbers gives an empty
                // string, not the original text.
                if (strParts.Length == 3)
                {
                    string Name = strList[0];
                    string Ends = strList[2];
                    int CamIndex = 0;
                    int.TryParse(strParts[0], out CamIndex);
                    int camPitch = 0;
                    int.TryParse(strParts[1], out camPitch);
                    int NameCount = 0;
                    int.TryParse(strParts[2], out NameCount);
                    // The numbers are start, step and count. "Cam[ 1 2 3 ]X" gives
                    // "Cam1X,Cam3X,Cam5X", and a count of 0 or less, or one that does not parse,
                    // gives "".
                    for (int i = 0; i < NameCount; i++)
                    {
                        string camNameStr = Name + CamIndex.ToString() + Ends;
                        if (i > 0)
                            strOut += ",";
                        strOut += camNameStr;
                        CamIndex += camPitch;
                    }
                }
            }
            else
            {
                strOut = Buff;
            }
            return strOut;
        }
        // 0x01020304  - with 2 bytes  ( produce 0102)
        public ulong HexToBin(string HexStr, int ByteCnt)
        {
            ulong result = 0;
            // sanity check to avoid lockup
            if (( ByteCnt < 0 ) || ( ByteCnt > 8 ))
            {
                // A count outside 0 to 8 is reported in a message box and then treated as 0, so
                // the result is 0.
                MessageBox.Show("HexToBin ByteCnt = " + ByteCnt.ToString() + " HexStr = " + HexStr);
                ByteCnt = 0;
            }
            // Reads the first two characters per byte as hex digits, most significant first;
            // "01020304" with 2 gives 0x0102. Input shorter than that returns 0.
            if ( HexStr.Length >= ByteCnt * 2 )
            {
                for (int i = 0; i < ByteCnt * 2; i++)
                {
                    int hex_digit;
                    hex_digit = HexStr[i];
                    // A character minus '0' gives 0-9 for digits. Letters need 7 more taken off,
                    // so 'A' (0x41) gives 0x11 - 7 = 10 and "1F" with 1 byte gives 0x1F = 31.
                    hex_digit -= 0x30;
                    if (hex_digit > 9)
                        hex_digit -= 0x07;
                    // Each character adds one nibble, so 8 bytes (16 characters) fill 64 bits; the
                    // cap of 8 keeps the shift within the ulong.
                    result <<= 4;
                    result += (ulong)hex_digit;
                }
            }
                return result;
        }

            private void CrankCamTimer()
        {
            // The tick is forwarded only while a crank/cam display exists.
            if (CrankCamDisplay != null)
            {
                CrankCamDisplay.Timer_100();
            }
        }
        public MonitorVar FindMonitorVar(string strVar)
        {
            // Each Find method does a linear search, returns the first variable whose Id equals
            // the string exactly, and returns null when none matches.
            foreach (MonitorVar var in MonitorVarList)
            {
                if (var.Id == strVar)
                {
                    return var;
                }
 
            }
            return null;
        }
        public ButtonVar FindButtonVar(string strVar)
        {
            // A null button list is treated as empty and gives null.
            if (ButtonVarList != null)
            {
                foreach (ButtonVar var in ButtonVarList)
                {
                    if (var.Id == strVar)
                    {
                        return var;
                    }

                }
            }
            return null;
        }

        public TabVariable FindTabVar(string strVar)
        {
            foreach (TabVariable var in TabVarList)
            {
                if (var.Id == strVar)
                {
                    return var;
                }
            }
            return null;
        }
        public SettingVar FindSettingVar(string strVar)
        {
            foreach (SettingVar var in SettingsVarList)
            {
                if (var.Id == strVar)
                {
                    return var;
                }
            }
            return null;
        }
        public TableVar FindTableVar(string strVar)
        {
            foreach (TableVar var in TableVarList)
            {
                if (var.Id == strVar)
                {
                    return var;
                }
            }
            return null;
        }

        public AxisVar FindAxisVar(string strVar)
        {
            foreach (AxisVar var in AxisVarList)
            {
                if (var.Id == strVar)
                {
                    return var;
                }
            }
            return null;
        }
        public PlotVar FindPlotVar(string strVar)
        {
            foreach (PlotVar var in PlotVarList)
            {
                if (var.Id == strVar)
                {
                    return var;
                }
            }
            return null;
        }

        public NotesVar FindNotesVar(string strVar)
        {
            foreach (NotesVar var in NotesVarList)
            {
                if (var.Id == strVar)
                {
                    return var;
                }
            }
            return null;
        }

        public TextVar FindTextVar(string strVar)
        {
            foreach (TextVar var in TextVarList)
            {
                if (var.Id == strVar)
                {
                    return var;
                }
            }
            return null;
        }

        public LimitVar FindLimitVar(string VarId)
        {
            foreach (LimitVar var in LimitsVarList)
            {
                if (var.Id == VarId)
                {
                    return var;
                }
            }
            return null;
        }

        public UnitVar FindUnitVar(string VarId)
        {
            foreach (UnitVar var in UnitsVarList)
            {
                if (var.Id == VarId)
                {
                    return var;
                }
            }
            return null;
        }
        public EnableVar FindEnableVar(string VarId)
        {
            foreach (EnableVar var in EnableVarList)
            {
                if ( var.Id == VarId )
                {
                    return var;
                }
            }
            return null;
        }

        public BallVar FindBallVar(string VarId)
        {
            foreach (BallVar var in BallVarList)
            {
                if (var.Id == VarId)
                {
                    return var;
                }
            }
            return null;
        }

        public PageTable FindTablePage(string strTableVar)
        {
            // Table pages are matched by the table variable they show, not by Id.
            foreach (PageTable var in TablePageList)
            {
                if (var.strVariable == strTableVar)
                {
                    return var;
                }
            }
            return null;
        }
        public PagePlot FindPlotPage(string strPlotVar)
        {
            // Plot pages are matched by their plot variable name in the same way.
            foreach (PagePlot var in PlotPageList)
            {
                if (var.strPlotVariable == strPlotVar)
                {
                    return var;
                }
            }
            return null;
        }

        public string MainSelectedTab()
        {
            string strTab = "";
            // Get "Tab Row 1 index

            int count = TabCtlTop.SelectedIndex;
            // The path starts with the 1-based index of the selected top tab. When no top tab is
            // selected, SelectedIndex is -1 and the path starts as "0".
            strTab += (count+1).ToString();
            
            bool found = true;
            // While a child control is registered under the current path, its 1-based selection is
            // appended and the search starts again. With top tab 2 selected and tab 1 selected in
            // the control at "2", the result is "2,1".
            while (found)
            {
                found = false;
                foreach (cTabCtl pList in TabControlList)
                {
                    if (pList._strTab == strTab)
                    {
                        strTab += ",";
                        strTab += (pList._tab_ctl.SelectedIndex+1).ToString();
                        found = true;
                        break;
                    }
                }
            }
            return strTab;
        }

        public void SelectTab(string strTabSeq)
        {
            string strTabs = "";
            TabControl cpTabs = TabCtlTop;
            int TabStart = 0;
            if ( strTabSeq.Length > 0 )
            {
                string[] Sequence = strTabSeq.Split(new char[] { ',' });
                foreach (string strSeq in Sequence)
                {
                    // Each entry is 1-based. A value of 0, or one that does not parse, is clamped
                    // to the first tab.
                    Int32.TryParse(strSeq, out TabStart);
                    TabStart--;
                    if ( TabStart < 0 )
                        TabStart = 0;
                    cpTabs.SelectedIndex = TabStart;
                    if (strTabs.Length > 0)
                    {
                        strTabs += ",";
                    }
                    strTabs += strSeq;
                    // After each selection the child control at the path so far is looked up.
                    // "2,1" selects top tab 2, finds the control at "2" and selects its tab 1; the
                    // walk stops early when no control is registered for the path.
                    cpTabs = FindTabControl(strTabs);
                    if (cpTabs == null)
                        return;
                }
            }
            return;
        }

        public CustomTabControl FindTabControl(string strTabs)
        {
            // The first registered control with exactly this position string is returned, or null
            // when none is registered.
            foreach (cTabCtl pList in TabControlList)
            {
                if (pList._strTab == strTabs)
                {
                    return pList._tab_ctl;
                }
            }
            return null;
        }
    }
}
