/*
 * Holds one monitored value as a raw double and turns it into display numbers or text through a
 * UnitVar found lazily from the product. Most accessors first call Init_Units_Limits. That method
 * resolves the unit either through a LimitVar named by the data-units field or directly by that
 * name, and caches what it finds. Display strings come from the unit conversion plus either a
 * decimal format or a lookup in a comma list of replacement texts. Gauge arcs keep math
 * expressions that GetArcValue evaluates through the product's algebra and converts with the same
 * unit.
 */
using System;
using System.Collections.Generic;

namespace ZendaTia
{
    public class MonitorVar : Variable
    {
        private UnitVar _unit;
        private LimitVar _limit;
        /// <summary>
        /// Holds the expanded _text_replace, filled on first use by get_replace_text and reused
        /// afterwards.
        /// </summary>
        private string[] _expanded_text;
        private double _raw_value;
        private string _str_data_units = "";
        /// <summary>
        /// A comma list of texts indexed by the integer display value; when it is not empty, it
        /// replaces numeric formatting.
        /// </summary>
        private string _text_replace = "";
        /// <summary>
        /// Set by AddGageArc: the F pair for a function starting with F, the B pair for one
        /// starting with B.
        /// </summary>
        public string strArcMathFA = "";
        public string strArcMathFB = "";
        public string strArcMathBA = "";
        public string strArcMathBB = "";
        public string strBlinkMath = "";
        public MonitorVar(string strPgn, ProductForm MyParent)
        {
            this._prefix = 'M';
            this.ParentProduct = MyParent;
            // Fields are 1 Id, 2 "name,units,replace", 3 strEnable and 4 strHelp. Example:
            // "x;M7;Speed,L3;;H12" gives Name Speed, units L3, an empty enable and help H12.
            string[] strFields = strPgn.Split(';');
            if (strFields.Length > 1)
            {
                this.Id = strFields[1];
            }
            if (strFields.Length > 2)
            {
                var DataFields = strFields[2].Split(',');
                if (DataFields.Length >= 1)
                {
                    this._Name = DataFields[0];
                }
                if (DataFields.Length >= 2)
                {
                    this._str_data_units = DataFields[1];
                }
                if (DataFields.Length >= 3)
                {
                    this._text_replace = DataFields[2];
                }
            }
            if (strFields.Length > 3)
            {
                this.strEnable = strFields[3];
            }
            if (strFields.Length > 4)
            {
                this.strHelp = strFields[4];
            }
        }
        public int get_hex_byte_cnt()
        {
            // Two bytes are used when no unit is resolved.
            int CNT = 2;
            this.Init_Units_Limits();
            if (this._unit != null)
            {
                CNT = this._unit.get_hex_byte_count();
            }
            return CNT;
        }
        public void set_raw_data(double RawData)
        {
            this._raw_value = RawData;
        }
        public double get_raw_data()
        {
            return this._raw_value;
        }
        public override string get_display_value()
        {
            return this.RawToDisplayStr(this._raw_value);
        }
        public string get_display_value(int languageSelect)
        {
            return this.RawToDisplayStr(this._raw_value, languageSelect);
        }
        /// <summary>
        /// The bool value is not read, so any call takes the path without text replacement.
        /// </summary>
        public string get_display_value(bool NoTextReplace)
        {
            return this.RawToDisplayStr(this._raw_value, true);
        }

        public double get_display_dbl()
        {
            double display_value = 0;
            this.Init_Units_Limits();
            // Without a unit, the raw value is returned unchanged.
            display_value = (_unit == null ? _raw_value : _unit.get_display_value(_raw_value));
            return display_value;
        }

        /// <summary>
        /// Computes the same value as get_display_dbl.
        /// </summary>
        public double get_monitor_dbl()
        {
            double display_value = 0;
            this.Init_Units_Limits();
            display_value = (_unit == null ? _raw_value : _unit.get_display_value(_raw_value));
            return display_value;
        }

        public double get_monitor_dbl(int LanguageSelect)
        {
            double display_value = 0;
            this.Init_Units_Limits();
            display_value = (_unit == null ? _raw_value : _unit.get_display_value(_raw_value, LanguageSelect));
            return display_value;
        }
        public override string get_display_unit()
        {
            this.Init_Units_Limits();
            if (this._unit != null)
            {
                return this._unit.get_display_unit();
            }
            return "";
        }
        public string get_display_unit(int LanguageSelect)
        {
            this.Init_Units_Limits();
            if (this._unit != null)
            {
                return this._unit.get_display_unit(LanguageSelect);
            }
            return "";
        }

        public int get_language_count()
        {
            int Count = 1;
            this.Init_Units_Limits();
            if (this._unit != null)
            {
                Count = this._unit.get_language_count();
            }
            return Count;
        }

