/*
 * Holds one axis of per-cell numeric values for a product: a table of raw values, a matching table
 * of values received in replies, and a per-cell reply status. Values move between three forms:
 * display text or numbers shown to the user, raw doubles kept in the tables, and hex text built
 * for and parsed from transfer strings. All conversions go through a unit and a limit looked up
 * lazily from the parent product. User edits and imports pass a range check before they are saved,
 * while received replies are validated and then copied into the raw table or compared against it,
 * with errors shown and queued to the parent's log.
 */
using System;
using System.Collections.Generic;

namespace ZendaTia
{
    public class AxisVar : Variable
    {
        /// <summary>
        /// Unit and limit are resolved on first use by Init_Units_Limits, not in the constructor;
        /// null means either not yet looked up or not found.
        /// </summary>
        UnitVar _axis_unit;
        LimitVar _axis_limit;
        /// <summary>
        /// Number of cells; every array holds _cell_cnt + 1 entries and cells are addressed 1 to
        /// _cell_cnt, so index 0 is never touched by the per-cell loops.
        /// </summary>
        int _cell_cnt;
        /// <summary>
        /// Key used to find the limit or, failing that, the unit; while it is empty no unit or
        /// limit is ever looked up.
        /// </summary>
        private string _str_units = "";
        /// <summary>
        /// Key passed to FindMonitorVar to name the axis in range messages.
        /// </summary>
        private string _str_mon_sel = "";
        List<double> _raw_data_array;
        List<double> _reply_data_array;
        /// <summary>
        /// Per-cell level from Variable's REPLY_ constants; the private setters below only raise
        /// it, and ClearReplyStatus lowers it.
        /// </summary>
        List<int> _reply_status_array;

        /// <summary>
        /// Parses a definition of the form ignored;Id;count,monitor,units;help. _prefix must be set
        /// before Id is assigned, because the Id setter throws unless the normalized id starts with
        /// 'A' and has at least two characters.
        /// </summary>
        public AxisVar(String strPgn, ProductForm MyParent)
        {
            string MyCount = "";
            _prefix = 'A';
            ParentProduct = MyParent;

            string[] str_array1 = strPgn.Split(';');
            if (str_array1.Length > 1)
            {
                Id = str_array1[1];
            }
            if (str_array1.Length > 2)
            {
                MyCount = str_array1[2];
            }
            if (str_array1.Length > 3)
            {
                strHelp = str_array1[3];
            }

                // A missing count field leaves MyCount empty, so TryParse fails, _cell_cnt is 0
                // and each array gets a single unused entry.
                string[] str_array2 = MyCount.Split(',');
                if (str_array2.Length > 0)
                    int.TryParse(str_array2[0], out _cell_cnt);
                if (str_array2.Length > 1)
                    _str_mon_sel = str_array2[1];
                if (str_array2.Length > 2)
                    _str_units = str_array2[2];

            _raw_data_array = new List<double>();
            _reply_data_array = new List<double>();
            _reply_status_array = new List<int>();
            // Inclusive bound: a count of 4 makes 5 entries, indices 0 to 4, each starting at raw
            // 0.0 with status REPLY_NEVER.
            for(int j = 0; j <= _cell_cnt; ++j)
            {
                _raw_data_array.Add(0.0);
                _reply_data_array.Add(0.0);
                _reply_status_array.Add(REPLY_NEVER);
            }
        }

