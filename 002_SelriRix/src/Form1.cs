/*
 * Plots traces picked from .dqi files, each in its own horizontal band against one time axis
 * shared by all traces. On Shown, or after File > Open replaces FileArgs, OpenFiles gets one
 * dialog per file from LoadFiles and shows them in turn, and AddTraces copies the selected traces
 * into TraceList. Ctrl+R passes the time and band under the mouse to TimeOffsetForm, and
 * ApplyOffset moves every trace of that band's file in time, keeping a running total per file in
 * FileShift. TimeRange recomputes the time span from all points on each paint and each cursor
 * lookup, so a shift moves the axis too.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace SelriRix
{
    public class Form1 : Form
    {
        /// <summary>
        /// Band order on screen: trace i is drawn in the i-th band from the top, and Form1_KeyDown
        /// maps a mouse Y back to the same index.
        /// </summary>
        public List<trace> TraceList = new List<trace>();
        // Time each file has been shifted by, so Restore can undo it.
        private Dictionary<string, double> FileShift = new Dictionary<string, double>();
        private string[] FileArgs;
        /// <summary>
        /// Chosen by band index modulo the array length, so a seventh trace reuses the first
        /// colour.
        /// </summary>
        private static Color[] TraceColors = { Color.Blue, Color.Red, Color.Green, Color.DarkOrange, Color.Purple, Color.Teal };

        public Form1(string[] args)
        {
            InitializeComponent();
            FileArgs = args;
        }

        private void Form1_Shown(object sender, EventArgs e)
        {
            OpenFiles();
        }

        /// <summary>
        /// File > Open: the picked .dqi files take the same steps as the command line's.
        /// </summary>
        private void openMenuItem_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog d = new OpenFileDialog())
            {
                d.Filter = "ReView files (*.dqi)|*.dqi";
                d.Multiselect = true;
                d.InitialDirectory = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "IXMETOR", "Ixmetor ReView");
                if (d.ShowDialog(this) != DialogResult.OK) return;
                FileArgs = d.FileNames;
            }
            OpenFiles();
        }

        private void OpenFiles()
        {
            // Each dialog is modal and shown in turn; Cancel drops that file's traces, and every
            // dialog is disposed after it closes.
            foreach (TraceSelectForm f in LoadFiles())
            {
                if (f.ShowDialog(this) == DialogResult.OK) AddTraces(f);
                f.Dispose();
            }
        }

        /// <summary>
        /// One trace selection dialog per .dqi file of the command line or File > Open, loaded but not shown.
        /// </summary>
        public List<TraceSelectForm> LoadFiles()
        {
            List<TraceSelectForm> r = new List<TraceSelectForm>();
            foreach (string fn in FileArgs)
            {
                TraceSelectForm f = new TraceSelectForm();
                f.LoadTraces(fn, this);
                r.Add(f);
            }
            return r;
        }

        /// <summary>
        /// Adds the traces picked in the dialog's list; lbTraces items and traces share one order.
        /// </summary>
        public void AddTraces(TraceSelectForm f)
        {
            // Index i must also exist in lbTraces, since GetSelected throws for an index outside
            // its items.
            for (int i = 0; i < f.traces.Count; i++)
            {
                if (f.lbTraces.GetSelected(i)) TraceList.Add(f.traces[i]);
            }
            plotPanel.Invalidate();
        }

        private void Form1_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Control && e.KeyCode == Keys.R && TraceList.Count > 0)
            {
                Point m = plotPanel.PointToClient(Control.MousePosition);
                TimeOffsetForm f = new TimeOffsetForm();
                f.TraceList = TraceList;
                f.CursorTime = TimeAt(m.X);
                // Mouse Y picks the band: with a 400 px panel and 4 traces, Y = 250 gives 250 * 4
                // / 400 = 2, the third trace. A mouse above or below the panel gives -1, which
                // ApplyOffset ignores.
                f.TraceIndex = (m.Y >= 0 && m.Y < plotPanel.ClientSize.Height) ? m.Y * TraceList.Count / plotPanel.ClientSize.Height : -1;
                ApplyOffset(f, f.ShowDialog(this));
                f.Dispose();
            }
        }

        /// <summary>
        /// OK moves every trace of the dialog's file by -ResultTime, Retry (Restore) undoes all
        /// shifts of that file, Cancel leaves everything.
        /// </summary>
        public void ApplyOffset(TimeOffsetForm f, DialogResult r)
        {
            if (f.TraceIndex < 0 || f.TraceIndex >= f.TraceList.Count) return;
            string fn = f.TraceList[f.TraceIndex].filename;
            double s;
            // A file never shifted leaves s at 0.
            FileShift.TryGetValue(fn, out s);
            if (r == DialogResult.OK)
            {
                // Example: OK with ResultTime 2.5 moves the file's points 2.5 s earlier and
                // FileShift goes from 0 to 2.5; a later OK of 1 makes it 3.5, and Restore then
                // shifts by +3.5 and resets it to 0.
                ShiftFile(fn, -f.ResultTime);
                FileShift[fn] = s + f.ResultTime;
            }
            else if (r == DialogResult.Retry)
            {
                ShiftFile(fn, s);
                FileShift[fn] = 0;
            }
            plotPanel.Invalidate();
        }

        private void ShiftFile(string fn, double d)
        {
            foreach (trace t in TraceList)
            {
                if (t.filename != fn) continue;
                for (int i = 0; i < t.view_data_list.Count; i++)
                {
                    // PointD is a struct, so the changed copy must be stored back into the list.
                    PointD p = t.view_data_list[i];
                    p.X += d;
                    t.view_data_list[i] = p;
                }
            }
        }

        private void TimeRange(out double t0, out double t1)
        {
            t0 = double.MaxValue;
            t1 = double.MinValue;
            foreach (trace t in TraceList)
            {
                foreach (PointD p in t.view_data_list)
                {
                    t0 = Math.Min(t0, p.X);
                    t1 = Math.Max(t1, p.X);
                }
            }
            // With no points at all, the axis falls back to 0..1 through the next line.
            if (t0 > t1) t0 = t1 = 0;
            // A single time value would make t1 - t0 zero, and both TimeAt and the paint code
            // divide by it.
            if (t1 == t0) t1 = t0 + 1;
        }

        private double TimeAt(int x)
        {
            double t0, t1;
            TimeRange(out t0, out t1);
            // Example: a span of 0..10 s on an 800 px panel with x = 200 gives 2.5 s. Math.Max
            // keeps a zero-width panel from dividing by zero.
            return t0 + x * (t1 - t0) / Math.Max(1, plotPanel.ClientSize.Width);
        }

        /// <summary>
        /// Each trace gets a band of its own, scaled to its own Y range, against a common time axis.
        /// </summary>
        private void plotPanel_Paint(object sender, PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.Clear(Color.White);
            if (TraceList.Count == 0) return;
            double t0, t1;
            TimeRange(out t0, out t1);
            float w = plotPanel.ClientSize.Width;
            float h = (float)plotPanel.ClientSize.Height / TraceList.Count;
            for (int i = 0; i < TraceList.Count; i++)
            {
                List<PointD> pl = TraceList[i].view_data_list;
                float top = i * h;
                g.DrawLine(Pens.LightGray, 0, top, w, top);
                g.DrawString(TraceList[i].name + " (" + TraceList[i].filename + ")", Font, Brushes.Black, 2, top + 2);
                // DrawLines needs at least two points, so such a trace shows only its label.
                if (pl.Count < 2) continue;
                double y0 = double.MaxValue, y1 = double.MinValue;
                foreach (PointD p in pl)
                {
                    y0 = Math.Min(y0, p.Y);
                    y1 = Math.Max(y1, p.Y);
                }
                if (y1 == y0) y1 = y0 + 1;
                PointF[] pts = new PointF[pl.Count];
                for (int k = 0; k < pl.Count; k++)
                {
                    // X maps t0 to 0 and t1 to w. Y keeps 4 px below the curve and 16 px above it
                    // for the label: with top 0 and h 100, y0 lands at 96 and y1 at 16.
                    pts[k] = new PointF((float)((pl[k].X - t0) * w / (t1 - t0)), (float)(top + h - 4 - (pl[k].Y - y0) * (h - 20) / (y1 - y0)));
                }
                using (Pen pen = new Pen(TraceColors[i % TraceColors.Length]))
                {
                    g.DrawLines(pen, pts);
                }
            }
            string s1 = t1.ToString("F3") + "s";
            g.DrawString(t0.ToString("F3") + "s", Font, Brushes.Black, 2, plotPanel.ClientSize.Height - Font.Height);
            g.DrawString(s1, Font, Brushes.Black, w - g.MeasureString(s1, Font).Width - 2, plotPanel.ClientSize.Height - Font.Height);
        }

        /// <summary>
        /// KeyPreview lets Ctrl+R reach Form1_KeyDown whichever control has focus, and Resize
        /// repaints because the plot scales to the panel's size.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            plotPanel = new System.Windows.Forms.Panel();
            plotPanel.Dock = DockStyle.Fill;
            plotPanel.BackColor = Color.White;
            plotPanel.Name = "plotPanel";
            plotPanel.Paint += new PaintEventHandler(plotPanel_Paint);
            plotPanel.Resize += delegate { plotPanel.Invalidate(); };
            this.Controls.Add(plotPanel);
            menuStrip = new MenuStrip();
            ToolStripMenuItem fileMenuItem = new ToolStripMenuItem("&File");
            fileMenuItem.DropDownItems.Add(new ToolStripMenuItem("&Open...", null, new EventHandler(openMenuItem_Click)));
            menuStrip.Items.Add(fileMenuItem);
            this.Controls.Add(menuStrip);
            this.MainMenuStrip = menuStrip;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(800, 500);
            this.KeyPreview = true;
            this.Name = "Form1";
            this.Text = "IXMETOR ReView";
            this.KeyDown += new KeyEventHandler(this.Form1_KeyDown);
            this.Shown += new System.EventHandler(this.Form1_Shown);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Panel plotPanel;
        private MenuStrip menuStrip;
    }
}
