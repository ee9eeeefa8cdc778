/*
 * A one-number prompt: the caller sets label1's text, shows the dialog, and on OK reads EditData.
 * button1's Click handler parses the text box and sets DialogResult only when parsing succeeds, so
 * text that does not parse leaves the dialog open with no message. Cancel and Esc close it without
 * parsing.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace ZendaTia
{
  /// <summary>
  /// Asks for the number a table offset or scale uses. OK closes it only when the text reads as a
  /// number, which is then in EditData.
  /// </summary>
  public class EditPlus : System.Windows.Forms.Form
  {
    public System.Windows.Forms.Label label1;
    private System.Windows.Forms.TextBox EditText;
    private System.Windows.Forms.Button button1;
    private System.Windows.Forms.Button button2;
    /// <summary>
    /// Meaningful only after OK: a failed TryParse also writes it (to 0), and Cancel leaves
    /// whatever the last attempt stored.
    /// </summary>
    public double EditData;

    public EditPlus()
    {
      this.FormBorderStyle = FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.StartPosition = FormStartPosition.CenterParent;
      this.ClientSize = new System.Drawing.Size(320, 110);

      this.label1 = new System.Windows.Forms.Label();
      this.Controls.Add(this.label1);
      this.label1.Location = new System.Drawing.Point(10, 10);
      this.label1.Size = new System.Drawing.Size(300, 20);
      this.label1.Name = "label1";

      this.EditText = new System.Windows.Forms.TextBox();
      this.Controls.Add(this.EditText);
      this.EditText.Location = new System.Drawing.Point(10, 35);
      this.EditText.Size = new System.Drawing.Size(300, 20);
      this.EditText.Name = "EditText";
      // TabIndex 0 puts the cursor in the text box when the dialog opens.
      this.EditText.TabIndex = 0;

      this.button1 = new System.Windows.Forms.Button();
      this.Controls.Add(this.button1);
      this.button1.Location = new System.Drawing.Point(10, 70);
      this.button1.Size = new System.Drawing.Size(140, 30);
      this.button1.Name = "button1";
      this.button1.Text = "&OK";
      this.button1.TabIndex = 1;
      // button1 has no DialogResult, unlike button2, so closing waits on the parse in
      // button1_Click.
      this.button1.Click += new System.EventHandler(this.button1_Click);

      this.button2 = new System.Windows.Forms.Button();
      this.Controls.Add(this.button2);
      this.button2.Location = new System.Drawing.Point(170, 70);
      this.button2.Size = new System.Drawing.Size(140, 30);
      this.button2.Name = "button2";
      this.button2.Text = "&Cancel";
      this.button2.TabIndex = 2;
      this.button2.DialogResult = DialogResult.Cancel;

      // Enter goes through the same check via AcceptButton, so text such as "abc" cannot close the
      // dialog that way either.
      this.AcceptButton = this.button1;
      this.CancelButton = this.button2;

    } // end of EditPlus constructor


    private void button1_Click(object sender, EventArgs e)
    {
      // Parses with the current culture, so the decimal separator follows the machine's settings;
      // empty text fails. "2.5" on a machine using '.' gives EditData 2.5 and closes with OK.
      if (double.TryParse(EditText.Text, out EditData))
      {
        this.DialogResult = DialogResult.OK;
      }

    } // end of button1_Click method

  } // end of EditPlus class

} // end of namespace
