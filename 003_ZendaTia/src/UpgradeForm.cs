/*
 * Runs a product upgrade from either an .ehe file on disk or data fetched from a web upgrade
 * service, and shows its progress. StartFileUpgrade or StartWebUpgrade first prepares the product
 * through UgInit and hands it the lines. Only then is the progress bar sized to the number of
 * lines. After that, status strings passed to DecodeMsg advance the bar, update the text, or end
 * the run through Complete or UpgradeError. Once an error sets UgError, later status text no
 * longer overwrites the error display. The Close button stays disabled while a run is active, so
 * closing then needs confirmation, and the form is only ever hidden, never closed.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace ZendaTia
{
  public class UpgradeForm : System.Windows.Forms.Form
  {
    private System.Windows.Forms.PictureBox logoPictureBox;
    public Label Message_PnDesc;
    public Label MessageLabel_A;
    public Label MessageLabel_B;
    public Label MessageLabel_C;
    private TextBox textBox1;
    private ProgressBar LoadProgress;
    public Button UgDoneButton;
    private System.ComponentModel.IContainer components;

    public ProductForm ParentProduct;
    public bool WriteReq;
    /// <summary>
    /// Path of the .ehe file passed in or picked in the dialog.
    /// </summary>
    public string EheFileName = "";

    /// <summary>
    /// Number of lines handed to the product in the current run; it also becomes the progress bar
    /// maximum.
    /// </summary>
    private int MaxLine;
    /// <summary>
    /// Count of BAR messages received since the last start.
    /// </summary>
    private int LineCnt;
    /// <summary>
    /// Set by UpgradeError and cleared by UgInit; while true, TEXT= and DONE= text is not
    /// displayed.
    /// </summary>
    private bool UgError;


    //*********************************************************
    public UpgradeForm(ProductForm MyParent)
    {
      ParentProduct = MyParent;

      if (ParentProduct != null)
      {
        this.Owner = ParentProduct;
      }

      // InitializeComponent reads ParentProduct.main_hub for the logo image and the icon, so the
      // parent must be assigned before it runs.
      InitializeComponent();

    } // end of constructor


    //*********************************************************
    private void InitializeComponent()
    {
      this.Hide();
      this.FormBorderStyle = FormBorderStyle.Sizable;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      UgError = false;

      logoPictureBox = new System.Windows.Forms.PictureBox();
      this.Message_PnDesc = new System.Windows.Forms.Label();
      this.MessageLabel_A = new System.Windows.Forms.Label();
      this.MessageLabel_B = new System.Windows.Forms.Label();
      this.MessageLabel_C = new System.Windows.Forms.Label();
      this.textBox1 = new System.Windows.Forms.TextBox();
      this.LoadProgress = new System.Windows.Forms.ProgressBar();
      this.UgDoneButton = new System.Windows.Forms.Button();

      this.SuspendLayout();

      this.LoadProgress.Location = new System.Drawing.Point(31, 30);
      this.LoadProgress.Name = "LoadProgress";
      this.LoadProgress.Size = new System.Drawing.Size(530, 21);
      this.LoadProgress.TabIndex = 4;
      this.LoadProgress.Hide();

      this.textBox1.Location = new System.Drawing.Point(31, 80);
      this.textBox1.Size = new System.Drawing.Size(530, 13);
      this.textBox1.TabIndex = 1;
      this.textBox1.Text = "";
      this.textBox1.Hide();

      this.Message_PnDesc.AutoSize = false;
      this.Message_PnDesc.Location = new System.Drawing.Point(28, 110);
      this.Message_PnDesc.Name = "MessageLabel";
      this.Message_PnDesc.Size = new System.Drawing.Size(510, 30);
      this.Message_PnDesc.TabIndex = 6;
      this.Message_PnDesc.Font = new System.Drawing.Font("Microsoft Sans Serif", 15.0F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.Message_PnDesc.Text = "";
      this.Message_PnDesc.BackColor = System.Drawing.Color.Transparent;

      this.MessageLabel_A.AutoSize = false;
      this.MessageLabel_A.Location = new System.Drawing.Point(28, 140);
      this.MessageLabel_A.Name = "MessageLabel";
      this.MessageLabel_A.Size = new System.Drawing.Size(510, 30);
      this.MessageLabel_A.TabIndex = 6;
      this.MessageLabel_A.Font = new System.Drawing.Font("Microsoft Sans Serif", 15.0F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.MessageLabel_A.Text = "";
      this.MessageLabel_A.BackColor = System.Drawing.Color.Transparent;

      this.MessageLabel_B.AutoSize = false;
      this.MessageLabel_B.Location = new System.Drawing.Point(28, 170);
      this.MessageLabel_B.Name = "MessageLabe2";
      this.MessageLabel_B.Size = new System.Drawing.Size(510, 30);
      this.MessageLabel_B.TabIndex = 7;
      this.MessageLabel_B.Font = new System.Drawing.Font("Microsoft Sans Serif", 15.0F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.MessageLabel_B.Text = "";
      this.MessageLabel_B.BackColor = System.Drawing.Color.Transparent;

      this.MessageLabel_C.AutoSize = false;
      this.MessageLabel_C.Location = new System.Drawing.Point(28, 200);
      this.MessageLabel_C.Name = "MessageLabe2";
      this.MessageLabel_C.Size = new System.Drawing.Size(510, 30);
      this.MessageLabel_C.TabIndex = 7;
      this.MessageLabel_C.Font = new System.Drawing.Font("Microsoft Sans Serif", 15.0F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.MessageLabel_C.Text = "";
      this.MessageLabel_C.BackColor = System.Drawing.Color.Transparent;

      this.UgDoneButton.Location = new System.Drawing.Point(50, 250);
      this.UgDoneButton.Size = new System.Drawing.Size(80, 26);
      this.UgDoneButton.Name = "UgDoneButton";
      this.UgDoneButton.Text = "Close";
      this.UgDoneButton.Enabled = false;
      this.UgDoneButton.Click += new System.EventHandler(this.UgDoneButton_Click);

      this.Size = new System.Drawing.Size(600, 350);
      logoPictureBox.Image = ParentProduct.main_hub.DlgUpGrade;
      logoPictureBox.Location = new System.Drawing.Point(12, 22);
      logoPictureBox.Name = "UpgradePicture";
      int wd, hd, xd, yd;
      wd = ParentProduct.main_hub.DlgUpGrade.Width;
      hd = ParentProduct.main_hub.DlgUpGrade.Height;
      xd = this.Width - wd - 50;
      yd = this.Height - hd - 75;
      logoPictureBox.Location = new System.Drawing.Point(xd, yd);
      logoPictureBox.Size = new System.Drawing.Size(wd, hd);
      logoPictureBox.SizeMode = PictureBoxSizeMode.StretchImage;
      logoPictureBox.TabIndex = 12;
      logoPictureBox.TabStop = false;

      this.Controls.Add(this.LoadProgress);
      this.Controls.Add(this.textBox1);
      this.Controls.Add(this.Message_PnDesc);
      this.Controls.Add(this.MessageLabel_A);
      this.Controls.Add(this.MessageLabel_B);
      this.Controls.Add(this.MessageLabel_C);
      this.Controls.Add(this.UgDoneButton);
      this.Controls.Add(this.logoPictureBox);
      this.Name = "ProdUpgrade";
      this.Text = "Product Upgrade";

      this.ResumeLayout(false);
      this.PerformLayout();

      this.Icon = ParentProduct.main_hub.IxmetorIcon;
      this.Hide();

    } // end of method InitializeComponent


    //*********************************************************
    protected override void OnClosing(CancelEventArgs e)
    {
      // Cancel is set first and never cleared, so a close request only ever hides the form.
      e.Cancel = true;

      // A disabled Close button means a run is in progress, so the user must confirm. Declining
      // leaves the form visible and the run going. Once the button is enabled, no question is
      // asked.
      if (UgDoneButton.Enabled == true || ConfirmExit("Exit during upgrade will make\nthe product non-functional.\nDo you want to exit?") == true)
      {
        UgDoneButton.Enabled = false;
        this.SendToBack();
        this.Hide();
        e.Cancel = true;
      }
      base.OnClosing(e);

    } // end of OnClosing method


    //*********************************************************
    protected override void Dispose( bool disposing )
    {
      if( disposing )
      {
        if(components != null)
        {
          components.Dispose();
        }
      }
      base.Dispose( disposing );

    } // end of Dispose method


    //*********************************************************
    public bool ConfirmExit(string strMsg)
    {
      // Becomes true only when the dialog ends with OK and ButtonPushed is 1; any other outcome
      // counts as no.
      bool ReturnBool = false;

      Dialog2Button Dlg2Button = new Dialog2Button();
      Dlg2Button.pictureBox1.Image = SystemIcons.Question.ToBitmap();
      Dlg2Button.Text = "Confirm Upgrade Exit";
      Dlg2Button.label1.Text = strMsg;
      Dlg2Button.button1.Text = "&YES";
      Dlg2Button.Button1Key = 'Y';
      Dlg2Button.button2.Text = "&CANCEL";
      Dlg2Button.Button2Key = 'C';

      if (Dlg2Button.ShowDialog() == DialogResult.OK)
      {
        if (Dlg2Button.ButtonPushed == 1)
        {
          ReturnBool = true;
        }
      }
      // A form shown with ShowDialog is not disposed when it closes, so it is released here.
      Dlg2Button.Dispose();
      return ReturnBool;

    } // end of ConfirmExit method


    //*********************************************************
    public bool ContinueUpgrade()
    {
      // Same yes/no rule as ConfirmExit. It is asked when the file has no usable CheckSum= line.
      bool ReturnBool = false;

      Dialog2Button Dlg2Button = new Dialog2Button();
      Dlg2Button.pictureBox1.Image = SystemIcons.Question.ToBitmap();
      Dlg2Button.Text = "Continue Upgrade";
      Dlg2Button.label1.Text = "ehe file is missing CheckSum=-1234-\nDo you want to continue upgrade?";
      Dlg2Button.button1.Text = "&UPGRADE";
      Dlg2Button.Button1Key = 'Y';
      Dlg2Button.button2.Text = "&CANCEL";
      Dlg2Button.Button2Key = 'C';

      if (Dlg2Button.ShowDialog() == DialogResult.OK)
      {
        if (Dlg2Button.ButtonPushed == 1)
        {
          ReturnBool = true;
        }
      }
      Dlg2Button.Dispose();
      return ReturnBool;

    } // end of ContinueUpgrade method


    //*********************************************************
    public void DecodeMsg(string strMsg)
    {
      // Each prefix is tested on its own. For example, "TEXT=Erasing" puts "Erasing" in the third
      // label, and "DONE=..." passes everything after the five-character prefix to Complete.
      if (strMsg.StartsWith("BAR"))
      {
        ProgressPlus();
      }

      // Status text is dropped after an error, so the error lines stay on screen.
      if ((strMsg.StartsWith("TEXT=")) && (UgError == false))
      {
        MessageLabel_C.Text = strMsg.Substring(5);
      }

      if (strMsg.StartsWith("DONE="))
      {
        Complete(strMsg.Substring(5));
      }

      if (strMsg.StartsWith("MSGBOX="))
      {
        UpgradeError(strMsg.Substring(7));
      }

    } // end of DecodeMsg method


    //*********************************************************
    public void UpgradeError(string ErrorMsg)
    {
      string Line1 = "";
      string Line2 = "";
      string Line3 = "";
      string[] Lines;
      // Set first, so that DONE= or TEXT= messages arriving later leave the error display alone.
      UgError = true;

      LoadProgress.Hide();

      // Line1\nLine2

      Lines = ErrorMsg.Split('\n');
      // Split always returns at least one element. Text after a second newline is dropped, and
      // Line3 stays empty, which clears the third label. Example: "Bad CRC\nRetry" shows "Bad CRC"
      // and "Retry".
      if (Lines.Length > 0)
      {
        Line1 = Lines[0];
      }
      if (Lines.Length > 1)
      {
        Line2 = Lines[1];
      }
      Message_PnDesc.Text = "Upgrade Error";
      MessageLabel_A.Text = Line1;
      MessageLabel_B.Text = Line2;
      MessageLabel_C.Text = Line3;
      // Enabling Close marks the run as over, so OnClosing stops asking for confirmation.
      UgDoneButton.Enabled = true;
      UgDoneButton.Focus();
      // Gives the product form back its idle flag and upgrade icons, the same hand-back steps
      // Complete performs.
      ParentProduct.XferIdle = true;
      ParentProduct.UpgradeIcons(true);
      ParentProduct.ReqExitBoot = 4;

    } // end of UpgradeError method


    //*********************************************************
    public void Complete(string MyMsg)
    {
      // After an error, Complete still ends the run but keeps the error text. Without an error, a
      // DONE= text containing "CheckSum" is also shown as a success line.
      if (UgError == false)
      {
        MessageLabel_C.Text = MyMsg;
        if (MyMsg.Contains("CheckSum"))
        {
          MessageLabel_A.Text = "Upgrade successful  " + MyMsg;
        }
      }

      LoadProgress.Hide();
      UgDoneButton.Enabled = true;
      UgDoneButton.Focus();
      ParentProduct.XferIdle = true;
      ParentProduct.UpgradeIcons(true);
      ParentProduct.ReqExitBoot = 4;

    } // end of Complete method


    //*********************************************************
    public void ProgressPlus()
    {
      LineCnt++;
      // Value is set only up to Maximum, since a ProgressBar throws when Value exceeds Maximum.
      // Extra BAR messages are still counted.
      if (LineCnt <= MaxLine)
      {
        LoadProgress.Value = LineCnt;
      }

    } // end of ProgressPlus method


    //*********************************************************
    private int FileLines(string FileName)
    {
      int Cnt = 0;

      try
      {
        using (StreamReader OpenReader = File.OpenText(FileName))
        {
          while (OpenReader.ReadLine() != null)
          {
            Cnt++;
          }
        }
      }
      catch (Exception eq)
      {
        // On a read failure the error is shown, and the count of lines read before the failure is
        // returned.
        MessageBox.Show("FileLines  " + eq.Message);
      }

      return Cnt;

    } // end of FileLines method


    //*********************************************************
    public void UgDoneButton_Click(object sender, EventArgs e)
    {
      this.Close();

    } // end of UgDoneButton_Click method


    //*********************************************************
    protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
    {
      // Enter and Escape both go through Close, so they follow the same confirm-while-running rule
      // in OnClosing.
      if (keyData == Keys.Return)
      {
        this.Close();
        return true;
      }
      else if (keyData == Keys.Escape)
      {
        this.Close();
        return true;
      }
      return base.ProcessCmdKey(ref msg, keyData);

    } // end of ProcessCmdKey method


    //*********************************************************
    private void UgInit()
    {
      // Marks the product busy and turns off its upgrade icons, then saves its settings and
      // removes its screens and GUI list before the form appears. Complete and UpgradeError undo
      // the first two steps.
      ParentProduct.XferIdle = false;
      ParentProduct.UpgradeIcons(false);
      this.textBox1.Hide();
      this.UgDoneButton.Enabled = false;
      this.Message_PnDesc.Text = "Upgrading  P/N " + ParentProduct.GetProductPn() + "  " + ParentProduct.GetProductDesc();
      this.MessageLabel_A.Text = "";
      this.MessageLabel_B.Text = "";
      this.MessageLabel_C.Text = "";
      UgError = false;
      ParentProduct.SaveProductIni();
      ParentProduct.RemoveScreens();
      ParentProduct.ProductGuiList.Clear();
      this.Show();
      this.BringToFront();
      this.Focus();

    } // end of UgInit method


    //*********************************************************
    public void StartWebUpgrade()
    {
      int Serial = 0;
      // A serial number that fails to parse leaves Serial at 0.
      int.TryParse(ParentProduct.GetProductSn(), out Serial);

      byte[] UpgradeBytes = null;

      Cursor.Current = Cursors.WaitCursor;

      try
      {
        // Any exception leaves UpgradeBytes null, so no upgrade starts.
        UpgradeBytes = GetWebUpgrade(ParentProduct.GetProductPn(), Serial, ParentProduct.HwdVersion, ParentProduct.BootloaderVersion, ParentProduct.PartAppVersion);
      }
      catch (Exception e)
      {
        MessageBox.Show("Web Upgreade error = " + e.Message);
      }

      Cursor.Current = Cursors.Default;

      // Null here means the server was unreachable, no upgrade was offered, the user declined, or
      // the fetch failed.
      if (UpgradeBytes != null)
      {
        UgInit();
        MessageLabel_C.Text = "Loading Web Data";

        // tell product web upgrade is starting
        ParentProduct.ProductSendMsg("BEGIN", "UPGRADE");

        // send bytes to upgrade
        MaxLine = UpgradeFromWeb(UpgradeBytes);

        // tell product web upgrade is done
        ParentProduct.ProductSendMsg("END", "UPGRADE");

        // The progress bar is sized only after every line has been sent, because the count is
        // known only then. LineCnt restarts at zero for the BAR messages.
        LineCnt = 0;
        LoadProgress.Value = 0;
        LoadProgress.Minimum = 0;
        LoadProgress.Maximum = MaxLine;
        LoadProgress.Show();
        MessageLabel_C.Text = "Web Upgrade";
      }
    } // end of StartWebUpgrade method


    //*********************************************************
    public void StartFileUpgrade(string strFileName)
    {
      // Runs first, even if no file ends up being chosen.
      ParentProduct.SaveAsMffUpgrade(true);

      EheFileName = strFileName;
      // An empty path passed in opens the file dialog instead.
      if (EheFileName.Length == 0)
      {
        EheFileName = OpenEheFile();
      }
      textBox1.Show();
      textBox1.Text = EheFileName;
      // An empty name, from a cancelled dialog or a missing directory or file, starts nothing,
      // although the text box is still shown.
      if (EheFileName.Length > 0)
      {
        UgInit();
        MessageLabel_C.Text = "Loading File";
        // Zero when the file was rejected, which leaves the bar with a maximum of 0.
        MaxLine = UpgradeFromFile(EheFileName);
        LineCnt = 0;
        LoadProgress.Value = 0;
        LoadProgress.Minimum = 0;
        LoadProgress.Maximum = MaxLine;
        LoadProgress.Show();
        MessageLabel_C.Text = "File Upgrade";
        System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
      }

    } // end of StartFileUpgrade method


    //*********************************************************
    private int UpgradeFromFile(string EheFileName)
    {
      // CheckSum holds the expected FileSum= hex text; EmbdSum holds the text after CheckSum=.
      string CheckSum = "";
      string EmbdSum = "";
      int TotalSum = 0;

      List<string> FileRecords = new List<string>();

      // Read file
      try
      {
        using (StreamReader TheFile = new StreamReader(EheFileName))
        {
          string line;
          while ((line = TheFile.ReadLine()) != null)
          {
            FileRecords.Add(line);
          }
          TheFile.Close();
        }
      }
      catch (Exception e)
      {
        // A read failure is reported, and the lines read before it are still processed.
        MessageBox.Show("Load Ehe File " + e.Message);
      }

      // Summit data
      foreach (string Buff in FileRecords)
      {
        // The CheckSum= and FileSum= lines are left out of the sum but remain in FileRecords
        // handed to the product.
        if (Buff.StartsWith("CheckSum="))
        {
          EmbdSum = Buff.Substring(9);
          // A value containing '$' is treated as a missing checksum.
          if (EmbdSum.Contains("$"))
          {
            EmbdSum = "";
          }
        }
          
        else if (Buff.StartsWith("FileSum="))
        {
          CheckSum = Buff.Substring(8);
        }
        else
        {
          TotalSum += SumLine(Buff);
        }
      }

      // verify data
      if (CheckSum.Length > 0)
      {
        // X08 gives eight uppercase hex digits, so a total of 300 must match "0000012C" exactly.
        // The check is skipped when the file has no FileSum= line.
        if (CheckSum != TotalSum.ToString("X08"))
        {
          UpgradeError("Ehe file is invalid");
          FileRecords.Clear();
        }
      }
      // Empty when there is no CheckSum= line or its value held '$'; the user then decides whether
      // to go on.
      if (EmbdSum.Length == 0)
      {
        if (ContinueUpgrade() == false)
        {
          UpgradeError("Upgrade cancelled");
          FileRecords.Clear();
        }
      }

      // Start upgrade
      if (FileRecords.Count > 0)
      {
        // Records reach the product only if no check cleared them.
        ParentProduct.StartUpgrade(FileRecords);
      }
      // The returned count becomes MaxLine and the progress bar maximum.
      return FileRecords.Count;

    } // end of UpgradeFromFile method


    //*********************************************************
    private int SumLine(string Buff)
    {
      int SumVal = 0;
      char LineChar;
      string strLine = Buff;

      for (int Idx = 0; Idx < strLine.Length; ++Idx)
      {
        LineChar = strLine[Idx];
        // Adds each character's code, so "AB" gives 65 + 66 = 131. Convert.ToByte throws
        // OverflowException for any character above 255.
        SumVal += Convert.ToByte(LineChar);
      }
      return SumVal;

    } // end of SumLine method


    //*********************************************************
    private int UpgradeFromWeb(Byte[] WebData)
    {
      int Cnt = 0;
      string Line;

      // Read array
      try
      {
        using (MemoryStream stream = new MemoryStream(WebData))
        {
          // StreamReader picks the encoding from a byte order mark if there is one, otherwise
          // UTF-8.
          using (StreamReader TheArray = new StreamReader(stream))
          {
            while (TheArray.EndOfStream == false)
            {
              Line = TheArray.ReadLine();
              // Each line is sent as soon as it is read. The count of lines sent is returned,
              // which is only partial if an exception stops the loop.
              ParentProduct.ProductSendMsg(Line, "UPGRADE");
              Cnt++;
            }
          }
        }
      }
      catch (Exception e)
      {
        MessageBox.Show("Load Ehe File " + e.Message);
      }

      return Cnt;

    } // end of UpgradeFromWeb method


    //*********************************************************
    public string OpenEheFile()
    {
      string strFileName = "";
      string strViewPath = ParentProduct.main_hub.GetViewFilePath("");

      // The dialog is offered only when the view path directory exists; otherwise an empty name is
      // returned.
      if (Directory.Exists(strViewPath))
      {
        OpenFileDialog OpenCsvDlg = new OpenFileDialog();

        OpenCsvDlg.Filter = "Encrypted HEX Files (*.ehe)|*.ehe";
        if (OpenCsvDlg.ShowDialog() == DialogResult.OK)
        {
          strFileName = OpenCsvDlg.FileName;
          // The result is empty on cancel or when the chosen file no longer exists.
          if (File.Exists(strFileName) == false)
          {
            strFileName = "";
          }
        }
        OpenCsvDlg.Dispose();
      }

      return strFileName;

    } // end of OpenEheFile method


    //*********************************************************
    public byte[] GetWebUpgrade(string pnumber, int serial_number, string hversion, string blversion, string appversion)
    {
      using (ZendaTia.webupgrade.quatetor.com.upgrade_ws up = new webupgrade.quatetor.com.upgrade_ws())
      {
        ZendaTia.webupgrade.quatetor.com.UpgradableResult up_result = null;
        try
        {
          up_result = up.is_upgradeable(pnumber, serial_number, hversion, blversion, appversion);
        }
        catch
        {
          // Any failure of the availability call is reported as an unreachable server.
          MessageBox.Show("Server not reachable through the internet.", "Web Upgrade Status");
          return null;
        }

        if (up_result.upgradeable == false)
        {
          // The service's own reason is shown when no upgrade is offered.
          MessageBox.Show(up_result.reason, "Web Upgrade Status");
          return null;
        }
        else
        {
          var message = String.Format("Would you like to upgrade your {0} product from version {1} to version {2}?", pnumber, appversion, up_result.available_app_version);
          // Asks the user, showing the part number, the current app version and the offered
          // version.
          DialogResult dResult = System.Windows.Forms.MessageBox.Show(message, "Web Upgrade Status", MessageBoxButtons.YesNo);
          if (dResult == DialogResult.Yes)
          {
            // A second call downloads the data, and the client is aborted and disposed right after
            // it.
            webupgrade.quatetor.com.UpgradableResult get_upgrade = up.fetch_upgrade(pnumber, serial_number, hversion, blversion, appversion);
            up.Abort();
            up.Dispose();
            if (get_upgrade.upgradeable == false)
            {
              MessageBox.Show("Problem with website, try again later.", "Web Upgrade Status");
              return null;
            }
            else
            {
              return get_upgrade.data;
            }
          }  
        }
      }
      // Reached when the user answers No.
      return null;

    } // end of GetWebUpgrade method


  } // end of UpgradeForm class

} // end of namespace
