using System;
using System.Windows.Forms;
using System.Drawing;

namespace ZendaTia
{
  /// <summary>
  /// Shown while a module that answers at the upgrade's address is still connected. cConnect
  /// closes it once the module is gone; the Exit button gives up the upgrade instead.
  /// </summary>
  public class FormAddressConflict : System.Windows.Forms.Form
  {
    public static bool onExitConflictForm = false;
    private System.Windows.Forms.Label MessageText;
    private System.Windows.Forms.Button ExitButton;

    public FormAddressConflict(string pn, string desc)
    {
      this.FormBorderStyle = FormBorderStyle.FixedDialog;
      // No close box: only Exit ends the upgrade, so a Close() from cConnect is not an exit.
      this.ControlBox = false;
      this.Text = "Address Conflict";
      this.Size = new System.Drawing.Size(420, 190);
      this.StartPosition = FormStartPosition.CenterScreen;
      this.TopMost = true;

      this.MessageText = new System.Windows.Forms.Label();
      this.Controls.Add(this.MessageText);
      this.MessageText.Location = new System.Drawing.Point(10, 10);
      this.MessageText.Size = new System.Drawing.Size(390, 90);
      this.MessageText.Text = "P/N " + pn + " " + desc + " uses the same address as the module to upgrade.\n\n" +
        "Disconnect P/N " + pn + " and the upgrade starts.";

      this.ExitButton = new System.Windows.Forms.Button();
      this.Controls.Add(this.ExitButton);
      this.ExitButton.Location = new System.Drawing.Point(135, 110);
      this.ExitButton.Size = new System.Drawing.Size(140, 30);
      this.ExitButton.Text = "&Exit Upgrade";
      this.ExitButton.Click += new System.EventHandler(this.ExitButton_Click);

    } // end of FormAddressConflict constructor


    private void ExitButton_Click(object sender, EventArgs e)
    {
      onExitConflictForm = true;
      this.Close();

    } // end of ExitButton_Click method

  } // end of FormAddressConflict class

} // end of namespace