        /// <summary>
        /// Formats the stored raw value of cell Sel for display; without a unit it falls back to
        /// the raw number's plain ToString, whereas RawToDisplayStr returns an empty string in that
        /// case.
        /// </summary>
        public string get_display_value(int Sel)
        {
            string result = "";
            double display_value = 0.0;
            int dec_val = 0;
            UnitVar MyUnit = null;

            Init_Units_Limits();
            double dbl_data = get_raw_data(Sel);
            result = dbl_data.ToString();
            MyUnit = _axis_unit;
            if (MyUnit != null)
            {
                display_value = MyUnit.get_display_value(dbl_data);
                dec_val = MyUnit.get_decimal_places();
                // Example: a display value of 12.3456 with 2 decimal places uses format "F2" and
                // gives "12.35".
                result = display_value.ToString(get_fmt_str(dec_val));
            }
            return (result);
        }
        /// <summary>
        /// Returns the unit-converted value of cell Sel, or 0.0 when no unit is found.
        /// </summary>
        public double get_display_dbl(int Sel)
        {
            double result = 0.0;

            Init_Units_Limits();
            double dbl_data = get_raw_data(Sel);
            string str_test = dbl_data.ToString();
            if (_axis_unit != null)
            {
                result = _axis_unit.get_display_value(dbl_data);
            }
            return result;
        }

        public int get_decimal_places()
        {
            int result = 0;
            Init_Units_Limits();
            if (_axis_unit != null)
                result = _axis_unit.get_decimal_places();
            return result;
        }

        /// <summary>
        /// Accepts a user edit only while the parent allows editing: the text is converted to raw
        /// and range-checked, and it is saved only if it passes; returns true when saved.
        /// </summary>
        public bool CopyGuiToTableVar(int Sel, String strDisplayData)
        {
            bool bRetVal = false;
            String strError = "";
            if (ParentProduct.EditEnabled())
            {
                double RawData = DisplayStrToRaw(strDisplayData);
                strError = CheckRawLimits(Sel, RawData);
                // On a range error the message is shown and the parent's ReqShowAllGui flag is
                // set, and the cell keeps its old value.
                if (strError.Length > 0)
                {
                    ParentProduct.ShowRangeMsg(strError, true);
                    ParentProduct.ReqShowAllGui = true;
                }
                else
                {
                    save_raw_data(Sel, RawData);
                    bRetVal = true;
                }
            }
            return (bRetVal);
        }

        /// <summary>
        /// Same path as CopyGuiToTableVar for an already raw imported value, without the
        /// edit-enabled check or any unit conversion.
        /// </summary>
        public bool CopyImportToTableVar(int Sel, double RawData)
        {
            bool bRetVal = false;
            String strError = "";
                strError = CheckRawLimits(Sel, RawData);
                if (strError.Length > 0)
                {
                    ParentProduct.ShowRangeMsg(strError, true);
                    ParentProduct.ReqShowAllGui = true;
                }
                else
                {
                    save_raw_data(Sel, RawData);
                    bRetVal = true;
                }
            return (bRetVal);
        }

        /// <summary>
        /// Reads strData as a value in the unit system chosen by isEnglish, converts it to raw,
        /// then formats that raw value with RawToDisplayStr.
        /// </summary>
        public String DataToUserLang(int Sel, String strData, bool isEnglish)
        {
            double RawData = DisplayStrToRaw(strData, isEnglish);
            return (RawToDisplayStr(RawData));
        }

        /// <summary>
        /// Copies received reply values into the raw table for cells whose status is exactly
        /// REPLY_VALID, or for every cell when ForcedSend is true; in that case never-received
        /// cells get 0.0.
        /// </summary>
        public void RcvToRaw(bool ForcedSend)
        {
            String strError = "";
            for (int i = 1; i <= _cell_cnt; ++i)
            {
                bool bValid = get_reply_validated(i);
                if (bValid || ForcedSend)
                {
                    double RawData = get_reply_data(i);
                    strError = CheckRawLimits(i, RawData);
                    // Out-of-range received data is reported and logged against this axis and cell
                    // but still saved, unlike GUI and import input.
                    if (strError.Length > 0)
                    {
                        ParentProduct.ShowRangeMsg(strError, false); // Will show only for rcv data.
                        ParentProduct.LogAxisError(Id, i);
                    }
                    // save_raw_data raises the status to REPLY_SAVED, so the cell stops counting
                    // as validated until ClearReplyStatus runs and save_reply_data is called
                    // again.
                    save_raw_data(i, RawData);
                }
            }
        }

