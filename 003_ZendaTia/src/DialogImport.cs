using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ZendaTia
{
  // Lists earlier downloads of a recording. Open closes with OK and the chosen file, Download
  // closes with OK and no file (download it again), Cancel skips the recording.
  public class DialogImport : System.Windows.Forms.Form
  {
    private System.Windows.Forms.Label InfoLabel;
    private System.Windows.Forms.ListBox FileList;
    private System.Windows.Forms.Button OpenButton;
    private System.Windows.Forms.Button DownloadButton;
    private System.Windows.Forms.Button CancelBtn;
    private string FileName = "";

    public DialogImport(List<string> OldFileList)
    {
      this.FormBorderStyle = FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.ShowInTaskbar = false;
      this.StartPosition = FormStartPosition.CenterParent;
      this.ClientSize = new System.Drawing.Size(500, 240);
      this.Text = "File Already Downloaded";

      this.InfoLabel = new System.Windows.Forms.Label();
      this.Controls.Add(this.InfoLabel);
      this.InfoLabel.Location = new System.Drawing.Point(15, 10);
      this.InfoLabel.Size = new System.Drawing.Size(470, 20);
      this.InfoLabel.Text = "Open an earlier copy of this recording, or download it again.";

      this.FileList = new System.Windows.Forms.ListBox();
      this.Controls.Add(this.FileList);
      this.FileList.Location = new System.Drawing.Point(15, 35);
      this.FileList.Size = new System.Drawing.Size(470, 145);
      this.FileList.HorizontalScrollbar = true;
      foreach (string strFile in OldFileList)
      {
        this.FileList.Items.Add(strFile);
      }
      if (this.FileList.Items.Count > 0)
      {
        this.FileList.SelectedIndex = 0;
      }
      this.FileList.DoubleClick += new System.EventHandler(this.OpenButton_Click);

      this.OpenButton = AddButton("&Open", 15);
      this.OpenButton.Click += new System.EventHandler(this.OpenButton_Click);
      this.DownloadButton = AddButton("&Download Again", 175);
      this.DownloadButton.DialogResult = DialogResult.OK;
      this.CancelBtn = AddButton("&Cancel", 335);
      this.CancelBtn.DialogResult = DialogResult.Cancel;
      this.CancelButton = this.CancelBtn;

    } // end of DialogImport constructor


    private System.Windows.Forms.Button AddButton(string strText, int Left)
    {
      System.Windows.Forms.Button MyButton = new System.Windows.Forms.Button();
      this.Controls.Add(MyButton);
      MyButton.Location = new System.Drawing.Point(Left, 195);
      MyButton.Size = new System.Drawing.Size(150, 30);
      MyButton.Text = strText;
      return MyButton;

    } // end of AddButton method


    private void OpenButton_Click(object sender, EventArgs e)
    {
      if (FileList.SelectedItem != null)
      {
        FileName = (string)FileList.SelectedItem;
        this.DialogResult = DialogResult.OK;
      }

    } // end of OpenButton_Click method


    // The chosen earlier file, or "" to download the recording again.
    public string GetFileName()
    {
      return FileName;

    } // end of GetFileName method

  } // end of DialogImport class

} // end of namespace
