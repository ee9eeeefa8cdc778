using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using ZendaTia;

namespace Tests
{
    /// <summary>
    /// Plot, monitor, monitor-plot and gage pages, enable expressions and Algebra, on the sample
    /// opened as File > Open does and on the device stand-in. Each test puts the product ini files back.
    /// </summary>
    [Collection("ZendaTia")]
    public class PlotMonitorTests
    {
        static readonly string Sample = Path.Combine(App.Bin, "samples", "4100_sample.mff");
        static Dictionary<string, string> keptIni;

        static string IniPath(string name) { return Path.Combine(App.Ui(() => App.Hub.GetViewFilePath("4100")), name); }

        // The product ini files (the sample's and the device's) as they were before the test.
        static void KeepIni()
        {
            if (keptIni == null)
                keptIni = new[] { "4100.ini", "4100_SnFile.ini", "4100_Sn12345.ini" }.Select(IniPath).ToDictionary(f => f, f => File.Exists(f) ? File.ReadAllText(f) : null);
        }

        static void RestoreIni()
        {
            foreach (var f in keptIni)
                if (f.Value == null) File.Delete(f.Key); else File.WriteAllText(f.Key, f.Value);
            keptIni = null;
        }

        // File > Open of the sample; the window is hidden and dropped from the main list afterwards.
        static void WithSample(Action<ProductForm> test, bool restoreIni = true)
        {
            KeepIni();
            ProductForm pf = null;
            try
            {
                App.Ui(() => App.Hub.LoadMffFile(Sample));
                pf = App.Ui(() => App.Hub.ProductDirList.Last().product_form);
                Assert.True(App.WaitFor(() => pf.DataLoaded && pf.Visible && pf.PlotPageList.Count > 0));
                test(pf);
            }
            finally
            {
                if (pf != null)
                {
                    App.Ui(() => { pf.HideProduct(); App.Hub.ReqDirRefresh = true; });
                    Assert.True(App.WaitFor(() => App.Hub.ProductDirList.All(d => d.product_form != pf)));
                }
                if (restoreIni) RestoreIni();
            }
        }

        // The device's window, opened from its row with View/Hide as the main window does; once the device
        // has stopped, the row is unticked and View/Hide hides the window and drops the row.
        static void WithDevice(Action<ProductForm> test)
        {
            App.Start();
            KeepIni();
            ProductDir row = null;
            try
            {
                using (new DeviceStandIn())
                {
                    Assert.True(App.WaitFor(() => App.Hub.ProductDirList.Any(p => p.ProductSn == "12345" && p.Connect_Status == "On Line"), 60000));
                    row = App.Ui(() => App.Hub.ProductDirList.First(p => p.ProductSn == "12345"));
                    App.Ui(() => { row.Selected = true; Call(App.Form, "ButtonApplyClick", null, EventArgs.Empty); });
                    Assert.True(App.WaitFor(() => row.product_form != null && row.product_form.Visible && row.product_form.DataLoaded && row.product_form.ProductConnected, 60000));
                    test(row.product_form);
                }
            }
            finally
            {
                if (row != null)
                {
                    Assert.True(App.WaitFor(() => row.Connect_Status != "On Line", 60000));
                    App.Ui(() => { row.product_form.MonPlot.Visible = false; row.Selected = false; Call(App.Form, "ButtonApplyClick", null, EventArgs.Empty); });
                    Assert.True(App.WaitFor(() => !App.Hub.ProductDirList.Contains(row)));
                    App.Ui(() => App.Form.Visible = true);
                }
                RestoreIni();
            }
        }

        // Selects the tab of a page, up through nested tab controls.
        static void Show(Control page)
        {
            App.Ui(() => { for (Control c = page; c != null; c = c.Parent) if (c is TabPage) ((TabControl)c.Parent).SelectedTab = (TabPage)c; });
        }

        // Runs a private or protected method of the program, as its event wiring does.
        static object Call(object o, string name, params object[] args)
        {
            return o.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(o, args);
        }

