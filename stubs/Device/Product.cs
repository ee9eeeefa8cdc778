// Stand-in for the product's application: its identity, its product definition (the GUI lines
// "HF92B01xx" of an .mff file), the data it holds (the file's 0203 and 0209 records, changed by
// what ZendaTia writes and read back) and the live monitor values it computes from its clock.
// Groups 01, 02 and 0E of the product protocol, as cConnect, cConnectHub and ProductForm send
// and read them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Device
{
    partial class Device
    {
        string PartNumber = "", Description = "", SerialNumber;
        bool InBoot;                                            // 8E01's mode: application or boot loader
        TimeSpan ClockOffset;                                   // its clock against this machine's, set by 020C
        readonly List<string> Gui = new List<string>();         // the definition, 0102 through 010A
        readonly List<string> Records = new List<string>();     // the data it holds: 0203 and 0209 records
        readonly List<string> Written = new List<string>();     // records written since the last 0204
        readonly List<Monitor> Monitors = new List<Monitor>();  // its 0110 monitor variables, in order

        class Monitor { public int Width = 2; public string Format = "U"; public double Min, Max = 255; }

        DateTime Clock { get { return DateTime.Now + ClockOffset; } }

        /// <summary>Lines are kept without header and checksum: the code through the last ';'.</summary>
        void LoadMff(string path)
        {
            foreach (string text in File.ReadAllLines(path))
            {
                string line = text.Trim();
                if (line == "<Properties>") break;
                int end = line.LastIndexOf(';');
                if (end < 9 || line[0] != 'H') continue;
                string body = line.Substring(5, end - 4);
                if (body.StartsWith("01")) Gui.Add(body);
                if ((body.StartsWith("0203;") || body.StartsWith("0209;")) && body.Split(';').Length > 4) Records.Add(body);
            }
            // 0102: format version, application version, date, part number, description[, serial number]
            string[] id = Gui.Find(l => l.StartsWith("0102;")).Split(';')[2].Split(',');
            PartNumber = id[3];
            Description = id[4];
            if (SerialNumber == null && id.Length > 5) SerialNumber = id[5];
            LoadMonitors();
        }

        /// <summary>
        /// A monitor's units field names a limit (0119: Id;unit;min,max) or a unit (0104:
        /// Id;hex digits,format,min,max,...); its values span the limit's range, else the unit's.
        /// </summary>
        void LoadMonitors()
        {
            Dictionary<string, string[]> units = new Dictionary<string, string[]>(), limits = new Dictionary<string, string[]>();
            foreach (string line in Gui)
            {
                string[] f = line.Split(';');
                if (f[0] == "0104" && f.Length > 2) units[f[1]] = f[2].Split(',');
                if (f[0] == "0119" && f.Length > 3) limits[f[1]] = f;
            }
            foreach (string line in Gui)
            {
                string[] f = line.Split(';');
                if (f[0] != "0110") continue;
                Monitor m = new Monitor();
                string[] name = f.Length > 2 ? f[2].Split(',') : new string[0];
                string unit = name.Length > 1 ? name[1] : "";
                string[] range = null;
                if (limits.ContainsKey(unit))
                {
                    range = limits[unit][3].Split(',');
                    unit = limits[unit][2];
                }
                if (units.ContainsKey(unit) && units[unit].Length > 3)
                {
                    int.TryParse(units[unit][0], out m.Width);
                    m.Format = units[unit][1];
                    if (range == null) range = new[] { units[unit][2], units[unit][3] };
                }
                if (range != null && range.Length > 1)
                {
                    double.TryParse(range[0], NumberStyles.Float, CultureInfo.InvariantCulture, out m.Min);
                    double.TryParse(range[1], NumberStyles.Float, CultureInfo.InvariantCulture, out m.Max);
                }
                Monitors.Add(m);
            }
        }

        /// <summary>Group 0E: the unit's identity and status, as ConnectSeqMff5 asks for them first.</summary>
        void Identity(string body)
        {
            if (body.StartsWith("0E02")) Reply("8E02;0;" + PartNumber + "," + Description + "," + SerialNumber + ";");
            if (body.StartsWith("0E01"))
            {
                if (body == "0E0101") InBoot = true;
                if (body == "0E0102") InBoot = false;
                // Two decimal digits each from offset 9: mode (0 application, 1 boot loader), checksum
                // valid, application valid, ID block valid, anti-brick inactive, engine not running.
                Reply("8E01" + (InBoot ? "01" : "00") + "01" + "01" + "01" + "00" + "00");
            }
        }

        /// <summary>Group 01: "0101;0;NN;": its 0102 line, its whole definition, its module list.</summary>
        void Definition(string body)
        {
            string[] f = body.Split(';');
            if (f[0] != "0101" || f.Length < 3) return;
            switch (f[2])
            {
                case "01": Reply(Gui.Find(l => l.StartsWith("0102;"))); break;
                case "02": foreach (string line in Gui) Reply(line); break;
                case "03": EnterBoot(); break;
                // Sub-modules would come as 0119 lines (SA,description,PN,SN); this product has none.
                case "04": Reply("011A;0;"); break;
            }
        }

        /// <summary>
        /// Group 02: "0201;0;NN;" requests (01 monitor, 02 application identity, 03 all data, 07 one
        /// variable), the data written to it (0203, 0209, kept when 0204 ends them) and 020C, the
        /// time of day "YYMMDDhhmmssW".
        /// </summary>
        void Data(string body)
        {
            string[] f = body.Split(';');
            switch (f[0])
            {
                case "0201":
                    if (f.Length < 3) return;
                    if (f[2] == "01") Reply("0205;01;" + MonitorValues() + ";");
                    if (f[2] == "02") Reply("0202;0;" + PartNumber + "," + Description + "," + SerialNumber + ";");
                    if (f[2] == "03") SendRecords(null, "0", "0");
                    string[] v = f.Length > 3 ? f[3].Split(',') : new string[0];
                    if (f[2] == "07" && v.Length > 2) SendRecords(v[0], v[1], v[2]);
                    break;
                case "0203":
                case "0209":
                    if (f.Length > 4) Written.Add(body);
                    break;
                case "0204":
                    foreach (string record in Written) Store(record);
                    Written.Clear();
                    break;
                case "020C":
                    DateTime time;
                    if (f.Length > 1 && f[1].Length > 12 && DateTime.TryParseExact(f[1].Substring(0, 12), "yyMMddHHmmss",
                        CultureInfo.InvariantCulture, DateTimeStyles.None, out time))
                    {
                        ClockOffset = time - DateTime.Now;
                    }
                    break;
            }
        }

        /// <summary>
        /// Each monitor variable's value in its unit's hex digits, one after another: even ones a
        /// sine, odd ones a ramp over its range, each at its own pace on the product's clock.
        /// </summary>
        string MonitorValues()
        {
            double seconds = Clock.TimeOfDay.TotalSeconds;
            string values = "";
            for (int i = 0; i < Monitors.Count; i++)
            {
                Monitor m = Monitors[i];
                double turn = seconds / (10 + 4 * i);
                turn -= Math.Floor(turn);
                double part = i % 2 == 0 ? (1 + Math.Sin(2 * Math.PI * turn)) / 2 : turn;
                values += Hex(m.Min + part * (m.Max - m.Min), m.Width, m.Format);
            }
            return values;
        }

        /// <summary>F: the float (8 digits) or double (16) bit pattern; otherwise the two's complement integer.</summary>
        static string Hex(double value, int digits, string format)
        {
            if (format.StartsWith("F"))
            {
                byte[] bytes = digits == 16 ? BitConverter.GetBytes(value) : BitConverter.GetBytes((float)value);
                Array.Reverse(bytes);
                return BitConverter.ToString(bytes).Replace("-", "");
            }
            return ((long)Math.Round(value)).ToString("X16").Substring(16 - digits);
        }

        /// <summary>The records it holds (of one variable, and of one row/trace and column/point where not 0), then 0204.</summary>
        void SendRecords(string id, string row, string col)
        {
            foreach (string record in Records)
            {
                string[] f = record.Split(';');
                if ((id == null || f[1] == id) && Holds(f[2], row, col)) Reply(record);
            }
            Reply("0204;");
        }

        /// <summary>Whether a record at place ("row,col", "trace,point") holds the row and column asked (0: any).</summary>
        static bool Holds(string place, string row, string col)
        {
            string[] p = place.Split(','), want = { row, col };
            int k = p[p.Length - 1] == "-1" ? 0 : p.Length - 1;
            for (int j = 0; j < p.Length && j < 2; j++)
            {
                int at, w;
                if (want[j] == "0" || !int.TryParse(p[j], out at) || !int.TryParse(want[j], out w)) continue;
                if (j == k ? (w < at || w >= at + 4) : w != at) return false;
            }
            return true;
        }

        /// <summary>
        /// A written record goes over the one it lies in (Join), else it is added; a note is written
        /// anew from its row 1.
        /// </summary>
        void Store(string record)
        {
            string[] f = record.Split(';');
            if (f[0] == "0209" && f[2].StartsWith("1,")) Records.RemoveAll(r => r.StartsWith("0209;" + f[1] + ";"));
            for (int i = 0; i < Records.Count; i++)
            {
                string joined = Join(Records[i], record);
                if (joined != null)
                {
                    Records[i] = joined;
                    return;
                }
            }
            Records.Add(record);
        }

        /// <summary>
        /// The held record with the written one put in, or null when it does not lie in it. A 0203
        /// record holds up to four cells from its place; they run along the last place number
        /// ("row,col", "trace,point", "cell"), or along the first where the last is -1 (a table's
        /// row headers). A record at the same place overwrites the cells it brings; one at a later
        /// place in the held four is a single cell (a table cell, a trace point).
        /// </summary>
        static string Join(string held, string record)
        {
            string[] h = held.Split(';'), f = record.Split(';');
            string[] at = f[2].Split(','), from = h[2].Split(',');
            if (h[0] != f[0] || h[1] != f[1]) return null;
            if (f[0] != "0203" || at.Length != from.Length) return h[2] == f[2] ? record : null;
            int k = from[from.Length - 1] == "-1" ? 0 : from.Length - 1;
            for (int j = 0; j < at.Length; j++)
            {
                if (j != k && at[j] != from[j]) return null;
            }
            int x = 0, s = 0;
            if (h[2] != f[2] && (!int.TryParse(at[k], out x) || !int.TryParse(from[k], out s) || x <= s || x >= s + 4)) return null;
            int pos = (x - s) * f[3].Length;
            if (pos + f[3].Length > h[3].Length) return pos == 0 ? record : null;
            return h[0] + ";" + h[1] + ";" + h[2] + ";" + h[3].Substring(0, pos) + f[3] + h[3].Substring(pos + f[3].Length) + ";";
        }
    }
}
