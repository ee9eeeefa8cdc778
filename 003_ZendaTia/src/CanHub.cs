using System;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Runtime;
using System.IO.Ports;
using System.IO;
using System.Collections.Generic;
using System.Globalization;

namespace ZendaTia
{
    /// <summary>
    /// The PCAN-USB adapter on a J1939 bus: finds the product nodes (address claims) for
    /// main_hub.CanAddressQue and carries their text lines, which PortControl reads and writes for
    /// the CANxx ports, on the proprietary A PGN (0xEF00), through J1939 transport when longer than
    /// 8 bytes.
    /// </summary>
    public class CanHub
    {
        // constants
        private const byte MY_SA = 0xF9;                                // this application address
        private const uint MEM_CMD_ERASE = 0;
        private const uint MEM_CMD_READ = 1;
        private const uint MEM_CMD_WRITE = 2;
        private const uint MEM_CMD_STATUS_REQ = 3;
        private const uint MEM_CMD_OP_COMPLETE = 4;
        private const uint MEM_CMD_OP_FAIL = 5;
        private const uint MEM_CMD_BOOT_LOAD = 6;
        private const uint MEM_CMD_EDCP_GEN = 7;
        private const uint MEM_SPACE_FLASH = 0;
        private const uint MEM_SPACE_EEPROM = 1;
        private const uint MEM_SPACE_APP_CKS = 2;
        private const uint MEM_SPACE_PN_SN = 3;
        private const int MAX_ID_LIST_CNT = 5000;
        // locally scoped variables
        private bool rx_thread_exit;
        private bool tx_thread_exit;
        private bool can_init;
        private bool memory_response;
        private uint product_edcp;
        private j1939tp j1939_tp;                   // transmit session
        private j1939tp j1939_rx;                   // receive session of the text lines sent to MY_SA
        private MainHub main_hub;
        private Thread rx_thread;
        private Thread tx_thread;
        private string RxText = "";
        private object _mutex_rx_text = new object();
        private List<int> FoundAddrList = new List<int>();
        private int DiscoveryTics;
        private String FilePath = "";


        private bool AbortUpdate;
        private String strMffReply = "";
        private String MffPartNumber = "";
        private String MffPartDescription = "";


        public int ModuleAddr = 0x80;                               // default module address is 128
        /// <summary>
        /// The constructor starts both threads at once, unless the driver DLL is missing; they run
        /// until ShutDown sets their exit flags. They are background threads, so they never keep
        /// the process alive.
        /// </summary>
        public CanHub(MainHub MyMainHub)
        {
            main_hub = MyMainHub;
            j1939_tp = new j1939tp();
            j1939_rx = new j1939tp();

            // check for the required CAN driver DLL file
            if (!CheckForDLL())
                return;

            // start the receiver thread
            rx_thread = new Thread(this.RxThread);
            rx_thread.Priority = ThreadPriority.AboveNormal;
            rx_thread.IsBackground = true;
            rx_thread.Start();

            // start the transmitter thread
            tx_thread = new Thread(this.TxThread);
            tx_thread.Priority = ThreadPriority.Highest;
            tx_thread.IsBackground = true;
            tx_thread.Start();
        }

        public void ShutDown()
        {
            rx_thread_exit = true;
            tx_thread_exit = true;
            if (rx_thread != null)
                rx_thread.Join();
            if (tx_thread != null)
                tx_thread.Join();
            if (can_init)
                Peak.Can.Light.PCAN_USB.Close();
            can_init = false;
        }

