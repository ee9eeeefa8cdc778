using System;
using System.Collections.Generic;

namespace ZendaTia
{
    /// <summary>
    /// The viewer's trace select dialog (a multi-select list with OK and Cancel), listing the
    /// given names.
    /// </summary>
    public class DialogTraceSelect : SelriRix.TraceSelectForm
    {
        public DialogTraceSelect(List<string> strNameList)
        {
            foreach (string strName in strNameList)
            {
                lbTraces.Items.Add(strName);
            }
        }

        public List<string> GetSelectList()
        {
            List<string> SelectList = new List<string>();
            foreach (object MyItem in lbTraces.SelectedItems)
            {
                SelectList.Add(MyItem.ToString());
            }
            return SelectList;
        }
    }
}
