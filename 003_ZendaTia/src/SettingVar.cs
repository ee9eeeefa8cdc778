using System;

namespace ZendaTia
{
    /// <summary>
    /// One setting of the product, from its line
    /// "HF92B0111;Id;name;units;edit method;edit list;enable;help;checksum":
    ///   Id          "S" and a number, e.g. S3.
    ///   name        the label shown in the settings grid.
    ///   units       a limit Id (its unit gives the scaling) or a unit Id, as for AxisVar.
    ///   edit method N number, C combo, B button, CK check box.
    ///   edit list   combo items "Off,On" (the raw value is the item index; "@T" items name text
    ///               variables), or the caption of a B button; the button shows the value when empty.
    ///   enable      enable variable; empty means always enabled.
    ///   help        help key ("H...") or help text.
    /// </summary>
    public class SettingVar : Variable
    {
        UnitVar _unit;
        LimitVar _limit;
        private string _str_units = "";
        private string _edit_method = "";
        private string _edit_list = "";
        private int _language;
        private double _raw_data;
        private double _reply_data;
        private int _reply_status = REPLY_NEVER;

        public SettingVar(string strPgn, ProductForm MyParent)
        {
            _prefix = 'S';
            ParentProduct = MyParent;
            _language = (int)ParentProduct.LangSelect;

            string[] strFields = strPgn.Split(';');
            if (strFields.Length > 1) Id = strFields[1];
            if (strFields.Length > 2) _Name = strFields[2];
            if (strFields.Length > 3) _str_units = strFields[3];
            if (strFields.Length > 4) _edit_method = strFields[4];
            if (strFields.Length > 5) _edit_list = strFields[5];
            if (strFields.Length > 6) strEnable = strFields[6];
            if (strFields.Length > 7) strHelp = strFields[7];
        }

        public string get_edit_method()
        {
            return _edit_method;
        }

        public string GetEditList()
        {
            return _edit_list;
        }

        /// <summary>
        /// The edit list with its text variables expanded.
        /// </summary>
        public string get_combo_text()
        {
            if (_edit_list.Length == 0)
                return "";
            return ParentProduct.ExpandAll(_edit_list);
        }

        public string GetButtonText()
        {
            string strText = get_combo_text();
            if (strText.Length == 0)
                strText = get_display_value();
            return strText;
        }

        public string GetSettingHelp()
        {
            return strHelp;
        }

        public double get_raw_data()
        {
            return _raw_data;
        }

        public override string get_display_value()
        {
            return RawToDisplayStr(_raw_data);
        }

        public override string get_display_unit()
        {
            Init_Units_Limits();
            if (_unit != null)
                return _unit.get_display_unit(_language);
            return "";
        }

        /// <summary>
        /// A combo shows the item the raw value indexes; an index outside the list shows the number.
        /// Without a unit the raw value is shown as it is.
        /// </summary>
        public string RawToDisplayStr(double RawData)
        {
            if (_edit_method == "C")
            {
                string[] strItems = get_combo_text().Split(',');
                int index = (int)RawData;
                if (index >= 0 && index < strItems.Length)
                    return strItems[index];
            }
            Init_Units_Limits();
            if (_unit == null)
                return RawData.ToString();
            double DisplayValue = _unit.get_display_value(RawData, _language);
            return DisplayValue.ToString(get_fmt_str(_unit.get_decimal_places(_language)));
        }

        /// <summary>
        /// A combo item's text gives its index. Other text is read as a number in the units of
        /// language LangSel; text that does not parse reads as 0.
        /// </summary>
        public double DisplayStrToRaw(string DisplayData, int LangSel)
        {
            if (_edit_method == "C")
            {
                int index = Array.IndexOf(get_combo_text().Split(','), DisplayData);
                if (index >= 0)
                    return index;
            }
            double RawValue = 0.0;
            double.TryParse(DisplayData, out RawValue);
            Init_Units_Limits();
            if (_unit != null)
                RawValue = _unit.get_reverse_value(RawValue, LangSel);
            return RawValue;
        }

