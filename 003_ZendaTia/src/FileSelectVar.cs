/*
 * Parses a definition of the form ignored;Id;name;file-select;target;help into an id starting with
 * 'F', a display name, file-select text, a target variable name and help text; missing trailing
 * fields keep their empty defaults.
 */
using System;

namespace ZendaTia
{
    public class FileSelectVar : Variable
    {
        private string _FileSelect = "";
        private string _TargetVar = "";
        public FileSelectVar(String strPgn, ProductForm MyParent)
        {
            _prefix = 'F';
            ParentProduct = MyParent;

            string[] str_array1 = strPgn.Split(';');
            if (str_array1.Length > 1)
            {
                Id = str_array1[1];
            }
            if (str_array1.Length > 2)
            {
                _Name = str_array1[2];
            }
            if (str_array1.Length > 3)
            {
                _FileSelect = str_array1[3];
            }
            if (str_array1.Length > 4)
            {
                _TargetVar = str_array1[4];
            }
            if (str_array1.Length > 5)
            {
                strHelp = str_array1[5];
            }
        }
    }
}
