/*
 * Holds three text values, Number, Mac and Name, which default to empty and are set together by
 * the constructor.
 */
namespace ZendaTia
{
    public class BtData
    {
        public string Number = "";
        public string Mac = "";
        public string Name = "";
        public BtData(string MyNumber, string MyMac, string MyName)
        {
            Number = MyNumber;
            Mac = MyMac;
            Name = MyName;
        }
    }
}
