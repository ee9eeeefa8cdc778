/*
 * Builds, entirely in code, a window that stays hidden until something sets it visible. A
 * horizontal split keeps a 50-pixel title strip at the top. A second split, nested in the lower
 * panel, holds the Close button and the status label2 in a fixed bottom strip. Both the Close
 * button and a user close only hide the form, so the same instance can be shown again. When the
 * product form is given, it becomes the Owner.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;

namespace ZendaTia
{
    public class FormCrankCam : System.Windows.Forms.Form
    {
        /// <summary>
        /// May be null; the constructor then leaves Owner unset.
        /// </summary>
        ProductForm ParentProduct;
        private System.ComponentModel.IContainer components;

        public SplitContainer TopSplit;
        public SplitContainer BottomSplit;
        public Label label1;
        public Label label2;
        public Button button1;
        Font HeaderFont;
        Font TextFont;

        public char Button1Key = 'Y';
        //--------------------------------------------------------------------------------
        public FormCrankCam(ProductForm MyProduct)
        {
        	ParentProduct = MyProduct;

			 if (ParentProduct != null)
			 {
			 	 // An owned form stays in front of its owner and is minimized along with it.
			 	 this.Owner = ParentProduct;
			 }

            // Created once and assigned below: HeaderFont to the title label1, TextFont to label2.
            HeaderFont = new Font("Microsoft Sans Serif", 15, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            TextFont = new Font("Microsoft Sans Serif", 12, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));

            

            // Dock Fill sizes the split to the form's client area, so the Location and Size below
            // are replaced at layout.
            TopSplit = new SplitContainer();
            this.Controls.Add(TopSplit);
            TopSplit.Location = new System.Drawing.Point(0, 0);
            TopSplit.Size = new System.Drawing.Size(768, 576);
            TopSplit.Dock = DockStyle.Fill;
            TopSplit.Orientation = Orientation.Horizontal;
            // With Panel1 fixed, the 50-pixel header keeps its height when the window is resized.
            // IsSplitterFixed stops the user from dragging the splitter.
            TopSplit.SplitterDistance = 50;
            TopSplit.FixedPanel = FixedPanel.Panel1;
            TopSplit.SplitterWidth = 1;
            TopSplit.BorderStyle = BorderStyle.Fixed3D;
            TopSplit.IsSplitterFixed = true;
            TopSplit.Name = "TopSplit";


            BottomSplit = new SplitContainer();
            // Nested in TopSplit.Panel2, so it fills everything below the header.
            TopSplit.Panel2.Controls.Add(BottomSplit);
            BottomSplit.Location = new System.Drawing.Point(0, 0);
            BottomSplit.Size = new System.Drawing.Size(768, 576);
            BottomSplit.Dock = DockStyle.Fill;
            BottomSplit.Orientation = Orientation.Horizontal;
            // Leaves about 60 pixels at the bottom for the Close button and label2. A 500-pixel
            // Panel2 gives 440, and 500 - 440 - 1 (splitter) = 59. FixedPanel.Panel2 then keeps
            // that height on resize. Set on Load, once the form has its size.
            this.Load += delegate { BottomSplit.SplitterDistance = TopSplit.Panel2.Height - 60; };
            BottomSplit.FixedPanel = FixedPanel.Panel2;
            BottomSplit.SplitterWidth = 1;
            BottomSplit.BorderStyle = BorderStyle.Fixed3D;
            BottomSplit.IsSplitterFixed = true;
            BottomSplit.Name = "BottomSplit";



            label1 = new Label();
            TopSplit.Panel1.Controls.Add(label1);
            // AutoSize replaces the 64x25 size with the size the text needs at HeaderFont.
            label1.Location = new System.Drawing.Point(80, 10);
            label1.Size = new System.Drawing.Size(64, 25);
            label1.AutoSize = true;
            label1.Font = HeaderFont;
            label1.Name = "label1";
            label1.Text = "Crank Cam Display";


             button1 = new Button();
            BottomSplit.Panel2.Controls.Add(button1);
            button1.Location = new System.Drawing.Point(20, 10);
            button1.Size = new System.Drawing.Size(100, 30);
            button1.Name = "button1";
            button1.TabIndex = 0;
            button1.TabStop = true;
			// The ampersand makes Alt+C press the button.
			button1.Text = "&Close";
            button1.UseVisualStyleBackColor = true;
            
            label2 = new Label();
            BottomSplit.Panel2.Controls.Add(label2);
            label2.Location = new System.Drawing.Point(150, 10);
            label2.Size = new System.Drawing.Size(64, 25);
            label2.AutoSize = true;
            label2.Font = TextFont;
            label2.Name = "label2";
            // Starts empty; the field is public so other code can put status text here.
            label2.Text = "";


            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;

            // The docked splits resize to this 360x240 client area when layout runs.
            this.ClientSize = new System.Drawing.Size(360, 240);
			   this.MaximizeBox = true;	
			   this.MinimizeBox = true;	
			   this.Name = "Crank_Cam";
			   this.StartPosition = FormStartPosition.CenterParent;
			   this.Text = "Crank Cam Display";
			   this.Visible = false;               // Hide for now.
			   this.WindowState = FormWindowState.Normal;


            button1.Click += new EventHandler(this.button1_Click);
        }
        
        //-----------------------------------------------------------------------
        //-----------------------------------------------------------------------
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Only a user close (or a call without FormClosingEventArgs) is turned into a hide.
            // Other reasons, such as application exit, owner closing or shutdown, pass through so
            // the form can really close.
            FormClosingEventArgs fe = e as FormClosingEventArgs;
            if (fe == null || fe.CloseReason == CloseReason.UserClosing)
            {
                this.Visible = false;
                e.Cancel = true;    // this cancels the close event.
            }
            // Still runs so Closing handlers are raised, and they see Cancel already set.
            base.OnClosing(e);
        }

        //-----------------------------------------------------------------------
        //-----------------------------------------------------------------------
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }
        //-----------------------------------------------------------
        public void Timer_100()
        {
        }


       //-----------------------------------------------------------------------
        void button1_Click  (object sender, System.EventArgs e)
        {
            // Hides instead of closing, matching OnClosing, so the form and its labels persist for
            // the next show.
            this.Visible = false;
        }
    }
}
