/*
 * Base for all definition-driven variables, holding the id (checked against the subclass's
 * one-letter prefix), display name, help text, edit-dirty flag and parent product. It provides
 * enable lookups through the parent's EnableVar objects. It also converts between numbers and hex
 * text in signed, unsigned and IEEE float or double form, where a hex length of 8 means single
 * precision and 16 means double.
 */
using System;
using System.Text;
using System.Globalization;

namespace ZendaTia
{
    public class Variable
    {
        protected String _Name = "";
        protected char _prefix = ' ';

        /// <summary>
        /// The reply levels are ordered, so subclasses compare them with &lt; and &gt;= to raise or
        /// test a cell's level.
        /// </summary>
        protected const int REPLY_NEVER     = 0; // No data available to send ever.
        protected const int REPLY_LOADED    = 1; // Data is loaded at least once from file.
        protected const int REPLY_VALID     = 2; // Data is valid from reply(read).
        protected const int REPLY_SAVED     = 3; // Data was saved from gui(write).

        private String _id;
        private bool _edit_dirty;
        protected string strEnable = "";
        public string strHelp = "";

        protected ProductForm ParentProduct;

        /// <summary>
        /// Throws when the id is shorter than two characters or its first character isn't this
        /// subclass's _prefix, so subclasses must set _prefix before assigning Id.
        /// </summary>
        protected string validate_id(string id)
        {
            if (id.Length < 2)
                throw new ArgumentException("Variable name requires at least a 2 char name.");
            if (id[0] != _prefix)
                throw new ArgumentException("Variable name requires a '{0}' prefix.", id);
            return id;
        }

        public String Id
        {
            get { return _id; }
            // Normalization runs before validation, so "A007" is stored as "A7".
            set { _id = validate_id(NormalizeId(value)); }
        }

        public void SetDirty(bool status)
        { _edit_dirty = status; }
        public void ClearDirty()
        { _edit_dirty = false; }
        public bool GetDirty()
        { return ( _edit_dirty ); }
        public bool is_english()
        {
            return ParentProduct.IsEnglish();
        }

        public virtual String get_display_name()
        {
            return _Name;
        }

        public virtual void set_display_name(String MyName)
        {
            _Name = MyName;
        }

        public virtual String get_display_unit()
        {
            if (!is_english())
                return "";
            return "";
        }

        public virtual String get_display_value()
        {
            return "";
        }

        /// <summary>
        /// Rewrites a letter-plus-number id without leading zeros; if the rest isn't an int the id
        /// is returned as given, so "Axy" stays "Axy".
        /// </summary>
        public String NormalizeId(string id)
        {
            string strNormId = id;
            if (id.Length >= 2)
            {
                string first_char = id.Substring(0, 1);
                int index_val = 0;
                bool success = int.TryParse(id.Substring(1), out index_val);
                if (success)
                {
                    strNormId = first_char + index_val.ToString();
                }
            }
            return strNormId;
        }

        /// <summary>
        /// Builds a .NET fixed-point format string, so 3 gives "F3".
        /// </summary>
        public String get_fmt_str(int decimal_points)
        {
            return "F" + decimal_points.ToString();
        }

        /// <summary>
        /// Enabled by default when no enable variable is named or the named one isn't found;
        /// otherwise the EnableVar's current evaluation decides.
        /// </summary>
        public bool get_enabled()
        {
            bool bEnable = true;
            if(strEnable.Length > 0)
            {
                EnableVar tEnable = ParentProduct.FindEnableVar(strEnable);
                if (tEnable != null)
                    bEnable = tEnable.is_enabled();
            }
            return (bEnable);
        }

        public bool get_enabled(String strEnableVar)
        {
            bool bEnable = true;
            if (strEnableVar.Length > 0)
            {
                EnableVar tEnable = ParentProduct.FindEnableVar(strEnableVar);
                if (tEnable != null)
                    bEnable = tEnable.is_enabled();
            }
            return (bEnable);
        }

        public EnableVar GetEnableVar()
        {
            EnableVar tEnable = null;
            if (strEnable.Length > 0)
            {
                tEnable = ParentProduct.FindEnableVar(strEnable);
            }
            return (tEnable);
        }

        public string GetEnableMessage()
        {
            string strMessage = "";
            EnableVar MyEnable = GetEnableVar();
            if (MyEnable != null)
            {
                strMessage = MyEnable.GetEnableMsg();
            }
            return (strMessage);
        }

        /// <summary>
        /// The format must be exactly "F", "S" or "U"; anything else gives 0.0.
        /// </summary>
        public double HexToBinary(String strHex, String strFormat)
        {
            double BinData = 0.0;

            if (strFormat == "F")
                BinData = HexToDouble(strHex);
            if (strFormat == "S")
                BinData = HexToSigned(strHex);
            if (strFormat == "U")
                BinData = HexToUnSigned(strHex);
            return (BinData);
        }

