/*
 * Ties a toolbar button to an integer value and turns that value into display text by indexing a
 * comma list. The list is taken from the definition's replace field after the parent's ExpandAll.
 * The definition reads ignored;Id;replace;help, and the id must start with 'K'.
 */
using System;

namespace ZendaTia
{
    public class ButtonVar : Variable
    {
        private string _text_replace = "";
        private string[] _expanded_text;
        private int _raw_value;
        public System.Windows.Forms.ToolStripButton ToolButton;

        public ButtonVar(String strPgn, System.Windows.Forms.ToolStripButton MyButton, ProductForm MyParent)
        {
            _prefix = 'K';
            ParentProduct = MyParent;

            ToolButton = MyButton;

            string[] str_array = strPgn.Split(';');
            if (str_array.Length > 1)
            {
                Id = str_array[1];
            }
            if (str_array.Length > 2)
            {
                _text_replace = str_array[2];
            }
            if (str_array.Length > 3)
            {
                strHelp = str_array[3];
            }
        }

        public String get_display_text()
        {
            return (get_replace_text(_raw_value));
        }
        public void set_raw_data(int RawData)
        {
            _raw_value = RawData;
        }

        public int get_raw_data()
        {
            return (_raw_value);
        }

        /// <summary>
        /// Returns empty text when no replace list is defined, whereas get_display_text shows the
        /// number in that case.
        /// </summary>
        public String RawToDisplayStr(int RawData)
        {
            string result = "";
            if (_text_replace.Length > 0)
            {
                result = get_replace_text(RawData);
            }
            return result;
        }

        /// <summary>
        /// The expanded list is built once and cached, and the value is rounded to an int: list
        /// "Off,On" with 1 gives "On", while values outside the list give the number as text.
        /// </summary>
        public string get_replace_text(double BinData)
        {
            int RawData = Convert.ToInt32(BinData);
            String strRetVal = RawData.ToString();
            if (_text_replace.Length > 0)
            {
                if (_expanded_text == null)
                {
                    string tempstr = ParentProduct.ExpandAll(_text_replace);
                    _expanded_text = tempstr.Split(',');
                }
                if (_expanded_text != null)
                {
                    if (RawData >= 0 && RawData < _expanded_text.Length)
                        return (_expanded_text[RawData]);
                }
            }
            return (strRetVal);
        }
    }
}
