// Stand-in for the product's data-acquisition recorder (group 05). Its recordings are files in a
// folder of its own (<dir>/device-<sn>/recordings), made afresh when it is first asked, from its
// monitor channels sampled over time, in the .dqi record layout the viewer reads. It answers as
// ProductForm.Recordings.cs reads the replies:
//   0501;0;12;    -> 0512;0,<free space in KB, hex>;
//   0501;0;13;    -> 0513;<n>,<name>,<size in KB, hex>; per recording, then 050B;0;
//                    (050B;4; "no file" when it holds none)
//   050C;<name>;  -> the file as 050D;<hex bytes>; lines, then 050E;  (050F;4; when it has no such file)
//   0510;<name>;  -> deletes it: 0511;0;  (0511;4; when it has no such file)
//   0501;0;14;    cancels the file being sent; 0501;0;15; erases all recordings
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace Device
{
    partial class Device
    {
        const int CardKB = 0x10000;     // its card: 64 MB
        string RecDir;
        int sending;                    // the file being sent; a cancel or a newer request stops it

        void Daq(string body)
        {
            if (RecDir == null) MakeRecordings();
            string[] f = body.Split(';');
            string[] files = Directory.GetFiles(RecDir).OrderBy(n => n).ToArray();
            string file = f.Length > 1 ? Path.Combine(RecDir, Path.GetFileName(f[1])) : "";
            switch (f[0])
            {
                case "0501":
                    if (f.Length < 3) return;
                    if (f[2] == "12") Reply("0512;0," + (CardKB - files.Sum(n => SizeKB(n))).ToString("X") + ";");
                    if (f[2] == "13")
                    {
                        for (int i = 0; i < files.Length; i++)
                            Reply("0513;" + (i + 1) + "," + Path.GetFileName(files[i]) + "," + SizeKB(files[i]).ToString("X") + ";");
                        Reply(files.Length > 0 ? "050B;0;" : "050B;4;");
                    }
                    if (f[2] == "14") sending++;
                    if (f[2] == "15") foreach (string n in files) File.Delete(n);
                    break;
                case "050C":
                    if (File.Exists(file)) Send(File.ReadAllBytes(file));
                    else Reply("050F;4;");
                    break;
                case "0510":
                    bool held = File.Exists(file);
                    if (held) File.Delete(file);
                    Reply(held ? "0511;0;" : "0511;4;");
                    break;
            }
        }

        static int SizeKB(string file)
        {
            return (int)((new FileInfo(file).Length + 1023) / 1024);
        }

        /// <summary>The bytes as 050D lines of 64, on a thread of its own so that a cancel can stop them, then 050E.</summary>
        void Send(byte[] data)
        {
            int id = ++sending;
            Action<string> send = replyTo;
            new Thread(() =>
            {
                for (int at = 0; ; at += 64)
                {
                    lock (gate)
                    {
                        if (id != sending) return;
                        replyTo = send;
                        if (at >= data.Length)
                        {
                            Reply("050E;");
                            return;
                        }
                        Reply("050D;" + BitConverter.ToString(data, at, Math.Min(64, data.Length - at)).Replace("-", "") + ";");
                    }
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Two recordings, 30 s and 20 s of every monitor channel at 10 samples a second, taken an
        /// hour and a minute ago on its clock. Layout: the channel count, each channel's number and
        /// NUL-ended name, then per sample the time in 10 us (uint32), the channel, the value as an
        /// int16 mantissa and a power of ten (sbyte), little-endian.
        /// </summary>
        void MakeRecordings()
        {
            RecDir = Path.Combine(Dir, "device-" + SerialNumber, "recordings");
            if (Directory.Exists(RecDir)) Directory.Delete(RecDir, true);
            Directory.CreateDirectory(RecDir);
            List<string> names = Gui.Where(l => l.StartsWith("0110;")).Select(l => l.Split(';')[2].Split(',')[0]).ToList();
            foreach (int minutes in new[] { 60, 1 })
            {
                DateTime start = Clock.AddMinutes(-minutes);
                using (BinaryWriter w = new BinaryWriter(File.Create(Path.Combine(RecDir, start.ToString("yyMMddHHmmss") + ".daq"))))
                {
                    w.Write((byte)names.Count);
                    for (int i = 0; i < names.Count; i++) w.Write(Encoding.ASCII.GetBytes((char)(i + 1) + names[i] + "\0"));
                    for (int s = 0; s < (minutes == 60 ? 300 : 200); s++)
                    {
                        for (int i = 0; i < Monitors.Count && i < names.Count; i++)
                        {
                            double v = Level(i, start.TimeOfDay.TotalSeconds + s / 10.0);
                            int e = -2;
                            while (Math.Abs(v) / Math.Pow(10, e) > 32767) e++;
                            w.Write((uint)(s * 10000));
                            w.Write((byte)(i + 1));
                            w.Write((short)Math.Round(v / Math.Pow(10, e)));
                            w.Write((sbyte)e);
                        }
                    }
                }
            }
        }

        /// <summary>Monitor i's value at a time of day: as MonitorValues, even ones a sine, odd ones a ramp over its range.</summary>
        double Level(int i, double seconds)
        {
            Monitor m = Monitors[i];
            double turn = seconds / (10 + 4 * i);
            turn -= Math.Floor(turn);
            double part = i % 2 == 0 ? (1 + Math.Sin(2 * Math.PI * turn)) / 2 : turn;
            return m.Min + part * (m.Max - m.Min);
        }
    }
}
