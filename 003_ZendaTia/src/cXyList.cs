using System;
using System.Collections.Generic;

namespace ZendaTia
{
    /// <summary>
    /// An Algebra result: a single Value, or a list of X/Y points when the expression names a
    /// trace. A point list leaves Value at 0.
    /// </summary>
    public class cXyList
    {
        public double Value;
        public List<cDblPoint> PointList = new List<cDblPoint>();

        public int GetXyCount()
        {
            return PointList.Count;
        }
    }
}
