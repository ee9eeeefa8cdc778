using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;
using ZendaTia;

namespace Tests
{
    [Collection("ZendaTia")]
    public class UpgradeTests
    {
        static readonly string Root = Path.GetFullPath(Path.Combine(App.Bin, "../../../.."));
        static readonly string Www = Path.Combine(Root, "stubs/UpdateServer/www");
        static readonly string Ehe = Path.Combine(Www, "4100v1.01.ehe");

        // With the device stand-in on line: its product window, opened from the grid, with its
        // definition and data loaded, for the test; then waits until the device is off line again.
        static void WithProduct(Action<ProductForm> test)
        {
            using (new DeviceStandIn())
            {
                ProductDir dir = null;
                Assert.True(App.WaitFor(() => (dir = App.Hub.ProductDirList.FirstOrDefault(p => p.ProductSn == "12345" && p.Connect_Status == "On Line")) != null, 60000));
                App.Ui(() => App.Hub.ShowProduct(dir));
                ProductForm pf = App.Ui(() => dir.product_form);
                Assert.True(App.WaitFor(() => pf.DataLoaded && pf.PartAppVersion == "1.00", 60000));
                if (File.Exists(Firmware)) File.Delete(Firmware);   // an earlier test's
                test(pf);
                // Closed: a shown window polls its monitor every tick, which keeps the port from timing out.
                App.Ui(() => pf.HideProduct());
            }
            Assert.True(App.WaitFor(() => App.Hub.ProductDirList.All(p => p.ProductSn != "12345" || p.Connect_Status != "On Line"), 60000));
        }

        // Help > File Upgrade with the file picked; waits for the sequence to end, closes the
        // upgrade window and waits for the definition to load again. Returns the window's message.
        static string Upgrade(ProductForm pf, string ehe)
        {
            App.Ui(() => pf.UpgradeBox.StartFileUpgrade(ehe));
            Assert.True(App.WaitFor(() => pf.UpgradeBox.UgDoneButton.Enabled && !App.Hub.Connect_Hub.isUpgrading(), 90000));
            string msg = App.Ui(() => pf.UpgradeBox.MessageLabel_A.Text);
            App.Ui(() => pf.UpgradeBox.UgDoneButton.PerformClick());
            Assert.True(App.WaitFor(() => pf.ReqExitBoot == 0 && pf.MffLoaded && pf.DataLoaded, 60000));
            return msg;
        }

        // The served .ehe with one header or record line changed.
        static string EheWith(string from, string to)
        {
            string fn = Path.Combine(App.Home, Guid.NewGuid().ToString("N") + ".ehe");
            File.WriteAllText(fn, File.ReadAllText(Ehe).Replace(from, to));
            return fn;
        }

        static string Firmware { get { return Path.Combine(Environment.CurrentDirectory, "device-12345", "firmware.bin"); } }

        [Fact]
        public void FileUpgradeWritesFirmwareAndDeviceComesBackWithItsVersion()
        {
            WithProduct(pf =>
            {
                Assert.Equal("Upgrade successful  CheckSum = 9625", Upgrade(pf, Ehe));
                Assert.True(App.WaitFor(() => pf.PartAppVersion == "1.01"));
                byte[] image = File.ReadAllLines(Ehe).Where(l => l.StartsWith("T:"))
                    .SelectMany(l => Enumerable.Range(0, (l.Length - 10) / 2).Select(i => Convert.ToByte(l.Substring(10 + 2 * i, 2), 16))).ToArray();
                Assert.Equal(image, File.ReadAllBytes(Firmware));
            });
        }

        [Fact]
        public void BootLoaderRefusesOtherPartNumberAndUnacknowledgedRecord()
        {
            WithProduct(pf =>
            {
                Assert.Equal("Upgrade is for PN=4200.   This product is PN=4100", Upgrade(pf, EheWith("PN=4100", "PN=4200")));
                // The third record is not hex: the boot loader does not acknowledge it.
                string third = File.ReadAllLines(Ehe).Where(l => l.StartsWith("T:")).ElementAt(2);
                Assert.Equal("Write = 3 Reply = 2 List = 32", Upgrade(pf, EheWith(third, third.Substring(0, 12) + "ZZ" + third.Substring(14))));
                Assert.Equal("1.00", App.Ui(() => pf.PartAppVersion));
                Assert.False(File.Exists(Firmware));
            });
        }

        [Fact]
        public void WebDownloadDecodesUpgradesXmlAndFetchesItsFiles()
        {
            // The update server stand-in; one already running (another run's) is used as it is.
            bool mine = !Reachable();
            if (mine) Process.Start("bash", Path.Combine(Root, "stubs/UpdateServer/start.sh")).WaitForExit();
            try
            {
                string ehe = App.Ui(() => App.Hub.GetApplicationDataFilePath("ehe")) + "\\4100v1.01.ehe";
                string sample = App.Ui(() => App.Hub.GetViewFilePath("4100")) + "\\4100_sample.mff";
                string help = App.Ui(() => App.Hub.GetApplicationDataFilePath("help")) + "\\4100.txt";
                foreach (string fn in new[] { ehe, sample, help }) File.Delete(fn);   // an earlier run's
                App.Ui(() => App.Hub.WebDownload(false, true));   // the once-a-day check: nothing newer to offer
                Assert.Equal("1.0.0 1.0.0 http://updates.example/DalveRia.exe", App.Ui(() => App.Hub.strVersionRelease + " " + App.Hub.strVersionBeta + " " + App.Hub.strUrlBeta));
                Assert.Contains("4100 Release 1.01 http://updates.example/4100v1.01.ehe", App.Ui(() => App.Hub.ProductFirmwareList.Select(v => v.strName + " " + v.strLevel + " " + v.strVersion + " " + v.strUrl).ToList()));
                Assert.Contains("4100 Release http://updates.example/4100_sample.mff", App.Ui(() => App.Hub.ProductSampleList.Select(v => v.strName + " " + v.strLevel + v.strVersion + " " + v.strUrl).ToList()));
                Assert.Contains("4100 Release http://updates.example/4100.txt", App.Ui(() => App.Hub.ProductHelpList.Select(v => v.strName + " " + v.strLevel + v.strVersion + " " + v.strUrl).ToList()));
                Assert.True(App.WaitFor(() => App.Hub.webDownloadDone && File.Exists(ehe) && File.Exists(sample) && File.Exists(help)));
                Assert.True(App.WaitFor(() => File.ReadAllBytes(ehe).SequenceEqual(File.ReadAllBytes(Ehe)) && File.ReadAllBytes(help).SequenceEqual(File.ReadAllBytes(Path.Combine(Www, "4100.txt")))
                    && File.ReadAllBytes(sample).SequenceEqual(File.ReadAllBytes(Path.Combine(Www, "4100_sample.mff")))));
            }
            finally
            {
                if (mine) Process.Start("bash", Path.Combine(Root, "stubs/UpdateServer/start.sh") + " stop").WaitForExit();
            }
        }

        static bool Reachable()
        {
            try { using (new System.Net.Sockets.TcpClient("127.0.0.1", 80)) return true; }
            catch { return false; }
        }
    }
}
