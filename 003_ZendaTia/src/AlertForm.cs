using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;

namespace ZendaTia
{
  // The products' alerts, active and past. Scan (the hub's timer) opens it when a product window
  // asks (ReqAlertBox) or, with the pop-up check box ticked, when a product reports a new alert;
  // while open it keeps the list current. Closing only hides it.
  public class AlertForm : System.Windows.Forms.Form
  {
    private System.Windows.Forms.TextBox AlertText;
    private System.Windows.Forms.CheckBox PopUpCheckBox;
    private System.Windows.Forms.Button ClearButton;
    private System.Windows.Forms.Button CloseButton;

    MainHub main_hub;
    private int LastActiveCount;

    public AlertForm(MainHub MyHub)
    {
      this.main_hub = MyHub;
      this.FormBorderStyle = FormBorderStyle.Sizable;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Text = "Alerts";
      this.Visible = false;
      this.ClientSize = new System.Drawing.Size(480, 300);
      this.Icon = main_hub.IxmetorIcon;

      this.AlertText = new System.Windows.Forms.TextBox();
      this.Controls.Add(this.AlertText);
      this.AlertText.Multiline = true;
      this.AlertText.ReadOnly = true;
      this.AlertText.ScrollBars = ScrollBars.Vertical;
      this.AlertText.BackColor = Color.White;
      this.AlertText.Location = new System.Drawing.Point(10, 10);
      this.AlertText.Size = new System.Drawing.Size(460, 240);
      this.AlertText.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

      this.PopUpCheckBox = new System.Windows.Forms.CheckBox();
      this.Controls.Add(this.PopUpCheckBox);
      this.PopUpCheckBox.Location = new System.Drawing.Point(10, 262);
      this.PopUpCheckBox.Size = new System.Drawing.Size(220, 24);
      this.PopUpCheckBox.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
      this.PopUpCheckBox.Text = "&Pop up on a new alert";
      this.PopUpCheckBox.Checked = true;

      this.ClearButton = new System.Windows.Forms.Button();
      this.Controls.Add(this.ClearButton);
      this.ClearButton.Location = new System.Drawing.Point(240, 258);
      this.ClearButton.Size = new System.Drawing.Size(110, 30);
      this.ClearButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
      this.ClearButton.Text = "Clear &History";
      this.ClearButton.Click += new System.EventHandler(this.ClearButton_Click);

      this.CloseButton = new System.Windows.Forms.Button();
      this.Controls.Add(this.CloseButton);
      this.CloseButton.Location = new System.Drawing.Point(360, 258);
      this.CloseButton.Size = new System.Drawing.Size(110, 30);
      this.CloseButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
      this.CloseButton.Text = "&Close";
      this.CloseButton.Click += new System.EventHandler(this.CloseButton_Click);

    } // end of AlertForm constructor


    protected override void OnClosing(CancelEventArgs e)
    {
      this.Visible = false;
      e.Cancel = true;
      base.OnClosing(e);

    } // end of OnClosing method


    private void CloseButton_Click(object sender, EventArgs e)
    {
      this.Visible = false;

    } // end of CloseButton_Click method


    // Each product clears its lists and asks the product to clear its history.
    private void ClearButton_Click(object sender, EventArgs e)
    {
      foreach (ProductDir Dir in main_hub.ProductDirList)
      {
        if ((Dir != null) && (Dir.product_form != null))
          Dir.product_form.ReqHistoryClear = true;
      }

    } // end of ClearButton_Click method


    // The ini writes GetDisablePopUp and reads the value back through SetAutoPopUp, so both are
    // the one flag: the pop-up check box.
    public bool GetDisablePopUp()
    {
      return PopUpCheckBox.Checked;

    } // end of GetDisablePopUp method


    public void SetAutoPopUp(bool PopUp)
    {
      PopUpCheckBox.Checked = PopUp;

    } // end of SetAutoPopUp method


    public void Scan()
    {
      int ActiveCount = main_hub.TotalActiveAlerts();
      bool PopUp = main_hub.ReqAlertBox || (PopUpCheckBox.Checked && (ActiveCount > LastActiveCount));
      main_hub.ReqAlertBox = false;
      LastActiveCount = ActiveCount;
      if (PopUp)
      {
        this.Visible = true;
        this.WindowState = FormWindowState.Normal;
        this.BringToFront();
      }
      if (this.Visible)
      {
        string strList = GetAlertText();
        if (strList != AlertText.Text)
          AlertText.Text = strList;
      }

    } // end of Scan method


    private string GetAlertText()
    {
      string strList = "";
      foreach (ProductDir Dir in main_hub.ProductDirList)
      {
        if ((Dir == null) || (Dir.product_form == null))
          continue;
        ProductForm MyProduct = Dir.product_form;
        if ((MyProduct.ActiveAlertList.Count == 0) && (MyProduct.HistoryAlertList.Count == 0))
          continue;
        strList += "P/N " + MyProduct.GetProductPn() + "  S/N " + MyProduct.GetProductSn() + "\r\n";
        foreach (AlertData MyAlert in MyProduct.ActiveAlertList)
          strList += "   Active  " + MyAlert.AlertNumber.ToString() + "  " + MyAlert.AlertText + "\r\n";
        foreach (AlertData MyAlert in MyProduct.HistoryAlertList)
          strList += "   History " + MyAlert.AlertNumber.ToString() + "  " + MyAlert.AlertText + "\r\n";
      }
      if (strList.Length == 0)
        strList = "No alerts";
      return strList;

    } // end of GetAlertText method

  } // end of AlertForm class

} // end of namespace
