using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using ZendaTia;

namespace Tests
{
    /// <summary>
    /// The product window: File > Open of the sample, its pages filled by the window's
    /// ticks, Save / Save As, the Edit and View menus, Export / Import and the decoder's error paths;
    /// with the device stand-in, the window opened from the main grid, Send To, Compare and Load.
    /// </summary>
    [Collection("ZendaTia")]
    public class ProductFileTests
    {
        static readonly string Sample = Path.Combine(App.Bin, "samples", "4100_sample.mff");

        static T Get<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(o);
        }

        static void Click(ProductForm f, string item) { App.Ui(() => Get<ToolStripItem>(f, item).PerformClick()); }

        static string Temp(string name)
        {
            Directory.CreateDirectory(Path.Combine(App.Home, "files"));
            return Path.Combine(App.Home, "files", name);
        }

        /// <summary>File > Open after its dialog: MainHub.LoadMffFile, then the window with the file's data.</summary>
        static ProductForm Open(string path)
        {
            ProductForm f = App.Ui(() => { App.Hub.LoadMffFile(path); return App.Hub.ProductDirList.Last().product_form; });
            Assert.True(App.WaitFor(() => f.DataLoaded && f.Visible && f.FileGuiName == path), "file did not open");
            return f;
        }

        /// <summary>Hides the window as File > Close does while other windows are open; the hub then drops it.</summary>
        static void Close(ProductForm f)
        {
            App.Ui(() => f.HideProduct());
            Assert.True(App.WaitFor(() => App.Hub.ProductDirList.All(d => d.product_form != f)));
        }

        /// <summary>Selects the page's tab, up through the nested tab rows, and waits until the ticks fill it.</summary>
        static void Show(Control page)
        {
            App.Ui(() => { for (Control c = page; c != null; c = c.Parent) if (c is TabPage) ((TabControl)c.Parent).SelectedTab = (TabPage)c; });
            Assert.True(App.WaitFor(() => Filled(page)), "page not filled: " + page.GetType().Name);
        }

        static bool Filled(Control page)
        {
            if (page is PageSettings) return ((PageSettings)page).SettingsGrid.RowCount > 0;
            if (page is PageTable) return ((PageTable)page).TableGrid.RowCount > 1 && "" + ((PageTable)page).TableGrid[1, 1].Value != "";
            if (page is PagePlot) return ((PagePlot)page).PlotDataGrid.RowCount > 1;
            return ((PageNotes)page).NotesBox.Text.Length > 0;
        }

        static string[] Rows(DataGridView g)
        {
            return App.Ui(() => g.Rows.Cast<DataGridViewRow>().Select(r => string.Join("|", r.Cells.Cast<DataGridViewCell>().Take(3).Select(c => "" + c.FormattedValue))).ToArray());
        }

        static string[] Cells(PageTable t)
        {
            return App.Ui(() => t.TableGrid.Rows.Cast<DataGridViewRow>().Select(r => string.Join(" ", r.Cells.Cast<DataGridViewCell>().Select(c => "" + c.Value))).ToArray());
        }

        static string Setting(PageSettings s, string name)
        {
            return App.Ui(() => s.SettingsDataList.Where(d => d.Function == name).Select(d => d.Value + " " + d.Units).FirstOrDefault());
        }

