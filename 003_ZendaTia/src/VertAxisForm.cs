/*
 * Builds the dialog in code, with no designer: the constructor lays out a data-range label, two
 * checkbox-and-text rows and OK/Cancel, and the caller reads the answer back through the four
 * getters. Nothing is copied out when OK is pressed, so each getter reads its control at the time
 * it is called.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace ZendaTia
{
  /// <summary>
  /// The Limits dialog of a monitor-plot channel: a fixed minimum and maximum, each on or off.
  /// A limit that is off starts from the displayed value. A value that does not parse keeps the
  /// fixed value given.
  /// </summary>
  public class VertAxisForm : System.Windows.Forms.Form
  {
    private System.Windows.Forms.Label DataLabel;
    private System.Windows.Forms.CheckBox MaxCheck;
    private System.Windows.Forms.TextBox MaxText;
    private System.Windows.Forms.CheckBox MinCheck;
    private System.Windows.Forms.TextBox MinText;
    private System.Windows.Forms.Button OkButton;
    private System.Windows.Forms.Button CancelBtn;
    /// <summary>
    /// The fixed limits passed in. They are only used as the fallback when a text box does not
    /// parse.
    /// </summary>
    private double FixedMin;
    private double FixedMax;

    public VertAxisForm(double dispMin, double dispMax, double fixedMin, double fixedMax,
                        double dataMin, double dataMax, bool minOn, bool maxOn, string units, string name)
    {
      this.FixedMin = fixedMin;
      this.FixedMax = fixedMax;
      this.FormBorderStyle = FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.ShowInTaskbar = false;
      this.StartPosition = FormStartPosition.CenterParent;
      this.Text = "Limits  " + name;
      this.ClientSize = new System.Drawing.Size(300, 150);

      this.DataLabel = new System.Windows.Forms.Label();
      this.Controls.Add(this.DataLabel);
      this.DataLabel.Location = new System.Drawing.Point(15, 12);
      this.DataLabel.Size = new System.Drawing.Size(270, 20);
      // The data range is shown for reference only; none of the getters use dataMin or dataMax.
      this.DataLabel.Text = "Data  " + dataMin.ToString() + " to " + dataMax.ToString() + " " + units;

      // The maximum row sits above the minimum row (Top 42 against 72), and each checkbox shares
      // its Top with its text box so they line up.
      this.MaxCheck = NewCheck("Fixed Maximum", 42, maxOn);
      // Example: with maxOn false and dispMax 12.5, the box starts at "12.5", not at fixedMax.
      this.MaxText = NewText(42, maxOn ? fixedMax : dispMax);
      this.MinCheck = NewCheck("Fixed Minimum", 72, minOn);
      this.MinText = NewText(72, minOn ? fixedMin : dispMin);

      this.OkButton = new System.Windows.Forms.Button();
      this.Controls.Add(this.OkButton);
      this.OkButton.Location = new System.Drawing.Point(40, 110);
      this.OkButton.Size = new System.Drawing.Size(100, 28);
      this.OkButton.Text = "&OK";
      // DialogResult on the button closes a modal dialog with that result without any Click
      // handler, and AcceptButton makes Enter press OK.
      this.OkButton.DialogResult = DialogResult.OK;
      this.AcceptButton = this.OkButton;

      this.CancelBtn = new System.Windows.Forms.Button();
      this.Controls.Add(this.CancelBtn);
      this.CancelBtn.Location = new System.Drawing.Point(160, 110);
      this.CancelBtn.Size = new System.Drawing.Size(100, 28);
      this.CancelBtn.Text = "&Cancel";
      this.CancelBtn.DialogResult = DialogResult.Cancel;
      // CancelButton makes Escape close the dialog with Cancel.
      this.CancelButton = this.CancelBtn;

    } // end of VertAxisForm constructor


    private System.Windows.Forms.CheckBox NewCheck(string strText, int Top, bool On)
    {
      System.Windows.Forms.CheckBox MyCheck = new System.Windows.Forms.CheckBox();
      this.Controls.Add(MyCheck);
      MyCheck.Location = new System.Drawing.Point(15, Top);
      MyCheck.Size = new System.Drawing.Size(140, 22);
      MyCheck.Text = strText;
      MyCheck.Checked = On;
      return MyCheck;

    } // end of NewCheck method


    private System.Windows.Forms.TextBox NewText(int Top, double Value)
    {
      System.Windows.Forms.TextBox MyText = new System.Windows.Forms.TextBox();
      this.Controls.Add(MyText);
      MyText.Location = new System.Drawing.Point(165, Top);
      MyText.Size = new System.Drawing.Size(120, 22);
      // The text uses double.ToString and is read back with double.TryParse, both in the current
      // culture, so an unchanged value parses back.
      MyText.Text = Value.ToString();
      return MyText;

    } // end of NewText method


    public bool GetMinFixedOn()
    {
      // Returns the checkbox state alone, whether or not the minimum text parses.
      return this.MinCheck.Checked;
    }

    public double GetFixedMin()
    {
      double Value;
      // Example: "abc" or an empty box fails to parse and returns the fixedMin given to the
      // constructor, even when the box had started from dispMin. The check state plays no part in
      // the result.
      return double.TryParse(this.MinText.Text, out Value) ? Value : this.FixedMin;
    }

    public bool GetMaxFixedOn()
    {
      return this.MaxCheck.Checked;
    }

    public double GetFixedMax()
    {
      double Value;
      return double.TryParse(this.MaxText.Text, out Value) ? Value : this.FixedMax;
    }

  } // end of VertAxisForm class

} // end of namespace
