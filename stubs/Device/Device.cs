// Stand-in for the product: the instrument ZendaTia finds on a USB serial port (an FTDI adapter).
// It opens a pseudo-terminal, links its slave as COMn in ZendaTia's working folder, registers it
// in the registry as Windows lists an FTDI port (Enum\FTDIBUS\VID_0403+PID_6001+<id>\0000 with
// Device Parameters\PortName and LatencyTimer), and answers the product protocol: ASCII lines
// "HF92B<group><code>;...;<checksum>\n", one reply per request. It stops on Ctrl+C,
// SIGTERM, "quit" or the end of its standard input, and then removes its link and registry entry.
// This file: start, pseudo-terminal, registry, line framing and checksum, dispatch by group,
// console. Each protocol group is answered in its own file (Product.cs: groups 01, 02 and 0E).
//   mono Device.exe [--port COMn] [--mff file] [--dir <ZendaTia working folder>] [--sn number]
//                   [--bt <address>: on a Bluetooth port] [--can <address, hex>: on the CAN bus instead]
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using Mono.Unix;
using Mono.Unix.Native;

namespace Device
{
    partial class Device
    {
        const string EnumRoot = @"SYSTEM\CurrentControlSet\Enum\";
        string Dir = Directory.GetCurrentDirectory();
        string PortName;          // COMn
        string LinkPath;          // <Dir>/COMn, a link to the pty's slave
        string EnumPath;          // <bus>\<device>\<instance> under Enum
        string Address = "2B";    // this product's source address in the line headers
        int master = -1, slave = -1;
        volatile bool stopping;
        Action<string> replyTo;   // where the answers to the request being handled go
        readonly object gate = new object();

