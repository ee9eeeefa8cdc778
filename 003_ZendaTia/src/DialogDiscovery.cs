using System;
using System.Windows.Forms;

namespace ZendaTia
{
  // Dialog2Button that shows the hub's picture of the Bluetooth settings under its text.
  public class DialogDiscovery : Dialog2Button
  {
    private System.Windows.Forms.PictureBox BtPicture;

    public DialogDiscovery(MainHub MyHub)
    {
      this.Icon = MyHub.IxmetorIcon;
      this.ClientSize = new System.Drawing.Size(380, 380);
      this.checkBox1.Top += 210;
      this.button1.Top += 210;
      this.button2.Top += 210;

      this.BtPicture = new System.Windows.Forms.PictureBox();
      this.Controls.Add(this.BtPicture);
      this.BtPicture.Location = new System.Drawing.Point(15, 105);
      this.BtPicture.Size = new System.Drawing.Size(350, 225);
      this.BtPicture.SizeMode = PictureBoxSizeMode.Zoom;
      this.BtPicture.Image = MyHub.BtDiscoveryImage;

    } // end of DialogDiscovery constructor

  } // end of DialogDiscovery class

} // end of namespace
