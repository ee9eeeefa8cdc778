namespace ZendaTia
{
    /// <summary>
    /// One J1939 message: priority, PGN (for PDU1 PGNs without the destination byte),
    /// destination and source address, and its payload. dlc above 8 makes TransmitJ1939 send it
    /// through the transport protocol.
    /// </summary>
    public class j1939msg
    {
        public byte prio;
        public ushort pgn;
        public byte da;
        public byte sa;
        public ushort dlc;
        public byte[] data;

        public j1939msg()
        {
            data = new byte[8];
        }
    }
}
