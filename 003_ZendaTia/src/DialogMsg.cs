using System;
using System.Windows.Forms;
using System.Drawing;

namespace ZendaTia
{
  // Dialog2Button with a box of error text under the question.
  public class DialogMsg : Dialog2Button
  {
    public System.Windows.Forms.RichTextBox ErrorText;

    public DialogMsg()
    {
      this.ClientSize = new System.Drawing.Size(380, 290);
      this.checkBox1.Top += 120;
      this.button1.Top += 120;
      this.button2.Top += 120;

      this.ErrorText = new System.Windows.Forms.RichTextBox();
      this.Controls.Add(this.ErrorText);
      this.ErrorText.BackColor = Color.White;
      this.ErrorText.BorderStyle = BorderStyle.Fixed3D;
      this.ErrorText.Location = new System.Drawing.Point(15, 105);
      this.ErrorText.Size = new System.Drawing.Size(350, 110);
      this.ErrorText.ReadOnly = true;
      this.ErrorText.TabStop = false;

    } // end of DialogMsg constructor

  } // end of DialogMsg class

} // end of namespace