        /// <summary>
        /// Every 100 ms. A request-to-send with no clear-to-send after 1250 ms (J1939 T3) is
        /// aborted, so the next line can go. Once a second while PCAN is on, the nodes that
        /// answered the last address request are published and every node is asked again.
        /// </summary>
        public void TicTimer()
        {
            if ((j1939_tp.state == 3) && (DateTime.Now > j1939_tp.timestamp.AddMilliseconds(1250)))
            {
                j1939_tp.state = 0;
                SendTpAbort(j1939_tp.da, j1939_tp.pgn);
            }
            if (can_init && main_hub.EnablePcanFlag && (++DiscoveryTics >= 10))
            {
                DiscoveryTics = 0;
                lock (FoundAddrList)
                {
                    main_hub.CanAddressQue.Enqueue(FoundAddrList);
                    FoundAddrList.Clear();
                }
                // Request (PGN 0xEA00) to all (0xFF) for the Address Claimed PGN 0x00EE00
                j1939msg txmsg = new j1939msg();
                txmsg.prio = 0x18;
                txmsg.pgn = 0xEA00;
                txmsg.da = 0xFF;
                txmsg.sa = MY_SA;
                txmsg.dlc = 3;
                txmsg.data[0] = 0x00;
                txmsg.data[1] = 0xEE;
                txmsg.data[2] = 0x00;
                TransmitJ1939(txmsg);
            }
        }

        /// <summary>
        /// The text received from the product nodes since the last call.
        /// </summary>
        public string canReadSerial()
        {
            lock (_mutex_rx_text)
            {
                string strText = RxText;
                RxText = "";
                return strText;
            }
        }

        /// <summary>
        /// Sends one product line to the node its header names ("HF9<node>...", or "H<node>F9..."
        /// in group 07). False while the adapter is down or a transport session is still sending,
        /// and the caller tries again.
        /// </summary>
        public bool canSendSerial(string strLine)
        {
            int da = ModuleAddr;
            if (strLine.Length >= 5)
            {
                string strAddr = (strLine.Substring(1, 2) == "F9") ? strLine.Substring(3, 2) : strLine.Substring(1, 2);
                if (!int.TryParse(strAddr, NumberStyles.HexNumber, null, out da))
                    da = ModuleAddr;
            }
            j1939msg txmsg = new j1939msg();
            txmsg.prio = 0x18;
            txmsg.pgn = 0xEF00;                     // proprietary A
            txmsg.da = (byte)da;
            txmsg.sa = MY_SA;
            txmsg.data = Encoding.Default.GetBytes(strLine);
            txmsg.dlc = (ushort)txmsg.data.Length;
            // each CANxx port sends from its own thread, and there is one transmit session
            lock (j1939_tp)
            {
                if (!can_init || (j1939_tp.state != 0))
                    return false;
                TransmitJ1939(txmsg);
            }
            return true;
        }

        private void AddRxText(byte[] bytes, int count)
        {
            lock (_mutex_rx_text)
            {
                RxText += Encoding.Default.GetString(bytes, 0, count);
            }
        }

        // A TP.DT packet of a session to MY_SA: packet n fills bytes (n-1)*7 to (n-1)*7+6, and the
        // last one is acknowledged and completes the line.
        private void RxLinePacket(j1939msg rxmsg)
        {
            int pkt_no = rxmsg.data[0];
            if ((pkt_no < 1) || (pkt_no > j1939_rx.exp_packets))
                return;
            for (int i = 1; i < 8; i++)
            {
                int index = (pkt_no - 1) * 7 + i - 1;
                if (index < j1939_rx.MffData.Length)
                    j1939_rx.MffData[index] = rxmsg.data[i];
            }
            if (pkt_no == j1939_rx.exp_packets)
            {
                SendAckTp(rxmsg, j1939_rx);
                AddRxText(j1939_rx.MffData, j1939_rx.exp_bytes);
            }
        }

        private void SendTpAbort(byte da, ushort pgn)
        {
            j1939msg txmsg = new j1939msg();
            txmsg.prio = 0x18;
            txmsg.pgn = 0xEC00;
            txmsg.da = da;
            txmsg.sa = MY_SA;
            txmsg.dlc = 8;
            txmsg.data[0] = 0xFF;                   // connection abort
            txmsg.data[1] = 0x03;                   // reason: timeout
            txmsg.data[2] = 0xFF;
            txmsg.data[3] = 0xFF;
            txmsg.data[4] = 0xFF;
            txmsg.data[5] = (byte)pgn;
            txmsg.data[6] = (byte)(pgn >> 8);
            txmsg.data[7] = 0x00;
            TransmitJ1939(txmsg);
        }

