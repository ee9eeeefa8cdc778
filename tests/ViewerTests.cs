using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SelriRix;
using Xunit;

namespace Tests
{
    public class ViewerTests
    {
        // A .dqi with analog Temp (ch 1), Spare (ch 2, no data) and digital Door (ch 130).
        static string WriteDqi(string dir, string name)
        {
            string fn = Path.Combine(dir, name);
            using (BinaryWriter w = new BinaryWriter(File.Create(fn)))
            {
                w.Write((byte)3);
                w.Write(("\x01Temp\0\x02Spare\0\x82" + "Door\0").Select(c => (byte)c).ToArray());
                // u32 time in 10 us, channel, then i16 mantissa and i8 power of ten, or a state byte
                Rec(w, 0, 1, 125, 0, 0xFF);     // Temp 12.5 at 0 s
                Rec(w, 100000, 130, 1);         // Door high at 1 s
                Rec(w, 150000, 1, 0xFD, 0xFF, 0); // Temp -3 at 1.5 s
                Rec(w, 250000, 130, 0);         // Door low at 2.5 s
                Rec(w, 300000, 1, 7, 0, 0);     // Temp 7 at 3 s
            }
            return fn;
        }

        static void Rec(BinaryWriter w, uint t, byte ch, params byte[] d)
        {
            w.Write(t);
            w.Write(ch);
            w.Write(d);
        }

        static string[] Points(trace t)
        {
            return t.view_data_list.Select(p => p.X + ":" + p.Y).ToArray();
        }

        static Form1 OpenAndPick(string dir, params string[] names)
        {
            Form1 f = new Form1(names.Select(n => WriteDqi(dir, n)).ToArray());
            foreach (TraceSelectForm sel in f.LoadFiles())
            {
                Assert.Equal(new[] { "Temp", "Spare", "Door" }, sel.lbTraces.Items.Cast<string>());
                sel.lbTraces.SetSelected(2, true);
                sel.lbTraces.SetSelected(0, true);
                f.AddTraces(sel);
            }
            return f;
        }

        static DialogResult Press(TimeOffsetForm d, string button)
        {
            d.Show();
            d.UserOffset = 0.5f;
            d.Controls.OfType<RadioButton>().First().PerformClick(); // trace mode: Mono's Select() does not check it
            ((Button)d.Controls.Find(button, false)[0]).PerformClick();
            d.Close();
            return d.DialogResult;
        }

        static string Temp()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
        }

        [Fact]
        public void OpensFileAndShowsPickedTraces()
        {
            string dir = Temp();
            using (Form1 f = OpenAndPick(dir, "a.dqi"))
            {
                Assert.Equal(new[] { "Temp", "Door" }, f.TraceList.Select(t => t.name));
                Assert.Equal(new[] { "0:12.5", "1.5:-3", "3:7" }, Points(f.TraceList[0]));
                Assert.Equal(new[] { "1:1", "2.5:1", "2.5:0" }, Points(f.TraceList[1]));
            }
            // A digital record, six bytes, that ends the file is read too.
            string fn = WriteDqi(dir, "c.dqi");
            using (BinaryWriter w = new BinaryWriter(File.Open(fn, FileMode.Append)))
                Rec(w, 350000, 130, 1);
            using (Form1 f = new Form1(new[] { fn }))
                Assert.Equal(new[] { "1:1", "2.5:1", "2.5:0", "3.5:0", "3.5:1" }, Points(f.LoadFiles().Single().traces[2]));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void TimeOffsetShiftsChosenFileAndRestores()
        {
            string dir = Temp();
            using (Form1 f = OpenAndPick(dir, "a.dqi", "b.dqi"))
            {
                // Cursor at 2.4 s on a.dqi's Door: its nearest edge 2.5 s is moved to 0.5 s.
                TimeOffsetForm d = new TimeOffsetForm { TraceList = f.TraceList, CursorTime = 2.4, TraceIndex = 1 };
                f.ApplyOffset(d, Press(d, "buOK"));
                Assert.Equal(new[] { "-1:1", "0.5:1", "0.5:0" }, Points(f.TraceList[1]));
                Assert.Equal(new[] { "-2:12.5", "-0.5:-3", "1:7" }, Points(f.TraceList[0]));
                Assert.Equal(new[] { "1:1", "2.5:1", "2.5:0" }, Points(f.TraceList[3]));
                d = new TimeOffsetForm { TraceList = f.TraceList, CursorTime = 0, TraceIndex = 0 };
                f.ApplyOffset(d, Press(d, "buRestore"));
                Assert.Equal(new[] { "0:12.5", "1.5:-3", "3:7" }, Points(f.TraceList[0]));
                Assert.Equal(new[] { "1:1", "2.5:1", "2.5:0" }, Points(f.TraceList[1]));
            }
            Directory.Delete(dir, true);
        }

        [Fact]
        public void FindNearestChangeRules()
        {
            using (TimeOffsetForm d = new TimeOffsetForm())
            {
                // The first non-zero point is a change: 1 is nearer to 3 than the fall at 9.
                Assert.Equal(1, d.FindNearestChange(new List<PointD> { new PointD(1, 5), new PointD(4, 5), new PointD(9, 0) }, 3));
                // 1 and 3 both lie 1 from 2: the earlier one is kept.
                Assert.Equal(1, d.FindNearestChange(new List<PointD> { new PointD(1, 1), new PointD(3, 0) }, 2));
                Assert.Equal(0, d.FindNearestChange(new List<PointD>(), 5));
            }
        }
    }
}