        static T Field<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);
        }

        // What the screen shows of a control.
        static Bitmap Snap(Control c)
        {
            Bitmap b = new Bitmap(c.Width, c.Height);
            using (Graphics g = Graphics.FromImage(b)) g.CopyFromScreen(c.PointToScreen(Point.Empty), Point.Empty, c.Size);
            return b;
        }

        // Pixels of a colour in a picture (within a few levels, for smoothed edges).
        static int Count(Bitmap b, Color c)
        {
            int n = 0;
            for (int x = 0; x < b.Width; x++)
                for (int y = 0; y < b.Height; y++)
                {
                    Color p = b.GetPixel(x, y);
                    if (Math.Abs(p.R - c.R) + Math.Abs(p.G - c.G) + Math.Abs(p.B - c.B) < 12) n++;
                }
            return n;
        }

        // The colour drawn at a raw point of the plot (its dot or line).
        static int At(PlotControl pc, Bitmap b, double x, double y)
        {
            return b.GetPixel((int)Call(pc, "xRawToScreen", x), pc.yRawToScreen(y)).ToArgb();
        }

        // The plot page shown in a window large enough to point at its dots.
        static PagePlot ShowPlot(ProductForm pf)
        {
            PagePlot page = App.Ui(() => { pf.Location = Point.Empty; pf.Size = new Size(1200, 860); return pf.PlotPageList[0]; });
            Show(page);
            Assert.True(App.WaitFor(() => page.PlotTraceList.Count > 1 && page.plotControl.Width > 200 && page.PlotTraceGrid.Columns[0].ReadOnly));
            return page;
        }

        static MouseEventArgs Mouse(PlotControl pc, MouseButtons b, double x, double y, int delta = 0)
        {
            return new MouseEventArgs(b, 1, (int)Call(pc, "xRawToScreen", x), pc.yRawToScreen(y), delta);
        }

        // A left drag of the plot from one raw point to another.
        static void Drag(PlotControl pc, double x, double y, double toX, double toY)
        {
            Call(pc, "PlotCtrl_MouseDown", pc, Mouse(pc, MouseButtons.Left, x, y));
            Call(pc, "PlotControl_MouseMove", pc, Mouse(pc, MouseButtons.Left, (x + toX) / 2, (y + toY) / 2));
            Call(pc, "PlotCtrl_MouseUp", pc, Mouse(pc, MouseButtons.Left, toX, toY));
        }

        static void Key(Control c, Keys k)
        {
            object[] args = { Message.Create(c.Handle, 0x100, IntPtr.Zero, IntPtr.Zero), k };
            Assert.True((bool)Call(c, "ProcessCmdKey", args));
        }

        static string Points(PlotVar pv, int trace)
        {
            return string.Join(" ", pv.GetPointListCopy(trace).Select(p => p.X + "," + p.Y));
        }

        // Starts a job that opens a modal dialog of type T, answers the dialog, and waits until the job is done.
        static void Modal<T>(Action job, Action<T> answer) where T : Form
        {
            bool done = false;
            App.Form.BeginInvoke((Action)(() => { try { job(); } finally { done = true; } }));
            T dlg = null;
            try
            {
                Assert.True(App.WaitFor(() => (dlg = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible)) != null, 10000), typeof(T).Name + " did not open");
                App.Ui(() => answer(dlg));
            }
            finally
            {
                App.Ui(() => { foreach (T f in Application.OpenForms.OfType<T>().ToList()) f.DialogResult = DialogResult.Cancel; });
            }
            Assert.True(System.Threading.SpinWait.SpinUntil(() => done, 20000));
        }

        // Picks names in the trace select dialog and presses OK.
        static void Choose(DialogTraceSelect d, params string[] names)
        {
            foreach (string n in names) d.lbTraces.SelectedItems.Add(n);
            d.DialogResult = DialogResult.OK;
        }

        // Right click on a row of the trace list (-1: below the rows), as the trace menu is opened.
        static void RightClickTrace(PagePlot page, int row)
        {
            Rectangle r = row < 0 ? new Rectangle(5, page.PlotTraceGrid.Height - 5, 0, 0) : page.PlotTraceGrid.GetCellDisplayRectangle(3, row, false);
            Call(page, "PlotTraceGrid_MouseDown", page.PlotTraceGrid, new MouseEventArgs(MouseButtons.Right, 1, r.X + 2, r.Y + 2, 0));
        }

        // A left click on the tick box of a grid row.
        static void ClickCheck(object page, string handler, DataGridView grid, int row)
        {
            Call(page, handler, grid, new DataGridViewCellMouseEventArgs(0, row, 1, 1, new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0)));
        }

        [Fact]
        public void PlotPageShowsTracesMathTraceReferenceLineAndHighlight()
        {
            WithSample(pf =>
            {
                PagePlot page = ShowPlot(pf);
                PlotControl pc = page.plotControl;
                App.Ui(() =>
                {
                    Assert.Equal(new[] { "Base", "Extra Advance", "Total", "Load from file" }, page.PlotTraceList.Select(t => t.Name));
                    PlotVar pv = page.GetPlotVar();
                    Assert.Equal("1000,12 2500,24 4000,33 6000,38", Points(pv, 3));   // Total = P1.t1+P1.t2
                    Assert.Equal(3000, pv.RefLineList[0].rawValue);
                    Assert.Equal("Peak Torque", pv.RefLineList[0].strText);
                    // Highlight Trace (S6) is 0: the first row is green. The view boxes of the other two turn them on.
                    Assert.Equal(Color.LightGreen, page.PlotTraceGrid[3, 0].Style.BackColor);
                    Assert.Equal(Color.White, page.PlotTraceGrid[3, 1].Style.BackColor);
                    Call(page, "PlotTraceView_UserEdit", 1, 1);
                    Call(page, "PlotTraceView_UserEdit", 1, 2);
                });
                // Drawn: Base blue, Extra Advance red, Total green, the reference line red at 3000.
                Assert.True(App.WaitFor(() =>
                {
                    Bitmap b = Snap(pc);
                    return At(pc, b, 2500, 20) == Color.Blue.ToArgb() && At(pc, b, 2500, 4) == Color.Red.ToArgb()
                        && At(pc, b, 2500, 24) == Color.Green.ToArgb() && At(pc, b, 3000, 45) == Color.Red.ToArgb();
                }, 5000));
                // Highlight Trace set to Extra in its drop-down: the second row turns green.
                App.Ui(() =>
                {
                    page.PlotSettingGrid.CurrentCell = page.PlotSettingGrid[1, 0];
                    page.PlotSettingDisplayList[0].Value = "Extra";
                    Call(page, "Settings_EndEdit");
                });
                Assert.True(App.WaitFor(() => page.PlotTraceGrid[3, 1].Style.BackColor == Color.LightGreen && page.PlotTraceGrid[3, 0].Style.BackColor == Color.White));
            });
        }

        [Fact]
        public void DotsDragAddAndDeleteWithUndoAndRedo()
        {
            WithSample(pf =>
            {
                PagePlot page = ShowPlot(pf);
                PlotControl pc = page.plotControl;
                App.Ui(() =>
                {
                    PlotVar pv = page.GetPlotVar();
                    string before = Points(pv, 1);
                    // The second dot of Base dragged from 20 up to 30.
                    Drag(pc, 2500, 20, 2500, 30);
                    Assert.Equal(30, pv.GetDataPoint(1, 2).Y);
                    Assert.InRange(pv.GetDataPoint(1, 2).X, 2450, 2550);
                    string dragged = Points(pv, 1);
                    // Right click on empty space, Add Dot: a dot there.
                    Call(pc, "PlotCtrl_MouseDown", pc, Mouse(pc, MouseButtons.Right, 5000, 40));
                    pc.ContextMenuStrip.Close();
                    Assert.True(pc.ContextMenuStrip.Items["AddDotMenuItem"].Enabled);
                    Call(pc, "AddDotMenuItem_Click", null, EventArgs.Empty);
                    Assert.Equal(5, pv.GetPointCount(1));
                    Assert.Equal(40, pv.GetDataPoint(1, 4).Y);
                    Assert.InRange(pv.GetDataPoint(1, 4).X, 4950, 5050);
                    // Right click on the first dot, Del Dot: it goes.
                    Call(pc, "PlotCtrl_MouseDown", pc, Mouse(pc, MouseButtons.Right, 1000, 10));
                    pc.ContextMenuStrip.Close();
                    Assert.True(pc.ContextMenuStrip.Items["DelDotMenuItem"].Enabled);
                    Call(pc, "DelDotMenuItem_Click", null, EventArgs.Empty);
                    Assert.Equal(4, pv.GetPointCount(1));
                    Assert.NotEqual(1000, pv.GetDataPoint(1, 1).X);
                    // Edit > Undo takes back the add (a delete keeps no undo), then the drag; Redo does the drag again.
                    page.UndoPlot();
                    Assert.Equal(dragged, Points(pv, 1));
                    page.UndoPlot();
                    Assert.Equal(before, Points(pv, 1));
                    page.RedoPlot();
                    Assert.Equal(dragged, Points(pv, 1));
                });
            });
        }

        // Types into a cell of the plot's data grid and ends the edit with a key of the page (Enter or Escape).
        static void Type(PagePlot page, int col, int row, string text, Keys key)
        {
            App.Ui(() =>
            {
                page.PlotDataGrid.CurrentCell = page.PlotDataGrid[col, row];
                page.PlotDataGrid.BeginEdit(true);
                page.PlotDataGrid.EditingControl.Text = text;
                Key(page, key);
            });
        }

        [Fact]
        public void DataGridTakesANewPointByEnterAndEscapeKeepsAPoint()
        {
            WithSample(pf =>
            {
                PagePlot page = ShowPlot(pf);
                PlotVar pv = App.Ui(() => page.GetPlotVar());
                // The blank row's X, Enter (the half-entered row is kept, no "Edit canceled"), then its Y,
                // Enter: the point is added.
                Type(page, 0, 4, "7000", Keys.Return);
                Assert.False(App.Ui(() => pf.TimedMsgBox.Visible));
                Type(page, 1, 4, "44", Keys.Return);
                Assert.False(App.Ui(() => pf.TimedMsgBox.Visible));
                Assert.Equal("1000,10 2500,20 4000,28 6000,32 7000,44", App.Ui(() => Points(pv, 1)));
                // Escape during an edit leaves the point as it was.
                Type(page, 1, 1, "99", Keys.Escape);
                Assert.True(App.WaitFor(() => "" + page.PlotDataGrid[1, 1].Value == "20"));
                Assert.Equal("1000,10 2500,20 4000,28 6000,32 7000,44", App.Ui(() => Points(pv, 1)));
                // The last row's cells emptied, then another point edited: the emptied point goes.
                App.Ui(() => { page.PlotDataGrid[0, 4].Value = ""; page.PlotDataGrid[1, 4].Value = ""; });
                Type(page, 1, 0, "11", Keys.Return);
                Assert.Equal("1000,11 2500,20 4000,28 6000,32", App.Ui(() => Points(pv, 1)));
            });
        }

        [Fact]
        public void ZoomAndPanByMouseKeysAndMenu()
        {
            WithSample(pf =>
            {
                PlotControl pc = ShowPlot(pf).plotControl;
                Func<string> view = () => pc.xStepMin + ".." + pc.xStepMax + " " + pc.yStepMin + ".." + pc.yStepMax;
                Func<string> span = () => Math.Round(pc.xStepMax - pc.xStepMin) + " " + Math.Round(pc.yStepMax - pc.yStepMin, 1);
                App.Ui(() =>
                {
                    Assert.Equal("0..8000 -20..60", view());
                    // The wheel, one notch up over (4000, 20): 8% in.
                    Call(pc, "PlotCtrl_MouseWheel", pc, Mouse(pc, MouseButtons.None, 4000, 20, 120));
                    Assert.Equal("7360 73.6", span());
                    double x = pc.xStepMin, y = pc.yStepMin;
                    // A drag on empty space pans with the mouse.
                    Drag(pc, 3000, 0, 3500, 5);
                    Assert.True(pc.xStepMin < x && pc.yStepMin < y);
                    Assert.Equal("7360 73.6", span());
                    // Ctrl+Up zooms in 25%, Left pans a quarter.
                    Key(pc, Keys.Control | Keys.Up);
                    Assert.Equal("5520 55.2", span());
                    x = pc.xStepMin;
                    Key(pc, Keys.Left);
                    Assert.True(pc.xStepMin < x);
                    Assert.Equal("5520 55.2", span());
                    // The right-click menu: Zoom In, Zoom Out, Zoom Off.
                    Call(pc, "PlotCtrl_MouseDown", pc, Mouse(pc, MouseButtons.Right, 4000, 20));
                    pc.ContextMenuStrip.Close();
                    pc.ZoomInMenuItem_Click(null, EventArgs.Empty);
                    Assert.Equal("4140 41.4", span());
                    pc.ZoomOutMenuItem_Click(null, EventArgs.Empty);
                    Assert.True(pc.xStepMax - pc.xStepMin > 4140);
                    pc.ZoomOffMenuItem_Click(null, EventArgs.Empty);
                });
                Assert.True(App.WaitFor(() => view() == "0..8000 -20..60"));
            });
        }

        [Fact]
        public void TracesCopyPasteAndRename()
        {
            WithSample(pf =>
            {
                PagePlot page = ShowPlot(pf);
                PlotVar pv = App.Ui(() => page.GetPlotVar());
                string basePts = App.Ui(() => Points(pv, 1)), extraPts = App.Ui(() => Points(pv, 2));
                App.Ui(() =>
                {
                    // Copy Extra Advance, paste below the rows: a new imported copy, shown.
                    RightClickTrace(page, 1);
                    Call(page, "CopyItem_Click", null, EventArgs.Empty);
                    Assert.Equal("Extra Advance", App.Hub.CopyTraceName);
                    RightClickTrace(page, -1);
                    Assert.True(page.PasteItem.Enabled);
                    Call(page, "PasteItem_Click", null, EventArgs.Empty);
                    PlotTrace copy = page.PlotTraceList.Single(t => t.Name == "Extra Advance Copy");
                    Assert.True(copy.View);
                    Assert.Equal(extraPts, Points(pv, copy.GetTraceVar().trace_number));
                    RightClickTrace(page, 0);
                    Call(page, "CopyItem_Click", null, EventArgs.Empty);
                    RightClickTrace(page, 1);
                });
                // Base pasted onto Extra Advance, a device trace: its paste properties are asked first.
                Modal<DialogUserValue>(() => Call(page, "PasteItem_Click", null, EventArgs.Empty), d => d.button1.PerformClick());
                Assert.Equal(basePts, App.Ui(() => Points(pv, 2)));
                // The copy pasted onto Base, with Cancel in its paste properties: Base stays as it was.
                App.Ui(() => { RightClickTrace(page, page.PlotTraceList.IndexOf(page.PlotTraceList.Single(t => t.Name == "Extra Advance Copy"))); Call(page, "CopyItem_Click", null, EventArgs.Empty); RightClickTrace(page, 0); });
                Modal<DialogUserValue>(() => Call(page, "PasteItem_Click", null, EventArgs.Empty), d => d.button2.PerformClick());
                Assert.Equal(basePts, App.Ui(() => Points(pv, 1)));
                // Rename Base.
                App.Ui(() => RightClickTrace(page, 0));
                Modal<DialogUserName>(() => Call(page, "RenameItem_Click", null, EventArgs.Empty), d => { d.TextBox1.Text = "Main"; d.AcceptButton.PerformClick(); });
                Assert.Equal("Main Main", App.Ui(() => page.PlotTraceList[0].Name + " " + pv.GetTraceName(1)));
            });
        }

        [Fact]
        public void TracesExportToCsvImportFromCsvAndLoadFromMff()
        {
            WithSample(pf =>
            {
                PagePlot page = ShowPlot(pf);
                PlotVar pv = App.Ui(() => page.GetPlotVar());
                // Export: the traces chosen in the dialog, in the sectioned CSV.
                string csv = null;
                Modal<DialogTraceSelect>(() => csv = page.GetExportPlot(), d => Choose(d, "Base", "Extra Advance"));
                Assert.StartsWith("Plot\n,Plot\nUnits\n,Metric\nAxis\n,Engine Speed,,Spark Advance\n,RPM,,DEG\n", csv);
                Assert.Contains("Data\n,Base\n,,1000,10\n,,2500,20\n,,4000,28\n,,6000,32\n,Extra Advance\n,,1000,2\n", csv);
                // Import of that CSV with both traces changed: only the one chosen takes the file's points.
                string file = Path.Combine(App.Home, "plot.csv");
                File.WriteAllText(file, csv.Replace(",,1000,10\n", ",,1000,15\n").Replace(",,1000,2\n", ",,1000,9\n"));
                string extraPts = App.Ui(() => Points(pv, 2));
                Modal<DialogTraceSelect>(() => page.ImportPlot(pf.FileImport(file)), d => Choose(d, "Base"));
                App.Ui(() =>
                {
                    Assert.Equal("1000,15 2500,20 4000,28 6000,32", Points(pv, 1));
                    Assert.Equal(extraPts, Points(pv, 2));
                    // Load Mff Traces: the plot's traces of another file come in as named imported traces.
                    Call(page, "ImportMffPlot", Sample);
                    PlotTrace loaded = page.PlotTraceList.Single(t => t.Name == "4100_sample Extra Advance");
                    Assert.True(loaded.GetTraceVar().is_imported_trace());
                    Assert.Equal("1000,2 2500,4 4000,5 6000,6", Points(pv, loaded.GetTraceVar().trace_number));
                    Assert.Equal("Load from file", page.PlotTraceList.Last().Name);
                });
            });
        }

        [Fact]
        public void PlotPageOfTheDeviceShowsItsTracesAndSendsADraggedDot()
        {
            WithDevice(pf =>
            {
                PagePlot page = ShowPlot(pf);
                PlotVar pv = App.Ui(() => page.GetPlotVar());
                App.Ui(() =>
                {
                    Assert.Equal(new[] { "Base", "Extra", "Total", "Load from file" }, page.PlotTraceList.Select(t => t.Name));
                    Assert.Equal("1000,12 2500,24 4000,33 6000,38", Points(pv, 3));
                    Drag(page.plotControl, 2500, 20, 2500, 30);
                });
                string dragged = App.Ui(() => Points(pv, 1));
                Assert.Contains(",30 ", dragged);
                // The edit sets PlotEditTimer and asks for P1 back in one step; both are over once it has been
                // sent and read back. Refresh then reads the definition and data again from the device.
                Assert.True(App.WaitFor(() => pf.PlotEditTimer == 0 && pf.ReqXferVar == "" && pf.DataLoaded));
                App.Ui(() => Call(App.Form, "ButtonRefreshClick", null, EventArgs.Empty));
                Assert.True(App.WaitFor(() => pf.PlotPageList.Count > 0 && pf.PlotPageList[0] != page && pf.DataLoaded, 60000));
                page = ShowPlot(pf);
                pv = App.Ui(() => page.GetPlotVar());
                Assert.Equal(dragged, App.Ui(() => Points(pv, 1)));
                Assert.Equal("34", App.Ui(() => pv.GetDataPoint(3, 2).Y.ToString()));
            });
        }

        [Fact]
        public void MonitorPageShowsLiveValuesFromTheDeviceAndWritesItsLog()
        {
            WithDevice(pf =>
            {
                PageMonitor page = App.Ui(() => pf.MonScreen);
                string mon = Path.Combine(App.Ui(() => App.Hub.GetViewFilePath("4100")), "Mon");
                string[] before = Directory.Exists(mon) ? Directory.GetFiles(mon) : new string[0];
                App.Ui(() =>
                {
                    foreach (int r in new[] { 0, 1 }) ClickCheck(page, "MonSelGrid_CellMouseClick", page.MonSelGrid, r);
                    Assert.Equal("Engine Speed,Coolant Temp", string.Join(",", page.MonDataList.Select(m => m.Name)));
                });
                // Live values from the device.
                string first = App.Ui(() => page.MonDataList[0].Value);
                Assert.True(App.WaitFor(() => page.MonDataList[0].Value != first && page.MonDataList[1].Value.Length > 0));
                Assert.Equal("RPM DEGC", App.Ui(() => page.MonDataList[0].Units + " " + page.MonDataList[1].Units));
                // The log: a new Mon/*.CSV, the date and names, then a time and the values on each line.
                Assert.True(App.WaitFor(() => Directory.GetFiles(mon).Except(before).Any(f => File.ReadAllLines(f).Length > 3)));
                string[] log = File.ReadAllLines(Directory.GetFiles(mon).Except(before).Single());
                Assert.Equal(DateTime.Now.ToString("MM/dd/yyyy") + ",Engine Speed,Coolant Temp", log[0]);
                Assert.Matches(@"^\d\d:\d\d:\d\d,-?\d+,-?\d+$", log[2]);
                // Unticking Engine Speed drops its value row.
                App.Ui(() => ClickCheck(page, "MonSelGrid_CellMouseClick", page.MonSelGrid, 0));
                Assert.Equal("Coolant Temp", App.Ui(() => string.Join(",", page.MonDataList.Select(m => m.Name))));
            });
        }

        [Fact]
        public void MonitorPlotPlaysPausesStopsScalesMovesCursorsSetsLimitsAndColoursImportsAndExports()
        {
            WithDevice(pf =>
            {
                PageMonitor page = App.Ui(() => pf.MonScreen);
                // Engine Speed and Coolant Temp ticked on the monitor page, then View > Monitor Plot.
                App.Ui(() => { foreach (int r in new[] { 0, 1 }) ClickCheck(page, "MonSelGrid_CellMouseClick", page.MonSelGrid, r); });
                App.Ui(() => Call(pf, "MonitorPlotMenuItem_Click", null, EventArgs.Empty));
                FormMonPlot mp = App.Ui(() => pf.MonPlot);
                PlotMonitor pm = mp.plotMonitor;
                MonHistory history = Field<MonHistory>(pm, "monHistory");
                App.Ui(() => { mp.Location = Point.Empty; mp.Size = new Size(1000, 600); });
                Func<string> data = () => App.Ui(() => mp.MonPlotList[0].Data);
                Func<string> live = () => App.Ui(() => page.MonDataList[0].Value);
                Func<int> count = () => App.Ui(() => history.GetMaxDataCount());
                // Playing: the rows are the monitor page's; their traces are drawn (Lime, Gold) and follow the device.
                Assert.True(App.WaitFor(() => mp.Visible && mp.MonPlotList.Count == 2 && history.GetMaxDataCount() > 10));
                Assert.Equal("Engine Speed,Coolant Temp", App.Ui(() => string.Join(",", mp.MonPlotList.Select(m => m.Name))));
                Assert.True(App.WaitFor(() => Count(Snap(pm), Color.Lime) > 20 && Count(Snap(pm), Color.Gold) > 20, 5000));
                string d = data();
                Assert.True(App.WaitFor(() => data() != d));
                // Pause freezes what is shown while the monitor page goes on; Play follows again.
                App.Ui(() => mp.PauseButton.PerformClick());
                d = data();
                string l = live();
                Assert.True(App.WaitFor(() => live() != l));
                Assert.Equal(d, data());
                App.Ui(() => mp.PlayButton.PerformClick());
                Assert.True(App.WaitFor(() => data() != d));
                // Stop: nothing more is taken in; Play then starts a new history.
                App.Ui(() => mp.StopButton.PerformClick());
                int n = count();
                l = live();
                Assert.True(App.WaitFor(() => live() != l));
                Assert.Equal(n, count());
                App.Ui(() => mp.PlayButton.PerformClick());
                Assert.True(App.WaitFor(() => count() > 0 && count() < n));
                // Cursor one dragged to 90% across: its column shows the sample there, Delta the difference to cursor two.
                App.Ui(() =>
                {
                    mp.PauseButton.PerformClick();
                    int x = (int)pm.xRatioToScreen(0.9);
                    pm.MonPlot_MouseDown(pm, new MouseEventArgs(MouseButtons.Left, 1, (int)pm.xRatioToScreen(pm.CursorRatio_1), 50, 0));
                    pm.MonPlot_MouseMove(pm, new MouseEventArgs(MouseButtons.Left, 1, x, 50, 0));
                    pm.MonPlot_MouseUp(pm, new MouseEventArgs(MouseButtons.Left, 1, x, 50, 0));
                    Assert.InRange(pm.CursorRatio_1, 0.89, 0.91);
                    mp.AdjustGui();
                    double one = pm.GetMonData(0, pm.GetCursorOneIndex()), two = pm.GetMonData(0, pm.GetCursorTwoIndex());
                    Assert.Equal(one.ToString("F2"), mp.MonPlotList[0].CursorOne);
                    Assert.Equal((two - one).ToString("F2"), mp.MonPlotList[0].DeltaY);
                });
                // Limits from the first row's menu: fixed 1000..5000.
                Modal<VertAxisForm>(() => Call(mp, "PopUpItemOne_Click", null, EventArgs.Empty), f =>
                {
                    foreach (Control c in f.Controls)
                    {
                        if (c is CheckBox) ((CheckBox)c).Checked = true;
                        if (c is TextBox) c.Text = c.Top < 60 ? "5000" : "1000";
                    }
                    f.AcceptButton.PerformClick();
                });
                Assert.Equal("1000 5000", App.Ui(() => history.GetMonChan(0).GetDisplayMin() + " " + history.GetMonChan(0).GetDisplayMax()));
                // Colour: what the colour dialog's OK sets. Limits and colour are kept in the ini; Auto Scale drops the limits.
                App.Ui(() => pm.SetTraceColor(0, Color.Magenta));
                Assert.Equal(Color.Magenta.ToArgb(), App.Ui(() => mp.MonPlotGrid[1, 0].Style.ForeColor.ToArgb()));
                Assert.True(App.WaitFor(() => Count(Snap(pm), Color.Magenta) > 20, 5000));
                App.Ui(() => pf.SaveProductIni());
                string ini = File.ReadAllText(IniPath("4100.ini"));
                Assert.Contains("MonPlotMinMax=0,1,1,1000,5000", ini);
                Assert.Contains("MonPlotColor=0," + Color.Magenta.ToArgb(), ini);
                App.Ui(() => mp.AutoScaleButton.PerformClick());
                Assert.Equal("0,0,0,1000,5000", App.Ui(() => mp.GetMonPlotMinMax(0)));
                // Export as File > Export writes it; a file imported: its names and samples, the plot stopped.
                string file = Path.Combine(App.Home, "monplot.csv");
                App.Ui(() => { pm.SetPause(); File.WriteAllText(file, (string)Call(mp, "GetExportNames") + pm.GetExportData()); });
                string[] lines = File.ReadAllLines(file);
                Assert.Equal(DateTime.Now.ToString("MM/dd/yyyy") + ",Engine Speed,Coolant Temp", lines[0]);
                Assert.Matches(@"^\d\d:\d\d:\d\d,-?\d+,-?\d+$", lines[lines.Length - 1]);
                File.WriteAllLines(file, new[] { "01/02/2026,Speed,Temp", "10:00:00,100,5", "10:00:01,200,6" });
                App.Ui(() =>
                {
                    Call(mp, "PutImportNames", pf.FileImport(file));
                    mp.PutImportData(pf.FileImport(file));
                    Assert.True(mp.GetStop());
                    Assert.Equal("Speed,Temp", string.Join(",", mp.MonPlotList.Select(m => m.Name)));
                    Assert.Equal("200 6", pm.GetDisplayData(0, 0) + " " + pm.GetDisplayData(1, 0));
                });
            });
        }

        static PageGage ShowGage(ProductForm pf, int boxes)
        {
            PageGage page = App.Ui(() => Field<List<PageGage>>(pf, "GagePageList").Single());
            App.Ui(() => { pf.Location = Point.Empty; pf.Size = new Size(1200, 860); ((TabControl)page.Parent).SelectedTab = page; });
            Assert.True(App.WaitFor(() => page.GageBoxList.Count == boxes && page.GageBackDiameter > 50 && page.GageBoxList.All(b => b.Width > 50)));
            return page;
        }

        [Fact]
        public void GagePagesDrawArcsBlinkAndKeepTheirLayoutInTheIni()
        {
            KeepIni();
            File.WriteAllText(IniPath("4100.ini"), "GagePos,1=M1,M2\n");
            WithSample(pf =>
            {
                PageGage page = ShowGage(pf, 2);
                cGageBox speed = App.Ui(() => page.GageBoxList[0]), temp = App.Ui(() => page.GageBoxList[1]);
                // Throttle 50 and Coolant Temp 200 raw: Engine Speed's arcs are S1..8000 (red) and 0..M4*80 (green);
                // Coolant Temp blinks (M2>150), its name turning pink every other half second.
                App.Ui(() => { pf.FindMonitorVar("M4").set_raw_data(50); pf.FindMonitorVar("M2").set_raw_data(200); });
                Assert.True(App.WaitFor(() => page.GageDataList[0].ArcValueBB == 4000 && page.GageDataList[1].BlinkOn == 1));
                Assert.Equal("6500 8000 0 0", App.Ui(() => { cGageData g = page.GageDataList[0]; return g.ArcValueFA + " " + g.ArcValueFB + " " + g.ArcValueBA + " " + g.BlinkOn; }));
                Assert.True(App.WaitFor(() => { Bitmap b = Snap(speed); return Count(b, Color.Red) > 100 && Count(b, Color.Green) > 100; }, 5000));
                Color pink = App.Ui(() => temp.BlinkColor);
                Assert.True(App.WaitFor(() => Count(Snap(temp), pink) > 5, 5000));
                Assert.True(App.WaitFor(() => Count(Snap(temp), pink) == 0, 5000));
                // Coolant Temp shown in its second units, Throttle added from the page's list: both kept in the ini.
                App.Ui(() =>
                {
                    Call(temp, "UnitChange_1_Click", null, EventArgs.Empty);
                    ClickCheck(page, "GageGrid_CellMouseClick", page.GageGrid, 3);
                });
                Assert.True(App.WaitFor(() => page.GageDataList.Count == 3 && File.ReadAllText(IniPath("4100.ini")).Contains("GagePos,1=M1,M2,M4")));
                Assert.Contains("GageLanguage,1,1=1", File.ReadAllText(IniPath("4100.ini")));
            }, false);
            // Opened again: the same gages, Coolant Temp in its second units.
            WithSample(pf =>
            {
                PageGage page = ShowGage(pf, 3);
                Assert.Equal("M1 M2 M4", App.Ui(() => string.Join(" ", page.GageDataList.Select(g => g.strMonVariable))));
                Assert.Equal(1, App.Ui(() => page.GageDataList[1].get_gage_language()));
            });
        }

        [Fact]
        public void EnableExpressionFollowsTheSettingItNames()
        {
            WithSample(pf =>
            {
                PageSettings page = App.Ui(() => pf.SettingsPageList[0]);
                Func<bool> shown = () => page.SettingsDataList.Any(d => d.Function == "Fan On Temp");
                // Fan On Temp (S4) is enabled by E1 "S3=1", Fan Mode Auto. Values go in as the settings page stores them.
                Action<string> fanMode = v => App.Ui(() => { Assert.True(pf.FindSettingVar("S3").CopyGuiToSettingVar(v)); pf.SettingsChange("S3"); });
                Assert.True(App.WaitFor(shown));
                fanMode("Off");
                Assert.True(App.WaitFor(() => !shown()));
                fanMode("On");
                System.Threading.Thread.Sleep(500);
                Assert.False(App.Ui(shown));
                fanMode("Auto");
                Assert.True(App.WaitFor(shown));
            });
        }

        [Fact]
        public void AlgebraRulesOnTheSampleExpressions()
        {
            WithSample(pf => App.Ui(() =>
            {
                Algebra alg = pf.ProductAlgebra;
                Func<string, double> v = e => alg.CalcVarMath(e).Value;
                // A setting compared: 1 when equal, else 0 (leading zeros in the number allowed).
                Assert.Equal(1, v("S3=1"));
                Assert.Equal(1, v("S03=1"));
                Assert.Equal(0, v("S3=2"));
                // A setting and plain numbers: their raw values.
                Assert.Equal(6500, v("S1"));
                Assert.Equal(8000, v("8000"));
                Assert.Equal(0, v("0"));
                // Monitors: products and comparisons of their raw values.
                pf.FindMonitorVar("M4").set_raw_data(50);
                pf.FindMonitorVar("M2").set_raw_data(151);
                Assert.Equal(4000, v("M4*80"));
                Assert.Equal(1, v("M2>150"));
                pf.FindMonitorVar("M2").set_raw_data(150);
                Assert.Equal(0, v("M2>150"));
                // Two traces: summed point by point, X from the first.
                cXyList sum = alg.CalcVarMath("P1.t1+P1.t2");
                Assert.Equal("1000,12 2500,24 4000,33 6000,38", string.Join(" ", sum.PointList.Select(p => p.X + "," + p.Y)));
                // Unknown names, a missing trace and text that does not parse: 0 and no points, never an exception.
                foreach (string e in new[] { "S99", "Q1", "P9.t1", "P1.t9", "S3=", "(S1", "" })
                    Assert.Equal("0 0", v(e) + " " + alg.CalcVarMath(e).GetXyCount());
            }));
        }
    }
}
