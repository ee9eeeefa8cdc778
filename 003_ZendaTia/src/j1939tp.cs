using System;

namespace ZendaTia
{
    /// <summary>
    /// One J1939 transport session (TP.CM/TP.DT). state: 0 idle, 1 sending data packets,
    /// 3 request-to-send sent and waiting for clear-to-send. Received packets are put together
    /// in MffData.
    /// </summary>
    public class j1939tp
    {
        public const int MAX_BYTES = 1785;         // 255 packets of 7 bytes
        public int state;
        public DateTime timestamp;
        public ushort pgn;
        public byte da;
        public ushort exp_bytes;
        public byte exp_packets;
        public ushort bytes;
        public byte packets;
        public byte[] data;
        public byte[] MffData;

        public j1939tp()
        {
            MffData = new byte[MAX_BYTES];
        }
    }
}