        [Fact]
        public void FileOpenShowsTheWindowWithMenusToolBarAndEveryPageFilledByItsTicks()
        {
            ProductForm f = Open(Sample);
            Assert.Equal("P/N 4100  Sample Controller  S/N File", App.Ui(() => f.Text));
            Assert.Equal(new[] { "&File", "&Edit", "&Communication", "&Data Acquisition", "&View", "&Window", "&Help" },
                App.Ui(() => Get<MenuStrip>(f, "menuStrip2").Items.Cast<ToolStripItem>().Select(i => i.Text).ToArray()));
            // The definition's tool bar button (011D) after the icons.
            Assert.Equal("Manual", App.Ui(() => Get<ToolStrip>(f, "TopToolStrip").Items.Cast<ToolStripItem>().Last().Text));
            // Every tab's page, nested rows and user-level screens included, is filled by ProcessGui once it shows.
            List<Control> pages = App.Ui(() => f.TabPageList.SelectMany(t => t._tab_page.Controls.Cast<Control>()).Where(c => !(c is TabControl)).ToList());
            Assert.Equal(9, pages.Count);
            foreach (Control page in pages)
                Show(page);
            Assert.Equal(new[] { "Rev Limit|6500|RPM", "Idle Speed|900|RPM", "Fan Mode|Auto|", "Fan On Temp|90|DEGC", "Reset Max Temp|0|" }, Rows(f.SettingsPageList[0].SettingsGrid));
            Assert.Equal(new[] { "Launch Control|True|", "Traction Control|False|" }, Rows(f.SettingsPageList[1].SettingsGrid));
            Assert.Equal(new[] { " 1000 2500 4000 6000", "100 50 65 80 95", "50 30 40 50 60", "0 10 15 20 25" }, Cells(f.TablePageList[0]));
            PagePlot plot = f.PlotPageList[0];
            Assert.Equal(new[] { "1000|10", "2500|20", "4000|28", "6000|32", "|" }, Rows(plot.PlotDataGrid));
            // The trace name from the file's <Properties>, and the math trace.
            Assert.Equal(new[] { "Base", "Extra Advance", "Total", "Load from file" },
                App.Ui(() => plot.PlotTraceGrid.Rows.Cast<DataGridViewRow>().Select(r => "" + r.Cells[3].FormattedValue).ToArray()));
            PageNotes notes = (PageNotes)pages.First(p => p is PageNotes);
            Assert.Equal(new[] { "Sample product definition for ZendaTia", "Second line of notes" }, App.Ui(() => notes.NotesBox.Lines));
            Close(f);
        }

        [Fact]
        public void SaveAsWritesAFileThatOpensTheSameAndCloseDropsTheWindow()
        {
            ProductForm f = Open(Sample);
            string a = Temp("saveas.mff"), b = Temp("saveas2.mff");
            // Save As past its dialog: SaveAsMff writes the chosen name, FileSaveAs makes it the window's file.
            App.Ui(() => { f.FileWriteMff(a, true); f.ConvertProductToFile(a); });
            Assert.Equal(a, App.Ui(() => f.Text));
            ProductForm g = Open(a);
            App.Ui(() => g.FileWriteMff(b, true));
            Assert.Equal(File.ReadAllLines(a), File.ReadAllLines(b));
            // Everything of the sample comes back but the two axis lines, padded to four cells.
            Assert.Equal(new[] { "HF92B0203;A2;1;003264;41", "HF92B0203;T1;1,-1;003264;A5" }, File.ReadAllLines(Sample).Except(File.ReadAllLines(a)));
            // File > Close with another window open hides this one and the hub drops it.
            Click(g, "CloseMenuItem");
            Assert.True(App.WaitFor(() => !g.Visible && App.Hub.ProductDirList.All(d => d.product_form != g)));
            Close(f);
        }

        [Fact]
        public void EditMenuCopiesPastesUndoesAndRedoesTableCellsAndSaveWritesThem()
        {
            string path = Temp("edit.mff");
            File.Copy(Sample, path, true);
            ProductForm f = Open(path);
            PageTable a = f.TablePageList[0], b = f.TablePageList[1];
            Show(a);
            string[] cellsA = Cells(a);
            App.Ui(() => { for (int r = 1; r < 4; r++) for (int c = 1; c < 5; c++) a.TableGrid[c, r].Selected = true; });
            Click(f, "copyMenuItem");
            Show(b);
            string[] cellsB = Cells(b);
            Click(f, "pasteMenuItem");
            Assert.Equal(cellsA, Cells(b));
            Click(f, "undoMenuItem");
            Assert.Equal(cellsB, Cells(b));
            Click(f, "redoMenuItem");
            Assert.Equal(cellsA, Cells(b));
            Click(f, "SaveMenuItem");
            Func<string, string[]> data = id => File.ReadAllLines(path).Where(l => l.StartsWith("HF92B0203;" + id + ";") && !l.Contains("-1")).Select(l => l.Split(';')[3]).ToArray();
            Assert.Equal(new[] { "0A0F1419", "1E28323C", "3241505F" }, data("T2"));
            Assert.Equal(data("T1"), data("T2"));
            Close(f);
        }

