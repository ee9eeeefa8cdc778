using System;
using System.Windows.Forms;

namespace ZendaTia
{
  // Dialog2Button with a third button: ButtonPushed is 3 when it is pressed.
  public class Dialog3Button : Dialog2Button
  {
    public System.Windows.Forms.Button button3;
    public char Button3Key;

    public Dialog3Button()
    {
      this.button1.Left = 15;
      this.button1.Width = 110;
      this.button2.Left = 135;
      this.button2.Width = 110;

      this.button3 = new System.Windows.Forms.Button();
      this.Controls.Add(this.button3);
      this.button3.Location = new System.Drawing.Point(255, this.button1.Top);
      this.button3.Size = this.button1.Size;
      this.button3.TabIndex = 2;
      this.button3.Click += new System.EventHandler(this.button3_Click);

    } // end of Dialog3Button constructor


    private void button3_Click(object sender, EventArgs e)
    {
      Push(3);

    } // end of button3_Click method


    protected override int KeyButton(char c)
    {
      if (button3.Visible && c == char.ToUpper(Button3Key)) return 3;
      return base.KeyButton(c);

    } // end of KeyButton method

  } // end of Dialog3Button class

} // end of namespace
