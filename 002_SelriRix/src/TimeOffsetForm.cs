/*
 * A dialog that picks a zero time: either the change in a chosen trace's signal nearest to
 * CursorTime, or CursorTime itself, minus the user offset in numOffset. The caller fills
 * TraceList, TraceIndex and CursorTime before showing it. On load, FileList gets the distinct
 * trace file names and IndexList maps each TraceNameCombo entry back to its TraceList position.
 * The combo handlers use that map to refresh TraceIndex and TraceTime, and OK writes ResultTime,
 * while Restore and Cancel only return DialogResult.Retry or DialogResult.Cancel.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace SelriRix
{
    public class TimeOffsetForm : Form
    {
        public List<trace> TraceList = new List<trace>();
        /// <summary>
        /// Entry k of TraceNameCombo is TraceList[IndexList[k]]; rebuilt by LoadTraceCombo whenever
        /// FileName changes.
        /// </summary>
        private List<int> IndexList = new List<int>();
        /// <summary>
        /// Parallel to FileNameCombo.Items, so a combo index reads the file name straight from
        /// here.
        /// </summary>
        private List<string> FileList = new List<string>();
        public double CursorTime = 0;
        public double TraceTime = 0;
        /// <summary>
        /// -1 means no trace chosen; FindTraceTime then yields 0.
        /// </summary>
        public int TraceIndex = -1;
        /// <summary>
        /// Output, only written when OK is pressed.
        /// </summary>
        public double ResultTime = 0;
        private string FileName = "";

        public TimeOffsetForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The cast between float and decimal goes through the NumericUpDown, so a value outside
        /// its Minimum and Maximum throws on set.
        /// </summary>
        public float UserOffset
        {
            set { numOffset.Value = (decimal)value; }
            get { return (float)numOffset.Value; }
        }

        private void TimeOffsetForm_Load(object sender, EventArgs e)
        {
            string CName = "";
            radioButton2.Select();
            if (TraceList != null)
            {
                // An out-of-range index falls back to the first trace; with an empty TraceList the
                // check below fails, FileName stays empty and the cursor option stays selected.
                if (TraceIndex < 0) TraceIndex = 0;
                if (TraceIndex >= TraceList.Count) TraceIndex = 0;
                if (TraceIndex >= 0 && TraceIndex < TraceList.Count)
                {
                    FileName = TraceList[TraceIndex].filename;
                    LoadTraceCombo();
                    LoadFileCombo();
                }
                // Falls back to the first trace of the current file when the given index is not
                // among them.
                if (!IndexList.Contains(TraceIndex) && IndexList.Count > 0)
                {
                    TraceIndex = IndexList[0];
                }
                if (IndexList.Contains(TraceIndex))
                {
                    CName = TraceList[TraceIndex].name;
                    radioButton1.Select();
                }
            }
            FileNameCombo.Text = FileName;
            TraceNameCombo.Text = CName;
            TraceTime = FindTraceTime();
            TraceTimeLabel.Text = TraceTime.ToString("F4") + "s";
            CursorTimeLabel.Text = CursorTime.ToString("F4") + "s";
            buOK.Select();
        }

        private void FileNameCombo_SelectedIndexChanged(object sender, EventArgs e)
        {
            int n = FileNameCombo.SelectedIndex;
            if (FileList != null && n >= 0 && n < FileList.Count)
            {
                FileName = FileList[n];
                radioButton1.Select();
            }
            // Picking a file resets the trace choice to that file's first trace.
            LoadTraceCombo();
            int i = 0;
            TraceNameCombo.SelectedIndex = i;
            TraceIndex = FindTraceIndex(i);
            TraceTime = FindTraceTime();
            TraceTimeLabel.Text = TraceTime.ToString("F4") + "s";
        }

        private void TraceNameCombo_SelectedIndexChanged(object sender, EventArgs e)
        {
            int i = TraceNameCombo.SelectedIndex;
            TraceIndex = FindTraceIndex(i);
            TraceTime = FindTraceTime();
            TraceTimeLabel.Text = TraceTime.ToString("F4") + "s";
            radioButton1.Select();
        }

        private void buOk_Click(object sender, EventArgs e)
        {
            ResultTime = CursorTime;
            // Example: CursorTime 2.5, trace option with TraceTime 1.2, offset 0.2 gives
            // ResultTime 1.0.
            if (radioButton1.Checked) ResultTime = TraceTime;
            ResultTime -= UserOffset;
            // Setting DialogResult closes the modal dialog and returns OK to the caller.
            this.DialogResult = DialogResult.OK;
        }

        private void LoadTraceCombo()
        {
            if (TraceList != null)
            {
                // i counts every trace, not just matches, so IndexList holds positions in the full
                // TraceList.
                int i = 0;
                IndexList.Clear();
                TraceNameCombo.Items.Clear();
                foreach (trace f in TraceList)
                {
                    if (f.filename == FileName)
                    {
                        TraceNameCombo.Items.Add(f.name);
                        IndexList.Add(i);
                    }
                    i++;
                }
            }
        }

        private void LoadFileCombo()
        {
            if (TraceList != null)
            {
                FileList.Clear();
                foreach (trace f in TraceList)
                {
                    // Keeps first-seen order and drops duplicate names.
                    if (!FileList.Contains(f.filename))
                    {
                        FileList.Add(f.filename);
                    }
                }
                FileNameCombo.Items.Clear();
                foreach (string s in FileList)
                {
                    FileNameCombo.Items.Add(s);
                }
            }
        }

        private int FindTraceIndex(int ComboIndex)
        {
            int r = -1;
            // Returns -1 when the combo has no selection (index -1) or the index lies beyond the
            // current file's traces.
            if (IndexList != null && ComboIndex >= 0 && ComboIndex < IndexList.Count)
            {
                r = IndexList[ComboIndex];
            }
            return r;
        }

        public double FindTraceTime()
        {
            double r = 0;
            if (TraceIndex >= 0 && TraceIndex < TraceList.Count)
            {
                r = FindNearestChange(TraceList[TraceIndex].view_data_list, CursorTime);
            }
            return r;
        }

        /// <summary>
        /// A point counts as a change when its Y differs from the previous point's Y, starting from
        /// 0, so a first point is a change only if nonzero. Of those points it returns the X
        /// nearest TargetTime, keeping the earlier point on ties, or 0 if none is within 1000000.
        /// Example: (0,0),(1,1),(2,1),(3,0) with target 2.4 gives changes at 1 (distance 1.4) and 3
        /// (distance 0.6), so 3.
        /// </summary>
        public double FindNearestChange(List<PointD> DataList, double TargetTime)
        {
            double r = 0;
            double LastDist = 1000000;
            double Dist;
            double LastVal = 0;
            double tm;
            foreach (PointD p in DataList)
            {
                tm = p.Y;
                if (tm != LastVal)
                {
                    Dist = TargetTime - p.X;
                    if (Dist < 0) Dist = -Dist;
                    if (Dist < LastDist)
                    {
                        LastDist = Dist;
                        r = p.X;
                    }
                }
                LastVal = tm;
            }
            return r;
        }

        protected override void Dispose(bool disposing)
        {
            // components is never assigned in this class, so only the base disposal runs here.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            FileNameLabel = new System.Windows.Forms.Label();
            FileNameLabel.Location = new System.Drawing.Point(12, 10);
            FileNameLabel.Size = new System.Drawing.Size(68, 20);
            FileNameLabel.AutoSize = true;
            FileNameLabel.Name = "FileNameLabel";
            FileNameLabel.Text = "FileName:";
            this.Controls.Add(FileNameLabel);
            FileNameCombo = new System.Windows.Forms.ComboBox();
            FileNameCombo.Location = new System.Drawing.Point(70, 8);
            FileNameCombo.Size = new System.Drawing.Size(200, 20);
            FileNameCombo.AutoSize = true;
            FileNameCombo.Name = "FileNameCombo";
            FileNameCombo.Text = "FileNameCombo";
            this.Controls.Add(FileNameCombo);
            FileNameCombo.SelectedIndexChanged += new System.EventHandler(FileNameCombo_SelectedIndexChanged);
            radioButton1 = new System.Windows.Forms.RadioButton();
            radioButton1.Location = new System.Drawing.Point(15, 36);
            radioButton1.Size = new System.Drawing.Size(20, 20);
            this.Controls.Add(radioButton1);
            radioButton1.Name = "radioButton1";
            radioButton1.Text = "Launch  Set 3.225 seconds to ";
            TraceNameCombo = new System.Windows.Forms.ComboBox();
            TraceNameCombo.Location = new System.Drawing.Point(34, 36);
            TraceNameCombo.Size = new System.Drawing.Size(100, 20);
            TraceNameCombo.AutoSize = true;
            TraceNameCombo.Name = "TraceNameCombo";
            TraceNameCombo.Text = "TraceNameCombo";
            this.Controls.Add(TraceNameCombo);
            TraceNameCombo.SelectedIndexChanged += new System.EventHandler(this.TraceNameCombo_SelectedIndexChanged);
            TraceTimeLabel = new System.Windows.Forms.Label();
            TraceTimeLabel.Location = new System.Drawing.Point(140, 36);
            TraceTimeLabel.Size = new System.Drawing.Size(68, 20);
            TraceTimeLabel.AutoSize = true;
            TraceTimeLabel.Name = "TraceTimeLabel";
            TraceTimeLabel.Text = "TraceTime:";
            this.Controls.Add(TraceTimeLabel);
            radioButton2 = new System.Windows.Forms.RadioButton();
            radioButton2.Location = new System.Drawing.Point(15, 60);
            radioButton2.Size = new System.Drawing.Size(20, 20);
            radioButton1.Name = "radioButton2";
            radioButton2.Text = "Cursor  Set 1.53 seconds to ";
            this.Controls.Add(radioButton2);
            CursorNameLabel = new System.Windows.Forms.Label();
            CursorNameLabel.Location = new System.Drawing.Point(34, 60);
            CursorNameLabel.Size = new System.Drawing.Size(68, 20);
            CursorNameLabel.AutoSize = true;
            CursorNameLabel.Name = "CursorNameLabel";
            CursorNameLabel.Text = "Marker";
            this.Controls.Add(CursorNameLabel);
            CursorTimeLabel = new System.Windows.Forms.Label();
            CursorTimeLabel.Location = new System.Drawing.Point(140, 60);
            CursorTimeLabel.Size = new System.Drawing.Size(68, 20);
            CursorTimeLabel.AutoSize = true;
            CursorTimeLabel.Name = "CursorTimeLabel";
            CursorTimeLabel.Text = "CursorTime:";
            this.Controls.Add(CursorTimeLabel);
            ToLabel = new System.Windows.Forms.Label();
            ToLabel.Location = new System.Drawing.Point(200, 46);
            ToLabel.Size = new System.Drawing.Size(49, 20);
            ToLabel.AutoSize = true;
            ToLabel.Name = "ToLabel";
            ToLabel.Text = "To:";
            this.Controls.Add(ToLabel);
            numOffset = new System.Windows.Forms.NumericUpDown();
            ((System.ComponentModel.ISupportInitialize)(this.numOffset)).BeginInit();
            numOffset.Location = new System.Drawing.Point(230, 46);
            numOffset.Size = new System.Drawing.Size(60, 20);
            numOffset.DecimalPlaces = 2;
            numOffset.Increment = new Decimal(new int[] { 1, 0, 0, 65536 });
            numOffset.Maximum = new Decimal(new int[] { 10000, 0, 0, 0 });
            numOffset.Minimum = new Decimal(new int[] { 10000, 0, 0, -2147483648 });
            numOffset.Name = "numOffset";
            this.Controls.Add(numOffset);
            ((System.ComponentModel.ISupportInitialize)(this.numOffset)).EndInit();
            SecLabel = new System.Windows.Forms.Label();
            SecLabel.Location = new System.Drawing.Point(300, 46);
            SecLabel.Size = new System.Drawing.Size(49, 20);
            SecLabel.AutoSize = true;
            SecLabel.Name = "txtSeconds";
            SecLabel.Text = "Sec";
            this.Controls.Add(SecLabel);
            buOK = new System.Windows.Forms.Button();
            buOK.Location = new System.Drawing.Point(12, 95);
            buOK.Size = new System.Drawing.Size(75, 23);
            buOK.Name = "buOK";
            buOK.Text = "OK";
            buOK.TabIndex = 0;
            buOK.TabStop = true;
            buOK.UseVisualStyleBackColor = true;
            this.Controls.Add(buOK);
            buOK.Click += new System.EventHandler(buOk_Click);
            buRestore = new System.Windows.Forms.Button();
            buRestore.Location = new System.Drawing.Point(132, 95);
            buRestore.Size = new System.Drawing.Size(75, 23);
            buRestore.DialogResult = DialogResult.Retry;
            buRestore.Name = "buRestore";
            buRestore.Text = "Restore";
            buRestore.UseVisualStyleBackColor = true;
            this.Controls.Add(buRestore);
            buCancel = new System.Windows.Forms.Button();
            buCancel.Location = new System.Drawing.Point(252, 95);
            buCancel.Size = new System.Drawing.Size(75, 23);
            buCancel.DialogResult = DialogResult.Cancel;
            buCancel.Name = "buCancel";
            buCancel.Text = "Cancel";
            buCancel.UseVisualStyleBackColor = true;
            this.Controls.Add(buCancel);
            txtTip = new System.Windows.Forms.Label();
            txtTip.Location = new System.Drawing.Point(12, 130);
            txtTip.Size = new System.Drawing.Size(350, 34);
            txtTip.BorderStyle = BorderStyle.None;
            txtTip.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Italic, GraphicsUnit.Point, ((byte)(0)));
            txtTip.Name = "txtTip";
            txtTip.Text = "Tip: Hover mouse cursor over desired zero point and press Ctrl+R";
            this.Controls.Add(txtTip);
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = buCancel;
            this.ClientSize = new System.Drawing.Size(350, 160);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "TimeOffsetForm";
            this.Text = "Time Offset";
            this.Load += new System.EventHandler(this.TimeOffsetForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label FileNameLabel;
        private System.Windows.Forms.ComboBox FileNameCombo;
        private System.Windows.Forms.RadioButton radioButton2;
        private System.Windows.Forms.RadioButton radioButton1;
        private System.Windows.Forms.ComboBox TraceNameCombo;
        private System.Windows.Forms.Label TraceTimeLabel;
        private System.Windows.Forms.Label CursorNameLabel;
        private System.Windows.Forms.Label CursorTimeLabel;
        private System.Windows.Forms.Label ToLabel;
        private System.Windows.Forms.NumericUpDown numOffset;
        private System.Windows.Forms.Label SecLabel;
        private System.Windows.Forms.Button buOK;
        private System.Windows.Forms.Button buCancel;
        private System.Windows.Forms.Button buRestore;
        private System.Windows.Forms.Label txtTip;
        private System.ComponentModel.IContainer components = null;
    }
}