        [Fact]
        public void EnglishUnitsExportAndImportConvertSettingValues()
        {
            ProductForm f = Open(Sample);
            PageSettings s = f.SettingsPageList[0];
            Show(s);
            Click(f, "EnglishMenuItem");
            Assert.True(App.WaitFor(() => Setting(s, "Fan On Temp") == "194 DEGF"));
            // Export past its file dialog: the page's export text, as the Export item hands it to FileExport.
            string csv = App.Ui(() => s.GetExportSettings());
            Assert.Contains(",Fan On Temp,,,194,,DEGF\n", csv);
            Click(f, "MetricMenuItem");
            Assert.True(App.WaitFor(() => Setting(s, "Fan On Temp") == "90 DEGC"));
            // Import past its file dialog: FileImport's lines into the selected page, as FileImportClick does.
            string path = Temp("settings.csv");
            File.WriteAllText(path, csv.Replace(",194,", ",212,"));
            App.Ui(() => s.ImportSettings(f.FileImport(path)));
            Assert.True(App.WaitFor(() => Setting(s, "Fan On Temp") == "100 DEGC"));
            Assert.Equal("6500 RPM", Setting(s, "Rev Limit"));
            Close(f);
        }

        [Fact]
        public void UserLevelMenuRebuildsTheWindowAndWireFrameShowsTheTable3D()
        {
            ProductForm f = Open(Sample);
            ToolStripMenuItem levels = App.Ui(() => Get<ToolStripMenuItem>(f, "UserLevel_Top_MenuItem"));
            Assert.Equal(new[] { "Basic", "Dealer", "Factory" },
                App.Ui(() => levels.DropDownItems.Cast<ToolStripItem>().Where(i => i.Available).Select(i => i.Text).ToArray()));
            Click(f, "UserLevel_2_MenuItem");
            // The level is kept in the product's ini and the file is read again for it.
            Assert.True(App.WaitFor(() => ((ToolStripMenuItem)levels.DropDownItems[1]).Checked && f.DataLoaded && f.TablePageList.Count == 3));
            Assert.Equal(2, App.Ui(() => f.GuiUserLevel));
            Click(f, "UserLevel_1_MenuItem");
            Assert.True(App.WaitFor(() => ((ToolStripMenuItem)levels.DropDownItems[0]).Checked && f.DataLoaded && f.TablePageList.Count == 3));
            PageTable t = f.TablePageList[0];
            Show(t);
            Click(f, "WireFrame_MenuItem");
            Assert.True(App.WaitFor(() => t.wireFrame1 != null && t.wireFrame1.Visible && t.ChartButton.Text.Contains("Hide")));
            Click(f, "WireFrame_MenuItem");
            Assert.True(App.WaitFor(() => !t.ChartButton.Text.Contains("Hide")));
            Close(f);
        }

        /// <summary>A line as the product and the files carry it: header, body, checksum.</summary>
        static string Line(string body)
        {
            string s = "HF92B" + body;
            return s + ((-s.Sum(c => (int)c)) & 0xFF).ToString("X2");
        }