        /// <summary>
        /// Checks each validated cell's reply against the raw table and returns false if any
        /// differ, showing and logging every mismatch rather than stopping at the first.
        /// </summary>
        public bool CompareToRaw()
        {
            bool bResult = true;
            for (int i = 1; i <= _cell_cnt; ++i)
            {
                bool bValid = get_reply_validated(i);
                if (bValid)
                {
                    double RcvRawData = get_reply_data(i);
                    double TbRawData = get_raw_data(i);
                    string strTb = RawToDisplayStr(TbRawData);
                    string strRcv = RawToDisplayStr(RcvRawData);
                    // Comparison is on the formatted display strings, so differences smaller than
                    // the unit's decimal places are ignored; with no unit both strings are empty
                    // and every cell matches.
                    if (strTb != strRcv)
                    {
                        bResult = false;
                        string strName = get_display_name();
                        string strMsg = "Compare: Axis Data " + strTb +
                            " to Reply Data " + strRcv + "\nIndex " +
                            i.ToString() + "\n" + strName + "\n\n";
                        ParentProduct.ShowCompareMsg(strMsg);
                        // Builds a fixed-column log line: "Error_" padded to 11 characters, then
                        // the 23-character timestamp, then spaces cut at 39 characters so the P/N
                        // field always starts at the same column.
                        string strLog = ("Error_         ");
                        strLog = strLog.Substring(0, 11);
                        strLog += DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.fff");
                        strLog += ("         ");
                        strLog = strLog.Substring(0, 39);
                        strLog += ("P/N " + ParentProduct.GetProductPn());
                        strLog += (", S/N " + ParentProduct.GetProductSn());
                        strLog += (", " + strMsg);
                        ParentProduct.main_hub.AddToLogQue(strLog);
                    }
                }
            }
            return (bResult);
        }

        /// <summary>
        /// Returns an empty string when RawData lies within the raw limits, bounds included, and
        /// otherwise a user message naming the monitor, data, range and row; each failure is also
        /// queued to the log here.
        /// </summary>
        private string CheckRawLimits(int Sel, double RawData)
        {
            string strRetVal = "";
            // Bounds come from the limit if one is found, else from the unit; with neither, both
            // are 0.0 and only 0.0 passes.
            double min = get_raw_min();
            double max = get_raw_max();
            if (RawData < min || RawData > max)
            {
                string strMin = RawToDisplayStr(min);
                string strMax = RawToDisplayStr(max);
                string strData = RawToDisplayStr(RawData);
                string strMonName = GetMonName();
                strRetVal = "Axis " + strMonName + "\n" + "Data: " + strData +
                    "\n" + "Range: " + strMin + " to " + strMax +
                    "\n" + "Row " + Sel.ToString() + "\n\n";
                string strLog = ("Error_         ");
                strLog = strLog.Substring(0, 12);
                strLog += DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.fff");
                strLog += ("         ");
                strLog = strLog.Substring(0, 39);
                strLog += ("P/N " + ParentProduct.GetProductPn());
                strLog += (", S/N " + ParentProduct.GetProductSn());
                strLog += (", CheckRawLimits, " + Id + ", Range " +
                    strMin + " to " + strMax + ", Data " + strData + ", Row " +
                    Sel.ToString() + "\n");
                ParentProduct.main_hub.AddToLogQue(strLog);
            }
            return (strRetVal);
        }
        /// <summary>
        /// Display name of the monitor variable named by the definition's monitor field, or empty
        /// when none is found.
        /// </summary>
        private string GetMonName()
        {
            string result = "";
            MonitorVar MyMonitor = ParentProduct.FindMonitorVar(GetMonSel());
            if (MyMonitor != null)
            {
                result = MyMonitor.get_display_name();
            }
            return (result);
        }
        public string GetDisplayMinStr(int Sel)
        {
            double RawMin = get_raw_min();
            string strMin = RawToDisplayStr(RawMin);
            return (strMin);
        }

