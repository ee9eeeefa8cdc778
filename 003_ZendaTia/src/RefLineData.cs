using System;
using System.Globalization;

namespace ZendaTia
{
    /// <summary>
    /// A labelled vertical line on a plot. Definition format is "tag;plot Id;raw X;text"; the
    /// text's words are stacked above the line. A missing or bad X gives 0.
    /// </summary>
    public class RefLineData
    {
        public double rawValue;
        public string strText = "";

        public RefLineData(string strPgn)
        {
            string[] str_array = strPgn.Split(';');
            if (str_array.Length > 2)
            {
                double.TryParse(str_array[2], NumberStyles.Float, CultureInfo.InvariantCulture, out rawValue);
            }
            if (str_array.Length > 3)
            {
                strText = str_array[3];
            }
        }
    }
}
