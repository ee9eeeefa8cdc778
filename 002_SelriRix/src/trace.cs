/*
 * One named trace of a file, with its points in view_data_list and X taken as time; Form1 plots
 * these points and shifts them in place by file name.
 */
using System.Collections.Generic;

namespace SelriRix
{
    public class trace
    {
        public string name;
        public string filename = "";
        public int channel;
        public List<PointD> view_data_list = new List<PointD>();
        public Form1 TopForm;

        public trace(string name, Form1 owner)
        {
            this.name = name;
            TopForm = owner;
        }

        public void AddPoint(double x, double y)
        {
            view_data_list.Add(new PointD(x, y));
        }
    }
}
