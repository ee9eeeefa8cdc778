// Stand-in for the product's Bluetooth: its radio (on or off), the devices it sees and the ones it
// has paired with (its own data, changed by pair and unpair), and group 0B of the product protocol
// as the Bluetooth settings window (BlueToothForm) sends it, answered with the reply codes that
// ProductForm's Mff3DecodeBlueTooth lists. "--bt <address>" puts the device on a Bluetooth serial
// port (registered as Windows lists one); the console command "bt" is its Bluetooth button.
using System;
using System.Collections.Generic;

namespace Device
{
    partial class Device
    {
        bool BtRadio = true;
        readonly string[][] BtSeen =                            // address and name of each device in range
        {
            new[] { "00:1A:7D:DA:71:13", "Tablet" },
            new[] { "B8:27:EB:45:02:9C", "Service Laptop" },
            new[] { "F4:5C:89:A1:3E:07", "Phone" }
        };
        readonly List<string[]> BtPaired = new List<string[]>();

        /// <summary>
        /// The Enum path of a serial port profile (SPP) port to the paired device at address (12 hex
        /// digits); an all-zero address is an unpaired port, which ZendaTia does not list.
        /// </summary>
        static string BtEnumPath(string address)
        {
            return @"BTHENUM\{00001101-0000-1000-8000-00805F9B34FB}_LOCALMFG&0002\7&2C4A1B3E&0&" + address + "_C00000000";
        }

        /// <summary>
        /// Group 0B: "0B01;0;NN;" (01 scan: 0B01 per device seen, then 0B04; 02 the paired list: 0B02
        /// per device, then 0B03; 03 unpair all: 0B03), "0B06;mac;" pair (0B07;0; or 0B07;1; when the
        /// radio is off or the device is not in range), "0B08;00|01;" radio off/on (0B09;0|1;).
        /// </summary>
        void Bluetooth(string body)
        {
            string[] f = body.Split(';');
            switch (f[0])
            {
                case "0B01":
                    if (f.Length < 3) return;
                    if (f[2] == "01")
                    {
                        if (BtRadio) BtList("0B01;", BtSeen);
                        Reply("0B04;0;");
                    }
                    if (f[2] == "02")
                    {
                        BtList("0B02;", BtPaired);
                        Reply("0B03;0;");
                    }
                    if (f[2] == "03")
                    {
                        BtPaired.Clear();
                        Reply("0B03;0;");
                    }
                    break;
                case "0B06":
                    string[] device = BtRadio && f.Length > 1 ? Array.Find(BtSeen, d => d[0] == f[1]) : null;
                    if (device != null && !BtPaired.Contains(device)) BtPaired.Add(device);
                    Reply("0B07;" + (device != null ? "0" : "1") + ";");
                    break;
                case "0B08":
                    if (f.Length > 1) BtRadio = f[1] == "01";
                    Reply("0B09;" + (BtRadio ? "1" : "0") + ";");
                    break;
            }
        }

        /// <summary>One line per device: its number from 1, address and name.</summary>
        void BtList(string code, IEnumerable<string[]> devices)
        {
            int n = 0;
            foreach (string[] d in devices) Reply(code + ++n + "," + d[0] + "," + d[1] + ";");
        }

        /// <summary>The Bluetooth button: the radio's state, unasked, on the link the product last answered on.</summary>
        void BtButton()
        {
            lock (gate)
            {
                if (replyTo != null) Reply("0B09;" + (BtRadio ? "1" : "0") + ";");
            }
        }
    }
}
