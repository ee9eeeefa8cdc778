/*
 * Shows Bluetooth devices in two bound grids, "Scanned" above and "Paired" below, for the owning
 * ProductForm, and drives the device through ParentProduct.ProductSendMsg with semicolon-separated
 * "0B.." commands of type "PGN". Replies come back through the public BtScanData/BtScanEnd,
 * BTPairData/BTPairEnd, BTPairResult and BTEnableResult methods. These split the reply text on ';'
 * and ','; data lines are buffered in BtScanList/BtPairList and copied into the grid lists when
 * the matching end message arrives. An outside caller drives TicTimer, which animates the scan
 * caption and follows the connection label, while two one-second WinForms timers count down a
 * reply timeout and the life of a toast message. Closing by the user is turned into hiding, and
 * BtItem is the row type shown in both grids, while CloseForm is a separate topmost window showing
 * a closing message.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Collections.Generic;

namespace ZendaTia
{
	/// <summary>
	/// All controls are built in the constructor: TopSplit holds the title, on/off combo and
	/// discovery warning above MainSplit, whose two halves each split into a grid panel and a
	/// button strip.
	/// </summary>
	public class BlueToothForm : Form
	{
		/// <summary>
		/// Set once in the constructor and dereferenced there and in most handlers, so a null owner
		/// is not supported.
		/// </summary>
		private ProductForm ParentProduct;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.SplitContainer TopSplit;
		private System.Windows.Forms.SplitContainer MainSplit;
		private System.Windows.Forms.SplitContainer UpperSplit;
		private System.Windows.Forms.SplitContainer LowerSplit;
		private ComboBox OnOffCombo;
		private Label TopTitle;
		private Label UpperTitle;
		private Label LowerTitle;
		private System.Windows.Forms.DataGridView UpperGrid;
		private System.Windows.Forms.DataGridView LowerGrid;
		private System.Windows.Forms.Button Pair_Button;
		private System.Windows.Forms.Button Scan_Button;
		private System.Windows.Forms.Button UnPair_Button;
		private System.Windows.Forms.Button Cancel_Button;
		/// <summary>
		/// Both lists are grid DataSources, so adding, clearing or changing a BtItem's Devices
		/// value updates the matching grid at once.
		/// </summary>
		public  BindingList<BtItem> UpperDataList;
		public  BindingList<BtItem> LowerDataList;
		/// <summary>
		/// Buffers filled one line at a time by BtScanData/BTPairData and emptied after
		/// BtScanEnd/BTPairEnd copy them into the grid lists.
		/// </summary>
		public  List<BtData>          BtScanList = new List<BtData>();
		public  List<BtData>          BtPairList = new List<BtData>();
		/// <summary>
		/// Runs only after StartBTDialogtimer has attached its Tick handler and set a 1000 ms
		/// interval; BTTimedOut closes the toast it opens.
		/// </summary>
		public  System.Windows.Forms.Timer BTdialogOpenTimer = new System.Windows.Forms.Timer();
		public  System.Windows.Forms.Timer BTTimedOut        = new System.Windows.Forms.Timer();
		/// <summary>
		/// Ticks left before "Bluetooth timed out": from 15, ticks 1 to 15 count down to 0 and tick
		/// 16 fires the timeout, about 16 s at 1000 ms.
		/// </summary>
		private int counter                                  = 15;
		/// <summary>
		/// Ticks before the toast is hidden: 2 becomes 1, then 0, and the third tick hides it.
		/// </summary>
		private int counterTimedOut                          = 2;
		public  FormTimedMsg TimedMsgBox 					 = new FormTimedMsg();
		private Font BtFont;
		public bool ScanInProgress = false;
		/// <summary>
		/// Runs 0 to 15 while scanning; a value of 16 marks that the "Scanned" caption has already
		/// been written once.
		/// </summary>
		public int  ScanBlinkCnt   = 0;
		/// <summary>
		/// Row in UpperDataList being paired, or -1 before any pairing; RemovePairText checks its
		/// bounds again because the list may have been cleared since.
		/// </summary>
		private int PairRow = -1;
		
		private LinkLabel WarnLabel;
		private PictureBox pictureBox1;
		/// <summary>
		/// Counts StartBTDialogtimer calls; BTEnableResult calls it only while this is 0, so the
		/// Tick handler is attached just once.
		/// </summary>
		private int numberOfDialogEnabled = 0;
		/// <summary>
		/// Cleared by a non-empty scan end reply; while it stays true the dialog timer keeps
		/// counting and BlinkScanButton shows "Timed Out" once scanning stops.
		/// </summary>
		public bool enableBTDialogTimer;
		/// <summary>
		/// Cleared by a non-empty pair end reply; while true, the dialog timer marks the Paired
		/// caption "Timed Out" from its fourth tick on.
		/// </summary>
		public bool enableBTDialogTimerPaired;

		/// <summary>
		/// Counts toasts shown; only the first one sets up the BTTimedOut handler and interval.
		/// </summary>
		private int counteforUSbToast;
		
		public BlueToothForm(ProductForm MyParent)
		{
			ParentProduct = MyParent;
			// Owning by the ProductForm keeps this window tied to it.
			this.Owner = ParentProduct;
			
			FormBorderStyle = FormBorderStyle.Sizable;
			MaximizeBox = false;
			MinimizeBox = false;
			Text        = "BlueTooth Devices";
			
			// Starts hidden; ShowBtBox makes it visible, and only when the USB check passes.
			this.Visible    = false;
            this.Size = new Size(400, 490);
            this.Icon = ParentProduct.main_hub.IxmetorIcon;

			// Must run before the labels are built because they take BtFont.
			InitBtFont();
			
			//**************************************************************
			// Create the splitter controls and add to the form
			//**************************************************************
			
			this.TopSplit = new System.Windows.Forms.SplitContainer();
			this.Controls.Add(this.TopSplit);
			
			this.TopSplit.Location = new System.Drawing.Point(0, 0);
			this.TopSplit.Size     = new System.Drawing.Size(768, 680);
			
			this.TopSplit.Dock = System.Windows.Forms.DockStyle.Fill;
			this.TopSplit.Orientation = System.Windows.Forms.Orientation.Horizontal;
			this.TopSplit.SplitterDistance = 70;
			this.TopSplit.SplitterWidth = 6;
			this.TopSplit.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.TopSplit.IsSplitterFixed = true;
			this.TopSplit.Name = "TopSplit";
			
			this.MainSplit = new System.Windows.Forms.SplitContainer();
			this.TopSplit.Panel2.Controls.Add(this.MainSplit);
			
			this.MainSplit.Location = new System.Drawing.Point(0, 0);
			this.MainSplit.Size     = new System.Drawing.Size(768, 576);
			
			this.MainSplit.Dock = System.Windows.Forms.DockStyle.Fill;
			this.MainSplit.Orientation = System.Windows.Forms.Orientation.Horizontal;
			this.MainSplit.SplitterDistance = 186;
			this.MainSplit.SplitterWidth = 6;
			this.MainSplit.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.MainSplit.IsSplitterFixed = true;
			this.MainSplit.Name = "MainSplit";
			
			this.UpperSplit = new System.Windows.Forms.SplitContainer();
			this.MainSplit.Panel1.Controls.Add(this.UpperSplit);
			
			this.UpperSplit.Location = new System.Drawing.Point(0, 0);
			this.UpperSplit.Size     = new System.Drawing.Size(768, 576);
			
			this.UpperSplit.Dock = System.Windows.Forms.DockStyle.Fill;
			this.UpperSplit.Orientation = System.Windows.Forms.Orientation.Horizontal;
			this.UpperSplit.SplitterDistance = 130;
			// Keeps the grid panel's height fixed when the form is resized, so the button strip
			// below it takes up the change.
			this.UpperSplit.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
			this.UpperSplit.SplitterWidth = 1;
			this.UpperSplit.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.UpperSplit.IsSplitterFixed = true;
			this.UpperSplit.Name = "ActiveSplit";

			this.LowerSplit = new System.Windows.Forms.SplitContainer();
			this.MainSplit.Panel2.Controls.Add(this.LowerSplit);
			
			this.LowerSplit.Location = new System.Drawing.Point(0, 0);
			this.LowerSplit.Size     = new System.Drawing.Size(768, 580);
			
			this.LowerSplit.Dock = System.Windows.Forms.DockStyle.Fill;
			this.LowerSplit.Orientation = System.Windows.Forms.Orientation.Horizontal;
			this.LowerSplit.SplitterDistance = 130;
			this.LowerSplit.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
			this.LowerSplit.SplitterWidth = 1;
			this.LowerSplit.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.LowerSplit.IsSplitterFixed = true;
			this.LowerSplit.Name = "HistorySplit";

			// Bluetooth Label
            this.TopTitle = new Label();
            this.TopSplit.Panel1.Controls.Add(this.TopTitle);
            this.TopTitle.Location = new System.Drawing.Point(0, 0);
            this.TopTitle.Size     = new System.Drawing.Size(180, 34);
            this.TopTitle.Name     = "TopTitle";
            this.TopTitle.TextAlign = ContentAlignment.MiddleRight;
            this.TopTitle.Font      = BtFont;
            this.TopTitle.Text = "Bluetooth";

			// On Off combobox
            this.OnOffCombo = new ComboBox();
            this.TopSplit.Panel1.Controls.Add(this.OnOffCombo);
            this.OnOffCombo.Location = new System.Drawing.Point(200, 8);
            this.OnOffCombo.Size     = new System.Drawing.Size(50, 30);
            this.OnOffCombo.FlatStyle = FlatStyle.Standard;
            this.OnOffCombo.BackColor = System.Drawing.SystemColors.Control;
            this.OnOffCombo.Name = "OnOffCombo";
            this.OnOffCombo.Items.Add("OFF");
            this.OnOffCombo.Items.Add("ON");
            // Index 0 is OFF and 1 is ON; the index itself is what DropDownClosed sends to the
            // device.
            this.OnOffCombo.SelectedIndex = 0;
            this.OnOffCombo.DropDownStyle = ComboBoxStyle.DropDownList;
			// Fires whenever the list closes, even with an unchanged choice, so the command is
			// sent again in that case.
			this.OnOffCombo.DropDownClosed += new EventHandler(OnOffCombo_DropDownClosed);
			
			// Warning Link label
			this.WarnLabel = new LinkLabel();
            this.TopSplit.Panel1.Controls.Add(this.WarnLabel);
            this.WarnLabel.Location = new System.Drawing.Point(60, 40);
            this.WarnLabel.Size = new System.Drawing.Size(340, 20);
            this.WarnLabel.Text = "Bluetooth discovery must be enabled. Learn more.";
            this.WarnLabel.Name = "WarnLabel";
            this.WarnLabel.Font = this.Font;
            this.WarnLabel.LinkClicked += new LinkLabelLinkClickedEventHandler(WarnLabel_LinkClicked);
            
            // picture box
            this.pictureBox1 = new PictureBox();
            this.TopSplit.Panel1.Controls.Add(this.pictureBox1);
            this.pictureBox1.Location = new Point(20, 30);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new Size(32, 32);
            this.pictureBox1.Image = SystemIcons.Warning.ToBitmap();
            
            // Upper grid (wrt display position)
            this.UpperGrid = new System.Windows.Forms.DataGridView();
            this.UpperGrid.Name     = "MonSelView";
			
			this.UpperSplit.Panel1.Controls.Add(this.UpperGrid);
			this.UpperGrid.AllowUserToAddRows    = false;
			this.UpperGrid.AllowUserToDeleteRows = false;
			this.UpperGrid.AutoSizeColumnsMode   = DataGridViewAutoSizeColumnsMode.Fill;
			this.UpperGrid.AutoSizeRowsMode      = DataGridViewAutoSizeRowsMode.AllCells;
			this.UpperGrid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.UpperGrid.Location              = new System.Drawing.Point(3, 3);
			this.UpperGrid.RowHeadersVisible     = false;
			this.UpperGrid.GridColor   = Color.White;
			this.UpperGrid.BackColor   = Color.White;
			this.UpperGrid.BackgroundColor = Color.White;
			this.UpperGrid.Dock        = DockStyle.Fill;
			this.UpperDataList = new BindingList<BtItem>();
            // Columns are made from the public properties of BtItem, and Devices is the only one,
            // so each grid shows a single "Devices" column.
            this.UpperGrid.DataSource           = this.UpperDataList;
            this.UpperGrid.ShowCellToolTips     = false;
            this.UpperGrid.MultiSelect          = false;
            this.UpperGrid.SelectionMode        = DataGridViewSelectionMode.FullRowSelect;
            // A double-click goes through the same StartPair path as the Pair button.
            this.UpperGrid.CellMouseDoubleClick += new DataGridViewCellMouseEventHandler(this.UpperGrid_CellMouseDoubleClick);
            
            // Text below it
            this.UpperTitle = new Label();
            this.UpperSplit.Panel2.Controls.Add(this.UpperTitle);
            this.UpperTitle.Location = new System.Drawing.Point(130, 0);
            this.UpperTitle.Size     = new System.Drawing.Size(130, 30);
            this.UpperTitle.Name     = "UpperTitle";
            this.UpperTitle.TextAlign = ContentAlignment.MiddleLeft;
            this.UpperTitle.Font      = BtFont;
            this.UpperTitle.Text = "Scanned";
            
			// Lower grid
            this.LowerGrid = new System.Windows.Forms.DataGridView();
            this.LowerGrid.Name     = "MonSelView";
			
			this.LowerSplit.Panel1.Controls.Add(this.LowerGrid);
			this.LowerGrid.AllowUserToAddRows    = false;
			this.LowerGrid.AllowUserToDeleteRows = false;
			this.LowerGrid.AutoSizeColumnsMode   = DataGridViewAutoSizeColumnsMode.Fill;
			this.LowerGrid.AutoSizeRowsMode      = DataGridViewAutoSizeRowsMode.AllCells;
			this.LowerGrid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.LowerGrid.Location              = new System.Drawing.Point(3, 3);
			this.LowerGrid.RowHeadersVisible     = false;
			this.LowerGrid.GridColor   = Color.White;
			this.LowerGrid.BackColor   = Color.White;
			this.LowerGrid.BackgroundColor = Color.White;
			this.LowerGrid.Dock        = DockStyle.Fill;
			this.LowerDataList = new BindingList<BtItem>();
            this.LowerGrid.DataSource           = this.LowerDataList;
            this.LowerGrid.ShowCellToolTips     = false;
            this.LowerGrid.MultiSelect          = false;
            this.LowerGrid.SelectionMode        = DataGridViewSelectionMode.FullRowSelect;
           
            // Text below it
            this.LowerTitle = new Label();
            this.LowerSplit.Panel2.Controls.Add(this.LowerTitle);
            this.LowerTitle.Location = new System.Drawing.Point(140, 0);
            this.LowerTitle.Size     = new System.Drawing.Size(100, 30);
            this.LowerTitle.Name     = "LowerTitle";
            this.LowerTitle.TextAlign = ContentAlignment.MiddleCenter;
            this.LowerTitle.Font      = BtFont;
            this.LowerTitle.Text = "Paired";

			this.Pair_Button = new System.Windows.Forms.Button();
			this.UpperSplit.Panel2.Controls.Add(this.Pair_Button);
			this.Pair_Button.Location            = new System.Drawing.Point(20, 6);
			this.Pair_Button.Name                = "Connect_Button";
			this.Pair_Button.Size                = new System.Drawing.Size(80, 30);
			this.Pair_Button.Text                = "Pair";
			this.Pair_Button.UseVisualStyleBackColor = true;
			this.Pair_Button.Click += new System.EventHandler(this.Pair_Button_Click);
			
			this.Scan_Button = new System.Windows.Forms.Button();
			this.UpperSplit.Panel2.Controls.Add(this.Scan_Button);
			this.Scan_Button.Location            = new System.Drawing.Point(280, 6);
			this.Scan_Button.Name                = "Connect_Button";
			this.Scan_Button.Size                = new System.Drawing.Size(80, 30);
			this.Scan_Button.Text                = "Refresh";
			this.Scan_Button.UseVisualStyleBackColor = true;
			this.Scan_Button.Click += new System.EventHandler(this.Scan_Button_Click);
			
			this.UnPair_Button = new System.Windows.Forms.Button();
			this.LowerSplit.Panel2.Controls.Add(this.UnPair_Button);
			this.UnPair_Button.Location          = new System.Drawing.Point(20, 6);
			this.UnPair_Button.Name              = "UnPair_Button";
			this.UnPair_Button.Size              = new System.Drawing.Size(80, 30);
			this.UnPair_Button.Text              = "UnPair All";
			this.UnPair_Button.UseVisualStyleBackColor = true;
			this.UnPair_Button.Click += new System.EventHandler(this.UnPair_Button_Click);			
			
			this.Cancel_Button = new System.Windows.Forms.Button();
			this.LowerSplit.Panel2.Controls.Add(this.Cancel_Button);
			this.Cancel_Button.Location = new System.Drawing.Point(280, 6);
			this.Cancel_Button.Name = "Cancel_Button";
			this.Cancel_Button.Size = new System.Drawing.Size(80, 30);
			this.Cancel_Button.Text = "Cancel";
			this.Cancel_Button.UseVisualStyleBackColor = true;
			this.Cancel_Button.Click += new System.EventHandler(this.Cancel_Button_Click);

			this.Icon = ParentProduct.main_hub.IxmetorIcon;
			
			// Scan, Pair and UnPair start disabled; a scan end, a pair result, SetBtEnable or a
			// connected tick turns them back on.
			EnableButtons(0);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		
		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			// Returning true consumes Escape so it is not passed on to the focused control.
			if (keyData.Equals(Keys.Escape))
			{
				DialogResult = DialogResult.Cancel;
				return true;
			}
			
			return base.ProcessCmdKey(ref msg, keyData);
		}
		
		void OnOffCombo_DropDownClosed(object sender, EventArgs e)
		{
			int SelectedOnOffIndex = this.OnOffCombo.SelectedIndex;
			// Index as two hex digits: OFF sends "0B08;00;", ON sends "0B08;01;".
			ParentProduct.ProductSendMsg("0B08;" + SelectedOnOffIndex.ToString("X02") + ";", "PGN");
			EnableButtons(0);
			UpperDataList.Clear();
			LowerDataList.Clear();
			// Switching ON sets ScanInProgress, so the next TicTimer call starts the "Scanning"
			// animation.
			if (SelectedOnOffIndex == 0)  // off
			{
				ScanInProgress = false;
			}
			else
			{
				ScanInProgress = true;
			}
		}

		/// <summary>
		/// Resets the countdown and any "Timed Out" on the Paired caption before restarting the
		/// timer, which only ticks if StartBTDialogtimer has already attached its handler.
		/// </summary>
		void Scan_Button_Click(object sender, EventArgs e)
		{
			// send start scan
			StartBtScan();
			counter = 15;
			this.LowerTitle.Text = "Paired";
			this.LowerTitle.ForeColor = Color.Black;
			BTdialogOpenTimer.Start();
		}
		
		void WarnLabel_LinkClicked(object sender, EventArgs e)
		{
			EnableDiscovery();
		}
		
		/// <summary>
		/// Modal helper dialog; only an OK result with the first button pushed launches control.exe
		/// from the system folder, and the dialog is disposed afterwards because ShowDialog does
		/// not dispose it.
		/// </summary>
		private void EnableDiscovery()
		{
			DialogDiscovery rdbox = new DialogDiscovery(ParentProduct.main_hub);
			rdbox.pictureBox1.Image = SystemIcons.Exclamation.ToBitmap();
			rdbox.Text              = "Bluetooth discovery";
			rdbox.label1.Text       = "To Enable Discovery of this PC.\nRight click on the Bluetooth device.\nSelect Bluetooth settings.\nEnable discovery.";
			rdbox.button1.Text      = "&Show Devices";
			rdbox.Button1Key        = 'S';
			
			rdbox.button2.Text      = "&CANCEL";
			rdbox.Button2Key        = 'C';
			if (rdbox.ShowDialog() == DialogResult.OK)
			{
				if (rdbox.ButtonPushed == 1)
				{
					string windownsFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.System);
					string filePath = Path.Combine(windownsFolderPath, @"control.exe");
					// this is the command that opens the bluetooth devices
					System.Diagnostics.Process.Start(filePath, "/name Microsoft.DevicesAndPrinters");
				}
			}
			rdbox.Dispose();
		}

		/// <summary>
		/// Any non-empty reply stops the timeout; the buffered scan lines are then moved into the
		/// upper list through ParentProduct.BlueToothBox and the buttons are enabled.
		/// </summary>
		public void BtScanEnd(String Buff)
		{
			if(Buff.Length > 0)
				   enableBTDialogTimer = false;
			// Filling the list goes ahead even when ShowBtBox returns early and leaves the window
			// hidden.
			ShowBtBox();

			this.UpperTitle.ForeColor = Color.Black;
			this.UpperTitle.Text = "Scanned";
			ClearUpperText();
			foreach(var btData in BtScanList)
			{
				ParentProduct.BlueToothBox.AppendUpperText(btData.Mac,btData.Name);
			}
			BtScanList.Clear();
			ScanInProgress = false;
			EnableButtons(1);
			
		}
		
		/// <summary>
		/// Accepts only replies with at least three ';' fields whose second field has at least
		/// three ',' parts, e.g. "X;AA,Phone,1;" gives ["X","AA,Phone,1",""] and then
		/// BtData("AA","Phone","1"); other lines are dropped without notice.
		/// </summary>
		public void BtScanData(String Buff)
		{
			string[] ParseSplit = Buff.Split(new char[] {';'});
			if (ParseSplit.Length > 2)
			{
				string[] Parse1 = ParseSplit[1].Split(new char[] { ',' });
				if (Parse1.Length > 2)
				{
					BtScanList.Add(new BtData(Parse1[0], Parse1[1],Parse1[2])); 	
				}
			}			
		}
		
		public void  BTPairData(String Buff)
		{
			string[] ParseSplit = Buff.Split(new char[] {';'});
			if (ParseSplit.Length > 2)
			{
				string[] Parse1 = ParseSplit[1].Split(new char[] { ',' });
				if (Parse1.Length > 2)
				{
					BtPairList.Add(new BtData( Parse1[0], Parse1[1], Parse1[2]) ); 	
				}
			}
		}

		/// <summary>
		/// Mirrors BtScanEnd for the paired list but leaves ScanInProgress and the buttons as they
		/// are.
		/// </summary>
		public void  BTPairEnd(String Buff)
		{
			if(Buff.Length > 0)
				   enableBTDialogTimerPaired = false;
			this.LowerTitle.Text = "Paired";
			this.LowerTitle.ForeColor = Color.Black;
			ParentProduct.BlueToothBox.ShowBtBox();
			ParentProduct.BlueToothBox.ClearLowerText();
			foreach(var btData in BtPairList)
			{
				ParentProduct.BlueToothBox.AppendLowerText(btData.Mac,btData.Name);
			}
			BtPairList.Clear();
		}
		/// <summary>
		/// Field 1 is read as an int and 0 means success; IntParm3 starts at 0 and TryParse writes
		/// 0 on failure, so a short or unparsable reply also takes the success branch.
		/// </summary>
		public void BTPairResult(String Buff)
		{
			String PairResult =   "Bluetooth pair failed";
			int IntParm3 = 0;
			
			string[] ParseSplit = Buff.Split(new char[] {';'});
			if (ParseSplit.Length > 2)
			{
				int.TryParse(ParseSplit[1],out IntParm3);
			}
			if(IntParm3 == 0)
			{
				ParentProduct.BlueToothBox.HideBox();
				PairResult = "Bluetooth pair successful";
			}
			// Shows the toast for 20 as the duration argument, then re-enables buttons and strips
			// the "Pairing" suffix from the pending row.
			ParentProduct.ShowTimedMessage(PairResult,20);
			EnableButtons(1);
			RemovePairText();
		}

		/// <summary>
		/// Resets the countdown, attaches the dialog timer handler only on the first call, starts
		/// it, and shows the box before parsing; a nonzero enable value also marks a scan as
		/// running.
		/// </summary>
		public void BTEnableResult(String Buff)
		{
			counter = 15;
			if(numberOfDialogEnabled == 0)
			{
				StartBTDialogtimer();
			}
			BTdialogOpenTimer.Start();
			ParentProduct.BlueToothBox.ShowBtBox();
			int EnableParm = 0;
			
			string[] ParseSplit = Buff.Split(new char[] {';'});
			if (ParseSplit.Length > 2)
			{
				int.TryParse(ParseSplit[1],out EnableParm);
				ParentProduct.BlueToothBox.SetBtEnable(EnableParm);
				if(EnableParm != 0)
				{
					ScanInProgress = true;
				}
			}
		}

		/// <summary>
		/// Rebuilds Devices from Mac and Name in the same "   " format as the BtItem constructor,
		/// which drops the suffix added by StartPair.
		/// </summary>
		private void RemovePairText()
		{
			if((PairRow >= 0) && (PairRow < UpperDataList.Count))
			{
				BtItem tmp = UpperDataList[PairRow];
				if(tmp != null)
				{
					 tmp.Devices = tmp.Mac + "   " + tmp.Name;
				}
			}


		}
		/// <summary>
		/// Any nonzero value selects ON; the same value goes to EnableButtons, so 0 also disables
		/// the buttons.
		/// </summary>
		public void SetBtEnable(int Enable)
	    {
		    if(Enable == 0)
		    	OnOffCombo.SelectedIndex = 0;
		    else
		    	OnOffCombo.SelectedIndex = 1;
	    	EnableButtons(Enable);		   	    
	    }
	    

		/// <summary>
		/// Lets main_hub open the box again, then hides it and empties both grids, so stale rows
		/// are not shown on the next open.
		/// </summary>
		public  void HideBox()
		{
			if((ParentProduct != null) && (ParentProduct.main_hub != null))
			{
				ParentProduct.main_hub.EnableBlueToothOpen = true;
			}
			this.Visible = false;
			LowerDataList.Clear();
			UpperDataList.Clear();

		}

		public void ClearUpperText()
		{
			UpperDataList.Clear();
		}
		public void ClearLowerText()
		{
			LowerDataList.Clear();
		}
		
		public void AppendUpperText(string strMac, string strName)
		{
			UpperDataList.Add(new BtItem(strMac, strName));
		}

		public void AppendLowerText(string strMac, string strName)
		{
			LowerDataList.Add(new BtItem(strMac, strName));
			// Clears the row highlight that the grid puts on the current row as rows are added.
			LowerGrid.ClearSelection();
		}


		
		/// <summary>
		/// Makes a bold font 1.5 times the form font, e.g. 8.25 pt becomes 12.375 pt; if creating
		/// it throws, the plain form font is used.
		/// </summary>
		void InitBtFont()
		{
			try
			{
				BtFont = new Font(this.Font.FontFamily.Name, 1.5F * this.Font.Size, FontStyle.Bold);
			}
			catch{BtFont = this.Font;}
		}

		void StartBtScan()
		{
			// Both flags are re-armed so timeouts are reported until non-empty end replies for
			// scan and pair clear them.
			enableBTDialogTimer = true;
			enableBTDialogTimerPaired = true;
			// send start scan message
			ParentProduct.ProductSendMsg("0B01;0;01;", "PGN");
			ParentProduct.ProductSendMsg("0B01;0;02;", "PGN");
			// clear scanned list	
			UpperDataList.Clear();
			LowerDataList.Clear();
			// Start the scan text cycling
			ScanInProgress = true;
			EnableButtons(0);
		}

        /// <summary>
        /// CurrentCell is null when the grid has no rows, so nothing is sent.
        /// </summary>
        void Pair_Button_Click(object sender, EventArgs e)
        {
			if(this.UpperGrid.CurrentCell != null)
			{
	            int rowindex = this.UpperGrid.CurrentCell.RowIndex;
            	StartPair(rowindex);
			}
        }

		/// <summary>
		/// Header double-clicks give row -1, which StartPair ignores.
		/// </summary>
		void UpperGrid_CellMouseDoubleClick(object sender, DataGridViewCellMouseEventArgs e)
		{
			StartPair(e.RowIndex);
		}
		/// <summary>
		/// Sends "0B06;" plus the row's Mac, disables buttons until BTPairResult, and appends a
		/// pairing marker to the row that INotifyPropertyChanged pushes to the grid.
		/// </summary>
		void StartPair(int row)
		{
			if((row >= 0) && (row < UpperDataList.Count))
			{
				BtItem tmp = UpperDataList[row];
				if(tmp != null)
				{
					ParentProduct.ProductSendMsg("0B06;" + tmp.Mac + ";", "PGN");
					EnableButtons(0);
					tmp.Devices = tmp.Devices + "   ---- Pairing -----";
					PairRow = row;
				}
			} 
		}


        /// <summary>
        /// Both grids stay empty until later data and end replies refill them.
        /// </summary>
        void UnPair_Button_Click(object sender, EventArgs e)
        {
			ParentProduct.ProductSendMsg("0B01;0;03;", "PGN");
			UpperDataList.Clear();
			LowerDataList.Clear();
		}

        void Cancel_Button_Click(object sender, EventArgs e)
        {
			HideBox();
		}

		public void TicTimer()
		{
			BlinkScanButton();
		}
		
		/// <summary>
		/// First follows the connection label: while it says "Disconnected", each call stops the
		/// countdown and disables buttons; otherwise each call enables them, overriding earlier
		/// disables.
		/// </summary>
		private void	BlinkScanButton()
		{
			
			if(ParentProduct.BottomConnectLabel.Text.Contains("Disconnected"))
			{
				UpperTitle.ForeColor = ColorTranslator.FromHtml("#FF3232"); 
				UpperTitle.Text      = "Disconnected"; 
				ScanInProgress = false;
				counter = 15;
				BTdialogOpenTimer.Stop();
				EnableButtons(0);
			}
			else
			{
				if(UpperTitle.Text.Equals("Disconnected"))
				{
					UpperTitle.ForeColor = Color.Black; 
					UpperTitle.Text      = ""; 
				}
				EnableButtons(1);	
			}
			
			// The counter goes 1 to 15 and wraps to 0, and the caption changes only at 0, 4, 8 and
			// 12, so each dot stage lasts four calls; after a finished scan (16) the first call
			// goes to 17, wraps to 0 and shows "Scanning".
			if(ScanInProgress)
			{
				this.UpperTitle.ForeColor = Color.Blue;
				ScanBlinkCnt += 1;
				if(ScanBlinkCnt >= 16)
				{
					ScanBlinkCnt = 0;
				}
				switch(ScanBlinkCnt)
				{
					case 0:  UpperTitle.Text = "Scanning"; break;
					case 4:  UpperTitle.Text = "Scanning."; break;
					case 8:  UpperTitle.Text = "Scanning.."; break;
					case 12: UpperTitle.Text = "Scanning..."; break;
				}
			}
			else
			{
				// Setting 16 makes "Scanned" get written once per scan end instead of on every
				// call.
				if(ScanBlinkCnt < 16)
				{
					ScanBlinkCnt = 16;
					this.UpperTitle.ForeColor = Color.Black;
					UpperTitle.Text = "Scanned";
				}
				// Scanning is complete check if the timed out
				if(enableBTDialogTimer && !ParentProduct.BottomConnectLabel.Text.Contains("Disconnected"))
				{
					UpperTitle.ForeColor = ColorTranslator.FromHtml("#FF3232"); 
					UpperTitle.Text      = "Timed Out"; 
				}
			}
		}
		
		/// <summary>
		/// 0 disables and any other value enables Scan, Pair and UnPair; Cancel is left enabled.
		/// </summary>
		private void EnableButtons(int request)
		{
			bool enable = true;
			if(request == 0)
			{
				enable = false;
			}
			this.Scan_Button.Enabled = enable;
			this.Pair_Button.Enabled = enable;
			this.UnPair_Button.Enabled = enable;
		}
		
		/// <summary>
		/// Losing focus hides the box and clears both grids through HideBox.
		/// </summary>
		protected override void OnLostFocus(EventArgs e)
		{
			HideBox();
			base.OnLostFocus(e);
		}
		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			HideBox();
			// A user close is cancelled and the window is only hidden, so the same instance can be
			// shown again through ParentProduct.BlueToothBox.
			FormClosingEventArgs fe = e as FormClosingEventArgs;
			if(fe == null || fe.CloseReason == CloseReason.UserClosing)
				e.Cancel = true;				// Cancel the close
			base.OnClosing(e);
		}
		
		/// <summary>
		/// Shown only when BottomLeftLabelA mentions "USB"; otherwise a toast is shown and the form
		/// stays hidden, and if the owner or main_hub is null it is shown with no check.
		/// </summary>
		public void ShowBtBox()
		{
			if((ParentProduct != null) && (ParentProduct.main_hub != null))
			{
				if(ParentProduct.BottomLeftLabelA.Text.Contains("USB"))
				{
					ParentProduct.main_hub.EnableBlueToothOpen = false;    
				}
				else
				{
					ParentProduct.main_hub.EnableBlueToothOpen = true;
					SendUSBToast();
					return;
				}
			}

			this.Visible = true;
			this.BringToFront();
			EnableButtons(0);
		}
		
		/// <summary>
		/// Removing the handler before adding it keeps a single subscription; counterTimedOut is
		/// reset each time, so the toast hides on the third tick after the latest call.
		/// </summary>
		public void SendUSBToast()
		{
			TimedMsgBox.ShowMsg("Connect USB for Bluetooth Settings",20);
			counterTimedOut = 2;
			if(counteforUSbToast == 0)
			{
				BTTimedOut.Tick -= new System.EventHandler(BTTimedOut_Tick);
				BTTimedOut.Tick += new System.EventHandler(BTTimedOut_Tick);
				BTTimedOut.Interval = 1000;
			}
            BTTimedOut.Start();
            counteforUSbToast++;
		}

		/// <summary>
		/// The += here has no guard, so every call adds another handler; BTEnableResult limits it
		/// through numberOfDialogEnabled.
		/// </summary>
		public void StartBTDialogtimer()
		{
			enableBTDialogTimer = true;
			enableBTDialogTimerPaired = true;
			BTdialogOpenTimer.Stop();
			BTdialogOpenTimer.Interval = 1000;
            BTdialogOpenTimer.Tick += new System.EventHandler(BTdialogOpenTimer_Tick);
            numberOfDialogEnabled++;
		}

        /// <summary>
        /// Stops without a message once a non-empty scan end has arrived; otherwise counts down and
        /// shows the timeout toast at 0, ending the scan and enabling buttons.
        /// </summary>
        private void BTdialogOpenTimer_Tick(object sender, EventArgs e)
        {
			if(!enableBTDialogTimer)
			{
				BTdialogOpenTimer.Stop();
				return;
			}
			if(counter == 0)
			{
				BTdialogOpenTimer.Stop();
				TimedMsgBox.ShowMsg("Bluetooth timed out",20);
				BTTimedOut.Tick -= new System.EventHandler(BTTimedOut_Tick);
				BTTimedOut.Tick += new System.EventHandler(BTTimedOut_Tick);
				counterTimedOut = 2;
				BTTimedOut.Interval = 1000;
				BTTimedOut.Start();
				ScanInProgress = false;
				EnableButtons(1);
			}
			else
			{
				if(counter <= 12 && enableBTDialogTimerPaired)
				{
						LowerTitle.ForeColor = ColorTranslator.FromHtml("#FF3232"); 
						LowerTitle.Text      = "Timed Out"; 
				}
				counter--;
			}
		}

        /// <summary>
        /// Shared by the USB toast and the timeout toast, since both use TimedMsgBox.
        /// </summary>
        private void BTTimedOut_Tick(object sender, EventArgs e)
        {
        	if(counterTimedOut == 0)
			{
				BTTimedOut.Stop();
				TimedMsgBox.Hide();
			}
			else
			{
				counterTimedOut--;
			}
		}
	}

	/// <summary>
	/// Mac and Name are public fields, which grid binding does not turn into columns, so only
	/// Devices is shown; PropertyChanged lets the BindingList refresh a row when Devices changes.
	/// </summary>
	public class BtItem : System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public string Mac = "";
        public string Name = "";

        string _Device = "";
        public BtItem(string MyMac, string MyName)
        {
        	Mac = MyMac;
        	Name = MyName;
        	_Device = MyMac + "   " + MyName;
        }
        public string Devices
        {
            // Never returns null, so the grid cell always gets a string.
            get { if (_Device == null) _Device = ""; return _Device; }
            set
            {
                if (value == null) value = "";
                // Raises PropertyChanged only on a real change, which avoids redraws when the same
                // text is set.
                if (value != _Device)
                {
                    _Device = value;
                    NotifyPropertyChanged("Devices");
                }
            }
        }

        private  void  NotifyPropertyChanged(String name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this,  new System.ComponentModel.PropertyChangedEventArgs(name));
            }
        }

    }
	
	/// <summary>
	/// Topmost window that is visible from construction and filled by a large bold closing message.
	/// </summary>
	public class CloseForm : Form
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label CloseLabel;
		Font CloseFont;
		public CloseForm()
		{
			try
			{
				// Four times the form font size in bold; if creating it throws, the form font is
				// used.
				CloseFont = new Font(this.Font.FontFamily.Name, 4.0F * this.Font.Size, FontStyle.Bold);
			}
			catch{CloseFont = this.Font;}

			TopMost = true;
			FormBorderStyle = FormBorderStyle.Sizable;
			MaximizeBox = false;
			MinimizeBox = false;

			this.Visible   = true;
            this.Size      = new Size(600, 200);

			
			//**************************************************************
			// close label
			//**************************************************************
			
			this.CloseLabel = new System.Windows.Forms.Label();
			this.Controls.Add(this.CloseLabel);
			this.CloseLabel.BackColor = System.Drawing.Color.White;
			this.CloseLabel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.CloseLabel.Location = new System.Drawing.Point(0, 0);
			this.CloseLabel.Size = new System.Drawing.Size(800, 800);
			this.CloseLabel.Name = "ClosingText";
			this.CloseLabel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.CloseLabel.Font = CloseFont;
			this.CloseLabel.Text = "\n     Closing View4";
			// Asks the label to paint its invalid area right away instead of waiting for a later
			// paint message.
			CloseLabel.Update();
			
		}
		
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
