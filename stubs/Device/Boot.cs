// Stand-in for the product's boot loader (group 03), as cConnect's upgrade sequence talks to it.
// "0101;0;03;" enters it (Product.cs); while in it, it answers:
//   0301;0;03;   -> 0303;0;<PN>,<description>,<SN>;
//   0301;0;05;   -> 0306;<start>,<end>;  the flash range the records must lie in (hex)
//   0302;<8-hex address><data hex>;  -> 0302;W<address>;  the record written; a record that is not
//                   hex or lies outside the range is refused: no answer
//   0301;0;02;   -> 0305;<checksum>;  the 16-bit sum of the data bytes received, 4 hex digits
//   0304;0;<bytes left 4><zero fill 4><16 bytes: checksum text><byte sum check>;  stores the checksum;
//                   the received image becomes its firmware (kept in <dir>/device-<sn>/firmware.bin)
//   0301;0;01;   leaves it: the application runs again and reports the firmware's version in its 0102
//                   line. Its firmware image begins "<PN> application <version> " (make_ehe.py).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Device
{
    partial class Device
    {
        const int FlashStart = 0x4000, FlashEnd = 0x24000;
        readonly SortedDictionary<int, byte[]> Received = new SortedDictionary<int, byte[]>();  // records since it was entered

        void EnterBoot()
        {
            if (!InBoot) Received.Clear();
            InBoot = true;
        }

        void Boot(string body)
        {
            if (!InBoot) return;
            string[] f = body.Split(';');
            switch (f[0] + (f.Length > 2 && f[0] == "0301" ? f[2] : ""))
            {
                case "030103": Reply("0303;0;" + PartNumber + "," + Description + "," + SerialNumber + ";"); break;
                case "030105": Reply("0306;" + FlashStart.ToString("X8") + "," + FlashEnd.ToString("X8") + ";"); break;
                case "030102": Reply("0305;" + (Received.Values.SelectMany(b => b).Sum(b => b) & 0xFFFF).ToString("X4") + ";"); break;
                case "030101": InBoot = false; break;
                case "0302":
                    int address;
                    byte[] data = f.Length > 1 && f[1].Length > 8 ? Bytes(f[1].Substring(8)) : null;
                    if (data == null || !int.TryParse(f[1].Substring(0, 8), NumberStyles.HexNumber, null, out address)
                        || address < FlashStart || address + data.Length > FlashEnd) return;
                    Received[address] = data;
                    Reply("0302;W" + f[1].Substring(0, 8) + ";");
                    break;
                case "0304":
                    byte[] sum = f.Length > 2 ? Bytes(f[2]) : null;
                    if (sum == null || sum.Length != 21 || sum.Sum(b => b) % 256 != 0 || Received.Count == 0) return;
                    Commit(Received.Values.SelectMany(b => b).ToArray(), Encoding.ASCII.GetString(sum, 4, 16).Trim());
                    break;
            }
        }

        /// <summary>Hex digits as bytes; null when they are not whole hex pairs.</summary>
        static byte[] Bytes(string hex)
        {
            if (hex.Length % 2 != 0) return null;
            byte[] bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                if (!byte.TryParse(hex.Substring(2 * i, 2), NumberStyles.HexNumber, null, out bytes[i])) return null;
            }
            return bytes;
        }

        /// <summary>Keeps the image and its checksum, and takes the image's version as the application's.</summary>
        void Commit(byte[] image, string checksum)
        {
            string dir = Path.Combine(Dir, "device-" + SerialNumber);
            Directory.CreateDirectory(dir);
            File.WriteAllBytes(Path.Combine(dir, "firmware.bin"), image);
            File.WriteAllText(Path.Combine(dir, "firmware.sum"), checksum + "\n");
            string mark = PartNumber + " application ", text = Encoding.ASCII.GetString(image);
            if (!text.StartsWith(mark)) return;
            int i = Gui.FindIndex(l => l.StartsWith("0102;"));
            string[] f = Gui[i].Split(';');
            string[] id = f[2].Split(',');
            id[1] = text.Substring(mark.Length).Split(' ')[0];
            f[2] = string.Join(",", id);
            Gui[i] = string.Join(";", f);
        }
    }
}
