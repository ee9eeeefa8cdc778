/*
 * Shows a tab page split into two panes: a grid of monitor variables the user ticks on or off, and
 * a panel of gauge boxes drawn for the ticked rows. Clicks and the space key flip the rows'
 * Selected flags and raise GageSelChanged. AdjustGui does the page's upkeep each time it is
 * called, and reacts to that flag by syncing GageDataList with the ticked rows and laying the
 * boxes out again. Layout reloads gauge data, packs each gauge into a cGageBox by display mode,
 * picks a square cell size that fits the box count into the panel, and places boxes row by row.
 * Resize and show events only set ReqResize, so layout waits for later AdjustGui calls.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.ComponentModel;

namespace ZendaTia
{
    /// <summary>
    /// A tab page whose state is split between three lists: GageSelectList holds the grid rows,
    /// GageDataList holds one entry per shown gauge, and GageBoxList holds the drawn boxes that
    /// hold those entries.
    /// </summary>
    public class PageGage : TabPage
    {
      private ProductForm ParentProduct;
	  private const int MAX_GAGE = 128;
      /// <summary>
      /// Panel1 holds the gauge boxes and Panel2 holds the selection grid.
      /// </summary>
      public SplitBar GageSplit; 
      public DataGridView GageGrid;
      public BindingList<MonSelectGui> GageSelectList;
      /// <summary>
      /// Set by clicks and the space key and cleared by AdjustGui once GageDataList has been synced
      /// with the ticked rows.
      /// </summary>
      public bool GageSelChanged;
      public List<cGageData> GageDataList;
      public List<cGageBox> GageBoxList;
      public cGageColor GageColors;
      /// <summary>
      /// Side in pixels of one square layout cell. Each box is drawn at 90% of it, which leaves a
      /// gap between boxes.
      /// </summary>
      public int GageBackDiameter;
      public int LeftGageMargin = 20;
      public int TopGageMargin = 10;
      private bool iniLoaded;
      public ToolTip GageToolTip;
      /// <summary>
      /// 0 means no layout is pending. A resize or show event sets it to 1, and AdjustGui counts it
      /// up to delay the layout.
      /// </summary>
      private int ReqResize;
      /// <summary>
      /// Sort step for the next Name header click: 0 sorts ascending, 1 sorts descending, 2
      /// restores the original order.
      /// </summary>
      private int SortedGage;
      /// <summary>
      /// Panel-relative Y of the tooltip now shown, or 0 when none is shown. It stops the tooltip
      /// from being shown again on every poll.
      /// </summary>
      private int LastPosY;

      // constructor
      public PageGage(ProductForm MyProduct)
      {
          ParentProduct = MyProduct;
          GageBoxList = new List<cGageBox>();
          GageDataList = new List<cGageData>();
          GageColors = new cGageColor();
          GageBackDiameter = 200;
          DoubleBuffered = true;

          this.Location = new System.Drawing.Point(4, 22);
          this.Padding = new System.Windows.Forms.Padding(0);
          this.Dock = System.Windows.Forms.DockStyle.Fill;
          this.Size = new System.Drawing.Size(680, 340);
          this.UseVisualStyleBackColor = false;
          this.BorderStyle = System.Windows.Forms.BorderStyle.None;

          GageSplit = new SplitBar();
          // The split bar is also registered in the owning form's list, so that form can reach it
          // along with the bars of its other pages.
          ParentProduct.SplitBarList.Add(GageSplit);
          GageSplit.Horizonal = true;
          this.Controls.Add(GageSplit);
          GageSplit.BorderStyle = System.Windows.Forms.BorderStyle.None;
          GageSplit.Dock = System.Windows.Forms.DockStyle.Fill;
          GageSplit.Location = new System.Drawing.Point(0, 61);
          GageSplit.Name = "GageSplit";
          GageSplit.Size = new System.Drawing.Size(735, 298);
          GageSplit.TabIndex = 5;
          GageSplit.Size = new System.Drawing.Size(735, 298);
          GageSplit.TabIndex = 5;

          GageToolTip = new ToolTip();

          GageGrid = new DataGridView();
          GageSplit.Panel2.Controls.Add(GageGrid);
          GageGrid.Name = "GageGrid";
          GageGrid.AllowUserToAddRows = false;
          GageGrid.AllowUserToDeleteRows = false;
          // Columns are built from MonSelectGui's public properties. AdjustGui later finds the
          // "Selected" and "Name" columns by name and orders them.
          GageGrid.AutoGenerateColumns = true;
          GageGrid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;
          GageGrid.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;
          GageGrid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
          GageGrid.Location = new System.Drawing.Point(0, 0);
          GageGrid.RowHeadersVisible = false;
          GageGrid.Size = new System.Drawing.Size(0, 5000);
          GageGrid.GridColor = System.Drawing.Color.White;
          GageGrid.BackColor = System.Drawing.Color.White;
          GageGrid.BackgroundColor = System.Drawing.Color.White;
          GageGrid.Dock = DockStyle.Fill;

          GageGrid.Enter += new System.EventHandler(GageGrid_Enter);
          GageGrid.Leave += new System.EventHandler(GageGrid_Leave);
          GageGrid.SelectionChanged += new System.EventHandler(GageGrid_SelectionChanged);
          GageGrid.Font = ParentProduct.main_hub.SizedFont;

          GageSelectList = new BindingList<MonSelectGui>();
          // Binds the grid to the list. SortNameColumn swaps in a new list, so it must set
          // DataSource again.
          GageGrid.DataSource = GageSelectList;
          GageGrid.CellMouseClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(GageGrid_CellMouseClick);

          // Only marks a layout as pending. The actual relayout happens a few AdjustGui calls
          // later, so a burst of size events ends in one layout.
          GageSplit.Panel1.ClientSizeChanged += GageSplitContainer_Panel1_ClientSizeChanged;
          // Laid out while hidden, the dials are laid out again once the page is shown.
          this.VisibleChanged += GageSplitContainer_Panel1_ClientSizeChanged;
      }
      private void GageSplitContainer_Panel1_ClientSizeChanged(Object sender, EventArgs e)
      {
          // Setting the counter back to 1 on each event pushes the layout back while events keep
          // arriving.
          ReqResize = 1;
      }

      /// <summary>
      /// The cells are read-only (see AdjustGui), so every tick change goes through here or through
      /// the space key.
      /// </summary>
      private void GageGrid_CellMouseClick(object sender, System.Windows.Forms.DataGridViewCellMouseEventArgs e)
      {
          if (e.Button == System.Windows.Forms.MouseButtons.Left)
          {
              if (e.ColumnIndex == 0)
              {
                  // A header click on the tick column works as select-all. If any row is unticked,
                  // all rows are ticked; if every row is already ticked, all are unticked.
                  // Example: 3 of 5 ticked gives all 5 ticked.
                  if (e.RowIndex == -1)
                  {
                      // select all items
                      int Selected = GetSelectedCount();
                      bool Value = false;
                      if (Selected < GageSelectList.Count)
                      {
                          Value = true;
                      }
                      foreach (MonSelectGui Mine1 in GageSelectList)
                      {
                          Mine1.Selected = Value;
                      }
                      GageSelChanged = true;
                  }
                  if (e.RowIndex >= 0)
                  {
                      int row = e.RowIndex;
                      GageSelectList[e.RowIndex].Selected = !GageSelectList[e.RowIndex].Selected;
                      GageSelChanged = true;

                  }
              }
              // A header click on column 1 steps through the three sort states.
              if (e.ColumnIndex == 1)
              {
                  if (e.RowIndex == -1)
                  {
                      SortNameColumn();
                  }
              }
          }
      }

      /// <summary>
      /// Cycles through ascending by Name, descending by Name, and the original order by OrigIndex.
      /// Any other SortedGage value falls into the original-order case and resets the cycle to 0.
      /// </summary>
      private void SortNameColumn()
      {
          List<MonSelectGui> NewList = null;
          switch (SortedGage)
          {
              case 0:
                  NewList = GageSelectList.OrderBy(X => X.Name).ToList();
                  SortedGage++;
                  break;
              case 1:
                  NewList = GageSelectList.OrderByDescending(X => X.Name).ToList();
                  SortedGage++;
                  break;
              default:
              case 2:
                  NewList = GageSelectList.OrderBy(X => X.OrigIndex).ToList();
                  SortedGage = 0;
                  break;
          }
          // fix problem with all checked
          GageGrid.CurrentCell = null;
          // A new BindingList is built from the sorted copy and bound again. The row objects, with
          // their Selected flags, are the same instances in the new order.
          GageSelectList = new BindingList<MonSelectGui>(NewList);
          GageGrid.DataSource = GageSelectList;
          GageGrid.Invalidate();
      }

      /// <summary>
      /// Space toggles the tick of the current row. Returning true consumes the key, so the grid
      /// does not also act on it.
      /// </summary>
      protected override bool ProcessCmdKey( ref Message msg, Keys keyData)
      {
          if (keyData.Equals(Keys.Space))
          {
              if (GageGrid != null && GageGrid.CurrentCell != null)
              {
                  DataGridViewCell cell = GageGrid.CurrentCell;
                  int col = cell.ColumnIndex;
                  int row = cell.RowIndex;
                  GageSelectList[cell.RowIndex].Selected = !GageSelectList[cell.RowIndex].Selected;
                  GageSelChanged = true;
                  return true;
              }
          }
         return base.ProcessCmdKey(ref msg, keyData);
      } 

      /// <summary>
      /// Linear search by variable name that skips null entries. It returns null when the name is
      /// absent.
      /// </summary>
      public cGageData GetGageData(string strVar)
      {
          foreach (cGageData Gage in GageDataList)
          {
              if (Gage != null && Gage.strMonVariable == strVar)
              {
                  return Gage;
              }
          }
          return null;
      }

      /// <summary>
      /// Joins each shown gauge's OrigIndex in GageDataList order, so gauges with original rows 3,
      /// 0 and 5 give "3,0,5". An empty list gives "".
      /// </summary>
      public string GetGageSelectStr()
      {
          string str = "";
          int GageIndex = 0;
          foreach (cGageData GageData in GageDataList)
          {
              if (str.Length > 0)
              {
                  str += ",";
              }
              str += GageData.OrigIndex.ToString();
              GageIndex++;
          }
          return str;
      }
      /// <summary>
      /// Same as GetGageSelectStr but joins the variable names, in the same order.
      /// </summary>
      public string GetGageMonOrder()
      {
          string str = "";
          int GageIndex = 0;
          foreach (cGageData GageData in GageDataList)
          {
              if (str.Length > 0)
              {
                  str += ",";
              }
              str += GageData.strMonVariable;
              GageIndex++;
          }
          return str;
      }
      /// <summary>
      /// Rebuilds the shown gauges from a comma-separated list of variable names. Empty words and
      /// words that do not start with "M" are skipped. Each kept word ticks its grid row and
      /// appends a loaded cGageData. There is no check for an existing entry here, unlike
      /// AddSelectedData, so a repeated word gives two entries.
      /// </summary>
      public void SetGageSelectStr(string strRight)
      {
          GageDataList.Clear();
          // The rows must match the monitor list first, or SelectGage would tick rows in a stale
          // list.
          if (GageSelectList.Count != ParentProduct.MonScreen.MonSelectList.Count)
          {
              MonitorListToGageSelect();
          }
          string[] words = strRight.Split(',');
          foreach (string word in words)
          {
              if (word.Length > 0)
              {
                  if (word.StartsWith("M"))
                  {
                      SelectGage(word);
                      cGageData NewGage = new cGageData(this, ParentProduct, word);
                      GageDataList.Add(NewGage);
                      LoadGageData(NewGage);
                  }
              }
          }
      }
      private void SelectGage(string strVariable)
      {
          foreach (MonSelectGui SelectGui1 in GageSelectList)
          {
              if (SelectGui1 != null && SelectGui1.strVariable == strVariable)
              {
                  SelectGui1.Selected = true;
              }
          }
      }

      private void UnSelectGage(string strVariable)
      {
          foreach (MonSelectGui SelectGui1 in GageSelectList)
          {
              if (SelectGui1 != null && SelectGui1.strVariable == strVariable)
              {
                  SelectGui1.Selected = false;
              }
          }
      }
      /// <summary>
      /// Unticks the row before removing the data. Otherwise the next sync in AdjustGui would add
      /// the gauge back from the still-ticked row.
      /// </summary>
      public void RemoveGage(string strVariable)
      {
          UnSelectGage(strVariable);
          RemoveGageData(strVariable);
          SetGageBoxPosition();
      }

      /// <summary>
      /// Matches gauges by their row's OrigIndex. FindOrigIndex returns 0 for a variable missing
      /// from the grid, so such a gauge is treated as row 0.
      /// </summary>
      public void SetGageLanguage(int RowIndex, int Language)
      {
          foreach (cGageData Gage in GageDataList)
          {
              int OrigIndex = FindOrigIndex(Gage.strMonVariable);
              if (OrigIndex == RowIndex)
              {
                  Gage.set_gage_language(Language);
              }
          }
      }
      public void SetGageColor(string strVar, Color MyDialColor)
      {
          GageColors.SetColor(strVar, MyDialColor);
      }
      public Color GetGageColor(string strVar)
      {
          return GageColors.GetColor(strVar);
      }
      public void SetDefaultColor(string strVar)
      {
          GageColors.SetDefaultColor(strVar);
      }
      /// <summary>
      /// Resets the shared color table, then reloads each gauge's language data and redraws every
      /// box so the change shows.
      /// </summary>
      public void setDefaultColors()
      {
          GageColors.SetDefaultColors();
          foreach (cGageData Gage in GageDataList)
          {
              Gage.LoadLangData();
          }
          foreach (cGageBox GageBox in GageBoxList)
          {
              GageBox.RedrawBmp();
          }
      }
      /// <summary>
      /// Language 1 is used when the product reports English and 0 otherwise. Every gauge is
      /// switched to it and every box is redrawn.
      /// </summary>
      public void SetDefaultUnits()
      {
          int NewLang = 0;
          if (ParentProduct.IsEnglish())
          {
              NewLang = 1;
          }
          foreach (cGageData Gage in GageDataList)
          {
              Gage.set_gage_language(NewLang);
          }
          foreach (cGageBox GageBox in GageBoxList)
          {
              GageBox.RedrawBmp();
          }

      }
      /// <summary>
      /// Copies each gauge's current dial color into the shared table, keyed by variable name.
      /// </summary>
      public void SaveGageColors()
      {
          foreach (cGageData Gage in GageDataList)
          {
              GageColors.SetColor(Gage.strMonVariable, Gage.DialColor);
          }
      }

      private int GetSelectedCount()
      {
          int Cnt = 0;
          foreach (MonSelectGui Select in GageSelectList)
          {
              if (Select.Selected)
              {
                  Cnt++;
              }
          }
          return Cnt;
      }
      /// <summary>
      /// Periodic upkeep for the page. It sets up the grid columns once, loads saved settings once,
      /// applies pending tick changes, keeps the rows in step with the monitor list, updates blink
      /// states, and runs a pending delayed layout.
      /// </summary>
      public void AdjustGui()
      {
          if (GageGrid.Columns.Count >= 2)
          {
              // Column 0 still being editable marks the columns as not yet set up. Making them
              // read-only stops the grid from editing ticks itself and ends this block on later
              // calls.
              if (GageGrid.Columns[0].ReadOnly == false)
              {
                  GageGrid.Columns["Selected"].DisplayIndex = 0;
                  GageGrid.Columns["Name"].DisplayIndex = 1;

                  GageGrid.Columns["Selected"].ReadOnly = true;
                  GageGrid.Columns["Name"].ReadOnly = true;
                  GageGrid.Columns[1].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
              }
          }
          // Runs once the grid has rows. It loads the saved settings for this page by its page
          // number, then lays out the gauges.
          if (! iniLoaded && GageSelectList.Count > 0)
          {
              iniLoaded = true;
              int PageNum = ParentProduct.GagePageNumber(this);
              ParentProduct.LoadGageIni(PageNum);
              SetGageBoxPosition();
          }
          if (GageSelChanged)
          {
              GageSelChanged = false;
              // RemoveOldData runs first, so any gauge whose variable has left the grid is dropped
              // before the add and remove passes run.
              RemoveOldData();
              bool Added = AddSelectedData();
              Added |= RemoveUnSelectedData();
              // The boxes are laid out again only when a gauge was added or removed. A save is
              // requested for any tick change.
              if (Added)
              {
                  SetGageBoxPosition();
              }
              ParentProduct.ReqSaveProdIni = true;
          }
          if (GageSelectList.Count != ParentProduct.MonScreen.MonSelectList.Count)
          {
              MonitorListToGageSelect();
          }
          // Blink follows the live values, and its phase flips every half second.
          foreach (cGageData Gage in GageDataList)
          {
              Gage.BlinkOn = GetBlinkOn(Gage.strMonVariable);
          }
          foreach (cGageBox GageBox in GageBoxList)
          {
              // TickCount / 500 changes every 500 ms. Redrawing when it changes lets each box show
              // the next blink phase; for example, 1234 ms and 1499 ms both give 2, so only one
              // redraw happens in that half second.
              if (GageBox.HalfSecTimer != Environment.TickCount / 500)
              {
                  GageBox.HalfSecTimer = Environment.TickCount / 500;
                  GageBox.Invalidate();
              }
              GageBox.CheckDataChange();
          }
          // Counts 1→2→3→4 over three calls. The layout runs on the third AdjustGui call after the
          // last resize or show event.
          if (ReqResize > 0)
          {
              ReqResize++;
              if (ReqResize > 3)
              {
                  ReqResize = 0;
                  SetGageBoxPosition();
              }
          }
          ShowToolTips();
      }
      /// <summary>
      /// If any shown gauge's variable is no longer in the grid, the whole list is cleared and
      /// rebuilt from the ticked rows. The gauges then follow the grid's current row order.
      /// </summary>
      public void RemoveOldData()
      {
          bool Changed = false;
          foreach (cGageData Gage in GageDataList)
          {
              if (!FindGageSelect(Gage.strMonVariable))
              {
                  Changed = true;
                  break;
              }
          }
          if (Changed)
          {
              GageDataList.Clear();
              AddSelectedData();
          }
      }
      private bool FindGageSelect(string strVar)
      {
          foreach (MonSelectGui MonSel in GageSelectList)
          {
              if (MonSel != null && MonSel.strVariable == strVar)
              {
                  return true;
              }
          }
          return false;
      }
      /// <summary>
      /// The tooltip is handled only while this page is the selected tab and no product menu is
      /// open. Otherwise, or when the mouse is off a Name cell, any shown tooltip is hidden once.
      /// </summary>
      private void ShowToolTips()
      {
          if (ParentProduct.GagePageNumber(this) == ParentProduct.MonSelectedTab() && !ParentProduct.ProductMenuOpen() && GageGrid != null)
          {
              Point location = GageGrid.PointToClient(Control.MousePosition);
              DataGridView.HitTestInfo hit = GageGrid.HitTest(location.X, location.Y);
              if (hit.Type == DataGridViewHitTestType.Cell)
              {
                  int col = hit.ColumnIndex;
                  int row = hit.RowIndex;
                  if (col == 1 && row >= 0)
                  {
                      Rectangle r = GageGrid.GetCellDisplayRectangle(col, row, false);
                      int MyX;
                      int MyY;
                      // The cell rectangle is relative to the grid. Adding Panel2's location
                      // shifts it into this page's coordinates, and adding the cell height places
                      // the tip just below the cell.
                      MyX = GageSplit.Panel2.Location.X + r.X;
                      MyY = GageSplit.Panel2.Location.Y + r.Y + r.Height;
                      // The tooltip is shown again only when the mouse moves to a different row
                      // height, which stops it from flickering on every poll. It lasts 10 seconds.
                      if (MyY != LastPosY)
                      {
                          LastPosY = MyY;
                          GageToolTip.RemoveAll();
                          string strTip = GetGageToolTip(row);
                          // display tool tip for gui
                          GageToolTip.Show(strTip, this,
                          MyX, MyY,
                          10000);
                      }
                      return;
                  }
              }
          }
          if(LastPosY != 0)
          {
              LastPosY = 0;
              GageToolTip.RemoveAll();
              GageToolTip.Hide(GageGrid);
          }
      }
      /// <summary>
      /// Returns the help text for the row's monitor variable. It returns "" when the row is out of
      /// range or the row has no variable.
      /// </summary>
      private string GetGageToolTip(int row)
      {
          string strTip = "";
          if (row < GageSelectList.Count)
          {
              MonSelectGui GageSelect = GageSelectList[row];
              MonitorVar MonVar = GageSelect.GetMonitorVar();
              if (MonVar != null)
              {
                  strTip = ParentProduct.GetHelpText(MonVar.strHelp);
              }
          }
          return strTip;
      }

      /// <summary>
      /// Clears any highlight while the grid has never had focus. GageGrid_Enter detaches this
      /// handler, and nothing attaches it again.
      /// </summary>
      private void GageGrid_SelectionChanged(Object sender, EventArgs e)
      {
          GageGrid.ClearSelection();
      }
      private void GageGrid_Enter(Object sender, EventArgs e)
      {
          // A new delegate for the same method and target compares equal, so this removes the
          // handler added in the constructor.
          GageGrid.SelectionChanged -= new EventHandler(GageGrid_SelectionChanged);
          SelectRow(true);
      }
      private void GageGrid_Leave(Object sender, EventArgs e)
      {
          SelectRow(false);
      }
      /// <summary>
      /// Moves the current cell to the tick column of the same row and highlights it on enter, or
      /// unhighlights it on leave.
      /// </summary>
      private void SelectRow(bool MySelect)
      {
          if (GageGrid != null && GageGrid.CurrentCell != null)
          {
              DataGridViewCell cell = GageGrid.CurrentCell;
              int col = cell.ColumnIndex;
              int row = cell.RowIndex;
              GageGrid.CurrentCell = GageGrid[0, row];
              GageGrid[0, row].Selected = MySelect;
          }
      }

      /// <summary>
      /// Rebuilds the rows from the monitor screen's list and skips null entries. OrigIndex is the
      /// position among non-null entries, so [a, null, b] gives a=0 and b=1. New row objects are
      /// created, so ticks on the old rows are not carried over.
      /// </summary>
      public void MonitorListToGageSelect()
      {
         GageSelectList.Clear();
         foreach (MonSelectGui Mon in ParentProduct.MonScreen.MonSelectList)
         {
             int Index = GageSelectList.Count;
             if (Mon != null)
             {
                 GageSelectList.Add(new MonSelectGui(ParentProduct, Mon.strVariable, Index));
             }
         }
      }

      /// <summary>
      /// Full layout: refresh gauge data, repack the boxes, choose the cell size and column count
      /// from the box count, and place the boxes row-major. Panel1 is hidden while the boxes redraw
      /// their bitmaps and shown again afterwards.
      /// </summary>
      public void SetGageBoxPosition()
      {
          // load the gage data
          LoadAllGageData();
          // put gauges into gage boxes
          BuildBoxGaugeControls();

          // determine gauge size
          GageBackDiameter = FindGageSize(GageBoxList.Count);
          int MaxColumn = FindGageColCnt(GageBoxList.Count);
          int GageNumber = 0;
          foreach (cGageBox GageBox in GageBoxList)
          {
              GagePosition(GageBox, GageNumber, MaxColumn);
              GageNumber++;
          }
          // redraw the gauges
          GageSplit.Panel1.BackgroundImage = null;
          GageSplit.Panel1.Hide();
          foreach (cGageBox GageBox in GageBoxList)
          {
              GageBox.RedrawBmp();
          }
          GageSplit.Panel1.Show();
      }

      /// <summary>
      /// The order matters. Boxes are emptied, filled by mode (dial, then digital, then on/off),
      /// and then trimmed, so boxes are reused before any new one is made.
      /// </summary>
      public void BuildBoxGaugeControls()
      {
          BuildBoxEmpty();
          BuildBoxDial();
          BuildBoxDigital();
          BuildBoxOnOff();
          BuildBoxTrim();
      }

      public void BuildBoxEmpty()
      {
          foreach (cGageBox GageBox in GageBoxList)
          {
              // remove empty boxes
              GageBox.EmptyBox();
          }
      }
      /// <summary>
      /// A gauge with display mode 1 goes into the first box whose slot count is 0, or into a new
      /// box when none is free.
      /// </summary>
      public void BuildBoxDial()
      {
          foreach (cGageData Gage in GageDataList)
          {
              // build dial gauges in their own variable boxes
              // find a box that has no data
              bool gotBox = false;
              if (Gage.GetDisplayMode() == 1)
              {
                  foreach (cGageBox GageBox in GageBoxList)
                  {
                      if (GageBox.GetSlotCount() == 0)
                      {
                          GageBox.AddGage(Gage);
                          this.GageSplit.Panel1.Controls.Add(GageBox);
                          gotBox = true;
                          break;
                      }
                  }
                  if (!gotBox)
                  {
                      // add new box
                      cGageBox GageBox = new cGageBox(this, ParentProduct);
                      GageBoxList.Add(GageBox);
                      GageBox.AddGage(Gage);
                      this.GageSplit.Panel1.Controls.Add(GageBox);
                  }                  
              }
          }
      }

      /// <summary>
      /// A gauge with display mode 2 shares the first box whose slot count is at most 2. A new box
      /// is made when none qualifies.
      /// </summary>
      public void BuildBoxDigital()
      {
          foreach (cGageData Gage in GageDataList)
          {
              // build digital gauges in their own variable boxes
              // find a box that has no data
              bool gotBox = false;
              if (Gage.GetDisplayMode() == 2)
              {
                  foreach (cGageBox GageBox in GageBoxList)
                  {
                      if (GageBox.GetSlotCount() <= 2)
                      {
                          GageBox.AddGage(Gage);
                          this.GageSplit.Panel1.Controls.Add(GageBox);
                          gotBox = true;
                          break;
                      }
                  }
                  if (!gotBox)
                  {
                      // add new box
                      cGageBox GageBox = new cGageBox(this, ParentProduct);
                      GageBoxList.Add(GageBox);
                      GageBox.AddGage(Gage);
                      this.GageSplit.Panel1.Controls.Add(GageBox);
                  }
              }
          }
      }
      /// <summary>
      /// A gauge with display mode 3 shares the first box whose slot count is at most 3. Gauges
      /// with modes other than 1, 2 and 3 are never placed in a box.
      /// </summary>
      public void BuildBoxOnOff()
      {
          foreach (cGageData Gage in GageDataList)
          {
              // build onOff gauges in their own variable boxes
              // find a box that has no data
              bool gotBox = false;
              if (Gage.GetDisplayMode() == 3)
              {
                  // find a box
                  foreach (cGageBox GageBox in GageBoxList)
                  {
                      if (GageBox.GetSlotCount() <= 3)
                      {
                          GageBox.AddGage(Gage);
                          this.GageSplit.Panel1.Controls.Add(GageBox);
                          gotBox = true;
                          break;
                      }
                  }
                  if (!gotBox)
                  {
                      // add new box
                      cGageBox GageBox = new cGageBox(this, ParentProduct);
                      GageBoxList.Add(GageBox);
                      GageBox.AddGage(Gage);
                      this.GageSplit.Panel1.Controls.Add(GageBox);
                  }
              }
          }
      }

      /// <summary>
      /// Disposes every box left with no gauges. Disposing a control also takes it off its parent
      /// panel. The list is then cut from the first empty box to its end.
      /// </summary>
      public void BuildBoxTrim()
      {
          // remove empty boxes
          // eliminate empty boxes
          foreach (cGageBox GageBox in GageBoxList)
          {
              if (GageBox.GetGageCount() == 0)
              {
                  GageBox.Dispose();
              }
          }
          int NewEnd = 0;
          foreach (cGageBox GageBox in GageBoxList)
          {
              if (GageBox.GetGageCount() == 0)
              {
                  GageBoxList.RemoveRange(NewEnd, GageBoxList.Count - NewEnd);
                  break;
              }
              NewEnd++;
          }
      }

      /// <summary>
      /// Places box n at row n / MaxCol and column n % MaxCol. Example: MaxCol 3, n 4 and a 200 px
      /// cell give row 1 and column 1, so Top is 210 and Left is 220, and the box is 180 px square.
      /// When MaxCol is 0 the box is left where it is.
      /// </summary>
      public void GagePosition(cGageBox MyGage, int GageNumber, int MaxCol)
      {
          if (MaxCol > 0)
          {
              int Row = GageNumber / MaxCol;
              int Col = GageNumber % MaxCol;
              MyGage.Top = Row * GageBackDiameter + TopGageMargin;
              MyGage.Left = Col * GageBackDiameter + LeftGageMargin;

              MyGage.TotalDiameter = (int)(GageBackDiameter * 0.9f);
              MyGage.Width = MyGage.TotalDiameter;
              MyGage.Height = MyGage.TotalDiameter;
          }
      }

      public void LoadAllGageData()
      {
          foreach (cGageData GageData1 in GageDataList)
          {
              LoadGageData(GageData1);
          }
      }

      /// <summary>
      /// Name, units and color are set only when the monitor variable exists. Blink state and
      /// OrigIndex are set either way, and OrigIndex becomes 0 if the variable is not in the grid.
      /// </summary>
      public void LoadGageData(cGageData MyGage)
      {
          if (MyGage != null)
          {
              MonitorVar MonVar = ParentProduct.FindMonitorVar(MyGage.strMonVariable);
              if (MonVar != null)
              {
                  MyGage.GageName = MonVar.get_display_name();
                  MyGage.DisplayUnits = MonVar.get_display_unit();
                  MyGage.DialColor = GageColors.GetColor(MyGage.strMonVariable);
              }
              MyGage.BlinkOn = GetBlinkOn(MyGage.strMonVariable);
              MyGage.OrigIndex = FindOrigIndex(MyGage.strMonVariable);
          }
      }

      /// <summary>
      /// Evaluates the variable's blink expression and gives 0 when there is none. Convert.ToInt32
      /// rounds to even, so 0.5 gives 0 and 1.5 gives 2.
      /// </summary>
      public int GetBlinkOn(string strMonVar)
      {
          double Value = 0;
          MonitorVar MonVar = ParentProduct.FindMonitorVar(strMonVar);
          if (MonVar != null && MonVar.strBlinkMath.Length > 0)
          {
              Value = ParentProduct.ProductAlgebra.CalcVarMath(MonVar.strBlinkMath).Value;
          }
          return Convert.ToInt32(Value);
      }

      /// <summary>
      /// Returns the row position of the variable, or the row count when it is not found.
      /// </summary>
      private int FindSelectIndex(string strVar)
      {
          int Index = 0;
          foreach (MonSelectGui MonSelect in GageSelectList)
          {
              if ( strVar == MonSelect.strVariable)
              {
                  return Index;
              }
              Index++;
          }
          return Index;
      }
      private int FindOrigIndex(string strVar)
      {
          int OrigIndex = 0;
          foreach (MonSelectGui MonSelect in GageSelectList)
          {
              if (strVar == MonSelect.strVariable)
              {
                  OrigIndex = MonSelect.OrigIndex;
                  break;
              }
          }
          return OrigIndex;
      }

      /// <summary>
      /// Finds a square cell size that fits TotalCnt cells in the panel after the margins. The
      /// first loop shrinks the cell to width/i and the second to height/i, each stopping at the
      /// first size whose whole-cell grid holds TotalCnt. Both results are capped at the shorter
      /// side, and the larger one is returned. Example: a 400x200 area with 5 gauges gives 100 from
      /// both loops, so the cell is 100. With 0 gauges the shorter side is returned.
      /// </summary>
      private int FindGageSize(int TotalCnt)
      {
          int PanelW = GageSplit.Panel1.Width - LeftGageMargin ;
          int PanelH = GageSplit.Panel1.Height - TopGageMargin;
          if (PanelW < 0)
          {
              PanelW = 0;
          }
          if (PanelH < 0)
          {
              PanelH = 0;
          }

          int LMin = PanelW;
          if (LMin > PanelH)
          {
              LMin = PanelH;
          }

          int Col = PanelW;
          int Row = PanelH;

          for (int i1 = 1; i1 <= TotalCnt; i1++)
          {
              Col = PanelW / i1;
              if (Col != 0)
              {
                  int ColCnt1 = PanelW / Col;
                  int RowCnt1 = PanelH / Col;
                  if (ColCnt1 * RowCnt1 >= TotalCnt)
                  {
                      break;
                  }
              }
          }
          for (int i2 = 1; i2 <= TotalCnt; i2++)
          {
              Row = (PanelH / i2);
              if (Row != 0)
              {
                  int ColCnt1 = PanelW / Row;
                  int RowCnt1 = PanelH / Row;
                  if (ColCnt1 * RowCnt1 >= TotalCnt)
                  {
                      break;
                  }
              }
          }
          if (Col > LMin)
          {
              Col = LMin;
          }
          if (Row > LMin)
          {
              Row = LMin;
          }
          if (Col > Row)
          {
              return Col;
          }
          return Row;
      }

      /// <summary>
      /// Returns how many whole cells fit across the panel. Example: 400 / 100 gives 4.
      /// GageBackDiameter is raised to at least 1 first, which avoids division by zero. The result
      /// is 0 when the panel is narrower than one cell.
      /// </summary>
      private int FindGageColCnt(int TotalCnt)
      {
          int Savex1 = TotalCnt;
          int sWidth1 = GageSplit.Panel1.Width - LeftGageMargin;
          int sHeight1 = GageBackDiameter;
          if (sHeight1 <= 1)
          {
              sHeight1 = 1;
          }

          if (sWidth1 < 0)
          {
              sWidth1 = 0;
          }
          if (GageBackDiameter < 1)
          {
              GageBackDiameter = 1;
          }
          Savex1 = sWidth1 / GageBackDiameter;
          return Savex1;
      }
      public cGageData FindGageData(string MyVar)
      {
          foreach (cGageData Gage in GageDataList)
          {
              if (MyVar == Gage.strMonVariable)
              {
                  return Gage;
              }
          }
          return null;
      }
      /// <summary>
      /// Appends a loaded entry for each ticked row that has none, in the grid's current row order.
      /// It returns true when anything was added.
      /// </summary>
      public bool AddSelectedData()
      {
          bool Added = false;
          int i = 0;
          foreach (MonSelectGui MonSelect in GageSelectList)
          {
              if (MonSelect.Selected)
              {
                  if (FindGageData(MonSelect.strVariable) == null)
                  {
                      cGageData NewGage = new cGageData(this, ParentProduct, MonSelect.strVariable);
                      GageDataList.Add(NewGage);
                      LoadGageData(NewGage);
                      Added = true;
                  }
              }
              i++;
          }
          return Added;
      }
      public bool RemoveUnSelectedData()
      {
          bool Removed = false;
          foreach (MonSelectGui MonSelect in GageSelectList)
          {
              if (!MonSelect.Selected)
              {
                  cGageData GageData = FindGageData(MonSelect.strVariable);
                  if (GageData != null)
                  {
                      RemoveGageData(MonSelect.strVariable);
                      Removed = true;
                  }
              }
          }
          return Removed;
      }
      /// <summary>
      /// The break matters: removing from the list inside foreach would throw on the next step of
      /// the loop. Only the first entry with that name is removed.
      /// </summary>
      public void RemoveGageData(string MyVar)
      {
          foreach (cGageData Gage in GageDataList)
          {
              if (MyVar == Gage.strMonVariable)
              {
                  GageDataList.Remove(Gage);
                  break;
              }
          }
      }
      public void SetPageFont(Font MyFont)
      {
          if (GageGrid != null)
          {
              GageGrid.Font = MyFont;
          }
      }
    }
}