        public List<cUnitLang> get_language_list()
        {
            this.Init_Units_Limits();
            if (this._unit != null)
            {
                return this._unit.get_language_list();
            }
            // Callers must handle null when no unit is resolved.
            return null;
        }
        public int get_unique_language_count()
        {
            int Count = 1;
            this.Init_Units_Limits();
            if (this._unit != null)
            {
                Count = this._unit.get_unique_language_count();
            }
            return Count;
        }
        public cUnitLang get_language_var(int LangSelect)
        {
            // This overload does not call Init_Units_Limits, so it returns null until another
            // accessor has resolved the unit.
            cUnitLang MyVar = null;
            if (this._unit != null)
            {
                MyVar = this._unit.get_language_var(LangSelect);
            }
            return MyVar;

        }
        public string RawToDisplayStr(double RawData)
        {
            string DisplayStr = "";
            this.Init_Units_Limits();
            double DisplayValue = (this._unit == null ? this._raw_value : this._unit.get_display_value(RawData));
            // Text replacement takes precedence over decimal formatting.
            if (this._text_replace.Length > 0)
            {
                DisplayStr = this.get_replace_text(DisplayValue);
            }
            else
            {
                DisplayStr = DisplayValue.ToString(this.get_fmt_str(this.get_decimal_places()));
            }
            return DisplayStr;
        }
        public string RawToDisplayStr(double RawData, int LanguageSelect)
        {
            string DisplayStr = "";
            this.Init_Units_Limits();
            double DisplayValue = (this._unit == null ? this._raw_value : this._unit.get_display_value(RawData, LanguageSelect));
            if (this._text_replace.Length > 0)
            {
                DisplayStr = this.get_replace_text(DisplayValue);
            }
            else
            {
                DisplayStr = DisplayValue.ToString(this.get_fmt_str(this.get_decimal_places(LanguageSelect)));
            }
            return DisplayStr;
        }
        /// <summary>
        /// This overload always formats the number, even when replacement texts exist.
        /// </summary>
        public string RawToDisplayStr(double RawData, bool NoTextReplace)
        {
            string DisplayStr = "";
            this.Init_Units_Limits();
            double DisplayValue = (this._unit == null ? this._raw_value : this._unit.get_display_value(RawData));
            DisplayStr = DisplayValue.ToString(this.get_fmt_str(this.get_decimal_places()));
            return DisplayStr;
        }
        public string get_replace_text(double BinData)
        {
            // Convert.ToInt32 rounds to the nearest integer and sends halves to the even one, so
            // 2.5 picks index 2 and 3.5 picks index 4.
            int lookup = System.Convert.ToInt32(BinData);
            if (this._text_replace.Length > 0)
            {
                // ExpandAll runs only on the first lookup, and its result is cached in
                // _expanded_text.
                if (this._expanded_text == null)
                {
                    string text = this.ParentProduct.ExpandAll(this._text_replace);
                    this._expanded_text = text.Split(',');
                }
                // Example: with replacement "Off,On", 1 maps to On, while 2 or -1 fall back to
                // their digits.
                if (this._expanded_text != null && lookup >= 0 && lookup < this._expanded_text.Length)
                {
                    return this._expanded_text[lookup];
                }
            }
            return lookup.ToString();
        }
        /// <summary>
        /// Reads the cached unit without resolving it, so callers resolve first. With no unit,
        /// values are shown with 0 decimals.
        /// </summary>
        public int get_decimal_places()
        {
            if (this._unit != null)
            {
                return this._unit.get_decimal_places();
            }
            return 0;
        }
        public int get_decimal_places(int LanguageSelect)
        {
            if (this._unit != null)
            {
                return this._unit.get_decimal_places(LanguageSelect);
            }
            return 0;
        }
        public cUnitLang get_unit_lang()
        {
            this.Init_Units_Limits();
            if (this._unit != null)
            {
                return this._unit.get_unit_lang();
            }
            return null;
        }
        public void AddGageArc(string strMathA, string strMathB, string strFunc)
        {
            // Strings starting with anything other than F or B are ignored.
            if (strFunc.StartsWith("F"))
            {
                this.strArcMathFA = strMathA;
                this.strArcMathFB = strMathB;
            }
            if (strFunc.StartsWith("B"))
            {
                this.strArcMathBA = strMathA;
                this.strArcMathBB = strMathB;
            }

        }
        public double GetArcValue(string strMath)
        {
            double DispVal = this._raw_value;
            this.Init_Units_Limits();
            // An empty expression leaves Value at 0, which is then converted through the unit.
            double Value = 0;
            if (strMath.Length > 0)
            {
                cXyList DataList = this.ParentProduct.ProductAlgebra.CalcVarMath(strMath);
                Value = DataList.Value;
            }
            if (this._unit != null)
            {
                DispVal = this._unit.get_display_value(Value);
            }
            return DispVal;
        }
        public string get_format()
        {
            string strResult = "";
            this.Init_Units_Limits();
            if (this._unit != null)
            {
                strResult = this._unit.get_format();
            }
            return strResult;
        }
        public double HexToRawData(string strHex)
        {
            double Result = 0;
            // An empty format is passed on when no unit is resolved.
            string strFormat = this.get_format();
            Result = this.HexToBinary(strHex, strFormat);
            return Result;
        }
        /// <summary>
        /// Results are cached only when found, so a missing limit or unit is searched again on
        /// every call. An empty units field skips resolution entirely and leaves the raw value
        /// unconverted.
        /// </summary>
        public void Init_Units_Limits()
        {
            if (this._str_data_units.Length > 0)
            {
                if (this._limit == null)
                {
                    this._limit = this.ParentProduct.FindLimitVar(this._str_data_units);
                }
                if (this._unit == null)
                {
                    // A limit, when found, supplies the unit id; otherwise the data-units name
                    // itself is tried as a unit id.
                    if (_limit != null)
                    {
                        this._unit = this.ParentProduct.FindUnitVar(this._limit.get_unit_Id());
                    }
                    else
                    {
                        this._unit = this.ParentProduct.FindUnitVar(this._str_data_units);
                    }
                }
            }
        }


    }
}
