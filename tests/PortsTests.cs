/*
 * Exercises the application's device list and port discovery through the shared App helper, in the
 * ZendaTia collection. The first test waits for two devices to come on line. It then opens and
 * refreshes a product window by invoking private MainForm click handlers, and checks the rows once
 * the devices are disposed. The second test writes PortName values under the machine's Enum
 * registry key, checks how the hub sorts them into USB, MffOne and Bluetooth lists, and deletes
 * the keys afterwards.
 */
using System;
using System.Linq;
using System.Reflection;
using Microsoft.Win32;
using Xunit;
using ZendaTia;

namespace Tests
{
    [Collection("ZendaTia")]
    public class PortsTests
    {
        /// <summary>
        /// This path is relative to HKEY_LOCAL_MACHINE; each device instance path and its Device
        /// Parameters subkey are appended to it.
        /// </summary>
        const string EnumRoot = @"SYSTEM\CurrentControlSet\Enum\";

        /// <summary>A main window button, through its own Click handler (the window may be hidden).</summary>
        static void Click(string handler)
        {
            // The handlers are private instance methods, so they are reached by reflection; a
            // misspelt handler name makes GetMethod return null and the call throw.
            typeof(MainForm).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(App.Form, new object[] { null, EventArgs.Empty });
        }

        static bool OnLine(string sn)
        {
            // A row counts only if both the serial and the exact status text match, so an absent
            // row and an off-line row both give false.
            return App.Hub.ProductDirList.Any(p => p.ProductSn == sn && p.Connect_Status == "On Line");
        }

        [Fact]
        public void DevicesAreListedViewedAndRefreshedThenOffLineWhenTheyStop()
        {
            App.Start();
            ProductDir row;
            using (new DeviceStandIn())
            using (new DeviceStandIn("--port COM8", "12346"))
            {
                Assert.True(App.WaitFor(() => OnLine("12345") && OnLine("12346"), 60000));
                row = App.Ui(() => App.Hub.ProductDirList.First(p => p.ProductSn == "12345"));
                Assert.Equal("4100", row.ProductPn);
                Assert.Equal("Sample Controller", row.Part_Description);
                // View/Hide opens the window of the row ticked in the View column, once its data is in.
                App.Ui(() => { row.Selected = true; Click("ButtonApplyClick"); });
                Assert.True(App.WaitFor(() => row.product_form != null && row.product_form.Visible && row.Connect_Status == "On Line", 60000));
                // Refresh reloads the definition of a shown product on line: its pages are built anew.
                cTabPage page = App.Ui(() => row.product_form.TabPageList[0]);
                App.Ui(() => Click("ButtonRefreshClick"));
                Assert.True(App.WaitFor(() => row.product_form.MffLoaded && row.product_form.TabPageList.Count > 0 && row.product_form.TabPageList[0] != page, 60000));
            }
            // A ticked row stays, off line; unticked, View/Hide hides its window and the row goes.
            Assert.True(App.WaitFor(() => row.Connect_Status == "Disconnected" && !OnLine("12346"), 60000));
            App.Ui(() => { row.Selected = false; Click("ButtonApplyClick"); });
            Assert.True(App.WaitFor(() => !row.product_form.Visible && !App.Hub.ProductDirList.Contains(row)));
            App.Ui(() => App.Form.Visible = true);
        }

        [Fact]
        public void PortFindSortsThePortsOfTheRegistry()
        {
            string[] devices = { @"USB\VID_1234&PID_5678\T1", @"FTDIBUS\VID_0403+PID_6001+T2\0000", @"USB\VID_04D8&PID_FF3A\T3",
                @"BTHENUM\{00001101-0000-1000-8000-00805F9B34FB}_LOCALMFG&0002\7&1&0&001122334455_C00000000",
                @"BTHENUM\{00001101-0000-1000-8000-00805F9B34FB}_LOCALMFG&0000\7&2&0&000000000000_00000000" };
            cConnectHub hub = App.Hub.Connect_Hub;
            // Keeps only COM5x entries, removes duplicates and sorts them, so other ports on the
            // machine don't affect the checks; for example, "COM1,COM51,COM50,COM51" gives COM50
            // and COM51.
            Func<string, string[]> list = ports => ports.Split(',').Where(p => p.StartsWith("COM5")).Distinct().OrderBy(p => p).ToArray();
            try
            {
                // Device i gets port COM5i, so COM54, on the fifth path with its all-zero address,
                // must appear in none of the expected lists.
                for (int i = 0; i < devices.Length; i++)
                    using (RegistryKey k = Registry.LocalMachine.CreateSubKey(EnumRoot + devices[i] + @"\Device Parameters"))
                        k.SetValue("PortName", "COM5" + i);
                // USB and FTDI ports, MffOne's VID/PID, and Bluetooth only with a paired address.
                Assert.True(App.WaitFor(() => list(hub.GetFindBtPorts()).Length > 0 && list(hub.GetFindUsbPorts()).Length > 1, 10000));
                Assert.Equal(new[] { "COM50", "COM51" }, list(hub.GetFindUsbPorts()));
                Assert.Equal(new[] { "COM52" }, list(hub.GetFindMffOnePorts()));
                Assert.Equal(new[] { "COM53" }, list(hub.GetFindBtPorts()));
            }
            finally
            {
                // Deletes the parent of each instance key, for example USB\VID_1234&PID_5678;
                // passing false means a key that is already gone raises no error.
                foreach (string d in devices)
                    Registry.LocalMachine.DeleteSubKeyTree(EnumRoot + d.Substring(0, d.LastIndexOf('\\')), false);
            }
        }
    }
}
