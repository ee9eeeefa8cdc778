using System.IO.Ports;
using System.Windows.Forms;

namespace ZendaTia

{
    public class PlotLog
    {
        public int TraceSel;
        public int RowSel;
        public int ColSel;

        public PlotLog(int MyTraceSel, int MyRowSel, int MyColSel)
        {
            TraceSel = MyTraceSel;
            RowSel = MyRowSel;
            ColSel = MyColSel;
        }
    }
}
