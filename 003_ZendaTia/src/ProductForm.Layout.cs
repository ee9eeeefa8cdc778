/*
 * Builds the product window's frame (menu bar, icon tool strip, bottom status strip, and the split
 * that holds the page tabs and gauge tabs) and holds the handlers those controls call. It also
 * assembles and sends the PGN message strings that carry setting, axis, table, trace and notes
 * data to the connected product. InitProductForm runs the builders in a fixed order while layout
 * is suspended, then adds the controls to the form. Many handlers only set request flags such as
 * ReqProductData, VerifyFlag, RequestedUserLevel or main_hub.ReqAlertBox; other code acts on them
 * later. Every data send funnels through SendConvert, which reformats for raw MFF version 2 before
 * passing the string to main_hub.Connect_Hub.SendMsg with a message type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using System.Management;
using Microsoft.Win32;

namespace ZendaTia
{
    public partial class ProductForm : ZendaTia.WMTouchForm
    {
        #region ForceFocus_Code

        /// <summary>
        /// Tool strip that gives itself keyboard focus when the mouse is pressed on it, provided it
        /// can take focus and does not already have it. It then lets normal message handling run,
        /// so the click still reaches the button under the pointer.
        /// </summary>
        public class ToolStripIgnoreFocus : ToolStrip
        {
            /// <summary>
            /// Win32 message number for WM_MOUSEACTIVATE, which the window receives when a mouse
            /// button is pressed over it while it is not active.
            /// </summary>
            private const int WM_MOUSEACTIVATE = 0x21;
            protected override void WndProc(ref Message m)
            {
                if (m.Msg == WM_MOUSEACTIVATE)
                {
                    // If the strip can be focused and doesn't already
                    // have focus, focus it.
                    if (this.CanFocus && !this.Focused)
                    {
                        this.Focus();
                    }
                }
                // Runs for every message, including the activate one after focusing, so the
                // strip's own activation and click behaviour is kept.
                base.WndProc(ref m);
            }
        }

        /// <summary>
        /// Names the parts of the form that can be given focus: main tab, first or second grid,
        /// monitor tab or monitor grid. Numbering starts at 1, so 0 is not a member.
        /// </summary>
        private enum SetFocus
        {
            SET_MAIN_TAB = 1,
            SET_FIRST_GRID = 2,
            SET_SECOND_GRID = 3,
            SET_MON_TAB = 4,
            SET_MON_GRID = 5
        }

        #endregion

        #region Bottom_Status_Bar

        /// <summary>
        /// Creates the bottom strip and its six items, and wires every item except the error label
        /// to the shared tool tip handlers. The order given to AddRange is the left-to-right order
        /// that DrawToolTip assumes when it adds up item widths. The strip must be built before
        /// InitProductForm adds it to the form.
        /// </summary>
        private void InitBottomStatusBar()
        {
            this.BottomStatusBar = new System.Windows.Forms.StatusStrip();
            this.BottomLeftLabelA = new System.Windows.Forms.ToolStripStatusLabel();
            this.BottomLeftLabelB = new System.Windows.Forms.ToolStripStatusLabel();
            this.BottomConnectLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.BottomErrorLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.BottomAlertButton = new System.Windows.Forms.ToolStripButton();
            this.BottomRightLabel = new System.Windows.Forms.ToolStripStatusLabel();

            this.BottomToolTip = new System.Windows.Forms.ToolTip();
            // -100 means no tip is placed yet. Any real X of 0 or more differs from it by more
            // than 4, so the first move over the strip always shows a tip.
            this.OldToolTipX = -100;

            // Paired with ResumeLayout(false) and PerformLayout at the end, so adding and sizing
            // all the items causes one layout pass instead of one per change.
            this.BottomStatusBar.SuspendLayout();

            // 
            // BottomStatusBar
            // 
            this.BottomStatusBar.Items.AddRange(new ToolStripItem[] {
                    this.BottomLeftLabelA,
                    this.BottomLeftLabelB,
                    this.BottomConnectLabel,
                    this.BottomErrorLabel,
                    this.BottomAlertButton,
                    this.BottomRightLabel});
            // Once Dock is set to Bottom below, the form places the strip and stretches it across
            // the width. These starting values only hold until the first layout.
            this.BottomStatusBar.Location = new System.Drawing.Point(0, 359);
            this.BottomStatusBar.Name = "BottomStatusBar";
            this.BottomStatusBar.Size = new System.Drawing.Size(735, 22);
            this.BottomStatusBar.TabIndex = 1;
            this.BottomStatusBar.Dock = DockStyle.Bottom;
            // Turns off the strip's built-in per-item tips. Each item's ToolTipText is still set
            // because DrawToolTip reads it as the text for the one shared ToolTip.
            this.BottomStatusBar.ShowItemToolTips = false;
            // MouseHover covers a pointer resting on the strip without moving. The items'
            // MouseMove handlers cover sweeping across it.
            this.BottomStatusBar.MouseHover += new System.EventHandler(BottomStatusBar_MouseHover);
            this.BottomStatusBar.MouseLeave += new System.EventHandler(BottomStatusBar_MouseLeave);

            // 
            // BottomLeftLabelA
            // 
            this.BottomLeftLabelA.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.BottomLeftLabelA.Name = "BottomLeftLabelA";
            this.BottomLeftLabelA.Size = new System.Drawing.Size(100, 17);
            // Label A sizes to its text, while B, the connect label and the right label use
            // Spring. The spring items share whatever width is left, so they grow and shrink with
            // the window.
            this.BottomLeftLabelA.AutoSize = true;
            this.BottomLeftLabelA.Text = "";
            this.BottomLeftLabelA.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.BottomLeftLabelA.BorderStyle = Border3DStyle.Etched;
            this.BottomLeftLabelA.BorderSides = ToolStripStatusLabelBorderSides.Right;
            this.BottomLeftLabelA.ToolTipText = "Active Com Port";
            this.BottomLeftLabelA.MouseMove += new MouseEventHandler(this.BottomLeftLabel_MouseMove);
            this.BottomLeftLabelA.MouseLeave += new EventHandler(this.BottomLeftLabel_MouseLeave);

            // 
            // BottomLeftLabelB
            // 
            this.BottomLeftLabelB.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.BottomLeftLabelB.Name = "BottomLeftLabelB";
            this.BottomLeftLabelB.Size = new System.Drawing.Size(100, 17);
            this.BottomLeftLabelB.Spring = true;
            this.BottomLeftLabelB.Text = "";
            this.BottomLeftLabelB.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.BottomLeftLabelB.BorderStyle = Border3DStyle.Etched;
            this.BottomLeftLabelB.BorderSides = ToolStripStatusLabelBorderSides.Right;
            this.BottomLeftLabelB.ToolTipText = "Alternate Com Port";
            this.BottomLeftLabelB.MouseMove += new MouseEventHandler(this.BottomLeftLabel_MouseMove);
            this.BottomLeftLabelB.MouseLeave += new EventHandler(this.BottomLeftLabel_MouseLeave);

            // 
            // BottomConnectLabel
            // 
            this.BottomConnectLabel.BackColor = System.Drawing.Color.Red;
            this.BottomConnectLabel.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.BottomConnectLabel.Name = "BottomConnectLabel";
            this.BottomConnectLabel.Size = new System.Drawing.Size(240, 17);
            this.BottomConnectLabel.Spring = true;
            this.BottomConnectLabel.Text = "Disconnected";
            this.BottomConnectLabel.Click += new System.EventHandler(this.BottomConnectLabel_Click);
            this.BottomConnectLabel.ToolTipText = "Connected IXMETOR box";
            this.BottomConnectLabel.MouseMove += new MouseEventHandler(this.BottomConnectLabel_MouseMove);
            this.BottomConnectLabel.MouseLeave += new EventHandler(this.BottomConnectLabel_MouseLeave);

            // 
            // BottomErrorLabel
            // 
            this.BottomErrorLabel.BackColor = System.Drawing.Color.Red;
            this.BottomErrorLabel.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.BottomErrorLabel.Name = "BottomErrorLabel";
            this.BottomErrorLabel.Size = new System.Drawing.Size(240, 17);
            this.BottomConnectLabel.Spring = true;
            // The text is blank spaces, so the label appears only as a small block of its
            // background colour.
            this.BottomErrorLabel.Text = "    ";
            this.BottomErrorLabel.ToolTipText = "Error Indicator, Green is no errors, Orange is 1 error, Red in 3 or more errors";

            // 
            // BottomAlertButton
            // 
            this.BottomAlertButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.BottomAlertButton.Name = "BottomAlertButton";
            this.BottomAlertButton.Size = new System.Drawing.Size(240, 17);
            this.BottomAlertButton.AutoSize = true;
            this.BottomAlertButton.BackColor = System.Drawing.Color.LightYellow;
            // The padding spaces widen the button so the count stands clear of its neighbours.
            this.BottomAlertButton.Text = "    Alerts: 0    ";
            this.BottomAlertButton.ToolTipText = "Click To View Alerts";
            // Clicking the button does the same as View > Alerts: both only raise
            // main_hub.ReqAlertBox.
            this.BottomAlertButton.Click += new System.EventHandler(this.BottomAlertButton_Click);
            this.BottomAlertButton.MouseMove += new MouseEventHandler(this.BottomAlertButton_MouseMove);
            this.BottomAlertButton.MouseLeave += new EventHandler(this.BottomAlertButton_MouseLeave);

            // 
            // BottomRightLabel
            // 
            this.BottomRightLabel.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.BottomRightLabel.Name = "BottomRightLabel";
            this.BottomRightLabel.Size = new System.Drawing.Size(240, 17);
            this.BottomRightLabel.Spring = true;
            this.BottomRightLabel.Text = "ProductName";
            this.BottomRightLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.BottomRightLabel.BorderStyle = Border3DStyle.Etched;
            this.BottomRightLabel.BorderSides = ToolStripStatusLabelBorderSides.Left;
            this.BottomRightLabel.ToolTipText = "Active Product";
            this.BottomRightLabel.MouseMove += new MouseEventHandler(this.BottomRightLabel_MouseMove);
            this.BottomRightLabel.MouseLeave += new EventHandler(this.BottomRightLabel_MouseLeave);

            // ResumeLayout(false) ends the suspension without laying out; the explicit
            // PerformLayout then does the single pass.
            this.BottomStatusBar.ResumeLayout(false);
            this.BottomStatusBar.PerformLayout();
        }

        /// <summary>
        /// Chooses tip text from the mouse X in strip coordinates by comparing it with running
        /// totals of item widths. It then shows the shared ToolTip 20 pixels above the strip for 10
        /// seconds. Example: widths A=100, B=150, connect=240, alert=90 give edges 100, 250, 490
        /// and 580; X=300 lies between 250 and 490, so the connect label's text is shown.
        /// </summary>
        private void DrawToolTip()
        {
            String NewText = "";
            // Control.MousePosition is in screen coordinates; PointToClient makes 0,0 the strip's
            // top-left corner.
            Point p = BottomStatusBar.PointToClient(Control.MousePosition);
            int PosX = p.X;
            int PosY = p.Y;

            // only setting tooltip if mouse moves horizontally more than 4 pixels
            // using this trick to keep tooltip visible while sweeping over bottom status bar
            if ((PosX >= 0) && (PosY >= 0))
            {
                int MoveX = PosX - OldToolTipX;
                if (MoveX < 0)
                {
                    MoveX = -MoveX;
                }
                // Example: the last tip was at X=120. A move to 123 gives MoveX 3 and leaves the
                // tip where it is; a move to 126 gives 6 and redraws it.
                if (MoveX > 4)
                {
                    // Each running total is the right edge of that item, counted from the strip's
                    // left edge, because the widths are added in strip order.
                    int LabelA = BottomLeftLabelA.Width;
                    int LabelB = LabelA + BottomLeftLabelB.Width;
                    int LabelC = LabelB + BottomConnectLabel.Width;
                    int LabelD = LabelC + BottomAlertButton.Width;

                    if (PosX < LabelA)
                    {
                        NewText = BottomLeftLabelA.ToolTipText;
                    }
                    if ((PosX > LabelA) && (PosX < LabelB))
                    {
                        NewText = BottomLeftLabelB.ToolTipText;
                    }
                    if ((PosX > LabelB) && (PosX < LabelC))
                    {
                        NewText = BottomConnectLabel.ToolTipText;
                    }
                    if ((PosX > LabelC) && (PosX < LabelD))
                    {
                        NewText = BottomAlertButton.ToolTipText;
                    }
                    // Any X past the alert button's right edge is taken as the right-hand product
                    // label.
                    if (PosX > LabelD)
                    {
                        NewText = BottomRightLabel.ToolTipText;
                    }

                    // Hiding first restarts the 10-second display and moves the tip to the new X
                    // instead of leaving the old one up.
                    BottomToolTip.Hide(BottomStatusBar);
                    BottomToolTip.Show(NewText, BottomStatusBar, PosX, -20, 10000);
                    // Stores the X where the tip was placed, so the next move is measured against
                    // the tip's position and not against the last mouse event.
                    OldToolTipX = PosX;
                }
            }
        }

        /// <summary>
        /// Every leave handler resets OldToolTipX to -100 and hides the tip. Coming back onto any
        /// item then shows a tip on the first move, whatever the distance.
        /// </summary>
        private void BottomRightLabel_MouseLeave(object sender, EventArgs e)
        {
            this.OldToolTipX = -100;
            BottomToolTip.Hide(BottomStatusBar);
        }
        private void BottomRightLabel_MouseMove(object sender, MouseEventArgs e)
        {
            DrawToolTip();
        }

        private void BottomAlertButton_MouseLeave(object sender, EventArgs e)
        {
            this.OldToolTipX = -100;
            BottomToolTip.Hide(BottomStatusBar);
        }
        private void BottomAlertButton_MouseMove(object sender, MouseEventArgs e)
        {
            DrawToolTip();
        }

        private void BottomConnectLabel_MouseLeave(object sender, EventArgs e)
        {
            this.OldToolTipX = -100;
            BottomToolTip.Hide(BottomStatusBar);
        }

        private void BottomLeftLabel_MouseLeave(object sender, EventArgs e)
        {
            this.OldToolTipX = -100;
            BottomToolTip.Hide(BottomStatusBar);
        }

        private void BottomConnectLabel_MouseMove(object sender, MouseEventArgs e)
        {
            DrawToolTip();
        }

        private void BottomLeftLabel_MouseMove(object sender, MouseEventArgs e)
        {
            DrawToolTip();
        }

        /// <summary>
        /// Also catches the pointer leaving from parts of the strip not covered by an item.
        /// </summary>
        private void BottomStatusBar_MouseLeave(object sender, EventArgs e)
        {
            this.OldToolTipX = -100;
            BottomToolTip.Hide(BottomStatusBar);
        }

        /// <summary>
        /// MouseHover fires once after the pointer rests. Since OldToolTipX is -100 at that point,
        /// DrawToolTip shows a tip without needing movement.
        /// </summary>
        private void BottomStatusBar_MouseHover(object sender, EventArgs e)
        {
            DrawToolTip();
        }

        private void BottomConnectLabel_Click(object sender, EventArgs e)
        {
            if (ConnectMenuItem.Enabled == true) // need to have product app loaded
            {

            }
        }

        /// <summary>
        /// Sets a request flag on main_hub instead of opening a dialog here.
        /// </summary>
        private void AlertMenuItem_Click(object sender, EventArgs e)
        {
            this.main_hub.ReqAlertBox = true;
        }

        private void BottomAlertButton_Click(object sender, EventArgs e)
        {
            this.main_hub.ReqAlertBox = true;
        }

        #endregion

        #region Menu_And_Tool_Bar

        /// <summary>
        /// Each menu is built bottom-up: leaf items first with ToolStripMenuItem(text, image,
        /// onClick), then the parent with its children passed to the constructor in display order.
        /// The seven top menus are then added to menuStrip2. The items are kept in fields because
        /// other methods read or change them, such as ConnectMenuItem.Enabled, the check marks and
        /// the user-level visibility.
        /// </summary>
        private void InitProductMenu()
        {
            this.menuStrip2 = new System.Windows.Forms.MenuStrip();

            this.OpenMenuItem = new ToolStripMenuItem("&Open...", null, this.OpenMenuItem_Click);
            // Uses the same handler as the Load File tool button, so the menu and the icon behave
            // the same.
            this.LoadMenuItem = new ToolStripMenuItem("&Load File to Product...", null, this.LoadFileButtonIcon_Click);
            this.SaveMenuItem = new ToolStripMenuItem("&Save", null, this.SaveMenuItem_Click);
            this.SaveAsMenuItem = new ToolStripMenuItem("Save &As...", null, this.SaveAsMenuItem_Click);
            this.ImportMenuItem = new ToolStripMenuItem("&Import...", null, this.ImportMenuItem_Click);
            this.ExportMenuItem = new ToolStripMenuItem("&Export...", null, this.ExportMenuItem_Click);
            this.CloseMenuItem = new ToolStripMenuItem("&Close", null, this.CloseMenuItem_Click);
            this.ExitMenuItem = new ToolStripMenuItem("E&xit", null, this.ExitMenuItem_Click);
            this.FileMenuItem = new ToolStripMenuItem("&File", null, this.OpenMenuItem, this.LoadMenuItem, this.SaveMenuItem,
                this.SaveAsMenuItem, this.ImportMenuItem, this.ExportMenuItem, this.CloseMenuItem, this.ExitMenuItem);

            this.copyMenuItem = new ToolStripMenuItem("&Copy", null, this.copyMenuItem_Click);
            this.pasteMenuItem = new ToolStripMenuItem("&Paste", null, this.pasteMenuItem_Click);
            this.undoMenuItem = new ToolStripMenuItem("&Undo", null, this.undoMenuItem_Click);
            this.redoMenuItem = new ToolStripMenuItem("&Redo", null, this.redoMenuItem_Click);
            this.EditMenuItem = new ToolStripMenuItem("&Edit", null, this.copyMenuItem, this.pasteMenuItem, this.undoMenuItem, this.redoMenuItem);
            // EnableTransferMenuItems switches it with the transfer items, but no code gives it a
            // job, so it is kept out of the menus.
            this.defaultMenuItem = new ToolStripMenuItem("&Default");

            // Send To and Load From also reuse the tool-button handlers. Compare has its own
            // handler, which only sets flags.
            this.ConnectMenuItem = new ToolStripMenuItem("&Connect", null, this.ConnectMenuItem_Click);
            this.SendToMenuItem = new ToolStripMenuItem("&Send To Product", null, this.SendToButtonIcon_Click);
            this.LoadFromMenuItem = new ToolStripMenuItem("&Load From Product", null, this.LoadFromButtonIcon_Click);
            this.CompareMenuItem = new ToolStripMenuItem("&Compare With Product", null, this.CompareMenuItem_Click);
            this.TransferMenuItem = new ToolStripMenuItem("&Transfer", null, this.SendToMenuItem, this.LoadFromMenuItem, this.CompareMenuItem);
            this.CommMenuItem = new ToolStripMenuItem("&Communication", null, this.ConnectMenuItem, this.TransferMenuItem);

            this.RecMenuItem = new ToolStripMenuItem("&Recordings...", null, this.RecMenuItem_Click);
            this.SelriRixMenuItem = new ToolStripMenuItem("Re&View...", null, this.SelriRixMenuItem_Click);
            this.DataAcqMenuItem = new ToolStripMenuItem("&Data Acquisition", null, this.RecMenuItem, this.SelriRixMenuItem);

            this.LargestTextMenuItem = new ToolStripMenuItem("Largest", null, this.LargestTextMenuItem_Click);
            this.LargerTextMenuItem = new ToolStripMenuItem("Larger", null, this.LargerTextMenuItem_Click);
            this.MediumTextMenuItem = new ToolStripMenuItem("Medium", null, this.MediumTextMenuItem_Click);
            this.SmallerTextMenuItem = new ToolStripMenuItem("Smaller", null, this.SmallerTextMenuItem_Click);
            this.SmallestTextMenuItem = new ToolStripMenuItem("Smallest", null, this.SmallestTextMenuItem_Click);
            this.FontSizeMenuItem = new ToolStripMenuItem("&Text Size", null, this.LargestTextMenuItem, this.LargerTextMenuItem,
                this.MediumTextMenuItem, this.SmallerTextMenuItem, this.SmallestTextMenuItem);
            this.MetricMenuItem = new ToolStripMenuItem("&Metric", null, this.MetricMenuItem_Click);
            this.EnglishMenuItem = new ToolStripMenuItem("&English", null, this.EnglishMenuItem_Click);
            this.UnitsMenuItem = new ToolStripMenuItem("&Units", null, this.MetricMenuItem, this.EnglishMenuItem);
            // The product definition names the user levels and shows the ones it has (Gui3AddMenuText).
            this.UserLevel_1_MenuItem = NewUserLevelMenuItem(1);
            // Each user-level item carries its number in Tag and starts hidden.
            this.UserLevel_2_MenuItem = NewUserLevelMenuItem(2);
            this.UserLevel_3_MenuItem = NewUserLevelMenuItem(3);
            this.UserLevel_4_MenuItem = NewUserLevelMenuItem(4);
            this.UserLevel_5_MenuItem = NewUserLevelMenuItem(5);
            this.UserLevel_6_MenuItem = NewUserLevelMenuItem(6);
            this.UserLevel_7_MenuItem = NewUserLevelMenuItem(7);
            this.UserLevel_8_MenuItem = NewUserLevelMenuItem(8);
            this.UserLevel_9_MenuItem = NewUserLevelMenuItem(9);
            this.UserLevel_10_MenuItem = NewUserLevelMenuItem(10);
            this.UserLevel_Top_MenuItem = new ToolStripMenuItem("User &Level", null, this.UserLevel_1_MenuItem, this.UserLevel_2_MenuItem,
                this.UserLevel_3_MenuItem, this.UserLevel_4_MenuItem, this.UserLevel_5_MenuItem, this.UserLevel_6_MenuItem,
                this.UserLevel_7_MenuItem, this.UserLevel_8_MenuItem, this.UserLevel_9_MenuItem, this.UserLevel_10_MenuItem);
            // The whole User Level menu starts hidden. ToolStripButtonRemoveAll hides it again,
            // together with every item in it.
            this.UserLevel_Top_MenuItem.Visible = false;
            this.AlertMenuItem = new ToolStripMenuItem("&Alerts...", null, this.AlertMenuItem_Click);
            this.MonitorPlotMenuItem = new ToolStripMenuItem("Monitor &Plot", null, this.MonitorPlotMenuItem_Click);
            this.CrankCamMenuItem = new ToolStripMenuItem("&Crank Cam", null, this.CrankCamMenuItem_Click);
            this.RestoreViewMenuItem = new ToolStripMenuItem("&Restore View", null, this.RestoreViewMenuItem_Click);
            this.WireFrame_MenuItem = new ToolStripMenuItem("&WireFrame", null, this.WireFrame_MenuItem_Click);
            this.ViewMenuItem = new ToolStripMenuItem("&View", null, this.FontSizeMenuItem, this.UnitsMenuItem, this.UserLevel_Top_MenuItem,
                this.AlertMenuItem, this.MonitorPlotMenuItem, this.CrankCamMenuItem, this.WireFrame_MenuItem, this.RestoreViewMenuItem);

            // The product list is refilled each time it opens; filling it now gives it a drop-down
            // to open.
            this.PnWindowMenuItem = new ToolStripMenuItem("&Window");
            // The handler refills the product list each time the menu opens, so the list reflects
            // the products open at that moment.
            this.PnWindowMenuItem.DropDownOpening += new EventHandler(this.PnWindowMenuItem_DropDownOpening);
            LoadPnWindowDropDown();

            // Help and Product Help are separate items with separate handlers inside the Help
            // menu.
            this.HelpMenuItem = new ToolStripMenuItem("&Help", null, this.HelpMenuItem_Click);
            this.ProductHelpMenuItem = new ToolStripMenuItem("&Product Help", null, this.ProductHelpMenuItem_Click);
            this.BrowseHelpMenuItem = new ToolStripMenuItem("&Browse Help...", null, this.BrowseHelpMenuItem_Click);
            this.FileUpgradeProductMenuItem = new ToolStripMenuItem("Upgrade Product From &File...", null, this.FileUpgradeProductMenuItem_Click);
            this.WebUpgradeProductMenuItem = new ToolStripMenuItem("Check for Product &Updates...", null, this.WebUpgradeProductMenuItem_Click);
            this.AboutMenuItem = new ToolStripMenuItem("&About", null, this.AboutMenuItem_Click);
            this.HelpToolStripMenuItem = new ToolStripMenuItem("&Help", null, this.HelpMenuItem, this.ProductHelpMenuItem, this.BrowseHelpMenuItem,
                this.FileUpgradeProductMenuItem, this.WebUpgradeProductMenuItem, this.AboutMenuItem);

            // The array order is the left-to-right order of the menu bar.
            this.menuStrip2.Items.AddRange(new ToolStripItem[] { this.FileMenuItem, this.EditMenuItem, this.CommMenuItem,
                this.DataAcqMenuItem, this.ViewMenuItem, this.PnWindowMenuItem, this.HelpToolStripMenuItem });
            this.menuStrip2.Name = "menuStrip2";
            this.menuStrip2.Dock = DockStyle.Top;
        }

        /// <summary>
        /// Example: Level 3 gets the text "Level 3" and Tag 3. UserLevelMenuItem_Click and
        /// UserLevelMenuCheckMark both cast Tag back to int, so Tag must stay a boxed int.
        /// </summary>
        private ToolStripMenuItem NewUserLevelMenuItem(int Level)
        {
            ToolStripMenuItem MyItem = new ToolStripMenuItem("Level " + Level.ToString(), null, this.UserLevelMenuItem_Click);
            MyItem.Tag = Level;
            MyItem.Visible = false;
            return MyItem;
        }

        /// <summary>
        /// The button images come from main_hub, so main_hub must be set before InitProductForm
        /// calls this.
        /// </summary>
        private void InitTopToolStrip()
        {
            this.TopToolStrip = new ToolStripIgnoreFocus();
            this.TopToolStrip.Name = "TopToolStrip";
            this.TopToolStrip.Dock = DockStyle.Top;
            // The icons keep the standard look; the text buttons the product definition adds get
            // the outlined one.
            this.TopToolStrip.Renderer = new customRenderer();
            // NewToolButton gives every icon Image display style. The custom renderer only
            // outlines Text-style buttons, so these icons get the base professional look.
            this.SendToButtonIcon = NewToolButton("Send To Product", main_hub.PcOutImage, this.SendToButtonIcon_Click);
            this.LoadFromButtonIcon = NewToolButton("Load From Product", main_hub.PcInImage, this.LoadFromButtonIcon_Click);
            this.ConnectButtonIcon = NewToolButton("Connect", main_hub.ConectImage, this.ConnectButtonIcon_Click);
            this.LoadFileButtonIcon = NewToolButton("Load File to Product", main_hub.OpenImage, this.LoadFileButtonIcon_Click);
            // Save and Recordings reuse the menu handlers, so the icon and the menu item stay in
            // step.
            this.SaveFileButtonIcon = NewToolButton("Save", main_hub.SaveImage, this.SaveMenuItem_Click);
            this.RecordingsButtonIcon = NewToolButton("Recordings", main_hub.SdImage, this.RecMenuItem_Click);
            this.HelpButtonIcon = NewToolButton("Help", main_hub.HelpImage, this.HelpButtonIcon_Click);
            this.TopToolStrip.Items.AddRange(new ToolStripItem[] { this.SendToButtonIcon, this.LoadFromButtonIcon, this.ConnectButtonIcon,
                this.LoadFileButtonIcon, this.SaveFileButtonIcon, this.RecordingsButtonIcon, this.HelpButtonIcon });
        }

        /// <summary>
        /// An icon-only button; its text is shown as the tool tip.
        /// </summary>
        private ToolStripButton NewToolButton(string strText, Image MyImage, EventHandler MyClick)
        {
            ToolStripButton MyButton = new ToolStripButton(strText, MyImage, MyClick);
            MyButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            return MyButton;
        }

        /// <summary>
        /// Removes what the product definition added to the window besides its pages: the tool bar
        /// buttons and the button, ball, file-select, two-table math and user-level entries.
        /// </summary>
        public void ToolStripButtonRemoveAll()
        {
            // Each product button is taken off the strip before the list is cleared. Clearing
            // first would lose the references and leave the buttons showing. The seven fixed icons
            // are not in ButtonVarList and so remain.
            foreach (ButtonVar MyVar in ButtonVarList)
            {
                TopToolStrip.Items.Remove(MyVar.ToolButton);
            }
            ButtonVarList.Clear();
            BallVarList.Clear();
            FileSelectVarList.Clear();
            TwoTableMathList.Clear();
            UserLevelList.Clear();
            TabUserLevelList.Clear();
            UserLevel_Top_MenuItem.Visible = false;
            // The ten level items are only hidden and stay in the drop-down, so they can be shown
            // again without being rebuilt.
            foreach (ToolStripItem MyItem in UserLevel_Top_MenuItem.DropDownItems)
            {
                MyItem.Visible = false;
            }
        }

        /// <summary>
        /// True while one of the menus is dropped down (the pages hold back their tool tips then).
        /// </summary>
        public bool ProductMenuOpen()
        {
            // The loop casts every menuStrip2 item to ToolStripMenuItem. All seven added are of
            // that type; adding any other item type to the bar would make this throw
            // InvalidCastException.
            foreach (ToolStripMenuItem MyItem in menuStrip2.Items)
            {
                if (MyItem.DropDown.Visible)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks exactly the item whose Tag equals GuiUserLevel. Example: GuiUserLevel 4 checks
        /// Level 4 and unchecks the rest. A level outside 1 to 10 leaves no item checked.
        /// </summary>
        public void UserLevelMenuCheckMark()
        {
            foreach (ToolStripMenuItem MyItem in UserLevel_Top_MenuItem.DropDownItems)
            {
                MyItem.Checked = ((int)MyItem.Tag == GuiUserLevel);
            }
        }

        /// <summary>
        /// Back to the default text size (Medium), for every window as the text size items do.
        /// </summary>
        public void SetDefaultFont()
        {
            main_hub.SetFontSize(Enums.text_sizes.TEXT_SIZE_MEDIUM);
        }

        public void ShowProductLabel()
        {
            // Example: part number 123, description Pump, serial 9 give the title "P/N 123  Pump
            // S/N 9".
            this.Text = "P/N " + GetProductPn() + "  " + GetProductDesc() + "  S/N " + GetProductSn();
        }

        private void OpenMenuItem_Click(object sender, EventArgs e)
        {
            // An empty return means no file was chosen. Only a non-empty path replaces
            // LastProductPath and is written to the ini, so cancelling keeps the previous folder.
            string strPath = main_hub.UserFileOpen(GetProductPn(), LastProductPath);
            if (strPath.Length > 0)
            {
                LastProductPath = strPath;
                SaveProductIni();
            }
        }

        private void SaveMenuItem_Click(object sender, EventArgs e)
        {
            // Data read from the product has no file yet, so saving it asks for a name.
            if (FileGuiName.Length > 0)
            {
                SaveMffFile();
            }
            else
            {
                FileSaveAs();
            }
        }

        private void SaveAsMenuItem_Click(object sender, EventArgs e)
        {
            FileSaveAs();
        }

        private void ImportMenuItem_Click(object sender, EventArgs e)
        {
            FileImportClick();
        }

        /// <summary>
        /// Exports each page of the selected tab separately, with the tab's text plus a space as
        /// the label. Settings, table and plot pages supply CSV; a notes page has no branch here
        /// and produces nothing. A page whose CSV comes back empty is skipped.
        /// </summary>
        private void ExportMenuItem_Click(object sender, EventArgs e)
        {
            string strLabel = FindTabText(MainSelectedTab()) + " ";
            foreach (Control MyPage in SelectedPages())
            {
                string strCsv = "";
                // Each `is` pattern both tests the type and binds the page. A page matches at most
                // one of these lines.
                if (MyPage is PageSettings MySettings) strCsv = MySettings.GetExportSettings();
                if (MyPage is PageTable MyTable) strCsv = MyTable.GetExportTable();
                if (MyPage is PagePlot MyPlot) strCsv = MyPlot.GetExportPlot();
                if (strCsv.Length > 0)
                {
                    FileExport(strCsv, strLabel);
                }
            }
        }

        private void CloseMenuItem_Click(object sender, EventArgs e)
        {
            // Closes only this product window; Exit below goes through main_hub.TryExitAll for the
            // whole application.
            Close();
        }

        private void ExitMenuItem_Click(object sender, EventArgs e)
        {
            main_hub.TryExitAll();
        }

        /// <summary>
        /// The pages on the selected tab: settings, table, plot or notes.
        /// </summary>
        private System.Collections.IEnumerable SelectedPages()
        {
            // With no matching tab an empty array is returned, so the callers' foreach loops do
            // nothing. The return type is the non-generic IEnumerable, so each caller's foreach
            // casts every item to Control.
            TabPage MyTab = FindTabPage(MainSelectedTab());
            if (MyTab == null)
            {
                return new Control[0];
            }
            return MyTab.Controls;
        }

        /// <summary>
        /// Only table and plot pages take part in copy and paste; settings and notes pages are
        /// passed over.
        /// </summary>
        private void copyMenuItem_Click(object sender, EventArgs e)
        {
            foreach (Control MyPage in SelectedPages())
            {
                if (MyPage is PageTable MyTable) MyTable.CopySelectedCells();
                if (MyPage is PagePlot MyPlot) MyPlot.CopyTrace();
            }
        }

        private void pasteMenuItem_Click(object sender, EventArgs e)
        {
            foreach (Control MyPage in SelectedPages())
            {
                if (MyPage is PageTable MyTable) MyTable.PasteSelectedCells();
                if (MyPage is PagePlot MyPlot) MyPlot.PastePlotTrace();
            }
        }

        private void undoMenuItem_Click(object sender, EventArgs e)
        {
            foreach (Control MyPage in SelectedPages())
            {
                if (MyPage is PageSettings MySettings) MySettings.UndoSetting();
                if (MyPage is PageTable MyTable) MyTable.UndoTable();
                if (MyPage is PagePlot MyPlot) MyPlot.UndoPlot();
            }
        }

        private void redoMenuItem_Click(object sender, EventArgs e)
        {
            foreach (Control MyPage in SelectedPages())
            {
                if (MyPage is PageSettings MySettings) MySettings.RedoSetting();
                if (MyPage is PageTable MyTable) MyTable.RedoTable();
                if (MyPage is PagePlot MyPlot) MyPlot.RedoPlot();
            }
        }

        /// <summary>
        /// Reads the product's data back with VerifyFlag set, so it is compared with the window's
        /// instead of taken; differences show in VerifyBox.
        /// </summary>
        private void CompareMenuItem_Click(object sender, EventArgs e)
        {
            ReqProductData = true;
            VerifyFlag = true;
        }

        /// <summary>
        /// Shows or hides the 3D view of the table on the selected tab, as its 3D button does.
        /// </summary>
        private void WireFrame_MenuItem_Click(object sender, EventArgs e)
        {
            foreach (Control MyPage in SelectedPages())
            {
                // Calls the table's chart-button mouse handler directly with a null sender and
                // null args, so that handler must keep working without them.
                if (MyPage is PageTable MyTable) MyTable.ChartButton_MouseDown(null, null);
            }
        }

        private void RecMenuItem_Click(object sender, EventArgs e)
        {
            // Clears main_hub's recording-found flag and sets its DAQ timeout value before the
            // request, so RequestDAQ starts from a fresh state.
            main_hub.DaqRecordingFound = false;
            main_hub.ReqDaqTimeout = 1;
            RequestDAQ();
        }

        private void SelriRixMenuItem_Click(object sender, EventArgs e)
        {
            main_hub.LaunchIxmetorReview();
        }

        private void MetricMenuItem_Click(object sender, EventArgs e)
        {
            SelectLanguage(select_language.LANGUAGE_METRIC);
        }

        private void EnglishMenuItem_Click(object sender, EventArgs e)
        {
            SelectLanguage(select_language.LANGUAGE_ENGLISH);
        }

        /// <summary>
        /// Stores the chosen unit system and sets the check marks from IsEnglish so that exactly
        /// one of Metric and English is checked. It then refreshes the shown units and writes the
        /// choice to the product ini.
        /// </summary>
        private void SelectLanguage(select_language MyLanguage)
        {
            LangSelect = MyLanguage;
            MetricMenuItem.Checked = !IsEnglish();
            EnglishMenuItem.Checked = IsEnglish();
            ShowGuiLang();
            SaveProductIni();
        }

        /// <summary>
        /// The next tick's UserLevel() takes the new level and rebuilds the pages for it.
        /// </summary>
        private void UserLevelMenuItem_Click(object sender, EventArgs e)
        {
            // The sender must be one of the level items made by NewUserLevelMenuItem, since only
            // they carry an int Tag.
            RequestedUserLevel = (int)((ToolStripItem)sender).Tag;
        }

        #endregion

        /// <summary>
        /// Initialization/closing functions
        /// </summary>
        #region Initialization

        public string CheckSendLimits()
        {
            // Collects the warning text of every setting, table and plot. Axes and notes are not
            // checked. An empty result means nothing was reported or range checking is off; the
            // transfer methods treat any text as a reason to ask the user.
            String strReturn = "";

            // this function only does warnings to user, and lets operator decide.
            if (this.EnableRangeChecking == true)
            {
                foreach (SettingVar MyVar in this.SettingsVarList)
                {
                    strReturn += MyVar.check_send_limits();
                }
                foreach (TableVar MyVar in this.TableVarList)
                {
                    strReturn += MyVar.check_send_limits();
                }
                foreach (PlotVar MyVar in this.PlotVarList)
                {
                    strReturn += MyVar.check_send_limits();
                }
            }

            return strReturn;
        }

        /// <summary>
        /// Sends the PC clock once per TimeOfDayDone reset. The body is two digits each for year,
        /// month, day, hour, minute and second, followed by DayOfWeek as one digit from 0 (Sunday)
        /// to 6.
        /// </summary>
        public void SendTimeOfDay()
        {
            // only send date/time once per conntection to engine, send repeatedly creates datalogging collisions
            if (this.TimeOfDayDone == false)
            {
                this.TimeOfDayDone = true;
                DateTime now = DateTime.Now;
                // Formats with commas only so Split can reorder the fields into year-month-day
                // order for the message.
                String strNow = now.ToString("MM,dd,yy,HH,mm,ss");
                int Day = (int)now.DayOfWeek;
                String[] words = strNow.Split(',');
                String strMsg = "020C;" + words[2] + words[0] + words[1] + words[3] + words[4] + words[5] + Day.ToString() + ";";

                // Goes to the current product's part and serial number as a plain PGN message.
                ProductSendMsg(strMsg, "PGN");
            }
        }

        /// <summary>
        /// display prompt of which data is out of bounds, return of true means to write to file
        /// </summary>
        /// <param name="strError"></param>
        /// <returns></returns>
        public bool AskToSave(String strError)
        {
            // Returns true only when the dialog closes with OK and button 1 (Save To File) was
            // pressed. Cancel or closing the dialog gives false. The dialog is disposed in both
            // cases.
            bool Result = false;

            DialogMsg Alert = new DialogMsg();
            Alert.pictureBox1.Image = SystemIcons.Question.ToBitmap();
            Alert.Text = "Confirm send data to connected product";
            Alert.label1.Text = "Save out of range data to File\n";
            Alert.label1.Text += ".\n\n                 CONTINUE?";
            Alert.button1.Text = "&Save To File";
            Alert.Button1Key = 'Y';
            Alert.button2.Text = "&CANCEL";
            Alert.Button2Key = 'C';
            Alert.ErrorText.Text = strError;
            if (Alert.ShowDialog() == DialogResult.OK)
            {
                if (Alert.ButtonPushed == 1)
                {
                    Result = true;
                }
            }
            Alert.Dispose();

            return Result;
        }

        /// <summary>
        /// Sends only items marked dirty, each through the form of sender that suits its kind.
        /// Order is settings, axes, tables, plot traces and notes, then the end-of-data message.
        /// Afterwards ReqProductData is raised with VerifyFlag cleared, so the product's data is
        /// read back and not compared. Choosing Save To File at the limit prompt writes an MFF file
        /// and returns before anything is sent.
        /// </summary>
        public void XferDirtyToTarget() // for speed transfer up changed line and individual cells
        {
            String strTargetPn = this.GetProductPn();
            String strTargetSn = this.GetProductSn();

            String strError = this.CheckSendLimits();
            if (strError.Length > 0)
            {
                bool DoSave = AskToSave(strError);
                if (DoSave == true)
                {
                    String strFullPath = this.SaveAsMff(false);
                    this.ConvertProductToFile(strFullPath);
                    return;
                }
            }

            // Resets the receive timer and marks the transfer as busy before the first message
            // goes out.
            this.LastRcvTimer = 0;
            this.XferIdle = false;

            foreach (SettingVar MyVar in this.SettingsVarList)
            {
                if (MyVar.GetDirty() == true)
                {
                    // Settings use the one-argument sender, which targets the current product.
                    // Their data always comes from get_loaded_mff_data, whatever ForcedSend is.
                    this.ProductSendPgn(MyVar.get_loaded_mff_data(this.RawMffVersion));
                }
            }
            foreach (AxisVar MyVar in this.AxisVarList)
            {
                if (MyVar.GetDirty() == true)
                {
                    this.ProductSendAxis(strTargetPn, strTargetSn, MyVar);
                }
            }
            foreach (TableVar MyVar in this.TableVarList)
            {
                if (MyVar.GetDirty() == true)
                {
                    // Example: MffVersion 4, ReqXferRowTrace 2 and ReqXferCol 5 send only cell
                    // (2,5) of each dirty table. If either index is 0 or the version is below 4,
                    // the whole table is sent.
                    if ((this.MffVersion >= 4) && (this.ReqXferRowTrace > 0) && (this.ReqXferCol > 0))
                    {
                        this.ProductSendCell(strTargetPn, strTargetSn, MyVar, this.ReqXferRowTrace, this.ReqXferCol);
                    }
                    else
                    {
                        this.ProductSendTable(strTargetPn, strTargetSn, MyVar);
                    }
                }                
            }
            foreach (PlotVar MyVar in this.PlotVarList)
            {
                foreach (TraceVar TraceVar in MyVar.TraceList)
                {
                    if (TraceVar.GetDirty() == true)
                    {
                        this.ProductSendTrace(strTargetPn, strTargetSn, TraceVar);
                    }
                }
            }

            foreach (NotesVar MyVar in this.NotesVarList)
            {
                if (MyVar.GetDirty() == true)
                {
                    this.ProductSendNotes(strTargetPn, strTargetSn, MyVar);
                }
            }
            // The parameterless end-of-data message goes to the current product with the
            // "PGN_DELAY_10" message type.
            this.ProductSendEod();

            this.ReqProductData = true;
            this.VerifyFlag = false;
        }

        /// <summary>
        /// Sends every item, dirty or not, to the given part and serial number. It returns true
        /// only when the limit check reported nothing and the send ran. If limits were reported,
        /// choosing Save writes an MFF file, while Cancel raises ReqProductData with VerifyFlag
        /// cleared; both return false and send no data.
        /// </summary>
        public Boolean XferAllToTarget(String strPn, String strSn)
        {
            Boolean Result = false;

            String strError = this.CheckSendLimits();
            if (strError.Length > 0)
            {
                bool DoSave = AskToSave(strError);
                if (DoSave == true)
                {
                    String strFullPath = this.SaveAsMff(false);
                    this.ConvertProductToFile(strFullPath);
                }
                else
                {
                    this.ReqProductData = true;
                    this.VerifyFlag = false;
                }
            }
            else
            {
                this.LastRcvTimer = 0;
                this.XferIdle = false;

                foreach (SettingVar MyVar in this.SettingsVarList)
                {
                    ProductSendSetting(strPn, strSn, MyVar);
                }
                foreach (AxisVar MyVar in this.AxisVarList)
                {
                    ProductSendAxis(strPn, strSn, MyVar);
                }
                foreach (TableVar MyVar in this.TableVarList)
                {
                    ProductSendTable(strPn, strSn, MyVar);
                }
                foreach (PlotVar MyVar in this.PlotVarList)
                {
                    foreach (TraceVar TraceVar in MyVar.TraceList)
                    {
                        ProductSendTrace(strPn, strSn, TraceVar);
                    }
                }

                foreach (NotesVar MyVar in this.NotesVarList)
                {
                    ProductSendNotes(strPn, strSn, MyVar);
                }
                // Same order as the dirty transfer: settings, axes, tables, traces, notes, then
                // end of data addressed to the same target.
                ProductSendEod(strPn, strSn);

                this.ReqProductData = true;
                this.VerifyFlag = false;

                Result = true;
            }

            return Result;
        }

        /// <summary>
        /// ForcedSend picks get_mff_data. Otherwise get_loaded_mff_data is called with
        /// RawMffVersion. The same choice is made by the trace, axis and table senders below.
        /// </summary>
        public void ProductSendSetting(String strPn, String strSn, SettingVar MySetVar)
        {
            String strOut = "";

            if (this.ForcedSend == true)
            {
                strOut = MySetVar.get_mff_data();
            }
            else
            {
                strOut = MySetVar.get_loaded_mff_data(this.RawMffVersion);
            }
            ProductSendPgn(strPn, strSn, strOut);
        }

        public void ProductSendTrace(String strPn, String strSn, TraceVar MyTraceVar)
        {
            String strOut = "";

            // Ghost traces are never sent.
            if (MyTraceVar.is_ghost_trace() == false)
            {
                // Four points per message, starting at 1. Example: 10 points send at 1, 5 and 9,
                // which is three messages; 0 points send nothing.
                for (int CellCnt = 1; CellCnt <= MyTraceVar.get_point_count(); CellCnt += 4)
                {
                    if (this.ForcedSend == true)
                    {
                        strOut = MyTraceVar.get_mff_data(CellCnt);
                    }
                    else
                    {
                        strOut = MyTraceVar.get_loaded_mff_data(CellCnt, this.RawMffVersion);
                    }
                    ProductSendPgn(strPn, strSn, strOut);
                }
            }
        }

        public void ProductSendAxis(String strPn, String strSn, AxisVar MyVar)
        {
            String strOut = "";

            // Axis cells go in the same groups of four: 6 cells send messages starting at 1 and 5.
            for (int CellCnt = 1; CellCnt <= MyVar.GetCellCnt(); CellCnt += 4)
            {
                if (this.ForcedSend == true)
                {
                    strOut = MyVar.get_mff_data(CellCnt);
                }
                else
                {
                    strOut = MyVar.get_loaded_mff_data(CellCnt, this.RawMffVersion);
                }
                ProductSendPgn(strPn, strSn, strOut);
            }
        }

        /// <summary>
        /// For a table without an external axis, the column headers go first and then the row
        /// headers, both in groups of four. The data follows row by row, four cells per message.
        /// Example: 3 rows by 10 columns give data messages at columns 1, 5 and 9 for each row,
        /// nine in all.
        /// </summary>
        public void ProductSendTable(String strPn, String strSn, TableVar MyVar)
        {
            String strOut = "";

            // send out axis for each table (in case axis are explicit and not just a reference)
            if (MyVar.UsesExternalAxis() == false)
            {
                for (int ColCnt = 1; ColCnt <= MyVar.GetRowCnt(); ColCnt += 4)
                {
                    if (this.ForcedSend == true)
                    {
                        strOut = MyVar.get_mff_col_header(ColCnt);
                    }
                    else
                    {
                        strOut = MyVar.get_loaded_mff_col_header(ColCnt, this.RawMffVersion);
                    }
                    ProductSendPgn(strPn, strSn, strOut);
                }
                for (int RowCnt = 1; RowCnt <= MyVar.GetColCnt(); RowCnt += 4)
                {
                    if (this.ForcedSend == true)
                    {
                        strOut = MyVar.get_mff_row_header(RowCnt);
                    }
                    else
                    {
                        strOut = MyVar.get_loaded_mff_row_header(RowCnt, this.RawMffVersion);
                    }
                    ProductSendPgn(strPn, strSn, strOut);
                }
            }
            // send out data sets in table
            for (int CellRow = 1; CellRow <= MyVar.GetRowCnt(); CellRow++)
            {
                for (int CellCol = 1; CellCol <= MyVar.GetColCnt(); CellCol += 4)
                {
                    if (this.ForcedSend == true)
                    {
                        strOut = MyVar.get_mff_data(CellRow, CellCol);
                    }
                    else
                    {
                        strOut = MyVar.get_loaded_mff_data(CellRow, CellCol, this.RawMffVersion);
                    }
                    ProductSendPgn(strPn, strSn, strOut);
                }
            }
        }

        public void ProductSendCell(String strPn, String strSn, TableVar MyVar, int RowSel, int ColSel)
        {
            // send specified individual cells to product
            String strOut = MyVar.get_mff_data_cell(RowSel, ColSel, this.RawMffVersion);
            ProductSendPgn(strPn, strSn, strOut);
        }

        public void ProductSendNotes(String strPn, String strSn, NotesVar MyVar)
        {
            // One message per notes line; an empty list sends nothing.
            List<String> DataList = MyVar.get_mff_lines();
            foreach (String strOut in DataList)
            {
                ProductSendPgn(strPn, strSn, strOut);
            }
        }

        /// <summary>
        /// Selected PGN message senders - intermediate end result is saving an MFF to temp file then processing
        /// using same code as opening an MFF from a file, should be backward compatible down version of MFF
        /// </summary>
        public void ProductSendMffReq()
        {
            // Loads the stored user level first, so GuiUserLevel is current when it is appended.
            this.LoadProductUserLevelIni();

            String MyMsg = "0101;0;02;";
            if (this.GuiUserLevel > 0)
            {
                // "X02" gives two uppercase hex digits: level 10 becomes "0A;". Level 0 adds
                // nothing, leaving the same text BuildReq uses for REQ_MFF_FULL.
                MyMsg += GuiUserLevel.ToString("X02") + ";";
            }
            ProductSendMsg(MyMsg, "PGN");
        }

        /// <summary>
        /// This overload sends to the given part and serial number; the next one sends to the
        /// current product.
        /// </summary>
        public void ProductSendPgn(String strPn, String strSn, String strMsg)
        {
            this.SendConvert(strPn, strSn, strMsg, "PGN");
        }

        public void ProductSendPgn(String strMsg)
        {
            this.SendConvert(this.GetProductPn(), this.GetProductSn(), strMsg, "PGN");
        }

        /// <summary>
        /// Both end-of-data overloads send the same text with the "PGN_DELAY_10" type. One is
        /// addressed to the given target and the other to the current product.
        /// </summary>
        public void ProductSendEod(String strPn, String strSn)
        {
            this.SendConvert(strPn, strSn, "0204;", "PGN_DELAY_10");
        }
        public void ProductSendEod()
        {
            this.ProductSendMsg("0204;", "PGN_DELAY_10");
        }

        public void ProductSendMsg(String strMsg, String strType)
        {
            this.SendConvert(this.GetProductPn(), this.GetProductSn(), strMsg, strType);
        }

        /// <summary>
        /// Empty messages are dropped here, so a sender that gets "" sends nothing. With
        /// RawMffVersion 2 each message is rewritten by MffTwoConvert first. Requests from SendReq
        /// and ProductSendMonReq call Connect_Hub directly and skip this conversion.
        /// </summary>
        private void SendConvert(String strPn, String strSn, String strMsg, String strType)
        {
            if (strMsg.Length > 0)
            {
                if (this.RawMffVersion == 2)
                {
                    strMsg = this.MffTwoConvert.SendFormatMff2(strMsg);
                }
                this.main_hub.Connect_Hub.SendMsg(strPn, strSn, strType, strMsg);
            }
        }

        /// <summary>
        /// Both port checks ask Connect_Hub about the port for this window's part and serial
        /// number.
        /// </summary>
        public Boolean isProductPortReady()
        {
            return this.main_hub.Connect_Hub.isPortReady(this.GetProductPn(), this.GetProductSn());
        }

        public Boolean isProductPortConnected()
        {
            return this.main_hub.Connect_Hub.isPortConnected(this.GetProductPn(), this.GetProductSn());
        }

        public void ProductSendReq(ReqFlag MyReq)
        {
            SendReq(GetProductPn(), GetProductSn(), MyReq);
        }

        public void ProductSendMonReq()
        {
            if (this.main_hub.KillMonitorFlag == false) // normally only if tab is only one active
            {
                // Sends the same text that BuildReq gives for REQ_MONITOR, but with the "PGN_FIT"
                // message type.
                this.main_hub.Connect_Hub.SendMsg(GetProductPn(), GetProductSn(), "PGN_FIT", "0201;0;01;");
            }
        }

        public void SendReq(String strPn, String strSn, ReqFlag MyReq)
        {
            // BuildReq returns "" for a flag it does not list, and for REQ_MONITOR while
            // monitoring is stopped; nothing is sent in those cases.
            String strPgn = BuildReq(MyReq);
            if (strPgn.Length > 0)
            {
                this.main_hub.Connect_Hub.SendMsg(strPn, strSn, "PGN", strPgn);
            }
        }

        /// <summary>
        /// Maps each request flag to a fixed message string; any flag not listed falls through and
        /// returns "". Only REQ_MONITOR depends on state: it returns "" while
        /// main_hub.KillMonitorFlag is set.
        /// </summary>
        private String BuildReq(ReqFlag MyReq)
        {
            String MyMsg = "";
            switch (MyReq)
            {
                case ReqFlag.REQ_MFF_ID:
                    {
                        MyMsg = "0101;0;01;";
                        break;
                    }
                case ReqFlag.REQ_MFF_FULL:
                    {
                        MyMsg = "0101;0;02;";
                        break;
                    }
                case ReqFlag.REQ_DATA_FROM_TARGET:
                    {
                        MyMsg = "0201;0;03;";
                        break;
                    }
                case ReqFlag.REQ_MONITOR:
                    {
                        if (this.main_hub.KillMonitorFlag == false)
                        {
                            MyMsg = "0201;0;01;";
                        }
                        break;
                    }
                case ReqFlag.REQ_CLEAR_HISTORY:
                    {
                        MyMsg = "0201;0;05;";
                        break;
                    }
                case ReqFlag.REQ_APPLICATION_ID:
                    {
                        MyMsg = "0201;0;02;";
                        break;
                    }
                case ReqFlag.REQ_MODULE_LIST:
                    {
                        MyMsg = "0101;0;04;";
                        break;
                    }
                case ReqFlag.REQ_DAQ_DIR_SIZE:
                    {
                        MyMsg = "0501;0;12;";
                        break;
                    }
                case ReqFlag.REQ_DAQ_FILE_NAMES:
                    {
                        MyMsg = "0501;0;13;";
                        break;
                    }
                case ReqFlag.REQ_DAQ_XFER_CANCEL:
                    {
                        MyMsg = "0501;0;14;";
                        break;
                    }
                case ReqFlag.REQ_DAQ_ERASE_ALL:
                    {
                        MyMsg = "0501;0;15;";
                        break;
                    }
                case ReqFlag.REQ_BOOT_PN_SN:
                    {
                        MyMsg = "0301;0;03;";
                        break;
                    }
                case ReqFlag.REQ_BOOT_EXIT:
                    {
                        MyMsg = "0301;0;01;";
                        break;
                    }
            }
            return MyMsg;
        }

        public bool isXferTrace(String strVar, String strTrace)
        {
            bool Result = false;

            PlotVar MyVar = this.FindPlotVar(strVar);
            int Trace = 0;
            // Text that is not a number leaves Trace at 0 before the plot is asked.
            int.TryParse(strTrace, out Trace);
            Result = MyVar.is_xfer_trace(Trace);

            return Result;
        }

        public void StartUpgrade(List<String> ugDataList)
        {
            // Hands the upgrade lines and PartAppVersion to Connect_Hub for this window's part and
            // serial number.
            this.main_hub.Connect_Hub.StartUpgrade(this.GetProductPn(), this.GetProductSn(), PartAppVersion, ugDataList);
        }

        #endregion

        #region Gauge_Page

        // Gauge Page functionality - allows mulitiple customizeable dashboard pages for user to lay out real-time trace gauges on screen
        // These pages use the SplitBar splitter class to adjust horizontal size of left (trace list) and right (trace gauge) window panels
        // This further divides up into another split allowing user to resize trace gauges vertically

        public void InitTestMessage()
        {
            // The label is added straight to the form's controls so it can float above the split
            // panes. Its position and size here are only a start; SetMessageSize sets the real
            // ones each time it is shown.
            MessageDisplay = new Label();
            MessageDisplay.Location = new Point(100, 300);
            MessageDisplay.Size = new Size(250, 30);

            // Uses the form's font family at 16 points.
            MessageDisplay.Font = new System.Drawing.Font(this.Font.FontFamily.Name, 16F);
            MessageDisplay.TabIndex = 0;
            MessageDisplay.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            MessageDisplay.TextAlign = ContentAlignment.MiddleCenter;
            MessageDisplay.BackColor = System.Drawing.Color.Yellow;

            this.Controls.Add(MessageDisplay);
        }

        public void DisplayTestMsg(String Buff)
        {
            MessageDisplay.Text = Buff;
            // The placement is recomputed on every display so the message follows any resize of
            // TabCtlTop. BringToFront keeps it above the panes.
            SetMessageSize();
            MessageDisplay.Show();
            MessageDisplay.BringToFront();
        }
        public void HideTestMsg()
        {
            MessageDisplay.Hide();
            MessageDisplay.SendToBack();
        }

        /// <summary>
        /// Spans TabCtlTop less 15 pixels on each side and sits 15 pixels above its bottom.
        /// Example: Left 0, Width 476, Bottom 294 and a label height of 30 give Left 15, Width 446
        /// and Top 249. Any exception is swallowed, leaving the label where it was.
        /// </summary>
        public void SetMessageSize()
        {
            try
            {
                MessageDisplay.Left = TabCtlTop.Left + 15;
                MessageDisplay.Width = TabCtlTop.Width - 30;
                MessageDisplay.Top = TabCtlTop.Bottom - MessageDisplay.Height - 15;
            }
            catch { }
        }

        /// <summary>
        /// Creates the two tab controls and the left-right split with layout suspended, then builds
        /// the menu, status strip and tool strip before adding them. It calls InitMajorTabs only
        /// after TopSplit and both tab controls exist, since that method places them in the split
        /// panels. Layout is resumed inner controls first, then the form, followed by one
        /// PerformLayout.
        /// </summary>
        private void InitProductForm()
        {
            MinorMonitor = new System.Windows.Forms.TabPage();

            this.TabCtlTop = new System.Windows.Forms.CustomTabControl(this);
            this.TabCtlTop.SuspendLayout();
            this.TabCtlTop.DisplayStyle = TabStyle.Angled;
            this.TabCtlTop.DisplayStyleProvider.FocusTrack = true;
            this.TabCtlGages = new System.Windows.Forms.CustomTabControl(this);
            this.TabCtlGages.SuspendLayout();
            this.TabCtlGages.DisplayStyle = TabStyle.Angled;
            this.TabCtlGages.DisplayStyleProvider.FocusTrack = true;

            this.SuspendLayout();

            // left_right split panels
            this.TopSplit = new SplitBar();
            this.SplitBarList.Add(this.TopSplit);
            this.TopSplit.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TopSplit.SetSplitPercent(75);
            this.TopSplit.SuspendLayout();

            InitProductMenu();
            InitBottomStatusBar();
            InitTopToolStrip();

            // The Fill split is added before the docked bars. WinForms docks controls in reverse
            // order of addition, so the menu takes the top edge, the tool strip goes under it, the
            // status strip takes the bottom and the split fills what is left. Reordering these
            // Adds changes the layout.
            this.Controls.Add(this.TopSplit);

            this.Controls.Add(this.BottomStatusBar);
            this.Controls.Add(this.TopToolStrip);
            this.Controls.Add(this.menuStrip2);
            // Makes menuStrip2 the form's main menu for keyboard menu access.
            this.MainMenuStrip = this.menuStrip2;
            InitMajorTabs();
            InitGageScreen();

            InitTestMessage();

            // The upgrade dialog is created once, tied to this form.
            this.UpgradeBox = new UpgradeForm(this);

            this.TabCtlTop.ResumeLayout(false);
            this.TopSplit.ResumeLayout(false);
            this.TabCtlGages.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Puts the page tabs in the split's left panel and the gauge tabs in the right. The
        /// Monitor page is added first, at tab index 0, which AddGageScreen relies on for its
        /// numbering. MonScreen is created here, so ProcessGui can only run after InitProductForm.
        /// </summary>
        private void InitMajorTabs()
        {
            // Initialise tab controllers
            this.TabCtlTop.Name = "TabControl";
            this.TopSplit.Panel1.Controls.Add(this.TabCtlTop);
            this.TabCtlTop.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.TabCtlTop_DrawItem);
            this.TabCtlTop.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TabCtlTop.Location = new System.Drawing.Point(0, 0);
            this.TabCtlTop.SelectedIndex = 0;
            this.TabCtlTop.Size = new System.Drawing.Size(476, 294);
            this.TopSplit.Panel2.Controls.Add(this.TabCtlGages);
            this.TabCtlGages.Controls.Add(this.MinorMonitor);
            this.TabCtlGages.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TabCtlGages.Location = new System.Drawing.Point(3, 3);
            this.TabCtlGages.SelectedIndex = 0;
            this.TabCtlGages.Size = new System.Drawing.Size(750, 303);
            //
            // Minor Monitor Tab
            // 
            this.MinorMonitor.Location = new System.Drawing.Point(4, 22);
            this.MinorMonitor.Size = new System.Drawing.Size(713, 277);
            this.MinorMonitor.Text = "Monitor ";
            this.MinorMonitor.UseVisualStyleBackColor = true;
            this.MonScreen = new PageMonitor(this);
            this.MonScreen.Dock = System.Windows.Forms.DockStyle.Fill;
            this.MinorMonitor.Controls.Add(this.MonScreen);
        }

        private void InitGageScreen()
        {
            // The gauge tabs share the main tabs' DrawItem handler, so both tab rows are painted
            // the same way.
            this.TabCtlGages.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.TabCtlTop_DrawItem);
        }

        private void AddGageScreen()
        {
            // MaxGageScreens counts the Monitor tab too. With a limit of 5 there would be the
            // monitor plus four gauge pages.
            if (this.TabCtlGages.TabCount < ProductForm.MaxGageScreens) 
            {
                // Because Monitor holds index 0, the first gauge page lands at index 1 and is
                // titled "Gauge 1".
                int TabId = this.TabCtlGages.TabCount;
                PageGage MyPage = new PageGage(this);
                // A TabControl's Controls collection only accepts TabPage objects, so PageGage
                // must be a tab page. The new page is last, which is why TabPages[TabId] finds it.
                this.TabCtlGages.Controls.Add(MyPage);
                this.GagePageList.Add(MyPage);
                this.TabCtlGages.TabPages[TabId].Text = "Gauge " + TabId.ToString();
                this.TabCtlGages.TabIndex = 1;
            }
        }

        /// <summary>
        /// Removes the newest gauge page from the split list, the page list and the tab control,
        /// then disposes it. The Monitor tab is never in GagePageList and so is never removed. A
        /// null or empty list does nothing.
        /// </summary>
        private void RemoveLastGageScn()
        {
            if (this.GagePageList != null)
            {
                if (this.GagePageList.Count > 0)
                {
                    // remove co_ordinating tab controller
                    PageGage MyGage = this.GagePageList[this.GagePageList.Count - 1];
                    if (MyGage != null)
                    {
                        // Takes the page's splitter out of SplitBarList, so the list holds no
                        // splitter belonging to a disposed page.
                        this.SplitBarList.Remove(MyGage.GageSplit);
                        this.GagePageList.Remove(MyGage);
                        this.TabCtlGages.Controls.Remove(MyGage);
                        MyGage.Dispose();
                        MyGage = null;
                    }
                }
            }
        }

        #endregion

        #region Utility

        /// <summary>
        /// Each tick: lets every page do its periodic work (build its grid once, show new data,
        /// errors, tool tips).
        /// </summary>
        private void ProcessGui()
        {
            foreach (PageSettings MyPage in SettingsPageList)
            {
                MyPage.AdjustGui();
            }
            foreach (PageTable MyPage in TablePageList)
            {
                MyPage.AdjustGui();
            }
            foreach (PagePlot MyPage in PlotPageList)
            {
                MyPage.AdjustGui();
            }
            foreach (PageNotes MyPage in NotesPageList)
            {
                MyPage.AdjustGui();
            }
            foreach (PageGage MyPage in GagePageList)
            {
                MyPage.AdjustGui();
            }
            // The monitor page is handled last, after settings, tables, plots, notes and gauges.
            MonScreen.AdjustGui();
        }

        /// <summary>
        /// The number after the prefix in the first comma item that starts with it and has a
        /// number there: "T5,B3" with prefix "B" gives 3. No such item gives 0.
        /// </summary>
        public int DecodePrefixCode(string Buff, string strPrefix)
        {
            // int.TryParse sets Code to 0 when it fails, so if no item matches the loop ends with
            // 0. Items are not trimmed, so " B3" with a leading space does not match "B". A
            // negative number such as "B-2" gives -2.
            int Code = 0;
            foreach (string strItem in Buff.Split(','))
            {
                if (strItem.StartsWith(strPrefix) && int.TryParse(strItem.Substring(strPrefix.Length), out Code))
                {
                    break;
                }
            }
            return Code;
        }

        /// <summary>
        /// Draws its own background only for ToolStripButtons shown as text, which are the buttons
        /// the product definition adds. Everything else gets the base professional renderer. The
        /// fill uses the item's BackColor, then two black rectangles are drawn over it. A checked
        /// button is framed at full size from 0,0 and again from 1,1. An unchecked one is framed
        /// inside its edges: for 60 by 22 the frames are 58 by 20 and 57 by 19 from the corner.
        /// </summary>
        public class customRenderer : ToolStripProfessionalRenderer
        {
            protected override void OnRenderButtonBackground(ToolStripItemRenderEventArgs e)
            {
                // only custom render labeled buttons, not icon only buttons
                if(e.Item is ToolStripButton) 
                {
                    ToolStripButton tsButton = e.Item as ToolStripButton;
                    if (tsButton.DisplayStyle == ToolStripItemDisplayStyle.Text)
                    {
                        Pen myPen = new Pen(Color.Black);
                        Brush myBrush = new SolidBrush(e.Item.BackColor);
                        Size MySize = tsButton.Size;
                        int Height = MySize.Height;
                        int Width = tsButton.Size.Width;

                        Rectangle OutlineRect = new Rectangle(0, 0, Width , Height);
                        Rectangle BackRect = new Rectangle(0, 0, Width - 2, Height - 2);
                        Rectangle OutlineRect2 = new Rectangle(1, 1, Width, Height);
                        Rectangle BackRect2 = new Rectangle(0, 0, Width - 3, Height - 3);

                        if (tsButton.Checked)
                        {
                            e.Graphics.FillRectangle(myBrush, OutlineRect);
                            e.Graphics.DrawRectangle(myPen, OutlineRect);
                            e.Graphics.DrawRectangle(myPen, OutlineRect2);
                        }
                        else
                        {
                            e.Graphics.FillRectangle(myBrush, OutlineRect);
                            e.Graphics.DrawRectangle(myPen, BackRect);
                            e.Graphics.DrawRectangle(myPen, BackRect2);
                        }
                        // The pen and brush are disposed on each paint. The return that follows
                        // skips the base renderer so it does not paint over the custom frame.
                        myPen.Dispose();
                        myBrush.Dispose();
                        return;
                    }
                }
                base.OnRenderButtonBackground(e);
            }
        }
        
        #endregion

        #region UnusedBindings

        /// <summary>
        /// Unit system used by the Units menu through SelectLanguage and LangSelect. The members
        /// take the default values 0 for metric and 1 for English.
        /// </summary>
        public enum select_language
        {
            LANGUAGE_METRIC,
            LANGUAGE_ENGLISH
        };

        #endregion

    }
}
