// Stand-in for PEAK's PCAN-Light wrapper (Peak.Can.Light.PCAN_USB over PCAN_USB.dll) and the
// PCAN-USB adapter. Only the members CanMain.cs (CanHub) calls. There is no bus: each frame
// written goes over UDP loopback to 127.0.0.1:47012, where the device stand-in listens, and the
// frames it sends to 127.0.0.1:47011 are queued for Read. A frame is 14 bytes: ID (uint32
// little-endian), MSGTYPE (1 byte), LEN (1 byte), DATA (8 bytes).
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Peak.Can.Light
{
    public static class PCAN_USB
    {
        public const uint ERR_OK = 0x0000;
        public const uint ERR_QRCVEMPTY = 0x0020;      // receive queue is empty
        public const uint ERR_HWINUSE = 0x0400;        // the loopback port is taken
        public const uint ERR_ILLHW = 0x1400;          // not initialized

        public struct TPCANMsg
        {
            public uint ID;
            public byte MSGTYPE;
            public byte LEN;
            public byte[] DATA;
        }

        private static readonly IPEndPoint Local = new IPEndPoint(IPAddress.Loopback, 47011);
        private static readonly IPEndPoint Device = new IPEndPoint(IPAddress.Loopback, 47012);
        private static UdpClient client;
        private static readonly Queue<TPCANMsg> RxQueue = new Queue<TPCANMsg>();

        // btr (bit timing) and type (standard/extended) have no meaning on loopback.
        public static uint Init(ushort btr, int type)
        {
            try { client = new UdpClient(Local); }
            catch (SocketException) { return ERR_HWINUSE; }
            lock (RxQueue) RxQueue.Clear();
            Thread rx = new Thread(ReceiveLoop);
            rx.IsBackground = true;
            rx.Start(client);
            return ERR_OK;
        }

        public static uint Status()
        {
            return client != null ? ERR_OK : ERR_ILLHW;
        }

        public static uint Close()
        {
            UdpClient c = client;
            client = null;
            if (c != null) c.Close();
            return ERR_OK;
        }

        public static uint Read(out TPCANMsg msg)
        {
            lock (RxQueue)
            {
                if (RxQueue.Count == 0)
                {
                    msg = new TPCANMsg();
                    msg.DATA = new byte[8];
                    return ERR_QRCVEMPTY;
                }
                msg = RxQueue.Dequeue();
                return ERR_OK;
            }
        }

        public static uint Write(ref TPCANMsg msg)
        {
            UdpClient c = client;
            if (c == null) return ERR_ILLHW;
            byte[] frame = new byte[14];
            for (int i = 0; i < 4; i++) frame[i] = (byte)(msg.ID >> (8 * i));     // little-endian
            frame[4] = msg.MSGTYPE;
            frame[5] = msg.LEN;
            for (int i = 0; i < 8 && msg.DATA != null && i < msg.DATA.Length; i++)
                frame[6 + i] = msg.DATA[i];
            try { c.Send(frame, frame.Length, Device); }
            catch (ObjectDisposedException) { return ERR_ILLHW; }
            catch (SocketException) { }     // no device listening: the frame is lost, as on an empty bus
            return ERR_OK;
        }

        private static void ReceiveLoop(object state)
        {
            UdpClient c = (UdpClient)state;
            IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
            while (client == c)
            {
                byte[] frame;
                try { frame = c.Receive(ref from); }
                catch (SocketException) { continue; }          // e.g. Windows' report of an unreachable port
                catch (ObjectDisposedException) { break; }
                if (frame.Length != 14) continue;
                TPCANMsg msg = new TPCANMsg();
                msg.ID = (uint)(frame[0] | frame[1] << 8 | frame[2] << 16 | frame[3] << 24);
                msg.MSGTYPE = frame[4];
                msg.LEN = frame[5];
                msg.DATA = new byte[8];
                Array.Copy(frame, 6, msg.DATA, 0, 8);
                lock (RxQueue) RxQueue.Enqueue(msg);
            }
        }
    }
}
