namespace ZendaTia
{
    /// <summary>
    /// An alert of a product: its number and its text.
    /// </summary>
    public class AlertData
    {
        public int AlertNumber;
        public string AlertText;

        public AlertData(int Number, string Text)
        {
            AlertNumber = Number;
            AlertText = Text;
        }
    }
}