        /// <summary>
        /// The sign comes from the width of the text: "FF" gives -1 as 8-bit and "FFFE" gives -2 as
        /// 16-bit; lengths other than 2, 4 or 8, or unparsable text, give 0.0.
        /// </summary>
        protected double HexToSigned(String strHex)
        {
            double BinData = 0.0;
            switch (strHex.Length)
            {
                case 2:
                    SByte TempS08 = 0;
                    SByte.TryParse(strHex, System.Globalization.NumberStyles.HexNumber, null, out TempS08);
                    BinData = TempS08;
                    break;
                case 4:
                    Int16 TempS16 = 0;
                    Int16.TryParse(strHex, System.Globalization.NumberStyles.HexNumber, null, out TempS16);
                    BinData = TempS16;
                    break;
                case 8:
                    Int32 TempS32 = 0;
                    Int32.TryParse(strHex, System.Globalization.NumberStyles.HexNumber, null, out TempS32);
                    BinData = TempS32;
                    break;
            }
            return (BinData);
        }
        /// <summary>
        /// Reads any hex text that fits in 64 bits as unsigned; unparsable or overlong text gives
        /// 0.0.
        /// </summary>
        protected double HexToUnSigned(String strHex)
        {
            UInt64 TempUI = new UInt64();
            UInt64.TryParse(strHex, System.Globalization.NumberStyles.HexNumber, null, out TempUI);
            double BinData = TempUI;
            return (BinData);
        }

        /// <summary>
        /// Rounds to the nearest integer with ties to even; values that don't fit, including NaN,
        /// become Int32.MaxValue.
        /// </summary>
        public int ConvertToInt32(double DblData)
        {
            Int32 result = 0;
            try
            {
                result = Convert.ToInt32(DblData);
            }
            catch
            {
                result = Int32.MaxValue;
            }
            return (result);
        }

        /// <summary>
        /// Truncates toward zero, pads to ByteCnt hex digits and keeps the last ByteCnt, so 300
        /// with 2 gives "2C".
        /// </summary>
        public String FormatHex(double RawData, int ByteCnt)
        {
            int temp = (int)RawData;
            string fmt = "X0" + ByteCnt.ToString("D1");
            string mystr = temp.ToString(fmt);
            int start_ind = (mystr.Length) - ByteCnt;
            if (start_ind < 0) start_ind = 0;
            return (mystr.Substring(start_ind, ByteCnt));
        }

        public String get_hex_string(long RawValue, int ByteCount)
        {
            String strHex = "";

            // The long is formatted as 32 zero-padded hex digits of its 64-bit two's complement,
            // so the last ByteCount characters hold the low digits for positive and negative
            // values alike.
            string strHexVal = string.Format("{0:X32}", RawValue);
            // Get the last ByteCount characters or less of the string.
            strHex = strHexVal.Substring(Math.Max(strHexVal.Length - ByteCount, 0));

            return (strHex);
        }

        /// <summary>
        /// ByteCount 8 writes the value as a single-precision float and 16 as a double. Bytes go
        /// from last to first of BitConverter's output, which is most significant first on
        /// little-endian machines, so 1.0 with 8 gives "3F800000". Other counts give an empty
        /// string.
        /// </summary>
        public String get_hex_string(double RawDouble, int ByteCount)
        {
            String strHex = "";

            if (ByteCount == 8)
            {
                float RawFloat = (float)RawDouble;
                byte[] bArray = BitConverter.GetBytes(RawFloat);
                for (int i = 3; i >= 0; --i)
                {
                    strHex += bArray[i].ToString("X02");
                }
            }
            if (ByteCount == 16)
            {
                byte[] bArray = BitConverter.GetBytes(RawDouble);
                for (int i = 7; i >= 0; --i)
                {
                    strHex += bArray[i].ToString("X02");
                }
            }
            return (strHex);
        }

        /// <summary>
        /// Inverse of get_hex_string(double, int): 8 characters decode as a float and 16 as a
        /// double, with bytes reversed back into BitConverter order; malformed text or any other
        /// length gives 0.
        /// </summary>
        public double HexToDouble(String strHex)
        {
            double BinData = 0;

            if (strHex.Length == 8)
            {
                try
                {
                    byte[] MyBytes = new byte[4];
                    for (int i = 0; i < 4; ++i)
                    {
                        String subStr = strHex.Substring(i * 2, 2);
                        MyBytes[3 - i] = Convert.ToByte(subStr, 16);
                    }
                    BinData = BitConverter.ToSingle(MyBytes, 0);
                }
                catch { }
            }
            if (strHex.Length == 16)
            {
                try
                {
                    byte[] MyBytes = new byte[8];
                    for (int i = 0; i < 8; ++i)
                    {
                        String subStr = strHex.Substring(i * 2, 2);
                        MyBytes[7 - i] = Convert.ToByte(subStr, 16);
                    }
                    BinData = BitConverter.ToDouble(MyBytes, 0);
                }
                catch
                {
                }
            }
            return (BinData);
        }
    }// Variable
}
