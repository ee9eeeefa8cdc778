using System;
using System.Windows.Forms;

namespace ZendaTia
{
  // Closes with Yes (this one), OK (yes to all) or No; closing it any other way gives Cancel.
  public class DialogYesNo : System.Windows.Forms.Form
  {
    private System.Windows.Forms.Label QuestionLabel;

    public DialogYesNo()
    {
      this.FormBorderStyle = FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.ShowInTaskbar = false;
      this.StartPosition = FormStartPosition.CenterParent;
      this.ClientSize = new System.Drawing.Size(380, 120);
      this.Text = "Confirm";

      this.QuestionLabel = new System.Windows.Forms.Label();
      this.Controls.Add(this.QuestionLabel);
      this.QuestionLabel.Location = new System.Drawing.Point(15, 15);
      this.QuestionLabel.Size = new System.Drawing.Size(350, 50);

      AddButton("&Yes", DialogResult.Yes, 15);
      AddButton("Yes to &All", DialogResult.OK, 135);
      this.CancelButton = AddButton("&No", DialogResult.No, 255);

    } // end of DialogYesNo constructor


    private System.Windows.Forms.Button AddButton(string strText, DialogResult Result, int Left)
    {
      System.Windows.Forms.Button MyButton = new System.Windows.Forms.Button();
      this.Controls.Add(MyButton);
      MyButton.Location = new System.Drawing.Point(Left, 78);
      MyButton.Size = new System.Drawing.Size(110, 30);
      MyButton.Text = strText;
      MyButton.DialogResult = Result;
      return MyButton;

    } // end of AddButton method


    public void SetQuestion(string strQuestion)
    {
      QuestionLabel.Text = strQuestion;

    } // end of SetQuestion method

  } // end of DialogYesNo class

} // end of namespace
