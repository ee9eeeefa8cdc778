namespace SelriRix
{
    /// <summary>
    /// A point of a trace in double precision. A value type: a copy taken from a list is changed
    /// on its own and written back.
    /// </summary>
    public struct PointD
    {
        public double X { get; set; }
        public double Y { get; set; }

        public PointD(double x, double y)
        {
            X = x;
            Y = y;
        }
    }
}
