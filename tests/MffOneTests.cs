using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using ZendaTia;

namespace Tests
{
    /// <summary>
    /// A product on the MffOne port (USB VID_04D8&amp;PID_FF3A): the device stand-in started with
    /// --mffone, spoken to through cConnect, which translates each request with cMffOne and each
    /// reply back; and those translation rules.
    /// </summary>
    [Collection("ZendaTia")]
    public class MffOneTests
    {
        static void Click(object target, string handler, DataGridView grid, int col, int row)
        {
            target.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(target, new object[] { grid, new DataGridViewCellEventArgs(col, row) });
        }

        [Fact]
        public void BoosterIsListedAndItsWindowShowsItsPagesMonitorsAndASettingReadBack()
        {
            App.Start();
            using (new DeviceStandIn("--mffone", "51001", false))
            {
                Assert.True(App.WaitFor(() => App.Hub.ProductDirList.Any(p => p.ProductSn == "51001" && p.Connect_Status == "On Line"), 60000));
                ProductDir dir = App.Ui(() => App.Hub.ProductDirList.First(p => p.ProductSn == "51001"));
                Assert.Equal("2351", dir.ProductPn);
                Assert.Equal("Fuel Booster", dir.Part_Description);

                // A click on the product's row in the main grid opens its window.
                App.Ui(() => Click(App.Form, "dataGridView1_CellClick", MainForm.dataGridView1,
                    MainForm.dataGridView1.Columns.Cast<DataGridViewColumn>().First(c => c.HeaderText != "View").Index,
                    App.Hub.ProductDirList.IndexOf(dir)));
                ProductForm f = null;
                Assert.True(App.WaitFor(() => (f = dir.product_form) != null && f.Visible && f.DataLoaded, 60000));
                App.Ui(() =>
                {
                    Assert.Equal(new[] { "SETTINGS", "FUEL BOOST" }, f.TabPageList.Select(t => t._tab_page.Text.Trim()));
                    Assert.Equal("Press to Reset MAX TEMP", f.FindSettingVar("S1").get_display_name());
                    Assert.Equal(new[] { "50,14.0", "100,16.0", "150,18.0", "200,20.0" }, f.FindPlotVar("P1").GetStrPointList(1).Select(p => string.Join(",", p.Split(',').Take(2))));
                });

                // Monitor values arrive and change, within their units' ranges (MAP 0..250 raw).
                Func<double> map = () => App.Ui(() => f.FindMonitorVar("M2").get_raw_data());
                Assert.True(App.WaitFor(() => map() > 0, 20000), "no monitor values");
                double first = map();
                Assert.True(App.WaitFor(() => map() != first, 20000), "monitor values do not change");
                Assert.InRange(map(), 0, 250);

                // The button writes 1; the product keeps it and sends it back on the next read.
                SettingVar reset = App.Ui(() => f.FindSettingVar("S1"));
                Assert.Equal(0.0, App.Ui(() => reset.get_raw_data()));
                PageSettings page = App.Ui(() => f.SettingsPageList[0]);
                App.Ui(() => { TabPage t = (TabPage)page.Parent; ((TabControl)t.Parent).SelectedTab = t; });
                Assert.True(App.WaitFor(() => page.SettingsDataList.Count == 1 && page.SettingsGrid.RowCount == 1), "no settings grid");
                App.Ui(() => Click(page, "SettingsGrid_CellClick", page.SettingsGrid, 1, 0));
                Assert.True(App.WaitFor(() => f.ReqXferDirty == 0 && !f.ReqProductData && f.DataLoaded, 20000), "setting not sent");
                App.Ui(() => { reset.SaveRawWithLimits(0); f.ReqProductData = true; });
                Assert.True(App.WaitFor(() => !f.ReqProductData && f.DataLoaded && reset.get_raw_data() == 1, 20000), "setting not read back");
                App.Ui(() => f.HideProduct());
            }
        }

