using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;

namespace ZendaTia
{
  // Shift+F10: log playback. Lists the Log/*.LOG files the hub writes (newest first); Open reads
  // one and gives each port's received lines to a product window of its own (the port name is
  // the window's id); the time bar and Play replay them up to a time. When Play reaches the end
  // the recordings moved during the replay open in the viewer. Closing only hides it.
  public class LogForm : System.Windows.Forms.Form
  {
    private System.Windows.Forms.ListBox FileList;
    private System.Windows.Forms.Button OpenButton;
    private System.Windows.Forms.Button PlayButton;
    private System.Windows.Forms.TrackBar TimeBar;
    private System.Windows.Forms.Label TimeLabel;

    MainHub main_hub;
    // Set by a product window whose screens must be built again: the hub's timer then reloads
    // the log's products and replays them to the time reached.
    public int LogPlayRestart;
    private string[] LogFiles = new string[0];
    private Dictionary<string, List<TimeBlockItem>> BlockLists = new Dictionary<string, List<TimeBlockItem>>();
    private DateTime PlayStart;
    private DateTime PlayEnd;
    private DateTime TargetTime;
    private bool Playing;

    // Every log entry starts with a 39-character header: a 5-character kind ("Rcv__"), the port
    // name, ", " and the time; lines after an entry's first are indented by 39 spaces.
    const int HeaderLength = 39;
    const string TimeFormat = "MM/dd/yyyy HH:mm:ss.fff";

    public LogForm(MainHub MyHub)
    {
      this.main_hub = MyHub;
      this.FormBorderStyle = FormBorderStyle.Sizable;
      this.MaximizeBox = false;
      this.Text = "Log Playback";
      this.Visible = false;
      this.ClientSize = new System.Drawing.Size(420, 330);
      this.Icon = main_hub.IxmetorIcon;

      this.FileList = new System.Windows.Forms.ListBox();
      this.Controls.Add(this.FileList);
      this.FileList.Location = new System.Drawing.Point(10, 10);
      this.FileList.Size = new System.Drawing.Size(400, 200);
      this.FileList.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
      this.FileList.DoubleClick += new System.EventHandler(this.OpenButton_Click);

      this.TimeBar = new System.Windows.Forms.TrackBar();
      this.Controls.Add(this.TimeBar);
      this.TimeBar.Location = new System.Drawing.Point(10, 218);
      this.TimeBar.Size = new System.Drawing.Size(400, 45);
      this.TimeBar.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
      this.TimeBar.TickStyle = TickStyle.None;
      this.TimeBar.Enabled = false;
      this.TimeBar.Scroll += new System.EventHandler(this.TimeBar_Scroll);

      this.TimeLabel = new System.Windows.Forms.Label();
      this.Controls.Add(this.TimeLabel);
      this.TimeLabel.Location = new System.Drawing.Point(10, 262);
      this.TimeLabel.Size = new System.Drawing.Size(400, 20);
      this.TimeLabel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
      this.TimeLabel.Text = "";

      this.OpenButton = new System.Windows.Forms.Button();
      this.Controls.Add(this.OpenButton);
      this.OpenButton.Location = new System.Drawing.Point(10, 290);
      this.OpenButton.Size = new System.Drawing.Size(120, 30);
      this.OpenButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
      this.OpenButton.Text = "&Open";
      this.OpenButton.Click += new System.EventHandler(this.OpenButton_Click);

      this.PlayButton = new System.Windows.Forms.Button();
      this.Controls.Add(this.PlayButton);
      this.PlayButton.Location = new System.Drawing.Point(140, 290);
      this.PlayButton.Size = new System.Drawing.Size(120, 30);
      this.PlayButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
      this.PlayButton.Text = "&Play";
      this.PlayButton.Enabled = false;
      this.PlayButton.Click += new System.EventHandler(this.PlayButton_Click);

    } // end of LogForm constructor


    protected override void OnClosing(CancelEventArgs e)
    {
      SetPlaying(false);
      this.Visible = false;
      e.Cancel = true;
      base.OnClosing(e);

    } // end of OnClosing method


    public void Restart()
    {
      LogFiles = main_hub.GetSortedLogFiles();
      FileList.Items.Clear();
      foreach (string strFile in LogFiles)
        FileList.Items.Add(Path.GetFileName(strFile));
      if (FileList.Items.Count > 0)
        FileList.SelectedIndex = 0;
      this.Visible = true;
      this.WindowState = FormWindowState.Normal;
      this.BringToFront();

    } // end of Restart method


    public void TicTimer()
    {
      if (LogPlayRestart > 0)
      {
        LogPlayRestart = 0;
        // Windows the user has closed since are not opened again.
        foreach (KeyValuePair<string, List<TimeBlockItem>> MyPair in BlockLists)
        {
          if (main_hub.FindLogProductDir(MyPair.Key) != null)
            main_hub.LoadBlockList(MyPair.Value, MyPair.Key);
        }
        main_hub.RunToTargetTime(TargetTime);
      }
      if (Playing)
      {
        DateTime MyTime = TargetTime.AddMilliseconds(100);
        if (MyTime >= PlayEnd)
        {
          MyTime = PlayEnd;
          SetPlaying(false);
        }
        SetTarget(MyTime);
        TimeBar.Value = Math.Min((int)(TargetTime - PlayStart).TotalSeconds, TimeBar.Maximum);
        if (!Playing)
          main_hub.LogPlayBackDone();
      }

    } // end of TicTimer method