        /// <summary>
        /// Parses the formatted minimum back to a number, so the result is rounded to the unit's
        /// decimal places; the empty string produced without a unit gives 0.0.
        /// </summary>
        public double GetDisplayMinDbl(int Sel)
        {
            double RawMin = get_raw_min();
            string strMin = RawToDisplayStr(RawMin);
            double result = 0.0;
            double.TryParse(strMin, out result);
            return (result);
        }

        public string GetDisplayMaxStr()
        {
            double RawMax = get_raw_max();
            string strMax = RawToDisplayStr(RawMax);
            return (strMax);
        }

        public double GetDisplayMaxDbl()
        {
            double RawMax = get_raw_max();
            string strMax = RawToDisplayStr(RawMax);
            double result = 0.0;
            double.TryParse(strMax, out result);
            return (result);
        }

        /// <summary>
        /// Stores a received value and marks the cell REPLY_VALID unless it is already REPLY_SAVED.
        /// </summary>
        public void save_reply_data(int CellSel, double MyData)
        {
            set_reply_data(CellSel, MyData);
            set_reply_validated(CellSel);
        }

        public int GetCellCnt()
        {
            return (_cell_cnt);
        }

        public String GetMonSel()
        {
            return (_str_mon_sel);
        }

        public String GetUnitSel()
        {
            return (_str_units);
        }

        /// <summary>
        /// Returns a copy of the whole raw table including the unused index 0, so callers can't
        /// change the table through it.
        /// </summary>
        public List<double> GetAxisRawData()
        {
            return new List<double>(_raw_data_array);
        }

        /// <summary>
        /// Expects the layout GetAxisRawData returns: source index i goes to cell i, index 0 is
        /// skipped, and cells beyond the source length keep their values. Unlike save_raw_data, it
        /// leaves reply status unchanged.
        /// </summary>
        public void SetTableRawData(List<double> SrcData)
        {
            for (int i = 1; i <= _cell_cnt; ++i)
            {
                if (i < SrcData.Count)
                {
                    set_raw_data(i, SrcData[i]);
                }
            }
        }

        /// <summary>
        /// Silently ignores cell 0 and indices above _cell_cnt; a saved cell is marked REPLY_SAVED.
        /// </summary>
        public void save_raw_data(int Sel, double RawData)
        {
            if (Sel > 0 && Sel <= _cell_cnt)
            {
                set_raw_data(Sel, RawData);
                set_reply_saved(Sel);
            }
        }

        /// <summary>
        /// Unparsable text is taken as 0.0 and is still reverse-converted, so the result is the
        /// unit's reverse of 0.0 rather than 0.0 itself.
        /// </summary>
        private double DisplayStrToRaw(string DisplayData)
        {
            double RawValue = 0.0;
            UnitVar MyUnit = null;

            Init_Units_Limits();
            MyUnit = _axis_unit;
            double.TryParse(DisplayData, out RawValue);
            if (MyUnit != null)
            {
                RawValue = MyUnit.get_reverse_value(RawValue);
            }
            return RawValue;
        }

        /// <summary>
        /// Public variant that passes isEnglish to the unit's reverse conversion.
        /// </summary>
        public double DisplayStrToRaw(string DisplayData, bool isEnglish)
        {
            double RawValue = 0.0;

            Init_Units_Limits();
            double.TryParse(DisplayData, out RawValue);
            if(_axis_unit != null)
                RawValue = _axis_unit.get_reverse_value(RawValue, isEnglish);
            return RawValue;
        }

        public double RawToDisplayDouble(int RowSel, int ColSel, double RawData)
        {
            double display_value = 0.0;
            Init_Units_Limits();
            if (_axis_unit != null)
            {
                display_value = _axis_unit.get_display_value(RawData);
            }
            return (display_value);
        }

