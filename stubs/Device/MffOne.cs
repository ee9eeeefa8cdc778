// The stand-in started as an MffOne product (--mffone): an older product on a USB serial port of
// its own, registered as Enum\USB\VID_04D8&PID_FF3A\<serial number> with its PortName, that speaks
// a one-letter protocol, one request a line, as ZendaTia's cMffOne translates it:
//   I      its identity: "Id=<part number>v<version>,<description>" and "Sn=<serial number>"
//   Gnn    its definition from line nn, one G line a definition line; the identity line is "GId..."
//   Xnn    its data: "L<address><settings>", "P<address><points><plot points>", then "DataEnd"
//   Mnn    "Mnn" and its monitor values, computed from its clock as in Product.cs
//   l, p   settings and plot points written ("l0000<data>", "p000000<points><data>"), kept
//   B      to the boot loader: "BOOT"
// and in the boot loader the T commands: T# its ID block (serial number and part number, 8 ASCII
// characters each, in hex), T: a program line (address and data), answered "W" and the line's byte
// sum, T+ "-" and the byte sum of all lines kept, T* (the checksum record) no answer, T$ back to
// the application. Its definition (format 2) and first data are 2351_FuelBooster.mff.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Device
{
    partial class Device
    {
        bool IsMffOne;
        readonly SortedDictionary<string, string> Flash = new SortedDictionary<string, string>();  // program lines by address

        /// <summary>--mffone: the port's registry entry, named by the --sn number, and the definition file to load.</summary>
        string MffOne(string[] args)
        {
            IsMffOne = true;
            int k = Array.IndexOf(args, "--sn") + 1;
            EnumPath = @"USB\VID_04D8&PID_FF3A\" + (k > 0 && k < args.Length ? args[k] : "0");
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "2351_FuelBooster.mff");
        }

        void HandleMffOne(string line, Action<string> send)
        {
            lock (gate)
            {
                replyTo = send;
                if (line.Length == 0) return;
                string arg = line.Substring(1);
                if (line[0] == 'B')
                {
                    InBoot = true;
                    Say("BOOT");
                }
                else if (InBoot)
                {
                    if (line[0] == 'T' && line.Length > 1) MffOneBoot(line.Substring(0, 2), line.Substring(2).TrimEnd(';'));
                }
                else
                {
                    switch (line[0])
                    {
                        case 'I':
                            Say("Id=" + PartNumber + "v" + Gui[0].Split(';')[2].Split(',')[1] + "," + Description);
                            Say("Sn=" + SerialNumber);
                            break;
                        case 'G':
                            int from;
                            int.TryParse(arg.Substring(0, Math.Min(2, arg.Length)), out from);
                            for (int n = from; n < Gui.Count; n++) Say("G" + (n == 0 ? "Id" : n.ToString("D2")) + Gui[n]);
                            break;
                        case 'X':
                            foreach (string record in Records)
                            {
                                string[] f = record.Split(';');
                                Say(f[2].StartsWith("S") ? "L0000" + f[3] : "P000000" + (f[3].Length / 4).ToString("X2") + f[3]);
                            }
                            Say("DataEnd");
                            break;
                        case 'M':
                            if (Monitors.Count == 0) LoadMffOneMonitors();
                            Say("M" + arg.Substring(0, Math.Min(2, arg.Length)) + MonitorValues());
                            break;
                        case 'l': Keep("S", arg.Substring(Math.Min(4, arg.Length))); break;
                        case 'p': Keep("P", arg.Substring(Math.Min(8, arg.Length))); break;
                    }
                }
            }
        }

        void Say(string text)
        {
            replyTo(text + "\n");
        }

        /// <summary>The settings (S) or plot points (P) written replace the record of that kind.</summary>
        void Keep(string kind, string data)
        {
            int i = Records.FindIndex(r => r.Split(';')[2].StartsWith(kind));
            string[] f = Records[i].Split(';');
            Records[i] = f[0] + ";" + f[1] + ";" + f[2] + ";" + data + ";";
        }

        /// <summary>The monitors of the 0103 lines ("Mn;name,unit,..."), sized by their 0104 units.</summary>
        void LoadMffOneMonitors()
        {
            Dictionary<string, string[]> units = new Dictionary<string, string[]>();
            foreach (string line in Gui)
            {
                string[] f = line.Split(';');
                if (f[0] == "0104") units[f[1]] = f[2].Split(',');
            }
            foreach (string line in Gui)
            {
                string[] f = line.Split(';');
                if (f[0] != "0103") continue;
                string[] names = f[2].Split(',');
                for (int i = 1; i < names.Length; i += 2)
                {
                    Monitor m = new Monitor();
                    string[] u;
                    if (units.TryGetValue(names[i], out u))
                    {
                        int.TryParse(u[0], out m.Width);
                        m.Format = u[1];
                        double.TryParse(u[2], NumberStyles.Float, CultureInfo.InvariantCulture, out m.Min);
                        double.TryParse(u[3], NumberStyles.Float, CultureInfo.InvariantCulture, out m.Max);
                    }
                    Monitors.Add(m);
                }
            }
        }

        void MffOneBoot(string command, string arg)
        {
            switch (command)
            {
                case "T#": Say(Ascii(SerialNumber.PadLeft(8, '0')) + Ascii(PartNumber.PadRight(8))); break;
                case "T:":
                    Flash[arg.Substring(0, 8)] = arg.Substring(8);
                    Say("W" + ByteSum(arg.Substring(8)).ToString("X4"));
                    break;
                case "T+":
                    int sum = 0;
                    foreach (string data in Flash.Values) sum += ByteSum(data);
                    Say("-" + (sum & 0xFFFF).ToString("X4"));
                    break;
                case "T$": InBoot = false; break;
            }
        }

        static string Ascii(string text)
        {
            return BitConverter.ToString(Encoding.ASCII.GetBytes(text)).Replace("-", "");
        }

        static int ByteSum(string hex)
        {
            int sum = 0;
            for (int i = 0; i + 1 < hex.Length; i += 2) sum += Convert.ToInt32(hex.Substring(i, 2), 16);
            return sum & 0xFFFF;
        }
    }
}
