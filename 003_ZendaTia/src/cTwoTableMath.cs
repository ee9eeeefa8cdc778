namespace ZendaTia
{
    /// <summary>
    /// One "export to table" link from a 0120 line: source table Id, destination table Id and the
    /// line's third field, kept as given.
    /// </summary>
    public class cTwoTableMath
    {
        public string strSrcTable;
        public string strDstTable;
        public string strAssign;

        public cTwoTableMath(string MySrc, string MyDst, string MyAssign)
        {
            strSrcTable = MySrc;
            strDstTable = MyDst;
            strAssign = MyAssign;
        }
    }
}
