/*
 * Checks the main window's title and empty grid at start, that a second process start gives its
 * file to the running one, and that text size and the alert pop-up are saved to and loaded from
 * the application ini. The tests share App's one main window through the collection. The ini tests
 * put back Medium text and pop-ups on, and save them, before they end.
 */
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
    [Collection("ZendaTia")]
    public class StartTests
    {
        [Fact]
        public void MainWindowShowsWithProgramNameAndEmptyGrid()
        {
            Assert.Equal("IxmetorView", App.Ui(() => App.Form.Text));
            Assert.Equal(0, App.Ui(() => App.Hub.ProductDirList.Count));
            // The grid's columns as DataGridBinding sets them, still so once the window is shown.
            Assert.Equal("View|Product|Description|S/N|Connection Status", App.Ui(() => string.Join("|",
                MainForm.dataGridView1.Columns.Cast<DataGridViewColumn>().Where(c => c.ReadOnly).OrderBy(c => c.DisplayIndex).Select(c => c.HeaderText))));
        }

        [Fact]
        public void SecondStartIsRefusedAndHandsItsFileToTheFirst()
        {
            string mff = Path.Combine(App.Bin, "samples", "4100_sample.mff");
            App.Start();
            // Holds the lock as a first instance's Main does (another run may hold it a while).
            for (int i = 0; !SingleInstance.Start(); i++)
            {
                Assert.True(i < 600, "another ZendaTia holds the instance lock");
                Thread.Sleep(100);
            }
            try
            {
                // The file path is quoted so a path with spaces reaches the second instance as one
                // argument.
                ProcessStartInfo info = new ProcessStartInfo("mono", "ZendaTia.exe \"" + mff + "\"") { WorkingDirectory = App.Bin, UseShellExecute = false };
                // The App's data folder: Mono takes HOME once, at the test host's start.
                string home = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                // The child gets the same HOME as this process, so both use one data folder.
                info.EnvironmentVariables["HOME"] = home;
                using (Process second = Process.Start(info))
                    Assert.True(second.WaitForExit(20000), "the second start did not exit");
                // The refused instance writes its file path to the args text file in the data
                // folder, and the first instance opens that file.
                Assert.Contains(mff, File.ReadAllText(Path.Combine(home, "IXMETOR/IxmetorView/IxmetorArgs.Txt")));
                Assert.True(App.WaitFor(() => App.Hub.ProductDirList.Any(d => d.product_form != null && d.product_form.FileGuiName == mff && d.product_form.Visible)));
            }
            finally
            {
                // Releases the lock and unticks every product so the next test sees an empty list.
                SingleInstance.Stop();
                App.Ui(() => { foreach (ProductDir d in App.Hub.ProductDirList) d.Selected = false; });
                App.WaitFor(() => App.Hub.ProductDirList.Count == 0);
            }
        }

        [Fact]
        public void TextSizeIsKeptAcrossRestart()
        {
            App.Ui(() => MenuItem("LargestTextMenuItem").PerformClick());
            // The Largest text menu item sets the grid font to 24 points.
            Assert.Equal(24F, App.Ui(() => MainForm.dataGridView1.Font.Size));
            App.Ui(() => App.Hub.SaveApplicationIni());
            App.Ui(() => MenuItem("MediumTextMenuItem").PerformClick());
            // Loading the saved ini puts back the Largest setting chosen before the switch to
            // Medium.
            App.Ui(() => App.Hub.LoadApplicationIni());
            Assert.Equal(Enums.text_sizes.TEXT_SIZE_LARGEST, App.Ui(() => App.Hub.FontSizeSelect));
            Assert.True(App.Ui(() => MenuItem("LargestTextMenuItem").Checked && MainForm.dataGridView1.Font.Size == 24F));
            App.Ui(() => { MenuItem("MediumTextMenuItem").PerformClick(); App.Hub.SaveApplicationIni(); });
        }

        [Fact]
        public void AlertPopUpSettingIsKeptAcrossRestart()
        {
            // Saves one pop-up setting, switches it, then reloads the ini before reading the flag
            // back.
            App.Ui(() => App.Hub.AlertBox.SetAutoPopUp(false));
            App.Ui(() => App.Hub.SaveApplicationIni());
            App.Ui(() => App.Hub.AlertBox.SetAutoPopUp(true));
            App.Ui(() => App.Hub.LoadApplicationIni());
            Assert.False(App.Ui(() => App.Hub.AlertBox.GetDisablePopUp()));
            App.Ui(() => { App.Hub.AlertBox.SetAutoPopUp(true); App.Hub.SaveApplicationIni(); });
        }

        static ToolStripMenuItem MenuItem(string name)
        {
            // The menu items are private fields of the main form, found by field name.
            return (ToolStripMenuItem)typeof(MainForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(App.Form);
        }
    }
}
