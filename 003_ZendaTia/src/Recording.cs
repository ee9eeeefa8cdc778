namespace ZendaTia
{
    /// <summary>
    /// One recording the product lists: its name, its size in KB, and whether the user marked it
    /// for transfer or deletion.
    /// </summary>
    public class Recording
    {
        public string Name;
        public int Size;
        public bool Xfer;
        public bool Delete;

        public Recording(string MyName, int MySizeKB)
        {
            Name = MyName;
            Size = MySizeKB;
        }
    }
}
