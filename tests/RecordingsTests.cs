using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Xunit;
using ZendaTia;

namespace Tests
{
    [Collection("ZendaTia")]
    public class RecordingsTests
    {
        // The device stand-in's recordings, in the folder it runs in.
        static readonly string DevDir = Path.Combine(Environment.CurrentDirectory, "device-12345", "recordings");
        const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

        static object Get(object o, string name) { return o.GetType().GetField(name, Any).GetValue(o); }
        static void Set(object o, string name, object v) { o.GetType().GetField(name, Any).SetValue(o, v); }
        static void Click(object o, string name) { App.Ui(() => o.GetType().GetMethod(name, Any).Invoke(o, new object[] { null, EventArgs.Empty })); }

        // With the device stand-in on line: F7 in the main window, then the test with the product
        // window and its recordings list; then waits until the device is off line again.
        static void WithList(Action<ProductForm, RecordingForm> test)
        {
            using (new DeviceStandIn())
            {
                ProductDir dir = null;
                Assert.True(App.WaitFor(() => (dir = App.Hub.ProductDirList.FirstOrDefault(p => p.ProductSn == "12345" && p.Connect_Status == "On Line")) != null, 60000));
                App.Ui(() => App.Hub.ReqDAQ = true);
                ProductForm pf = null;
                RecordingForm rf = null;
                Assert.True(App.WaitFor(() => (pf = dir.product_form) != null && (rf = (RecordingForm)Get(pf, "recording_form")) != null && rf.Visible));
                test(pf, rf);
                // Closed: a shown window polls its monitor every tick, which keeps the port from timing out.
                App.Ui(() => pf.HideProduct());
            }
            Assert.True(App.WaitFor(() => App.Hub.ProductDirList.All(p => p.ProductSn != "12345" || p.Connect_Status != "On Line"), 60000));
        }

        // The device's recordings, newest first, as the list shows them.
        static string[] DeviceFiles()
        {
            return Directory.GetFiles(DevDir).Select(Path.GetFileName).OrderByDescending(n => n).ToArray();
        }

        [Fact]
        public void F7ListsAndTransfersRecordingWithItsProperties()
        {
            WithList((pf, rf) =>
            {
                string[] files = DeviceFiles();
                Assert.Equal(2, files.Length);
                Assert.Equal(files, App.Ui(() => rf.DaqTranferList.Select(r => r.FileName).ToArray()));
                Assert.Equal(files.Select(f => (new FileInfo(Path.Combine(DevDir, f)).Length + 1023) / 1024 + " KB"),
                    App.Ui(() => rf.DaqTranferList.Select(r => r.FileSize).ToArray()));
                Assert.Equal(new[] { true, false }, App.Ui(() => rf.DaqTranferList.Select(r => r.Transfer).ToArray()));
                byte[] device = File.ReadAllBytes(Path.Combine(DevDir, files[0]));

                // The file-properties dialog is modal: the form it fills, confirmed with "apply to all". A comma typed in
                // a field is kept from the field separators as a semicolon.
                App.Ui(() =>
                {
                    FilePropForm fp = new FilePropForm();
                    fp.AllowEditing();
                    fp.SetDateTime("12/13/2026");
                    fp.cmbLocation.Text = "Track 1";
                    fp.SetElapsedTime60ft("1.1");
                    fp.SetTemp("20");
                    fp.SetHumidity("40");
                    fp.SetNotes("dry, calm");
                    fp.SetElapsedTime330ft("3.3");
                    fp.SetElapsedTime8mi("8.8");
                    fp.SetElapsedTime1000ft("10");
                    fp.SetElapsedTime4mi("4.4");
                    fp.SetSpeed("99");
                    fp.ApplyToAll = true;
                    // Not opened in the viewer: it is not installed beside the test host.
                    ((System.Windows.Forms.CheckBox)Get(fp, "LaunchCheck")).Checked = false;
                    Set(pf, "xfer_file_prop", fp);
                    pf.show_file_prop_form = false;
                });
                Click(rf, "buOK_Click");

                string dqi = App.Ui(() => App.Hub.GetReviewFilePath("4100")) + "\\" + DateTime.Now.ToString("yyyy-MM-dd") + "\\" + files[0].Replace(".daq", ".dqi");
                byte[] props = Encoding.ASCII.GetBytes("12/13/2026,Track 1,1.1,20,40,dry; calm,3.3,8.8,10,4.4,99\0");
                Assert.True(App.WaitFor(() => (int)Get(pf, "xfer_file_idx") == -1 && File.Exists(dqi) && new FileInfo(dqi).Length == device.Length + props.Length));
                Assert.Equal(device.Concat(props), File.ReadAllBytes(dqi));
            });
        }

        [Fact]
        public void DeleteRemovesRecordingFromDeviceAndList()
        {
            WithList((pf, rf) =>
            {
                string[] files = DeviceFiles();
                App.Ui(() =>
                {
                    rf.DaqTranferList[0].Transfer = false;
                    rf.DaqTranferList[1].Delete = true;
                    Set(pf, "delete_yestoall", true);   // "Yes to all" in the delete question
                });
                Click(rf, "buOK_Click");
                Assert.True(App.WaitFor(() => DeviceFiles().Length == 1 && (int)Get(pf, "xfer_file_idx") == -1));
                Assert.Equal(files[0], DeviceFiles()[0]);

                // The product window's Recordings item lists what is left.
                Click(pf, "RecMenuItem_Click");
                Assert.True(App.WaitFor(() => rf.Visible && rf.DaqTranferList.Count == 1));
                Assert.Equal(files[0], App.Ui(() => rf.DaqTranferList[0].FileName));
            });
        }

        [Fact]
        public void EraseAllEmptiesDeviceAndItsEmptyListIsRefused()
        {
            WithList((pf, rf) =>
            {
                Click(rf, "buErase_Click");
                Assert.True(App.WaitFor(() => DeviceFiles().Length == 0));

                // The device answers the listing with error 4 (no file): no list, and the hub's wait,
                // armed by the menu item as F7 arms it, ends in its answer.
                Assert.True(App.WaitFor(() => App.Hub.ReqDaqTimeout == 0));   // F7's wait for a list is over
                Click(pf, "RecMenuItem_Click");
                Assert.True(App.WaitFor(() => (int)Get(pf, "daq_free_space") == 0x10000));
                Form box = null;
                Assert.True(App.WaitFor(() => (box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm")) != null));
                Assert.Equal("No DAQ recording found", App.Ui(() => Get(box, "msgbox_text")));
                App.Ui(() => box.Close());
                System.Threading.Thread.Sleep(1500);
                Assert.False(App.Ui(() => rf.Visible || App.Hub.DaqRecordingFound));
                Assert.Equal(0, App.Ui(() => pf.RecordingListCount()));
            });
        }
    }
}