        // Check for existance of the required DLL (the adapter wrapper; its stand-in in stubs/PCAN);
        // true when it is there
        private bool CheckForDLL()
        {
            String path = Path.Combine(Application.StartupPath, "Peak.Can.Light.dll");
            bool found = File.Exists(@path);
            if (!found)
                MessageBox.Show("Missing file " + path);
            return found;
        }

        // This routine copies the srcBytes into a new field, up to the first EndMatch character
        private byte[] CopyToMatch(byte[] srcBytes, char EndMatch)
        {
            int last = srcBytes.Length, first = last;
            for (int i = 0; i < last; i++)
            {
                if (srcBytes[i] == EndMatch) { first = i; break; }
            }
            byte[] trimmedBytes = new byte[first];
            for (int i = 0; i < first; i++) trimmedBytes[i] = srcBytes[i];
            return trimmedBytes;
        }

        private void RxThread()
        {
            while (!rx_thread_exit)
            {
                // initialize CAN if not initialized
                if (can_init == false)
                {
                    // Init runs on every loop pass until it returns zero, so an absent adapter is
                    // retried every 5 ms with no message; the success is logged only on the pass
                    // that succeeds.
                    uint status = Peak.Can.Light.PCAN_USB.Init(20, 1);     // baud rate register value, extended frames
                    if (status == 0)
                    {
                        can_init = true;
                        string strLog = "Note_CAN, " + DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.fff") + "         ";
                        main_hub.AddToLogQue(strLog.Substring(0, 39) + "CAN Initialized\n");
                    }
                    else can_init = false;
                }

                // if initialized, check for CAN errors and receive queued messages else..
                else
                {
                    // check for CAN error condition
                    uint status = Peak.Can.Light.PCAN_USB.Status();
                    if (status != 0)
                    {
                        Peak.Can.Light.PCAN_USB.Close();
                        can_init = false;
                        MessageBox.Show("CAN Error");
                    }

                    // no CAN errors, read messages
                    else
                    {
                        Peak.Can.Light.PCAN_USB.TPCANMsg msgRx = new Peak.Can.Light.PCAN_USB.TPCANMsg();
                        // Read is repeated until its status has bit 0x20 set, so every queued
                        // frame is handled before the thread sleeps again.
                        while ((Peak.Can.Light.PCAN_USB.Read(out msgRx) & 0x20) == 0)     // until receive queue is empty
                        {
                            // check for extended frame
                            if (msgRx.MSGTYPE == 2)
                            {
                                // populate the struct
                                j1939msg rxmsg = new j1939msg();
                                rxmsg.prio = (byte)(msgRx.ID >> 24);
                                // The cast to ushort keeps only ID bits 8 to 23, so the data page
                                // and priority bits never reach the pgn field.
                                rxmsg.pgn = (ushort)((msgRx.ID >> 8));
                                // PGNs from 0xC000 up to 0xEFFF are treated as
                                // destination-specific: the low byte of the PGN field is the
                                // destination address, so it is moved into da and cleared from
                                // pgn. Example: ID 0x18EC2B80 gives pgn 0xEC00, da 0x2B, sa 0x80.
                                if ((rxmsg.pgn >= 0xC000) && (rxmsg.pgn < 0xF000))
                                {
                                    rxmsg.pgn &= 0xff00;
                                    rxmsg.da = (byte)((msgRx.ID >> 8));
                                }
                                rxmsg.sa = (byte)((msgRx.ID));
                                rxmsg.dlc = msgRx.LEN;
                                for (int i = 0; i < rxmsg.dlc; i++)
                                    rxmsg.data[i] = msgRx.DATA[i];

                                // parse for response
                                RxMsgHandler(rxmsg);
                            }
                        }
                    }
                }

                Thread.Sleep(5);
            }
        }

