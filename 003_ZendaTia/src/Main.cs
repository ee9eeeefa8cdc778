/*
 * Starts the Windows Forms application and defines the small lock-guarded holders its threads
 * share. Main lets only one instance run. A second launch writes its command-line arguments to a
 * text file in the per-user folder from GetMffFilePath, then calls
 * SingleInstance.ShowFirstInstance instead of opening a form. cCanAddressQue, cOneListQue and
 * cOneStrQue each keep one latest value that is replaced whole and read back as a copy.
 * cProductQue and cPortQue are FIFO queues that stop accepting work once they are nulled.
 * SplashEngine runs a short timed splash on its own background thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Threading;
using System.Xml.Serialization;
using System.IO;
using System.Management;


namespace ZendaTia
{
    /// <summary>
    /// Pairs one chart series with a list of data points. The constructor stores both references as
    /// given, so later changes to that list through other references show up here too.
    /// </summary>
    public class cSeriesData
    {
        public System.Windows.Forms.DataVisualization.Charting.Series series1;
        public List<System.Windows.Forms.DataVisualization.Charting.DataPoint> dataPointList;

        public cSeriesData(System.Windows.Forms.DataVisualization.Charting.Series MySeries, List<System.Windows.Forms.DataVisualization.Charting.DataPoint> MyDpList)
        {
            series1 = MySeries;
            dataPointList = MyDpList;
        }
    }

    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // When SingleInstance.Start returns false, this process never creates MainForm: it
            // saves its arguments and returns after calling SingleInstance.ShowFirstInstance.
            if (!SingleInstance.Start())
            {
                SaveArguments();
                SingleInstance.ShowFirstInstance();
                return;
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Application.Run blocks until the main form closes. An exception escaping the message
            // loop is reported in a message box with its type and stack trace, instead of ending
            // the process unhandled.
            try
            {
                Application.Run(new MainForm());
            }
            catch (ObjectDisposedException MyException)
            {
                Console.WriteLine("Caught: {0}", MyException.Message);
                MessageBox.Show("MainForm Object Disposed error = " + MyException.Message + "\n\n" + MyException.GetType() + "\n" + MyException.StackTrace);
                Application.Exit();
            }
            catch (Exception MyException)
            {
                Console.WriteLine("{0} Second exception caught.", MyException);
                MessageBox.Show("MainForm Global error = " + MyException.Message + "\n\n" + MyException.GetType() + "\n" + MyException.StackTrace);
            }

            // Reached after a normal close and after either catch block, so Stop runs even when
            // the form failed.
            SingleInstance.Stop();
        }

        /// <summary>
        /// Writes every command-line argument, one per line, to IxmetorArgs.Txt in the data folder,
        /// replacing any earlier file; write errors are ignored.
        /// </summary>
        static void SaveArguments()
        {
            // GetMffFilePath returns an empty string on failure, which Directory.Exists rejects,
            // so nothing is written in that case.
            string strFilePath = GetMffFilePath();

            if (Directory.Exists(strFilePath))
            {
                // Environment.GetCommandLineArgs includes the executable path as its first
                // element, so the file's first line is the program path, followed by the arguments
                // Main received.
                string[] args = Environment.GetCommandLineArgs();
                string str = "";

                foreach (string sReplace in args)
                {
                    str += sReplace + "\n";
                }

                string Filename = strFilePath + "\\IxmetorArgs.Txt";

                try
                {    
                    // A StreamWriter opened with only a path overwrites any existing file, so only
                    // the most recent second launch's arguments are kept.
                    using (StreamWriter message = new StreamWriter(Filename))
                    { message.Write(str); }
                }
                catch (Exception)
                { }

            }
        }

        /// <summary>
        /// Returns the per-user data folder under the user's Documents folder. On first use it
        /// creates the folder, together with any missing parent folders.
        /// </summary>
        public static string GetMffFilePath()
        {
            string sFilePath = "";

            try
            {
                sFilePath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                
                // Despite its name, this holds the executable's file name, not a directory. The
                // case-sensitive Contains test on it picks which of the two subfolder paths is
                // used.
                string workingDirectory = Path.GetFileName(Application.ExecutablePath);

                if (workingDirectory.Contains("ACCEL"))
                    sFilePath += "\\ACCEL\\ACCELView";
                else
                    sFilePath += "\\IXMETOR\\IxmetorView";

                if (!Directory.Exists(sFilePath))
                    Directory.CreateDirectory(sFilePath);
            }
            catch (Exception ex)
            {
                // On any failure the caller gets an empty string after the error is shown, so
                // callers must treat an empty result as meaning there is no folder.
                sFilePath = "";
                MessageBox.Show("GetMffFilePath().  " + ex.Message);
            }

            return sFilePath;
        }
    }

    /// <summary>
    /// Holds one list of integers as the current value; it is not a FIFO queue. Enqueue replaces
    /// the whole list and DeQueue returns a copy without removing anything. For example,
    /// Enqueue([1,2]) followed by Enqueue([5]) makes every later DeQueue return [5].
    /// </summary>
    public class cCanAddressQue
    {
        Object _mutex_can_address_que;
        public List<int> MutexList;

        public cCanAddressQue()
        {
            _mutex_can_address_que = new Object();
            MutexList = new List<int>();
        }
        public List<int> DeQueue()
        {
            List<int> MyList;

            lock (_mutex_can_address_que)
            {
                // Copying inside the lock gives the caller a list that later Enqueue calls cannot
                // change while the caller reads it.
                MyList = new List<int>(MutexList);
            }

            return MyList;
        }
        public void Enqueue(List<int> MyList)
        {
            lock (_mutex_can_address_que)
            {
                // Storing a copy means the caller may keep changing its own list after Enqueue
                // without affecting the stored value.
                MutexList = new List<int>(MyList);
            }
        }
    } 
    
    /// <summary>
    /// Uses the same latest-value pattern as cCanAddressQue, but for IdPackage lists. The list
    /// copies are shallow, so the writer and the reader share the same IdPackage objects.
    /// </summary>
    public class cOneListQue
    {
        Object _mutex_one_list_que;
        public List<IdPackage> MutexList;

        public cOneListQue()
        {
            _mutex_one_list_que = new Object();
            MutexList = new List<IdPackage>();
        }
        public List<IdPackage> DeQueue()
        {
            List <IdPackage> MyList;

            lock(_mutex_one_list_que)
            {
                MyList = new List<IdPackage>(MutexList);
            }

            return MyList;
        }
        public void Enqueue(List <IdPackage> MyList)
        {
            lock (_mutex_one_list_que)
            {
                MutexList = new List<IdPackage>(MyList);
            }
        }
    }

    /// <summary>
    /// Holds the latest value of one string. Enqueue overwrites it and DeQueue reads it without
    /// clearing, both under the same lock.
    /// </summary>
    public class cOneStrQue
    {
        Object _mutex_one_str_que;
        public string strMutexData;

        public cOneStrQue()
        {
            _mutex_one_str_que = new Object();
            strMutexData = "";
        }
        public string DeQueue()
        {
            string MyStr="";

            lock (_mutex_one_str_que)
            {
                MyStr = string.Copy(strMutexData);
            }

            return MyStr;
        }
        public void Enqueue(string strPorts)
        {
            lock (_mutex_one_str_que)
            {
                strMutexData = string.Copy(strPorts);
            }
        }
    }

    /// <summary>
    /// A lock-guarded FIFO queue of ProductPackage messages for handing work between threads. After
    /// KillMsgQue nulls the queue, adds are silently dropped, the count reads 0 and removals return
    /// null.
    /// </summary>
    public class cProductQue
    {
        object _mutex_msg_que;
        Queue<ProductPackage> MsgQue;

        public cProductQue()
        {
            MsgQue = new Queue<ProductPackage>();
            _mutex_msg_que = new Object();
        }

        public void KillMsgQue()
        {
            lock (_mutex_msg_que)
            {
                if (MsgQue != null)
                {
                    MsgQue.Clear();
                    MsgQue = null;
                }
            }
        }

        public int ReadMsgQueCount()
        {
            int iRet = 0;

            lock (_mutex_msg_que)
            {
                if (MsgQue != null)
                {
                    iRet = MsgQue.Count;
                }
            }

            return iRet;
        }

        public void AddToMsgQue(ProductPackage MyMsgPackage)
        {
            lock (_mutex_msg_que)
            {
                if (MsgQue != null)
                {
                    if (MsgQue != null)
                    {
                        MsgQue.Enqueue(MyMsgPackage);
                    }
                }
            }
        }

        /// <summary>
        /// Returns null both when the queue is empty and after it has been killed, so callers poll
        /// and check for null rather than blocking.
        /// </summary>
        public ProductPackage RemoveFromMsgQue()
        {
            ProductPackage MyMsg = null;

            lock (_mutex_msg_que)
            {
                if (MsgQue != null && MsgQue.Count > 0)
                {
                    MyMsg = MsgQue.Dequeue();
                }
            }
            return MyMsg;
        }
    }

    /// <summary>
    /// The message carried through cProductQue; the constructor stores the four strings unchanged.
    /// </summary>
    public class ProductPackage
    {
        public string MsgPn;
        public string MsgSn;
        public string MsgType;
        public string MsgData;

        public ProductPackage(string strPn, string strSn, string strType, string strData)
        {
            MsgPn = strPn;
            MsgSn = strSn;
            MsgType = strType;
            MsgData = strData;
        }
    }

    /// <summary>
    /// Holds two independent FIFO queues of PortPackage, one for outgoing and one for incoming
    /// messages. Each queue has its own lock, so a sender and a receiver never wait on each other.
    /// </summary>
    public class cPortQue
    {
        object _mutex_send_que;
        object _mutex_rcv_que;
        Queue<PortPackage> SendQue;
        Queue<PortPackage> RcvQue;

       

        public cPortQue()
        {
            SendQue = new Queue<PortPackage>();
            RcvQue = new Queue<PortPackage>();
            _mutex_send_que = new Object();
            _mutex_rcv_que = new Object();
        }
        
        /// <summary>
        /// Killing a queue nulls it. After that, adds to it are dropped, counts read 0 and removals
        /// return null, and nothing here recreates it.
        /// </summary>
        public void KillRcvQue()
        {
            lock (_mutex_rcv_que)
            {
                if (RcvQue != null)
                {
                    RcvQue.Clear();
                    RcvQue = null;
                }
            }
        }

        public void KillSendQue()
        {
            lock (_mutex_send_que)
            {
                if (SendQue != null)
                {
                    SendQue.Clear();
                    SendQue = null;
                }
            }
        }

        /// <summary>
        /// Unlike KillSendQue, this only empties the send queue, which stays usable for later adds.
        /// </summary>
        public void ClearSendQue()
        {
            lock (_mutex_send_que)
            {
                if (SendQue != null)
                {
                    SendQue.Clear();
                }
            }
        }

        public int ReadRcvQueCount()
        {
            int iRet = 0;

            lock (_mutex_rcv_que)
            {
                if (RcvQue != null)
                {
                    iRet = RcvQue.Count;
                }
            }

            return iRet;
        }

        /// <summary>
        /// Builds the PortPackage from its three parts inside the lock, whereas the send side takes
        /// a ready-made package.
        /// </summary>
        public void AddToRcvQue(string strPortName, string strType, string strData)
        {
            lock (_mutex_rcv_que)
            {
                if (RcvQue != null)
                {
                    if (RcvQue != null)
                    {
                        RcvQue.Enqueue(new PortPackage(strPortName,strType,strData));
                    }
                }
            }
        }

        public PortPackage RemoveFromRcvQue()
        {
            PortPackage MsgPortor = null;

            lock (_mutex_rcv_que)
            {
                if (RcvQue != null && RcvQue.Count > 0)
                {
                    MsgPortor = RcvQue.Dequeue();
                }
            }
            return MsgPortor;
        }

        public int ReadSendQueCount()
        {
            int iRet = 0;

            lock (_mutex_send_que)
            {
                if (SendQue != null)
                {
                    if (SendQue != null)
                    {
                        iRet = SendQue.Count;
                    }
                }
            }

            return iRet;
        }

        public void AddToSendQue(PortPackage MyMsg)
        {
            lock (_mutex_send_que)
            {
                if (SendQue != null)
                {
                    if (SendQue != null)
                    {
                        SendQue.Enqueue(MyMsg);
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when the send queue is empty or has been killed.
        /// </summary>
        public PortPackage RemoveFromSendQue()
        {
            PortPackage PackageModel = null;

            lock (_mutex_send_que)
            {
                if (SendQue != null && SendQue.Count > 0)
                {
                    PackageModel = SendQue.Dequeue();
                }
            }
            return PackageModel;
        }
    }

    /// <summary>
    /// The message carried through cPortQue: a port name, a type string and the data.
    /// </summary>
    public class PortPackage
    {
        public string MsgPort;
        public string MsgType;
        public string MsgData;

        public PortPackage(string strPort, string strType, string strData)
        {
            MsgPort = strPort;
            MsgType = strType;
            MsgData = strData;
        }
    }
    //END NICE CLASS (MESSAGE QUEUE)

    //BEG SPLASH-THREAD
    public class SplashEngine
    {
        /// <summary>
        /// The splash form is created and disposed on the splash thread and is touched only from
        /// that thread.
        /// </summary>
        Thread m_SplashEngineThread;
        FormSplash SplashScreen;
        /// <summary>
        /// Set to true when the splash finishes or when its thread could not be started, so
        /// anything polling it sees completion in both cases.
        /// </summary>
        public bool Done;

        public SplashEngine()
        {
        }

        public void StartSplashEngineThread()
        {
            try
            {
                m_SplashEngineThread = new Thread(SplashEngineThread);
                m_SplashEngineThread.Name = "SplashEngineThread";
                // As a background thread, it does not keep the process alive if the application
                // exits before the splash ends.
                m_SplashEngineThread.IsBackground = true;
                m_SplashEngineThread.Priority = ThreadPriority.Normal;
                m_SplashEngineThread.Start();
            }
            catch (Exception MyException)
            {
                MessageBox.Show("Start Splash Screen Thread Error = " + MyException.Message);
                Done = true;
            }
        }

        private void SplashEngineThread()
        {
            SplashScreen = new FormSplash();
            // 20 passes, each running DoEvents and then sleeping 100 ms, keep the splash up for
            // roughly 2 seconds.
            int iShowMsec = 20;

            while (iShowMsec-- > 0)
            {
                Application.DoEvents();
                Thread.Sleep(100);
            }

            SplashScreen.Close();
            SplashScreen.Dispose();
            SplashScreen = null;
            Done = true;
        }
    }
    //END SPLASH-THREAD
}
