/*
 * Keeps a product window's layout and display settings in text files of key=value lines, builds
 * its window menu and tab captions, and checks the web for firmware upgrades. SaveProductIni
 * writes each settings section through its own Save helper into two files in the product's view
 * folder: one named after the product number and one that adds the serial number. LoadProductIni
 * reads the same files back, passing each line to a decoder chosen by the line's key prefix, and
 * LoadGageIni re-reads just the gage lines for one page. DownloadVersion runs the upgrade flow: it
 * loads the version list, asks the user, then downloads and starts the upgrade.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Web;
using System.Net;

namespace ZendaTia {
  public partial class ProductForm : WMTouchForm {

    /// <summary>
    /// Rebuilds the window menu every time it opens, so it always lists the current entries of
    /// ProductDirList. The click handler is made once and kept in DropDownEvent, so every item
    /// shares that one delegate.
    /// </summary>
    void Window_DropDownOpening(object sender, EventArgs e) {
      if (DropDownEvent == null) DropDownEvent = new EventHandler(PnMenuItem_Click);

      // Clearing first keeps entries from piling up each time the menu opens.
      PnWindowMenuItem.DropDownItems.Clear();
      foreach (var p in main_hub.ProductDirList) {
        var item = new ToolStripMenuItem();
        String strMenu = p.GetMenuText();
        item.Name = strMenu;
        item.Text = strMenu;
        item.Size = new System.Drawing.Size(125, 22);
        item.Click += DropDownEvent;
        PnWindowMenuItem.DropDownItems.Add(item);
      }
    }  /* Window_DropDownOpening */

    /// <summary>
    /// Builds the same menu as Window_DropDownOpening, but gives each item a new handler delegate
    /// instead of the shared DropDownEvent.
    /// </summary>
    public void LoadPnWindowDropDown() {
      PnWindowMenuItem.DropDownItems.Clear();
      foreach (var p in main_hub.ProductDirList) {
        var item = new ToolStripMenuItem();
        String strMenu = p.GetMenuText();
        item.Name = strMenu;
        item.Text = strMenu;
        item.Size = new System.Drawing.Size(125, 22);
        item.Click += new EventHandler(PnMenuItem_Click);
        PnWindowMenuItem.DropDownItems.Add(item);
      }
    }  /* LoadPnWindowDropDown */

    /// <summary>
    /// Finds the clicked item by comparing references, then shows the window whose menu text
    /// matches the item text. That text came from GetMenuText when the menu was built.
    /// </summary>
    private void PnMenuItem_Click(object sender, EventArgs e) {
      foreach (ToolStripMenuItem item in PnWindowMenuItem.DropDownItems) {
        if (item == sender) {
          ToolStripMenuItem SelItem = item as ToolStripMenuItem;
          main_hub.ShowWindow(SelItem.Text);
        }
      }
    }  /* PnMenuItem_Click */

    /// <summary>
    /// Owner-draw handler: looks up the tab's own caption and hands the painting to DrawTabText.
    /// </summary>
    private void TabCtlTop_DrawItem(object sender, DrawItemEventArgs e) {
      TabControl tc = (TabControl)sender;
      string s = tc.TabPages[e.Index].Text;
      DrawTabText(tc, e, s);
    }  /* TabCtlTop_DrawItem */

    /// <summary>
    /// Paints one tab. An unselected tab gets control-colored text on the control background. A
    /// selected tab gets a light gray background, or white text on the highlight color when its
    /// TabControl has focus. The caption argument is what gets drawn, so a caller can show text
    /// that differs from the page's Text.
    /// </summary>
    public void DrawTabText(TabControl tabControl, DrawItemEventArgs e, String caption) {
      Color ForeColor = SystemColors.ControlText;
      Color BackColor = SystemColors.Control;
      if (e.Index == tabControl.SelectedIndex) {
        BackColor = Color.LightGray;
        if (tabControl.Focused) {
          ForeColor = Color.White;
          BackColor = SystemColors.Highlight;
        }
      }
      Brush _TextBrush = new SolidBrush(ForeColor);
      Rectangle _TabBounds = e.Bounds;
      Brush _TabBrush = new SolidBrush(BackColor);
      String text = tabControl.TabPages[e.Index].Text;
      StringFormat _StringFlags = new StringFormat();
      _StringFlags.Alignment = StringAlignment.Near;
      e.Graphics.FillRectangle(_TabBrush, _TabBounds);
      // Drops the text rectangle 3 pixels and makes it 3 pixels shorter, so the caption sits lower
      // than the filled background.
      _TabBounds = new Rectangle(_TabBounds.X, _TabBounds.Y + 3, _TabBounds.Width, _TabBounds.Height - 3);
      e.Graphics.DrawString(caption, e.Font, _TextBrush,
        _TabBounds, _StringFlags);
      // The StringFormat and both brushes are created on every paint, so they are disposed here.
      _StringFlags.Dispose();
      _TabBrush.Dispose();
      _TextBrush.Dispose();
    }  /* DrawTabText */

    /// <summary>
    /// Upgrade check. LoadVersionFromWeb fills the release and beta versions and URLs on main_hub.
    /// The dialog appears if the user asked for the check, or if the release is newer than
    /// strVersionCurrent. After the user confirms, the release or beta pair is chosen,
    /// UpgradeRequired and OkToUpgrade are checked again, and only then is the file downloaded.
    /// </summary>
    public void DownloadVersion(bool UserRequested, String strPn, String strVersionCurrent) {
      bool UpgradeRequested = false;
      String strVersionDownload = "";
      String strUrlDownload = "";

      //  if the version list can not be loaded we do not have internet connection
      bool LoadOk = LoadVersionFromWeb(UserRequested, strPn);
      if (!LoadOk) {
        return;
      }

      // Only the release version is tested here. A list that holds only a Beta entry for this
      // product still ends with "No upgrade found", and that message shows even for checks the
      // user did not request.
      strVersionDownload = main_hub.strVersionRelease;
      if (strVersionDownload.Length == 0) {
        MessageBox.Show("No upgrade found");
        return;
      }

      if (UserRequested || main_hub.UpgradeRequired(strVersionCurrent, strVersionDownload)) {
        DialogWebUpgrade dlg = new DialogWebUpgrade(main_hub, strPn);
        dlg.StartPosition = FormStartPosition.CenterParent;
        dlg.UseBeta = false;
        dlg.strVersionCurrent = strVersionCurrent;
        dlg.strVersionBeta = main_hub.strVersionBeta;
        dlg.strVersionRelease = main_hub.strVersionRelease;
        dlg.LoadDisplayText();

        // The dialog can change the beta choice and both version strings, so they are copied back
        // to main_hub before the download target is picked.
        if (dlg.ShowDialog() == DialogResult.OK) {
          main_hub.UseBetaUpgrades = dlg.UseBeta;
          main_hub.strVersionBeta = dlg.strVersionBeta;
          main_hub.strVersionRelease = dlg.strVersionRelease;
          UpgradeRequested = true;
        }
        dlg.Dispose();

        if (UpgradeRequested) {
          // Release is the default; a beta choice from the dialog replaces both the version and
          // the URL.
          strVersionDownload = main_hub.strVersionRelease;
          strUrlDownload = main_hub.strUrlRelease;
          if (main_hub.UseBetaUpgrades) {
            strVersionDownload = main_hub.strVersionBeta;
            strUrlDownload = main_hub.strUrlBeta;
          }
          // The choice is compared again because the dialog may have switched to a beta version
          // that is not newer than the current one.
          if (main_hub.UpgradeRequired(strVersionCurrent, strVersionDownload)) {
            if (main_hub.OkToUpgrade(strVersionCurrent, strVersionDownload, strPn)) {
              DownloadUpgrade(strUrlDownload);
            }
          }
          else {
            MessageBox.Show("Product is up to date");
          }
        }
      }
    }  /* DownloadVersion */

    /// <summary>
    /// Downloads the upgrade list and keeps the entries for strPn. It returns false only when the
    /// download itself fails. A parse error shows a message but still returns true, leaving any
    /// versions not yet read as empty strings, and DownloadVersion then reports that no upgrade was
    /// found.
    /// </summary>
    public bool LoadVersionFromWeb(bool UserRequested, String strPn) {
      var strUpgradeData = new byte[0];

      // Both versions are cleared first so a value left from an earlier product or check cannot
      // survive a list that lacks that entry.
      main_hub.strVersionRelease = "";
      main_hub.strVersionBeta = "";
      
      String strUpgradeSite = "HTTP://updates.example/Upgrades.xml";
      try {
        using (var web = new WebClient()) {
          strUpgradeData = web.DownloadData(strUpgradeSite);
        }
      } 
      catch {
        // A failed connection stays silent for automatic checks and is reported only when the user
        // asked.
        if (UserRequested) {
          MessageBox.Show("Can not connect to server");
        }
        return false;
      }

     
      try {
        String strData = main_hub.ByteToString(strUpgradeData);
        var doc = new XmlDocument();
        // With no resolver, LoadXml does not fetch external DTDs or entities named in the
        // downloaded document.
        doc.XmlResolver = null;
        doc.LoadXml(strData);

        // Each firmware element must have name, level, version and url children. A missing child
        // makes SelectSingleNode return null, and reading InnerText then throws into the catch
        // below.
        XmlNodeList nodeSearch = doc.SelectNodes("//upgrades/firmware");
        foreach (XmlNode node in nodeSearch) {
          String strXmlFirmwarePn = node.SelectSingleNode("./name").InnerText;
          // Name and level are compared exactly, case included. Levels other than "Beta" and
          // "Release" are ignored, and if several entries match, the last one read wins.
          if (strXmlFirmwarePn == strPn) {
            String strXmlLevel = node.SelectSingleNode("./level").InnerText;
            if (strXmlLevel == "Beta") {
              main_hub.strVersionBeta = node.SelectSingleNode("./version").InnerText;
              main_hub.strUrlBeta = node.SelectSingleNode("./url").InnerText;
            }
            if (strXmlLevel == "Release") {
              main_hub.strVersionRelease = node.SelectSingleNode("./version").InnerText;
              main_hub.strUrlRelease = node.SelectSingleNode("./url").InnerText;
            }
          }
        }
      }
      catch (Exception e) {
        MessageBox.Show("Download Version  " + e.Message);
      }
      return true;
    }  /* LoadVersionFromWeb */

    /// <summary>
    /// Downloads the upgrade file and writes it to the "Upgrade" view folder as &lt;product
    /// number&gt;.ehe, replacing any earlier download. It then hands that path to UpgradeBox.
    /// Nothing is saved when the folder is missing or the download is empty.
    /// </summary>
    private void DownloadUpgrade(String strUrl) {
      Cursor = Cursors.WaitCursor;

      byte[] FileData;
      try {
        using (var web = new WebClient()) {
          FileData = web.DownloadData(strUrl);
        }
      }
      catch {
        // The wait cursor must be reset on this early return, because the reset at the end is not
        // reached.
        Cursor = Cursors.Default;
        MessageBox.Show("Can not connect to server");
        return;
      }

      if (FileData.Length > 0) {
        String strPath = main_hub.GetViewFilePath("Upgrade");
        if (System.IO.Directory.Exists(strPath)) {
          //  save the download
          String strProdPn = GetProductPn();
          String strFilePath = strPath + "\\" + strProdPn + ".ehe";
          System.IO.File.WriteAllBytes(strFilePath, FileData);
          //  upgrade from downloaded file
          UpgradeBox.StartFileUpgrade(strFilePath);
        }
      }
      Cursor = Cursors.Default;
    }  /* DownloadUpgrade */

    /// <summary>
    /// Runs a requested save unless one is already running. The request flag is cleared before
    /// saving, so a new request raised while the file is being written stays set for the next call.
    /// </summary>
    public void TrySaveProdIni() {
      if (ReqSaveProdIni && !SaveProdIniBusy) {
        ReqSaveProdIni = false;
        SaveProdIniBusy = true;
        SaveProductIni();
        SaveProdIniBusy = false;
      }
    }  /* TrySaveProdIni */

    /// <summary>
    /// Writes two files into the product's view folder, and writes neither if the product number is
    /// empty or the folder is missing. &lt;pn&gt;.ini holds layout and display settings.
    /// &lt;pn&gt;_Sn&lt;serial&gt;.ini holds the user's renames for this serial number. Most
    /// section writers catch their own errors, so one failing section still lets the later ones be
    /// written. An error that escapes goes to ShowCatchMsg.
    /// </summary>
    public void SaveProductIni() {
      String strProdPn = GetProductPn();
      if (strProdPn.Length > 0) {
        try {
          String strSavePath = main_hub.GetViewFilePath(strProdPn);
          if (System.IO.Directory.Exists(strSavePath)) {
            String strFilePath = strSavePath + "\\" + strProdPn + ".ini";
            using (var sw = new StreamWriter(strFilePath)) {
              // The writing order does not bind the reader, because LoadProductIni matches every
              // line by prefix and ignores where it sits.
              SaveProductSetup(sw);
              sw.WriteLine("MonSel=" + MonScreen.GetMonitorOrder());
              SaveGageSetup(sw);
              SaveSettingSetup(sw);
              SaveTable3D(sw);
              SaveTabSelect(sw);
              SaveTabNames(sw);
              SaveSpiltPos(sw);
              SavePlotTraceOn(sw);
              SavePlotTraceSelect(sw);
              WritePlotColor(sw);
              SavePlotImports(sw);
              SaveUserFuncKeys(sw);
              SaveUserLevel(sw);
              SaveMonPlotSelect(sw);
              SaveMonPlotMinMax(sw);
              SaveMonPlotScale(sw);
              SaveMonPlotColor(sw);
              SaveMonPlotWidth(sw);
              SaveMonPlotSplit(sw);
              sw.WriteLine("LastProductPath=" + LastProductPath);
            }
            // Text and trace renames go to a file per serial number, so units of the same product
            // keep separate names.
            strFilePath = strSavePath + "\\" + strProdPn + "_Sn" + GetProductSn() + ".ini";
            using (var sw = new StreamWriter(strFilePath)) {
              SaveTextRename(sw);
              SaveTraceRename(sw);
            }
          }
        }
        catch(Exception e) {
          main_hub.ShowCatchMsg("SaveProductIni  " + e.Message);
        }
      }
    }  /* SaveProductIni */

    /// <summary>
    /// Writes one line per trace, numbering traces from 1. Example: trace 2 of plot P1 in pure red
    /// gives "TraceColor=P1,2,-65536", because ToArgb packs alpha 255 into the sign bit.
    /// </summary>
    private void WritePlotColor(StreamWriter sw) {
      foreach (PlotVar plot in PlotVarList) {
        int iCnt = plot.GetTraceCnt();
        for (int i0 = 1; i0 <= iCnt; i0++) {
          Color TraceColor = plot.get_trace_color(i0);
          sw.WriteLine("TraceColor=" + plot.Id + "," + i0.ToString() + "," + TraceColor.ToArgb().ToString());
        }
      }
    }  /* WritePlotColor */

    /// <summary>
    /// Scans the plain traces and the imported ones together (numbers 1 to trace count plus import
    /// count) and writes only the imported traces. Each line has the form
    /// "TraceImport=id,n,name;x1,y1,x2,y2…". A null point list leaves nothing after the semicolon.
    /// </summary>
    private void SavePlotImports(StreamWriter sw) {
      foreach (PlotVar plot in PlotVarList) {
        int iCnt = plot.GetTraceCnt() + plot.GetImportCnt();
        for (int i0 = 1; i0 <= iCnt; i0++) {
          if (plot.is_imported_trace(i0)) {
            List<ColorDataPoint> PointList = plot.get_point_list(i0);
            String buff = "";
            if (PointList != null) {
              foreach (ColorDataPoint point in PointList) {
                if (buff.Length > 0) buff += ",";
                buff += (point.xRaw.ToString() + "," + point.yRaw.ToString());
              }
            }
            sw.WriteLine("TraceImport=" + plot.Id + "," + i0.ToString() + "," + plot.GetTraceName(i0) + ";" + buff);
          }
        }
      }
    } /* SavePlotImports */

    /// <summary>
    /// Only variables with a non-empty user name are written, as "TextName=id,name".
    /// </summary>
    private void SaveTextRename(StreamWriter sw) {
      foreach (TextVar myvar in TextVarList) {
        String uname = myvar.get_user_name();
        if (uname.Length > 0) {
          sw.WriteLine("TextName=" + myvar.Id + "," + uname);
        }
      }
    }  /* SaveTextRename */

    /// <summary>
    /// Null plots and null traces are skipped. Each line keys the rename by plot Id and
    /// trace_number, for example "TraceName=P1,3,Left".
    /// </summary>
    private void SaveTraceRename(StreamWriter sw) {
      foreach (PlotVar myvar in PlotVarList) {
        if (myvar != null) {
          foreach (TraceVar trace in myvar.TraceList) {
            if (trace != null) {
              String uname = trace.UserName;
              if (uname.Length > 0) {
                sw.WriteLine("TraceName=" + myvar.Id + "," + trace.trace_number + "," + uname);
              }
            }
          }
        }
      }
    }  /* SaveTraceRename */

    /// <summary>
    /// The key itself holds a comma ("UserFuncKey,F1"), and LoadProductIni dispatches on the
    /// "UserFuncKey" prefix alone.
    /// </summary>
    private void SaveUserFuncKeys(StreamWriter sw) {
      try {
        sw.WriteLine("UserFuncKey,F1=" + strFunctionKey_1);
        sw.WriteLine("UserFuncKey,F2=" + strFunctionKey_2);
        sw.WriteLine("UserFuncKey,F3=" + strFunctionKey_3);
        sw.WriteLine("UserFuncKey,F4=" + strFunctionKey_4);
        sw.WriteLine("UserFuncKey,F5=" + strFunctionKey_5);
        sw.WriteLine("UserFuncKey,F6=" + strFunctionKey_6);
      }
      catch (Exception e) {
        main_hub.ShowCatchMsg("SaveFunctionKeys  " + e.Message);
      }
    }  /* SaveUserFuncKeys */

    private void SaveUserLevel(StreamWriter sw) {
      try {
        sw.WriteLine("UserLevel=" + GuiUserLevel.ToString());
      }
      catch (Exception e) {
        main_hub.ShowCatchMsg("SaveUserLevel  " + e.Message);
      }
    }  /* SaveUserLevel */

    /// <summary>
    /// Writes the window and form settings that LoadProductIni's Decode methods read back.
    /// </summary>
    private void SaveProductSetup(StreamWriter sw) {
      try {
        sw.WriteLine("LangUnits=" + GetLangUnits());
        sw.WriteLine("WindowState=" + GetWindowState());
        sw.WriteLine("WindowSize=" + GetWindowSize());
        sw.WriteLine("WindowLocation=" + GetWindowLocation());
        sw.WriteLine("FormFont=" + Font.FontFamily.Name);
        sw.WriteLine("CustomColors=" + EncodeCustomColors());
        sw.WriteLine("CheckForUpgrade=" + CheckForUpgrade.ToString());
      }
      catch (Exception e) {
        main_hub.ShowCatchMsg("SaveProductSetup  " + e.Message);
      }
    }  /* SaveProductSetup */

    /// <summary>
    /// Joins the stored custom colors into a comma-separated list of integers, for example
    /// "16777215,255". A null or empty list gives an empty string.
    /// </summary>
    public String EncodeCustomColors() {
      String buff = "";
      if(CustomColorList != null) foreach(int c in CustomColorList) {
          if (buff.Length > 0) buff += ",";
          buff += c.ToString();
        }
      return buff;
    }  /* EncodeCustomColors */

    /// <summary>
    /// Expects the whole "CustomColors=..." line. Anything without exactly one '=' is ignored and
    /// leaves the list untouched. A part that does not parse is stored as 0, because TryParse sets
    /// its out value to 0 on failure.
    /// </summary>
    public void DecodeCustomColors(String Buff) {
      String[] parts = Buff.Split('=');
      if (parts.Length == 2) {
        CustomColorList.Clear();
        int c = 0;
        String[] pair = parts[1].Split(',');
        foreach (String part in pair) {
          Int32.TryParse(part, out c);
          CustomColorList.Add(c);
        }
      }
    }  /* DecodeCustomColors */

    /// <summary>
    /// Stores a new list built from the array.
    /// </summary>
    public void PutCustomColors(int[] ColorList) {
      CustomColorList = new List<int>(ColorList);
    }  /* PutCustomColors */

    /// <summary>
    /// Returns an array copy, so changing it does not affect CustomColorList.
    /// </summary>
    public int[] GetCustomColors() {
      int[] list = CustomColorList.ToArray();
      return list;
    }  /* GetCustomColors */

    /// <summary>
    /// Only LANGUAGE_ENGLISH maps to "English"; every other setting is saved as "Metric".
    /// </summary>
    private String GetLangUnits() {
      String buff = "Metric";
      if (LangSelect == select_language.LANGUAGE_ENGLISH) {
        buff = "English";
      }
      return buff;
    }

    /// <summary>
    /// Prefers the live state. When the form is minimized, it falls back to m_WindowState. For
    /// example, a form minimized from a maximized window, with m_WindowState Maximized, saves
    /// "Maximized". If neither gives Maximized or Normal, the value is empty.
    /// </summary>
    private String GetWindowState() {
      if (WindowState.Equals(FormWindowState.Maximized)) {
        return "Maximized";
      }
      else if (WindowState.Equals(FormWindowState.Normal)) {
        return "Normal";
      }
      else if (m_WindowState.Equals(FormWindowState.Maximized)) {
        return "Maximized";
      }
      else if (m_WindowState.Equals(FormWindowState.Normal)) {
        return "Normal";
      }
      return "";
    }

    /// <summary>
    /// The live size is used only in the Normal state with both sides positive. Otherwise the
    /// stored m_WindowSize is used, and if that is not positive either, the value is empty.
    /// </summary>
    private String GetWindowSize() {
      if ((Size.Width > 0) && (Size.Height > 0) && WindowState.Equals(FormWindowState.Normal)) {
        return Size.Width.ToString() + "," + Size.Height.ToString();
      }
      else if (m_WindowSize.Width > 0 && m_WindowSize.Height > 0) {
        return m_WindowSize.Width.ToString() + "," + m_WindowSize.Height.ToString();
      }
      return "";
    }

    /// <summary>
    /// Same choice as GetWindowSize. A window whose X or Y is 0 or negative, as at the screen's
    /// top-left edge or on a monitor to the left, falls back to m_WindowLocation.
    /// </summary>
    private String GetWindowLocation() {
      if ((Location.X > 0) && (Location.Y > 0) && WindowState.Equals(FormWindowState.Normal)) {
        return Location.X.ToString() + "," + Location.Y.ToString();
      }
      else if (m_WindowLocation.X > 0 && m_WindowLocation.Y > 0) {
        return m_WindowLocation.X.ToString() + "," + m_WindowLocation.Y.ToString();
      }
      return "";
    }

    /// <summary>
    /// Four passes over the gage pages, each numbering pages from 1: monitor order, colors,
    /// languages and limits. Page numbers, not indexes, go into the keys; LoadProductIni passes 0
    /// for the page argument of the gage decoders, while LoadGageIni passes a chosen page.
    /// </summary>
    private void SaveGageSetup(StreamWriter sw) {
      try {
        int PageCnt = 1;

        foreach (PageGage pg in GagePageList) {
          sw.WriteLine("GagePos," + PageCnt.ToString() + "=" + pg.GetGageMonOrder());
          PageCnt++;
        }

        PageCnt = 1;
        foreach (PageGage pg in GagePageList) {
          // SaveGageColors runs before GageColors is read for the comparison below.
          pg.SaveGageColors();
          Color ThemeColor = pg.GageColors.GetDefaultColor();
          foreach (MonSelectGui mon in pg.GageSelectList) {
            Color myColor = pg.GageColors.GetColor(mon.strVariable);
            // Only colors that differ from the page's default theme color are written, for example
            // "GageColor,2,<variable>=<argb>", so untouched gages keep following the theme.
            if (myColor != ThemeColor) {
              sw.Write("GageColor," + PageCnt.ToString() + "," + mon.strVariable.ToString() + "=");
              sw.Write(myColor.ToArgb().ToString());
              sw.WriteLine("");
            }
          }
          PageCnt++;
        }

        PageCnt = 1;
        foreach (PageGage pg in GagePageList) {
          foreach (cGageData gage in pg.GageDataList) {
            // Languages are keyed by each gage's OrigIndex, while colors and limits are keyed by
            // variable name.
            sw.WriteLine("GageLanguage," + PageCnt.ToString() + "," + gage.OrigIndex.ToString() + "=" + gage.get_gage_language().ToString());
          }
          PageCnt++;
        }

        PageCnt = 1;
        foreach (PageGage pg in GagePageList) {
          foreach (cGageData gage in pg.GageDataList) {
            String Limits = gage.GetUserLimits();
            // Gages with no user limits produce no line.
            if (Limits.Length > 0) {
              sw.WriteLine("GageLimits," + PageCnt.ToString() + "," + gage.strMonVariable + "=" + Limits);
            }
          }
          PageCnt++;
        }
      }
      catch (Exception e) {
        main_hub.ShowCatchMsg("SaveGageSetup  " + e.Message);
      }
    }  /* SaveGageSetup */

    private void SaveSettingSetup(StreamWriter sw) {
      try {
        foreach (SettingVar v in SettingsVarList) {
          sw.WriteLine("SettingLanguage," + v.Id + "=" + v.get_language().ToString());
        }
      }
      catch (Exception e) {
        main_hub.ShowCatchMsg("SaveSettingSetup  " + e.Message);
      }
    }  /* SaveSettingSetup */

    /// <summary>
    /// The Table3D_On flag is saved as 1 or 0, for example "Table3D,&lt;id&gt;=1".
    /// </summary>
    private void SaveTable3D(StreamWriter sw) {
      int value = 0;
      try {
        foreach (TableVar v in TableVarList) {
          value = 0;
          if (v.Table3D_On) value = 1;
          sw.WriteLine("Table3D," + v.Id + "=" + value.ToString());
        }
      }
      catch (Exception e) {
        main_hub.ShowCatchMsg("SaveTableSetup  " + e.Message);
      }
    }  /* SaveTable3D */

    private void SaveTabSelect(StreamWriter sw) {
      /*
       *  This function saves the sequence of selected tab indexes, starting at the top TabControl
       *  and following each selected TabPage that hosts a nested control named "TabControl".
       */
      try {
        //  Get First Control and its tabs
        TabControl myTab = TabCtlTop;
        // Holds up to 32 levels of nesting; a deeper chain overflows the array and the exception
        // goes to the catch below.
        int[] iList = new int[32];
        int iCnt = 0;

        while (myTab.TabCount > 0) {
          int tabIndex = myTab.SelectedIndex;
          iList[iCnt++] = tabIndex;

          /* Go to the next tab, which may be an Tab with an embedded TabControl */
          TabPage tbpg = myTab.TabPages[tabIndex];
          // Only direct children of the selected page named "TabControl" are searched, because
          // searchAllChildren is false. The walk stops at the first page without one. Example: top
          // tab 2, then nested tab 0, then nested tab 1, gives "TabSel=2,0,1".
          Control[] ctrl = tbpg.Controls.Find("TabControl", false);
          if (ctrl.Length == 0) {
            break;
          }
          myTab = (TabControl)ctrl[0];
        }

        /* Save the State of the Tabs to the Index file */
        int k = 0;
        String buff = "TabSel=";
        for (k = 0; k < iCnt; k++) {
          if (k > 0) buff += ',';
          buff += iList[k].ToString(); ;
        }
        sw.WriteLine(buff);
      }
      catch (Exception e) {
        main_hub.ShowCatchMsg("SaveTabSelect  " + e.Message);
      }
    }  /* SaveTabSelect */

    private void SaveTabNames(StreamWriter sw) {
      try {
        int i0, iCnt = TabCtlGages.TabPages.Count;
        // Page 0 is skipped, so only captions from the second gage tab on are saved, for example
        // "TabText,1=Engine".
        for (i0 = 1; i0 < iCnt; i0++) {
          sw.WriteLine("TabText," + i0.ToString() + "=" + TabCtlGages.TabPages[i0].Text);
        }
        int GageTabSel = TabCtlGages.SelectedIndex;
        sw.WriteLine("GageTab=" + GageTabSel.ToString());
      }
      catch (Exception e) {
        main_hub.ShowCatchMsg("SaveTabNames  " + e.Message);
      }
    }  /* SaveTabNames */

    private void SaveSpiltPos(StreamWriter sw) {
      try {        
        /* Save the percent of the top splitter */
        int iWidth = TopSplit.Width;
        if (iWidth < 1) iWidth = 1;
        float fPercent = TopSplit.GetSplitPercent();
        int iPercent = (int)fPercent;
        sw.WriteLine("SplitTop=" + iPercent.ToString());

        /* Save the percent of the monitor screen splitter */
        int iHeight = MonScreen.MonSplit.Height;
        if (iHeight < 1) iHeight = 1;
        fPercent =  MonScreen.MonSplit.GetSplitPercent();
        iPercent = (int)fPercent;
        sw.WriteLine("SplitMon=" + iPercent.ToString());

        /* Save the percent of each Gage Control Tab Splitter */
        int i0 = 1;
        foreach (PageGage pg in GagePageList) {
          iHeight = pg.GageSplit.Height;
          if (iHeight < 1) iHeight = 1;
          fPercent = pg.GageSplit.GetSplitPercent();
          iPercent = (int)fPercent;
          sw.WriteLine("SplitGage," + i0.ToString() + "=" + iPercent.ToString());
          i0++;
        }

        /* Save the Plot Selection Splitters */
        String buff;
        String rawHeight;
        String sPercent;
        foreach (PagePlot plot in PlotPageList) {
          // Plot pages save both SplitterDistance values in pixels rather than a percent, as
          // "SplitPlot,<variable>=<container>,<view>".
          int SplitC = plot.PlotSplitContainer.SplitterDistance;
          rawHeight = SplitC.ToString();
          int SplitV = plot.PlotViewSplit.SplitterDistance;
          sPercent = SplitV.ToString();
          buff = "SplitPlot," + plot.strPlotVariable + "=" + rawHeight + "," + sPercent;
          sw.WriteLine(buff);
        }
      }
      catch (Exception e) {
        main_hub.ShowCatchMsg("SaveSpiltPos    " + e.Message);
      }
    }  /* SaveSpiltPos */

    /// <summary>
    /// Writes one visibility flag per trace in PlotTraceList order. A page with visible, hidden and
    /// visible traces gives "TraceOn,&lt;variable&gt;=1,0,1".
    /// </summary>
    public void SavePlotTraceOn(StreamWriter sw) {
      try {
        String buff;
        foreach (PagePlot plot in PlotPageList) {
          buff = "";
          foreach (PlotTrace trace in plot.PlotTraceList) {
            if (buff.Length > 0) buff += ",";
            if (trace.View) buff += "1";
            else buff += "0";
          }
          sw.WriteLine("TraceOn," + plot.strPlotVariable + "=" + buff);
        }
      }
      catch (Exception e) {
        main_hub.ShowCatchMsg("SavePlotSelect   " + e.Message);
      }
    }  /* SavePlotTraceOn */

    public void SavePlotTraceSelect(StreamWriter sw) {
      try {
        foreach (PagePlot pg in PlotPageList) {
          // Pages whose variable has no PlotVar on ParentProduct write no TraceSelect line.
          PlotVar pv = ParentProduct.FindPlotVar(pg.strPlotVariable);
          if (pv != null) {
            sw.WriteLine("TraceSelect," + pg.strPlotVariable + "=" + pv.TraceSelected.ToString());
          }
        }
      }
      catch (Exception e) {
        main_hub.ShowCatchMsg("SavePlotSelect   " + e.Message);
      }
    }  /* SavePlotTraceSelect */

    /* The monitor page's line "time,value,..." goes on to the monitor plot unless it is stopped */
    public void LiveMonitorPlot(String csv) {
      if (MonPlot != null && !MonPlot.GetStop()) {
        // The row names are refreshed before each data update, so the trace names follow the
        // current monitor rows.
        displayLiveMonitorNames();
        MonPlot.displayMonitorData(csv);
        MonPlot.RefreshMonPlotScreen();
      }
    }  /* LiveMonitorPlot */

    /* Names the monitor plot's rows after the monitor page's data rows that have a value column */
    public void displayLiveMonitorNames() {
      if (MonPlot != null) {
        List<String> names = new List<String>();
        // Null rows and rows without a monitor variable are left out, so the names come in
        // MonDataList order with those rows skipped.
        foreach (MonDataGui row in MonScreen.MonDataList) {
          if (row != null && row.GetMonitorVar() != null) names.Add(row.Name);
        }
        MonPlot.UpdateTraceNames(names);
      }
    }  /* displayLiveMonitorNames */

    /// <summary>
    /// Writes one selection flag per monitor plot, in MonPlotList order. Nothing is written when
    /// there is no monitor plot or plot list.
    /// </summary>
    public void SaveMonPlotSelect(StreamWriter sw) {
      String buff = "";
      if (MonPlot != null && MonPlot.MonPlotList != null) {
        int i0 = 0;
        foreach (MonPlotGui plot in MonPlot.MonPlotList) {
          String cval = "0";
          if (plot.Selected) {
            cval = "1";
          }
          if (buff.Length > 0) buff += ",";
          buff += cval;
          i0++;
        }
        sw.WriteLine("MonPlotSelect=" + buff);
      }
    }  /* SaveMonPlotSelect */

    /// <summary>
    /// Every plot starts selected, and only an explicit "0" at its position clears it. With three
    /// plots, "MonPlotSelect=1,0" selects plots 0 and 2; the third has no entry, so it stays
    /// selected.
    /// </summary>
    public void DecodeMonPlotSelect(String Buff) {
      String[] parts = Buff.Split('=');
      if (parts.Length == 2) {
        String[] pair = parts[1].Split(',');
        if (MonPlot != null && MonPlot.MonPlotList != null) {
          // The trace names are refreshed before the flags are applied.
          displayLiveMonitorNames();
          int i0 = 0;
          foreach (MonPlotGui plot in MonPlot.MonPlotList) {
            plot.Selected = true;
            if (i0 < pair.Length && pair[i0] == "0") {
              plot.Selected = false;
            }
            i0++;
          }
        }
      }
    }  /* DecodeMonPlotSelect */

    /// <summary>
    /// Writes one "MonPlotMinMax=" line per plot, each with the same key and no plot number. On
    /// load, each line is handed in turn to LoadMonPlotMinMax.
    /// </summary>
    public void SaveMonPlotMinMax(StreamWriter sw) {
      if (MonPlot != null && MonPlot.MonPlotList != null) {
        int i0 = 0;
        foreach (MonPlotGui plot in MonPlot.MonPlotList) {
          String buff = MonPlot.GetMonPlotMinMax(i0);
          sw.WriteLine("MonPlotMinMax=" + buff);
          i0++;
        }
      }
    }  /* SaveMonPlotMinMax */

    /// <summary>
    /// Passes the text after '=' to the monitor plot, but only when the line splits into exactly
    /// two parts.
    /// </summary>
    public void DecodeMonPlotMinMax(String Buff) {
      String[] parts = Buff.Split('=');
      if (parts.Length == 2 && MonPlot != null) {
        MonPlot.LoadMonPlotMinMax(parts[1]);
      }
    }  /* DecodeMonPlotMinMax */

    /// <summary>
    /// The scale, width and split settings are each a single line whose format belongs to the
    /// monitor plot's Get and Load methods.
    /// </summary>
    public void SaveMonPlotScale(StreamWriter sw) {
      if (MonPlot != null && MonPlot.MonPlotList != null) {
        String buff = MonPlot.GetMonPlotScale();
        sw.WriteLine("MonPlotScale=" + buff);
      }
    }  /* SaveMonPlotScale */

    public void DecodeMonPlotScale(String Buff) {
      String[] parts = Buff.Split('=');
      if (parts.Length == 2 && MonPlot != null) {
        MonPlot.LoadMonPlotScale(parts[1]);
      }
    }  /* DecodeMonPlotScale */

    public void SaveMonPlotWidth(StreamWriter sw) {
      if (MonPlot != null && MonPlot.MonPlotList != null) {
        String buff = MonPlot.GetMonPlotWidth();
        sw.WriteLine("MonPlotWidth=" + buff);
      }
    }  /* SaveMonPlotWidth */

    public void DecodeMonPlotWidth(String Buff) {
      String[] parts = Buff.Split('=');
      if (parts.Length == 2 && MonPlot != null) {
        MonPlot.LoadMonPlotWidth(parts[1]);
      }
    }  /* DecodeMonPlotWidth */

    public void SaveMonPlotSplit(StreamWriter sw) {
      if (MonPlot != null && MonPlot.MonPlotList != null) {
        String buff = MonPlot.GetMonPlotSplit();
        sw.WriteLine("MonPlotSplit=" + buff);
      }
    }  /* SaveMonPlotSplit */

    public void DecodeMonPlotSplit(String Buff) {
      String[] parts = Buff.Split('=');
      if (parts.Length == 2 && MonPlot != null) {
        MonPlot.LoadMonPlotSplit(parts[1]);
      }
    }  /* DecodeMonPlotSplit */

    /// <summary>
    /// Unlike MinMax, each color line carries its plot index, for example
    /// "MonPlotColor=1,-16776961".
    /// </summary>
    public void SaveMonPlotColor(StreamWriter sw) {
      if (MonPlot != null && MonPlot.MonPlotList != null) {
        int i0 = 0;
        foreach (MonPlotGui plot in MonPlot.MonPlotList) {
          Color cRgb = MonPlot.GetMonPlotColor(i0);
          sw.WriteLine("MonPlotColor=" + i0.ToString() + "," + cRgb.ToArgb().ToString());
          i0++;
        }
      }
    }  /* SaveMonPlotColor */

    public void DecodeMonPlotColor(String Buff) {
      String[] parts = Buff.Split('=');
      if (parts.Length == 2 && MonPlot != null) {
        MonPlot.LoadMonPlotColor(parts[1]);
      }
    }  /* DecodeMonPlotColor */

    /// <summary>
    /// A path containing '=' splits into more than two parts and is ignored, leaving
    /// LastProductPath unchanged.
    /// </summary>
    public void DecodeLastProductPath(String Buff) {
      String[] parts = Buff.Split('=');
      if (parts.Length == 2) {
        LastProductPath = parts[1];
      }
    }  /* DecodeLastProductPath */

    /// <summary>
    /// Reads &lt;pn&gt;.ini and then &lt;pn&gt;_Sn&lt;serial&gt;.ini, if they exist. Each line is
    /// tested against every known prefix in turn with no else, and unknown keys are skipped. Gage
    /// lines are decoded with page 0. Any exception silently ends the reading, but the gage refresh
    /// flags and the user-level menu marks below are set in every case.
    /// </summary>
    public void LoadProductIni() {
      String strDataPath = main_hub.GetViewFilePath(GetProductPn());
      if (System.IO.Directory.Exists(strDataPath)) {
        try {
          String line = "";
          String strFilePath = strDataPath + "\\" + GetProductPn() + ".ini";
          if (System.IO.File.Exists(strFilePath)) {
            using (StreamReader sr = System.IO.File.OpenText(strFilePath)) {
              if (sr != null) {
                while ((line = sr.ReadLine()) != null) {
                  if (line.StartsWith("LangUnits"))     DecodeLangUnits(line);
                  if (line.StartsWith("WindowState"))   DecodeWindowState(line);
                  if (line.StartsWith("WindowSize"))    DecodeWindowSize(line);
                  if (line.StartsWith("WindowLocation"))    DecodeWindowLocation(line);
                  if (line.StartsWith("FormFont"))      DecodeFormFont(line);
                  if (line.StartsWith("TabSel"))        DecodeTabSel(line);
                  if (line.StartsWith("TabText"))       DecodeTabText(line);
                  if (line.StartsWith("SplitTop"))      DecodeSplitTop(line);
                  if (line.StartsWith("SplitMon"))      DecodeSplitMon(line);
                  if (line.StartsWith("SplitGage"))     DecodeSplitGage(line);
                  if (line.StartsWith("SplitPlot"))     DecodeSplitPlot(line);
                  if (line.StartsWith("TraceOn"))       DecodeTraceOn(line);
                  if (line.StartsWith("TraceSelect"))   DecodeTraceSelect(line);
                  if (line.StartsWith("GageTab"))       DecodeGageTab(line);
                  if (line.StartsWith("MonSel"))        DecodeMonSel(line);
                  if (line.StartsWith("GagePos"))       DecodeGagePos(line, 0);
                  if (line.StartsWith("GageColor"))     DecodeGageColor(line, 0);
                  if (line.StartsWith("GageLanguage"))  DecodeGageLanguage(line, 0);
                  if (line.StartsWith("GageLimits"))    DecodeGageLimits(line);
                  if (line.StartsWith("SettingLanguage")) DecodeSettingLang(line);
                  if (line.StartsWith("TraceColor"))    DecodeTraceColor(line);
                  if (line.StartsWith("CustomColors"))  DecodeCustomColors(line);
                  if (line.StartsWith("CheckForUpgrade"))  DecodeCheckForUpgrade(line);
                  if (line.StartsWith("UserFuncKey"))  DecodeUserFuncKey(line);
                  if (line.StartsWith("UserLevel"))  DecodeUserLevel(line);
                  if (line.StartsWith("MonPlotSelect"))  DecodeMonPlotSelect(line);
                  if (line.StartsWith("MonPlotMinMax"))  DecodeMonPlotMinMax(line);
                  if (line.StartsWith("MonPlotScale"))  DecodeMonPlotScale(line);
                  if (line.StartsWith("MonPlotWidth"))  DecodeMonPlotWidth(line);
                  if (line.StartsWith("MonPlotSplit"))  DecodeMonPlotSplit(line);
                  if (line.StartsWith("MonPlotColor"))  DecodeMonPlotColor(line);
                  if (line.StartsWith("LastProductPath")) DecodeLastProductPath(line);
                }
              }
            }
          }
          // The per-serial file holds only the text and trace renames written by SaveTextRename
          // and SaveTraceRename.
          strFilePath = strDataPath + "\\" + GetProductPn() + "_Sn" + GetProductSn() + ".ini";
          if (System.IO.File.Exists(strFilePath)) {
            using (StreamReader sr = System.IO.File.OpenText(strFilePath)) {
              if (sr != null) {
                while ((line = sr.ReadLine()) != null) {
                  if (line.StartsWith("TextName"))      SaveTextName(line);
                  if (line.StartsWith("TraceName"))     DecodeTraceName(line);
                }
              }
            }
          }
        }
        catch {
        }
      }
      // Flags every gage page as changed so it redraws with the loaded settings.
      foreach (PageGage pg in GagePageList) {
        pg.GageSelChanged = true;
      }

      UserLevelMenuCheckMark();
    }  /* LoadProductIni */

    /// <summary>
    /// Re-reads only the GagePos, GageColor and GageLanguage lines of &lt;pn&gt;.ini and applies
    /// them with PageSel as the page argument. Unlike LoadProductIni, it reports read errors
    /// through ShowCatchMsg.
    /// </summary>
    public void LoadGageIni(int PageSel) {
      String strDataPath = main_hub.GetViewFilePath(GetProductPn());
      if (System.IO.Directory.Exists(strDataPath)) {
        String strFilePath = strDataPath + "\\" + GetProductPn() + ".ini";
        if (System.IO.File.Exists(strFilePath)) {
          try {
            using (StreamReader sr = System.IO.File.OpenText(strFilePath)) {
              String line;
              while ((line = sr.ReadLine()) != null) {
                if (line.StartsWith("GagePos"))     DecodeGagePos(line, PageSel);
                if (line.StartsWith("GageColor"))     DecodeGageColor(line, PageSel);
                if (line.StartsWith("GageLanguage"))  DecodeGageLanguage(line, PageSel);
              }
            }
          }
          catch (Exception e) {
            main_hub.ShowCatchMsg("LoadGageIni  " + e.Message);
          }
        }
      }
    }  /* LoadGageIni */

  }  /* Class */
}  /* Namespace */