        private static string[] IdList = new string[MAX_ID_LIST_CNT];
        private static int IdListCnt = 0;

        private void RxMsgHandler(j1939msg rxmsg)
        {
            switch (rxmsg.pgn)
            {

                case 0xEC00:    // TP.CM
                    if (rxmsg.da == 0x2B)
                    {
                        // A request-to-send (control byte 16) to 0x2B records its size and packet
                        // count, then is answered with clear-to-send. Only the low size byte in
                        // data[1] is kept.
                        if (rxmsg.data[0] == 16)
                        {
                            j1939_tp.exp_bytes = rxmsg.data[1];
                            j1939_tp.exp_packets = rxmsg.data[3];
                            SendCTS(rxmsg);
                        }
                        if (rxmsg.data[0] == 17)
                        {
                            if (j1939_tp.state == 3)
                            {
                                j1939_tp.state = 1;
                                // start TP.DT immediatly
                                j1939_tp.timestamp = DateTime.Now.AddMilliseconds(-10);
                            }
                        }
                    }
                    if (rxmsg.da == MY_SA)
                    {
                        if (rxmsg.data[0] == 17)    // CTS packet
                        {
                            if (j1939_tp.state == 3)
                            {
                                j1939_tp.state = 1;
                                // start TP.DT immediatly
                                j1939_tp.timestamp = DateTime.Now.AddMilliseconds(-10);
                            }
                        }
                        else if (rxmsg.data[0] == 16)   // RTS packet
                        {
                            j1939_rx.exp_bytes = (ushort)(rxmsg.data[1] | (rxmsg.data[2] << 8));
                            j1939_rx.exp_packets = rxmsg.data[3];
                            // Send CTS message
                            SendCTS(rxmsg);
                        }
                    }
                    break;

                    // MFF version msg
                case 0xEB00:    // TP.DT
                    if (rxmsg.da == 0x2B)
                    {
                        int pkt_no = rxmsg.data[0];

                        // Packet n fills bytes (n-1)*7 up to (n-1)*7+6 of MffData. Example: packet
                        // 3 writes indexes 14 to 20. Indexes past the end of the buffer are
                        // dropped, and packet numbers outside 1 to the expected count are ignored.
                        if ((pkt_no >= 1) && (pkt_no <= j1939_tp.exp_packets))
                        {
                            int offset = (pkt_no - 1) * 7;
                            for (int i = 1; i < 8; i++)
                            {
                                int index = offset + i - 1;
                                if (index >= j1939_tp.MffData.Length) break;
                                j1939_tp.MffData[index] = rxmsg.data[i];
                            }
                        }
                        // Reception is taken as complete when the last expected packet number
                        // arrives, whatever order the earlier ones came in.
                        if (pkt_no == j1939_tp.exp_packets)
                        {
                            SendAckTp(rxmsg, j1939_tp);
                            // The version text ends at the first newline. If none is found the
                            // whole buffer is kept.
                            byte[] trimmedBytes = CopyToMatch(j1939_tp.MffData, '\n');
                            String MyString = Encoding.Default.GetString(trimmedBytes);
                            strMffReply = MyString;
                        }
                    }
                    if (rxmsg.da == MY_SA)
                        RxLinePacket(rxmsg);
                    break;

                case 0xEF00:    // proprietary A: a product line of up to 8 bytes in one frame
                    if (rxmsg.da == MY_SA)
                        AddRxText(rxmsg.data, rxmsg.dlc);
                    break;

                case 0xEE00:    // Address Claimed: a node at address sa
                    lock (FoundAddrList)
                    {
                        if ((rxmsg.sa < 0xFE) && !FoundAddrList.Contains(rxmsg.sa))
                            FoundAddrList.Add(rxmsg.sa);
                    }
                    break;

                case 0xD800:    // OEM response
                    this.memory_response = true;
                    // copy response variables
                    uint edcp_result = rxmsg.data[1];
                    edcp_result |= ((uint)rxmsg.data[2] << 8);
                    edcp_result |= (((uint)rxmsg.data[3]) << 16);
                    this.product_edcp = edcp_result;
                    break;

                default:
                    break;
            }
        }