        /// <summary>
        /// Returns an empty string when no unit is found; range messages, comparisons and the
        /// min/max text all go through this method.
        /// </summary>
        public string RawToDisplayStr(double RawData)
        {
            string result = "";
            double display_value = 0.0;
            int dec_val = 0;
            Init_Units_Limits();
            if (_axis_unit != null)
            {
                display_value = _axis_unit.get_display_value(RawData);
                dec_val = _axis_unit.get_decimal_places();
                result = display_value.ToString(get_fmt_str(dec_val));
            }
            return result;
        }

        /// <summary>
        /// Indices at or past the end read as 0.0 instead of throwing, which is what GetHexData
        /// encodes for cells past _cell_cnt.
        /// </summary>
        public double get_raw_data(int Sel)
        {
            double result = 0.0;
            if (_raw_data_array.Count > Sel)
                result = _raw_data_array[Sel];
            return result;
        }
        private double get_reply_data(int Sel)
        {
            double result = 0.0;
            if (_reply_data_array.Count > Sel)
                result = _reply_data_array[Sel];
            return result;
        }

        private void set_raw_data(int Sel, double RawData)
        {
            if (_raw_data_array.Count > Sel)
            {
                _raw_data_array[Sel] = RawData;
            }
        }
        private void set_reply_data(int Sel, double RawData)
        {
            if (_reply_data_array.Count > Sel)
            {
                _reply_data_array[Sel] = RawData;
            }
        }
        /// <summary>
        /// Both lookups run, and the limit's bound replaces the unit's whenever a limit exists.
        /// </summary>
        private double get_raw_min()
        {
            double result = 0.0;
            Init_Units_Limits();
            if (_axis_unit != null)
                result = _axis_unit.get_raw_min();
            if (_axis_limit != null)
                result = _axis_limit.get_raw_min();
            return result;
        }
        private double get_raw_max()
        {
            double result = 0.0;
            Init_Units_Limits();
            if (_axis_unit != null)
                result = _axis_unit.get_raw_max();
            if (_axis_limit != null)
                result = _axis_limit.get_raw_max();
            return result;
        }

        private String get_format()
        {
            string result = "";
            Init_Units_Limits();
            if (_axis_unit != null)
                result = _axis_unit.get_format();
            return result;
        }

        /// <summary>
        /// Builds a transfer record "0203;Id;CellSel;" followed by the hex of up to four
        /// consecutive cells and a closing ";". With MffVersion 4 or higher it stops at the first
        /// cell not yet loaded, so a record may carry fewer than four cells, or none.
        /// </summary>
        public string get_loaded_mff_data(int CellSel, int MffVersion)
        {
            int i = 0;
            string strMff = "0203;" + Id + ";" + CellSel.ToString() + ";";
            while (i++ < 4)        // Always get 4 cells of data.
            {
                // Example: CellSel 5, with cells 5 and 6 loaded and cell 7 never loaded, adds hex
                // for cells 5 and 6 only.
                if (MffVersion >= 4 && (!GetReplyLoaded(CellSel)))
                    break;
                strMff += GetHexData(CellSel++);
            }
            strMff += ";";
            return (strMff);
        }

        /// <summary>
        /// Same record as get_loaded_mff_data but always with four cells; cells past _cell_cnt
        /// encode raw 0.0.
        /// </summary>
        public string get_mff_data(int CellSel)
        {
            int i = 0;
            string strMff = "0203;" + Id + ";" + CellSel.ToString() + ";";
            while (i++ < 4)        // Always get 4 cells of data.
            {
                strMff += GetHexData(CellSel++);
            }
            strMff += ";";
            return (strMff);
        }

