/*
 * Opens the sample .mff through the hub and drives the product window's settings, table and notes
 * pages on the UI thread via App.Ui, checking both the grids and the SettingVar/TableVar values
 * behind them. Each test calls Open first, which records the window in opened so Dispose can close
 * it. Settings or Table then selects the page's tab and waits for its grid to fill, and only then
 * do the helpers edit it. Edits go in the way a user makes them: set the current cell, begin the
 * edit, type, then send Return to ProcessCmdKey through reflection. The last two tests call
 * App.Start and open the window from an on-line device's row on the main window instead of from
 * the file.
 */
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
    /// Settings, table and notes pages of the product window that File > Open of the sample .mff builds.
    /// </summary>
    [Collection("ZendaTia")]
    public class SettingsTableTests : IDisposable
    {
        /// <summary>
        /// Every window Open returns, in opening order, including the second window of the same
        /// file in the copy test; Dispose closes each one.
        /// </summary>
        readonly List<ProductForm> opened = new List<ProductForm>();

        // Closes the product windows the test opened, so later tests start clean.
        public void Dispose()
        {
            // Close waits for the hub to drop each product before disposing it, so the next test's
            // Open finds an empty product list.
            foreach (ProductForm pf in opened) Close(pf);
            // Leaves the main window visible for the next test, whatever the product windows did
            // to it.
            App.Ui(() => App.Form.Visible = true);
        }

        /// <summary>
        /// Every file test opens this one sample, so the expected values in the asserts below are
        /// its contents.
        /// </summary>
        static readonly string Sample = Path.Combine(App.Bin, "samples", "4100_sample.mff");
        /// <summary>
        /// Lets reflection reach private fields and handlers such as ProcessCmdKey, MouseRowIndex
        /// and the click handlers that the tests call directly.
        /// </summary>
        const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

        // File > Open of the sample; waits for the product window and its pages.
        ProductForm Open()
        {
            App.Ui(() => App.Hub.LoadMffFile(Sample));
            // The new product is taken to be the last entry of ProductDirList, so opening the file
            // twice yields two separate windows.
            ProductForm pf = App.Ui(() => App.Hub.ProductDirList.Last().product_form);
            opened.Add(pf);
            // The sample has three table pages; waiting for all three, plus DataLoaded and
            // Visible, means the pages exist before any helper looks one up.
            Assert.True(App.WaitFor(() => pf.DataLoaded && pf.Visible && pf.TablePageList.Count == 3));
            return pf;
        }

        // The window's close hides it and deselects it; the hub then drops the file product.
        static void Close(ProductForm pf)
        {
            // The range and clamp windows are closed first so their text and visibility do not
            // carry over into the next test.
            App.Ui(() => { foreach (FormRangeError f in new[] { pf.RangeBox, pf.ClampBox }) f.Close(); pf.HideProduct(); });
            // The wait is not asserted, so a product that is slow to leave does not fail Dispose.
            App.WaitFor(() => App.Hub.ProductDirList.All(d => d.product_form != pf));
            App.Ui(() => pf.Dispose());
        }

        // Selects the page's tab (up through nested tab controls) and waits for its grid.
        static void Show(Control page, Func<bool> built)
        {
            // Walks up from the page through its parents and selects every TabPage ancestor in its
            // TabControl, so a page inside nested tabs becomes the shown one at each level.
            App.Ui(() => { for (Control c = page; c != null; c = c.Parent) if (c is TabPage) ((TabControl)c.Parent).SelectedTab = (TabPage)c; });
            Assert.True(App.WaitFor(built));
        }

        /// <summary>
        /// The method is found by name alone, so the name must be unique among the type's methods
        /// or GetMethod throws AmbiguousMatchException.
        /// </summary>
        static object Call(object o, string name, params object[] args) { return o.GetType().GetMethod(name, Any).Invoke(o, args); }
        /// <summary>
        /// Sends the key straight to the page's ProcessCmdKey with an empty Message, bypassing
        /// whichever control has focus.
        /// </summary>
        static void Key(Control page, Keys k) { Call(page, "ProcessCmdKey", new Message(), k); }
        /// <summary>
        /// The range and clamp windows show their message in their first child control.
        /// </summary>
        static string Text(FormRangeError box) { return box.Controls[0].Text; }

        static PageSettings Settings(ProductForm pf)
        {
            PageSettings p = pf.SettingsPageList[0];
            // The first settings page has five rows; the wait also needs the first value filled,
            // since an empty row count alone passes before the values are set.
            Show(p, () => p.SettingsGrid.RowCount == 5 && p.SettingsDataList[0].Value.Length > 0);
            return p;
        }

        static PageTable Table(ProductForm pf, string id)
        {
            // Pages are matched on their first strVarList entry, which holds the table's id such
            // as T1.
            PageTable p = pf.TablePageList.First(t => t.strVarList[0] == id);
            // Grid row 0 holds the X axis and column 0 the Y axis, so four rows means three data
            // rows; cell [1,1] must hold a value before the page counts as built.
            Show(p, () => p.TableGrid.RowCount == 4 && p.TableGrid[1, 1].Value != null);
            return p;
        }

        // Grid cells as shown, row by row from the top grid row.
        static string Cells(PageTable p)
        {
            // Reads columns 1 to 4 of rows 1 to 3, leaving out the axes. Grid row r is raw row 4 −
            // r, so for the sample T1 "50 65 80 95/30 40 50 60/10 15 20 25" the first group is raw
            // row 3, at Y = 100.
            return App.Ui(() => string.Join("/", Enumerable.Range(1, 3).Select(r => string.Join(" ", Enumerable.Range(1, 4).Select(c => p.TableGrid[c, r].Value)))));
        }

        // Types into the setting's value cell and presses Return, as the user does.
        static void EditSetting(PageSettings p, int row, string text)
        {
            App.Ui(() =>
            {
                // Column 1 is the value column; BeginEdit(true) selects its text so the new text
                // replaces it.
                p.SettingsGrid.CurrentCell = p.SettingsGrid[1, row];
                p.SettingsGrid.BeginEdit(true);
                p.SettingsGrid.EditingControl.Text = text;
                // Return goes through the page's key handling, which is what commits the edit and
                // runs the range check.
                Key(p, Keys.Return);
            });
        }

        // Selects grid cells [col,row] of a table page.
        static void Select(PageTable p, params int[] colRow)
        {
            App.Ui(() =>
            {
                // Setting CurrentCell selects that cell, so the selection is cleared and then
                // rebuilt from the pairs; colRow must be col,row pairs of even length.
                p.TableGrid.CurrentCell = p.TableGrid[colRow[0], colRow[1]];
                p.TableGrid.ClearSelection();
                for (int i = 0; i < colRow.Length; i += 2) p.TableGrid[colRow[i], colRow[i + 1]].Selected = true;
            });
        }

        static void EditCell(PageTable p, int col, int row, string text)
        {
            Select(p, col, row);
            App.Ui(() =>
            {
                p.TableGrid.BeginEdit(true);
                p.TableGrid.EditingControl.Text = text;
                Key(p, Keys.Return);
            });
        }

        [Fact]
        public void SettingsPageListsEverySettingWithItsUnitAndEditKind()
        {
            ProductForm pf = Open();
            PageSettings p = Settings(pf);
            // Functions, values and units in list order; Fan Mode and Reset Max Temp have no
            // units.
            Assert.Equal("Rev Limit|6500|RPM Idle Speed|900|RPM Fan Mode|Auto| Fan On Temp|90|DEGC Reset Max Temp|0|",
                App.Ui(() => string.Join(" ", p.SettingsDataList.Select(d => d.Function + "|" + d.Value + "|" + d.Units))));
            // One edit kind per setting in the same order; the combo cell at row 2 and the button
            // cell at row 4 checked next match the C and B entries.
            Assert.Equal("N N C N B", App.Ui(() => string.Join(" ", p.SettingsDataList.Select(d => d.GetSetVar().get_edit_method()))));
            Assert.IsType<DataGridViewComboBoxCell>(App.Ui(() => p.SettingsGrid[1, 2]));
            Assert.IsType<DataGridViewButtonCell>(App.Ui(() => p.SettingsGrid[1, 4]));
            // Change Units on a unit cell lists the setting's languages; picking one shows it in those units.
            App.Ui(() =>
            {
                // Row 3 is Fan On Temp; setting MouseRowIndex does what a right-click on that row
                // would before the units menu is built.
                typeof(PageSettings).GetField("MouseRowIndex", Any).SetValue(p, 3);
                Call(p, "InitUnitsMenu", pf.FindSettingVar("S4"));
                MenuItem units = (MenuItem)typeof(PageSettings).GetField("LangMenuItem", Any).GetValue(p);
                Assert.Equal("DEGC DEGF", string.Join(" ", units.MenuItems.Cast<MenuItem>().Select(m => m.Text)));
                units.MenuItems[1].PerformClick();
            });
            // Picking the second language, DEGF, turns 90 DEGC into 90 × 9 / 5 + 32 = 194.
            Assert.Equal("194|DEGF", App.Ui(() => p.SettingsDataList[3].Value + "|" + p.SettingsDataList[3].Units));
            // A page of check-box settings only shows as check boxes.
            PageSettings ck = pf.SettingsPageList[1];
            Show(ck, () => ck.SettingsGrid.RowCount == 2);
            // A check-box page binds its grid to SettingsCkDataList rather than SettingsDataList.
            Assert.Same(ck.SettingsCkDataList, App.Ui(() => ck.SettingsGrid.DataSource));
            Assert.Equal("Launch Control|True Traction Control|False", App.Ui(() => string.Join(" ", ck.SettingsCkDataList.Select(d => d.Function + "|" + d.Selected))));
        }

        [Fact]
        public void SettingEditWithinLimitsIsKeptOneOutOfRangeGoesToTheRangeWindow()
        {
            ProductForm pf = Open();
            PageSettings p = Settings(pf);
            SettingVar rev = App.Ui(() => pf.FindSettingVar("S1"));
            // Row 0 is Rev Limit (S1); 7000 is the top of its 500 to 7000 range, so the value is
            // kept, but GetReplySaved stays false.
            EditSetting(p, 0, "7000");
            Assert.Equal(7000, App.Ui(() => rev.get_raw_data()));
            Assert.False(App.Ui(() => rev.GetReplySaved()));
            Assert.False(App.Ui(() => pf.RangeBox.Visible));

            // 7001 is one past the top, so the raw value stays at 7000 and the range window names
            // the setting, the typed data and the range.
            EditSetting(p, 0, "7001");
            Assert.Equal(7000, App.Ui(() => rev.get_raw_data()));
            Assert.True(App.Ui(() => pf.RangeBox.Visible));
            Assert.Contains("Rev Limit\nData: 7001\nRange: 500 to 7000", App.Ui(() => Text(pf.RangeBox)));
            // The grid cell goes back to the kept value, which can take a moment, hence the wait.
            Assert.True(App.WaitFor(() => p.SettingsDataList[0].Value == "7000"));
            // Closing the window hides it and clears it.
            App.Ui(() => pf.RangeBox.Close());
            Assert.False(App.Ui(() => pf.RangeBox.Visible));
            Assert.Equal("", App.Ui(() => Text(pf.RangeBox)));
        }

        [Fact]
        public void SettingUndoAndRedoActOnTheEditedSettingInASortedList()
        {
            ProductForm pf = Open();
            PageSettings p = Settings(pf);
            // Once the first showing has rebuilt the list, a click on the Function header sorts by name.
            Assert.True(App.WaitFor(() => !pf.ReqShowAllGui && !p.EnableChanged && !p.ReqShowGui));
            // Column 0 with row −1 is the Function header cell.
            App.Ui(() => Call(p, "SettingsGrid_CellClick", p.SettingsGrid, new DataGridViewCellEventArgs(0, -1)));
            Assert.Equal("Fan Mode,Fan On Temp,Idle Speed,Reset Max Temp,Rev Limit", App.Ui(() => string.Join(",", p.SettingsDataList.Select(d => d.Function))));
            // After the sort, row 4 is Rev Limit (S1). Before it, row 4 was Reset Max Temp (S5),
            // which is why S5 is checked below to still read 0.
            EditSetting(p, 4, "7000");
            Assert.Equal(7000, App.Ui(() => pf.FindSettingVar("S1").get_raw_data()));
            // Undo puts back the pre-edit 6500 and redo puts back 7000, both on S1 in spite of the
            // row having moved.
            App.Ui(() => p.UndoSetting());
            Assert.Equal(6500, App.Ui(() => pf.FindSettingVar("S1").get_raw_data()));
            App.Ui(() => p.RedoSetting());
            Assert.Equal(7000, App.Ui(() => pf.FindSettingVar("S1").get_raw_data()));
            Assert.Equal(0, App.Ui(() => pf.FindSettingVar("S5").get_raw_data()));
            Assert.False(App.Ui(() => pf.RangeBox.Visible));
        }

        [Fact]
        public void ComboSettingStoresTheIndexOfItsItem()
        {
            ProductForm pf = Open();
            PageSettings p = Settings(pf);
            SettingVar fan = App.Ui(() => pf.FindSettingVar("S3"));
            App.Ui(() =>
            {
                // Row 2 is Fan Mode, whose editing control is a ComboBox.
                p.SettingsGrid.CurrentCell = p.SettingsGrid[1, 2];
                p.SettingsGrid.BeginEdit(true);
                ((ComboBox)p.SettingsGrid.EditingControl).SelectedIndex = 2;
                Key(p, Keys.Return);
            });
            // The setting stores the chosen item's index: 2, shown as On, while Auto is 1 and Off
            // is 0.
            Assert.Equal(2, App.Ui(() => fan.get_raw_data()));
            Assert.True(App.WaitFor(() => p.SettingsDataList[2].Value == "On"));
            // Fan On Temp is enabled only while Fan Mode is Auto (E1: S3=1).
            Assert.True(App.WaitFor(() => string.Join(",", p.SettingsDataList.Select(d => d.Function)) == "Rev Limit,Idle Speed,Fan Mode,Reset Max Temp"));
            Assert.Equal(1, App.Ui(() => fan.DisplayStrToRaw("Auto", 0)));
            Assert.Equal("Off", App.Ui(() => fan.RawToDisplayStr(0)));
            // An index past the items shows as its number.
            Assert.Equal("3", App.Ui(() => fan.RawToDisplayStr(3)));
        }

        [Fact]
        public void ImportedSettingsAreClampedToTheLimitOrElseTheUnitRange()
        {
            ProductForm pf = Open();
            PageSettings p = Settings(pf);
            // In each exported setting line the value is the fifth comma field, as in ",Rev
            // Limit,,,6500,,RPM".
            List<string> csv = App.Ui(() => p.GetExportSettings()).Split('\n').ToList();
            Assert.Contains(",Rev Limit,,,6500,,RPM", csv);
            // The surrounding commas make each replace hit only the exact value, so Rev Limit's
            // 6500 and Idle Speed's 900 both become 9000 while Fan On Temp's 90 is left alone.
            csv = csv.Select(l => l.Replace(",,,6500,", ",,,9000,").Replace(",,,900,", ",,,9000,")).ToList();
            App.Ui(() => p.ImportSettings(csv));
            // 9000 for Rev Limit is clamped to 7000, the same top as in the range window.
            Assert.Equal(7000, App.Ui(() => pf.FindSettingVar("S1").get_raw_data()));   // limit L1
            Assert.Equal(8000, App.Ui(() => pf.FindSettingVar("S2").get_raw_data()));   // unit U1
            Assert.True(App.WaitFor(() => p.SettingsDataList[0].Value == "7000" && p.SettingsDataList[1].Value == "8000"));
            // Import clamps quietly and lists the clamped values in the clamp window instead of
            // the range window.
            Assert.True(App.Ui(() => pf.ClampBox.Visible));
            Assert.Contains("Idle Speed\nData: 9000\nRange: 0 to 8000", App.Ui(() => Text(pf.ClampBox)));
        }

        [Fact]
        public void TableCellEditIsKeptWithinLimitsAndPageUpDownStepSelectedCells()
        {
            ProductForm pf = Open();
            PageTable p = Table(pf, "T1");
            TableVar t1 = App.Ui(() => pf.FindTableVar("T1"));
            // Grid cell [1,1] is raw row 3, column 1, because grid rows run opposite to raw rows.
            EditCell(p, 1, 1, "55");
            Assert.Equal("55", App.Ui(() => t1.get_display_value(3, 1)));
            Assert.False(App.Ui(() => t1.GetReplySaved(3, 1)));
            // 101 is past T1's 0 to 100 range, so the cell keeps 55 and the range window shows the
            // range.
            EditCell(p, 1, 1, "101");
            Assert.Equal("55", App.Ui(() => t1.get_display_value(3, 1)));
            Assert.Contains("Range: 0 to 100", App.Ui(() => Text(pf.RangeBox)));

            // Selects the first two cells of the bottom row, 10 and 15; PageUp makes them 11 and
            // 16.
            Select(p, 1, 3, 2, 3);
            App.Ui(() => Key(p, Keys.PageUp));
            Assert.Equal("55 65 80 95/30 40 50 60/11 16 20 25", Cells(p));
            // Ctrl+PageUp then PageDown together add 9: 11 becomes 20 and 16 becomes 25.
            App.Ui(() => Key(p, Keys.PageUp | Keys.Control));
            App.Ui(() => Key(p, Keys.PageDown));
            Assert.Equal("55 65 80 95/30 40 50 60/20 25 20 25", Cells(p));
            // Grid cell [1,3] is raw row 1, column 1.
            Assert.Equal(20, App.Ui(() => t1.get_raw_data(1, 1)));
        }

        [Fact]
        public void CellsCopyAndPasteBetweenTablesAndBetweenProducts()
        {
            ProductForm a = Open();
            PageTable t1 = Table(a, "T1");
            // Copies T1's top-left 2×2 block: 50 65 / 30 40.
            Select(t1, 1, 1, 2, 1, 1, 2, 2, 2);
            App.Ui(() => t1.CopySelectedCells());
            PageTable t2 = Table(a, "T2");
            // T2 has no cells selected, so the block lands at its top-left and the other cells
            // keep T2's own values.
            App.Ui(() => t2.PasteSelectedCells());
            Assert.Equal("50 65 82 96/30 40 52 62/12 14 16 18", Cells(t2));
            // Raw row 3, column 2 is grid cell [2,1], where the copied 65 landed.
            Assert.Equal(65, App.Ui(() => a.FindTableVar("T2").get_raw_data(3, 2)));

            // A second Open of the same file gives a second product window; the copied cells are
            // still held.
            ProductForm b = Open();
            PageTable t3 = Table(b, "T3");
            App.Ui(() => t3.PasteSelectedCells());
            Assert.Equal("50 65 75 90/30 40 45 55/5 10 15 20", Cells(t3));
            // Pasting into b's T3 leaves a's T3 alone: raw row 3, column 1 is still 45 in a and 50
            // in b.
            Assert.Equal(45, App.Ui(() => a.FindTableVar("T3").get_raw_data(3, 1)));
            Assert.Equal(50, App.Ui(() => b.FindTableVar("T3").get_raw_data(3, 1)));
        }

        [Fact]
        public void OffsetAndScaleTakeTheNumberOfEditPlus()
        {
            ProductForm pf = Open();
            PageTable p = Table(pf, "T1");
            // The dialog as OffsetSelectedCells builds it: OK closes it only on a number.
            double offset = App.Ui(() =>
            {
                using (EditPlus d = new EditPlus())
                {
                    TextBox box = (TextBox)d.Controls["EditText"];
                    box.Text = "x";
                    // Text that is not a number leaves DialogResult at None, so the dialog stays
                    // open.
                    Call(d, "button1_Click", null, EventArgs.Empty);
                    Assert.Equal(DialogResult.None, d.DialogResult);
                    box.Text = "5";
                    Call(d, "button1_Click", null, EventArgs.Empty);
                    Assert.Equal(DialogResult.OK, d.DialogResult);
                    // EditData holds the accepted number, here 5.
                    return d.EditData;
                }
            });
            Select(p, 1, 1, 2, 1);
            // Adds 5 to the first two cells of the top row: 50 and 65 become 55 and 70.
            App.Ui(() => Call(p, "ScaleOffset", offset, "+"));
            Assert.Equal("55 70 80 95/30 40 50 60/10 15 20 25", Cells(p));
            Select(p, 1, 3);
            // Doubles the bottom-left cell: 10 becomes 20.
            App.Ui(() => Call(p, "ScaleOffset", 2.0, "*"));
            Assert.Equal("55 70 80 95/30 40 50 60/20 15 20 25", Cells(p));
            Assert.Equal(20, App.Ui(() => pf.FindTableVar("T1").get_raw_data(1, 1)));
        }

        [Fact]
        public void InterpolateFillsBetweenTheEndsOfTheSelection()
        {
            ProductForm pf = Open();
            PageTable p = Table(pf, "T1");
            // Zeroes the middle cell of column 2 (40) and the third cell of the bottom row (20).
            EditCell(p, 2, 2, "0");
            EditCell(p, 3, 3, "0");
            Select(p, 2, 1, 2, 2, 2, 3);
            // Column 2 holds 65, 0, 15 from top to bottom; the middle is filled halfway between
            // the ends, at 40.
            App.Ui(() => Call(p, "InterpolateUpDown"));
            Assert.Equal("50 65 80 95/30 40 50 60/10 15 0 25", Cells(p));
            Select(p, 1, 3, 2, 3, 3, 3, 4, 3);
            // The bottom row 10 15 0 25 is refilled in even steps of 5 from 10 to 25.
            App.Ui(() => Call(p, "InterpolateLeftRight"));
            Assert.Equal("50 65 80 95/30 40 50 60/10 15 20 25", Cells(p));
            // Corners: the columns between the edge rows run from the edges just filled.
            EditCell(p, 2, 1, "0");
            EditCell(p, 3, 1, "0");
            // Only the two corners of the block are selected, yet the whole 4×3 block between them
            // is filled. The top row goes from 50 to 95 in steps of 15, giving back 65 and 80.
            Select(p, 1, 1, 4, 3);
            App.Ui(() => Call(p, "InterpolateCorners"));
            Assert.Equal("50 65 80 95/30 40 50 60/10 15 20 25", Cells(p));
        }

        [Fact]
        public void SmoothAveragesTheBlockAndUndoRedoStepThroughTheEdits()
        {
            ProductForm pf = Open();
            PageTable p = Table(pf, "T1");
            TableVar t1 = App.Ui(() => pf.FindTableVar("T1"));
            EditCell(p, 2, 2, "0");
            Select(p, 2, 2);
            // The argument 1 is the reach around the selected cell, giving the 3×3 block in the
            // next comment.
            App.Ui(() => Call(p, "SmoothBlock", 1));
            // 3x3 around the cell (320) plus 7 more of the centre (0), over 16.
            Assert.Equal(20, App.Ui(() => t1.get_raw_data(2, 2)));
            App.Ui(() => p.UndoTable());
            Assert.Equal(0, App.Ui(() => t1.get_raw_data(2, 2)));
            // The first undo takes back the smoothing and the second takes back the edit to 0; two
            // redos then reapply both.
            App.Ui(() => p.UndoTable());
            Assert.Equal(40, App.Ui(() => t1.get_raw_data(2, 2)));
            App.Ui(() => p.RedoTable());
            App.Ui(() => p.RedoTable());
            Assert.Equal(20, App.Ui(() => t1.get_raw_data(2, 2)));
            Assert.Equal("50 65 80 95/30 20 50 60/10 15 20 25", Cells(p));
        }

        [Fact]
        public void TableExportsAndImportsCsv()
        {
            ProductForm pf = Open();
            PageTable p = Table(pf, "T1");
            string csv = App.Ui(() => p.GetExportTable());
            // The export has a Data line, the X axis after three empty fields, a blank line, then
            // one line per data row from the top: empty, Y value, empty, then the four cells. A
            // Notes line follows.
            Assert.Contains("Data\n,,,1000,2500,4000,6000\n\n,100,,50,65,80,95\n,50,,30,40,50,60\n,0,,10,15,20,25\nNotes\n", csv);
            // A data row more than the table has is left out.
            List<string> lines = csv.Replace(",100,,50,", ",100,,51,").Replace(",6000\n", ",7000\n").Replace(",0,,10,15,20,25\n", ",0,,10,15,20,25\n,-50,,1,2,3,4\n").Split('\n').ToList();
            App.Ui(() => p.ImportTable(lines));
            TableVar t1 = App.Ui(() => pf.FindTableVar("T1"));
            Assert.Equal(51, App.Ui(() => t1.get_raw_data(3, 1)));
            // Raw row 0 is the X axis, so [0,4] is its last point, now 7000.
            Assert.Equal(7000, App.Ui(() => t1.get_raw_data(0, 4)));
            Assert.Equal("51 65 80 95/30 40 50 60/10 15 20 25", Cells(p));
        }

        [Fact]
        public void ThreeDButtonShowsTheWireFrame()
        {
            ProductForm pf = Open();
            PageTable p = Table(pf, "T1");
            // The same handler shows and hides the chart, and the button text switches between
            // Hide and Show.
            App.Ui(() => Call(p, "ChartButton_MouseDown", null, null));
            Assert.True(App.WaitFor(() => p.wireFrame1 != null && p.wireFrame1.Visible && p.wireFrame1.Width > 100));
            Assert.Equal("Hide 3D table ", App.Ui(() => p.ChartButton.Text));
            int drawn = App.Ui(() =>
            {
                using (System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(p.wireFrame1.Width, p.wireFrame1.Height))
                {
                    p.wireFrame1.DrawToBitmap(bmp, new System.Drawing.Rectangle(0, 0, bmp.Width, bmp.Height));
                    int n = 0;
                    for (int x = 0; x < bmp.Width; x++)
                        for (int y = 0; y < bmp.Height; y++)
                            if (bmp.GetPixel(x, y).B > 150 && bmp.GetPixel(x, y).R < 100) n++;
                    return n;
                }
            });
            Assert.True(drawn > 100, "wire frame lines drawn: " + drawn);
            Assert.False(App.Ui(() => p.wireFrame1.WireFrame_Error));
            App.Ui(() => Call(p, "ChartButton_MouseDown", null, null));
            Assert.Equal("Show 3D table ", App.Ui(() => p.ChartButton.Text));
        }

        [Fact]
        public void ExportButtonCarriesTheTableOntoItsDestination()
        {
            ProductForm pf = Open();
            PageTable p = Table(pf, "T1");
            Assert.StartsWith(" Export to Table B", App.Ui(() => p.TwoTableMathButton.Text));
            App.Ui(() => pf.StartTwoTableMath(p));
            // The math page is cleared when the transfer ends, so a null TableMathPage means it is
            // done.
            Assert.True(App.WaitFor(() => pf.TableMathPage == null));
            // With no changes to either table, exporting T1 onto T2 makes T2 equal to T1 cell for
            // cell, and DirtyFlag is set.
            Assert.Equal("50 65 80 95/30 40 50 60/10 15 20 25", Cells(Table(pf, "T2")));
            Assert.True(App.Ui(() => pf.DirtyFlag));
        }

        [Fact]
        public void TwoTableMathBlendsTheSourceAtTheDestinationsAxisPoints()
        {
            ProductForm pf = Open();
            PageTable p = Table(pf, "T1");
            // Source X axis 1000,3000,4000,5000 against the destination's 1000,2500,4000,6000;
            // source Y axis 0,50,100 against the same.
            EditCell(p, 2, 0, "3000");
            EditCell(p, 4, 0, "5000");
            App.Ui(() => pf.StartTwoTableMath(p));
            Assert.True(App.WaitFor(() => pf.TableMathPage == null));
            TableVar t2 = App.Ui(() => pf.FindTableVar("T2"));
            // 2500 is 3/4 of the way from 10 to 15; 6000 is past the end and takes 25.
            Assert.Equal(13.75, App.Ui(() => t2.get_raw_data(1, 2)));
            // 4000 is a point on both axes, so the value carries straight across.
            Assert.Equal(20, App.Ui(() => t2.get_raw_data(1, 3)));
            Assert.Equal(25, App.Ui(() => t2.get_raw_data(1, 4)));
            // Raw row 2 is the Y = 50 row, 30 40 50 60; 2500 is three quarters of the way from 30
            // to 40, giving 37.5.
            Assert.Equal(37.5, App.Ui(() => t2.get_raw_data(2, 2)));
        }

        [Fact]
        public void NotesEditIsWrittenAs0209Lines()
        {
            ProductForm pf = Open();
            // NotesPageList is private, so it is read by reflection; the page for N1 is picked by
            // its strVariable.
            PageNotes n = ((List<PageNotes>)typeof(ProductForm).GetField("NotesPageList", Any).GetValue(pf)).First(x => x.strVariable == "N1");
            Show(n, () => n.NotesBox.Text.StartsWith("Sample product"));
            App.Ui(() => n.NotesBox.Text = "First\nSecond\nThird");
            // The variable follows the box only after a delay, hence the longer wait.
            Assert.True(App.WaitFor(() => pf.FindNotesVar("N1").get_display_value() == "First\nSecond\nThird", 10000));
            string file = Path.Combine(App.Home, "notes.mff");
            App.Ui(() => pf.FileWriteMff(file, false));
            // Keeps only the file's records for N1, which start with this prefix.
            string[] lines = File.ReadAllLines(file).Where(l => l.StartsWith("HF92B0209;N1;")).ToArray();
            // Each line of the note is written as its own record, numbered 1, 2, 3 with a trailing
            // 1. The last two characters of each line are cut off, so only the part up to the
            // text's closing ';' is compared.
            Assert.Equal(new[] { "HF92B0209;N1;1,1;First;", "HF92B0209;N1;2,1;Second;", "HF92B0209;N1;3,1;Third;" },
                lines.Select(l => l.Substring(0, l.Length - 2)));
        }

        // The device's window, opened from its row with View/Hide as the main window does.
        static ProductForm OpenDevice(out ProductDir row)
        {
            // Waits up to a minute for the device with serial 12345 to show on line.
            Assert.True(App.WaitFor(() => App.Hub.ProductDirList.Any(d => d.ProductSn == "12345" && d.Connect_Status == "On Line"), 60000));
            ProductDir r = row = App.Ui(() => App.Hub.ProductDirList.First(d => d.ProductSn == "12345"));
            // Ticking the row and running the View/Hide apply handler opens the device's window.
            App.Ui(() => { r.Selected = true; Call(App.Form, "ButtonApplyClick", null, EventArgs.Empty); });
            // XferIdle is also required, so the test starts with no transfer in progress.
            Assert.True(App.WaitFor(() => r.product_form != null && r.product_form.Visible && r.product_form.DataLoaded && r.product_form.XferIdle, 60000));
            return App.Ui(() => r.product_form);
        }

        // Once the device has stopped: the row is unticked and View/Hide drops it.
        static void CloseDevice(ProductDir row)
        {
            // Called after the device's using block has ended, once the row has dropped from On
            // Line.
            Assert.True(App.WaitFor(() => row.Connect_Status != "On Line", 60000));
            App.Ui(() => { row.Selected = false; Call(App.Form, "ButtonApplyClick", null, EventArgs.Empty); });
            Assert.True(App.WaitFor(() => !App.Hub.ProductDirList.Contains(row)));
            App.Ui(() => { row.product_form.Dispose(); App.Form.Visible = true; });
        }

        [Fact]
        public void SettingEditIsSentToTheDeviceAndReadBack()
        {
            App.Start();
            ProductDir row;
            using (new DeviceStandIn())
            {
                ProductForm pf = OpenDevice(out row);
                PageSettings p = Settings(pf);
                SettingVar rev = App.Ui(() => pf.FindSettingVar("S1"));
                EditSetting(p, 0, "6000");
                // _reply_data holds the value read back from the device; reaching 6000 with
                // XferIdle means the write went out and came back.
                Assert.True(App.WaitFor(() => (double)typeof(SettingVar).GetField("_reply_data", Any).GetValue(rev) == 6000 && pf.XferIdle, 30000));
                Assert.Equal(6000, App.Ui(() => rev.get_raw_data()));
                Assert.False(App.Ui(() => pf.RangeBox.Visible));
            }
            CloseDevice(row);
        }

        [Fact]
        public void TableBallFollowsTheDevicesOperatingPoint()
        {
            App.Start();
            ProductDir row;
            PageTable p;
            using (new DeviceStandIn())
            {
                ProductForm pf = OpenDevice(out row);
                p = Table(pf, "T1");
                // The ball shows while the device's Fan (M5) reads On, at Engine Speed (M1) across and Throttle (M4) up.
                Func<double[]> ball = () => App.Ui(() =>
                {
                    // Draws the ball, then reads the ball rectangle the grid last drew from its
                    // private BallRect field.
                    Call(p, "DrawGreenBall");
                    System.Drawing.Rectangle b = (System.Drawing.Rectangle)typeof(DataGridBall).GetField("BallRect", Any).GetValue(p.TableGrid);
                    Func<int, int, System.Drawing.Rectangle> cell = (c, r) => p.TableGrid.GetCellDisplayRectangle(c, r, false);
                    // The expected X is the Engine Speed reading placed between the centres of the
                    // four columns, using the X axis points 1000 to 6000.
                    double x = Along(pf.FindMonitorVar("M1").get_display_dbl(), new double[] { 1000, 2500, 4000, 6000 }, Enumerable.Range(1, 4).Select(c => cell(c, 1).X + cell(c, 1).Width / 2.0).ToArray());
                    // Y axis points 0, 50 and 100 sit in grid rows 3, 2 and 1, so the throttle
                    // reading is placed between those rows' centres.
                    double y = Along(pf.FindMonitorVar("M4").get_display_dbl(), new double[] { 0, 50, 100 }, new[] { 3, 2, 1 }.Select(r => cell(1, r).Y + cell(1, r).Height / 2.0).ToArray());
                    // Returns the ball centre, then the expected centre.
                    return new double[] { b.X + b.Width / 2.0, b.Y + b.Height / 2.0, x, y };
                });
                Assert.True(App.WaitFor(() => p.GreenBallDrawn, 60000));
                double[] first = ball();
                Assert.InRange(first[0], first[2] - 3, first[2] + 3);
                Assert.InRange(first[1], first[3] - 3, first[3] + 3);
                // The device's operating point keeps moving; the test waits for the ball to move
                // sideways while still within 3 pixels of where the readings place it.
                Assert.True(App.WaitFor(() => { double[] now = ball(); return now[0] != first[0] && Math.Abs(now[0] - now[2]) <= 3 && Math.Abs(now[1] - now[3]) <= 3; }, 10000));
            }
            // After the device stops, the ball is no longer drawn.
            Assert.True(App.WaitFor(() => !p.GreenBallDrawn, 60000));
            CloseDevice(row);
        }

        // Where a value falls between the points of an ascending axis, held at its ends.
        static double Along(double v, double[] axis, double[] at)
        {
            // axis and at must have the same length. A value at or below the first point gives
            // at[0], a value past the last point gives the last entry, and between two points the
            // result is linear. For example, 1750 on 1000, 2500 gives the midpoint of at[0] and
            // at[1].
            if (v <= axis[0]) return at[0];
            for (int i = 1; i < axis.Length; i++)
                if (v < axis[i]) return at[i - 1] + (v - axis[i - 1]) / (axis[i] - axis[i - 1]) * (at[i] - at[i - 1]);
            return at[axis.Length - 1];
        }
    }
}
