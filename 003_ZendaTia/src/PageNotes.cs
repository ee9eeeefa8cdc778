/*
 * Shows one notes variable of the parent product for editing in a rich text box, under a
 * status-strip title that sits in the fixed top panel of a split container. AdjustGui is meant to
 * be called over and over while the page is visible. On a call where the title label is still
 * empty, it sets up the title, help tooltip, read-only state and length limit. Each edit resets a
 * call counter and marks the page changed. Once the counter passes 40 calls, the text is written
 * back to the variable if it differs, and the product is told through DataChange.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZendaTia
{
    public class PageNotes : Panel
    {
        /// <summary>
        /// Source of the page's variables, help text, fonts, edit permission and connection state.
        /// </summary>
        private ProductForm ParentProduct;
        public SplitContainer TitleSplit;        
        public StatusStrip PageStatusStrip;
		public ToolStripStatusLabel PageLabel;
		public int MonSelBallEnable = 0;
        public int MonSelBallMatch = 0;
        public string strSelectedTab;
        public RichTextBox NotesBox = null;
        /// <summary>
        /// Limits at or below this length are treated as single-line fields, which have their
        /// newlines stripped.
        /// </summary>
        private const int MAX_ONE_LINE = 32;
        public bool NotesChanged = false;
        /// <summary>
        /// Counts AdjustGui calls since the last edit; TextChanged sets it back to zero.
        /// </summary>
        public int  NotesHundMs = 0;
        public bool PageLock = false;
        public int BallVarSel = 0;
        public int EnableVar = 0;
        public string strVariable = "";
        public string strHelpSel = "";
        /// <summary>
        /// Zero means no limit has been loaded; it stays zero when the notes variable is not found,
        /// which turns off every length check.
        /// </summary>
        private int MaxBytes = 0;

        public PageNotes(ProductForm MyProduct, string MyVariable, string strTabFull)
        {
            ParentProduct = MyProduct;
            strVariable = MyVariable;
            strSelectedTab = strTabFull;
            Location = new Point(4, 22);
            Padding = new Padding(0);
            Size = new Size(680, 340);
            BorderStyle = BorderStyle.None;
            Dock = DockStyle.Fill;
			TitleSplit = new SplitContainer();
			Controls.Add(TitleSplit);
			TitleSplit.BorderStyle = BorderStyle.Fixed3D;
			TitleSplit.Dock = DockStyle.Fill;
			TitleSplit.Location = new Point(0, 61);
			TitleSplit.IsSplitterFixed = true;
			TitleSplit.Name = "TitleSplit";
			TitleSplit.Size = new Size(735, 298);
			TitleSplit.Orientation = Orientation.Horizontal;
			// Placeholder height until SetPageFont sizes the title strip from its font.
			TitleSplit.SplitterDistance = 10;
			TitleSplit.FixedPanel = FixedPanel.Panel1;
			TitleSplit.SplitterWidth = 1;
			TitleSplit.TabIndex = 5;
            // Page Status Strip in Panel1
            PageStatusStrip = new StatusStrip();
            PageStatusStrip.Dock = DockStyle.Fill;
            TitleSplit.Panel1.Controls.Add(PageStatusStrip);
            // ToolstripstatusLabel
            PageLabel = new ToolStripStatusLabel();
            PageStatusStrip.Items.AddRange(new ToolStripItem[] { this.PageLabel });
            PageLabel.Text = "";
            PageLabel.Spring = true;
            PageLabel.TextAlign = ContentAlignment.MiddleCenter;
            PageLabel.Font = ParentProduct.main_hub.TitleFont;
            // Rich Text Box
            NotesBox = new System.Windows.Forms.RichTextBox();
            NotesBox.Name = "NotesBox";
            NotesBox.Size = new System.Drawing.Size(1000, 30);
            TitleSplit.Panel2.Controls.Add(NotesBox);
            NotesBox.Dock = DockStyle.Fill;
            // Starting limit, replaced by the variable's own limit during setup in AdjustGui.
            NotesBox.MaxLength = 500;
            NotesBox.TextChanged += new System.EventHandler(this.NotesBox_TextChanged);
        }
        public void AdjustGui()
        {
            if (Visible)
            {
                // An empty title marks setup as not yet done, so this block runs again on every
                // call for as long as FindTabText returns an empty string.
                if (PageLabel.Text.Length == 0)
                {
                    PageLabel.Text = ParentProduct.FindTabText(strSelectedTab);

                   if (PageLock == true)
                    {
                        PageLabel.Text += "  (Read Only)";
                    }

                    string Hs = ParentProduct.GetHelpText(strHelpSel);
                    if (Hs.Length > 0)
                    {
                        PageLabel.ToolTipText = Hs;
                        PageStatusStrip.ShowItemToolTips = true;
                    }
                   
                   if (PageLock == true)
                    {
                        NotesBox.BackColor = System.Drawing.SystemColors.Control;
                        NotesBox.ReadOnly = true;
                    }

                    if (MaxBytes == 0)
                    {
                        MaxBytes = GetMaxBytes();
                        if (MaxBytes > 0)
                        {
                            // One above the limit lets the box accept one extra character, so
                            // CheckMaxText can trim it and show the message; with MaxBytes 20, the
                            // 21st character is typed, then cut back to 20.
                            NotesBox.MaxLength = MaxBytes + 1;
                            // The test is strict, so a limit of exactly 32 still strips newlines
                            // but keeps the box filling the panel.
                            if (MaxBytes < MAX_ONE_LINE)
                            {
                                NotesBox.Dock = DockStyle.Top;

                            }
                        }
                    }
                }
			    BallDetect();

                if (NotesChanged)
                {
                    // Commits on the 41st call with no edit in between, since each keystroke
                    // resets the counter; unchanged text is never written.
                    if ((NotesHundMs += 1) > 40)
                    {
                        NotesChanged = false;
                        if (!CompareGuiToNotesVar())
                        {
                            CopyGuiToNotesVar();
                        }
                    }
                }
            }
        }
		/// <summary>
		/// Turns the title green only when the product is connected and the selected monitor value
		/// equals a non-empty data match. A BallVarSel of 3 looks up "B3"; zero or a missing ball
		/// variable leaves the label in the control colour.
		/// </summary>
		void BallDetect()
		{
			BallVar MyBvar;
			MonitorVar MyMvar;
			string MonSel = "";
			string DataMatch = "";
			string CheckValue = "";

			if (BallVarSel > 0)
			{
				MyBvar = ParentProduct.FindBallVar("B" + BallVarSel.ToString());
				if (MyBvar != null)
				{
					MonSel    = MyBvar.GetMonitorSel();
					DataMatch = MyBvar.GetDataMatch();
				}
				MyMvar = ParentProduct.FindMonitorVar(MonSel);
				if (MyMvar != null)
				{
					CheckValue = MyMvar.get_display_value();
				}
			}
            try
            {
                if (ParentProduct.ProductConnected && DataMatch.Length > 0 && CheckValue == DataMatch)
                {
                    PageLabel.BackColor = Color.LightGreen;
                }
                else
                {
                    PageLabel.BackColor = System.Drawing.SystemColors.Control;
                }
            }
            catch { }
		}
        void NotesBox_TextChanged(object sender, EventArgs e)
        {
            // Restarting the count delays the write-back until typing pauses.
            NotesHundMs = 0;
            NotesChanged = true;
            SetFontColor();
            CheckMaxText();
        }
        void CheckMaxText()
        {
            // Singe Line
            if (MaxBytes > 0 && MaxBytes <= MAX_ONE_LINE && NotesBox.Text.Contains("\n"))
            {
                string[] words = NotesBox.Text.Split('\n');
                NotesBox.Text = "";
                foreach (string word in words)
                {
                    NotesBox.Text += word;
                }
            }
            // Length
            if (MaxBytes > 0 && NotesBox.Text.Length > MaxBytes)
            {
                // Keeps the first MaxBytes characters and puts the caret at the end of the text.
                NotesBox.Text = NotesBox.Text.Substring(0, MaxBytes);
                NotesBox.Select(NotesBox.Text.Length, 0);
                ParentProduct.ShowTimedMessage("Exceeded maximum text length of " + MaxBytes.ToString() + " characters", 20);
            }
        }
        int GetMaxBytes()
        {
            NotesVar MyVar = ParentProduct.FindNotesVar(strVariable);

            if (MyVar != null)
            {
                return MyVar.MaxBytes;
            }
            return 0;
        }
        /// <summary>
        /// Red marks text that differs from the stored variable, and also text with no variable
        /// behind it.
        /// </summary>
        public void SetFontColor()
        {
            Color MyColor = Color.Black;

            if (!CompareGuiToNotesVar())
            {
                MyColor = Color.Red;
            }
            NotesBox.ForeColor = MyColor;
        }
        /// <summary>
        /// The TextChanged raised here marks the page changed, but the later comparison finds no
        /// difference, so nothing is written back.
        /// </summary>
        public void ShowGuiData()
        {
            NotesVar MyVar = ParentProduct.FindNotesVar(strVariable);
            if (MyVar != null)
            {
                NotesBox.Text = MyVar.get_display_value();
            }
        }
        /// <summary>
        /// When editing is disabled this does nothing, and since AdjustGui has already cleared
        /// NotesChanged, the text is not tried again until the next edit.
        /// </summary>
        public void CopyGuiToNotesVar()
        {
            if (ParentProduct.EditEnabled())
            {
                NotesVar MyVar = ParentProduct.FindNotesVar(strVariable);
                if (MyVar != null)
                {
                    MyVar.set_display_text(NotesBox.Text);
                    // Tell the product this variable changed
                    ParentProduct.DataChange(strVariable, 0, 0);
                }
            }
        }
        /// <summary>
        /// Returns false when the variable is missing, the same result as differing text.
        /// </summary>
        public bool CompareGuiToNotesVar()
        {
            bool Compare = false;
            NotesVar MyVar = ParentProduct.FindNotesVar(strVariable);
            if (MyVar != null)
            {
                Compare = MyVar.compare_display_text(NotesBox.Text);
            }
            return Compare;
        }
        public void SetPageFont(Font MyFont, Font TitleFont)
        {
            if (NotesBox != null)
            {
                NotesBox.Font = MyFont;
            }
            PageLabel.Font = TitleFont;
			// A title font 20 pixels high gives a 30-pixel strip, capped at the split container's
			// height.
			int TabHeight = (3 * TitleFont.Height) / 2;
			if (TabHeight > TitleSplit.Height)
			{
				TabHeight = TitleSplit.Height;
			}
			TitleSplit.SplitterDistance = TabHeight;
		}
    }
}
