/*
 * A generic value editor whose text all comes from the caller. The constructor only lays out an
 * empty bold title, four label and text box rows, a note label and two untitled buttons. The
 * caller sets label and button texts, Button1Key, Button2Key and the initial box contents through
 * public fields, shows the form, and reads the TextBox fields back after OK. KeyPreview sends key
 * presses to the form first, where OnKeyPress turns a button's key into a click.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace ZendaTia
{
  // Up to four values to edit under a title line: labelN names TextBoxN, label5 is a note under
  // them. button1 closes with OK, button2 with Cancel; their keys work outside the text boxes.
  public class DialogUserValue : System.Windows.Forms.Form
  {
    public System.Windows.Forms.Label labelTop;
    public System.Windows.Forms.Label label1;
    public System.Windows.Forms.Label label2;
    public System.Windows.Forms.Label label3;
    public System.Windows.Forms.Label label4;
    public System.Windows.Forms.Label label5;
    public System.Windows.Forms.TextBox TextBox1;
    public System.Windows.Forms.TextBox TextBox2;
    public System.Windows.Forms.TextBox TextBox3;
    public System.Windows.Forms.TextBox TextBox4;
    public System.Windows.Forms.Button button1;
    public System.Windows.Forms.Button button2;
    /// <summary>
    /// Compared without regard to case in OnKeyPress: with Button1Key 'Y', both 'y' and 'Y' click
    /// button1.
    /// </summary>
    public char Button1Key;
    public char Button2Key;

    public DialogUserValue()
    {
      this.FormBorderStyle = FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.ShowInTaskbar = false;
      this.StartPosition = FormStartPosition.CenterParent;
      this.ClientSize = new System.Drawing.Size(380, 250);
      // Lets the form's OnKeyPress see keys typed while a button or other control has focus, not
      // only when the form itself has it.
      this.KeyPreview = true;

      this.labelTop = NewLabel(15, 12, 350);
      // Keeps the form's font family and size, changing only the style to bold.
      this.labelTop.Font = new Font(this.Font, FontStyle.Bold);
      this.label1 = NewLabel(15, 45, 180);
      // Each box sits 3 pixels above its label's top (42 against 45), and rows are 30 pixels
      // apart.
      this.TextBox1 = NewTextBox(42);
      this.label2 = NewLabel(15, 75, 180);
      this.TextBox2 = NewTextBox(72);
      this.label3 = NewLabel(15, 105, 180);
      this.TextBox3 = NewTextBox(102);
      this.label4 = NewLabel(15, 135, 180);
      this.TextBox4 = NewTextBox(132);
      // Full width and 36 high, the note fills the space from 162 to 198, between the last box
      // (ending at 152) and the buttons at 208.
      this.label5 = NewLabel(15, 162, 350);
      this.label5.Height = 36;

      this.button1 = new System.Windows.Forms.Button();
      this.Controls.Add(this.button1);
      this.button1.Location = new System.Drawing.Point(60, 208);
      this.button1.Size = new System.Drawing.Size(120, 30);
      this.button1.DialogResult = DialogResult.OK;
      // Enter clicks button1 through AcceptButton even inside a text box, where Button1Key does
      // nothing.
      this.AcceptButton = this.button1;

      this.button2 = new System.Windows.Forms.Button();
      this.Controls.Add(this.button2);
      this.button2.Location = new System.Drawing.Point(200, 208);
      this.button2.Size = new System.Drawing.Size(120, 30);
      this.button2.DialogResult = DialogResult.Cancel;
      this.CancelButton = this.button2;

    } // end of DialogUserValue constructor


    private System.Windows.Forms.Label NewLabel(int Left, int Top, int Width)
    {
      System.Windows.Forms.Label MyLabel = new System.Windows.Forms.Label();
      this.Controls.Add(MyLabel);
      MyLabel.Location = new System.Drawing.Point(Left, Top);
      MyLabel.Size = new System.Drawing.Size(Width, 20);
      return MyLabel;

    } // end of NewLabel method


    private System.Windows.Forms.TextBox NewTextBox(int Top)
    {
      System.Windows.Forms.TextBox MyBox = new System.Windows.Forms.TextBox();
      this.Controls.Add(MyBox);
      // Boxes start at x 200, just past the 180-pixel labels that begin at 15 and end at 195.
      MyBox.Location = new System.Drawing.Point(200, Top);
      MyBox.Size = new System.Drawing.Size(165, 20);
      return MyBox;

    } // end of NewTextBox method


    protected override void OnKeyPress(KeyPressEventArgs e)
    {
      // Typing in a text box must insert the character, so the shortcut keys act only when focus
      // is elsewhere, such as on a button.
      if (!(this.ActiveControl is TextBox))
      {
        // Both sides go through char.ToUpper: with Button2Key 'n', pressing 'N' clicks button2. If
        // both keys are the same, only button1 is clicked, because the else branch is skipped.
        char c = char.ToUpper(e.KeyChar);
        if (c == char.ToUpper(Button1Key)) button1.PerformClick();
        else if (c == char.ToUpper(Button2Key)) button2.PerformClick();
      }
      // The base call still raises KeyPress for other handlers; e.Handled is left unchanged.
      base.OnKeyPress(e);

    } // end of OnKeyPress method

  } // end of DialogUserValue class

} // end of namespace
