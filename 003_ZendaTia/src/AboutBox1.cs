/*
 * Builds, in code, a fixed-size about dialog from the hub's program name, product, version, icon
 * and image, plus a list whose lines callers empty with ClearProdDetails and fill one per call
 * with AddProdDetails.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace ZendaTia
{
  // Help > About: the about image, the program's name, product and version, and below them the
  // lines a product window adds about its product. Shown modal; OK closes it.
  public class AboutBox1 : System.Windows.Forms.Form
  {
    private System.Windows.Forms.PictureBox pictureBox1;
    private System.Windows.Forms.Label labelProgram;
    private System.Windows.Forms.ListBox ProdDetails;
    private System.Windows.Forms.Button button1;

    public AboutBox1(MainHub main_hub)
    {
      this.FormBorderStyle = FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.ShowInTaskbar = false;
      this.StartPosition = FormStartPosition.CenterParent;
      this.Text = "About " + main_hub.ProgramName;
      this.ClientSize = new System.Drawing.Size(480, 260);
      this.Icon = main_hub.IxmetorIcon;

      this.pictureBox1 = new System.Windows.Forms.PictureBox();
      this.Controls.Add(this.pictureBox1);
      this.pictureBox1.Location = new System.Drawing.Point(10, 10);
      this.pictureBox1.Size = new System.Drawing.Size(200, 200);
      this.pictureBox1.SizeMode = PictureBoxSizeMode.Zoom;
      // Zoom scales the image to fit the 200 by 200 box while keeping its aspect ratio.
      this.pictureBox1.Image = main_hub.AboutImage;

      this.labelProgram = new System.Windows.Forms.Label();
      this.Controls.Add(this.labelProgram);
      this.labelProgram.Location = new System.Drawing.Point(220, 10);
      this.labelProgram.Size = new System.Drawing.Size(250, 60);
      // The three values are joined with newlines, so each starts its own line in the label.
      this.labelProgram.Text = main_hub.ProgramName + "\n" + main_hub.AssemblyProduct + "\nVersion " + main_hub.AssemblyVersion;

      this.ProdDetails = new System.Windows.Forms.ListBox();
      this.Controls.Add(this.ProdDetails);
      this.ProdDetails.Location = new System.Drawing.Point(220, 75);
      this.ProdDetails.Size = new System.Drawing.Size(250, 135);
      // Tab skips the list, since it only shows text.
      this.ProdDetails.TabStop = false;

      this.button1 = new System.Windows.Forms.Button();
      this.Controls.Add(this.button1);
      this.button1.Location = new System.Drawing.Point(370, 220);
      this.button1.Size = new System.Drawing.Size(100, 30);
      this.button1.Text = "&OK";
      // Clicking the button closes the modal dialog with the result OK.
      this.button1.DialogResult = DialogResult.OK;
      this.AcceptButton = this.button1;
      // Enter and Escape both click this button, so either key closes the dialog with OK.
      this.CancelButton = this.button1;

    } // end of AboutBox1 constructor


    public void ClearProdDetails()
    {
      // Lines stay until this is called, so a caller that refills the list clears it first.
      ProdDetails.Items.Clear();

    } // end of ClearProdDetails method


    public void AddProdDetails(string strDetail)
    {
      // Each line is appended at the end, and the same text added twice shows twice.
      ProdDetails.Items.Add(strDetail);

    } // end of AddProdDetails method

  } // end of AboutBox1 class

} // end of namespace
