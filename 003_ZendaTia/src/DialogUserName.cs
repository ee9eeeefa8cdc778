/*
 * A fixed-size modal dialog built in code with no designer file. The caller presets TextBox2, and
 * TextBox1 if it likes, through the public fields, shows the form, and on DialogResult.OK reads
 * TextBox1.Text. Cancel or Esc gives DialogResult.Cancel. Default only rewrites the first box and
 * leaves the dialog open, so the copied name can still be edited before OK.
 */
using System;
using System.Windows.Forms;

namespace ZendaTia
{
  // Asks for a name: TextBox1 holds the name, TextBox2 the default name that Default copies in.
  public class DialogUserName : System.Windows.Forms.Form
  {
    /// <summary>
    /// Public so the caller can preset and read the name; nothing here checks it, so an empty name
    /// comes back as is on OK.
    /// </summary>
    public System.Windows.Forms.TextBox TextBox1;
    /// <summary>
    /// Read-only and skipped by Tab, so only code sets the default.
    /// </summary>
    public System.Windows.Forms.TextBox TextBox2;
    private System.Windows.Forms.Button OkButton;
    private System.Windows.Forms.Button DefaultButton;
    private System.Windows.Forms.Button CancelBtn;

    public DialogUserName()
    {
      this.FormBorderStyle = FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.ShowInTaskbar = false;
      this.StartPosition = FormStartPosition.CenterParent;
      this.ClientSize = new System.Drawing.Size(380, 130);

      AddLabel("Name", 18);
      this.TextBox1 = new System.Windows.Forms.TextBox();
      this.Controls.Add(this.TextBox1);
      this.TextBox1.Location = new System.Drawing.Point(110, 15);
      this.TextBox1.Size = new System.Drawing.Size(255, 20);

      AddLabel("Default name", 48);
      this.TextBox2 = new System.Windows.Forms.TextBox();
      this.Controls.Add(this.TextBox2);
      this.TextBox2.Location = new System.Drawing.Point(110, 45);
      this.TextBox2.Size = new System.Drawing.Size(255, 20);
      this.TextBox2.ReadOnly = true;
      this.TextBox2.TabStop = false;

      this.OkButton = new System.Windows.Forms.Button();
      this.Controls.Add(this.OkButton);
      this.OkButton.Location = new System.Drawing.Point(15, 88);
      this.OkButton.Size = new System.Drawing.Size(110, 30);
      this.OkButton.Text = "&OK";
      // DialogResult on the button closes the modal dialog with OK without a handler, and
      // AcceptButton maps Enter to it even while typing in TextBox1.
      this.OkButton.DialogResult = DialogResult.OK;
      this.AcceptButton = this.OkButton;

      this.DefaultButton = new System.Windows.Forms.Button();
      this.Controls.Add(this.DefaultButton);
      this.DefaultButton.Location = new System.Drawing.Point(135, 88);
      this.DefaultButton.Size = new System.Drawing.Size(110, 30);
      this.DefaultButton.Text = "&Default";
      // No DialogResult here, so clicking Default never closes the dialog.
      this.DefaultButton.Click += new System.EventHandler(this.DefaultButton_Click);

      this.CancelBtn = new System.Windows.Forms.Button();
      this.Controls.Add(this.CancelBtn);
      this.CancelBtn.Location = new System.Drawing.Point(255, 88);
      this.CancelBtn.Size = new System.Drawing.Size(110, 30);
      this.CancelBtn.Text = "&Cancel";
      this.CancelBtn.DialogResult = DialogResult.Cancel;
      this.CancelButton = this.CancelBtn;

    } // end of DialogUserName constructor


    /// <summary>
    /// Adds a 90-pixel label in the left column at the given Top; it ends at x 105, five pixels
    /// before the text boxes at 110.
    /// </summary>
    private void AddLabel(string strText, int Top)
    {
      System.Windows.Forms.Label MyLabel = new System.Windows.Forms.Label();
      this.Controls.Add(MyLabel);
      MyLabel.Location = new System.Drawing.Point(15, Top);
      MyLabel.Size = new System.Drawing.Size(90, 20);
      MyLabel.Text = strText;

    } // end of AddLabel method


    private void DefaultButton_Click(object sender, EventArgs e)
    {
      // Overwrites whatever was typed; an empty TextBox2 empties the name.
      TextBox1.Text = TextBox2.Text;
      // Moves focus back to the name box, ready for more editing or for Enter to accept.
      TextBox1.Focus();

    } // end of DefaultButton_Click method

  } // end of DialogUserName class

} // end of namespace
