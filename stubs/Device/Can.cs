// Stand-in for the product on a J1939 CAN bus, as ZendaTia's CanHub speaks to it through the PCAN
// stand-in (stubs/PCAN): frames over UDP loopback, received on 127.0.0.1:47012 and sent to
// 127.0.0.1:47011, 14 bytes each: ID (uint32 little-endian), MSGTYPE (2: extended), LEN, DATA[8].
// "--can <address>" (hex) makes the device a node at that address instead of a serial port: it
// answers the request for Address Claimed, takes ZendaTia's (0xF9) text lines on the proprietary A
// PGN 0xEF00 (through TP.CM RTS/CTS and TP.DT when longer than 8 bytes) into Handle, and sends its
// answers, "HF9<address>...", back the same way, one transport session at a time.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Mono.Unix;
using Mono.Unix.Native;

namespace Device
{
    partial class Device
    {
        const byte Hub = 0xF9;                  // ZendaTia's address
        const int T3 = 1250;                    // J1939 transport timeout (ms) for a clear-to-send or the end ack
        string CanNode;                         // this node's address in hex, from --can
        byte Node;
        UdpClient bus;
        readonly IPEndPoint Adapter = new IPEndPoint(IPAddress.Loopback, 47011);
        readonly BlockingCollection<byte[]> Outgoing = new BlockingCollection<byte[]>();  // answers to send
        readonly BlockingCollection<byte[]> HubCm = new BlockingCollection<byte[]>();     // the hub's TP.CM to the session being sent
        readonly List<byte> canLine = new List<byte>();
        byte[] rxData;                          // the transport session being received
        int rxPackets;

        void RunCan()
        {
            Node = byte.Parse(CanNode, NumberStyles.HexNumber);
            Address = Node.ToString("X2");
            if (SerialNumber == null) SerialNumber = "1000" + Address;
            bus = new UdpClient(new IPEndPoint(IPAddress.Loopback, 47012));
            Console.WriteLine("{0} {1} S/N {2} on the CAN bus at address {3} (UDP 127.0.0.1:47012)", PartNumber, Description, SerialNumber, Address);
            new Thread(ReadCan) { IsBackground = true }.Start();
            new Thread(SendCan) { IsBackground = true }.Start();
            new Thread(ReadConsole) { IsBackground = true }.Start();
            UnixSignal[] signals = { new UnixSignal(Signum.SIGINT), new UnixSignal(Signum.SIGTERM) };
            while (!stopping)
            {
                if (UnixSignal.WaitAny(signals, 200) < signals.Length) stopping = true;
            }
            bus.Close();
            Console.WriteLine("stopped");
        }

        /// <summary>The frames ZendaTia sends to this node or to all.</summary>
        void ReadCan()
        {
            IPEndPoint from = null;
            while (!stopping)
            {
                byte[] f;
                try { f = bus.Receive(ref from); }
                catch (SocketException) { continue; }
                catch (ObjectDisposedException) { return; }
                if (f.Length != 14 || f[4] != 2) continue;
                uint id = (uint)(f[0] | f[1] << 8 | f[2] << 16 | f[3] << 24);
                int pf = (int)(id >> 16) & 0xFF, da = (int)(id >> 8) & 0xFF;
                if ((id & 0xFF) != Hub || pf >= 0xF0 || (da != Node && da != 0xFF)) continue;
                byte[] d = new byte[Math.Min((int)f[5], 8)];
                Array.Copy(f, 6, d, 0, d.Length);
                switch (pf)
                {
                    case 0xEA:      // request, for the PGN in its data: Address Claimed (0x00EE00)
                        if (d.Length > 2 && d[0] == 0x00 && d[1] == 0xEE && d[2] == 0x00) Send(0xEE, 0xFF, Name());
                        break;
                    case 0xEC:      // TP.CM: a request-to-send is cleared for all its packets at once
                        if (d[0] == 0x10)
                        {
                            rxData = new byte[d[1] | d[2] << 8];
                            rxPackets = d[3];
                            Send(0xEC, Hub, 0x11, d[3], 1, 0xFF, 0xFF, d[5], d[6], d[7]);
                        }
                        else HubCm.Add(d);
                        break;
                    case 0xEB:      // TP.DT: packet n holds bytes (n-1)*7 on; the last is acknowledged
                        if (rxData == null || d[0] < 1 || d[0] > rxPackets) break;
                        int at = (d[0] - 1) * 7;
                        Array.Copy(d, 1, rxData, at, Math.Max(0, Math.Min(7, rxData.Length - at)));
                        if (d[0] == rxPackets)
                        {
                            Send(0xEC, Hub, 0x13, (byte)rxData.Length, (byte)(rxData.Length >> 8), (byte)rxPackets, 0xFF, 0x00, 0xEF, 0x00);
                            CanText(rxData);
                            rxData = null;
                        }
                        break;
                    case 0xEF:      // proprietary A: text of up to 8 bytes in one frame
                        CanText(d);
                        break;
                }
            }
        }

