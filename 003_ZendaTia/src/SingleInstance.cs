using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace ZendaTia
{
    /// <summary>
    /// Lets one instance run at a time. The lock is a listener on a fixed loopback port, which a
    /// second process cannot open (a named Mutex does not cross processes under Mono). A later
    /// launch sends ShowToken to that port; the first instance then hands WM_SHOWFIRSTINSTANCE
    /// to its MainForm's WndProc, which brings the window forward.
    /// </summary>
    public static class SingleInstance
    {
        // In the WM_APP range: the message only ever goes to this program's own window.
        public const int WM_SHOWFIRSTINSTANCE = 0x8000 + 0x51;
        const int LockPort = 47321;
        const string ShowToken = "WM_SHOWFIRSTINSTANCE";
        static volatile TcpListener Listener;

        /// <summary>
        /// False when another instance holds the port.
        /// </summary>
        public static bool Start()
        {
            TcpListener MyListener = new TcpListener(IPAddress.Loopback, LockPort);
            try
            {
                MyListener.Start();
            }
            catch (SocketException)
            {
                return false;
            }
            Listener = MyListener;
            Thread MyThread = new Thread(ListenThread);
            MyThread.Name = "SingleInstanceThread";
            MyThread.IsBackground = true;
            MyThread.Start(MyListener);
            return true;
        }

        public static void ShowFirstInstance()
        {
            try
            {
                using (TcpClient MyClient = new TcpClient())
                {
                    MyClient.Connect(IPAddress.Loopback, LockPort);
                    byte[] MyBytes = Encoding.ASCII.GetBytes(ShowToken);
                    MyClient.GetStream().Write(MyBytes, 0, MyBytes.Length);
                }
            }
            catch (SocketException)
            {
                // The first instance has gone in the meantime: nothing to bring forward.
            }
        }

        public static void Stop()
        {
            TcpListener MyListener = Listener;
            Listener = null;
            if (MyListener != null)
                MyListener.Stop();
        }

        // Each caller is read to its end, so the caller closes first and no TIME_WAIT is left on
        // the lock port to refuse the next start. Ends once Stop has closed this listener.
        static void ListenThread(object MyObject)
        {
            TcpListener MyListener = (TcpListener)MyObject;
            while (Listener == MyListener)
            {
                try
                {
                    using (TcpClient MyClient = MyListener.AcceptTcpClient())
                    using (StreamReader sr = new StreamReader(MyClient.GetStream(), Encoding.ASCII))
                    {
                        if (sr.ReadToEnd() == ShowToken)
                            PostShowFirstInstance();
                    }
                }
                catch (Exception)
                {
                    // Stop ends AcceptTcpClient with an exception; a caller that broke off is
                    // skipped.
                }
            }
        }

        static void PostShowFirstInstance()
        {
            foreach (Form MyForm in Application.OpenForms)
            {
                if (MyForm is MainForm)
                {
                    // WindowTarget.OnMessage runs the form's WndProc, on the form's own thread.
                    MyForm.BeginInvoke(new MethodInvoker(delegate
                    {
                        Message MyMsg = Message.Create(MyForm.Handle, WM_SHOWFIRSTINSTANCE, IntPtr.Zero, IntPtr.Zero);
                        MyForm.WindowTarget.OnMessage(ref MyMsg);
                    }));
                    return;
                }
            }
        }
    }
}
