using System;
using System.IO;
using System.Windows.Forms;
using System.Drawing;

namespace ZendaTia
{
  // The splash: made and shown by SplashEngine's thread, which pumps its messages and closes it
  // once MainForm is up. It shows the program's about image.
  public class FormSplash : System.Windows.Forms.Form
  {
    public FormSplash()
    {
      this.FormBorderStyle = FormBorderStyle.None;
      this.StartPosition = FormStartPosition.CenterScreen;
      this.ShowInTaskbar = false;
      this.TopMost = true;
      this.BackColor = Color.White;
      this.Size = new System.Drawing.Size(400, 300);
      this.BackgroundImageLayout = ImageLayout.Center;

      string MyFile = Path.Combine(Path.Combine(Application.StartupPath, "images"), "ixmetor_about.gif");
      if (File.Exists(MyFile))
      {
        this.BackgroundImage = Image.FromFile(MyFile);
      }

      this.Show();
      this.Refresh();

    } // end of FormSplash constructor


    protected override void Dispose(bool disposing)
    {
      if (disposing && (this.BackgroundImage != null))
      {
        this.BackgroundImage.Dispose();
      }
      base.Dispose(disposing);
    }

  } // end of FormSplash class

} // end of namespace
