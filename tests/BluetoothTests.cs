using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;
using ZendaTia;

namespace Tests
{
    /// <summary>Helpers of the Bluetooth and CAN tests.</summary>
    static class Live
    {
        // A private member of the program, as its event wiring reaches it.
        public static object Call(object o, string method, params object[] args)
        {
            return o.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).Invoke(o, args);
        }

        public static object Field(object o, string name)
        {
            return o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(o);
        }

        /// <summary>The product on line (on the port given), its window opened from its row with View and Apply.</summary>
        public static ProductDir Open(string sn, string port)
        {
            Assert.True(App.WaitFor(() => App.Hub.ProductDirList.Any(p => p.ProductSn == sn && p.Connect_Status == "On Line" && p.ActiveComPort == port), 60000));
            ProductDir row = App.Ui(() => App.Hub.ProductDirList.First(p => p.ProductSn == sn));
            App.Ui(() => { row.Selected = true; Call(App.Form, "ButtonApplyClick", null, EventArgs.Empty); });
            Assert.True(App.WaitFor(() => row.product_form != null && row.product_form.Visible && row.product_form.DataLoaded, 60000));
            return row;
        }

        /// <summary>Once the product is off line, unticked and Apply hide its window and drop its row.</summary>
        public static void Drop(ProductDir row)
        {
            Assert.True(App.WaitFor(() => row.Connect_Status != "On Line", 60000));
            App.Ui(() => { row.Selected = false; Call(App.Form, "ButtonApplyClick", null, EventArgs.Empty); });
            Assert.True(App.WaitFor(() => !App.Hub.ProductDirList.Contains(row)));
            App.Ui(() => App.Form.Visible = true);
        }

        /// <summary>A product line with its checksum (the byte sum's two's complement).</summary>
        public static string Line(string text)
        {
            int sum = 0;
            foreach (char c in text) sum += c;
            return text + ((-sum) & 0xFF).ToString("X2");
        }
    }

    /// <summary>Products on Bluetooth serial ports, and the product's Bluetooth settings window.</summary>
    [Collection("ZendaTia")]
    public class BluetoothTests
    {
        [Fact]
        public void ProductOnBluetoothPortIsListedAndConnectedThroughZylSerialPort()
        {
            App.Start();
            // A Bluetooth port with an all-zero address has no paired device and is not listed.
            const string unpaired = @"SYSTEM\CurrentControlSet\Enum\BTHENUM\{00001101-0000-1000-8000-00805F9B34FB}_LOCALMFG&0000";
            using (RegistryKey k = Registry.LocalMachine.CreateSubKey(unpaired + @"\7&2C4A1B3E&0&000000000000_C00000000\Device Parameters"))
                k.SetValue("PortName", "COM98");
            ProductDir row;
            try
            {
                using (DeviceStandIn device = new DeviceStandIn("--bt 001A7DDA7113", "45678", false))
                {
                    string port = Regex.Match(device.Line, @"/(COM\d+) ").Groups[1].Value;
                    row = Live.Open("45678", port);
                    Assert.Equal(port, App.Ui(() => App.Hub.Connect_Hub.GetFindBtPorts()));
                    PortControl control = App.Ui(() => ((List<PortControl>)Live.Field(App.Hub.port_engine, "PortCtlList")).First(c => c.PortName == port));
                    Assert.True(control.UseZylSerial);
                    Assert.NotNull(Live.Field(control, "zyl_serial_port"));
                }
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(unpaired, false);
            }
            Live.Drop(row);
        }

        /// <summary>
        /// The product's Bluetooth button opens the window; scan, pair, unpair and the radio switch go
        /// to the product, and its replies reach each handler through the decoder (group 0B).
        /// </summary>
        [Fact]
        public void SettingsWindowScansPairsUnpairsAndSwitchesTheRadio()
        {
            App.Start();
            ProductDir row;
            using (DeviceStandIn device = new DeviceStandIn("", "56789"))
            {
                row = Live.Open("56789", Regex.Match(device.Line, @"/(COM\d+) ").Groups[1].Value);
                ProductForm pf = row.product_form;
                BlueToothForm bt = App.Ui(() => pf.BlueToothBox);
                ComboBox radio = (ComboBox)Live.Field(bt, "OnOffCombo");
                device.Command("bt");                                                           // 0B09
                Assert.True(App.WaitFor(() => bt.Visible && radio.SelectedIndex == 1));
                Func<string> scan = () =>                                                       // 0B01.. 0B04, 0B02.. 0B03
                {
                    App.Ui(() => Live.Call(bt, "Scan_Button_Click", null, EventArgs.Empty));
                    Assert.True(App.WaitFor(() => !bt.enableBTDialogTimer && !bt.enableBTDialogTimerPaired));
                    return App.Ui(() => bt.UpperDataList.Count + " " + string.Join(",", bt.LowerDataList.Select(d => d.Mac)));
                };
                Assert.Equal("3 ", scan());
                string mac = App.Ui(() => bt.UpperDataList[1].Mac);
                App.Ui(() => Live.Call(bt, "StartPair", 1));                                    // 0B07: success hides the window
                Assert.True(App.WaitFor(() => !bt.Visible));
                Assert.Equal("3 " + mac, scan());
                App.Ui(() => Live.Call(bt, "UnPair_Button_Click", null, EventArgs.Empty));
                Assert.Equal("3 ", scan());
                App.Ui(() => { radio.SelectedIndex = 0; Live.Call(bt, "OnOffCombo_DropDownClosed", null, EventArgs.Empty); });
                Assert.Equal("0 ", scan());
                App.Ui(() => { radio.SelectedIndex = 1; Live.Call(bt, "OnOffCombo_DropDownClosed", null, EventArgs.Empty); });
                Assert.Equal("3 ", scan());
                // A device line without its address and name is ignored: the next scan end lists none.
                App.Ui(() => { pf.Mff3DecodeMff(Live.Line("HF92B0B01;4;"), true); pf.Mff3DecodeMff(Live.Line("HF92B0B04;0;"), true); });
                Assert.Equal(0, App.Ui(() => bt.UpperDataList.Count));
                App.Ui(() => bt.HideBox());
            }
            Live.Drop(row);
        }
    }
}