        [Fact]
        public void DecoderDropsLinesWithABadChecksumAndSkipsUnknownLineCodes()
        {
            List<string> lines = File.ReadAllLines(Sample).ToList();
            lines.Insert(lines.IndexOf(Line("010A;")), Line("01FE;Z1;unknown;"));
            lines[lines.IndexOf(Line("0203;S2;;0384;"))] = "HF92B0203;S2;;03E8;C0";
            lines.Insert(lines.IndexOf(Line("0204;")), Line("0208;S1;;1770;"));
            string path = Temp("errors.mff");
            File.WriteAllLines(path, lines);
            ProductForm f = Open(path);
            PageSettings s = f.SettingsPageList[0];
            Show(s);
            // The file opens; its bad line is dropped (Idle Speed has no value), the unknown ones are skipped.
            Assert.Equal(new[] { "Rev Limit|6500|RPM", "Idle Speed|0|RPM", "Fan Mode|Auto|", "Fan On Temp|90|DEGC", "Reset Max Temp|0|" }, Rows(s.SettingsGrid));
            Assert.Equal(68, App.Ui(() => f.ProductGuiList.Count));
            Assert.False(App.Ui(() => f.MffError));
            // A read from a product (reply states cleared as StartXferData does): a bad line also sets MffError
            // and lights the error label; the same line with its checksum is taken.
            App.Ui(() => { f.ClearAllReplyStatus(); f.DecodePgn("HF92B0203;S1;;03E8;C1", true); f.DecodePgn(Line("0204;"), true); });
            Assert.True(App.WaitFor(() => f.MffError && f.BottomErrorLabel.BackColor == System.Drawing.Color.Orange));
            Assert.Equal("6500 RPM", Setting(s, "Rev Limit"));
            App.Ui(() => { f.ClearAllReplyStatus(); f.DecodePgn(Line("0203;S1;;03E8;"), true); f.DecodePgn(Line("0204;"), true); });
            Assert.True(App.WaitFor(() => Setting(s, "Rev Limit") == "1000 RPM"));
            Close(f);
        }

