/*
 * Pops up a window that lists transfer verify errors in a read-only rich text box, with an OK
 * button. It takes its icon from a hub and is owned by a product form. ShowMessage fills in the
 * text, shows the window and moves focus to OK. Pressing OK tells the product form to accept the
 * errors and then hides the window. A user close only hides and clears the window, so one instance
 * is reused, while closes for other reasons go through normally.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel;

namespace ZendaTia
{
  public class FormVerify : System.Windows.Forms.Form
  {
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.RichTextBox ErrorText;
    public System.Windows.Forms.Button button1;
    public System.Windows.Forms.Button button2;

    MainHub main_hub;
    /// <summary>
    /// May be null; in that case no Owner is assigned.
    /// </summary>
    ProductForm ParentProduct;

    public FormVerify(MainHub MyHub, ProductForm MyProduct)
    {
      this.main_hub = MyHub;
      this.ParentProduct = MyProduct;

      if (ParentProduct != null)
      {
        // As an owned form it stays above the product form and is minimized and closed along with
        // it.
        this.Owner = ParentProduct;
      }
      this.FormBorderStyle = FormBorderStyle.Sizable;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Text = "Transfer Verify Errors";
      this.Visible = false;
      this.Size = new System.Drawing.Size(500, 200);
      this.Icon = main_hub.IxmetorIcon;

      this.ErrorText = new System.Windows.Forms.RichTextBox();
      this.Controls.Add(this.ErrorText);
      this.ErrorText.BackColor = Color.White;
      this.ErrorText.BorderStyle = BorderStyle.Fixed3D;
      this.ErrorText.Location = new System.Drawing.Point(10, 10);
      this.ErrorText.Size = new System.Drawing.Size(460, 100);
      this.ErrorText.Name = "ErrorText";
      this.ErrorText.ReadOnly = true;
      this.ErrorText.TabIndex = 2;
      this.ErrorText.Text = "";

      this.button1 = new System.Windows.Forms.Button();
      this.Controls.Add(this.button1);
      this.button1.Location = new System.Drawing.Point(24, 120);
      this.button1.Name = "button1";
      this.button1.Size = new System.Drawing.Size(170, 30);
      this.button1.TabIndex = 1;
      this.button1.Text = "&OK";
      this.button1.UseVisualStyleBackColor = true;
      this.button1.Click += new System.EventHandler(this.button1_Click);

    } // end of FormVerify constructor


    protected override void OnClosing(CancelEventArgs e)
    {
      FormClosingEventArgs fe = e as FormClosingEventArgs;
      // Only a user close, or a closing event that carries no reason, is cancelled and turned into
      // hide-and-clear. Closes for other reasons, such as the owner closing or application
      // shutdown, proceed normally.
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
      // The product form is notified before the window hides, so the errors count as accepted even
      // if the window is never shown again.
      ParentProduct.AcceptVerifyErrors();
      this.Visible = false;

    } // end of button1_Click method


    private void button2_Click(object sender, EventArgs e)
    {
      this.Visible = false;

    } // end of button2_Click method

    
    public void ShowMessage(string strMsg)
    {
      this.Visible = true;
      this.BringToFront();
      this.ErrorText.Text = strMsg;
      // Focus lands on OK last, so pressing Enter accepts the errors at once.
      SetActive();

    } // end of ShowMessage method


    public void SetActive()
    {
      this.Focus();
      this.button1.Select();
      this.button1.Focus();

    } // end of SetActive method


    protected override void Dispose( bool disposing )
    {
      if( disposing )
      {
        if(components != null)
        {
          components.Dispose();
        }
      }
      base.Dispose( disposing );
    }


  } // end of FormVerify class

} // end of namespace
