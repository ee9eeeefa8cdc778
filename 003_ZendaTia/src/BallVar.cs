/*
 * Parses a definition of the form ignored;Id;monitor;match into an id starting with 'B', a monitor
 * variable name and a data-match string, and returns the last two unchanged through its getters.
 */
using System;

namespace ZendaTia
{
    public class BallVar : Variable
    {
        private String strMonVar = "";
        private String strDataMatch = "";
        public BallVar(String strPgn, ProductForm MyParent)
        {
            _prefix = 'B';
            ParentProduct = MyParent;

            string[] str_array = strPgn.Split(';');
            if (str_array.Length > 1)
            {
                Id = str_array[1];
            }
            if (str_array.Length > 2)
            {
                strMonVar = str_array[2];
            }
            if (str_array.Length > 3)
            {
                strDataMatch = str_array[3];
            }
        }
        public String GetMonitorSel()
        {
            return (strMonVar);
        }
        public String GetDataMatch()
        {
            return (strDataMatch);
        }
    }// BallVar
}