        /// <summary>The open message box (Mono's MessageBoxForm), or null.</summary>
        static Form Box() { return App.Ui(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm")); }

        static void Invoke(object o, string method, params object[] args)
        {
            o.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).Invoke(o, args);
        }

        /// <summary>Clicks the listed device's row in the main grid, as the user opens its window.</summary>
        static ProductForm OpenLive()
        {
            Assert.True(App.WaitFor(() => App.Hub.ProductDirList.Any(p => p.ProductSn == "12345" && p.Connect_Status == "On Line"), 60000), "device not listed");
            ProductDir dir = App.Ui(() =>
            {
                ProductDir d = App.Hub.ProductDirList.First(p => p.ProductSn == "12345");
                int col = MainForm.dataGridView1.Columns.Cast<DataGridViewColumn>().First(c => c.HeaderText == "Product").Index;
                Invoke(App.Form, "dataGridView1_CellClick", MainForm.dataGridView1, new DataGridViewCellEventArgs(col, App.Hub.ProductDirList.IndexOf(d)));
                return d;
            });
            Assert.True(App.WaitFor(() => dir.product_form != null && dir.product_form.DataLoaded && dir.product_form.Visible && dir.product_form.XferIdle, 60000), "window not filled");
            return App.Ui(() => dir.product_form);
        }

        static string CompareErrors(ProductForm f) { return App.Ui(() => Get<RichTextBox>(f.CompareBox, "ErrorText").Text); }

        [Fact]
        public void GridClickOpensTheProductFilledFromTheDeviceWithLiveMonitorsAndWritesASetting()
        {
            ProductForm f;
            using (new DeviceStandIn())
            {
                f = OpenLive();
                Assert.Equal("P/N 4100  Sample Controller  S/N 12345", App.Ui(() => f.Text));
                List<Control> pages = App.Ui(() => f.TabPageList.SelectMany(t => t._tab_page.Controls.Cast<Control>()).Where(c => !(c is TabControl)).ToList());
                Assert.Equal(9, pages.Count);
                foreach (Control page in pages)
                    Show(page);
                Assert.Equal(new[] { " 1000 2500 4000 6000", "100 50 65 80 95", "50 30 40 50 60", "0 10 15 20 25" }, Cells(f.TablePageList[0]));
                // The monitor list's header click shows every monitor; their values follow the device's.
                PageMonitor mon = f.MonScreen;
                DataGridViewCellMouseEventArgs header = new DataGridViewCellMouseEventArgs(0, -1, 0, 0, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
                App.Ui(() => Invoke(mon, "MonSelGrid_CellMouseClick", mon.MonSelGrid, header));
                Assert.True(App.WaitFor(() => mon.MonDataGrid.RowCount == 6));
                string speed = Rows(mon.MonDataGrid)[0];
                Assert.StartsWith("Engine Speed|", speed);
                Assert.True(App.WaitFor(() => Rows(mon.MonDataGrid)[0] != speed, 5000));
                App.Ui(() => Invoke(mon, "MonSelGrid_CellMouseClick", mon.MonSelGrid, header));
                // A setting edited in its grid is written and read back; Compare then finds the device the same.
                PageSettings s = f.SettingsPageList[0];
                Show(s);
                Edit(s, 1, "1000");
                Assert.True(App.WaitFor(() => f.XferIdle && f.DataLoaded && Setting(s, "Idle Speed") == "1000 RPM"));
                Click(f, "CompareMenuItem");
                Assert.True(App.WaitFor(() => f.VerifyBox.Visible));
                Assert.Equal("", CompareErrors(f));
                App.Ui(() => f.VerifyBox.Close());
            }
            Close(f);
        }

        /// <summary>Types a value into a settings row and ends the edit, as Enter does.</summary>
        static void Edit(PageSettings s, int row, string value)
        {
            App.Ui(() => { s.SettingsGrid.CurrentCell = s.SettingsGrid[1, row]; s.SettingsGrid[1, row].Value = value; Invoke(s, "Settings_EndEdit"); });
        }

        [Fact]
        public void SendToWritesTheFileToTheProductFormSelectPicksAndCompareShowsTheDifference()
        {
            ProductForm file, live;
            ProductForm[] windows;
            using (new DeviceStandIn("", "23451"))
            using (new DeviceStandIn("", "23452"))
            {
                // A fresh start: both products on line, neither window ever opened.
                Assert.True(App.WaitFor(() => App.Hub.ProductDirList.Count(p => p.ProductSn.StartsWith("2345") && p.Connect_Status == "On Line" && p.product_form == null) == 2, 60000), "devices not listed");
                file = Open(Sample);
                PageSettings s = file.SettingsPageList[0];
                Show(s);
                Edit(s, 1, "1000");
                // Send To: the hub's ticks open a window for each product of the file's part number, wait
                // until their definitions have loaded, and FormSelect lists the matching ones.
                Click(file, "SendToMenuItem");
                Assert.True(App.WaitFor(() => App.Hub.SelectBox.Visible, 60000), "no product list");
                Assert.Equal(new[] { "23451", "23452" }, App.Ui(() => App.Hub.ProductSelectList.Select(p => p.ProductSn).OrderBy(n => n).ToArray()));
                // Send To again as the tick in which 23451's window ends its data load makes the list: its
                // status from the start of that tick still reads "Loading Data Line 0". Both stay listed.
                ProductDir first = App.Ui(() => App.Hub.ProductDirList.First(p => p.ProductSn == "23451"));
                Assert.True(App.WaitFor(() => first.product_form.DataLoaded));
                App.Form.BeginInvoke((Action)(() => { Get<ToolStripItem>(file, "SendToMenuItem").PerformClick(); first.Connect_Status = "Loading Data Line 0"; Invoke(App.Hub, "SelectBoxXfer"); }));
                Assert.True(App.WaitFor(() => App.Hub.SelectBox.Visible || Box() != null));
                if (Box() != null)
                    App.Ui(() => Invoke(Box(), "NoClick", null, EventArgs.Empty));
                Assert.True(App.Ui(() => App.Hub.SelectBox.Visible && App.Hub.ProductSelectList.Count == 2), "one product asked about alone");
                windows = App.Ui(() => App.Hub.ProductSelectList.Select(p => p.product_form).ToArray());
                int row = App.Ui(() => App.Hub.ProductSelectList.Select(p => p.ProductSn).ToList().IndexOf("23452"));
                live = windows[row];
                Assert.True(App.WaitFor(() => live.DataLoaded && live.XferIdle, 60000));
                // The picked product is asked about (AskToXfer); Yes sets ReqXfer and the hub's tick sends.
                App.Form.BeginInvoke((Action)(() => Invoke(App.Hub.SelectBox, "SelectGrid_CellDoubleClick", null, new DataGridViewCellEventArgs(0, row))));
                Form box = null;
                Assert.True(App.WaitFor(() => (box = Box()) != null));
                Assert.Equal("Send the data of " + Sample + "\nto P/N 4100  S/N 23452?", App.Ui(() => Get<string>(box, "msgbox_text")));
                App.Ui(() => Invoke(box, "YesClick", null, EventArgs.Empty));   // its Yes button
                Assert.True(App.WaitFor(() => !file.Visible && live.Visible));
                // The product's window has not read it yet: Compare lists the difference and keeps the
                // window's data; Load From takes the product's.
                Click(live, "CompareMenuItem");
                Assert.True(App.WaitFor(() => live.VerifyBox.Visible));
                Assert.Contains("Compare: Setting Data 900 to Reply Data 1000\nIdle Speed", CompareErrors(live));
                App.Ui(() => live.VerifyBox.Close());
                Assert.Equal("900 RPM", Setting(live.SettingsPageList[0], "Idle Speed"));
                Click(live, "LoadFromMenuItem");
                Assert.True(App.WaitFor(() => Setting(live.SettingsPageList[0], "Idle Speed") == "1000 RPM"));
            }
            foreach (ProductForm w in windows)
                Close(w);
            Assert.True(App.WaitFor(() => App.Hub.ProductDirList.All(d => d.product_form != file)));
        }

        [Fact]
        public void LoadConvertsAFileOfAnotherPartNumberIntoTheConnectedProductByName()
        {
            // Another product's file: its own part number, Idle Speed 1000, and Fan On Temp under another name.
            List<string> lines = File.ReadAllLines(Sample).ToList();
            lines[0] = Line("0102;0;4,1.00,Jan 15 2024 10:30:00,4200,Other Controller,12345;");
            lines[lines.IndexOf(Line("0111;S4;Fan On Temp;U2;N;;E1;;"))] = Line("0111;S4;Fan Temp;U2;N;;E1;;");
            lines[lines.IndexOf(Line("0203;S2;;0384;"))] = Line("0203;S2;;03E8;");
            lines[lines.IndexOf(Line("0203;S4;;82;"))] = Line("0203;S4;;96;");
            string path = Temp("other.mff");
            File.WriteAllLines(path, lines);
            ProductForm live;
            using (new DeviceStandIn())
            {
                live = OpenLive();
                PageSettings s = live.SettingsPageList[0];
                Show(s);
                App.Ui(() => live.UserFileLoad(path));   // Load past its file dialog
                Assert.True(App.WaitFor(() => Setting(s, "Idle Speed") == "1000 RPM" && live.XferIdle));
                Assert.Equal("90 DEGC", Setting(s, "Fan On Temp"));
                Assert.Equal("P/N 4100  Sample Controller  S/N 12345", App.Ui(() => live.Text));
                string report = App.Ui(() => Get<RichTextBox>(Get<Form>(live, "ConvertBox"), "ErrorText").Text);
                Assert.Contains("1 >Settings      Idle Speed (S2)      1000 RPM", report);
                Assert.Contains("Not in the file:\n1 >Settings      Fan On Temp (S4)\n", report);
                Assert.Contains("Not used from the file:\n1 >Settings      Fan On Temp (S4)      110 DEGC", report);
            }
            Close(live);
        }
    }
}