        private void SendCTS(j1939msg rxmsg)
        {
            j1939msg txmsg = new j1939msg();

            txmsg.prio = 0x18;
            txmsg.pgn = 0xEC00;
            txmsg.da = rxmsg.sa;                     // back to the sender of the RTS
            txmsg.sa = MY_SA;
            txmsg.dlc = 8;
            txmsg.data[0] = 0x11;
            // The clear-to-send grants every announced packet at once, starting from packet 1.
            txmsg.data[1] = rxmsg.data[3];           // num of packets
            txmsg.data[2] = 0x01;                    // first packet number
            txmsg.data[3] = 0xff;                    // obsolete els
            txmsg.data[4] = 0xff;                    // obsolete els
            txmsg.data[5] = rxmsg.data[5];           // PGN LSB
            txmsg.data[6] = rxmsg.data[6];           // PGN MID
            txmsg.data[7] = 0x00;                    // PGN MSB
            TransmitJ1939(txmsg);
        }

        private void SendAckTp(j1939msg rxmsg, j1939tp tp)
        {
            j1939msg txmsg = new j1939msg();

            txmsg.prio = 0x18;
            txmsg.pgn = 0xEC00;
            txmsg.da = rxmsg.sa;                     // back to the sender of the data
            txmsg.sa = MY_SA;
            txmsg.dlc = 8;
            txmsg.data[0] = 0x13;
            txmsg.data[1] = (byte)(tp.exp_bytes);           // Total Message Size 
            txmsg.data[2] = (byte)(tp.exp_bytes >> 8);
            txmsg.data[3] = (byte)tp.exp_packets;                    // number of packets
            txmsg.data[4] = 0xff;                    // obsolete els
            txmsg.data[5] = 0x00;                    // PGN LSB
            txmsg.data[6] = 0xEF;                    // PGN MID
            txmsg.data[7] = 0x00;                    // PGN MSB
            TransmitJ1939(txmsg);
        }

        private void TxThread()
        {
            while (!tx_thread_exit)
            {
                // check for j1939 TP messages
                if ((j1939_tp != null) && (j1939_tp.state == 1)  )
                {
                    // Packets are spaced at least 1 ms apart, counted from the previous packet or
                    // the announce; there is no sleep in this branch, so the loop spins while a
                    // session is sending.
                    if (System.DateTime.Now >= j1939_tp.timestamp.AddMilliseconds(
                        (double)1))                 // 1ms betw packets
                    {
                        // send another TP.DT packet
                        j1939msg txmsg = new j1939msg();
                        txmsg.prio = 0x18;
                        txmsg.pgn = 0xeb00;
                        txmsg.da = j1939_tp.da;
                        txmsg.sa = MY_SA;
                        txmsg.dlc = 8;
                        txmsg.data = new byte[8];
                        // Packet numbers start at 1, so packets already sent plus one.
                        txmsg.data[0] = (byte)(j1939_tp.packets + 1);
                        byte dlc = 0;
                        // The last packet may carry fewer than seven payload bytes; its unused
                        // bytes stay zero from the fresh array.
                        while ((dlc < 7) && (j1939_tp.bytes < j1939_tp.exp_bytes))
                        {
                            txmsg.data[dlc + 1] = j1939_tp.data[j1939_tp.bytes];
                            dlc++;
                            j1939_tp.bytes ++ ;
                        }
                        TransmitJ1939(txmsg);
                        j1939_tp.packets++;
                        // State 0 ends the session, so the loop falls back to sleeping between
                        // checks.
                        if (j1939_tp.packets == j1939_tp.exp_packets)
                        {
                            j1939_tp.state = 0;
                        }
                        else
                            j1939_tp.timestamp = System.DateTime.Now;
                    }
                }
                else
                    Thread.Sleep(5);
            }
        }

