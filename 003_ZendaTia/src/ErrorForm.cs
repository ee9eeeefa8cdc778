using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;

namespace ZendaTia
{
  // A text window of the errors caught (MainHub.ShowCatchMsg ends here). Each error is added to
  // the text and brings the window up; closing it only hides it.
  public class ErrorForm : System.Windows.Forms.Form
  {
    private System.Windows.Forms.RichTextBox ErrorText;
    public System.Windows.Forms.Button button1;

    MainHub main_hub;
    ProductForm ParentProduct;

    public ErrorForm(MainHub MyHub, ProductForm MyProduct, string strTitle)
    {
      this.main_hub = MyHub;
      this.ParentProduct = MyProduct;

      if (ParentProduct != null)
      {
        this.Owner = ParentProduct;
      }
      this.FormBorderStyle = FormBorderStyle.Sizable;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Text = strTitle;
      this.Visible = false;
      this.Size = new System.Drawing.Size(500, 300);
      // The hub makes its error box before its images are loaded, and sets the icon after.
      this.Icon = main_hub.IxmetorIcon;

      this.ErrorText = new System.Windows.Forms.RichTextBox();
      this.Controls.Add(this.ErrorText);
      this.ErrorText.BackColor = Color.White;
      this.ErrorText.BorderStyle = BorderStyle.Fixed3D;
      this.ErrorText.Location = new System.Drawing.Point(10, 10);
      this.ErrorText.Size = new System.Drawing.Size(460, 200);
      this.ErrorText.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
      this.ErrorText.Name = "ErrorText";
      this.ErrorText.ReadOnly = true;
      this.ErrorText.TabIndex = 2;
      this.ErrorText.Text = "";

      this.button1 = new System.Windows.Forms.Button();
      this.Controls.Add(this.button1);
      this.button1.Location = new System.Drawing.Point(24, 220);
      this.button1.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
      this.button1.Name = "button1";
      this.button1.Size = new System.Drawing.Size(170, 30);
      this.button1.TabIndex = 1;
      this.button1.Text = "&OK";
      this.button1.UseVisualStyleBackColor = true;
      this.button1.Click += new System.EventHandler(this.button1_Click);

    } // end of ErrorForm constructor


    protected override void OnClosing(CancelEventArgs e)
    {
      FormClosingEventArgs fe = e as FormClosingEventArgs;
      if (fe == null || fe.CloseReason == CloseReason.UserClosing)
      {
        this.Visible = false;
        this.ErrorText.Text = "";
        e.Cancel = true;
      }
      base.OnClosing(e);

    } // end of OnClosing method


    private void button1_Click(object sender, EventArgs e)
    {
      this.Visible = false;
      this.ErrorText.Text = "";

    } // end of button1_Click method


    public void AppendText(string strMsg)
    {
      this.ErrorText.AppendText(strMsg + "\n");
      this.Visible = true;
      this.BringToFront();
      SetActive();

    } // end of AppendText method


    public void SetActive()
    {
      this.Focus();
      this.button1.Select();
      this.button1.Focus();

    } // end of SetActive method

  } // end of ErrorForm class

} // end of namespace