        /// <summary>
        /// An index past the setting's languages selects the first one.
        /// </summary>
        public void set_language(int LangSel)
        {
            _language = LangSel;
            Init_Units_Limits();
            int Count = (_unit != null) ? _unit.get_language_count() : 1;
            if (_language < 0 || _language >= Count)
                _language = 0;
        }

        public int get_language()
        {
            return _language;
        }

        public int get_unique_language_count()
        {
            Init_Units_Limits();
            if (_unit != null)
                return _unit.get_unique_language_count();
            return 1;
        }

        public cUnitLang get_language_var(int LangSel)
        {
            Init_Units_Limits();
            if (_unit != null)
                return _unit.get_language_var(LangSel);
            return null;
        }

        /// <summary>
        /// Does nothing unless editing is enabled. An out-of-range entry is not stored: it goes to
        /// the range window and the GUI is redrawn with the old value. True when stored.
        /// </summary>
        public bool CopyGuiToSettingVar(string strDisplayData)
        {
            if (!ParentProduct.EditEnabled())
                return false;
            double RawData = DisplayStrToRaw(strDisplayData, _language);
            string strError = CheckRawLimits(RawData);
            if (strError.Length > 0)
            {
                ParentProduct.ShowRangeMsg(strError, true);
                ParentProduct.ReqShowAllGui = true;
                return false;
            }
            save_raw_data(RawData);
            return true;
        }

        /// <summary>
        /// Stores an imported value, clamped to the limits; a clamp goes to the clamp window.
        /// </summary>
        public void SaveRawWithLimits(double RawData)
        {
            string strError = CheckRawLimits(RawData);
            if (strError.Length > 0)
            {
                ParentProduct.ShowClampMsg(strError);
                ParentProduct.ReqShowAllGui = true;
                RawData = Math.Max(get_raw_min(), Math.Min(get_raw_max(), RawData));
            }
            save_raw_data(RawData);
        }

        private void save_raw_data(double RawData)
        {
            _raw_data = RawData;
            SetReplySaved();
        }

        public bool GetReplySaved()
        {
            return (_reply_status == REPLY_SAVED);
        }

        public void SetReplySaved()
        {
            if (_reply_status < REPLY_SAVED)
                _reply_status = REPLY_SAVED;
        }

        /// <summary>
        /// A valid or saved value falls back to loaded; a value never loaded stays so.
        /// </summary>
        public void ClearReplyStatus()
        {
            if (_reply_status > REPLY_LOADED)
                _reply_status = REPLY_LOADED;
        }

        /// <summary>
        /// A received value is stored even when out of range; that is only reported and logged.
        /// ForcedSend copies the reply even when none was validated.
        /// </summary>
        public void RcvToRaw(bool ForcedSend)
        {
            if (_reply_status == REPLY_VALID || ForcedSend)
            {
                string strError = CheckRawLimits(_reply_data);
                if (strError.Length > 0)
                {
                    ParentProduct.ShowRangeMsg(strError, false);
                    ParentProduct.LogSettingsError(Id);
                }
                save_raw_data(_reply_data);
            }
        }

        /// <summary>
        /// Only a validated reply is compared, as display strings. False on a mismatch.
        /// </summary>
        public bool CompareToRaw()
        {
            if (_reply_status != REPLY_VALID)
                return true;
            string strRaw = RawToDisplayStr(_raw_data);
            string strRcv = RawToDisplayStr(_reply_data);
            if (strRaw == strRcv)
                return true;
            string strMsg = "Compare: Setting Data " + strRaw + " to Reply Data " + strRcv +
                "\n" + get_display_name() + "\n\n";
            ParentProduct.ShowCompareMsg(strMsg);
            ParentProduct.main_hub.AddToLogQue(LogHead(11) + "P/N " + ParentProduct.GetProductPn() +
                ", S/N " + ParentProduct.GetProductSn() + ", " + strMsg);
            return false;
        }

        public string check_send_limits()
        {
            return CheckRawLimits(_raw_data);
        }

