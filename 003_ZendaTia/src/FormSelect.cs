using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;

namespace ZendaTia
{
  // Picks the connected product that receives a file's data (Send To from a file's window).
  // ShowSelectBox names the source and has the hub fill main_hub.ProductSelectList with the
  // connected products that match it; with one, the hub asks at once (AskToXfer), with more it
  // shows this list. A yes sets ReqXfer and the hub's timer does the transfer.
  public class FormSelect : System.Windows.Forms.Form
  {
    private System.Windows.Forms.DataGridView SelectGrid;
    private System.Windows.Forms.Button button1;
    private System.Windows.Forms.Button button2;

    MainHub main_hub;
    public bool ReqXfer;
    public string SourcePn = "";
    public ProductForm SourceProduct;
    public string DestPn = "";
    public string DestSn = "";
    public ProductForm DestProduct;

    public FormSelect(MainHub MyHub)
    {
      this.main_hub = MyHub;
      this.FormBorderStyle = FormBorderStyle.Sizable;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Text = "Select the product to receive the file";
      this.Visible = false;
      this.ClientSize = new System.Drawing.Size(520, 240);
      this.Icon = main_hub.IxmetorIcon;

      this.SelectGrid = new System.Windows.Forms.DataGridView();
      this.Controls.Add(this.SelectGrid);
      this.SelectGrid.Location = new System.Drawing.Point(10, 10);
      this.SelectGrid.Size = new System.Drawing.Size(500, 180);
      this.SelectGrid.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
      this.SelectGrid.ReadOnly = true;
      this.SelectGrid.MultiSelect = false;
      this.SelectGrid.AllowUserToAddRows = false;
      this.SelectGrid.AllowUserToDeleteRows = false;
      this.SelectGrid.RowHeadersVisible = false;
      this.SelectGrid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
      this.SelectGrid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
      this.SelectGrid.AutoGenerateColumns = true;
      this.SelectGrid.DataSource = main_hub.ProductSelectList;
      this.SelectGrid.CellDoubleClick += new DataGridViewCellEventHandler(this.SelectGrid_CellDoubleClick);

      this.button1 = new System.Windows.Forms.Button();
      this.Controls.Add(this.button1);
      this.button1.Location = new System.Drawing.Point(10, 200);
      this.button1.Size = new System.Drawing.Size(150, 30);
      this.button1.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
      this.button1.Text = "&Send To Product";
      this.button1.Click += new System.EventHandler(this.button1_Click);

      this.button2 = new System.Windows.Forms.Button();
      this.Controls.Add(this.button2);
      this.button2.Location = new System.Drawing.Point(360, 200);
      this.button2.Size = new System.Drawing.Size(150, 30);
      this.button2.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
      this.button2.Text = "&Cancel";
      this.button2.Click += new System.EventHandler(this.button2_Click);

    } // end of FormSelect constructor


    protected override void OnClosing(CancelEventArgs e)
    {
      this.Visible = false;
      e.Cancel = true;
      base.OnClosing(e);

    } // end of OnClosing method


    public void ShowSelectBox(ProductForm MyProduct)
    {
      SourceProduct = MyProduct;
      SourcePn = MyProduct.GetProductPn();
      DestPn = "";
      DestSn = "";
      DestProduct = null;
      ReqXfer = false;
      this.Visible = false;
      main_hub.ReqSelectList = 1;

    } // end of ShowSelectBox method


    // Run by the hub's timer while the list shows.
    public void AdjustGui()
    {
      button1.Enabled = (SelectGrid.CurrentRow != null);

    } // end of AdjustGui method


    private void SelectGrid_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
    {
      if (e.RowIndex >= 0)
        SelectDest(e.RowIndex);

    } // end of SelectGrid_CellDoubleClick method


    private void button1_Click(object sender, EventArgs e)
    {
      if (SelectGrid.CurrentRow != null)
        SelectDest(SelectGrid.CurrentRow.Index);

    } // end of button1_Click method


    private void button2_Click(object sender, EventArgs e)
    {
      this.Visible = false;

    } // end of button2_Click method


    private void SelectDest(int RowIndex)
    {
      ProductSelect MySelect = main_hub.ProductSelectList[RowIndex];
      DestPn = MySelect.ProductPn;
      DestSn = MySelect.ProductSn;
      DestProduct = MySelect.product_form;
      this.Visible = false;
      AskToXfer();

    } // end of SelectDest method


    public void AskToXfer()
    {
      string strMsg = "Send the data of " + SourceProduct.FileGuiName + "\nto P/N " + DestPn + "  S/N " + DestSn + "?";
      if (MessageBox.Show(strMsg, "File Transfer to Connected Product", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
        ReqXfer = true;

    } // end of AskToXfer method

  } // end of FormSelect class

} // end of namespace
