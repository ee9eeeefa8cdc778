/*
 * Keeps one connection object per serial or CAN port, in step with port-name lists that a
 * port-finder object publishes, and moves messages between those connections and the main hub. A
 * background connect thread loops with a 1 ms sleep. Each time the public ConHubHundMs flag is
 * true it runs Timer_100, which refreshes the port lists, adds and removes connections, marks
 * duplicate part/serial identities and publishes the product list to the hub's queues. On every
 * pass it also drains received port packages into the matching connections, then reads each
 * connection's lines and forwards them to the product queue. Port-name strings shared with the
 * finder pass through Report/Get pairs, each guarded by its own lock object. The constructor
 * starts the finder thread and then the connect thread, and ShutDown stops them in reverse order.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;

namespace ZendaTia
{
    /// <summary>
    /// Fixed message strings and status codes. The strings come in request and response groups. The
    /// int groups use 0 and 1 for two-state fields, while the checksum, application and ID-block
    /// groups add 2 for blank.
    /// </summary>
    public static class ConnectConstants
    {


        public static string ReqPnSnMff5 = "0E02";
        public static string ReqMff5Status = "0E0100";
        public static string ReqMff5GoToBoot = "0E0101";
        public static string ReqMff5GoToApp = "0E0102";
        public static string ReqPnSn07 = "0704";
        public static string ReqGoToApp07 = "0702";

        public static string BootCommand03ReqPnSn = "0301;0;03;";
        public static string BootCommand03GoToApp = "0301;0;01;";
        public static string ReqAppPnSn           = "0201;0;02;";

        public static string PnSnMff5 = "8E02";
        public static string StatusMff5 = "8E01";

        public static string PnSn07 = "8704";
        public static string GoToApp07 = "8702";

        public static string BootResponse03PnSn = "0303";
        public static string mffIdResponse = "0202";

        public static string mffIdHwdInfo = "0102";

        public static int inApplication = 0;
        public static int inBootloader  = 1;

        public static int ckSumValid    = 1;
        public static int ckSumMismatch = 0;
        public static int ckSumBlank    = 2;

        public static int appStatusValid   = 1;
        public static int appStatusInvalid = 0;
        public static int appStatusBlank = 2;

        public static int idBlockValid     = 1;
        public static int idBlockInvalid   = 0;
        public static int idBlockBlank     = 2;

        public static int antiBrickActive   = 1;
        public static int antiBrickInactive = 0;

        public static int engineRunning      = 1;
        public static int engineNotRunning   = 0;
    }
    /// <summary>
    /// Display texts for a product's state. The state field is a public mutable string that starts
    /// empty.
    /// </summary>
    public static  class ProductStatusLabel
    {
        public static string BootLoader /* Bootloader */ = "Bootloader";
        public static string Disconnected               = "Disconnected";
        public static string AntiBrick                  = "Anti Brick Logic Active";
        public static string Validating                 = "Validating Application";
        public static string Invalid                    = "Invalid Application";
        public static string MissingId                  = "Missing ID";
        public static string BlankId                    = "Blank ID";

        public static string BlankApp                   = "Blank Application";
        public static string InvalidCkSum               = "Invalid Checksum";

        public static string  state                     = "";
    }
    /// <summary>
    /// Owns ConnectList, the set of live port connections, and runs the connect thread that
    /// maintains it.
    /// </summary>
    public class cConnectHub
    {
        public MainHub      main_hub;
        public List<cConnect>    ConnectList;

        Thread                   m_ConnectThread;
        bool                     StopConnectThread;

        /// <summary>
        /// Set to true only as the last step of the connect thread, after its connections have been
        /// closed and the list emptied.
        /// </summary>
        public bool              ConnectThreadClosed;
        /// <summary>
        /// The connect thread checks this flag, clears it, and runs one Timer_100 pass each time it
        /// finds it true. It is public and is only cleared in this class.
        /// </summary>
        public bool              ConHubHundMs;

        /// <summary>
        /// The four port-name lists are rebuilt on every connect pass from the finder's latest
        /// strings or from the CAN address queue. Both AddPorts and RemoveMissingPorts read them.
        /// </summary>
        List<string> UsbPortList;
        List<string> BlueToothPortList;
        List<string> MffOnePortList;
        List<string> CanPortList;
        
        object          _mutex_find_usb_ports;
        object          _mutex_find_bt_ports;
        object          _mutex_find_mff_one_ports;
        object          _mutex_product_ports;
        object          _mutex_find_can_ports;

        /// <summary>
        /// Latest comma-separated port strings. Each one is written and read only inside the lock
        /// object that matches its name, and only through the Report and Get methods below.
        /// </summary>
        public string   MutexUsbPorts       = "";
        public string   MutexBtPorts        = "";
        public string   MutexMffOnePorts    = "";
        public string   MutexProductPorts   = "";
        public string   MutexCanPorts       = "";

        public  PortFind    port_find;

        /// <summary>
        /// True while the hub's SleepTimer is positive. AddPorts uses it to detect the first pass
        /// after sleep ends.
        /// </summary>
        bool Sleeping;

        /// <summary>
        /// Counts connect ticks and is capped at 1000. Because it starts at 100, ports are
        /// maintained from the very first tick.
        /// </summary>
        int     WakeupCounter = 100;

        public cConnectHub(MainHub MyHub)
        {
            main_hub         = MyHub;

            ConnectList      = new List<cConnect>();
            UsbPortList      = new List<string>();
            BlueToothPortList    = new List<string>();
            MffOnePortList   = new List<string>();
            CanPortList      = new List<string>();

            _mutex_find_usb_ports      = new object();
            _mutex_find_bt_ports       = new object();
            _mutex_find_mff_one_ports  = new object();
            _mutex_product_ports       = new object();
            _mutex_find_can_ports      = new object();

            // The finder is created and started before the connect thread, so port strings may
            // already be reported by the time the first connect pass runs.
            port_find        = new PortFind(this);

            if (port_find != null)
            {
                port_find.StartPortFindThread();
            }

            StartConnectThread();
        }

        public void ShutDown()
        {
            // The connect thread stops first and asks its ports to close as it exits. Any port
            // still listed is then asked to close, and the finder thread stops last.
            CloseConnectThread();

            foreach(cConnect MyConnect in ConnectList)
            {
                MyConnect.RequestClosePort();
            }

            if (port_find != null)
            {
                port_find.ClosePortFindThread();

                // If the finder does not report itself closed, the user is told by a message box.
                // The reference is dropped either way.
                if (!port_find.PortFindThreadClosed)
                {
                    MessageBox.Show("PortFindThread did not close");
                }

                port_find = null;
            }
        }

        /// <summary>
        /// Timer_Connect runs first, so the per-connection timers then run over the list as it
        /// stands after ports were added or removed on this tick.
        /// </summary>
        public void Timer_100()
        {
            Timer_Connect();

            foreach(cConnect MyConnect in ConnectList)
            {
                MyConnect.Timer_100();
            }
        }

        /// <summary>
        /// During an upgrade the port lists are neither refreshed nor changed, so no connection is
        /// added or removed mid-upgrade. The product list is still published on every tick.
        /// </summary>
        void Timer_Connect()
        {
            
            if (!isUpgrading())
            {
                /* Do not connect products when upgrading */
            

                /* the limit of 1000 prevents rollover */
                if (WakeupCounter < 1000) WakeupCounter++;

                // At 10 or above, the ports are synchronised. Below 10, every connection is
                // dropped from the list without being asked to close.
                if (WakeupCounter >= 10)
                {
                    ConnectToPorts();
                }
                else
                {
                    ConnectList.Clear();
                }
            }

            ShowConnectedProducts();
        }

        /// <summary>
        /// Wraps the four fields in a ProductPackage and appends it to the hub's product message
        /// queue.
        /// </summary>
        public void MsgToProduct(string strPn, string strSn, string strType, string strMsg)
        {
            main_hub.ProductQue.AddToMsgQue(new ProductPackage(strPn, strSn, strType, strMsg));
        }
            
        /// <summary>
        /// Returns the readiness of the first connection that lists a non-duplicate module with
        /// this part and serial number. Later matches are not checked. If nothing matches,
        /// including when the list is empty, the result is false.
        /// </summary>
        public bool isPortReady(string strPn, string strSn)
        {
            foreach(cConnect MyConnect in ConnectList)
            {
                foreach(Module MyModule in MyConnect.ModuleList)
                {
                    if (MyModule.PartNumber == strPn && MyModule.SerialNumber == strSn && !MyModule.GetDuplicatePnSn())
                    {
                        return(MyConnect.isPortReady());
                    }
                }
            }

            return(false);
        }

        /// <summary>
        /// Same search as isPortReady, but it returns the first match's connected state instead of
        /// its readiness.
        /// </summary>
        public bool isPortConnected(string strPn, string strSn)
        {
            foreach (cConnect MyConnect in ConnectList)
            {
                foreach (Module MyModule in MyConnect.ModuleList)
                {
                    if (MyModule.PartNumber == strPn && MyModule.SerialNumber == strSn && !MyModule.GetDuplicatePnSn())
                    {
                        return (MyConnect.isPortConnected());
                    }
                }
            }

            return (false);
        }

        /// <summary>
        /// Makes concurrent SendMsg callers take turns. Other methods that walk ConnectList do not
        /// take this lock.
        /// </summary>
        object _mutex_send_msg          = new object();

        /// <summary>
        /// Offers the message to every connection and leaves it to MsgToPort to decide whether that
        /// connection sends it. Each non-empty string MsgToPort returns is echoed to the report
        /// box, when there is one, with the original part, serial and type.
        /// </summary>
        public void SendMsg(string strPn, string strSn, string strType, string strMsg)
        {
            int      i;

            lock (_mutex_send_msg)
            {
                for (i = 0; i < ConnectList.Count; i++)
                {

                    cConnect MyConnect = ConnectList[i];

                    string ReportMsg = MyConnect.MsgToPort(strPn, strSn, strType, strMsg);

                    if (ReportMsg.Length > 0 && main_hub.ReportBox != null)
                    {
                        main_hub.ReportBox.ShowSendMsg(new ProductPackage(strPn, strSn, strType, ReportMsg));
                    }
                }
            }
        }


        /// <summary>
        /// ORs UpGradeActive over all non-null connections, so a single upgrading port makes this
        /// true. An empty list gives false.
        /// </summary>
        public bool isUpgrading()
        {
            bool    upgrading = false;

            foreach (cConnect MyConnect in ConnectList)
            {
                if (MyConnect != null)
                {
                    upgrading |= MyConnect.UpGradeActive();
                }
            }

            return (upgrading);
        }


        /// <summary>
        /// Builds two snapshots on each tick. One is every connection's name followed by two
        /// spaces, for example "COM3  CAN0A  ". The other is an IdPackage for each non-duplicate
        /// module on a connected port. Both are enqueued to the hub, each only if its queue exists.
        /// </summary>
        void ShowConnectedProducts()
        {
            string  port_name_list = "";
            string  mod_port_name_list;
            List<IdPackage> id_list = new List<IdPackage>();

            foreach (cConnect MyConnect in ConnectList)
            {	
                port_name_list += MyConnect.PortName.ToString() + "  ";

                if (MyConnect.PortConnected)
                {
                    foreach (Module MyMod in MyConnect.ModuleList)
                    {
                        if (!MyMod.GetDuplicatePnSn())
                        {
                            mod_port_name_list = ShowAllPorts(MyMod.PartNumber, MyMod.SerialNumber);
                            id_list.Add(new IdPackage(MyMod.PartNumber, MyMod.SerialNumber, MyMod.Description, MyConnect.PortName.ToString(), MyMod.Get_NoApp(), MyMod.SubPort, mod_port_name_list));
                        }
                    }
                }
	        }

            if (main_hub != null && main_hub.IdListQue != null)
            {
                main_hub.IdListQue.Enqueue(id_list);
            }

            if (main_hub != null && main_hub.PortNameQue != null)
            {
                main_hub.PortNameQue.Enqueue(port_name_list);
            }
        }

        /// <summary>
        /// Returns "primary,duplicates" for one part/serial pair, where each port name carries a
        /// suffix. Bluetooth takes priority, then module, then USB. Example: the pair seen as
        /// non-duplicate on COM3 over USB and as a duplicate on COM9 over Bluetooth gives "COM3_USB
        /// ,COM9_BT ". With no match the result is ",".
        /// </summary>
        string ShowAllPorts(string strPn, string strSn)
        {
            string     list = "";
            string     mod_list = "";
            string     temp_list = "";

            foreach (cConnect MyConnect in ConnectList)
            {
                foreach (Module MyMod in MyConnect.ModuleList)
                {
                    if (MyMod.PartNumber == strPn && MyMod.SerialNumber == strSn)
                    {
                        if (MyMod.GetDuplicatePnSn())
                        {
                            mod_list += MyConnect.PortName.ToString();

                            if(MyConnect.BlueToothPort)
                            {
                                mod_list += "_BT ";
                            }
                            else if (MyMod.isModule())
                            {
                                mod_list += "_MOD ";
                            }
                            else
                            {
                                mod_list += "_USB ";
                            }
                        }
                        else
                        {
                            list += MyConnect.PortName.ToString();

                            if (MyConnect.BlueToothPort)
                            {
                                list += "_BT ";
                            }
                            else if (MyMod.isModule())
                            {
                                list += "_MOD ";
                            }
                            else
                            {
                                list += "_USB ";
                            }
                        }
                    }
                }
            }

            temp_list = list + "," + mod_list;

            return (temp_list);
        }

        /// <summary>
        /// Starts the upgrade sequence on each connection that lists a non-duplicate module with
        /// this part and serial number. It makes one call per matching module entry, so an entry
        /// marked duplicate is never upgraded.
        /// </summary>
        public void StartUpgrade(string strPn,string strSn, string strVer, List<string> strData)
        {
            foreach (cConnect MyConnect in ConnectList)
            {
                foreach (Module MyModule in MyConnect.ModuleList)
                { 
                    if (!MyModule.GetDuplicatePnSn() && strPn == MyModule.PartNumber && strSn == MyModule.SerialNumber)
                    {
                        MyConnect.StartUpgradeSeq(strPn, strSn, strVer, strData);
                    }
                }
            }
        }

        /// <summary>
        /// The thread is a background thread, so it does not keep the process alive on its own. The
        /// wait loop returns only once the thread is running. Any start failure is reported by a
        /// message box instead of being thrown.
        /// </summary>
        public void StartConnectThread()
        {
            try
            {
                m_ConnectThread = new Thread(ConnectThread);
                m_ConnectThread.Name = "ConnectThread";
                m_ConnectThread.IsBackground = true;
                m_ConnectThread.Priority = ThreadPriority.AboveNormal;
                m_ConnectThread.Start();

                while (!m_ConnectThread.IsAlive)
                {
                    Thread.Sleep(1);
                }
            }
            catch (Exception except)
            {
                MessageBox.Show("StartConnectThread Error = " + except.Message);
            }
        }

        /// <summary>
        /// Sets the stop flag and waits up to 10 seconds for the loop to exit. If it has not exited
        /// by then, the thread is aborted. The reference is then cleared, so a second call only
        /// sets the flag again.
        /// </summary>
        public void CloseConnectThread()
        {
            StopConnectThread = true;

            if (m_ConnectThread != null)
            {
                if(!m_ConnectThread.Join(10000))
                {
                    m_ConnectThread.Abort();
                }

                m_ConnectThread = null;
            }
        }

        /// <summary>
        /// Timer work, queue draining and line reading all run on this one thread, so they never
        /// overlap with each other. The flag is cleared before Timer_100 runs, so a tick requested
        /// while one is running is kept for the next pass.
        /// </summary>
        void ConnectThread()
        {
            while (!StopConnectThread)
            {
                if (ConHubHundMs)
                {
                    ConHubHundMs = false;
                    Timer_100();
                }

                RcvMsgFromQue();

                RcvProcess();

                Thread.Sleep(1);
            }

            // The list is only emptied after the loop has exited, so no tick or receive step is
            // still walking it. Each connection is asked to close its port first.
            foreach (cConnect MyConnect in ConnectList)
            {
                MyConnect.RequestClosePort();
            }

            ConnectList.Clear();

            ConnectThreadClosed = true;
        }

        /// <summary>
        /// Drains the hub's receive queue until its count reads zero. Null packages are skipped.
        /// </summary>
        public void RcvMsgFromQue()
        {
            if (main_hub != null && main_hub.PortQue != null)
            {
                PortPackage MyPortMsg = null;

                while (main_hub.PortQue.ReadRcvQueCount() > 0)
                {
                    MyPortMsg = main_hub.PortQue.RemoveFromRcvQue();

                    if (MyPortMsg != null)
                    {
                        RcvPortMsg(MyPortMsg);
                    }
                }
            }
        }

        /// <summary>
        /// Hands the package to every connection whose port name equals the package's port. A
        /// package whose port has no connection is dropped.
        /// </summary>
        public void RcvPortMsg(PortPackage MyPortMsg)
        {
            foreach (cConnect MyConnect in ConnectList)
            {
                if (MyConnect.PortName == MyPortMsg.MsgPort)
                {
                    MyConnect.SavePortRcv(MyPortMsg);
                }
            }
        }

        /// <summary>
        /// An upgrading connection only runs its upgrade step. Every other connection reads only
        /// while no connection is upgrading, so an upgrade on one port pauses receiving on all the
        /// others. When ConnectSeqMff5 returns true, lines are read until an empty string comes
        /// back, and each line resets RcvDeadCnt to zero.
        /// </summary>
        void RcvProcess()
        {
            foreach (cConnect MyConnect in ConnectList)
            {
                if (MyConnect != null)
                {
                    if(MyConnect.UpGradeActive())
                    {
                        MyConnect.UpgradeSeq();
                    }
                    else if(!isUpgrading())
                    {
                        if (MyConnect.ConnectSeqMff5(MyConnect))
                        {
                            for (; ; )
                            {
                                string StrPgn = MyConnect.ReadSerialLine();

                                if (StrPgn.Length == 0) break;

                                SaveRcvStr(MyConnect, StrPgn);
                                MyConnect.RcvDeadCnt = 0;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A line taken by RcvModulePgn goes no further. Other lines update the connection's
        /// no-application and busy state. Then, if the line has at least 6 characters, the 2
        /// characters starting at index 3 are matched against each module's SourceAddress. Each
        /// non-duplicate module that matches receives the whole line as a "PGN" message.
        /// </summary>
        void SaveRcvStr(cConnect MyConnect, string MyStr)
        {
            if (MyConnect.RcvModulePgn(MyStr))
            {
                return;
            }

            /* Extract DynaMite Status Pgn */
            MyConnect.RcvNoApp(MyStr);
            MyConnect.SetRcvBusy(MyStr);

            if (MyStr.Length > 5)
            {
                string SourceAdd = MyStr.Substring(3, 2);

                foreach (Module MyModule in MyConnect.ModuleList)
                {
                    if (MyModule.SourceAddress == SourceAdd && !MyModule.GetDuplicatePnSn())
                    {
                        MsgToProduct(MyModule.PartNumber, MyModule.SerialNumber, "PGN", MyStr);
                    }
                }
            }
        }

        /// <summary>
        /// The lists are refreshed before AddPorts and RemoveMissingPorts, so both work from the
        /// same snapshot. Duplicate marking waits until the list is final for this pass, and the
        /// product-port report comes last so it reflects all of these changes.
        /// </summary>
        void ConnectToPorts()
        {
            GetUsbPortList();
            GetBtPortList();
            GetMffOnePortList();
            GetCanPortList();
            AddPorts();

            RemoveDeadPorts();
            RemoveMissingPorts();
            RemoveBlueToothPorts();

            MarkDuplicateConnect();
            ReportProductPorts();
        }

        /// <summary>
        /// Splits the finder's USB string on commas and keeps only entries that begin with "COM".
        /// The match is case-sensitive and entries are not trimmed, so " COM4" is dropped. An empty
        /// string gives an empty list.
        /// </summary>
        public void GetUsbPortList()
        {
            UsbPortList.Clear();
            string port_string = GetFindUsbPorts();
            string[] port_strings = port_string.Split(',');
            
            foreach (string port_name in port_strings)
            {
                if (port_name.StartsWith("COM"))
                {
                    UsbPortList.Add(port_name);
                }
            }
        }

        /// <summary>
        /// Same filtering as GetUsbPortList, applied to the Bluetooth string.
        /// </summary>
        public void GetBtPortList()
        {
            BlueToothPortList.Clear();
            string port_string = GetFindBtPorts();
            string[] port_strings = port_string.Split(',');

            foreach (string port_name in port_strings)
            {
                if (port_name.StartsWith("COM"))
                {
                    BlueToothPortList.Add(port_name);
                }
            }
        }


        public string GetFindBtPorts()
        {
            string port_text = "";

            lock (_mutex_find_bt_ports)
            {
                port_text = string.Copy(MutexBtPorts);
            }
            return (port_text);
        }

        /// <summary>
        /// Same filtering as GetUsbPortList, applied to the MffOne string.
        /// </summary>
        public void GetMffOnePortList()
        {
            MffOnePortList.Clear();
            string port_string = GetFindMffOnePorts();
            string[] port_strings = port_string.Split(',');

            foreach (string port_name in port_strings)
            {
                if (port_name.StartsWith("COM"))
                {
                    MffOnePortList.Add(port_name);
                }
            }
        }

        /// <summary>
        /// CAN names come from the hub's address queue, not from MutexCanPorts, and only while
        /// EnablePcanFlag is set. Each address becomes "CAN" plus at least two uppercase hex
        /// digits: 10 gives "CAN0A", 255 gives "CANFF" and 300 gives "CAN12C".
        /// </summary>
        public void GetCanPortList()
        {
            CanPortList.Clear();

            if (main_hub != null && main_hub.EnablePcanFlag)
            {
                List<int> temp_list = main_hub.CanAddressQue.DeQueue();

                foreach (int address in temp_list)
                {
                    string address_string = "CAN" + address.ToString("X02");
                    CanPortList.Add(address_string);
                }
            }
        }

        /// <summary>
        /// Removing an item inside a foreach would make the enumerator throw. So each pass removes
        /// at most one connection and breaks, and the outer loop repeats until a pass removes
        /// nothing. Only connected ports whose RcvDead is true are removed. Those flagged
        /// NoApplication_connect are kept.
        /// </summary>
        public void RemoveDeadPorts()
        {
            /* remove a connect port that stops receiving messages */
            int prev_count = 0;
            while (ConnectList.Count != prev_count)
            {
                prev_count = ConnectList.Count;

                foreach (cConnect MyConnect in ConnectList)
                {
                    if (MyConnect != null && !MyConnect.NoApplication_connect && MyConnect.PortConnected && MyConnect.RcvDead())
                    {
                        // The prefix is padded with nine spaces and then cut to 39 characters so
                        // the message text starts at a fixed column. For "COM3" the prefix is 34
                        // characters long, so 5 spaces remain. A much longer port name would cut
                        // into the timestamp.
                        string LogStr = "Note_" + MyConnect.PortName + ", " + System.DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.fff");
                        LogStr += "         ";
                        LogStr = LogStr.Substring(0, 39);
                        LogStr = LogStr + "End Connection to Port " + MyConnect.PortName + ", RcvDead timeout\n";
                        main_hub.AddToLogQue(LogStr);
                        MyConnect.RcvDeadCnt = 0;
                        ConnectList.Remove(MyConnect);
                        MyConnect.RequestClosePort();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same remove-one-then-rescan loop as RemoveDeadPorts. A connection is dropped
        /// when its port name is absent from all four port lists.
        /// </summary>
        public void RemoveMissingPorts()
        {
            /* remove a connect port that is missing */
            int prev_count = 0;
            while (ConnectList.Count != prev_count)
            {
                prev_count = ConnectList.Count;

                foreach (cConnect MyConnect in ConnectList)
                {
                    if (MyConnect != null && !FindInPortList(MyConnect.PortName))
                    {
                        ConnectList.Remove(MyConnect);
                        MyConnect.RequestClosePort();                    
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Acts only while Bluetooth opening is disabled. There is no outer loop, so each call
        /// closes at most one connected Bluetooth connection, and several such connections take
        /// several ticks to clear.
        /// </summary>
        public void RemoveBlueToothPorts()
        {
            if (!main_hub.EnableBlueToothOpen)
            {
                foreach (cConnect MyConnect in ConnectList)
                {
                    if (MyConnect != null && MyConnect.BlueToothPort && MyConnect.PortConnected)
                    {
                        MyConnect.RcvDeadCnt = 0;
                        ConnectList.Remove(MyConnect);
                        MyConnect.RequestClosePort();
                        break;
                    }
                }
            }
        }


        /// <summary>
        /// Checks for an exact, case-sensitive match in the USB, Bluetooth, MffOne and CAN lists,
        /// in that order.
        /// </summary>
        bool FindInPortList(string PortName)
        {
            foreach (string MyPort in UsbPortList)
            {
                if (MyPort.Equals(PortName))
                {
                    return (true);
                }
            }

            foreach (string MyPort in BlueToothPortList)
            {
                if (MyPort.Equals(PortName))
                {
                    return (true);
                }
            }

            foreach (string MyPort in MffOnePortList)
            {
                if (MyPort.Equals(PortName))
                {
                    return (true);
                }
            }

            foreach (string MyPort in CanPortList)
            {
                if (MyPort.Equals(PortName))
                {
                    return (true);
                }
            }

            return (false);
        }

        /// <summary>
        /// Checks only the Bluetooth list from the most recent refresh.
        /// </summary>
        public bool isBlueToothPort(string PortName)
        {
            foreach (string MyPort in BlueToothPortList)
            {
                if (MyPort.Equals(PortName))
                {
                    return (true);
                }
            }

            return (false);
        }

        /// <summary>
        /// While the hub's SleepTimer is positive, no connections are added.
        /// </summary>
        public void AddPorts()
        {
            if (main_hub.SleepTimer > 0)
            {
                Sleeping = true;
                return;
            }

            // When sleep ends, every connection closes its port and is dropped, and the next pass
            // rebuilds them from the current port lists. While sleeping, no ports are added, but dead or missing ports are still
            // removed.
            if (Sleeping)
            {
                Sleeping = false;

                foreach (cConnect MyConnect in ConnectList)
                {
                    MyConnect.RequestClosePort();
                }

                ConnectList.Clear();
                return;
            }

            // Lists are visited in the order USB, Bluetooth, MffOne, CAN. A name found in more
            // than one list gets a single connection, flagged by the first list that has it. The
            // third constructor argument is true only for Bluetooth ports, and the fourth only for
            // MffOne ports.
            foreach (string MyPort in UsbPortList)
            {
                if (!FindInConnectList(MyPort))
                {
                    cConnect MyConnect = new cConnect(MyPort, this, false, false);
                    ConnectList.Add(MyConnect);
                }
            }

            if (main_hub.EnableBlueToothOpen)
            {
                foreach (string MyPort in BlueToothPortList)
                {
                    if (!FindInConnectList(MyPort))
                    {
                        cConnect MyConnect = new cConnect(MyPort, this, true, false);
                        ConnectList.Add(MyConnect);
                    }
                }
            }

            foreach (string MyPort in MffOnePortList)
            {
                if (!FindInConnectList(MyPort))
                {
                    cConnect MyConnect = new cConnect(MyPort, this, false, true);
                    ConnectList.Add(MyConnect);
                }
            }

            foreach (string MyPort in CanPortList)
            {
                if (!FindInConnectList(MyPort))
                {
                    cConnect MyConnect = new cConnect(MyPort, this, false, false);
                    ConnectList.Add(MyConnect);
                }
            }
        }

        /// <summary>
        /// Exact, case-sensitive match on PortName across the current connections.
        /// </summary>
        bool FindInConnectList(string strPort)
        {
            foreach (cConnect MyConnect in ConnectList)
            {
                if (MyConnect.PortName.Equals(strPort))
                {
                    return (true);
                }
            }

            return (false);
        }

        /// <summary>
        /// A module on a connected, non-Bluetooth port, where it is not a module entry, is never a
        /// duplicate. Any other entry is a duplicate if a connected base connection exists for its
        /// identity. Failing that, a Bluetooth entry is a duplicate if a ready wired port lists the
        /// same identity as a module. Example: a product on USB COM3 and on Bluetooth COM9 is
        /// primary on COM3 and duplicate on COM9.
        /// </summary>
        void MarkDuplicateConnect()
        {
            foreach (cConnect MyConnect in ConnectList)
            {
                foreach (Module MyModule in MyConnect.ModuleList)
                {
                    if (MyConnect.PortConnected && !MyModule.isModule() && !MyConnect.BlueToothPort)
                    {
                        MyModule.SetDuplicatePnSn(false);
                    }
                    else
                    {
                        cConnect BaseConnect = FindBaseConnect(MyModule.PartNumber, MyModule.SerialNumber);

                        if(BaseConnect != null && BaseConnect.PortConnected)
                        {
                            MyModule.SetDuplicatePnSn(true);
                        }
                        else
                        {
                            Module BtModule = FindModuleConnect(MyModule.PartNumber, MyModule.SerialNumber);

                            if (MyConnect.BlueToothPort && BtModule != null)
                            {
                                MyModule.SetDuplicatePnSn(true);
                            }
                            else
                            {
                                MyModule.SetDuplicatePnSn(false);
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Returns the first non-Bluetooth connection whose own part and serial number match and
        /// for which isModule is false. It does not check whether that connection is connected, so
        /// the caller does.
        /// </summary>
        cConnect FindBaseConnect(string strPn, string strSn)
        {
            foreach (cConnect MyConnect in ConnectList)
            {
                if (!MyConnect.BlueToothPort)
                {
                    if (MyConnect.PartNumber == strPn && MyConnect.SerialNumber == strSn && !MyConnect.isModule(strPn, strSn))
                    {
                        return (MyConnect);
                    }
                }
            }
            return (null);
        }

        /// <summary>
        /// Looks only at ready, non-Bluetooth connections, and returns the first module entry with
        /// this identity that the connection also treats as a module.
        /// </summary>
        Module FindModuleConnect(string strPn, string strSn)
        {
            foreach (cConnect MyConnect in ConnectList)
            {
                if (MyConnect.isPortReady() && !MyConnect.BlueToothPort)
                {
                    foreach (Module MyModule in MyConnect.ModuleList)
                    {
                        if (MyModule.PartNumber == strPn && MyModule.SerialNumber == strSn && MyConnect.isModule(strPn, strSn))
                        {
                            return (MyModule);
                        }
                    }
                }
            }
            return (null);
        }

        /// <summary>
        /// Returns the first Bluetooth connection whose own part and serial number match, or null.
        /// </summary>
        cConnect FindBtConnect(string strPn, string strSn)
        {
            foreach (cConnect MyConnect in ConnectList)
            {
                if (MyConnect.BlueToothPort)
                {
                    if(MyConnect.PartNumber == strPn && MyConnect.SerialNumber == strSn)
                    {
                        return (MyConnect);
                    }
                }
            }
            return (null);
        }

        /// <summary>
        /// Joins the names of connected ports with commas and no spaces, for example "COM3,CAN0A".
        /// The result is published under its lock for GetProductPorts.
        /// </summary>
        public void ReportProductPorts()
        {
            string ports = "";

            foreach (cConnect MyConnect in ConnectList)
            {
                if (MyConnect.PortConnected)
                {
                    if (ports.Length > 0) ports += ",";
                    ports += MyConnect.PortName;
                }
            }

            lock (_mutex_product_ports)
            {
                MutexProductPorts = string.Copy(ports);
            }
        }


        /// <summary>
        /// Returns a separate copy of the finder's USB string, read inside the same lock that
        /// ReportFindUsbPorts takes, so a reader never sees a half-finished write.
        /// </summary>
        public string GetFindUsbPorts()
        {
            string port_text = "";

            lock (_mutex_find_usb_ports)
            {
                port_text = string.Copy(MutexUsbPorts);
            }
            return (port_text);
        }

        /// <summary>
        /// Stores the finder's Bluetooth string under its own lock. GetBtPortList reads it on the
        /// next connect pass.
        /// </summary>
        public void ReportFindBtPorts(string strPorts)
        {
            lock (_mutex_find_bt_ports)
            {
                MutexBtPorts = string.Copy(strPorts);
            }
        }

        /// <summary>
        /// Stores the finder's MffOne string under its own lock. GetMffOnePortList reads it on the
        /// next connect pass.
        /// </summary>
        public void ReportFindMffOnePorts(string strPorts)
        {
            lock (_mutex_find_mff_one_ports)
            {
                MutexMffOnePorts = string.Copy(strPorts);
            }
        }

        public string GetFindMffOnePorts()
        {
            string port_text = "";

            lock (_mutex_find_mff_one_ports)
            {
                port_text = string.Copy(MutexMffOnePorts);
            }
            return (port_text);
        }



        /// <summary>
        /// Stores the finder's USB string under its own lock. Each write replaces the whole
        /// previous value.
        /// </summary>
        public void ReportFindUsbPorts(string strPorts)
        {
            lock (_mutex_find_usb_ports)
            {
                MutexUsbPorts = string.Copy(strPorts);
            }
        }


        /// <summary>
        /// Returns the last string published by ReportProductPorts. It may lag the live list by up
        /// to one tick.
        /// </summary>
        public string GetProductPorts()
        {
            string port_text = "";

            lock (_mutex_product_ports)
            {
                port_text = string.Copy(MutexProductPorts);
            }
            return (port_text);
        }


        /// <summary>
        /// Stores a CAN port string under its own lock. This string is separate from the CAN names
        /// that GetCanPortList builds from the address queue.
        /// </summary>
        public void ReportFindCanPorts(string strPorts)
        {
            lock (_mutex_find_can_ports)
            {
                MutexCanPorts = string.Copy(strPorts);
            }
        }

        /// <summary>
        /// Returns a copy of the stored CAN port string, read inside the same lock that
        /// ReportFindCanPorts takes.
        /// </summary>
        public string GetFindCanPorts()
        {
            string port_text = "";

            lock (_mutex_find_can_ports)
            {
                port_text = string.Copy(MutexCanPorts);
            }
            return (port_text);
        }
        
    }  /* end of class */
}   /* end of namespace */