        [Fact]
        public void RequestsBecomeOneLetterCommands()
        {
            cMffOne one = new cMffOne();
            Assert.Equal("I\n", one.MffTwoToMffOne("HF92B0101;0;01;"));
            Assert.Equal("I\n", one.MffTwoToMffOne("HF92B0201;0;02;"));
            Assert.Equal("G00\n", one.MffTwoToMffOne("HF92B0101;0;02;0A;"));
            Assert.Equal("X00\n", one.MffTwoToMffOne("HF92B0201;0;03;"));
            Assert.Equal("M00\n", one.MffTwoToMffOne("HF92B0201;0;01;"));
            Assert.Equal("B\n", one.MffTwoToMffOne("HF92B0101;0;03;"));
            Assert.Equal("l000001\n", one.MffTwoToMffOne("HF92B0203;1;S,1,1;01;"));
            // Plot points go with their count: 4 hex digits a point.
            Assert.Equal("p000000030A8C14A01EB4\n", one.MffTwoToMffOne("HF92B0203;2;P,1,1;0A8C14A01EB4;"));
            Assert.Equal("p00000002128C24B4\n", one.MffTwoToMffOne("HF92B0201;0;04;"));
            Assert.Equal("T$\n", one.MffTwoToMffOne("HF92B0301;0;01;"));
            Assert.Equal("T+\n", one.MffTwoToMffOne("HF92B0301;0;02;"));
            Assert.Equal("T:00001000A1B2;\n", one.MffTwoToMffOne("HF92B0302;00001000A1B2;"));
            Assert.Equal("T*00000000412020;\n", one.MffTwoToMffOne("HF92B0304;0;00000000412020;"));
            // What the older product has no command for is not sent: the module list, a record
            // of another place, the time of day.
            Assert.Equal("", one.MffTwoToMffOne("HF92B0101;0;04;"));
            Assert.Equal("", one.MffTwoToMffOne("HF92B0203;2;P,1,5;0A8C;"));
            Assert.Equal("", one.MffTwoToMffOne("HF92B020C;2401151030003;"));
        }

        [Fact]
        public void RepliesBecomeProductLines()
        {
            cMffOne one = new cMffOne();
            // Identity: the part number is cut at its 'v'; Sn= brings the whole identity.
            Assert.Equal("", one.MffReply("Id=2351v0.1,Fuel Booster"));
            Assert.Equal("HF92B0202;0;2351,Fuel Booster,51001,,,;", one.MffReply("Sn=51001").TrimEnd('\n'));
            // The definition is the built-in one, a line per G line, from the GId line on, to its end.
            Assert.Equal("HF92B0102;0;02,0.1,Nov 18 2009 14:40:00,2351,Fuel Booster;\n", one.MffReply("GId0102;"));
            Assert.Equal("HF92B0103;M1;BATTERY,U1,MAP,U2,PUMP VOLTS,U3,LOAD,U4;\n", one.MffReply("G01"));
            for (int i = 2; i < 17; i++) one.MffReply("G");
            Assert.Equal("HF92B010A;\n", one.MffReply("G17"));
            Assert.Equal("", one.MffReply("G18"));
            Assert.Equal("HF92B0102;0;02,0.1,Nov 18 2009 14:40:00,2351,Fuel Booster;\n", one.MffReply("GId"));
            // Data, then the first monitor line after it ends the transfer; the next is monitor data.
            Assert.Equal("HF92B0203;1;S,1,1;01;\n", one.MffReply("L000001"));
            Assert.Equal("HF92B0203;2;P,1,1;0A8C14A0;\n", one.MffReply("P000000020A8C14A0"));
            Assert.Equal("HF92B0204;00\n", one.MffReply("M000086000E"));
            Assert.Equal("HF92B0205;01;0086000E;00\n", one.MffReply("M000086000E"));
            Assert.Equal("HF92B0204;0;\n", one.MffReply("DataEnd"));
            // Boot loader: its banner, write acknowledgments, checksum; T lines but T# pass as they are.
            Assert.Equal("BOOT\n", one.MffReply("BOOT"));
            Assert.Equal("W\n", one.MffReply("W000A"));
            Assert.Equal("HF92B0305;-000A;", one.MffReply("-000A").TrimEnd('\n'));
            Assert.Equal("T$\n", one.MffReply("T$"));
            Assert.Equal("", one.MffReply("T#"));
        }

        [Fact]
        public void SerialNumberReplyIsReadOnlyAtItsLengthRightAfterItsRequest()
        {
            // "00051001" and "2351    " in ASCII hex: the serial number, then the part number.
            const string block = "30303035313030313233353120202020";
            cMffOne one = new cMffOne();
            Assert.Equal("", one.MffReply(block));
            one.MffTwoToMffOne("HF92B0301;0;03;");
            Assert.Equal("HF92B0303;0;2351,,51001,,\n", one.MffReply(block));
            // One character short: dropped, and the next reply is no longer taken as one.
            one.MffTwoToMffOne("HF92B0301;0;03;");
            Assert.Equal("", one.MffReply(block.Substring(1)));
            Assert.Equal("", one.MffReply(block));
        }
    }
}
