using System;

namespace ZendaTia
{
    /// <summary>
    /// One X/Y point of an Algebra result, in raw units.
    /// </summary>
    public class cDblPoint
    {
        public double X;
        public double Y;

        public cDblPoint(double MyX, double MyY)
        {
            X = MyX;
            Y = MyY;
        }
    }
}
