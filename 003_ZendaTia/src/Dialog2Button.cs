using System;
using System.Windows.Forms;
using System.Drawing;

namespace ZendaTia
{
  // A question with an icon and two buttons. A button, or its key, closes the dialog with OK and
  // sets ButtonPushed to 1 or 2, or to 3 when the "do not ask again" check box is ticked.
  public class Dialog2Button : System.Windows.Forms.Form
  {
    public System.Windows.Forms.PictureBox pictureBox1;
    public System.Windows.Forms.Label label1;
    public System.Windows.Forms.Button button1;
    public System.Windows.Forms.Button button2;
    public System.Windows.Forms.CheckBox checkBox1;
    public char Button1Key;
    public char Button2Key;
    public int ButtonPushed = 0;

    public Dialog2Button()
    {
      this.FormBorderStyle = FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.ShowInTaskbar = false;
      this.StartPosition = FormStartPosition.CenterParent;
      this.ClientSize = new System.Drawing.Size(380, 170);
      this.KeyPreview = true;

      this.pictureBox1 = new System.Windows.Forms.PictureBox();
      this.Controls.Add(this.pictureBox1);
      this.pictureBox1.Location = new System.Drawing.Point(15, 15);
      this.pictureBox1.Size = new System.Drawing.Size(32, 32);
      this.pictureBox1.SizeMode = PictureBoxSizeMode.Zoom;

      this.label1 = new System.Windows.Forms.Label();
      this.Controls.Add(this.label1);
      this.label1.Location = new System.Drawing.Point(60, 15);
      this.label1.Size = new System.Drawing.Size(305, 85);

      this.checkBox1 = new System.Windows.Forms.CheckBox();
      this.Controls.Add(this.checkBox1);
      this.checkBox1.Location = new System.Drawing.Point(60, 102);
      this.checkBox1.Size = new System.Drawing.Size(305, 22);
      this.checkBox1.Text = "Do not ask again";
      this.checkBox1.Visible = false;

      this.button1 = new System.Windows.Forms.Button();
      this.Controls.Add(this.button1);
      this.button1.Location = new System.Drawing.Point(60, 128);
      this.button1.Size = new System.Drawing.Size(120, 30);
      this.button1.TabIndex = 0;
      this.button1.Click += new System.EventHandler(this.button1_Click);

      this.button2 = new System.Windows.Forms.Button();
      this.Controls.Add(this.button2);
      this.button2.Location = new System.Drawing.Point(200, 128);
      this.button2.Size = new System.Drawing.Size(120, 30);
      this.button2.TabIndex = 1;
      this.button2.Click += new System.EventHandler(this.button2_Click);

    } // end of Dialog2Button constructor


    private void button1_Click(object sender, EventArgs e)
    {
      Push(1);

    } // end of button1_Click method


    private void button2_Click(object sender, EventArgs e)
    {
      Push(2);

    } // end of button2_Click method


    protected void Push(int Button)
    {
      ButtonPushed = checkBox1.Checked ? 3 : Button;
      this.DialogResult = DialogResult.OK;

    } // end of Push method


    // The button whose key is c (upper case), 0 for none.
    protected virtual int KeyButton(char c)
    {
      if (button1.Visible && c == char.ToUpper(Button1Key)) return 1;
      if (button2.Visible && c == char.ToUpper(Button2Key)) return 2;
      return 0;

    } // end of KeyButton method


    protected override void OnKeyPress(KeyPressEventArgs e)
    {
      int Button = KeyButton(char.ToUpper(e.KeyChar));
      if (Button > 0)
      {
        e.Handled = true;
        Push(Button);
      }
      base.OnKeyPress(e);

    } // end of OnKeyPress method

  } // end of Dialog2Button class

} // end of namespace
