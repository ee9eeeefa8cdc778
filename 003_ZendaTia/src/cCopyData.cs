namespace ZendaTia
{
    /// <summary>
    /// One copied table cell: its grid row and column and the value it showed.
    /// </summary>
    public class cCopyData
    {
        public int Row;
        public int Col;
        public object Value;

        public cCopyData(int MyRow, int MyCol, object MyValue)
        {
            Row = MyRow;
            Col = MyCol;
            Value = MyValue;
        }
    }
}
