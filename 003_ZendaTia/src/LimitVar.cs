/*
 * Parses one semicolon-separated limit definition into an id, a unit id and a raw minimum and
 * maximum. MonitorVar reads the unit id through get_unit_Id to find its unit.
 */
using System;

namespace ZendaTia
{
    public class LimitVar : Variable
    {
        private double _raw_min;
        private double _raw_max;
        private int _lock;
        private string _str_units = "";

        public LimitVar(string strPgn, ProductForm MyParent)
        {
            this._prefix = 'L';
            this.ParentProduct = MyParent;
            // Field 0 is skipped. Example: "x;L4;U2;0,100,1" gives Id L4, units U2, min 0, max 100
            // and lock 1.
            string[] strFields = strPgn.Split(';');
            if (strFields.Length > 1)
            {
                this.Id = strFields[1];
            }
            if (strFields.Length > 2)
            {
                this._str_units = strFields[2];
            }
            if (strFields.Length > 3)
            {
                var LimitFields = strFields[3].Split(',');
                // Min and max are read only when both are present, and a value that fails to parse
                // becomes 0.
                if (LimitFields.Length > 1)
                {
                    double.TryParse(LimitFields[0], out this._raw_min);
                    double.TryParse(LimitFields[1], out this._raw_max);
                    if (LimitFields.Length > 2)
                    {
                        int.TryParse(LimitFields[2], out this._lock);
                    }
                }
            }
        }
        public double get_raw_min()
        {
            return this._raw_min;
        }
        public double get_raw_max()
        {
            return this._raw_max;
        }
        public string get_unit_Id()
        {
            return this._str_units;
        }
    }
}
