// Stand-in for ZylSerialPort, a commercial serial port library that is not on NuGet.
// Only the members PortControl.cs calls; it hands on to System.IO.Ports with a reader thread of
// its own (Mono never raises System.IO.Ports' DataReceived).
using System;
using System.ComponentModel;
using System.Text;
using System.Threading;

namespace ZylSerialPort
{
    public class DataEventArgs : EventArgs
    {
        public byte[] Buffer;
        public DataEventArgs(byte[] buffer) { Buffer = buffer; }
    }

    public delegate void DataEventHandler(object sender, DataEventArgs e);

    public class SerialPort : Component
    {
        /// <summary>COMn is the value n; None is no port.</summary>
        public enum SerialCommPort { None = 0 }
        public enum SerialBaudRate { Baud_9600 = 9600, Baud_115200 = 115200, Baud_921600 = 921600 }
        public enum SerialSoftwareFlowControl { SerialSoftwareFlowControl_Disable, SerialSoftwareFlowControl_Enable }
        public enum SerialHardwareFlowControl { SerialHardwareFlowControl_Disable, SerialHardwareFlowControl_RTS_CTS }

        public SerialCommPort Port = SerialCommPort.None;
        public SerialBaudRate BaudRate = SerialBaudRate.Baud_9600;
        public SerialSoftwareFlowControl SoftwareFlowControl;
        public SerialHardwareFlowControl HardwareFlowControl;
        public int InputBuffer = 4096, OutputBuffer = 2048;
        /// <summary>
        /// The three read timeouts are stored but never given to the port in this stub. The reader
        /// thread uses the fixed 50 ms timeout set in Open instead, whereas the library applies
        /// them as the port's read timeouts.
        /// </summary>
        public int ReadIntervalTimeout, ReadTotalTimeoutConstant, ReadTotalTimeoutMultiplier, Delay;

        public event DataEventHandler Received;
        public event DataEventHandler Sent;

        private System.IO.Ports.SerialPort port;
        private Thread reader;
        private bool dtr, rts;
        private volatile bool sending;

        public SerialPort(IContainer container)
        {
            if (container != null) { container.Add(this); }
        }

        public static SerialCommPort StringToSerialCommPort(string name)
        {
            int n;
            if (name != null && name.StartsWith("COM", StringComparison.OrdinalIgnoreCase) && int.TryParse(name.Substring(3), out n))
            {
                return (SerialCommPort)n;
            }
            return SerialCommPort.None;
        }

        public static string UTF8ByteArrayToString(byte[] buffer)
        {
            return Encoding.UTF8.GetString(buffer);
        }

        /// <summary>The port that is open, or None.</summary>
        public SerialCommPort ConnectedTo
        {
            get { return (port != null && port.IsOpen) ? Port : SerialCommPort.None; }
        }

        public bool IsSending { get { return sending; } }

        public void SetDTR(bool on) { dtr = on; if (port != null && port.IsOpen) { port.DtrEnable = on; } }
        public void SetRTS(bool on) { rts = on; if (port != null && port.IsOpen && port.Handshake == System.IO.Ports.Handshake.None) { port.RtsEnable = on; } }

        public bool Open()
        {
            Close();
            if (Port == SerialCommPort.None) { return false; }
            try
            {
                port = new System.IO.Ports.SerialPort("COM" + (int)Port, (int)BaudRate);
                port.ReadBufferSize = InputBuffer;
                port.WriteBufferSize = OutputBuffer;
                port.ReadTimeout = 50;
                port.Handshake = HardwareFlowControl == SerialHardwareFlowControl.SerialHardwareFlowControl_RTS_CTS
                    ? System.IO.Ports.Handshake.RequestToSend
                    : (SoftwareFlowControl == SerialSoftwareFlowControl.SerialSoftwareFlowControl_Enable ? System.IO.Ports.Handshake.XOnXOff : System.IO.Ports.Handshake.None);
                port.Open();
                SetDTR(dtr);
                SetRTS(rts);
                reader = new Thread(ReadLoop);
                reader.IsBackground = true;
                reader.Name = "ZylReader_COM" + (int)Port;
                reader.Start();
                return true;
            }
            catch (Exception)
            {
                Close();
                return false;
            }
        }

        private void ReadLoop()
        {
            byte[] buffer = new byte[InputBuffer];
            System.IO.Ports.SerialPort p = port;
            while (p != null && p.IsOpen)
            {
                try
                {
                    int n = p.Read(buffer, 0, buffer.Length);
                    if (n > 0 && Received != null)
                    {
                        byte[] data = new byte[n];
                        Array.Copy(buffer, data, n);
                        Received(this, new DataEventArgs(data));
                    }
                }
                catch (TimeoutException) { }
                catch (Exception) { break; }
            }
        }

        public void SendASCIIString(string text)
        {
            if (port == null || !port.IsOpen) { return; }
            sending = true;
            try
            {
                byte[] data = Encoding.ASCII.GetBytes(text);
                port.Write(data, 0, data.Length);
                if (Delay > 0) { Thread.Sleep(Delay); }
                if (Sent != null) { Sent(this, new DataEventArgs(data)); }
            }
            finally { sending = false; }
        }

        public void ClearInputBuffer() { if (port != null && port.IsOpen) { port.DiscardInBuffer(); } }
        public void ClearOutputBuffer() { if (port != null && port.IsOpen) { port.DiscardOutBuffer(); } }

        public void Close()
        {
            System.IO.Ports.SerialPort p = port;
            port = null;
            if (p != null)
            {
                try { p.Close(); } catch (Exception) { }
            }
            if (reader != null && reader != Thread.CurrentThread) { reader.Join(500); }
            reader = null;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) { Close(); }
            base.Dispose(disposing);
        }
    }
}