    private void OpenButton_Click(object sender, EventArgs e)
    {
      if (FileList.SelectedIndex < 0)
        return;
      SetPlaying(false);
      BlockLists = ReadLogFile(LogFiles[FileList.SelectedIndex]);
      PlayButton.Enabled = (BlockLists.Count > 0);
      TimeBar.Enabled = (BlockLists.Count > 0);
      if (BlockLists.Count == 0)
      {
        TimeLabel.Text = "No product data in " + FileList.SelectedItem.ToString();
        return;
      }
      PlayStart = DateTime.MaxValue;
      PlayEnd = DateTime.MinValue;
      foreach (KeyValuePair<string, List<TimeBlockItem>> MyPair in BlockLists)
      {
        if (MyPair.Value[0].BlockTime < PlayStart)
          PlayStart = MyPair.Value[0].BlockTime;
        if (MyPair.Value[MyPair.Value.Count - 1].BlockTime > PlayEnd)
          PlayEnd = MyPair.Value[MyPair.Value.Count - 1].BlockTime;
        main_hub.LoadBlockList(MyPair.Value, MyPair.Key);
      }
      TimeBar.Minimum = 0;
      TimeBar.Maximum = (int)(PlayEnd - PlayStart).TotalSeconds + 1;
      TimeBar.Value = 0;
      SetTarget(PlayStart);

    } // end of OpenButton_Click method


    private void PlayButton_Click(object sender, EventArgs e)
    {
      // Play at the end starts again from the beginning.
      if (!Playing && (TargetTime >= PlayEnd))
      {
        SetTarget(PlayStart);
        TimeBar.Value = 0;
      }
      SetPlaying(!Playing);

    } // end of PlayButton_Click method


    private void TimeBar_Scroll(object sender, EventArgs e)
    {
      SetTarget(PlayStart.AddSeconds(TimeBar.Value));

    } // end of TimeBar_Scroll method


    private void SetPlaying(bool MyPlaying)
    {
      Playing = MyPlaying;
      PlayButton.Text = Playing ? "&Stop" : "&Play";

    } // end of SetPlaying method


    // Going back replays every product from its first line.
    private void SetTarget(DateTime MyTime)
    {
      if (MyTime < TargetTime)
        main_hub.ClearTargetIndex();
      TargetTime = MyTime;
      main_hub.RunToTargetTime(TargetTime);
      TimeLabel.Text = TargetTime.ToString(TimeFormat, CultureInfo.InvariantCulture);

    } // end of SetTarget method


    // The received text of each port, cut into whole lines, each with the time its last part
    // arrived. The log keeps what each read returned, so a line may span entries.
    private Dictionary<string, List<TimeBlockItem>> ReadLogFile(string strFile)
    {
      Dictionary<string, List<TimeBlockItem>> MyLists = new Dictionary<string, List<TimeBlockItem>>();
      Dictionary<string, string> PartLines = new Dictionary<string, string>();
      string strIndent = new string(' ', HeaderLength);
      string strId = "";
      string strData = null;
      DateTime MyTime = DateTime.MinValue;

      try
      {
        foreach (string strLine in File.ReadAllLines(strFile))
        {
          if ((strData != null) && strLine.StartsWith(strIndent))
          {
            strData += "\n" + strLine.Substring(HeaderLength);
            continue;
          }
          AddRcvData(MyLists, PartLines, strId, MyTime, strData);
          strData = null;
          int iComma = strLine.IndexOf(", ");
          if (strLine.StartsWith("Rcv__") && (strLine.Length >= HeaderLength) && (iComma > 5)
            && (iComma + 2 + TimeFormat.Length <= HeaderLength)
            && DateTime.TryParseExact(strLine.Substring(iComma + 2, TimeFormat.Length), TimeFormat,
                 CultureInfo.InvariantCulture, DateTimeStyles.None, out MyTime))
          {
            strId = strLine.Substring(5, iComma - 5);
            strData = strLine.Substring(HeaderLength);
          }
        }
        AddRcvData(MyLists, PartLines, strId, MyTime, strData);
      }
      catch (Exception ex)
      {
        main_hub.ShowCatchMsg("ReadLogFile.  " + ex.Message);
      }
      return MyLists;

    } // end of ReadLogFile method


    private void AddRcvData(Dictionary<string, List<TimeBlockItem>> MyLists, Dictionary<string, string> PartLines,
      string strId, DateTime MyTime, string strData)
    {
      if (strData == null)
        return;
      string strPart;
      PartLines.TryGetValue(strId, out strPart);
      string[] Lines = (strPart + strData).Split('\n');
      for (int i = 0; i < Lines.Length - 1; i++)
      {
        if (Lines[i].Length == 0)
          continue;
        if (!MyLists.ContainsKey(strId))
          MyLists.Add(strId, new List<TimeBlockItem>());
        MyLists[strId].Add(new TimeBlockItem(MyTime, Lines[i]));
      }
      PartLines[strId] = Lines[Lines.Length - 1];

    } // end of AddRcvData method

  } // end of LogForm class

} // end of namespace
