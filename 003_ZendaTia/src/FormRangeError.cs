using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;

namespace ZendaTia
{
  /// <summary>
  /// Modeless window that collects range, clamp, no-reply or compare errors. Closing it only hides
  /// it and clears the text.
  /// </summary>
  public class FormRangeError : System.Windows.Forms.Form
  {
    private System.Windows.Forms.RichTextBox ErrorText;

    ProductForm ParentProduct;

    public FormRangeError(ProductForm MyProduct, string strTitle)
    {
      this.ParentProduct = MyProduct;
      this.Owner = ParentProduct;
      this.FormBorderStyle = FormBorderStyle.Sizable;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Text = strTitle;
      this.Visible = false;
      this.Size = new System.Drawing.Size(500, 300);
      this.Icon = ParentProduct.main_hub.IxmetorIcon;

      this.ErrorText = new System.Windows.Forms.RichTextBox();
      this.Controls.Add(this.ErrorText);
      this.ErrorText.BackColor = Color.White;
      this.ErrorText.BorderStyle = BorderStyle.Fixed3D;
      this.ErrorText.Dock = DockStyle.Fill;
      this.ErrorText.Name = "ErrorText";
      this.ErrorText.ReadOnly = true;
      this.ErrorText.Text = "";

    } // end of FormRangeError constructor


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


    public void AppendText(string strMsg)
    {
      this.Visible = true;
      this.BringToFront();
      this.ErrorText.AppendText(strMsg);

    } // end of AppendText method

  } // end of FormRangeError class

} // end of namespace