        /// <summary>
        /// "" when in range (raw units). Otherwise a user message, and a log line is queued.
        /// </summary>
        private string CheckRawLimits(double RawData)
        {
            double dMin = get_raw_min();
            double dMax = get_raw_max();
            if (RawData >= dMin && RawData <= dMax)
                return "";
            string strTab = ParentProduct.FindFullTabNumbers(Id);
            string strLo = RawToDisplayStr(dMin);
            string strHi = RawToDisplayStr(dMax);
            string strData = RawToDisplayStr(RawData);
            ParentProduct.main_hub.AddToLogQue(LogHead(12) + "P/N " + ParentProduct.GetProductPn() +
                ", S/N " + ParentProduct.GetProductSn() + ", CheckRawLimits, " + Id + ", Range " +
                strLo + " to " + strHi + ", Data " + strData + "\n");
            return ParentProduct.FindTabText(strTab) + "\n" + get_display_name() + "\nData: " + strData +
                "\nRange: " + strLo + " to " + strHi + "\nTab: " + strTab + "\n\n";
        }

        // "Error_" cut to TagLen, then the time, padded and cut to 39 so "P/N" lines up.
        private string LogHead(int TagLen)
        {
            string strLog = "Error_         ".Substring(0, TagLen);
            strLog += DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.fff") + "         ";
            return strLog.Substring(0, 39);
        }

        public string get_mff_data()
        {
            return "0203;" + Id + ";;" + GetHexData() + ";";
        }

        /// <summary>
        /// From file version 4 a value never loaded is written without data.
        /// </summary>
        public string get_loaded_mff_data(int MffVersion)
        {
            if (MffVersion >= 4 && _reply_status < REPLY_LOADED)
                return "0203;" + Id + ";;;";
            return get_mff_data();
        }

        /// <summary>
        /// Float formats write the IEEE bit pattern, others the rounded value in two's complement.
        /// </summary>
        private string GetHexData()
        {
            int HexCnt = 2;
            Init_Units_Limits();
            if (_unit != null)
                HexCnt = _unit.get_hex_byte_count();
            if (get_format().StartsWith("F"))
                return get_hex_string(_raw_data, HexCnt);
            return get_hex_string(Convert.ToInt64(_raw_data), HexCnt);
        }

        /// <summary>
        /// Validation only raises the status, so a value saved from the GUI stays saved.
        /// </summary>
        public void save_reply_data(double MyData)
        {
            _reply_data = MyData;
            if (_reply_status < REPLY_VALID)
                _reply_status = REPLY_VALID;
        }

        public double HexToRawData(string strHex)
        {
            return HexToBinary(strHex, get_format());
        }

        private string get_format()
        {
            Init_Units_Limits();
            if (_unit != null)
                return _unit.get_format();
            return "";
        }

        /// <summary>
        /// A limit item, when found, overrides the unit's range. With neither, the range is 0 to 0.
        /// </summary>
        private double get_raw_min()
        {
            double result = 0.0;
            Init_Units_Limits();
            if (_unit != null) result = _unit.get_raw_min();
            if (_limit != null) result = _limit.get_raw_min();
            return result;
        }

        private double get_raw_max()
        {
            double result = 0.0;
            Init_Units_Limits();
            if (_unit != null) result = _unit.get_raw_max();
            if (_limit != null) result = _limit.get_raw_max();
            return result;
        }

        /// <summary>
        /// The units field is looked up as a limit first, whose unit Id then picks the unit;
        /// otherwise it is a unit Id. A failed lookup is retried on the next call.
        /// </summary>
        private void Init_Units_Limits()
        {
            if (_str_units.Length > 0)
            {
                if (_limit == null)
                    _limit = ParentProduct.FindLimitVar(_str_units);
                if (_unit == null)
                {
                    if (_limit != null)
                        _unit = ParentProduct.FindUnitVar(_limit.get_unit_Id());
                    else
                        _unit = ParentProduct.FindUnitVar(_str_units);
                }
            }
        }
    }// SettingVar
}