        static void Main(string[] args)
        {
            Device device = new Device();
            string mff = null;
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--port": device.PortName = args[++i]; break;
                    case "--mff": mff = args[++i]; break;
                    case "--dir": device.Dir = args[++i]; break;
                    case "--sn": device.SerialNumber = args[++i]; break;
                    case "--mffone": mff = device.MffOne(args); break;
                    case "--bt": device.EnumPath = BtEnumPath(args[++i]); break;
                    case "--can": device.CanNode = args[++i]; break;
                    default:
                        Console.Error.WriteLine("usage: mono Device.exe [--port COMn] [--mff file] [--dir folder] [--sn number] [--bt address] [--can address]");
                        return;
                }
            }
            device.LoadMff(mff ?? DefaultMff());
            device.Run();
        }

        /// <summary>The sample product definition that ships with ZendaTia.</summary>
        static string DefaultMff()
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "003_ZendaTia", "samples", "4100_sample.mff");
        }

        void Run()
        {
            if (CanNode != null)
            {
                RunCan();
                return;
            }
            OpenPty();
            if (PortName == null)
            {
                int n = 7;
                while (File.Exists(Path.Combine(Dir, "COM" + n))) n++;
                PortName = "COM" + n;
            }
            if (SerialNumber == null) SerialNumber = "1000" + PortName.Substring(3);
            if (EnumPath == null) EnumPath = @"FTDIBUS\VID_0403+PID_6001+DV" + SerialNumber + @"A\0000";
            LinkPath = Path.Combine(Dir, PortName);
            if (File.Exists(LinkPath)) throw new IOException(LinkPath + " is in use");
            unlink(LinkPath);   // a link left behind that leads nowhere
            if (symlink(SlaveName, LinkPath) != 0) throw new IOException("cannot link " + LinkPath);
            Register();
            Console.WriteLine("{0} {1} S/N {2} on {3} ({4}), registered as {5}", PartNumber, Description, SerialNumber, LinkPath, SlaveName, EnumPath);

            Thread reader = new Thread(ReadPty) { IsBackground = true };
            reader.Start();
            new Thread(ReadConsole) { IsBackground = true }.Start();
            UnixSignal[] signals = { new UnixSignal(Signum.SIGINT), new UnixSignal(Signum.SIGTERM) };
            while (!stopping)
            {
                if (UnixSignal.WaitAny(signals, 200) < signals.Length) stopping = true;
            }
            reader.Join();
            unlink(LinkPath);
            Unregister();
            close(slave);
            close(master);
            Console.WriteLine("stopped");
        }

        void ReadConsole()
        {
            string command;
            while ((command = Console.ReadLine()) != null)
            {
                switch (command.Trim())
                {
                    case "quit": stopping = true; return;
                    case "bt": BtButton(); break;
                    case "": break;
                    default: Console.WriteLine("unknown command: " + command); break;
                }
            }
            stopping = true;
        }

        #region Registry
        void Register()
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(EnumRoot + EnumPath + @"\Device Parameters"))
            {
                key.SetValue("PortName", PortName);
                // The FTDI driver's default; WriteLatency may since have set it to 1.
                if (EnumPath.StartsWith("FTDIBUS") && key.GetValue("LatencyTimer") == null)
                {
                    key.SetValue("LatencyTimer", 16, RegistryValueKind.DWord);
                }
                key.Flush();
            }
        }

        void Unregister()
        {
            // The device key (<bus>\<device>) goes with its instance, as when the adapter is unplugged.
            Registry.LocalMachine.DeleteSubKeyTree(EnumRoot + EnumPath.Substring(0, EnumPath.LastIndexOf('\\')), false);
        }
        #endregion

        #region Pseudo-terminal
        [StructLayout(LayoutKind.Sequential)]
        struct PollFd { public int fd; public short events; public short revents; }

        [DllImport("libc")] static extern int posix_openpt(int flags);
        [DllImport("libc")] static extern int grantpt(int fd);
        [DllImport("libc")] static extern int unlockpt(int fd);
        [DllImport("libc")] static extern IntPtr ptsname(int fd);
        [DllImport("libc")] static extern int open(string path, int flags);
        [DllImport("libc")] static extern int close(int fd);
        [DllImport("libc")] static extern int tcgetattr(int fd, byte[] termios);
        [DllImport("libc")] static extern void cfmakeraw(byte[] termios);
        [DllImport("libc")] static extern int tcsetattr(int fd, int when, byte[] termios);
        [DllImport("libc")] static extern int poll([In, Out] PollFd[] fds, uint count, int timeout);
        [DllImport("libc")] static extern IntPtr read(int fd, byte[] buffer, IntPtr count);
        [DllImport("libc")] static extern IntPtr write(int fd, byte[] buffer, IntPtr count);
        [DllImport("libc")] static extern int symlink(string target, string link);
        [DllImport("libc")] static extern int unlink(string path);
        const int O_RDWR = 2, O_NOCTTY = 0x100, POLLIN = 1;
        string SlaveName;

        void OpenPty()
        {
            master = posix_openpt(O_RDWR | O_NOCTTY);
            if (master < 0 || grantpt(master) != 0 || unlockpt(master) != 0) throw new IOException("no pseudo-terminal");
            SlaveName = Marshal.PtrToStringAnsi(ptsname(master));
            // Raw, no echo, until the port's opener sets its own mode. The device holds the slave open
            // itself, so that reading the master waits rather than fails while no one has the port open.
            byte[] termios = new byte[256];
            tcgetattr(master, termios);
            cfmakeraw(termios);
            tcsetattr(master, 0, termios);
            slave = open(SlaveName, O_RDWR | O_NOCTTY);
        }

        void ReadPty()
        {
            byte[] buffer = new byte[4096];
            PollFd[] fds = { new PollFd { fd = master, events = POLLIN } };
            List<byte> line = new List<byte>();
            while (!stopping)
            {
                if (poll(fds, 1, 100) <= 0) continue;
                int count = (int)read(master, buffer, (IntPtr)buffer.Length);
                for (int i = 0; i < count; i++)
                {
                    if (buffer[i] == '\n')
                    {
                        Handle(Encoding.UTF8.GetString(line.ToArray()), WritePty);
                        line.Clear();
                    }
                    else if (buffer[i] != '\r' && buffer[i] != 0)
                    {
                        line.Add(buffer[i]);
                    }
                }
            }
        }

        void WritePty(string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            int done = 0;
            while (done < bytes.Length)
            {
                byte[] rest = new byte[bytes.Length - done];
                Array.Copy(bytes, done, rest, 0, rest.Length);
                int n = (int)write(master, rest, (IntPtr)rest.Length);
                if (n <= 0) return;
                done += n;
            }
        }
        #endregion

        #region Lines
        /// <summary>
        /// One received line, without its '\n'; the answers go to send. A line for another address
        /// or with a wrong checksum gets no answer, as on the product.
        /// </summary>
        public void Handle(string line, Action<string> send)
        {
            if (IsMffOne) { HandleMffOne(line, send); return; }
            lock (gate)
            {
                replyTo = send;
                // The header is "HF9<address>" to the application, "H<address>F9" to the J1939 boot loader.
                if (line.Length < 9 || line[0] != 'H') return;
                string header = line.Substring(1, 4);
                if (header != "F9" + Address && header != Address + "F9") return;
                if (CkSum(line.Substring(0, line.Length - 2)) != line.Substring(line.Length - 2)) return;
                string body = line.Substring(5, line.Length - 7);
                switch (body.Substring(0, 2))
                {
                    case "01": Definition(body); break;
                    case "02": Data(body); break;
                    case "03": Boot(body); break;
                    case "05": Daq(body); break;
                    case "0E": Identity(body); break;
                    case "0B": Bluetooth(body); break;
                }
            }
        }

        /// <summary>Sends one line: the header, body (code and fields), checksum and '\n'.</summary>
        void Reply(string body)
        {
            string line = "HF9" + Address + body;
            replyTo(line + CkSum(line) + "\n");
        }

        /// <summary>
        /// Two's complement of the byte sum modulo 256, as two upper-case hex digits: the sum of the
        /// line's bytes (UTF-8, as the port carries them) and the checksum is 0 modulo 256.
        /// </summary>
        public static string CkSum(string text)
        {
            int sum = 0;
            foreach (byte b in Encoding.UTF8.GetBytes(text)) sum += b;
            return ((-sum) & 0xFF).ToString("X2");
        }
        #endregion
    }
}
