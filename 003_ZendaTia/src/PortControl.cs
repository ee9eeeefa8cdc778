/*
 * Drives one named port for the engine thread: a CAN channel reached through the hub's can_hub, a
 * standard SerialPort, or a ZylSerialPort when the hub's IsBlueToothPort says so. AddToXmitQue
 * queues PGN messages and handles OPEN_ZYL and CLOSE requests. SendRcv runs once per engine pass;
 * it collects received text and moves at most one queued message into PortSendData. A separate
 * send thread writes PortSendData to the port and empties it only when the write is accepted, so
 * that string is the single-slot handoff between the two threads. Open threads create and open
 * serial ports in the background, and StopPortOpenThread ends them and the send thread together.
 */
using System;
using System.IO.Ports;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.ComponentModel;
using System.Collections.Generic;

namespace ZendaTia
    {
    public class PortControl
        {
        public bool UseCanBus = false;
        public bool UseZylSerial = false;
        public string PortName;
        public string strPortAddr = "";
        /// <summary>
        /// Parsed as hex from the text after "CAN" in the constructor, so "CAN1F" gives 31; it
        /// stays 0 for other ports or when parsing fails.
        /// </summary>
        public int PortAddr = 0;
        public MainHub main_hub;
        /// <summary>
        /// Counts engine passes with messages waiting and every Zyl send attempt; a successful
        /// standard write or the Zyl Sent event resets it to 0.
        /// </summary>
        private int SendDeadCnt = 0;
        /// <summary>
        /// Read by the open threads and the send thread, so setting it stops all of them; nothing
        /// in this class sets it back to false.
        /// </summary>
        private bool StopPortOpenThread = false;
        /// <summary>
        /// Set by an open thread as its last step, or by stdClosePortOpenThread when there was no
        /// standard open thread or it did not report in; EndPortConnect spins on it.
        /// </summary>
        public bool PortOpenThreadClosed = false;
        /// <summary>
        /// Set after a CLOSE message so the engine drops this controller from its list.
        /// </summary>
        public bool RemovePortCtl = false;

        /// <summary>
        /// Holds only PGN messages; XmitFromQue takes them off in order, one at a time.
        /// </summary>
        private Queue<PortPackage> XmitQue;


        /// <summary>
        /// Container handed to the ZylSerialPort constructor.
        /// </summary>
        private IContainer components;
        /// <summary>
        /// Set to 20 when a message is handed to the send thread and lowered by one on each SendRcv
        /// call, so it counts down the engine passes since the last send.
        /// </summary>
        public int PortBusy;

        /// <summary>
        /// Number of SendRcv calls since data last arrived; it is shown in the receive log line,
        /// capped at 99, then reset.
        /// </summary>
        private int RcvLoops = 0;
        private Thread m_PortSendThread;
        /// <summary>
        /// Set when a PGN_DELAY_10 message is dequeued; the send thread sleeps 10 ms once and
        /// clears it.
        /// </summary>
        public bool ExtraDelay = false;

        #region Std Port
        private SerialPort std_serial_port;
        #endregion

        #region Zyl Port
            /// <summary>
            /// Single-message slot shared by two threads: XmitFromQue fills it only when it is
            /// empty, and PortSendThread empties it only after the port accepts the text, so a
            /// refused write is retried on the next loop.
            /// </summary>
            public string PortSendData = "";
            private string XmitRetryMsg = "";
            private int XmitRetryCnt;
            /// <summary>
            /// Text collected by the Zyl Received event and taken by zylReadSerial, both under
            /// _mutex_serial_read.
            /// </summary>
            private string SerialRcvBuffer = "";
            private Thread m_stdPortOpenThread;
            private ZylSerialPort.SerialPort zyl_serial_port;
            /// <summary>
            /// Created by zylGetSerialPort; until then zylReadSerial and the Received handler do
            /// nothing.
            /// </summary>
            private object _mutex_serial_read;
            private Thread m_zylPortOpenThread;
            #endregion Zyl Port

        /// <summary>
        /// The queue is created here, so XmitQue is non-null for the life of the object; without a
        /// hub UseZylSerial stays false.
        /// </summary>
        public PortControl(string MyPortName, MainHub MyMainHub)
            {
            components = new System.ComponentModel.Container();
            this.main_hub = MyMainHub;
            this.PortName = MyPortName;
            if (PortName.StartsWith("CAN"))
                { strPortAddr = MyPortName.Substring(3); Int32.TryParse(strPortAddr, System.Globalization.NumberStyles.HexNumber, null, out PortAddr); } //578
            if (main_hub != null)
                { UseZylSerial = main_hub.IsBlueToothPort(PortName); } else { UseZylSerial = false; }
            XmitQue = new Queue<PortPackage>();
            }

        /// <summary>
        /// Returns "PORT_OPEN" only for an OPEN_ZYL request once OpenPort reports the port ready;
        /// every other path returns an empty string, which the engine treats as no reply. For
        /// serial ports the first OPEN_ZYL only starts the open thread and returns "", so the
        /// request has to arrive again later for the reply to be sent.
        /// </summary>
        public string AddToXmitQue(PortPackage MyMsg)
            {
            if (MyMsg.MsgType.StartsWith("PGN"))
                {
                // PGN_FIT messages are dropped once 21 or more messages are waiting; other PGN
                // types are queued regardless of length.
                if (MyMsg.MsgType.StartsWith("PGN_FIT") && this.XmitQue.Count > 20) { return ""; }
                if (XmitQue != null) { this.XmitQue.Enqueue(MyMsg); return ""; }
                }
            if (MyMsg.MsgType.Equals("OPEN_ZYL")) { if (OpenPort()) { return "PORT_OPEN"; } } //427 new one
            if (MyMsg.MsgType.Equals("CLOSE"))
                { ClosePortOpenThread(); RemovePortCtl = true; } //599 close port thread
            return "";
            }

        /// <summary>
        /// Reads first, so received data is logged and returned before the next queued message is
        /// handed to the send thread.
        /// </summary>
        public string SendRcv()
            {
            string Reply = "";
            RcvLoops++;
            Reply = ReadSerial();
            if (Reply.Length > 0)
                {
                if (RcvLoops > 99) { RcvLoops = 99; }
                // The prefix is padded with spaces and cut to 39 characters so the payload starts
                // at the same column in every log line; with the name "COM3" the timestamp ends at
                // column 34 and the count follows at 36. The shortest possible prefix is 42
                // characters, so Substring never runs short, but long names push the count past
                // the cut.
                string DbgMsg = "Rcv__" + PortName + ", " + DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.fff") + " " + RcvLoops.ToString() + "          ";
                DbgMsg = DbgMsg.Substring(0, 39); DbgMsg += Reply; main_hub.AddToLogQue(DbgMsg); RcvLoops = 0;
                }
            XmitFromQue();
            return Reply;
            }

        #region XmitQue
        /// <summary>
        /// CAN ports read through the hub's shared can_hub and return an empty string when the hub
        /// or can_hub is missing; serial ports read from whichever port type the constructor chose.
        /// </summary>
        public string ReadSerial()
            {
            if (PortName.StartsWith("CAN")) //6-18-18
                {
                string Buff = "";
				if (main_hub!=null)
				{
					if (main_hub.can_hub!=null)					
					{
						Buff = this.main_hub.can_hub.canReadSerial();
					}
				}
                return Buff;
                }

            if (UseZylSerial) { return zylReadSerial(); }
            else { return stdReadSerial(); }
            }

        /// <summary>
        /// Runs once per SendRcv. A new message is taken only while PortSendData is empty, so at
        /// most one message per port is with the send thread and the rest wait in order.
        /// </summary>
        private void XmitFromQue()
            {
            if (this.PortBusy>0)
            {
            this.PortBusy--;
            }
            if (XmitQue != null)
                {
                if (XmitQue.Count > 0)
                    {
                    // Counts every pass that finds messages waiting, whether or not one can be
                    // taken.
                    SendDeadCnt++;
                    if (this.PortSendData.Length == 0)
                        {//430 wait till last transmission is out
                        PortPackage Pak = XmitQue.Dequeue();
                        if (Pak.MsgType.Equals("PGN_DELAY_10"))
                            { ExtraDelay = true; }
                        if (Pak.MsgType.StartsWith("PGN")) //427
                            {
                            this.PortSendData = Pak.MsgData;
                            string DbgMsg = "Send_" + PortName + ", " + DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.fff") + "          ";
                            DbgMsg = DbgMsg.Substring(0, 39); DbgMsg += Pak.MsgData;
                            main_hub.AddToLogQue(DbgMsg);
                            // Starts the countdown that GetPortBusy reports: 20 engine passes,
                            // each followed by the engine's 1 ms sleep.
                            PortBusy = 20; //changed 6-18-18 //changed 7-1-2018
							}
                        }
                    }
                }
            }

        public int GetXmitQueCount()
            {
            if (XmitQue != null) { return XmitQue.Count; }
            return 0;
            }
        #endregion XmitQue

        private void ClearXmitQue()
            {
            // make sure no outstanding messages remain
            if (XmitQue != null)
                {
                XmitQue.Clear();
                }
            }

        /// <summary>
        /// For CAN the send thread is started and the port counts as open at once, because reading
        /// and writing go through can_hub. Serial ports report false until their open thread has
        /// the port open.
        /// </summary>
        private bool OpenPort()
            {
            if (PortName.StartsWith("CAN"))
                {
                StartPortSendThread(); return true;
                }
            if (UseZylSerial) { return zylOpenPort(); }
            return stdOpenPort();
            }

        /// <summary>
        /// The queue is cleared first so nothing more is handed to the send thread while it winds
        /// down. The standard close always runs; for CAN ports, and when no standard open thread
        /// is running, that is what sets PortOpenThreadClosed.
        /// </summary>
        public void ClosePortOpenThread()
            {
            ClearXmitQue();
            StopPortOpenThread = true;
            if (UseZylSerial) { zylClosePortOpenThread(); }
            stdClosePortOpenThread();
            }

        #region PortThread

        /// <summary>
        /// Blocks until the port-open thread reports that it has finished, or until the close path
        /// sets the flag when no standard open thread is running or it had to be aborted.
        /// </summary>
        public void EndPortConnect()
            {
            ClosePortOpenThread();
            while (!PortOpenThreadClosed)
                {
                Thread.Sleep(10);
                }
            }

        /// <summary>
        /// Starts the thread that writes PortSendData and waits until it is running; a start
        /// failure is swallowed without a message.
        /// </summary>
        public void StartPortSendThread()
            {
            try
                {
                m_PortSendThread = new Thread(new ThreadStart(PortSendThread));
                m_PortSendThread.Name = "PortSendThread_" + this.PortName.ToString();
                m_PortSendThread.IsBackground = true;
                m_PortSendThread.Priority = ThreadPriority.BelowNormal;
                m_PortSendThread.Start();
                while (!(m_PortSendThread.IsAlive))
                    { Thread.Sleep(1); }
                }
            catch (Exception) { }
            }

        /// <summary>
        /// Polls about every millisecond until StopPortOpenThread is set. After a PGN_DELAY_10
        /// message is dequeued the loop pauses once for 10 ms. Each branch clears PortSendData only
        /// when its write call reports success, so XmitFromQue holds back the next message until
        /// then.
        /// </summary>
        private void PortSendThread()
            {
            while (!StopPortOpenThread)
                {
                if (ExtraDelay)
                    { Thread.Sleep(10); ExtraDelay = false; }
                if (this.PortSendData.Length > 0)
                    {
                    if (this.PortName.StartsWith("CAN")) //6-18-18
                        {
						if (main_hub != null && main_hub.can_hub != null)
						{
							if (main_hub.can_hub.canSendSerial(PortSendData))
							{
								PortSendData = "";
							}
						}
                        }
                    else if (this.UseZylSerial)
                        {
                        if (this.zyl_serial_port != null)
                            {
                            // For Zyl ports the data is cleared only when zylStrToPort accepts it.
                            if (this.zylStrToPort(this.PortSendData))
                                {
                                this.PortSendData = "";
                                }
                            }
                        }
                    else
                        {
                        if (this.std_serial_port != null)
                            {
                            if (this.stdStrToPort(this.PortSendData))
                                {
                                this.PortSendData = "";
                                }
                            }
                        }
                    }
                Thread.Sleep(1);
                }
            }


        #endregion PortThread

        #region Std Port
        /// <summary>
        /// Configures 921600 baud, no handshake, RTS and DTR on and UTF-8 text, with a 1 ms read
        /// timeout and a 60 ms write timeout; a write that does not finish in time throws and
        /// stdStrToPort returns false. The port name comes from the PortName field. Any error is
        /// shown in a message box.
        /// </summary>
        private void stdGetSerialPort(string MyPortName)
            {
            try
                {
                this.std_serial_port = new SerialPort();
                if (std_serial_port != null)
                    {
                    std_serial_port.PortName = this.PortName;
                    std_serial_port.ReadTimeout = 1;
                    std_serial_port.WriteTimeout = 60;
                    std_serial_port.BaudRate = 921600;
                    std_serial_port.RtsEnable = true;
                    std_serial_port.DtrEnable = true;
                    std_serial_port.Handshake = Handshake.None;
                    std_serial_port.Encoding = Encoding.UTF8;
                    }
                }
            catch (Exception DBG)
                {
                DBG.ToString();
                MessageBox.Show("GetSerialPort = " + DBG.Message);
                }
            }

        /// <summary>
        /// Returns true only when Write completes; the retry and dead counters then reset. On an
        /// exception the text is kept in XmitRetryMsg, XmitRetryCnt grows, and the send thread
        /// tries again with the same PortSendData. A missing or closed port also returns false.
        /// </summary>
        public bool stdStrToPort(string Buff)
            {
            this.XmitRetryMsg = "";
            if (this.std_serial_port != null && this.std_serial_port.IsOpen)
                {
                try
                    {
                    this.std_serial_port.Write(Buff);
                    XmitRetryCnt = 0;
                    SendDeadCnt = 0;
                    return true;
                    } catch
                    {
                    XmitRetryMsg = Buff;
                    this.XmitRetryCnt++;
                    return false;
                    }
                }
            return false;
            }

        /// <summary>
        /// Returns whatever text is already buffered, or an empty string. Before the open thread
        /// has created the port the IsOpen check throws, and the catch returns the empty string.
        /// </summary>
        private string stdReadSerial()
            {
            string Buff = "";
            try
                {
                if (this.std_serial_port.IsOpen)
                    {
                    if (this.std_serial_port.BytesToRead > 0)
                        { Buff = this.std_serial_port.ReadExisting(); }
                    }
                }
            catch
                { }
            return Buff;
            }

        /// <summary>
        /// Discards bytes received but not yet read, ignoring any error.
        /// </summary>
        public void stdClrComPort()
            {
            if (std_serial_port != null)
                {
                try
                    {
                    if (std_serial_port.IsOpen)
                        { this.std_serial_port.DiscardInBuffer(); } //do not touch PortSendData
                    }
                catch { }
                }
            }

        /// <summary>
        /// The first call only starts the open thread and returns false. Later calls return true
        /// once that thread has opened the port, starting the send thread on the first such call,
        /// so writes cannot begin before the port is open.
        /// </summary>
        public bool stdOpenPort()
            {
            if (m_stdPortOpenThread == null)
                {
                this.stdStartPortOpenThread();
                return false;
                }
            if (std_serial_port != null)
                {
                try
                    {
                    if (std_serial_port.IsOpen)
                        {
                        if (this.m_PortSendThread == null)
                            {
                            StartPortSendThread();
                            }
                        return true;
                        }
                    }
                catch { }
                }
            return false;
            }

        public void stdStartPortOpenThread()
            {
            try
                {
                m_stdPortOpenThread = new Thread(new ThreadStart(stdPortOpenThread));
                m_stdPortOpenThread.Name = "stdPortOpenThread_" + this.PortName.ToString();
                m_stdPortOpenThread.IsBackground = true;
                m_stdPortOpenThread.Priority = ThreadPriority.BelowNormal;
                m_stdPortOpenThread.Start();
                while (!(m_stdPortOpenThread.IsAlive)) { Thread.Sleep(1); }
                }
            catch (Exception e)
                {
                MessageBox.Show("Start PortOpen Thread Error = " + e.Message);
                }
            }

        /// <summary>
        /// Waits up to 10 seconds for the open thread to close and dispose the port, then aborts
        /// it. If the thread did not report completion, the flag is set here after a message box,
        /// so EndPortConnect can return.
        /// </summary>
        public void stdClosePortOpenThread()
            {
            StopPortOpenThread = true;
            if (m_stdPortOpenThread != null)
                {
                if (!m_stdPortOpenThread.Join(10 * 1000)) // wait 10 secs
                    { m_stdPortOpenThread.Abort(); }
                m_stdPortOpenThread = null;
                if (PortOpenThreadClosed==false)
                    {
                    MessageBox.Show("Failed to close stdPortOpenThread for port = " + this.PortName);
                    PortOpenThreadClosed = true;
                    }
                }
            else
                { PortOpenThreadClosed = true; }
            }

        /// <summary>
        /// Retries creating and opening the port every 50 ms until it opens, then only sleeps until
        /// stopped; a port that closes later is not reopened. On stop it closes the port, waits 50
        /// ms, disposes it and sets PortOpenThreadClosed as its last step.
        /// </summary>
        private void stdPortOpenThread()
            {
            bool TryReopen = true;
            while (!StopPortOpenThread)
                {
                if (TryReopen)
                    {
                    if (this.std_serial_port == null)
                        {
                        stdGetSerialPort(this.PortName);
                        }
                    if (std_serial_port != null)
                        {
                        try
                            {
                            if (!std_serial_port.IsOpen)
                                {
                                std_serial_port.Open();
                                }
                            if (std_serial_port.IsOpen) { TryReopen = false; }
                            }
                        catch { }
                        }
                    }
                Thread.Sleep(50);
                }
            try
                {
                if (std_serial_port != null)
                    {
                    if (std_serial_port.IsOpen)
                        {
                        std_serial_port.Close();
                        Thread.Sleep(50);
                        }
                    std_serial_port.Dispose();
                    }
                }
            catch
                { }
            std_serial_port = null;
            PortOpenThreadClosed = true;
            }
            #endregion

        #region Zyl Port
        /// <summary>
        /// Creates the read lock before the port so the Received handler has it when data arrives.
        /// Uses RTS/CTS hardware flow control, 8192-byte input and 1024-byte output buffers and 1
        /// ms read timeouts at 921600 baud. Received feeds SerialRcvBuffer and Sent resets
        /// SendDeadCnt.
        /// </summary>
        private void zylGetSerialPort(string MyPortName)
            {
            if (_mutex_serial_read == null) { _mutex_serial_read = new object(); }
            try
                {
                this.zyl_serial_port = new ZylSerialPort.SerialPort(this.components);
                if (zyl_serial_port != null)
                    {
                    zyl_serial_port.Port = ZylSerialPort.SerialPort.StringToSerialCommPort(MyPortName);
                    zyl_serial_port.BaudRate = ZylSerialPort.SerialPort.SerialBaudRate.Baud_921600;
                    zyl_serial_port.InputBuffer = 8192;
                    zyl_serial_port.OutputBuffer = 1024;
                    zyl_serial_port.ReadIntervalTimeout = 1;
                    zyl_serial_port.ReadTotalTimeoutConstant = 1;
                    zyl_serial_port.ReadTotalTimeoutMultiplier = 1;
                    zyl_serial_port.Delay = 0;
                    zyl_serial_port.SoftwareFlowControl = ZylSerialPort.SerialPort.SerialSoftwareFlowControl.SerialSoftwareFlowControl_Disable;
                    zyl_serial_port.HardwareFlowControl = ZylSerialPort.SerialPort.SerialHardwareFlowControl.SerialHardwareFlowControl_RTS_CTS;
                    zyl_serial_port.SetDTR(true); zyl_serial_port.SetRTS(true); //665
                    zyl_serial_port.Received += new ZylSerialPort.DataEventHandler(zylSerialPort_Received);
                    zyl_serial_port.Sent += new ZylSerialPort.DataEventHandler(zylSerialPort_Sent);
                    }
                }
            catch (Exception DBG) { DBG.ToString();
                MessageBox.Show("GetSerialPort = " + DBG.Message);
                }
            }

        /// <summary>
        /// Sends only when the port is connected to this port name and not already sending; true
        /// means the text was passed to SendASCIIString, not that it has left the port. DTR and RTS
        /// are asserted again before each send. SendDeadCnt grows on every attempt and returns to 0
        /// when the Sent event fires.
        /// </summary>
        public bool zylStrToPort(string Buff)
            {
            SendDeadCnt++;            
            if (this.zyl_serial_port != null)
            if ((this.zyl_serial_port.ConnectedTo == ZylSerialPort.SerialPort.StringToSerialCommPort(PortName))&&(!zyl_serial_port.IsSending))
                {
                zyl_serial_port.SetDTR(true); zyl_serial_port.SetRTS(true); //665
                zyl_serial_port.SendASCIIString(Buff);
                return true;
                }
            return false;
            }

        void zylSerialPort_Sent(object sender, ZylSerialPort.DataEventArgs e)
            {
            this.SendDeadCnt = 0;
            }

        /// <summary>
        /// Takes the whole collected text and empties the buffer in one locked step, so text from a
        /// concurrent Received event is neither lost nor returned twice.
        /// </summary>
        private string zylReadSerial()
            {
            string Buff = "";
            if (this._mutex_serial_read != null)
                {
                lock (_mutex_serial_read)
                    {
                    Buff = SerialRcvBuffer;
                    SerialRcvBuffer = "";
                    }
                }
            return Buff;
            }

        /// <summary>
        /// Decodes each received chunk as UTF-8 and appends it under the same lock zylReadSerial
        /// uses.
        /// </summary>
        void zylSerialPort_Received(object sender, ZylSerialPort.DataEventArgs e)
            {
            if (this._mutex_serial_read != null)
                {
                lock (_mutex_serial_read)
                    {
                    SerialRcvBuffer += ZylSerialPort.SerialPort.UTF8ByteArrayToString(e.Buffer);
                    }
                }
            }

        public void zylClrComPort()
            {
            SerialRcvBuffer = "";
            }

        /// <summary>
        /// The first call starts both the open thread and the send thread and returns false; the
        /// send thread writes only once zyl_serial_port exists and is connected. Later calls return
        /// true when the port reports a connection to this port name.
        /// </summary>
        public bool zylOpenPort()
            {
            if (this.m_zylPortOpenThread == null)
                {
                zylStartPortOpenThread();
                StartPortSendThread();
                return false;
                }
            if (this.zyl_serial_port!=null)
            if ((zyl_serial_port.ConnectedTo!= ZylSerialPort.SerialPort.SerialCommPort.None)
                &&(zyl_serial_port.ConnectedTo == ZylSerialPort.SerialPort.StringToSerialCommPort(this.PortName)))
                    {
                    return true;
                    }
            return false;
            }

        public void zylStartPortOpenThread()
            {
            try
                {
                m_zylPortOpenThread = new Thread(new ThreadStart(zylPortOpenThread));
                m_zylPortOpenThread.Name = "zylPortOpenThread_" + this.PortName.ToString();
                m_zylPortOpenThread.IsBackground = true;
                m_zylPortOpenThread.Priority = ThreadPriority.BelowNormal;
                m_zylPortOpenThread.Start();
                while (!(m_zylPortOpenThread.IsAlive)) { Thread.Sleep(1); }
                }
            catch (Exception e)
                {
                MessageBox.Show("Start zylPortOpen Thread Error = " + e.Message);
                }
            }

        /// <summary>
        /// Waits up to 10 seconds, aborts the thread if it is still running, then clears and
        /// disposes the port in case the thread did not. When the thread was aborted,
        /// PortOpenThreadClosed is left to stdClosePortOpenThread, which ClosePortOpenThread runs
        /// next.
        /// </summary>
        public void zylClosePortOpenThread()
            {
            StopPortOpenThread = true; 
            if (m_zylPortOpenThread != null)
                {
                if (!m_zylPortOpenThread.Join(10 * 1000)) // wait 10 secs
                    { m_zylPortOpenThread.Abort(); }
                if (zyl_serial_port != null)
                    {
                    zyl_serial_port.ClearInputBuffer();
                    zyl_serial_port.ClearOutputBuffer();
                    zyl_serial_port.Dispose(); zyl_serial_port = null;
                    }
                m_zylPortOpenThread = null;
                }
            }

        /// <summary>
        /// Only sets the stop flag without waiting, so the engine can signal every port first and
        /// join them one by one afterwards.
        /// </summary>
        public void ReqClosePortOpenThread()
            {
            StopPortOpenThread = true;
            }

        /// <summary>
        /// After creating the port it waits 100 ms and loops again without the 50 ms sleep. It then
        /// calls Open every 50 ms until the port is connected to this port name, and stops retrying
        /// after that. On stop it clears both buffers, closes, waits 50 ms, disposes and sets
        /// PortOpenThreadClosed.
        /// </summary>
        private void zylPortOpenThread()
            {
            bool TryReopen = true;
            while (!StopPortOpenThread)
                {
                if (TryReopen == true)
                    {
                    if (this.zyl_serial_port == null)
                        {
                        zylGetSerialPort(this.PortName);
                        Thread.Sleep(100);
                        continue;
                        }
                    else
                        {
                        if (this.zyl_serial_port != null)
                            {
                            if (zyl_serial_port.ConnectedTo == ZylSerialPort.SerialPort.StringToSerialCommPort(PortName))
                                {
                                TryReopen = false;
                                }
                            else if (zyl_serial_port.Open())
                                {
                                TryReopen = false;
                                }
                            }
                        }
                    }
                Thread.Sleep(50);
                }
            if (zyl_serial_port != null)
                {
                zyl_serial_port.ClearInputBuffer();
                zyl_serial_port.ClearOutputBuffer();
                zyl_serial_port.Close();
                Thread.Sleep(50);
                zyl_serial_port.Dispose();
                zyl_serial_port = null;
                }
            PortOpenThreadClosed = true;
            }
        #endregion Zyl Port
        }
}
