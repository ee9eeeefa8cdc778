/*
 * Reads a binary trace file into trace objects and lists their names in lbTraces for
 * multi-selection. The header holds a trace count byte, then per trace a channel byte and a
 * zero-terminated name. Records follow: a little-endian 32-bit time divided by 100000, a channel
 * byte, then either a 16-bit signed mantissa with a signed power-of-ten exponent for channels
 * below 128, or a single state byte. Repeated LoadTraces calls append, and ClearTraces empties
 * both lists together.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace SelriRix
{
    public class TraceSelectForm : Form
    {
        /// <summary>
        /// Same order as lbTraces.Items, so a selected list index is also an index here.
        /// </summary>
        public List<trace> traces;
        public Form1 TopForm = null;

        public TraceSelectForm()
        {
            InitializeComponent();
            traces = new List<trace>();
        }

        public void LoadTraces(string fn, Form1 MyTopForm)
        {
            TopForm = MyTopForm;
            try
            {
                FileStream fs = File.OpenRead(fn);
                // ReadByte returns -1 at end of stream, so an empty file yields no traces.
                int TraceCount = fs.ReadByte();
                for (int i = 0; i < TraceCount; i++)
                {
                    int DataCode = fs.ReadByte();
                    char c;
                    string TraceName = "";
                    do
                    {
                        int b = fs.ReadByte();
                        // End of stream is treated like the zero terminator, ending the name.
                        c = (b < 0) ? (char)0 : (char)b;
                        if (c != (char)0)
                        {
                            TraceName += c;
                        }
                    } while (c != (char)0);
                    lbTraces.Items.Add(TraceName);
                    trace t = new trace(TraceName, TopForm);
                    t.channel = DataCode;
                    // Only the name without directory is stored; TimeOffsetForm groups traces by
                    // this value.
                    t.filename = Path.GetFileName(fn);
                    traces.Add(t);
                }
                // Six bytes is the shortest record (time, channel, state byte); a numeric record
                // takes eight.
                while (fs.Length - fs.Position >= 6)
                {
                    uint u = (uint)fs.ReadByte();
                    u |= ((uint)fs.ReadByte() << 8);
                    u |= ((uint)fs.ReadByte() << 16);
                    u |= ((uint)fs.ReadByte() << 24);
                    int DataCode = fs.ReadByte();
                    if (DataCode < 128)
                    {
                        int j = fs.ReadByte();
                        j |= fs.ReadByte() << 8;
                        // Sign-extends the 16-bit mantissa: 0xFFFF = 65535 times 65536 wraps to
                        // -65536, then divided gives -1.
                        j *= 65536;
                        j /= 65536;
                        sbyte d = (sbyte)(fs.ReadByte());
                        foreach (trace t in traces)
                        {
                            if (t.channel == DataCode)
                            {
                                // Example: mantissa 1234 with exponent -2 gives 12.34.
                                float f = j * (float)(Math.Pow(10, d));
                                // Example: a raw time of 150000 becomes 1.5.
                                t.AddPoint((double)((float)u / 100000), (double)f);
                                // Only the first trace on that channel receives the point; records
                                // for unknown channels are dropped.
                                break;
                            }
                        }
                    }
                    else
                    {
                        // Any nonzero state byte is read as 1.
                        int j = (fs.ReadByte() == 0) ? 0 : 1;
                        foreach (trace t in traces)
                        {
                            if (t.channel == DataCode)
                            {
                                float f = (float)u / 100000;
                                if (t.view_data_list.Count > 0)
                                {
                                    // When the state flips, a point at the same time with the
                                    // previous level is added first, giving a vertical edge: last
                                    // Y 0 and new 1 at 2.0 adds (2.0,0) then (2.0,1), which
                                    // FindNearestChange sees as a change at 2.0.
                                    if (t.view_data_list[t.view_data_list.Count - 1].Y != j)
                                    {
                                        t.AddPoint((double)f, (double)(j ^ 1));
                                    }
                                }
                                t.AddPoint((double)f, (double)j);
                                break;
                            }
                        }
                    }
                }
                fs.Close();
                fs.Dispose();
            }
            catch (Exception e) 
            {
                // Traces read before the error stay in both lists.
                MessageBox.Show("LoadTraces()   " + e.Message);
            }
        }

        /// <summary>
        /// Both lists are cleared together to keep their indices aligned.
        /// </summary>
        public void ClearTraces()
        {
            lbTraces.Items.Clear();
            traces.Clear();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.lbTraces = new System.Windows.Forms.ListBox();
            this.buOK = new System.Windows.Forms.Button();
            this.buCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lbTraces
            // 
            this.lbTraces.FormattingEnabled = true;
            this.lbTraces.Location = new System.Drawing.Point(13, 12);
            this.lbTraces.Name = "lbTraces";
            this.lbTraces.Size = new System.Drawing.Size(219, 290);
            this.lbTraces.TabIndex = 0;
            this.lbTraces.SelectionMode = SelectionMode.MultiSimple;
            // 
            // buOK
            // 
            this.buOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buOK.Location = new System.Drawing.Point(13, 310);
            this.buOK.Name = "buOK";
            this.buOK.Size = new System.Drawing.Size(75, 23);
            this.buOK.TabIndex = 1;
            this.buOK.Text = "OK";
            this.buOK.UseVisualStyleBackColor = true;
            // 
            // buCancel
            // 
            this.buCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buCancel.Location = new System.Drawing.Point(157, 310);
            this.buCancel.Name = "buCancel";
            this.buCancel.Size = new System.Drawing.Size(75, 23);
            this.buCancel.TabIndex = 2;
            this.buCancel.Text = "Cancel";
            this.buCancel.UseVisualStyleBackColor = true;
            // 
            // TraceSelectForm
            // 
            this.AcceptButton = this.buOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buCancel;
            this.ClientSize = new System.Drawing.Size(251, 352);
            this.Controls.Add(this.buCancel);
            this.Controls.Add(this.buOK);
            this.Controls.Add(this.lbTraces);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "TraceSelectForm";
            this.Text = "Select Traces";
            this.ResumeLayout(false);
        }

        private System.ComponentModel.IContainer components = null;
        public System.Windows.Forms.ListBox lbTraces;
        private System.Windows.Forms.Button buOK;
        private System.Windows.Forms.Button buCancel;
    }
}
