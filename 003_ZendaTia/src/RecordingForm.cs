/*
 * Provides a dialog that lists recordings in a grid bound to a BindingList of DaqTransferGui rows,
 * each with a name, a size text and Transfer and Delete checkboxes. The list is filled through
 * RemoveAllRows and AddRow, and FreeSpace sets the label text. ShowForm makes the form visible and
 * decides whether Erase All appears; ShowBold sizes the columns and bolds the marked rows. Apply
 * only raises the product's ReqDaqXfer flag; the per-row choices stay readable through
 * Transfer(idx) and Delete(idx). Clicking the header of column 2 or 3 toggles that checkbox on
 * every row. Closing hides the form rather than disposing it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

namespace ZendaTia
{
    public class RecordingForm : Form
    {
        IContainer components;
        DataGridView dgvRec;
        Button buOK, buCancel;
        Button buErase;
        Label txtFreeSpace;

        ProductForm ParentProduct;
        public BindingList<DaqTransferGui> DaqTranferList;

        DataGridViewTextBoxColumn NameColumn;
        DataGridViewTextBoxColumn SizeColumn;
        DataGridViewCheckBoxColumn TransferColumn;
        DataGridViewCheckBoxColumn DeleteColumn;

        /// <summary>
        /// Value the next header click writes to every row; flipped after each click, so clicks
        /// alternate between checking all and clearing all.
        /// </summary>
        bool transfer_check = true;
        bool delete_check = true;
        /// <summary>
        /// Created on the first ShowBold that has columns and then shared by every bold row.
        /// </summary>
        DataGridViewCellStyle BoldStyle;

        //--------------------------------------------------------------------------------
        public RecordingForm(ProductForm MyParent)
        {
            InitializeComponent ();

            ParentProduct = MyParent;
            Icon = MyParent.main_hub.IxmetorIcon;

            Visible = false;
        }

        //-----------------------------------------------------------------------
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            FormClosingEventArgs fe = e as FormClosingEventArgs;
            // Also hides when the reason is None, besides a user close; other reasons let the
            // close proceed.
            if (fe == null || fe.CloseReason == CloseReason.UserClosing || fe.CloseReason == CloseReason.None)
            {
                Visible = false;
                e.Cancel = true;    // this cancels the close event.
            }
             base.OnClosing(e);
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

        public void ShowBold()
        {
            // Requires the four grid columns generated from the bound list; before that, the call
            // does nothing.
            if (dgvRec != null && dgvRec.ColumnCount > 3)
            {
                // The name column takes whatever width remains; the other three get fixed pixel
                // widths.
                dgvRec.Columns[0].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
                dgvRec.Columns[1].Width = 33;
                dgvRec.Columns[2].Width = 52;
                dgvRec.Columns[3].Width = 44;

                if (BoldStyle == null)
                {
                    BoldStyle = new DataGridViewCellStyle();
                    BoldStyle.Font = new Font(FontFamily.GenericSansSerif, 9, System.Drawing.FontStyle.Bold);
                }

                int i = 0;
                foreach (DaqTransferGui guiLine in DaqTranferList)
                {
                    // Grid row i is list item i through the binding; the RowCount check skips rows
                    // the grid does not yet have.
                    if (guiLine.isBold() && dgvRec.RowCount > i)
                    {
                        dgvRec.Rows[i].DefaultCellStyle = BoldStyle;
                    }
                    i++;
                }
            }
        }
        
        //-----------------------------------------------------------------------
        public void ShowForm()
        {
            Visible = true;

            // Erase All shows only for MffVersion 4 or higher; for example, version 3 hides it.
            if (ParentProduct.MffVersion >= 4)
            {
                buErase.Visible = true;
            }
            else
            {
                buErase.Visible = false;
            }
        }

        //-----------------------------------------------------------------------
        void buErase_Click(object sender, EventArgs e)
        {
            Visible = false;

            // Hides first; the form asks for no confirmation before the erase request.
            ParentProduct.DaqEraseRecordings();
        }

        //-----------------------------------------------------------------------
        void buOK_Click(object sender, EventArgs e)
        {
            Visible = false;

            // Starts nothing itself: it sets a flag on the product, and the checkbox choices stay
            // in DaqTranferList.
            ParentProduct.ReqDaqXfer = true;
        }

        //-----------------------------------------------------------------------
        void buCancel_Click(object sender, EventArgs e)
        {
            Visible = false;
        }

        //-----------------------------------------------------------
        public int FreeSpace
        {
            set
            {
                // Write-only; for example, 2048 gives "Free Space: 2048 KB".
                txtFreeSpace.Text = "Free Space: " + value.ToString() + " KB";
             }
        }
            //-----------------------------------------------------------

        //-----------------------------------------------------------------------
        public void RemoveAllRows()
        {
            // The grid follows the BindingList, so its rows clear too.
            DaqTranferList.Clear();
        }

        //-----------------------------------------------------------------------
        public void AddRow(string fn, int size, bool bold)
        {
            DaqTranferList.Add(new DaqTransferGui(fn, size, bold));
        }

        //-----------------------------------------------------------------------
        public bool Transfer(int idx)
        {
            bool transfer = false;

            // An index out of range, such as -1 or Count, reports false.
            if (idx >= 0 && idx < DaqTranferList.Count)
            {
                transfer = DaqTranferList[idx].Transfer;
            }

            return transfer;
        }

        //-----------------------------------------------------------------------
        public bool Delete(int idx)
        {
            bool delete = false;

            // Same bounds rule as Transfer: an out-of-range index gives false.
            if (idx >= 0 && idx < DaqTranferList.Count)
            {
                delete = DaqTranferList[idx].Delete;
            }

            return delete;
        }


        //-----------------------------------------------------------------------
        void dgvRec_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            // A RowIndex of -1 means the header row; clicks on data cells are left to the grid's
            // own checkbox handling.
            if (e.RowIndex == -1)
            {
                // first check header buttons
                if (e.ColumnIndex == 2)
                {
                    foreach (DaqTransferGui guiLine in DaqTranferList)
                    {
                        guiLine.Transfer = transfer_check;
                    }
                    transfer_check = !transfer_check;

                    // Repaints so the grid shows the values just written to every row.
                    dgvRec.Invalidate();

                }
                if (e.ColumnIndex == 3)
                {
                    foreach (DaqTransferGui guiLine in DaqTranferList)
                    {
                        guiLine.Delete = delete_check;
                    }
                    delete_check = !delete_check;

                    dgvRec.Invalidate();
                }
            }
        }

        //--------------------------------------------------------------------------------------------
        void RecordingForm_Load(object sender, EventArgs e)
        {
            Point MyNewPosition = new Point();

            // The screen.
            MyNewPosition.X = this.Location.X + this.buOK.Location.X + (this.buOK.Size.Width / 2);

            // The dialog.
            MyNewPosition.Y = this.Location.Y + this.buOK.Location.Y + (this.buOK.Size.Height / 2) + 25;

            Cursor.Position = MyNewPosition; 

            // Focus on Apply lets Enter apply at once; Apply is also the AcceptButton.
            buOK.Focus();
        }
        
        //------------------------------------------------------------------------------------------
        bool ConvertToBoolean(object data)
        {
            bool b = false;
            try
            {
                // Values that Convert.ToBoolean rejects, such as the string "yes", give false
                // instead of an exception.
                b = Convert.ToBoolean(data);
            }
            catch { }

            return b;
        }
        
        //--------------------------------------------------------------------------------------------
        void InitializeComponent()
        {
            this.dgvRec = new DataGridView();
            this.NameColumn = new DataGridViewTextBoxColumn();
            this.SizeColumn = new DataGridViewTextBoxColumn();
            this.TransferColumn = new DataGridViewCheckBoxColumn();
            this.DeleteColumn = new DataGridViewCheckBoxColumn();
            this.buErase = new Button();
            this.buOK = new Button();
            this.buCancel = new Button();
            this.txtFreeSpace = new Label();
            this.SuspendLayout();

            this.dgvRec.AllowUserToAddRows = false;
            this.dgvRec.AllowUserToDeleteRows = false;
            this.dgvRec.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;
            this.dgvRec.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvRec.Location = new System.Drawing.Point(12, 12);
            this.dgvRec.Name = "dgvRec";
            this.dgvRec.RowHeadersVisible = false;

            this.dgvRec.Size = new System.Drawing.Size(374, 210);
            this.dgvRec.TabIndex = 0;
            this.dgvRec.CellClick += new DataGridViewCellEventHandler(this.dgvRec_CellClick);

            DaqTranferList = new BindingList<DaqTransferGui>();
            dgvRec.DataSource = DaqTranferList;

            // 
            // buErase
            // 
            this.buErase.Location = new System.Drawing.Point(147, 228);
            this.buErase.Name = "buErase";
            this.buErase.Size = new System.Drawing.Size(75, 23);
            this.buErase.TabIndex = 3;
            this.buErase.Text = "Erase All";
            this.buErase.UseVisualStyleBackColor = true;
            this.buErase.Visible = false;
            this.buErase.Click += new System.EventHandler(this.buErase_Click);

            // 
            // buOK
            // 
            this.buOK.Location = new System.Drawing.Point(229, 228);
            this.buOK.Name = "buOK";
            this.buOK.Size = new System.Drawing.Size(76, 23);
            this.buOK.TabIndex = 0;
            this.buOK.Text = "Apply";
            this.buOK.UseVisualStyleBackColor = true;
            this.buOK.Click += new System.EventHandler(this.buOK_Click);
            // 
            // buCancel
            // 
            this.buCancel.Location = new System.Drawing.Point(311, 228);
            this.buCancel.Name = "buCancel";
            this.buCancel.Size = new System.Drawing.Size(75, 23);
            this.buCancel.TabIndex = 2;
            this.buCancel.Text = "Cancel";
            this.buCancel.UseVisualStyleBackColor = true;
            this.buCancel.Click += new System.EventHandler(this.buCancel_Click);
            //
            // txtFreeSpace
            //
            this.txtFreeSpace.AutoSize = true;
            this.txtFreeSpace.Location = new System.Drawing.Point(12, 233);
            this.txtFreeSpace.Name = "txtFreeSpace";
            this.txtFreeSpace.Size = new System.Drawing.Size(68, 13);
            this.txtFreeSpace.TabIndex = 3;
            this.txtFreeSpace.Text = "Free Space: ";
            // 
            // RecordingForm
            // 
            this.AcceptButton = this.buOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buCancel;
            this.ClientSize = new System.Drawing.Size(398, 262);
            this.Controls.Add(this.txtFreeSpace);
            this.Controls.Add(this.buCancel);
            this.Controls.Add(this.buOK);
            this.Controls.Add(this.buErase);
            this.Controls.Add(this.dgvRec);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "RecordingForm";
            this.StartPosition = FormStartPosition.Manual;
            this.Text = "Data Acquisition Recordings";
            this.Load += new System.EventHandler(this.RecordingForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

            TopMost = true;
            this.WindowState = FormWindowState.Normal;
            this.Visible = true;
            TopMost = false;
        }
    }

    /// <summary>
    /// One grid row. The grid builds its columns from the public properties, so isBold, being a
    /// method, gets no column.
    /// </summary>
    public class DaqTransferGui : INotifyPropertyChanged
	{
        private string _FileName = "";
        private string _FileSize = "";
        private bool _Transfer = false;
        private bool _Delete = false;

        public event PropertyChangedEventHandler PropertyChanged;

        private bool _Bold = false;

        public DaqTransferGui(string MyFileName, int MyFileSize, bool MyBold)
        {
            _FileName = MyFileName;
            // The size is kept as display text; for example, 120 becomes "120 KB".
            _FileSize = MyFileSize.ToString() + " KB";
            // Bold rows start with Transfer already checked; the others start unchecked.
            _Transfer = MyBold;

            _Delete = false;
            _Bold = MyBold;
        }

        public string FileName
        {
            get
            {
                // Null is replaced by an empty string, so the grid never receives null.
                if (_FileName == null)
                {
                    _FileName = "";
                }
                return _FileName;
            }
            set
            {
                // A null assignment is stored as an empty string.
                if (value == null)
                {
                    value = "";
                }

                if (value != _FileName)
                {
                    _FileName = value;
                }
            }
        }
        
        public string FileSize
        {
            get
            {
                if (_FileSize == null)
                {
                    _FileSize = "";
                }
                return _FileSize;
            }
            set
            {
                if (value == null)
                {
                    value = "";
                }

                if (value != _FileSize)
                {
                    _FileSize = value;
                }

            }
        }

        public bool Transfer
        {
            get { return _Transfer; }
            set
            {
                if (value != _Transfer)
                {
                    _Transfer = value;
                }
            }
        }

        public bool Delete
        {
            get { return _Delete; }
            set
            {
                if (value != _Delete)
                {
                    _Delete = value;
                }
            }
        }

        void NotifyPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Read by ShowBold to choose which rows get the bold style.
        /// </summary>
        public bool isBold()
        {
            return this._Bold;
        }
    };
}
