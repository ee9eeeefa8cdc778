using System;
using System.Windows.Forms;
using System.Drawing;

namespace ZendaTia
{
  /// <summary>
  /// Picks a trace of a plot page from a list: the trace to copy from, into the shared copy
  /// buffer, or the trace to paste that buffer onto.
  /// </summary>
  public class FormCopyTrace : System.Windows.Forms.Form
  {
    private System.Windows.Forms.ListBox TraceListBox;
    private System.Windows.Forms.Button OkButton;
    private System.Windows.Forms.Button CancelBtn;

    PagePlot ParentPage;

    public FormCopyTrace(PagePlot MyPage)
    {
      this.ParentPage = MyPage;
      this.FormBorderStyle = FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.ShowInTaskbar = false;
      this.StartPosition = FormStartPosition.CenterParent;
      this.ClientSize = new System.Drawing.Size(250, 330);

      this.TraceListBox = new System.Windows.Forms.ListBox();
      this.Controls.Add(this.TraceListBox);
      this.TraceListBox.Location = new System.Drawing.Point(12, 12);
      this.TraceListBox.Size = new System.Drawing.Size(226, 270);
      this.TraceListBox.SelectionMode = SelectionMode.One;

      this.OkButton = new System.Windows.Forms.Button();
      this.Controls.Add(this.OkButton);
      this.OkButton.Location = new System.Drawing.Point(12, 292);
      this.OkButton.Size = new System.Drawing.Size(100, 28);
      this.OkButton.Text = "&OK";
      this.OkButton.DialogResult = DialogResult.OK;
      this.AcceptButton = this.OkButton;

      this.CancelBtn = new System.Windows.Forms.Button();
      this.Controls.Add(this.CancelBtn);
      this.CancelBtn.Location = new System.Drawing.Point(138, 292);
      this.CancelBtn.Size = new System.Drawing.Size(100, 28);
      this.CancelBtn.Text = "&Cancel";
      this.CancelBtn.DialogResult = DialogResult.Cancel;
      this.CancelButton = this.CancelBtn;

    } // end of FormCopyTrace constructor


    /// <summary>
    /// Mode 0 copies the chosen trace into the copy buffer, as the Copy menu item does. Mode 1
    /// pastes the buffer onto the chosen trace, as the Paste menu item does on that row.
    /// </summary>
    public void SelectTraces(int Mode)
    {
      this.Text = (Mode == 0) ? "Copy From Trace" : "Copy To Trace";
      this.TraceListBox.Items.Clear();
      foreach (PlotTrace MyTrace in ParentPage.PlotTraceList)
      {
        this.TraceListBox.Items.Add(MyTrace.Name);
      }
      if (this.ShowDialog() == DialogResult.OK && this.TraceListBox.SelectedIndex >= 0)
      {
        int Row = this.TraceListBox.SelectedIndex;
        TraceVar MyTraceVar = ParentPage.PlotTraceList[Row].GetTraceVar();
        PlotVar MyPlotVar = ParentPage.GetPlotVar();
        if (Mode == 0 && MyTraceVar != null && MyPlotVar != null)
        {
          ParentPage.SetCopyTraceList(MyPlotVar.GetPointListCopy(MyTraceVar.trace_number));
          ParentPage.ParentProduct.main_hub.CopyTraceName = MyPlotVar.GetTraceName(MyTraceVar.trace_number);
        }
        if (Mode == 1 && !ParentPage.PageLock)
        {
          ParentPage.MouseRowSel = Row;
          ParentPage.PastePlotTrace();
        }
      }

    } // end of SelectTraces method

  } // end of FormCopyTrace class

} // end of namespace
