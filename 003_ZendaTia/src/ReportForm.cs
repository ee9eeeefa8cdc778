using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;

namespace ZendaTia
{
  // Shift+F9: the messages sent to and received from the products, as they pass. Sends come from
  // the connect thread, so both kinds are queued and the hub's timer shows them (TicTimer).
  // Restart opens it for one part number, or for all when that is empty; closing only hides it.
  public class ReportForm : System.Windows.Forms.Form
  {
    private System.Windows.Forms.TextBox ReportText;

    MainHub main_hub;
    private object _mutex_report_que = new object();
    private Queue<string> ReportQue = new Queue<string>();
    private volatile bool ReportActive;
    private volatile string ReportPn = "";

    public ReportForm(MainHub MyHub)
    {
      this.main_hub = MyHub;
      this.FormBorderStyle = FormBorderStyle.Sizable;
      this.Text = "Message Report";
      this.Visible = false;
      this.Size = new System.Drawing.Size(700, 400);
      this.Icon = main_hub.IxmetorIcon;

      this.ReportText = new System.Windows.Forms.TextBox();
      this.Controls.Add(this.ReportText);
      this.ReportText.Multiline = true;
      this.ReportText.ReadOnly = true;
      this.ReportText.WordWrap = false;
      this.ReportText.ScrollBars = ScrollBars.Both;
      this.ReportText.BackColor = Color.White;
      this.ReportText.Font = new System.Drawing.Font(FontFamily.GenericMonospace, 9F);
      this.ReportText.Dock = DockStyle.Fill;

    } // end of ReportForm constructor


    protected override void OnClosing(CancelEventArgs e)
    {
      ReportActive = false;
      this.Visible = false;
      e.Cancel = true;
      base.OnClosing(e);

    } // end of OnClosing method


    public void Restart(string pn)
    {
      lock (_mutex_report_que)
      {
        ReportQue.Clear();
      }
      ReportPn = pn;
      ReportText.Clear();
      this.Text = "Message Report " + pn;
      ReportActive = true;
      this.Visible = true;
      this.WindowState = FormWindowState.Normal;
      this.BringToFront();

    } // end of Restart method


    public void ShowSendMsg(ProductPackage MyPak)
    {
      AddToReportQue("Send", MyPak);

    } // end of ShowSendMsg method


    public void ShowRcvMsg(ProductPackage MyPak)
    {
      AddToReportQue("Rcv ", MyPak);

    } // end of ShowRcvMsg method


    // Only while the window is open, and only the part number it was opened for.
    private void AddToReportQue(string strDir, ProductPackage MyPak)
    {
      if (!ReportActive)
        return;
      if ((ReportPn.Length > 0) && (MyPak.MsgPn != ReportPn))
        return;
      string strLine = DateTime.Now.ToString("HH:mm:ss.fff") + " " + strDir + " P/N " + MyPak.MsgPn + " S/N " + MyPak.MsgSn
        + " " + MyPak.MsgType + ": " + MyPak.MsgData.TrimEnd('\r', '\n');
      lock (_mutex_report_que)
      {
        ReportQue.Enqueue(strLine.Replace("\n", "\r\n") + "\r\n");
      }

    } // end of AddToReportQue method


    public void TicTimer()
    {
      string strNew = "";
      lock (_mutex_report_que)
      {
        while (ReportQue.Count > 0)
          strNew += ReportQue.Dequeue();
      }
      if (strNew.Length > 0)
      {
        // The oldest half goes once the text is long, so the box stays quick.
        if (ReportText.TextLength > 200000)
          ReportText.Text = ReportText.Text.Substring(100000);
        ReportText.AppendText(strNew);
      }

    } // end of TicTimer method

  } // end of ReportForm class

} // end of namespace
