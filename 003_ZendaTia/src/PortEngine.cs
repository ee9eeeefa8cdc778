/*
 * Runs one engine thread that moves messages between the hub's PortQue and one PortControl per
 * port name. Each pass drains the send queue into the matching controller, creating it on first
 * use, then calls SendRcv on every controller and posts any received text to the receive queue as
 * a "PGN" message, before sleeping 1 ms. When the thread stops it signals every controller to stop
 * first and then closes them one by one, so their threads wind down in parallel.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace ZendaTia
    {
    public class PortEngine
        {
        private Thread m_PortEngineThread;
        private bool StopPortEngineThread;
        public MainHub main_hub;
        /// <summary>
        /// Total of all controllers' queued messages after the last pass; written by the engine
        /// thread.
        /// </summary>
        public int XmitQueCount = 0;
        /// <summary>
        /// Created by the engine thread when it starts; adds, removes and GetPortBusy lock it.
        /// </summary>
        List<PortControl> PortCtlList;

        [DllImport("winmm.dll")]
        internal static extern uint timeBeginPeriod(uint period);
        [DllImport("winmm.dll")]
        internal static extern uint timeEndPeriod(uint period);

        public PortEngine(MainHub MyHub)
            {
            this.main_hub = MyHub;
            }

        public void StartPortEngineThread()
            {
            try
                {
                this.m_PortEngineThread = new Thread(new ThreadStart(PortEngineThread));
                this.m_PortEngineThread.Name = "PortEngineThread";
                this.m_PortEngineThread.IsBackground = true;
                this.m_PortEngineThread.Priority = ThreadPriority.AboveNormal;
                this.m_PortEngineThread.Start();
                while (!(m_PortEngineThread.IsAlive)) { Thread.Sleep(1); }
                }
            catch (Exception e)
                {
                MessageBox.Show("Start PortEngine Thread Error = " + e.Message);
                }
            }

        public void ClosePortEngineThread()
            {
            // Waits up to 10 seconds for the engine thread to close its ports before aborting it,
            // then ends every port connection left from the calling thread.
            StopPortEngineThread = true;
                if (this.m_PortEngineThread != null)
                    {
                    if (!this.m_PortEngineThread.Join(10 * 1000)) // wait 10 secs
                        { this.m_PortEngineThread.Abort(); }
                    this.m_PortEngineThread = null;
                    }
            Thread.Sleep(100);
            this.ClosePortConnect();
            }

        /// <summary>
        /// Calls the blocking EndPortConnect on each remaining controller, which can take up to
        /// about 10 seconds per open thread, then empties the list.
        /// </summary>
        public void ClosePortConnect()
            {
            foreach (PortControl portCtl in this.PortCtlList)
                {
                portCtl.EndPortConnect();
                }
            PortCtlList.Clear();
            }

        private void PortEngineThread()
            {
            // Raises the system timer resolution to 1 ms so the Sleep(1) loops here and in the
            // port threads run close to 1 ms. It is paired with timeEndPeriod(1) on exit.
            // winmm.dll is Windows only.
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                timeBeginPeriod(1);
            PortCtlList = new List<PortControl>();
            while (!StopPortEngineThread)
                {
                LoadXmitQue();
                PortSendRcv();
                Thread.Sleep(1);
                }
            // All stop flags are raised before any controller is joined, so each port's threads
            // are already finishing when its close waits on them.
            foreach (PortControl portCtl in this.PortCtlList)
                {
                portCtl.ReqClosePortOpenThread();
                }
            foreach (PortControl portCtl in this.PortCtlList)
                {
                portCtl.ClosePortOpenThread();
                }
            Thread.Sleep(100);
            lock (PortCtlList) { PortCtlList.Clear(); }
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                timeEndPeriod(1);
            }

        /// <summary>
        /// Drains every pending message in one pass. A reply such as "PORT_OPEN" goes to the
        /// receive queue with the reply as its type and empty data. A controller flagged by CLOSE
        /// is dropped, so a later message for that name creates a fresh one.
        /// </summary>
        private void LoadXmitQue()
            {
            if (this.main_hub != null)
                {
                if (this.main_hub.PortQue != null)
                    {
                    while (this.main_hub.PortQue.ReadSendQueCount() > 0)
                        {
                        PortPackage Pak = this.main_hub.PortQue.RemoveFromSendQue();
                        PortControl portCtl = GetPortControl(Pak.MsgPort);
                        if (portCtl!=null)
                            {
                            string Reply = portCtl.AddToXmitQue(Pak);
                            if (Reply.Length > 0)
                                { MsgToProduct(portCtl.PortName, Reply, ""); }
                            if (portCtl.RemovePortCtl) { lock (PortCtlList) { PortCtlList.Remove(portCtl); } }
                            }
                        }
                    }
                }
            }

        /// <summary>
        /// Looks a controller up by exact name and creates and registers a new one for an unknown
        /// name, so any message, a CLOSE included, creates a controller.
        /// </summary>
        private PortControl GetPortControl(string strPortName)
            {
            foreach (PortControl portCtl in this.PortCtlList)
                {
                if (strPortName == portCtl.PortName) { return portCtl; }
                }
            PortControl portCtl1 = new PortControl(strPortName, this.main_hub);
            lock (PortCtlList) { PortCtlList.Add(portCtl1); }
            return portCtl1;
            }

        /// <summary>
        /// Returns the port's busy countdown, or 0 when no controller has that name.
        /// </summary>
        public int GetPortBusy(string strPortName)
            {
            lock (PortCtlList)
                {
                foreach (PortControl portCtl in this.PortCtlList)
                    {
                    if (portCtl != null)
                        {
                        if (strPortName == portCtl.PortName) { return portCtl.PortBusy; }
                        }
                    }
                }
            return 0;
            }

        /// <summary>
        /// Each controller gets one SendRcv per pass, so reading and handing off queued messages
        /// run at the same rate for every port.
        /// </summary>
        private void PortSendRcv()
            {
            int XmitQueCnt = 0;
            foreach (PortControl portCtl in this.PortCtlList)
                {
                if (portCtl != null)
                    {
                    string Msg = portCtl.SendRcv();
                    if (Msg.Length > 0)
                        { MsgToProduct(portCtl.PortName,"PGN", Msg); }
                    XmitQueCnt += portCtl.GetXmitQueCount();
                    }
                }
            this.XmitQueCount = XmitQueCnt;
            }

        public void MsgToProduct(string strPortName,string strType, string strMsg)
            {
            if (this.main_hub != null)
                {
                if (this.main_hub.PortQue != null)
                    {
                    this.main_hub.PortQue.AddToRcvQue(strPortName, strType, strMsg);
                    }
                }
            }
        }
    }