        private delegate void CANStatusCallback(String status);

        private delegate void J939TransmitCallback(j1939msg msg);
        private void TransmitJ1939(j1939msg msg)
        {
            // A payload of eight bytes or fewer goes out as one frame; anything longer is queued
            // as a transport session and sent by TxThread.
            if (msg.dlc <= 8)
            {
                Peak.Can.Light.PCAN_USB.TPCANMsg pcanmsg = new Peak.Can.Light.PCAN_USB.TPCANMsg();
                pcanmsg.MSGTYPE = 2;        // extended frame
                // ID layout mirrors the receive side: priority byte in bits 24 and up, PGN in bits
                // 8 to 23, source address in bits 0 to 7. Example: prio 0x18, pgn 0xEC00, da 0x80,
                // sa 0xF9 gives 0x18EC80F9.
                pcanmsg.ID = (uint)msg.prio << 24;
                pcanmsg.ID |= (uint)(msg.pgn << 8);
                // For destination-specific PGNs the destination is ORed into the low PGN byte, so
                // that byte of pgn must be zero here or the two values merge.
                if ((msg.pgn >= 0xc000) && (msg.pgn < 0xf000))
                    pcanmsg.ID |= (uint)(msg.da << 8);
                pcanmsg.ID |= msg.sa;
                pcanmsg.LEN = (byte)msg.dlc;
                pcanmsg.DATA = new byte[8];
                for (byte i = 0; i < msg.dlc; i++)
                    pcanmsg.DATA[i] = msg.data[i];
                Peak.Can.Light.PCAN_USB.Write(ref pcanmsg);
            }
            else            // TP message
            {
                j1939_tp.pgn = msg.pgn;
                j1939_tp.da = msg.da;
                j1939_tp.exp_bytes = msg.dlc;
                j1939_tp.bytes = 0;
                // Packet count rounds up to whole 7-byte packets. Example: 20 bytes gives 20 / 7 =
                // 2, remainder 6, so 3 packets.
                j1939_tp.exp_packets = (byte)(msg.dlc / 7);
                if ((msg.dlc % 7) > 0)
                    j1939_tp.exp_packets++;
                j1939_tp.packets = 0;
                j1939_tp.data = new byte[msg.dlc];
                for (ushort i = 0; i < msg.dlc; i++) j1939_tp.data[i] = msg.data[i];

                j1939msg txmsg = new j1939msg();
                txmsg.prio = 0x18;
                txmsg.pgn = 0xec00;
                txmsg.da = j1939_tp.da;
                txmsg.sa = MY_SA;
                txmsg.dlc = 8;
                txmsg.data = new byte[8];
                txmsg.data[1] = (byte)j1939_tp.exp_bytes;
                txmsg.data[2] = (byte)(j1939_tp.exp_bytes >> 8);
                txmsg.data[3] = j1939_tp.exp_packets;
                txmsg.data[4] = 0xff;       // reserved
                txmsg.data[5] = (byte)j1939_tp.pgn;
                txmsg.data[6] = (byte)(j1939_tp.pgn >> 8);
                txmsg.data[7] = 0;
                // Destination 0xFF sends a broadcast announce (control byte 32) and starts data
                // packets at once; any other destination sends a request-to-send (16) and waits in
                // state 3 until a clear-to-send sets state 1.
                if (txmsg.da == 0xff)   // BAM
                {
                    txmsg.data[0] = 32;
                    j1939_tp.state = 1;
                }
                else                    // RTS
                {
                    txmsg.data[0] = 16;
                    j1939_tp.state = 3;
                }
                // give processing time to any response
                j1939_tp.timestamp = System.DateTime.Now;
                TransmitJ1939(txmsg);
            }
        }

        private delegate void UpdateProgStatusCallback(string text);

        private delegate void UpdateProgressCallback(int min, int max, int value);

        private delegate void RxMsgHandlerCallback(j1939msg rxmsg);
    }

}