        /// <summary>
        /// Encodes cell Sel as hex text whose length is get_hex_byte_cnt: formats starting with "F"
        /// use the float or double bit pattern, and all others a rounded integer.
        /// </summary>
        public String GetHexData(int Sel)
        {
            String strHex = "";
            double rawdbl = 0.0;
            int hexbytecnt = get_hex_byte_cnt();
            String format = get_format();
            rawdbl = get_raw_data(Sel);
            if (format.StartsWith("F"))
            {
                strHex = get_hex_string(rawdbl, hexbytecnt);
            }
            else
            {
                // Convert.ToInt64 rounds to the nearest integer with ties to even, so 2.5 becomes
                // 2; get_hex_string then keeps the last hexbytecnt digits of the two's complement
                // form, so -1 with 4 digits gives "FFFF".
                long rawlng = Convert.ToInt64(rawdbl);
                strHex = get_hex_string(rawlng, hexbytecnt);
            }

            return (strHex);
        }

        /// <summary>
        /// Number of hex characters per cell, or 2 when no unit is found.
        /// </summary>
        public int get_hex_byte_cnt()
        {
            int result = 2;
            Init_Units_Limits();
            if (_axis_unit != null)
                result = _axis_unit.get_hex_byte_count();
            return result;
        }

        /// <summary>
        /// Decoding goes through HexToBinary, which needs the format to be exactly "F", "S" or "U";
        /// any other format gives 0.0.
        /// </summary>
        public double HexToRawData(String strHex)
        {
            double RawData = 0.0;
            String strFormat = get_format();
            RawData = HexToBinary(strHex, strFormat);
            return RawData;
        }

        /// <summary>
        /// Resolves the limit from _str_units, then the unit through the limit's unit id, or
        /// directly from _str_units when no limit exists. Found objects are cached, while a failed
        /// lookup leaves null and is retried on the next call.
        /// </summary>
        private void Init_Units_Limits()
        {
            if (_str_units.Length > 0)
            {
                if(_axis_limit == null)
                    _axis_limit = ParentProduct.FindLimitVar(_str_units);
                if (_axis_unit == null)
                {
                    if (_axis_limit != null)
                        _axis_unit = ParentProduct.FindUnitVar(_axis_limit.get_unit_Id());
                    else
                        _axis_unit = ParentProduct.FindUnitVar(_str_units);
                }
            }
        }

        /// <summary>
        /// Bounds-checked access to the raw status level; indices past the end read as 0.0, and
        /// writes to them are ignored.
        /// </summary>
        public double get_reply_status(int Sel)
        {
            double result = 0.0;
            if (Sel < _reply_status_array.Count)
                result = _reply_status_array[Sel];
            return result;
        }
        public void set_reply_status(int Sel, int MyStatus)
        {
            if (Sel < _reply_status_array.Count)
                _reply_status_array[Sel] = MyStatus;
        }

        // Clear the flag that data is available for compare.
        public void ClearReplyStatus()
        {
            // Drops VALID and SAVED back to LOADED and leaves NEVER untouched, so cells that were
            // ever filled still count as loaded for get_loaded_mff_data.
            for (int i = 0; i <= _cell_cnt; ++i)
            {
                if (_reply_status_array[i] > REPLY_LOADED)
                    _reply_status_array[i] = REPLY_LOADED;
            }
        }
        /// <summary>
        /// True for LOADED, VALID or SAVED.
        /// </summary>
        public bool GetReplyLoaded(int Sel)
        {
            if (Sel < _reply_status_array.Count && _reply_status_array[Sel] >= REPLY_LOADED)
                return (true);
            return (false);
        }
        private void set_reply_validated(int Sel)
        {
            if (Sel < _reply_status_array.Count && _reply_status_array[Sel] < REPLY_VALID )
                _reply_status_array[Sel] = REPLY_VALID;
        }
        private bool get_reply_validated(int Sel)
        {
            // Exact match, so a REPLY_SAVED cell is not treated as validated.
            return ((Sel < _reply_status_array.Count) && (_reply_status_array[Sel] == REPLY_VALID));
        }
        private void set_reply_saved(int Sel)
        {
            if (Sel < _reply_status_array.Count && _reply_status_array[Sel] < REPLY_SAVED )
                _reply_status_array[Sel] = REPLY_SAVED;
        }

    }// AxisVar
}
