namespace ZendaTia
{
    public static class Enums
    {
        // The ini keeps the number (FontSize=2 is the default, MEDIUM), so the order is fixed.
        public enum text_sizes
        {
            TEXT_SIZE_LARGEST = 0,
            TEXT_SIZE_LARGER,
            TEXT_SIZE_MEDIUM,
            TEXT_SIZE_SMALLER,
            TEXT_SIZE_SMALLEST
        }
    }
}
