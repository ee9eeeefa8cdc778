/*
 * Keeps the product window's menus, status bar, polling and transfer requests in step with the
 * link to the product, builds its tab rows from tab locations, and carries one linked table onto
 * another. Most methods here act on request flags and counters that other code sets, so a request
 * usually takes effect on a later call, once the port is ready, the product is connected and the
 * Send To icon is enabled. StartXferMff requests the description and retries it, and StartXferData
 * waits for MffLoaded before it requests values. Tab rows are built once: relative locations are
 * first resolved to absolute ones, then rows 1 to 9 are added in that order, so each parent tab
 * page exists before its child row is placed on it. Upgrade files are chosen by comparing dotted
 * version strings field by field.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;

namespace ZendaTia
{
	public partial class ProductForm : WMTouchForm
	{
		/// <summary>
		/// In the file branch the order matters: EnableTransferMenuItems(false) also turns off Send
		/// To, so the two Send To lines must come after it.
		/// </summary>
		private void MenuEnable()
		{
			// Editing a file offers no upgrade items and of the transfer items only Send To, which
			// sends the file to a product picked in the select box. Saving is possible only for a
			// file.
			if(FileGuiName.Length > 0)
			{
				SaveMenuItem.Enabled = true; 
				EnableTransferMenuItems(false);
				SendToMenuItem.Enabled = true;
				SendToButtonIcon.Enabled = true;
				EnableConnectMenuItems(false);
			}
			else
			{
				SaveMenuItem.Enabled = false;
				bool connectEnable = ProductConnected && !main_hub.Connect_Hub.isUpgrading();
				EnableConnectMenuItems(connectEnable);
				// Transfer items come on only when xfer_file_idx is negative, the link is idle,
				// the product is connected and no upgrade is running.
				bool transferEnable = (xfer_file_idx < 0) && XferIdle && ProductConnected && !main_hub.Connect_Hub.isUpgrading();
				EnableTransferMenuItems(transferEnable);
			}
			// Paste is worked out again after either branch, because it depends on the selected
			// tab and not on the mode.
			PasteEnable();
		}

		/// <summary>
		/// Paste is enabled for the first page on the selected tab that is unlocked and whose kind
		/// has something copied: copied tables for a table page, copied traces for a plot page. If
		/// no page matches, Paste is disabled.
		/// </summary>
		private void PasteEnable()
		{
			string strSel = MainSelectedTab();
			foreach(PageTable table in TablePageList)
			{
				if(table.strSelectedTab == strSel)
				if(ParentProduct.main_hub.CopyTableList.Count > 0)
				{
					if(!table.PageLock)
				  	{
					  	pasteMenuItem.Enabled = true;
					  	return;
				  	}
				}
			}
			foreach(PagePlot plot in PlotPageList)
			{
				if(plot.strSelectedTab == strSel)
				if(ParentProduct.main_hub.CopyTraceList.Count > 0)
				{
					if(!plot.PageLock)
				  	{
					  	pasteMenuItem.Enabled = true;
					  	return;
					}
				}
			}
			pasteMenuItem.Enabled = false;
		}

		/// <summary>
		/// Send To is one of these items, which is why MenuEnable turns it back on after this call
		/// in file mode.
		/// </summary>
		private void EnableTransferMenuItems(bool MyEnable)
		{
			LoadMenuItem.Enabled = MyEnable;
			SendToMenuItem.Enabled = MyEnable;
			SendToButtonIcon.Enabled = MyEnable;
			LoadFromMenuItem.Enabled = MyEnable;
			LoadFromButtonIcon.Enabled = MyEnable;
			CompareMenuItem.Enabled = MyEnable;
			RecMenuItem.Enabled = MyEnable;
			RecordingsButtonIcon.Enabled = MyEnable;
			defaultMenuItem.Enabled = MyEnable;
			LoadFileButtonIcon.Enabled = MyEnable;
		}

		private void EnableConnectMenuItems(bool MyEnable)
		{
			FileUpgradeProductMenuItem.Enabled = MyEnable;
			WebUpgradeProductMenuItem.Enabled = MyEnable;
		}

		/// <summary>
		/// Passing true restores the default cursor and false shows the wait cursor.
		/// </summary>
		public void LoadCursor(bool MyEnable)
		{
			if(MyEnable) SetCursor(Cursors.Default);
			else	     SetCursor(Cursors.WaitCursor);
		}

		public void SetCursor(Cursor MyCursor)
		{
			// The cursor is assigned only when it differs, so repeated calls with the same cursor
			// change nothing.
			if(this.Cursor != MyCursor) this.Cursor = MyCursor;
		}

		/// <summary>
		/// SendXferDirty, SendXferAll and ReqMonitor use this icon as a readiness test, so their
		/// requests wait whenever MenuEnable has turned the transfer items off.
		/// </summary>
		public bool isTransferIconEnabled()
		{
			return SendToButtonIcon.Enabled;
		}

		public void UpgradeIcons(bool enabled)
		{
			FileUpgradeProductMenuItem.Enabled = enabled;
			WebUpgradeProductMenuItem.Enabled = enabled;
			// Update repaints the form at once, so the new enable state shows before control
			// returns.
			this.Update();
		}

		/// <summary>
		/// ReqFileName is a one-shot request: the file is loaded, its folder is stored as
		/// LastProductPath and saved only when the name contains a dot, and the name is cleared so
		/// the same load does not run again.
		/// </summary>
		private void LoadFile()
		{
			if(ReqFileName.Length > 0)
			{
				LoadFileAll(ReqFileName);
				if(ReqFileName.Contains("."))
				{
					LastProductPath = Path.GetDirectoryName(ReqFileName);
					SaveProductIni();
				}
				ReqFileName = "";
			}
		}

		/// <summary>
		/// Reads &lt;part number&gt;.ini from the view folder for this part number and decodes each
		/// line that starts with "UserLevel", so a later line overrides an earlier one. A missing
		/// folder or file leaves the levels as they were, and any read error is ignored.
		/// </summary>
		public void LoadProductUserLevelIni()
		{
			string strPn = GetProductPn();
			string basePath = main_hub.GetViewFilePath(strPn);
			if(Directory.Exists(basePath))
			{
				string aLine = "";
				string fooPath = basePath + "\\" + strPn + ".ini";
				if(File.Exists(fooPath))
				{
					try
					{
						using(StreamReader sw = File.OpenText(fooPath))
						{
							if(sw != null)
							{
								while((aLine = sw.ReadLine()) != null)
								{
									if(aLine.StartsWith("UserLevel")) DecodeUserLevel(aLine);
								}
							}
						}
					}
					catch
					{
					}
				}
			}
		}

		/// <summary>
		/// "UserLevel=3" splits into two parts and sets both levels to 3. A value that does not
		/// parse gives 0 through TryParse, while a line with no '=' or with more than one leaves
		/// the levels unchanged.
		/// </summary>
		private void DecodeUserLevel(string Buff)
		{
			int NewLevel = 0;
			string[] splitList; char[] splitAt = { '=' };

			splitList = Buff.Split(splitAt);
			if(splitList.Length == 2)
			{
				Int32.TryParse(splitList[1], out NewLevel);
				GuiUserLevel = NewLevel;
				RequestedUserLevel = NewLevel;
			}
		}

		/// <summary>
		/// After PlotEditTimer is started it counts up on each call and drops back to 0 when it
		/// passes 10, so a timer started at 1 reaches 0 ten calls later. While it is nonzero,
		/// SendXferAll keeps waiting.
		/// </summary>
		private void SendXferDirty()
		{
			if(PlotEditTimer > 0)
			{
				PlotEditTimer++;
				if(PlotEditTimer > 10)
				{
					PlotEditTimer = 0;
				}
			}
			if(ReqXferDirty > 0)
			{
				if(isProductPortReady())
				if(isTransferIconEnabled())
				if(ProductConnected)
				{
					// The request is cleared before the send, so a send that fails is not repeated
					// by this method.
					ReqXferDirty = 0;
					XferDirtyToTarget();
				}
			}
		}

		/// <summary>
		/// ReqXferAll is a settle counter: each call adds one, and any unmet condition sets it back
		/// to 1. Starting from 1, five calls in a row with every condition met take it to 6, and
		/// only then are all values sent.
		/// </summary>
		private void SendXferAll()
		{
			if(ReqXferAll > 0)
			{
				ReqXferAll++;
				if(!isProductPortReady()) ReqXferAll = 1;
				if(!isTransferIconEnabled()) ReqXferAll = 1;
				if(PlotEditTimer > 0) ReqXferAll = 1;
				if(!ProductConnected) ReqXferAll = 1;
				if(ReqXferAll > 5)
				{
					ReqXferAll = 0;
					if(ProductConnected)
					{
						XferAllToTarget(GetProductPn(), GetProductSn());
					}
				}
			}
		}

		/// <summary>
		/// The product is polled only while the window is visible, the transfer icon is on, the
		/// port is ready, the description and data are loaded, the Bluetooth box is hidden, fewer
		/// than 100 messages are queued to send and no file transfer is running. A pending ID
		/// request goes ahead of a monitor request.
		/// </summary>
		private void ReqMonitor()
		{
			if(this.Visible && isTransferIconEnabled() && isProductPortReady() && MffLoaded && DataLoaded &&
			   !BlueToothBox.Visible && main_hub.port_engine.XmitQueCount < 100 && xfer_file_idx < 0)
			{
				if(IdRequest)
				{
					IdRequest = false;
					ProductSendReq(ReqFlag.REQ_APPLICATION_ID);
				}
				else if(!MonitorInProgress)
				{			
					ProductSendMonReq();
					MonReplyTimeout = 10;
				}
			}
			// MonitorInProgress is cleared on every call, so it holds back a monitor request for
			// one call only unless something sets it again in between.
			MonitorInProgress = false;
		}


		private void HistoryClear()
		{
			if(ReqHistoryClear)
			{
				ReqHistoryClear = false;
				// Both alert lists are emptied here before the clear request is sent, without
				// waiting for the product to reply.
				ActiveAlertList.Clear();
				HistoryAlertList.Clear();
				ProductSendReq(ReqFlag.REQ_CLEAR_HISTORY);
			}
		}

		private void ShowAlertButton()
		{
			if(!this.Visible) return;
			// The count comes from the hub. The button turns yellow when that count is above zero
			// and light yellow otherwise, and the whole update is skipped while the window is
			// hidden.
			int alertCount = main_hub.TotalActiveAlerts();
			Color alertColor = Color.LightYellow;
			if(alertCount > 0) alertColor = Color.Yellow;
			BottomAlertButton.BackColor = alertColor;
			BottomAlertButton.Text = "     Alerts: " + Convert.ToString(alertCount) + "     ";
		}

		/// <summary>
		/// Sets ProductConnected from the hub's status text: the online text and the listed
		/// prefixes count as connected (green), and anything else counts as disconnected (pink),
		/// which also resets DataCount. Unsaved changes make the label orange in either case, and
		/// StartXferData reads this label's text to detect "Disconnected".
		/// </summary>
		private void ProcessConnect()
		{
			string status; Color StatusColor;

			string StrConnectStatus = main_hub.GetConnectStatus(GetProductPn(), GetProductSn(), FileGuiName);

			StatusColor = Color.DeepPink;
			if(StrConnectStatus == main_hub.strOnLine ||
			   StrConnectStatus.StartsWith("Loading")  ||
			   StrConnectStatus.StartsWith("Retry")    ||
			   StrConnectStatus.StartsWith("Upgrade")  ||
			   StrConnectStatus.StartsWith("No Application")  ||
			   StrConnectStatus.StartsWith("Bootloader")  )
			{
				StatusColor = Color.LightGreen;
				ProductConnected = true;
				status = StrConnectStatus;
			}
			else
			{
				StatusColor = Color.DeepPink;
				ProductConnected = false;
				status = StrConnectStatus;
				DataCount = 0;
			}
			if(DirtyFlag) StatusColor = Color.Orange;
			BottomConnectLabel.BackColor = StatusColor;
			{
				// The text is assigned only when it changes, so an unchanged status does not reset
				// the label.
				if(status != BottomConnectLabel.Text) 
				{
					BottomConnectLabel.Text = status;
				}
			}
		}

		/// <summary>
		/// True only while the upgrade box is shown and its Done button is disabled. StartXferMff
		/// and StartXferData return early in that case so they do not send requests during an
		/// upgrade.
		/// </summary>
		public bool UpgradeActive()
		{
			if(UpgradeBox != null && UpgradeBox.Visible)
			{
				if(UpgradeBox.UgDoneButton.Enabled == false) return true;
			}
			return false;
		}

		private void StartXferMff()
		{
			if(isProductPortReady())
			{
				if(UpgradeActive()) return;
				// A partly received list is dropped if it stops growing: each change in its count
				// resets the timeout to 10, and it is decremented on every call, so it reaches -1
				// and the list is cleared on the eleventh call that counts from that change.
				if(Mff3GuiListA.Count > 0)
				{
					if(Mff3GuiListA.Count != Mff3GuiOldCnt)
					{
						Mff3GuiOldCnt = Mff3GuiListA.Count;
						Mff3GuiListTimeOut = 10;
					}
					Mff3GuiListTimeOut--;
					if(Mff3GuiListTimeOut < 0)
					{
						Mff3GuiListTimeOut = 0;
						Mff3GuiListA.Clear();
					}
				}
				if(ReqMffVersion)
				{
					ReqMffVersion = false;
					ProductSendReq(ReqFlag.REQ_MFF_ID);
				}
				// One boot-exit request goes out on each call until ReqExitBoot reaches zero, so a
				// value of 3 sends three requests, and the last one triggers a description reload.
				if(ReqExitBoot > 0)
				{
					ReqExitBoot--;
					ProductSendReq(ReqFlag.REQ_BOOT_EXIT);
					if(ReqExitBoot == 0) ReloadMff = true;
				}
				// A reload clears the screens and the no-application state and resets the retry
				// count before it raises a fresh description request below.
				if(ReloadMff)
				{
					ReloadMff = false;
					ReqProductMff = false;
					RemoveScreens();
					product_dir.ClearNoApp();
					MffRetryCnt = 0;
					ReqProductMff = true;
				}
				if(ReqProductMff)
				{
					ReqProductMff = false;
					// While the description is being fetched, XferIdle and MffLoaded stay false,
					// which holds off the data requests and the transfer menu items.
					XferIdle = false;
					MffLoaded = false;
					Mff3GuiListA.Clear();
					ProductSendMffReq();
					MffTimer = 0;
				}
				if(!MffLoaded)
				{
					MffTimer++;
					// After more than 30 calls without a description, a retry is made, up to 6
					// times, but only when no upgrade box is shown and nothing has arrived in the
					// list.
					if(MffTimer > 30)
					{
						if(MffRetryCnt < 6)
						{
							if((UpgradeBox == null) || (UpgradeBox.Visible == false))
							{
								if(Mff3GuiListA.Count == 0)
								{
									MffError = false;
									ReqProductMff = true;
									MffRetryCnt++;
									MffTimer = 0;
								}
							}
						}
						// When the retry count is even, a boot-exit request is also sent: retries
						// 2, 4 and 6 carry one. After the sixth retry the count stays at 6, so a
						// boot exit then goes out every 31 calls until the description loads.
						if((MffRetryCnt % 2) == 0)
						{
							ProductSendReq(ReqFlag.REQ_BOOT_EXIT);
							MffTimer = 0;
						}
					}
				}
			}
			else
			{
				// Losing the port resets the retry count, so the product gets its full six retries
				// again after it reconnects.
				MffRetryCnt = 0;
			}
		}

		private void StartXferData()
		{
			if(isProductPortReady())
			{
				if(UpgradeActive()) return;
				if(MffLoaded)
				{
					if(ReqProductData || ReqRetryData)
					{
						// A new request resets the retry count and clears the reply status of just
						// the requested variable when ReqXferVar names one, or of all variables
						// otherwise. A retry only adds one to the count.
						if(ReqProductData)
						{
							ReqProductData = false;
							DataRetryCnt = 0;
							if(ReqXferVar.Length > 0)
							{
								ClearOneReplyStatus();
							}
							else
							{
								ClearAllReplyStatus();
							}
						}
						if(ReqRetryData) DataRetryCnt++;
						DataTimer = 0;
						DisconnectRetryCount = 0;
						// Counts 0 through 5 send a request, so a new request plus five retries
						// are made before the variables that did not reply are shown and cleared.
						if(DataRetryCnt < 6)
						{
							StartXferFromProduct(ReqRetryData);
							this.Visible = true;
						}
						else
						{
							ShowNoReplys();
							if(ClearNoReplyData()) ReqShowAllGui = true;
						}
						ReqRetryData = false;
						// When NoReplyRetryCnt is exactly 10, the variables that did not reply are
						// also cleared here.
						if(NoReplyRetryCnt == 10)
						{
							if(ClearNoReplyData()) ReqShowAllGui = true;
						}
					}
					if(!DataLoaded)
					{
						DataTimer++;
						// Without data, a retry is requested on the hundredth call. The retry then
						// resets DataTimer, so retries repeat about every 100 calls.
						if(DataTimer == 100) ReqRetryData = true;
					}
				}

				// This check runs even before the description has loaded. Eleven calls in a row
				// that show "Disconnected" request all data again, unless a data request resets
				// the counter in between.
				if(BottomConnectLabel.Text.Contains("Disconnected"))
				{
					DisconnectRetryCount++;
					if(DisconnectRetryCount > 10)
					{
						DisconnectRetryCount = 0;
						ReqProductData = true;
						VerifyFlag = false;
						DataTimer = 0;
						LastRcvTimer = 0;
					}
				}
			}
		}

		/// <summary>
		/// Drains the receive queue until it is empty. Types that start with "PGN" are decoded as
		/// data, "UPGRADE" goes to the upgrade box, and any other type is dropped.
		/// </summary>
		private void ProcessRcvData()
		{
			ProductPackage MyPkg;

			while(true)
			{
				MyPkg = RemoveFromProductQue();
				if(MyPkg == null) break;
				if(MyPkg.MsgType.StartsWith("PGN")) DecodeRcvData(MyPkg.MsgData);
				if(MyPkg.MsgType.Equals("UPGRADE")) UpgradeBox.DecodeMsg(MyPkg.MsgData);
			}
		}

		public void LogSettingsError(string strId)
		{
			foreach(PageSettings mySettings in SettingsPageList)
			{
				if(mySettings != null)
				{
					mySettings.LogGuiError(strId);
				}
			}
		}

		/// <summary>
		/// A row-axis error is marked on each table using that axis at row Sel, column 0, and a
		/// column-axis error at row 0, column Sel. A table that uses the axis both ways gets both
		/// marks.
		/// </summary>
		public void LogAxisError(string strId, int Sel)
		{
			TableVar tmpVar;
			foreach(PageTable myTable in TablePageList)
			{
				if(myTable != null)
				{
					tmpVar = myTable.GetTableVar();
					if(tmpVar != null)
					{
						if(tmpVar.GetRowAxisId() == strId) myTable.LogGuiError(strId, Sel, 0);
						if(tmpVar.GetColAxisId() == strId) myTable.LogGuiError(strId, 0, Sel);
					}
				}
			}
		}

		public void LogTableError(string strId, int RowSel, int ColSel)
		{
			foreach(PageTable myTable in TablePageList)
			{
				if(myTable != null)
				{
					myTable.LogGuiError(strId, RowSel, ColSel);
				}
			}
		}

		public void LogPlotError(string strId, int TraceSel, int RowSel, int ColSel)
		{
			foreach(PagePlot plotTable in PlotPageList)
			{
				if(plotTable != null)
				{
					plotTable.LogGuiError(strId, TraceSel, RowSel,ColSel);
				}
			}
		}

		public void ClearGuiErrors()
		{
			foreach(PageSettings mySettings in SettingsPageList)
			{
				if(mySettings != null)
				{
					mySettings.ClearGuiErrors();
				}
			}
			foreach(PageTable myTable in TablePageList)
			{
				if(myTable != null)
				{
					myTable.ClearGuiErrors();
				}
			}
			foreach(PagePlot plotTable in PlotPageList)
			{
				if(plotTable != null)
				{
					plotTable.ClearGuiErrors();
				}
			}
		}

		/// <summary>
		/// The first letter of ReqXferVar chooses the kind: S for setting, A for axis, T for table
		/// (cell ReqXferRowTrace, ReqXferCol) and P for plot (trace ReqXferRowTrace). An unknown id
		/// or any other letter clears nothing.
		/// </summary>
		public void ClearOneReplyStatus()
		{
			SettingVar tmpSetting;
			if(ReqXferVar.StartsWith("S"))
			{
				tmpSetting = FindSettingVar(ReqXferVar);
				if(tmpSetting != null)
				{
					tmpSetting.ClearReplyStatus();
				}
			}
			if(ReqXferVar.StartsWith("A"))
			{
				AxisVar tmpAxis = FindAxisVar(ReqXferVar);
				if(tmpAxis != null)
				{
					tmpAxis.ClearReplyStatus();
				}
			}
			if(ReqXferVar.StartsWith("T"))
			{
				TableVar tmpTable = FindTableVar(ReqXferVar);
				if(tmpTable != null)
				{
					tmpTable.ClearReplyStatus(ReqXferRowTrace, ReqXferCol);
				}
			}
			if(ReqXferVar.StartsWith("P"))
			{
				PlotVar tmpPlot = FindPlotVar(ReqXferVar);
				if(tmpPlot != null)
				{
					tmpPlot.ClearReplyStatus(ReqXferRowTrace);
				}
			}
		}

		public void ClearAllReplyStatus()
		{
			foreach(SettingVar tmpSetting in SettingsVarList)
			{
				if(tmpSetting != null)
				{
					tmpSetting.ClearReplyStatus();
				}
			}
			foreach(AxisVar tmpAxis in AxisVarList)
			{
				if(tmpAxis != null)
				{
					tmpAxis.ClearReplyStatus();
				}
			}
			foreach(TableVar tmpTable in TableVarList)
			{
				if(tmpTable != null)
				{
					tmpTable.ClearReplyStatus();
				}
			}
			foreach(PlotVar tmpPlot in PlotVarList)
			{
				if(tmpPlot != null)
				{
					tmpPlot.ClearReplyStatus();
				}
			}
		}

		/// <summary>
		/// DirtyFlag is cleared last, after each page has dropped its dirty marks. ProcessConnect
		/// stops showing the label orange once it is clear.
		/// </summary>
		public void ClearDirtyData()
		{
			SetVariableDirty("", 0, false);
			foreach(PageSettings mySettings in SettingsPageList)
			{
				if(mySettings != null)
				{
					mySettings.ClearDirtySetting();
				}
			}
			foreach(PageTable myTable in TablePageList)
			{
				if(myTable != null)
				{
					myTable.ClearDirtyTable();
				}
			}
			foreach(PagePlot plotTable in PlotPageList)
			{
				if(plotTable != null)
				{
					plotTable.ClearDirtyPlot();
				}
			}
			DirtyFlag = false;
		}


		public void BuildAllTabRows()
		{
			int i = 1;
			if(!BuildTabsDone)
			{
				// The flag makes this run only once. Each pass below resolves one more level of R
				// references, so nine passes follow chains up to nine deep before rows 1 to 9 are
				// built in order, parents before children.
				BuildTabsDone = true;
				for(i=1; i<10; ++i) RelativeTabsToAbsolute();	// change Rname to name
				for(i=1; i<10; ++i) FindTabRow(i);			// create rows and add tab pages
			}
		}

		/// <summary>
		/// A field that starts with R is replaced by the whole location of the tab with that Id,
		/// but only once that location no longer starts with R. For example, with X at "R5,2", R5
		/// at "R7,1" and R7 at "1", one pass can leave X unchanged and make R5 "1,1", and the next
		/// pass makes X "1,1,2".
		/// </summary>
		public void RelativeTabsToAbsolute()
		{
			string Location; string NewValue; string FoundValue;
			string[] splitList; char[] splitAt = { ',' };
			string strField;
			
			foreach(TabVariable tmpTab in TabVarList)
			{
				Location = tmpTab.GetTabLocation();
				if(Location.Length > 0)
				{
					NewValue = "";
					splitList = Location.Split(splitAt);
					foreach(string rowStr in splitList)
					{
						strField = rowStr;
						if(rowStr.StartsWith("R"))
						{
							FoundValue = FindTabLocation(rowStr);
							if(FoundValue.Length > 0)
							{
								if(!FoundValue.StartsWith("R")) strField = FoundValue;
							}
						}
						if(NewValue.Length > 0) NewValue += ",";
						NewValue += strField;
					}
					tmpTab.SetTabLocation(NewValue);
				}
			}
		}

		/// <summary>
		/// Returns the first match, or "" for an unknown Id, which leaves the field unchanged in
		/// RelativeTabsToAbsolute.
		/// </summary>
		public string FindTabLocation(string strVar)
		{
			string strLoc;
			foreach(TabVariable tmpTab in TabVarList)
			{
				if(tmpTab.Id == strVar)
				{
					strLoc = tmpTab.GetTabLocation();
					return strLoc;
				}
			}
			return "";
		}

		/// <summary>
		/// Row n holds the locations that have n fields. Row 1 fills the top control only while it
		/// is still empty. Deeper rows are grouped by their prefix, so "2,1" and "2,3" both become
		/// tabs of one control on the page for "2". A group whose parent page is not found is
		/// skipped.
		/// </summary>
		public void FindTabRow(int TabRow)
		{
			List<string> FindTabs = new List<string>();
			List<string> TabLocationList = FindTabRowLocation(TabRow);
			List<string> TabPrefix = FindTabPrefix(TabLocationList, TabRow);
			if(TabRow == 1)
			{
				string fieldList = TabLocToNames(TabLocationList);
				if(TabCtlTop.Controls.Count < 1)
				{
					AddTabRow(TabCtlTop, fieldList, "", "1");
					TabControlList.Clear();
				}
			}
			if(TabRow > 1)
			{
				foreach(string PrefixString in TabPrefix)
				{
					FindTabs = FindSubTabs(TabLocationList, PrefixString);
					string featurePath = "";
					if(FindTabs.Count > 0) featurePath = FindTabs[0];
					string fieldList = TabLocToNames(FindTabs);
					TabPage tmpPage = FindTabPage(PrefixString);
					if(tmpPage != null)
					{
						AddTabCtl(tmpPage, PrefixString);
						CustomTabControl tmpControl = FindTabControl(PrefixString);
						AddTabRow(tmpControl, fieldList, "", featurePath);
					}
				}
			}
		}

		/// <summary>
		/// The prefix is the location without its last field. Duplicates are dropped, the order of
		/// first appearance is kept, and a location with no comma adds nothing.
		/// </summary>
		List<string> FindTabPrefix(List<string> TabLocationList, int TabRow)
		{
			List<string> myTabList = new List<string>();
			foreach(string strLocation in TabLocationList)
			{
				string FoundString = "";
				string[] testFields = strLocation.Split(',');
				int pos = strLocation.LastIndexOf(',');
				if(pos > 0)
				{
					FoundString = strLocation.Substring(0,pos);
					if(!myTabList.Contains(FoundString)) myTabList.Add(FoundString);
				}
			}
			return myTabList;
		}

		List<string> FindSubTabs(List<string> TabLocList, string strPrefix)
		{
			List<string> foundList = new List<string>();
			foreach(string strTabs in TabLocList)
			{
				// The prefix must be followed by a comma, so the prefix "1,1" does not match "1,10,3".
				if(strTabs.StartsWith(strPrefix + ",")) foundList.Add(strTabs);
			}
			return foundList;
		}

		/// <summary>
		/// Tab texts are joined with commas, but the loop stops at the first location that has no
		/// text. For example, the texts "Main", "" and "Fuel" give just "Main".
		/// </summary>
		string TabLocToNames(List<string> TabLocationList)
		{
			string strName;
			string strVar = "";
			foreach(string strLocation in TabLocationList)
			{
				strName = FindTabText(strLocation);
				if(strName.Length == 0) break;
				if(strVar.Length > 0) strVar += ",";
				strVar +=strName;
			}
			return strVar;
		}

		/// <summary>
		/// Counting fields rather than reading them means "3,1,2" belongs to row 3 wherever it
		/// sits.
		/// </summary>
		public List<string> FindTabRowLocation(int TabRow)
		{
			List<string> myList = new List<string>();
			string Location;
			string[] splitList; char[] splitAt = { ',' };

			// find all the tabs in this row
			foreach(TabVariable tmpTab in TabVarList)
			{
				Location = tmpTab.GetTabLocation();
				if(Location.Length > 0)
				{
					splitList = Location.Split(splitAt);
					if(splitList.Length == TabRow) myList.Add(Location);
				}
			}
			return myList;
		}

		/// <summary>
		/// Gives the text of the first tab whose location matches exactly, or "" when none does.
		/// </summary>
		public string FindTabText(string reqLocation)
		{
			string TabLoc;
			string strName = "";
			foreach(TabVariable tmpTab in TabVarList)
			{
				TabLoc = tmpTab.GetTabLocation();
				if(TabLoc == reqLocation)
				{
					strName = tmpTab.GetTabText();
					break;
				}
			}
			return strName;
		}

		/// <summary>
		/// Settings, table and plot pages only get a ReqShowGui flag and redraw later, while notes
		/// pages and the monitor screen redraw at once. Only settings pages are told about an
		/// enable change.
		/// </summary>
		public void ShowAllGuiData()	// send all data to screen
		{
			bool EnableChanged = false;
			if(CheckEnableChange()) EnableChanged = true;
			foreach(PageSettings mySettings in SettingsPageList)
			{
				if(EnableChanged) mySettings.EnableChanged = true;
				mySettings.ReqShowGui = true;
			}
			foreach(PageTable myTable in TablePageList)
			{
				myTable.ReqShowGui = true;
			}
			foreach(PagePlot plotTable in PlotPageList)
			{
				plotTable.ReqShowGui = true;
			}
			foreach(PageNotes notesTable in NotesPageList)
			{
				notesTable.ShowGuiData();
			}
			MonScreen.ShowGuiData();
		}

		private bool CheckEnableChange()
		{
			bool rv = false;
			// Each entry is queried, because the loop does not stop at the first change it finds.
			if(null != EnableVarList)
			{
				foreach(EnableVar EV in EnableVarList)
				{
					if(EV.enable_changed()) rv = true;
				}
			}
			return rv;
		}

		/// <summary>
		/// Redraws at once after a language or unit change. Settings pages reset their default
		/// units before redrawing, and gage pages only reset their units.
		/// </summary>
		public void ShowGuiLang()	// send all data to screen
		{
			foreach(PageSettings mySettings in SettingsPageList)
			{
				mySettings.SetDefaultUnits();
				mySettings.ShowGuiData();
			}
			foreach(PageTable myTable in TablePageList)
			{
				myTable.ShowGuiData();
			}
			foreach(PagePlot plotTable in PlotPageList)
			{
				plotTable.ShowGuiLang();
			}
			foreach(PageNotes notesTable in NotesPageList)
			{
				notesTable.ShowGuiData();
			}
			MonScreen.ShowGuiLang();
			foreach(PageGage gagePage in GagePageList)
			{
				gagePage.SetDefaultUnits();
			}
		}

		/// <summary>
		/// Returns the page's 1-based position in the list, or 0 when it is not in the list.
		/// </summary>
		public int GagePageNumber(PageGage MyGage)	// index starts 1
		{
			int i = 1;
			foreach(PageGage gagePage in GagePageList)
			{
				if(gagePage == MyGage) return i;
				i++;
			}
			return 0;
		}

		public void ShowProduct()
		{
			ProductSelected = true;
			this.Visible = true;
			product_dir.Selected = true;
		}

		public void HideProduct()
		{
			ProductSelected = false;
			this.Visible = false;
			product_dir.Selected = false;
		}

		/// <summary>
		/// When the directory has no part number, the hardware part number and description are
		/// written into it, so later calls and GetProductDesc return them.
		/// </summary>
		public string GetProductPn()
		{
			string pn = product_dir.ProductPn;
			if(pn.Length == 0)
			{
				pn = HwdPartNumber;
				product_dir.ProductPn = pn;
				product_dir.Part_Description = HwdPartDescription;
			}
			return pn;
		}

		public string GetProductSn()
		{
			return product_dir.ProductSn;
		}

		public void SetProductSn(string strSn)
		{
			product_dir.ProductSn = strSn;
		}

		public string GetProductDesc()
		{
			return product_dir.Part_Description;
		}

		public bool GetProductSubPort()
		{
			return product_dir.SubPort;
		}

		/// <summary>
		/// Any other language setting gives "".
		/// </summary>
		public string GetLanguageText()
		{
			if(LangSelect == select_language.LANGUAGE_ENGLISH) return "English";
			if(LangSelect == select_language.LANGUAGE_METRIC) return "Metric";
			return "";
		}
		
		/// <summary>
		/// ForcedSend is passed to each variable, and the link is marked idle once every list has
		/// been copied.
		/// </summary>
		private void CopyRcvToRaw()
		{
			foreach(SettingVar tmpSetting in SettingsVarList)
			{
				tmpSetting.RcvToRaw(ForcedSend);
			}
			foreach(AxisVar tmpAxis in AxisVarList)
			{
				tmpAxis.RcvToRaw(ForcedSend);
			}
			foreach(TableVar tmpTable in TableVarList)
			{
				tmpTable.RcvToRaw(ForcedSend);
			}
			foreach(PlotVar tmpPlot in PlotVarList)
			{
				tmpPlot.RcvToRaw(ForcedSend);
			}
			XferIdle = true;
		}

		/// <summary>
		/// Each variable is compared against its raw values, and the link is then marked idle in
		/// the same way as after a copy.
		/// </summary>
		private void CompareRcvToRaw()
		{
			bool Change = true;
			foreach(SettingVar tmpSetting in SettingsVarList)
			{
				Change &= tmpSetting.CompareToRaw();
			}
			foreach(AxisVar tmpAxis in AxisVarList)
			{
				Change &= tmpAxis.CompareToRaw();
			}
			foreach(TableVar tmpTable in TableVarList)
			{
				Change &= tmpTable.CompareToRaw();
			}
			foreach(PlotVar tmpPlot in PlotVarList)
			{
				Change &= tmpPlot.CompareToRaw();
			}
			XferIdle = true;
		}


		/// <summary>
		/// When more than one plot page shows the variable, the last one in the list decides. The
		/// result is 0 when none does.
		/// </summary>
		public int GetMaxPlotPoints(string strVariable)
		{
			int MaxPoints = 0;
			foreach(PagePlot myPlot in PlotPageList)
			{
				if(myPlot.strPlotVariable == strVariable) MaxPoints = myPlot.GetMaxPoints();
			}
			return MaxPoints;
		}

		private void ClearAllPlotData()
		{
			foreach(PlotVar myPlot in PlotVarList) myPlot.ClearPlotData();
		}

		/// <summary>
		/// With range checking on, every message is shown. With it off, only messages that come
		/// from an edit are shown.
		/// </summary>
		public void ShowRangeMsg(string strMsg, bool FromEdit)
		{
			if(EnableRangeChecking)
			    RangeBox.AppendText(strMsg);
			else
			if(FromEdit) 
			{
				RangeBox.AppendText(strMsg);
			}
			
		}

		public void ShowCompareMsg(string strMsg)
		{
			CompareBox.AppendText(strMsg);
		}

		public void ShowClampMsg(string strMsg)
		{
			ClampBox.AppendText(strMsg);
		}

		public void ShowNoReplyMsg(string strMsg)
		{
			NoReplyBox.AppendText(strMsg);
		}

		public void ShowVerifyMsg(string strMsg)
		{
			VerifyBox.ShowMessage(strMsg);
		}

		/// <summary>
		/// Accepts the product's values: the dirty state is cleared, the received values become the
		/// raw ones, and a full redraw is requested.
		/// </summary>
		public void AcceptVerifyErrors()
		{
			SetVariableDirty("", 0, false);
			CopyRcvToRaw();
			ReqShowAllGui = true;
		}

		public int GetMffCount()
		{
			return MffCount;
		}

		public int GetDataCount()
		{
			return DataCount;
		}

		/// <summary>
		/// Editing is allowed while connected or while a file is open. Otherwise the user is asked
		/// to convert to a file: accepting saves under the name SaveAsMff returns and puts the
		/// window in file mode, and declining requests a full redraw and returns false.
		/// </summary>
		public bool EditEnabled()
		{
			if(ProductConnected)
			{
				return true;
			}
			if(FileGuiName.Length > 0) return true;
			if(AskToConvertToFile())
			{
				FileGuiName = SaveAsMff(true);
				ConvertProductToFile(FileGuiName);
				return true;
			}
			ReqShowAllGui = true;
			return false;
		}

		public void ConvertProductToFile(string strFileName)
		{
			FileGuiName = strFileName;
			// Once FileGuiName is set, MenuEnable takes its file branch, and the S/N shown is
			// "File".
			SetProductSn("File");
			this.Text = FileGuiName;
			BottomRightLabel.Text = FileGuiName;
		}

		public bool AskToConvertToFile()
		{
			// True only when the dialog returns OK with button 1 pushed.
			bool rv = false;
			Dialog2Button myDialog = new Dialog2Button();
			myDialog.pictureBox1.Image = (Bitmap)SystemIcons.Question.ToBitmap();
			myDialog.Text = "Convert to File";
			myDialog.label1.Text = GetProductPn() + "  S/N " + GetProductSn() + " disconnected.\nSave changes to a file?";
			myDialog.button1.Text = "&OK";
			myDialog.Button1Key = 'O';
			myDialog.button2.Text = "&CANCEL";
			myDialog.Button2Key = 'C';
			if(myDialog.ShowDialog() == DialogResult.OK)
			{
				if(myDialog.ButtonPushed == 1) 
				{
					rv = true;
				}
			}
			myDialog.Dispose();
			return rv;
		}

		public void ShowTimedMessage(string strMsg, int ShowTime)
		{
			TimedMsgBox.ShowMsg(strMsg, ShowTime);
		}

		/// <summary>
		/// Each error adds one to the count and restarts a 10-call window, which ErrorTicTimer
		/// counts down.
		/// </summary>
		public void ShowTimedError()
		{
			ErrorCounter++;
			ErrorTimer = 10;
		}

		/// <summary>
		/// The count resets 10 calls after the last error, so three errors each within 10 calls of
		/// the one before show red, one or two show orange, and none matches the connect label's
		/// colour.
		/// </summary>
		public void ErrorTicTimer()
		{
			if(ErrorTimer > 0) ErrorTimer--;
			if(ErrorTimer == 0) ErrorCounter = 0;
			if(ErrorCounter >= 3)
			{
				BottomErrorLabel.BackColor = Color.Red;
				BottomErrorLabel.Text = "   ";
			}
			else
			if(ErrorCounter > 0)
			{
				BottomErrorLabel.BackColor = Color.Orange;
				BottomErrorLabel.Text = "   ";
			}
			else
			{
				BottomErrorLabel.BackColor = BottomConnectLabel.BackColor;
				BottomErrorLabel.Text = "    ";
			}
		}

		public bool CheckForUpgradeFunc()
		{
			string EheFileName;
			bool rv = false;
			// The check runs once. It returns true whenever a newer upgrade file exists, even if
			// the user declines. For example, file "1.10" is newer than product "1.2".
			if(!CheckForUpgradeDone)
			{
				CheckForUpgradeDone = true;
				if(CheckForUpgrade > 0 && ProductConnected)
				{
					EheFileName = FindEheFile();
					if(EheFileName.Length > 0)
					{
						string EheAppVersion = ReadVersionFromFile(EheFileName);
						if(EheAppVersion.Length > 0)
						{
						if(FirstAppGreater(EheAppVersion, PartAppVersion))
						{
							rv = true;
							if(AskToUpgrade(PartAppVersion, EheAppVersion))
							{
								UpgradeBox.StartFileUpgrade(EheFileName);
							}
						}
						}
					}
				}
			}
			CheckForUpgradeDone = true;
			return rv;
		}

		private string ReadVersionFromFile(string EheFileName)
		{
			return ReadMatchFromFile(EheFileName, "Version=");
		}

		private string ReadPartNumberFromFile(string EheFileName)
		{
			return ReadMatchFromFile(EheFileName, "PN=");
		}

		/// <summary>
		/// Returns the rest of the first line that starts with MatchName, or "" when no line
		/// matches. A read error shows a message box and also gives "".
		/// </summary>
		private string ReadMatchFromFile(string EheFileName, string MatchName)
		{
			string Line; string rv = "";
			try
			{
				using (StreamReader sr = new StreamReader(EheFileName))
				{
					// Read in each line and look for MatchName at beginning
					while ((Line = sr.ReadLine()) != null)
					{
						if(Line.StartsWith(MatchName))
						{
							rv = Line.Substring(MatchName.Length);
							break;
						}
					}
					sr.Close();
				}
			}
			catch (Exception e)
			{
				MessageBox.Show("ReadVersionFromFile " + e.Message);
			}
			return rv;
		}

		/// <summary>
		/// Both folders are searched for .ehe files whose part number equals the product's, and the
		/// highest version wins. A later file replaces an earlier one only when it is strictly
		/// greater, so a tie keeps the one found first.
		/// </summary>
		public string FindEheFile()
		{
			string EheVersion; string rvPath = ""; string strMatch = ""; string foundMatch;
			string pn = GetProductPn();

			string basePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
			basePath += "\\IXMETOR\\IxmetorView\\upgrades";
			if(Directory.Exists(basePath))
			{
				string[] Files = Directory.GetFiles(basePath, "*.ehe");
				foreach(string strOneFile in Files)
				{
					foundMatch = ReadPartNumberFromFile(strOneFile);
					if(pn == foundMatch)
					{
						EheVersion = ReadVersionFromFile(strOneFile);
						// strMatch starts as "", which converts to [0], so a file with version "0"
						// or with no version line is never picked.
						if(FirstAppGreater(EheVersion, strMatch))
						{
							rvPath = strOneFile;
							strMatch = EheVersion;
						}
					}
				}
			}

			basePath = main_hub.GetApplicationDataFilePath("ehe");
			if(Directory.Exists(basePath))
			{
				string[] Files = Directory.GetFiles(basePath, "*.ehe");
				foreach(string strOneFile in Files)
				{
					foundMatch = ReadPartNumberFromFile(strOneFile);
					if(pn == foundMatch)
					{
						EheVersion = ReadVersionFromFile(strOneFile);
						if(FirstAppGreater(EheVersion, strMatch))
						{
							rvPath = strOneFile;
							strMatch = EheVersion;
						}
					}
				}
			}
			return rvPath;
		}

		/// <summary>
		/// The shorter version is padded with zeros and the fields are compared from the left.
		/// "2.1" against "2.1.0" is equal and returns false, while "1.10" beats "1.9" because 10
		/// &gt; 9.
		/// </summary>
		private bool FirstAppGreater(string AppOneVersion, string AppTwoVersion)
		{
			List<int> VerOne;
			List<int> VerTwo;
			int j;
			VerOne = ConvertToIntList(AppOneVersion);
			VerTwo = ConvertToIntList(AppTwoVersion);
			while(VerOne.Count < VerTwo.Count) VerOne.Add(0);
			while(VerTwo.Count < VerOne.Count) VerTwo.Add(0);
			for(j=0; j<VerOne.Count; ++j)
			{
				if(VerOne[j] != VerTwo[j])
				{
					if(VerOne[j] > VerTwo[j]) return true;
					return false;
				}
			}
			return false;
		}

		/// <summary>
		/// A field that does not parse counts as 0, so "1.x.3" gives [1, 0, 3].
		/// </summary>
		private List<int> ConvertToIntList(string strVersion)
		{
			int tmpInt = 0;
			List<int> MyList = new List<int>();
			string[] Components = strVersion.Split('.');
			foreach(string strOneItem in Components)
			{
				Int32.TryParse(strOneItem, out tmpInt);
				MyList.Add(tmpInt);
			}
			return MyList;
		}

		public bool AskToUpgrade(string PartAppVersion, string EheAppVersion)
		{
			bool rv = false;
			Dialog2Button myDialog = new Dialog2Button();
			myDialog.pictureBox1.Image = (Bitmap)SystemIcons.Question.ToBitmap();
			myDialog.Text = "Upgrade product";
			myDialog.label1.Text = "Upgrade product\nfrom version " + PartAppVersion + 
										 	    "\nto version " + EheAppVersion + "?";
			myDialog.button1.Text = "&OK";
			myDialog.Button1Key = 'O';
			myDialog.button2.Text = "&CANCEL";
			myDialog.Button2Key = 'C';
			myDialog.checkBox1.Visible = true;
			if(myDialog.ShowDialog() == DialogResult.OK)
			{
				if(myDialog.ButtonPushed == 1) rv = true;
				// ButtonPushed 3 sets CheckForUpgrade to 0, and CheckForUpgradeFunc requires it to
				// be above 0 before it checks.
				if(myDialog.ButtonPushed == 3) CheckForUpgrade = 0;
			}
			myDialog.Dispose();
			return rv;
		}

		public void InitTwoTableMath()
		{
			foreach(cTwoTableMath myTwo in TwoTableMathList)
			{
				InitTwoTableMath(myTwo);
			}
		}

		/// <summary>
		/// The source page's two-table button is labelled with the text of the destination's tab.
		/// Nothing is shown when either page or the tab page is not found.
		/// </summary>
		public void InitTwoTableMath(cTwoTableMath MyTwoTable)
		{
			PageTable SrcPage = FindTablePage(MyTwoTable.strSrcTable);
			PageTable DstPage = FindTablePage(MyTwoTable.strDstTable);
			if(SrcPage != null && DstPage != null)
			{
				string tp = DstPage.strSelectedTab;
				TabPage tabDst = FindTabPage(tp);
				if(tabDst != null) SrcPage.TwoTableButtonOn(tabDst.Text);
			}
		}

		/// <summary>
		/// The table page's "Export to" button: TableMathSeq carries the page's table onto the
		/// destination of its two-table link on the next ticks.
		/// </summary>
		public void StartTwoTableMath(PageTable SrcPage)
		{
			foreach(cTwoTableMath myTwo in TwoTableMathList)
			{
				// The first link whose source is this page is used. If no link has this page as
				// its source, nothing starts.
				if(FindTablePage(myTwo.strSrcTable) == SrcPage)
				{
					ActiveTableMath = myTwo;
					TableMathPage = SrcPage;
					SeqCount = 0;
					return;
				}
			}
		}

		/// <summary>
		/// Runs each tick. Step 0 waits for an idle link, carries the source onto the destination
		/// and marks the destination changed; step 1 waits, while connected, until that change has
		/// gone out. Table polling is held off while TableMathPage is set.
		/// </summary>
		public void TableMathSeq()
		{
			// While a transfer is running (XferIdle false), the sequence waits without changing
			// SeqCount.
			if(TableMathPage == null || !XferIdle) return;
			if(SeqCount == 0)
			{
				TableVar SrcTable = FindTableVar(ActiveTableMath.strSrcTable);
				TableVar DstTable = FindTableVar(ActiveTableMath.strDstTable);
				if(SrcTable != null && DstTable != null)
				{
					CopyTwoTable(SrcTable, DstTable);
					DataChange(DstTable.Id, 0, 0);
					ReqShowAllGui = true;
				}
				// The step advances even when a table is not found, so the sequence then ends on a
				// later idle call without copying anything.
				SeqCount = 1;
			}
			else if(!ProductConnected || ReqXferDirty == 0)
			{
				// SendXferDirty sets ReqXferDirty to 0 when it sends, so this ends the sequence
				// once the change has gone out, or at once if the product is not connected.
				TableMathPage = null;
				ActiveTableMath = null;
			}
		}

		/// <summary>
		/// Each destination cell takes the source's value at the destination's own axis point: its
		/// column's X axis value and its row's Y axis value are found on the source's X and Y axes
		/// and the four source cells around them are blended (bilinear). Points outside the
		/// source's axes take its edge, and tables with the same axes are copied cell for cell.
		/// All values are raw.
		/// </summary>
		private void CopyTwoTable(TableVar SrcTable, TableVar DstTable)
		{
			List2D SrcData = SrcTable.GetTableRawData();
			List2D DstData = DstTable.GetTableRawData();
			List<double> SrcX = TableAxisRaw(SrcTable, SrcData, true);
			List<double> SrcY = TableAxisRaw(SrcTable, SrcData, false);
			List<double> DstX = TableAxisRaw(DstTable, DstData, true);
			List<double> DstY = TableAxisRaw(DstTable, DstData, false);
			int SrcRow, SrcCol;
			double RowFrac, ColFrac;
			// The loops start at 1 because row 0 and column 0 hold the header values, which are
			// left as they are.
			for(int r = 1; r <= DstTable.GetRowCnt(); r++)
			{
				AxisSpan(SrcY, DstY[r], out SrcRow, out RowFrac);
				for(int c = 1; c <= DstTable.GetColCnt(); c++)
				{
					AxisSpan(SrcX, DstX[c], out SrcCol, out ColFrac);
					// Lo blends the two neighbouring columns of the lower source row, for example
					// 10 * 0.5 + 30 * 0.5 = 20. Hi does the same for the row above, and the cell
					// then blends Lo and Hi by RowFrac.
					double Lo = SrcData.GetCell(SrcRow, SrcCol) * (1 - ColFrac) + SrcData.GetCell(SrcRow, SrcCol + 1) * ColFrac;
					double Hi = SrcData.GetCell(SrcRow + 1, SrcCol) * (1 - ColFrac) + SrcData.GetCell(SrcRow + 1, SrcCol + 1) * ColFrac;
					DstData.SetCell(r, c, Lo * (1 - RowFrac) + Hi * RowFrac);
				}
			}
			// The whole grid, headers included, is written back in a single call.
			DstTable.SetTableRawData(DstData);
		}

		// Raw axis values from index 1 (slot 0 unused): the table's axis variable when it has one,
		// else its own header row (X) or header column (Y).
		private List<double> TableAxisRaw(TableVar MyTable, List2D MyData, bool IsX)
		{
			AxisVar MyAxis = FindAxisVar(IsX ? MyTable.GetColAxisId() : MyTable.GetRowAxisId());
			// The axis variable's raw list is used as it is, and CopyTwoTable indexes it from 1 in
			// the same way as the header list built below.
			if(MyAxis != null) return MyAxis.GetAxisRawData();
			List<double> MyList = new List<double>();
			int Cnt = IsX ? MyTable.GetColCnt() : MyTable.GetRowCnt();
			// The list gets Cnt + 1 entries, so entry i matches column or row i. Entry 0 is the
			// corner cell.
			for(int i = 0; i <= Cnt; i++) MyList.Add(IsX ? MyData.GetCell(0, i) : MyData.GetCell(i, 0));
			return MyList;
		}

		// Where Value lies on an ascending axis: the cell at or below it and the fraction (0 to 1,
		// held at the ends) of the way to the next cell.
		private void AxisSpan(List<double> Axis, double Value, out int Cell, out double Frac)
		{
			int Cnt = Axis.Count - 1;
			Cell = 1;
			Frac = 0.0;
			while(Cell < Cnt - 1 && Value >= Axis[Cell + 1]) Cell++;
			// Two equal neighbouring points leave Frac at 0 rather than dividing by zero, and on a
			// one-point axis Frac stays at 0 as well.
			if(Cell < Cnt && Axis[Cell + 1] != Axis[Cell])
				Frac = Math.Max(0.0, Math.Min(1.0, (Value - Axis[Cell]) / (Axis[Cell + 1] - Axis[Cell])));
		}
	}
}
