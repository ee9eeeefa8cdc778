/*
 * Shows one transfer in progress: File sets the caption, FileSize sets the bar's maximum, and
 * Progress moves the bar. The Cancel button only raises the product's DaqCancelReq flag; the form
 * itself stays open.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

namespace ZendaTia
{
    public class XferFileForm : Form
    {
        IContainer components;
        Label txtFile;
        ProgressBar progress;
        Button CancelNextButton;

        ProductForm ParentProduct;

        public XferFileForm(ProductForm MyParent)
        {
            ParentProduct = MyParent;
            InitializeComponent();
            Icon = ParentProduct.main_hub.IxmetorIcon;
        }
        //-----------------------------------------------------------------------
        //-----------------------------------------------------------------------
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        //-----------------------------------------------------------
        // Public filename, formats string and sets the label.
        public string File
        {
            set
            {
                // For example, "rec1" displays as "Transferring rec1".
                txtFile.Text = "Transferring " + value;
                
            }
        }

        //-----------------------------------------------------------
        public int FileSize
        {
            set
            {
            // Sets the scale the Progress values are measured against.
            progress.Maximum = value;
            }
        }

        //-----------------------------------------------------------
        public int Progress
        {
            get
            {
            return progress.Value;
            }
            set
            {
            // ProgressBar rejects a value above Maximum, so Maximum grows first; for example, a
            // maximum of 100 with a value of 120 becomes a maximum of 120.
            if(value > (int)progress.Maximum)
            {
                progress.Maximum = value;

            }
            progress.Value = value;
            }
        }
        //-----------------------------------------------------------
        void InitializeComponent()
        {
            this.txtFile = new System.Windows.Forms.Label();
            this.progress = new System.Windows.Forms.ProgressBar();
            this.CancelNextButton = new System.Windows.Forms.Button();
            this.SuspendLayout();

            this.txtFile.AutoSize = true;
            this.txtFile.Location = new System.Drawing.Point(12, 20);
            this.txtFile.Name = "txtFile";
            this.txtFile.Size = new System.Drawing.Size(29, 13);
            this.txtFile.TabIndex = 0;
            this.txtFile.Text = "File: ";

            this.progress.Location = new System.Drawing.Point(15, 66);
            this.progress.Name = "progress";
            this.progress.Size = new System.Drawing.Size(322, 23);
            this.progress.TabIndex = 1;

            this.CancelNextButton.Location = new System.Drawing.Point(89, 109);
            this.CancelNextButton.Name = "CancelNextButton";
            this.CancelNextButton.Size = new System.Drawing.Size(143, 23);
            this.CancelNextButton.TabIndex = 2;
            this.CancelNextButton.Text = "Cancel";
            this.CancelNextButton.UseVisualStyleBackColor = true;
            this.CancelNextButton.Click += new EventHandler(CancelNextButtonClick);

            // 
            // XferFileForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(349, 154);
            this.Controls.Add(this.CancelNextButton);
            this.Controls.Add(this.progress);
            this.Controls.Add(this.txtFile);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "XferFileForm";
            this.StartPosition = FormStartPosition.Manual;
            this.Text = "Transfering Recording";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        void CancelNextButtonClick(object sender, EventArgs e)
        {
            // Sets only the request flag; the form stays open.
            ParentProduct.DaqCancelReq = true;
        }
    }
}
