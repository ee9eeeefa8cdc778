/*
 * Holds a multi-line note as one newline-joined string. SetNotesRowText rebuilds it cell by cell,
 * and get_mff_lines writes it back as one "0209" line per row.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ZendaTia
{
    public class NotesVar : Variable
    {
        private string _DisplayText = "";
        public int MaxBytes;
        public NotesVar(string strVar, string strMax, ProductForm MyParent)
        {
            _prefix = 'N';
            this.ParentProduct = MyParent;
            this.Id = strVar;
            // MaxBytes becomes 0 when strMax does not parse.
            int.TryParse(strMax, out this.MaxBytes);
        }
        public override string get_display_value()
        {
            return _DisplayText;
        }
        public void set_display_text(string strData)
        {
            this._DisplayText = strData;
        }

        public bool compare_display_text(string strData)
        {
            return this._DisplayText == strData;
        }
        public void SetNotesRowText(int Row, int Col, string strText)
        {
            // Row 1, column 1 clears the note, a later row at column 1 starts a new line, and
            // other columns append to the current line. Example: (1,1,"A"), (1,2,"B"), (2,1,"C")
            // gives "AB\nC".
            if (Row == 1 && Col == 1)
            {
                this._DisplayText = "";
            }
            if (Row > 1 && Col == 1)
            {
                this._DisplayText = this._DisplayText + "\n";
            }
            this._DisplayText = this._DisplayText + strText;
        }
        public List<string> get_mff_lines()
        {
            List<string> MffList = new List<string>();
            int Row = 1;
            // Rows are numbered from 1 and all written at column 1; an empty note still yields one
            // line with empty text.
            foreach (string Line in this._DisplayText.Split('\n'))
            {
                MffList.Add("0209;" + this.Id + ";" + Row + ",1;" + Line + ";");
                Row++;
            }
            return MffList;
        }
    }
}