        /// <summary>Received text, split into lines at '\n' as on the serial port.</summary>
        void CanText(byte[] bytes)
        {
            foreach (byte b in bytes)
            {
                if (b == '\n')
                {
                    Handle(Encoding.UTF8.GetString(canLine.ToArray()), text => Outgoing.Add(Encoding.UTF8.GetBytes(text)));
                    canLine.Clear();
                }
                else if (b != '\r' && b != 0) canLine.Add(b);
            }
        }

        /// <summary>
        /// Sends the answers in turn: up to 8 bytes in one frame, else a request-to-send, the packets
        /// each clear-to-send asks for, until the end ack or an abort; with no answer within T3 the
        /// session is aborted (reason 3, timeout) and the next answer goes.
        /// </summary>
        void SendCan()
        {
            foreach (byte[] data in Outgoing.GetConsumingEnumerable())
            {
                if (data.Length <= 8)
                {
                    Send(0xEF, Hub, data);
                    continue;
                }
                int packets = (data.Length + 6) / 7;
                byte[] cm;
                while (HubCm.TryTake(out cm)) { }   // left from an ended session
                Send(0xEC, Hub, 0x10, (byte)data.Length, (byte)(data.Length >> 8), (byte)packets, 0xFF, 0x00, 0xEF, 0x00);
                while (HubCm.TryTake(out cm, T3) && cm[0] == 0x11)
                {
                    for (int p = cm[2]; p < cm[2] + cm[1] && p <= packets; p++)
                    {
                        byte[] dt = new byte[8];
                        dt[0] = (byte)p;
                        Array.Copy(data, (p - 1) * 7, dt, 1, Math.Min(7, data.Length - (p - 1) * 7));
                        Send(0xEB, Hub, dt);
                    }
                }
                if (cm == null) Send(0xEC, Hub, 0xFF, 0x03, 0xFF, 0xFF, 0xFF, 0x00, 0xEF, 0x00);
            }
        }

        /// <summary>One frame from this node: priority 6, PDU1 format (PF, destination), extended ID.</summary>
        void Send(int pf, byte da, params byte[] data)
        {
            uint id = 0x18000000u | (uint)pf << 16 | (uint)da << 8 | Node;
            byte[] f = new byte[14];
            for (int i = 0; i < 4; i++) f[i] = (byte)(id >> (8 * i));
            f[4] = 2;
            f[5] = (byte)data.Length;
            Array.Copy(data, 0, f, 6, data.Length);
            bus.Send(f, f.Length, Adapter);
        }

        /// <summary>The J1939 NAME of its address claim: the identity number (21 bits) is its serial number.</summary>
        byte[] Name()
        {
            long sn;
            long.TryParse(SerialNumber, out sn);
            return BitConverter.GetBytes(sn & 0x1FFFFF);
        }
    }
}
