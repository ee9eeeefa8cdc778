/*
 * An upgrade prompt that passes its data through public fields. The caller sets the three version
 * strings and UseBeta, calls LoadDisplayText to copy them into the label and check box, then shows
 * the dialog. Clicking Upgrade writes the check box state back into UseBeta and closes with OK;
 * Cancel or Esc close with Cancel and leave UseBeta as loaded. The window icon comes from the hub.
 */
using System;
using System.Windows.Forms;

namespace ZendaTia
{
  // Shows the running and the offered versions of appName; OK asks for the upgrade, with UseBeta
  // telling whether the beta or the release version is wanted.
  public class DialogWebUpgrade : System.Windows.Forms.Form
  {
    /// <summary>
    /// Both input and output: LoadDisplayText reads it to preset the check box, and only an Upgrade
    /// click overwrites it.
    /// </summary>
    public bool UseBeta = false;
    public string strVersionCurrent = "";
    public string strVersionBeta = "";
    public string strVersionRelease = "";

    /// <summary>
    /// Kept for LoadDisplayText, which runs after the constructor and puts the name on the label's
    /// first line.
    /// </summary>
    private string AppName;
    private System.Windows.Forms.Label VersionLabel;
    private System.Windows.Forms.CheckBox BetaCheck;
    private System.Windows.Forms.Button UpgradeButton;
    private System.Windows.Forms.Button CancelBtn;

    public DialogWebUpgrade(MainHub MyHub, string appName)
    {
      this.AppName = appName;
      // MyHub is dereferenced at once, so a null hub throws here.
      this.Icon = MyHub.IxmetorIcon;
      this.FormBorderStyle = FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.ShowInTaskbar = false;
      this.ClientSize = new System.Drawing.Size(380, 170);
      this.Text = appName + " Upgrade";

      this.VersionLabel = new System.Windows.Forms.Label();
      this.Controls.Add(this.VersionLabel);
      this.VersionLabel.Location = new System.Drawing.Point(15, 15);
      // 80 pixels high for the four lines LoadDisplayText writes: the name and three versions.
      this.VersionLabel.Size = new System.Drawing.Size(350, 80);

      this.BetaCheck = new System.Windows.Forms.CheckBox();
      this.Controls.Add(this.BetaCheck);
      this.BetaCheck.Location = new System.Drawing.Point(15, 98);
      this.BetaCheck.Size = new System.Drawing.Size(350, 22);
      this.BetaCheck.Text = "Use the &beta version";

      this.UpgradeButton = new System.Windows.Forms.Button();
      this.Controls.Add(this.UpgradeButton);
      this.UpgradeButton.Location = new System.Drawing.Point(60, 128);
      this.UpgradeButton.Size = new System.Drawing.Size(120, 30);
      this.UpgradeButton.Text = "&Upgrade";
      // A Click handler rather than a DialogResult on the button, so UseBeta is captured before
      // the handler's DialogResult closes the form.
      this.UpgradeButton.Click += new System.EventHandler(this.UpgradeButton_Click);
      this.AcceptButton = this.UpgradeButton;

      this.CancelBtn = new System.Windows.Forms.Button();
      this.Controls.Add(this.CancelBtn);
      this.CancelBtn.Location = new System.Drawing.Point(200, 128);
      this.CancelBtn.Size = new System.Drawing.Size(120, 30);
      this.CancelBtn.Text = "&Cancel";
      this.CancelBtn.DialogResult = DialogResult.Cancel;
      this.CancelButton = this.CancelBtn;

    } // end of DialogWebUpgrade constructor


    // Call once the version fields are set.
    public void LoadDisplayText()
    {
      // Empty version fields still get their captions, e.g. "Beta version: " with nothing after
      // it.
      VersionLabel.Text = AppName + "\nCurrent version: " + strVersionCurrent
        + "\nRelease version: " + strVersionRelease
        + "\nBeta version: " + strVersionBeta;
      // A preset UseBeta of true shows the beta box already ticked when the dialog opens.
      BetaCheck.Checked = UseBeta;

    } // end of LoadDisplayText method


    private void UpgradeButton_Click(object sender, EventArgs e)
    {
      // Copied only here; ticking the box and then cancelling leaves UseBeta unchanged.
      UseBeta = BetaCheck.Checked;
      this.DialogResult = DialogResult.OK;

    } // end of UpgradeButton_Click method

  } // end of DialogWebUpgrade class

} // end of namespace
