/*
 * Shows a borderless pop-up whose only content is a large, centered message label that fills the
 * whole form, and hides it again after a counted number of ticks. ShowMsg stores the text and a
 * tick count and makes the form visible. Something outside must call TicTimer repeatedly, and the
 * call that brings the count to zero hides the form. Closing is always turned into a hide, so the
 * same instance can be shown again.
 */
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel;

namespace ZendaTia
{
  public class FormTimedMsg : System.Windows.Forms.Form
  {
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.Label MsgText;
    /// <summary>
    /// Ticks left before the auto-hide. Zero or a negative value means no countdown, so the message
    /// stays up until HideMsg or a close.
    /// </summary>
    public int TimedMsgTimer;

    public FormTimedMsg()
    {
      this.Visible = false;
      this.Size = new System.Drawing.Size(400, 120);
      this.FormBorderStyle = FormBorderStyle.None;

      this.MaximizeBox = false;
      this.MinimizeBox = false;

      this.MsgText = new System.Windows.Forms.Label();
      this.Controls.Add(this.MsgText);
      this.MsgText.BackColor = Color.White;
      this.MsgText.BorderStyle = BorderStyle.FixedSingle;
      this.MsgText.Location = new System.Drawing.Point(0, 0);
      this.MsgText.Size = new System.Drawing.Size(800, 800);
      this.MsgText.Name = "MsgText";
      // Fill docking makes the label take the form's whole client area, so it overrides the
      // Location and Size set above.
      this.MsgText.Dock = DockStyle.Fill;
      this.MsgText.Text = "";
      this.MsgText.Font = new System.Drawing.Font("Microsoft Sans Serif", 15.0F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.MsgText.BackColor = System.Drawing.Color.LightYellow;
      this.MsgText.TextAlign = ContentAlignment.MiddleCenter;

    } // end of FormTimedMsg constructor


    protected override void OnClosing(CancelEventArgs e)
    {
      HideMsg();
      // Cancelling keeps the form alive for the next ShowMsg; HideMsg has already cleared and
      // hidden it.
      e.Cancel = true;
      base.OnClosing(e);

    } // end of OnClosing method


    public void HideMsg()
    {
      MsgText.Text = "";
      this.Visible = false;

    } // end of HideMsg method


    public void ShowMsg(string strMsg, int ShowTime)
    {
      MsgText.Text = strMsg;
      TimedMsgTimer = ShowTime;
      this.Visible = true;
      this.Focus();
      this.Invalidate();

    } // end of ShowMsg method


    public void TicTimer()
    {
      // Example: after ShowMsg with ShowTime 3, the next three calls give 2, 1 and 0, and the
      // third call hides the message. Later calls do nothing until ShowMsg sets a new count.
      if (TimedMsgTimer > 0)
      {
        TimedMsgTimer--;
        if (TimedMsgTimer == 0)
        {
          this.HideMsg();
        }
      }

    } // end of TicTimer method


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


  } // end of FormTimedMsg class


} // end of namespace
