/*
 * Reads a grid's id and its point-count bounds from the definition: items 8 and 9 of the comma
 * list in the third field set MaxPoints and MinPoints.
 */
using System;

namespace ZendaTia
{
    public class GridVar : Variable
    {
        public UInt32 MaxPoints = 1;
        public UInt32 MinPoints = 0;
        public GridVar(String strPgn, ProductForm MyParent)
        {
            _prefix = 'G';
            ParentProduct = MyParent;

            string[] str_array1 = strPgn.Split(';');
            if (str_array1.Length > 1)
            {
                Id = str_array1[1];
            }
            if (str_array1.Length > 2)
            {
                string[] str_array2 = str_array1[2].Split(',');
                if (str_array2.Length > 8)
                {
                    // A present but unparsable item sets the field to 0, because TryParse writes 0
                    // on failure; a missing item keeps the default.
                    UInt32.TryParse(str_array2[8], out MaxPoints);
                }
                if (str_array2.Length > 9)
                {
                    UInt32.TryParse(str_array2[9], out MinPoints);
                }
            }
        }
    }
}
