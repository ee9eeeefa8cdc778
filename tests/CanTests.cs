using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using ZendaTia;

namespace Tests
{
    /// <summary>The product on the CAN bus: PCAN turned on by Shift+F1, the device stand-in a J1939 node.</summary>
    [Collection("ZendaTia")]
    public class CanTests
    {
        /// <summary>The device stand-in started as a node at address (hex) instead of on a serial port.</summary>
        sealed class CanDevice : IDisposable
        {
            readonly Process process;
            public CanDevice(string address, string sn)
            {
                string exe = Path.GetFullPath(Path.Combine(App.Bin, "../../../../stubs/Device/bin/Device.exe"));
                process = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" --can " + address + " --sn " + sn)
                    { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true });
                Assert.Contains("on the CAN bus", process.StandardOutput.ReadLine());
            }
            public void Dispose()
            {
                process.StandardInput.WriteLine("quit");
                if (!process.WaitForExit(10000)) process.Kill();
            }
        }

        /// <summary>
        /// Shift+F1 in the main window, through its key handler, until PCAN is on or off. The adapter's
        /// wrapper goes beside the test host as it ships beside ZendaTia.exe (CanHub looks for it there).
        /// </summary>
        static void Pcan(bool on)
        {
            string dll = Path.Combine(Application.StartupPath, "Peak.Can.Light.dll");
            if (!File.Exists(dll)) File.Copy(Path.Combine(App.Bin, "Peak.Can.Light.dll"), dll);
            MethodInfo key = typeof(MainForm).GetMethod("ProcessCmdKey", BindingFlags.NonPublic | BindingFlags.Instance);
            App.Ui(() => { if (App.Hub.EnablePcanFlag != on) key.Invoke(App.Form, new object[] { new Message(), Keys.F1 | Keys.Shift }); });
        }

        static bool Poll(Func<bool> condition, int ms)
        {
            for (DateTime end = DateTime.Now.AddMilliseconds(ms); DateTime.Now < end; Thread.Sleep(20))
                if (condition()) return true;
            return false;
        }

        [Fact]
        public void ProductIsListedOnItsCanPortWhilePcanIsOnWithLiveValues()
        {
            App.Start();
            ProductDir row;
            using (new CanDevice("80", "23456"))
            {
                Pcan(true);
                row = Live.Open("23456", "CAN80");
                PageMonitor page = App.Ui(() => row.product_form.MonScreen);
                App.Ui(() => Live.Call(page, "MonSelGrid_CellMouseClick", page.MonSelGrid, new DataGridViewCellMouseEventArgs(0, 0, 1, 1, new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0))));
                Assert.True(App.WaitFor(() => page.MonDataList.Count == 1 && page.MonDataList[0].Value.Length > 0));
                string first = App.Ui(() => page.MonDataList[0].Value);
                Assert.True(App.WaitFor(() => page.MonDataList[0].Value != first));
                Pcan(false);
                Live.Drop(row);
            }
        }

        [Fact]
        public void LongLineCrossesTheBusBothWaysAndALostClearToSendTimesOut()
        {
            App.Start();
            Pcan(true);     // creates the CanHub; off again, so that no CANxx port reads its lines
            Pcan(false);
            CanHub hub = App.Ui(() => App.Hub.can_hub);
            string request = Live.Line("HF9810201;0;02;") + "\n";
            // No node yet: the request-to-send gets no clear-to-send, and the hub's tick aborts the
            // session after T3, so the next line can go.
            Assert.True(Poll(() => hub.canSendSerial(request), 5000));
            DateTime sent = DateTime.Now;
            Assert.False(hub.canSendSerial(request));
            Assert.True(Poll(() => hub.canSendSerial(request), 3000));
            Assert.InRange((DateTime.Now - sent).TotalMilliseconds, 1200, 3000);
            hub.canReadSerial();
            using (new CanDevice("81", "34567"))
            {
                Assert.True(Poll(() => hub.canSendSerial(request), 3000));
                string reply = "";
                Assert.True(Poll(() => (reply += hub.canReadSerial()).Contains("\n"), 5000));
                Assert.Equal(Live.Line("HF9810202;0;4100,Sample Controller,34567;") + "\n", reply);
            }
        }
    }
}
