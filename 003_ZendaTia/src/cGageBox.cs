/*
 * Draws a column of gauges inside one user control and lets the user adjust the gauge under the
 * mouse through a right-click menu. Gauges are cGageData entries kept in list order; each takes
 * slots of TotalDiameter/4 height (big dial 4, digital readout 2, lamp 1), and OnPaint walks the
 * list adding up the slots so each gauge is placed below the one before it. The big dial keeps its
 * bezel, colored arcs and tick marks in a cached bitmap that is rebuilt only when the control size
 * differs from last_size, so RedrawBmp and CheckDataChange zero last_size to force a rebuild
 * before they invalidate. The value text and the needle are drawn fresh on every paint. A right
 * click stores the mouse position, which GetSubSel later turns into a list index for the handlers
 * that change color, units or limits, or remove the gauge.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZendaTia
{
	public class cGageBox : System.Windows.Forms.UserControl
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Multiplies a degree angle before Math.Sin and Math.Cos, which take radians; the
        /// minor-tick loop writes the same literal inline.
        /// </summary>
        private const double DegRad = 0.017453278435601127;

		// display modes
		private const int GAGE_BIG = 1;
		/// <summary>
		/// The mode of the first gauge in the list decides how GetSubSel maps the mouse to a gauge;
		/// SlotsForType gives these modes 4, 2 and 1 slots.
		/// </summary>
		private const int GAGE_SM_2 = 2;
		private const int GAGE_SM_4 = 3;
		
		/// <summary>
		/// Owners used to save colors, remove gauges and share custom colors, and the source of the
		/// images drawn here (bezels, needle, lamps, logo).
		/// </summary>
		private PageGage ParentPage;
		private ProductForm ParentProduct;

		/// <summary>
		/// Gauges in display order from top to bottom; index 0 is the one the big-dial drawing
		/// routines read through FindGageData(0).
		/// </summary>
		private System.Collections.Generic.List<cGageData> SubGageDataList;
		/// <summary>
		/// Set from outside; on an odd value a gauge with nonzero BlinkOn draws its name in
		/// BlinkColor, and on an even value in white, so stepping the counter makes the name flash.
		/// </summary>
		public int HalfSecTimer;
		/// <summary>
		/// Drawing size in pixels for every layout; one slot is TotalDiameter/4 tall, which is 50
		/// at the default of 200.
		/// </summary>
		public int TotalDiameter = 200;
		/// <summary>
		/// Square dial area at the top left; DrawDialBezel and DrawDialTic set its size from
		/// TotalDiameter, and the arcs and needle read it.
		/// </summary>
		private Rectangle TotalRect = new Rectangle(0,0,200,200);

		/// <summary>
		/// Cached big-dial background holding the bezel, arcs and ticks; last_size holds the
		/// control size it was built for, and a zero size marks it as stale.
		/// </summary>
		private Bitmap bgimg;
		private Size last_size;

		//*************************************
		// Pop Up Menu
		//*************************************
		private System.Windows.Forms.ContextMenu PopUpMenu;
		private System.Windows.Forms.MenuItem ColorMenuItem;
		private System.Windows.Forms.MenuItem LangMenuItem;
		private System.Windows.Forms.MenuItem DefaultColorItem;
		private System.Windows.Forms.MenuItem CustomColorItem;
		private System.Windows.Forms.MenuItem RemoveGageItem;
		private System.Windows.Forms.MenuItem LimitsMenuItem;
		private System.Windows.Forms.MenuItem DefaultLimitsItem;
		private System.Windows.Forms.MenuItem CustomLimitsItem;
		/// <summary>
		/// Position of the last right click, kept so that handlers run later can find the gauge
		/// that was clicked.
		/// </summary>
		private int MouseX;
		private int MouseY;
		
		//*************************************
		// color effects
		//*************************************
		public Color BlinkColor;

		// Angles of Gauge
		private float startAngle = (float)-45;
		/// <summary>
		/// sweepAngle spans the dial from minimum to maximum in ToDialDeg and in the tick loops;
		/// startAngle is only the tick loops' base, where -45 (X from sine, Y from cosine) lands at
		/// the lower left.
		/// </summary>
		private float sweepAngle = (float)270;

		//*************************************
		// constructor
		//*************************************
		public cGageBox(PageGage MyParentPage, ProductForm MyParentProduct)
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// User painting, painting only in WM_PAINT, and double buffering make OnPaint draw
			// everything through an off-screen buffer, so the control does not flicker when the
			// needle moves.
			SetStyle(ControlStyles.UserPaint, true);
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			SetStyle(ControlStyles.DoubleBuffer, true);
			UpdateStyles(); //Done what style

			ParentPage = MyParentPage;
			ParentProduct = MyParentProduct;
			SubGageDataList = new System.Collections.Generic.List<cGageData>();
			BackColor = Color.Transparent;

			// A zero size differs from any real size, so the first paint builds the dial bitmap.
			last_size = new Size(0,0);

			BlinkColor = Color.FromArgb(255,150,150);
			//************************************
			// mouse press right pops up menu
			//************************************
			InitPopUpMenu();
		}

		/// <summary>
		/// Sets only scaling, name and default size; the popup menu is built separately in
		/// InitPopUpMenu.
		/// </summary>
		private void InitializeComponent()
		{
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Name = "GageControl";
			this.Size = new System.Drawing.Size(150, 175);
		}

		//*****************************************************
		// clean up any resources being used.
		//*****************************************************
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

		//***********************************************
		// POP UP MENU CONTROLS AND METHODS
		//***********************************************
		private void ChangeGageColor()
		{
			// Edits the color of the gauge under the last right click; when the click fell on an
			// empty slot, FindGageData returns null and nothing happens.
			cGageData GetGageData;
			int GageSelect = GetSubSel();

			GetGageData = FindGageData(GageSelect);

			if(GetGageData != null)
			{
				ColorDialog MyDialog = new ColorDialog();
				// Custom color swatches are shared through ParentProduct, so colors picked here
				// appear in later dialogs.
				MyDialog.CustomColors = ParentProduct.GetCustomColors();
				MyDialog.Color = GetGageData.DialColor;
				// Update the dial color if the user clicks OK 
				if (MyDialog.ShowDialog(this) == DialogResult.OK) 
				{
					ParentProduct.PutCustomColors(MyDialog.CustomColors);
					GetGageData.DialColor = MyDialog.Color;
					// The page saves its colors after the gauge's own DialColor has been updated.
					ParentPage.SaveGageColors();
				}
				MyDialog.Dispose();
			
				// The dial color is part of the cached bitmap, so the bitmap is rebuilt; this also
				// runs after Cancel.
				RedrawBmp();
			}

		}

		private void RemoveGage()
		{
			cGageData GetGageData;
			int GageSelect = GetSubSel();

			GetGageData = FindGageData(GageSelect);

			if(GetGageData != null)
			{
				// The page removes the gauge by its monitored variable name; this method does not
				// touch SubGageDataList itself.
				ParentPage.RemoveGage(GetGageData.strMonVariable);
			}

		}

		public void DefaultGageLimits()
		{
			cGageData MyGageData;
			int GageSelect = GetSubSel();

			MyGageData = FindGageData(GageSelect);

			if(MyGageData != null)
			{
				// Resets the limits inside cGageData; RedrawBmp is needed because the dial
				// background is cached.
				MyGageData.DefaultMinMax();
				RedrawBmp();
			}
		}
		
		public void ChangeGageLimits()
		{
			string strTemp;
			double dMin;
			double dMax;
			cGageData MyGageData;
			int GageSelect = GetSubSel();

			strTemp = "";
			dMin = 0;
			dMax = 0;


			MyGageData = FindGageData(GageSelect);

			if(MyGageData != null)
			{
				strTemp = MyGageData.GageName;
				dMin = MyGageData.MinMon;
				dMax = MyGageData.MaxMon;
			
				// Reuses the general value dialog, showing only the first and third text boxes,
				// filled with the current MinMon and MaxMon.
				DialogUserValue MyDialog = new DialogUserValue();
        
				MyDialog.Text = "Range Properties";
				MyDialog.labelTop.Text = strTemp;

				MyDialog.TextBox1.Visible = true;
				MyDialog.TextBox2.Visible = false;
				MyDialog.TextBox3.Visible = true;
				MyDialog.TextBox4.Visible = false;

				MyDialog.label1.Text = "Minimum";
				MyDialog.label3.Text = "Maximum";

				MyDialog.TextBox1.Text = dMin.ToString();
				MyDialog.TextBox3.Text = dMax.ToString();
	
				MyDialog.button1.Text = "&OK";
				MyDialog.Button1Key = 'E';
				MyDialog.button2.Text = "&CANCEL";
				MyDialog.Button2Key = 'C';

				// Save the new limits if the user clicks OK 
				if (MyDialog.ShowDialog() == DialogResult.OK) 
				{
					dMin = 0;
					dMax = 0;
					// When the text is not a number, TryParse writes 0 to its out value, so a bad
					// entry saves 0 as that limit; ToDialDeg copes with Min equal to Max by using
					// a range of 1.
					Double.TryParse(MyDialog.TextBox1.Text, out dMin );
					Double.TryParse(MyDialog.TextBox3.Text, out dMax );

					MyGageData.SaveUserMinMax(dMin,dMax);
				}
				MyDialog.Dispose();
				// Runs on Cancel as well, forcing a background rebuild either way.
				RedrawBmp();
			}
		}

		//******************************************************
		private void ChangeGageUnits(int LangSel)
		{
			cGageData MyGageData;
			int GageSelect = GetSubSel();

			MyGageData = FindGageData(GageSelect);

			if(MyGageData != null)
			{
				// The units label is drawn into the cached background, so switching the language
				// needs a rebuild.
				MyGageData.set_gage_language(LangSel);
				RedrawBmp();
			}
		}
		
		//*****************************************************
		// gauge under the mouse
		//*****************************************************
		private int GetSubSel()
		{
			// Returns a list index for the stored MouseY: with four lamps each quarter of Height
			// is one gauge (Height 200, MouseY 120 gives 120/50 = 2), with two readouts the lower
			// half is index 1, and a big dial or an empty box gives 0.
			int GageSelect = 0;
			int SubHalf = Height/4;


			switch(this.GetDisplayMode())
			{

				case GAGE_SM_4:

					// Guards the division when the control is under 4 pixels tall.
					if(SubHalf == 0)
					{
						SubHalf++;
					}


					GageSelect = MouseY / SubHalf;
					// Clamps the result to 0..3 in case the stored position lies outside the
					// control.
					if(GageSelect < 0)
					{
						GageSelect = 0;
					}
					if(GageSelect > 3)
					{
						GageSelect = 3;
					}
					break;


				case GAGE_SM_2:

					if(MouseY > (Height / 2))
					{
						GageSelect = 1;
					}
					break;


				case GAGE_BIG:

					break;
			}
			return GageSelect;


		}




		//******************************************************
		// redraw bitmap
		//******************************************************
		public void RedrawBmp()
		{
			// No real size equals 0 by 0, so the next OnPaint rebuilds bgimg; Invalidate(true)
			// also repaints child controls.
			last_size.Width = 0;
			last_size.Height = 0;
			Invalidate(true);
		}


		//******************************************************
		// redraw when data changed
		//******************************************************
		public void CheckDataChange()
		{
			double DataValue;
			// Polls every gauge and repaints only when something has changed, so callers can
			// invoke it often without extra painting.
			bool flagForceRedraw = false;

			// for each subgage
			foreach(cGageData GageData in SubGageDataList)
			{

					DataValue = GageData.get_monitor_dbl();
					// OldMonValue holds the value last seen here; a changed value needs only a
					// plain repaint, because the needle and value text are drawn fresh on each
					// paint.
					if(GageData.OldMonValue != DataValue)
					{
						GageData.OldMonValue = DataValue;
						flagForceRedraw = true;
					}

					// When LoadArcValues returns true the arcs may have moved, and they sit in the
					// cached background, so the bitmap must be rebuilt as well.
					if(GageData.LoadArcValues() == true)
					{
						last_size.Width = 0;
						last_size.Height = 0;
						flagForceRedraw = true;
					}

			}


			if(flagForceRedraw)
			{
				Invalidate(true);
			}
		}

		
		//******************************************************
		// Erase sub gages
		//******************************************************
		public void EmptyBox()
		{
			// Clears the gauges without repainting; the caller has to invalidate or add new
			// gauges.
			SubGageDataList.Clear();
		}

		//******************************************************
		//
		//******************************************************
		public int GetGageCount()
		{
			return(SubGageDataList.Count);
		}

		//******************************************************
		//
		//******************************************************
		public int GetSlotCount()
		{
			// Adds up the slots all gauges take; for example one digital readout and two lamps
			// give 2 + 1 + 1 = 4, a full column of TotalDiameter height.
			int count = 0;
			
			foreach(cGageData GageData in SubGageDataList)
			{
				count += SlotsForType(GageData.GetDisplayMode());
			}
			return(count);
		}
		//******************************************************
		//
		//******************************************************
		public int SlotsForType(int Mode)
		{
			// An unknown mode takes 0 slots.
			int count = 0;

			if(Mode == GAGE_BIG)
			{
				count = 4;
			}
			if(Mode == GAGE_SM_2)
			{
				count = 2;
			}
			if(Mode == GAGE_SM_4)
			{
				count = 1;
			}
			return(count);
		}
		
		//******************************************************
		//
		//******************************************************
		public void AddGage(cGageData MyGageData)
		{
			// Appends the gauge below the existing ones; no check is made against the slot total,
			// and no repaint is requested.
			SubGageDataList.Add(MyGageData);
		}

		//******************************************************
		//
		//******************************************************
		public int GetDisplayMode()
		{
			// The box takes its mode from its first gauge, and an empty box gives 0, which
			// GetSubSel treats like a big dial.
			int Mode = 0;
			if(SubGageDataList.Count > 0)
			{
				Mode = SubGageDataList[0].GetDisplayMode();
			}
			return(Mode);
		}

		//******************************************************
		// monitor value of the selected gauge
		//******************************************************
		public double GetMonValue(int GageSelect)
		{
			// Returns 0 when the index has no gauge, which cannot be told apart from a real
			// reading of 0.
			double rtn = 0;
			
			cGageData MyGageData = FindGageData(GageSelect);

			if(MyGageData != null)
			{
					rtn = MyGageData.get_monitor_dbl();
			}

			return(rtn);
		}


		//******************************************************
		// Draw each style
		//******************************************************
		protected override void OnPaint(PaintEventArgs e)
		{
			// Slot counts the slots used by gauges already drawn, so each gauge starts
			// TotalDiameter/4 times that many pixels down.
			int Slot;
			cGageData MyGageData;
			Graphics g;
			Slot = 0;

			base.OnPaint(e);

			//********************************************************
			// drawing a full size gage requires 4 slots
			//********************************************************
			foreach(cGageData GageData in SubGageDataList)
			{

				switch(GageData.GetDisplayMode())
				{
					case GAGE_BIG:
					
						//********************************
						// create background bitmap
						//********************************
						if(Size != last_size)
						{
							// Any exception while building the background is caught here, and
							// painting goes on with whatever bgimg then holds.
							try
							{
								// The old bitmap is disposed only after the new one exists, so
								// bgimg does not end up pointing at a disposed image.
								Bitmap OldImg = bgimg;
								bgimg = new Bitmap(Width,Height,e.Graphics);
								if (OldImg != null)
									OldImg.Dispose();
                              
								g = Graphics.FromImage(bgimg);

								// Order matters: the bezel and dial face come first, then the arcs
								// over the face, then the ticks and numbers on top.
								DrawDialBezel(g);
							

								//********************************
								// draw arcs 
								//********************************
								MyGageData = FindGageData(0);

								if(MyGageData != null)
								{
							
									// The wide green band (SelBack 1) goes down first and the
									// narrow red band over it, so the red one stays visible.
									DrawColorArc(	g,MyGageData.ArcValueBA,GageData.ArcValueBB,1);
									DrawColorArc(	g,MyGageData.ArcValueFA,GageData.ArcValueFB,0);

								
								
									//********************************
									// draw tic marks
									//********************************
									DrawDialTic(g);
								}
								g.Dispose();
							}
							catch
							{
							}

						}

						//********************************
						// draw background
						//********************************
						e.Graphics.DrawImage(bgimg,0,0);
						
						//********************************
						// draw actual value
						//********************************
						DrawGaugeValue(e);
						
						//********************************
						// needle
						//********************************
						DrawPhotoNeedle(e);

						// Recording the size marks the background as current for the next paint.
						last_size = Size;

						// A big dial uses four slots.
						Slot +=4;

						break;

					case GAGE_SM_2:

						// A digital readout takes two slots and a lamp one, each offset by the
						// slots used above it.
						DrawDigital(e, GageData ,Slot);

						Slot +=2;
					break;

					case GAGE_SM_4:
						DrawOnOff(e,GageData, Slot);

						Slot ++;
					break;
				}

			}

		}

		//******************************************************
		// show a digital gauge
		//******************************************************
		private void DrawDigital(PaintEventArgs e, cGageData MyGageData, int SlotsUsed)
		{
			if(MyGageData == null)
			{
				return;
			}

			SizeF largestringsize;
			Font SizableSmallFont;
			Font SizableUnitFont;
			Brush smallBRUSH;

			Color WriteColor;

			// background
			Color BackColour;
			Brush BackBrush;

			// size 
			int SizableSmallSize = TotalDiameter / 16 - 2;
			// At the default diameter of 200 the units font is 200/16 - 2 = 10 and the value font
			// is 200/9 - 2 = 20, in the control font's unit.
			int SizableUnitSize = TotalDiameter / 9 - 2;

			// When TotalDiameter is under 48 the small font size would be below 1, so nothing is
			// drawn.
			if(SizableSmallSize < 1)
			{
				return;
			}

			SizableSmallFont = new Font(Font.FontFamily,(float)SizableSmallSize,Font.Style,Font.Unit);
			SizableUnitFont = new Font(Font.FontFamily,(float)SizableUnitSize,Font.Style,Font.Unit);

			BackColour = MyGageData.DialColor;
			BackBrush = new SolidBrush(BackColour);


			//*************************************
			// bezel image
			//*************************************
 
			// margins aroung edges
			int MarginLeftRight = Width / 32;
			// The margins scale with the control's own Width and Height, while the rectangle
			// itself scales with TotalDiameter.
			int MarginUpDown = Height/32;

			// calc offset for each slot that is used
			int SlotOffsetVert = SlotsUsed * TotalDiameter / 4;

			// Two slots tall: at diameter 200 with 4 slots used above, the readout starts at y =
			// 4*200/4 = 200 plus the margin and is 100 minus two margins high.
			Rectangle BigRect = new Rectangle(	MarginLeftRight,
												SlotOffsetVert + MarginUpDown,
												TotalDiameter - 2 * MarginLeftRight,
												(TotalDiameter / 2) - 2 * MarginUpDown);

			Rectangle BackRect = BigRect;


			// The dial color fills a rectangle 4 pixels inside BigRect, and the bezel image is
			// then drawn over it.
			BackRect.Inflate(-4,-4);
			e.Graphics.FillRectangle(BackBrush,BackRect);

			e.Graphics.DrawImage(ParentProduct.main_hub.SqBezelImage,BigRect,0,0,500,249,GraphicsUnit.Pixel);

			string strValue = MyGageData.get_gage_value();
			string strUnit = MyGageData.get_display_units();

			SizeF strsize1 = e.Graphics.MeasureString(strValue,SizableUnitFont);
			SizeF strsize2 = e.Graphics.MeasureString(strUnit,SizableSmallFont);


			// center height
			int ridx = BigRect.Left + BigRect.Width/2;
			int vmid = BigRect.Top + BigRect.Height/2;




			PointF StringPoint;

			StringPoint = new PointF();

			// Right-aligned text: the units end two margins in from the right edge and the value
			// is placed to their left, so a longer value grows leftward.
			StringPoint.X = BigRect.Right - 2 * MarginLeftRight;

			WriteColor = Color.White;

			smallBRUSH = new SolidBrush(WriteColor);

			if (strsize2.Width > 0)
			{
				StringPoint.X -= (int)strsize2.Width;
				// The units sit just above the vertical middle and the value one margin lower,
				// both raised by 3 pixels.
				StringPoint.Y = vmid - (int) strsize2.Height - 3;
				e.Graphics.DrawString(strUnit,SizableSmallFont,smallBRUSH,StringPoint);
			}
			if(strsize1.Width > 0)
			{
				StringPoint.X -= (int)strsize1.Width;
				StringPoint.Y = vmid - (int)strsize1.Height + MarginUpDown - 3;
				e.Graphics.DrawString(strValue,SizableUnitFont,smallBRUSH,StringPoint);
			}

			// string below numeric
			string strGageName = MyGageData.GageName;
			largestringsize = e.Graphics.MeasureString(strGageName,SizableSmallFont);

			// The blink color is used only on odd HalfSecTimer ticks and only when BlinkOn is
			// nonzero; the value and units stay white.
			if(HalfSecTimer % 2 == 0)
			{
				WriteColor = Color.White;
			}			
			else
			{
				WriteColor = BlinkColor;
			
			}
						
			if(MyGageData.BlinkOn == 0)
			{
				WriteColor = Color.White;
			}

			smallBRUSH = new SolidBrush(WriteColor);
			if(largestringsize.Width > 0)
			{
				StringPoint.Y = vmid + MarginUpDown + 3;
				// The name is centered horizontally below the middle of the readout.
				StringPoint.X = (ridx - (int)(largestringsize.Width/2));
				e.Graphics.DrawString(strGageName,SizableSmallFont,smallBRUSH,StringPoint);
			}

			smallBRUSH.Dispose();
			
			BackBrush.Dispose();
			
			SizableUnitFont.Dispose();
			SizableSmallFont.Dispose();

		}

		//******************************************************
		// show an on/off lamp
		//******************************************************
		private void DrawOnOff(PaintEventArgs e, cGageData MyGageData,int SlotsUsed)
		{
			if(MyGageData == null)
			{
				return;
			}
        
			double Value = 0d;
			
			// Any value above 0 counts as on; 0 and negative values show the off lamp.
			Value = MyGageData.get_monitor_dbl();

			SizeF strsize = new SizeF();

			// The text size is TotalDiameter/20, 10 at the default; nothing is drawn when
			// TotalDiameter is under 20.
			int TextSize = TotalDiameter / 20;

			if(TextSize < 1)
			{
				return;
			}


			//font
			Font SizableUnitFont = new Font(Font.FontFamily,(float)TextSize,Font.Style,Font.Unit);
			Color WriteColor;

			// Black text on the lit lamp, white text on the dark one.
			if(Value > 0)
			{
				WriteColor = Color.Black;
			}
			else
			{
				WriteColor = Color.White;
			}

			//font
			Brush UnitBrush = new SolidBrush(WriteColor);



			//*************************************
			// bezel image
			//*************************************
			Image OnOffImage = ParentProduct.main_hub.LedOffImage;

			if(Value > 0)
			{
				OnOffImage = ParentProduct.main_hub.LedOnImage;
			}

			// The side margin is wider here (Width/16) than on the digital readout.
			int MarginLeftRight = Width / 16;
			int MarginUpDown = Height/32;

			// calc offset for each slot that is used
			int SlotOffset = SlotsUsed * TotalDiameter / 4;

			// One slot tall: TotalDiameter/4 minus the two vertical margins, starting SlotsUsed
			// slots down.
			Rectangle BigRect = new Rectangle(
				MarginLeftRight,
				SlotOffset + MarginUpDown,
				TotalDiameter - 2 * MarginLeftRight,
				TotalDiameter / 4 - 2 * MarginUpDown);

			
			e.Graphics.DrawImage(OnOffImage,BigRect,0,0,846,182,GraphicsUnit.Pixel);

			// center width
			int ridx = TotalDiameter /2;
			// center height
			int vmid = SlotOffset + TotalDiameter / 8;

			// string LED name
                               
			string strGageName = MyGageData.GageName;

			// The name also carries ON or OFF, so the state can be read without relying on the
			// lamp color.
			if(Value > 0)
			{
				strGageName += " ON";
			}
			else
			{
				strGageName += " OFF";
			}

			strsize = e.Graphics.MeasureString(strGageName,SizableUnitFont);
			if(strsize.Width > 0)
			{
				int strLeft = ridx - (int)(strsize.Width/2);
				// The text is centered on the slot middle (SlotOffset + TotalDiameter/8) and
				// lifted a little by using 0.6 of its height instead of half.
				int strTop = vmid - (int)(0.6 * strsize.Height);

				e.Graphics.DrawString(strGageName,SizableUnitFont,UnitBrush,strLeft,strTop);
			}

			SizableUnitFont.Dispose();
		}



		//******************************************************
		// draw the bezel
		//******************************************************
		private void DrawDialBezel(Graphics g)
		{
			cGageData GageData;
			Brush StandardBrush;

			// Uses the first gauge's dial color; with no gauges nothing is drawn.
			GageData = FindGageData(0);

			if(GageData != null)
			{
				StandardBrush = new SolidBrush(GageData.DialColor);

				// Sizes TotalRect to the current diameter; DrawColorArc and DrawPhotoNeedle read
				// the rectangle afterwards.
				TotalRect.Width = TotalDiameter;
				TotalRect.Height = TotalDiameter;

				g.DrawImage(ParentProduct.main_hub.BezelImage,TotalRect,0,0,1069,1069,GraphicsUnit.Pixel);

				Rectangle BackRect = TotalRect;
				// The dial face is inset by TotalDiameter/11 on every side, 18 pixels at 200,
				// which leaves the bezel ring visible.
				BackRect.Inflate(-TotalDiameter/11,-TotalDiameter/11);
				g.FillEllipse(StandardBrush,BackRect);

				StandardBrush.Dispose();
         

			}

		}
		//******************************************************
		// draw the tic marks and numbers
		//******************************************************
		private void DrawDialTic(Graphics g)
		{
			cGageData GageData;



			GageData = FindGageData(0);

			if(GageData != null)
			{
				// LoadLangData is called before the units label and the tick settings are read.
				GageData.LoadLangData();

				SizeF strsize;

				strsize = new SizeF();
				int lefttx;
				int toptx;
				//*****************************************
				//
				//*****************************************
				int TextSize = TotalDiameter / 20;

				// Nothing is drawn when TotalDiameter is under 20, where the font size would be 0.
				if(TextSize < 1)
				{
					return;
				}

				Font SizableFont = new Font(Font.FontFamily,(float)TextSize,Font.Style,Font.Unit);
				// Integer division sets the pen widths: 200/50 = 4 for major ticks and 200/100 = 2
				// for minor ones.
				Pen TicPen = new Pen(Color.White,(float)(TotalDiameter/50));
				Pen TicMinPen = new Pen(Color.White,(float)(TotalDiameter/100));

				Brush StandardBrush = new SolidBrush(GageData.DialColor);
				Brush FontBrush = new SolidBrush(Color.White);

				string UnitString = GageData.get_display_units();

				TotalRect.Width = TotalDiameter;
				TotalRect.Height = TotalDiameter;

				Rectangle BackRect = TotalRect;
				BackRect.Inflate(-TotalDiameter/11,-TotalDiameter/11);

				Rectangle ArcSize = BackRect;
				ArcSize.Inflate(-(TotalDiameter/50),-(TotalDiameter/50));

				// At 200 the face rectangle is 164 wide; ticks start on a circle of radius (164 -
				// 8)/2 = 78, and the numbers sit on radius (164 - 40)/2 = 62.
				double CenterRadius = ArcSize.Height/2;

				ArcSize = BackRect;
				ArcSize.Inflate(-(TotalDiameter/10),-(TotalDiameter/10));

				double NumberRadius = ArcSize.Height/2;
				//*****************************************
				//  tic marks
				//*****************************************
				int TicTotalSteps = GageData.TicTotalSteps;

				// A step count of 0 would divide by zero, so it is treated as 1.
				if(TicTotalSteps == 0)
				{
					TicTotalSteps++;
				}

				// Degrees between major ticks, for example 270/10 = 27 for ten steps.
				double StepAngle = ((double)this.sweepAngle/TicTotalSteps);
				
				
				//*****************************************
				//  Unit String
				//*****************************************
				int ridx2 = TotalDiameter/2;
				int vmid2 = ridx2;

				// The units label goes below the two-line name block that DrawGaugeValue draws,
				// using the same 0.6 and 0.8 height offsets, and then two more text heights lower.
				strsize = g.MeasureString(GageData.GageName ,SizableFont);
				toptx = vmid2 + (int)(strsize.Height*(0.6));
				toptx += (int)(strsize.Height*(0.8));


				strsize = g.MeasureString(UnitString,SizableFont);
				lefttx = ridx2 - (int)(strsize.Width/2);
				// move down for unit string
				toptx += (int)strsize.Height*2;
				g.DrawString(UnitString,SizableFont,FontBrush,lefttx,toptx);
				//*****************************************
				//  minor ticks
				//*****************************************
				double DegreeAngle;
				double Sine;
				double Cosine;
				int X1;
				int Y1;
				int X2;
				int Y2;
				double counter;
				string strDisplay;

				// Minor ticks are 3% of the number circle's height, 124*3/100 = 3 pixels at 200;
				// the major ticks below use 6%.
				int TicLength = ArcSize.Height*3/100;


				int TicMinors = GageData.TicMinors;

				if(TicMinors > 0)
				{
					// Each major step holds TicMinors+1 intervals; for example 10 steps with 4
					// minors give 51 ticks 5.4 degrees apart, with the first and last on major
					// positions.
					for(counter = 0 ; counter <= (TicMinors+1) * TicTotalSteps; counter++)
					{
						// Angles run downward from startAngle; with X from sine and Y from cosine
						// in screen coordinates, this moves clockwise from the lower left, past
						// the top, to the lower right at -315.
						DegreeAngle = ((double)startAngle - ((counter * StepAngle)/ (TicMinors +1) ));
						Sine = System.Math.Sin( DegreeAngle * 0.017453278435601127);
						Cosine = System.Math.Cos( DegreeAngle * 0.017453278435601127);


						// Each tick runs from the outer circle inward by TicLength.
						X1 = (int)(ridx2 + CenterRadius * Sine);
						Y1 = (int)(vmid2 + CenterRadius * Cosine);
							
						X2 = (int)(ridx2 + (CenterRadius - TicLength) * Sine);
						Y2 = (int)(vmid2 + (CenterRadius - TicLength) * Cosine);
					
						g.DrawLine(TicMinPen,X1,Y1,X2,Y2);
					
					}

				} //Tic Minors

				TicLength = ArcSize.Height*6/100;

				//*****************************************
				//  major ticks
				//*****************************************
				for(counter = 0 ; counter <= TicTotalSteps; counter++)
				{
						
					DegreeAngle = (double)startAngle - ((double)counter * StepAngle);
					Sine = System.Math.Sin( DegreeAngle * DegRad);
					Cosine = System.Math.Cos( DegreeAngle * DegRad);

					X1 = (int)(ridx2 + NumberRadius * Sine);
					Y1 = (int)(vmid2 + NumberRadius * Cosine);

					// The label value is TicStart plus counter times TicStepSize, shown with
					// TicDecPlaces decimals; start 0, step 20 and 2 decimals give 0.00, 20.00 and
					// so on.
					double TickValue = (counter * GageData.TicStepSize + GageData.TicStart);

					strDisplay = TickValue.ToString(GetDecPtFmt(GageData.TicDecPlaces));

					strsize = g.MeasureString(strDisplay,SizableFont);

					// Each label is centered on its point on the number circle.
					lefttx = X1 - (int)(strsize.Width/2);
					toptx = Y1 - (int)(strsize.Height/2);

					g.DrawString(strDisplay,SizableFont,FontBrush,lefttx,toptx);
					//****************************************************
					X1 = (int)(ridx2 + CenterRadius * Sine);
					Y1 = (int)(vmid2 + CenterRadius * Cosine);
					X2 = (int)(ridx2 + (CenterRadius - TicLength) * Sine);
					Y2 = (int)(vmid2 + (CenterRadius - TicLength) * Cosine);

					g.DrawLine(TicPen,X1,Y1,X2,Y2);
				
				}//for loop Tic Majors

				int LogoSize = TotalDiameter;
				// The logo sits above the center: at 200 it is a 50 by 25 rectangle at (76, 60).
				Rectangle LogoRect = new Rectangle(
					(int)(0.38f*(float)LogoSize),
					(int)(0.30f*(float)LogoSize),
					LogoSize/4,
					LogoSize/8);

				g.DrawImage(ParentProduct.main_hub.LogoImage,LogoRect,0,0,190,100,GraphicsUnit.Pixel);

				TicPen.Dispose();
				TicMinPen.Dispose();
				StandardBrush.Dispose();
				FontBrush.Dispose();
				SizableFont.Dispose();

			}//if(GageData != null)


		}

		//******************************************************
		//
		//******************************************************
		private string GetDecPtFmt(int DecPlaces)
		{
			// Builds a standard fixed-point format string, for example "F2", which shows 1.5 as
			// 1.50.
			return("F" + DecPlaces.ToString());
		}
		//******************************************************
		// draw current in center
		//******************************************************
		private void DrawGaugeValue(PaintEventArgs e)
		{
			cGageData GageData;
			
			// Draws the first gauge's name and value around the dial center; the needle is drawn
			// after this.
			GageData = FindGageData(0);
			if(GageData != null)
			{
				string strValue;
				SizeF bigstringsize;

				int TextSize = TotalDiameter / 20;

				if(TextSize < 1)
				{
					return;
				}

				int ridx = TotalDiameter /2;
				int vmid;
				int lefttx;
				int toptx;
				//font
				Font SizableUnitFont = new Font(Font.FontFamily,(float)TextSize,Font.Style,Font.Unit);


				vmid = ridx;

				Color WriteColor;

				// Same blink rule as the digital readout: BlinkColor on odd ticks, and only when
				// BlinkOn is nonzero.
				if((HalfSecTimer % 2) == 0)
				{
					WriteColor = Color.White;
				}			
				else
				{
					WriteColor = BlinkColor;
			
				}
				
				if(GageData.BlinkOn == 0)
				{
					WriteColor = Color.White;
				}
						
				Brush BlinkBrush = new SolidBrush(WriteColor);

				// string below numeric
				strValue = GageData.get_gage_value();

				int breaknum;
				string strLine1;
				string strLine2;

				bigstringsize = e.Graphics.MeasureString(GageData.GageName, SizableUnitFont);
			    // The first line of the name starts 0.6 of a text height below the dial center.
			    toptx = vmid + (int)(0.6 * bigstringsize.Height);

				// Splits the name at the space nearest its middle; with no usable space breaknum
				// is 0, and the whole name is drawn as the second line only.
				breaknum = CenterBlank(GageData.GageName);

				if(breaknum > 0)
				{
					strLine1 = GageData.GageName.Substring(0,breaknum);
					bigstringsize = e.Graphics.MeasureString(strLine1, SizableUnitFont);
					lefttx = ridx - (int)(bigstringsize.Width/2);
					e.Graphics.DrawString(strLine1,SizableUnitFont,BlinkBrush,lefttx,toptx);
				}
				
				// Steps past the space itself so the second line does not start with it.
				if(breaknum > 0)
				{
					breaknum++;
				}
					// For "Oil Temp Front" the break is 8, which gives "Oil Temp" and then
					// "Front".
					strLine2 = GageData.GageName.Substring(breaknum);
        				 
					bigstringsize = e.Graphics.MeasureString(strLine2, SizableUnitFont);
					lefttx = ridx - (int)(bigstringsize.Width/2);
                 
					toptx += (int)(0.8 * bigstringsize.Height);
       
					e.Graphics.DrawString(strLine2,SizableUnitFont,BlinkBrush,lefttx,toptx);


				bigstringsize = e.Graphics.MeasureString(strValue ,SizableUnitFont);
       			lefttx = ridx - (int)(bigstringsize.Width/2);
				// The value goes one text height below the second name line and is drawn in white.
				toptx += (int)bigstringsize.Height;

				BlinkBrush = new SolidBrush(Color.White);
				e.Graphics.DrawString(strValue,SizableUnitFont,BlinkBrush,lefttx,toptx);
				
				BlinkBrush.Dispose();

            
			}
		}


		//******************************************************
		// draw arcs
		//******************************************************
		private void DrawColorArc(Graphics g,double ValueA, double ValueB, int SelBack)
		{

			int dia = TotalDiameter;
			int ArcOffset;
			int PenSize;

			Color ArcColor;

			//****************************************
			// size of arc
			//****************************************
			if (SelBack > 0)
			{
				// SelBack above 0 selects the wide green band, otherwise the narrow red one; both
				// sit 40/200 of the diameter inside TotalRect.
				ArcColor = Color.Green;
				ArcOffset = 40;
				PenSize = 35;

			}
			else
			{
				ArcColor = Color.Red;
				ArcOffset = 40;
				PenSize = 16;//Height of arc lines
			}

			// The width scales with the diameter, 35 or 16 pixels at 200.
			Pen arcPen = new Pen(ArcColor,dia * PenSize / 200);


			// ToDialDeg measures from straight up, while DrawArc measures clockwise from 3
			// o'clock, so 90 is subtracted; the minimum of -135 becomes -225, the lower left.
			float StartDegree = ToDialDeg(ValueA) - 90;
			float EndDegree = (ToDialDeg(ValueB) - 90);
			float SweepDegree = EndDegree - StartDegree;

			// When ValueB maps before ValueA, the ends are swapped so DrawArc gets a sweep of zero
			// or more.
			if(SweepDegree < 0)
			{
				SweepDegree = -SweepDegree;

				StartDegree = EndDegree;
			}


			Rectangle RecDialArc = TotalRect;
			// At 200 the arc rectangle is inset 40 pixels on each side, a circle 120 pixels
			// across.
			int DialArc = -(dia * ArcOffset / 200);
			RecDialArc.Inflate(DialArc,DialArc);

			g.DrawArc(arcPen,RecDialArc,StartDegree, SweepDegree);
			

			arcPen.Dispose();
		}
		
		
		//******************************************************
		// draw photo-realistic needle
		//******************************************************
		private void DrawPhotoNeedle(PaintEventArgs e)
		{
			cGageData GageData;

			GageData = FindGageData(0);

			if(GageData != null)
			{


				float DegAngle;
			
				// The displayed value is turned into an angle, already clamped to the limits by
				// ToDialDeg.
				DegAngle = ToDialDeg(GageData.get_gage_dbl());
            	int Xc = TotalRect.Left + TotalDiameter/2;
				int Yc = TotalRect.Top + TotalDiameter/2;


				PointF RotateCenter = new PointF((float)Xc,(float)Yc);

				int NeedleWidth = TotalDiameter;

				int NeedleX = (int)(0.06548176f * TotalDiameter);
				int NeedleY = (int)(0.07325322f * TotalDiameter);

				// The needle image is placed upright over the dial center and then rotated about
				// that center.
				Rectangle NeedRect = new Rectangle(Xc - NeedleX,NeedleY,NeedleWidth/8,NeedleWidth/2);
				System.Drawing.Drawing2D.Matrix mtxAffine = new System.Drawing.Drawing2D.Matrix();

				// RotateAt turns clockwise on screen for positive angles, which matches -135 at
				// the minimum and +135 at the maximum.
				mtxAffine.RotateAt(DegAngle,RotateCenter,System.Drawing.Drawing2D.MatrixOrder.Append);
				
				// The rotation stays set on e.Graphics after this call, so the needle comes last
				// in the big-dial branch.
				e.Graphics.Transform = mtxAffine;

				e.Graphics.DrawImage(ParentProduct.main_hub.NeedleImage,NeedRect,0,0,140,509,GraphicsUnit.Pixel);
			}
		}

		//******************************************************
		// Apply Formula and convert to float
		//******************************************************
		private float ToDialDeg(double Value)
		{
			float DialAngle =(float)0;
			cGageData GageData;

			GageData = FindGageData(0);

			if(GageData != null)
			{
				double Max;
				double Min;
				double Range;

				Max = GageData.MaxMon;
				Min = GageData.MinMon;

				// Values outside MinMon..MaxMon are pinned to the nearest end, so the needle stops
				// at either end of the scale.
				if(Value > Max)
				{
					Value = Max;
				}

				if(Value < Min)
				{
					Value = Min;
				}



				Range = Max - Min;

				// A zero range would divide by zero; a range of 1 puts the clamped value at the
				// minimum angle.
				if(Range == 0)
				{
					Range = 1;
				}


				// Maps the range onto 270 degrees centered on straight up: with Min 0 and Max 100,
				// Value 50 gives 270*0.5 - 135 = 0, 0 gives -135 and 100 gives 135. With no gauges
				// the result is 0.
				DialAngle = sweepAngle * (float)((Value - Min)/Range) - 135f;

			}

			return DialAngle;
		}


		//******************************************************
		//
		//******************************************************
		private int CenterBlank(string strName)
		{
			// Returns the index of the space nearest the middle of the name, or 0 when there is
			// none; on a tie the earlier space wins, and a space at index 0 is never chosen over
			// the default.
			int BreakIdx = 0;
			int strlen = strName.Length;
			int halflen = strlen / 2;

			for(int counter = 0; counter < strlen; counter++)
			{
				if(strName[counter] == ' ')
				{
					// For "Oil Temp Front" (length 14, middle 7) the space at 3 is 4 away and
					// beats the default's 7, then the space at 8 is 1 away and wins.
					int dif1 = halflen - counter;
					int dif2 = halflen - BreakIdx;
					if(dif1 < 0)
					{
						dif1 = -dif1;
					}
					if(dif2 < 0)
					{
						dif2 = -dif2;
					}
					if(dif1 < dif2)
					{
						BreakIdx = counter;
					}
				}
			}

			return BreakIdx;

		}
		
		//******************************************************
		//
		//******************************************************
		private cGageData FindGageData(int GageSelect)
		{
			cGageData rtn = null;

			// Returns null for any index outside the list, so callers only need a null check.
			if(GageSelect >= 0 && GageSelect < SubGageDataList.Count)
			{
				rtn = SubGageDataList[GageSelect];
			}

			return(rtn);
		}


		//******************************************************
		// initialize dropdownlist pop-up menu
		//******************************************************
		private void InitPopUpMenu()
		{
			// Right clicks go through GageCtrl_MouseDown, which shows this menu itself after
			// rebuilding the units submenu.
			MouseDown +=new MouseEventHandler(GageCtrl_MouseDown);
			//************************************

			// Create the ContextMenu and a MenuItem.
			PopUpMenu = new ContextMenu();
			PopUpMenu.Name = "PopUpMenu";

			//************************************
			//
			//************************************
			ColorMenuItem = new MenuItem();
			// Change Color and Change Limits only open submenus; Change Units gets its items on
			// each right click in InitUnitsMenu.
			ColorMenuItem.Name = "ColorMenuItem";
			ColorMenuItem.Text = "Change Color";
			ColorMenuItem.Enabled = true;
			PopUpMenu.MenuItems.Add(ColorMenuItem);

			LangMenuItem = new MenuItem();
			LangMenuItem.Name = "LangMenuItem";
			LangMenuItem.Text = "Change Units";
			LangMenuItem.Enabled = true;
			PopUpMenu.MenuItems.Add(LangMenuItem);

			RemoveGageItem = new MenuItem();
			RemoveGageItem.Name = "RemoveGageItem";
			RemoveGageItem.Text = "Remove Gauge";
			RemoveGageItem.Enabled = true;
			PopUpMenu.MenuItems.Add(RemoveGageItem);
			// Remove Gauge is the only top-level item with a click handler.
			RemoveGageItem.Click +=new EventHandler(RemoveGageItem_Click);

			LimitsMenuItem = new MenuItem();
			LimitsMenuItem.Name = "LimitsMenuItem";
			LimitsMenuItem.Text = "Change Limits";
			LimitsMenuItem.Enabled = true;
			PopUpMenu.MenuItems.Add(LimitsMenuItem);

			//************************************
			DefaultColorItem = new MenuItem();
			DefaultColorItem.Name = "DefaultColorItem";
			DefaultColorItem.Text = "Default Color";
			DefaultColorItem.Enabled = true;
			ColorMenuItem.MenuItems.Add(DefaultColorItem);
			DefaultColorItem.Click +=new EventHandler(DefaultColorItem_Click);

			CustomColorItem = new MenuItem();
			CustomColorItem.Name = "CustomColorItem";
			CustomColorItem.Text = "Custom Color";
			CustomColorItem.Enabled = true;
			ColorMenuItem.MenuItems.Add(CustomColorItem);
			CustomColorItem.Click +=new EventHandler(CustomColorItem_Click);

			//************************************
			DefaultLimitsItem = new MenuItem();
			DefaultLimitsItem.Name = "LimitsMenuItem";
			DefaultLimitsItem.Text = "Default Limits";
			DefaultLimitsItem.Enabled = true;
			LimitsMenuItem.MenuItems.Add(DefaultLimitsItem);
			DefaultLimitsItem.Click +=new EventHandler(DefaultLimitsItem_Click);
				
			CustomLimitsItem = new MenuItem();
			CustomLimitsItem.Name = "LimitsMenuItem";
			CustomLimitsItem.Text = "Custom Limits";
			CustomLimitsItem.Enabled = true;
			LimitsMenuItem.MenuItems.Add(CustomLimitsItem);
			CustomLimitsItem.Click +=new EventHandler(CustomLimitsItem_Click);

		}
	
		//******************************************************
		// create menu from the gauge's unit languages
		//******************************************************
		private void InitUnitsMenu()
		{
			int GageSelect = GetSubSel();
			cGageData GageData;
			string strLabel;
			int LangCount;
			cUnitLang ThisUnitLang;
			int Loop;
			int BreakIdx;

			GageData = FindGageData(GageSelect);

			if(GageData != null)
			{
				// The units submenu is rebuilt on every right click because each gauge has its own
				// list of languages.
				LangMenuItem.MenuItems.Clear();

				LangCount = GageData.get_unique_language_count();

				for(Loop = 0 ; Loop < LangCount; Loop++)
				{
					ThisUnitLang = GageData.get_language_var(Loop);
				
					if(ThisUnitLang != null)
					{
						strLabel = ThisUnitLang.get_unit_label();

						MenuItem menuItemSel = new MenuItem();
						menuItemSel.Text = strLabel;
						menuItemSel.Enabled = true;
						LangMenuItem.MenuItems.Add(menuItemSel);
						//remember language for each menu item
						BreakIdx = Loop;
						// A click handler carries no index, so the position is bound by choosing
						// one of ten fixed handlers; languages from index 10 on fall back to
						// handler 0.
						switch (BreakIdx)
						{
							case 0:
								menuItemSel.Click +=new EventHandler(UnitChange_0_Click);
								break;

							case 1:
								menuItemSel.Click +=new EventHandler(UnitChange_1_Click);
								break;

							case 2:
								menuItemSel.Click +=new EventHandler(UnitChange_2_Click);
								break;

							case 3:
								menuItemSel.Click +=new EventHandler(UnitChange_3_Click);
								break;

							case 4:
							menuItemSel.Click +=new EventHandler(UnitChange_4_Click);
								break;

							case 5:
								menuItemSel.Click +=new EventHandler(UnitChange_5_Click);
								break;

							case 6:
								menuItemSel.Click +=new EventHandler(UnitChange_6_Click);
								break;

							case 7:
								menuItemSel.Click +=new EventHandler(UnitChange_7_Click);
								break;

							case 8:
								menuItemSel.Click +=new EventHandler(UnitChange_8_Click);
								break;

							case 9:
								menuItemSel.Click +=new EventHandler(UnitChange_9_Click);
								break;

							default:
									menuItemSel.Click +=new EventHandler(UnitChange_0_Click);
									break;
						}
					}

					
				}
			}

		}


		//******************************************************
		// menu click handlers
		//******************************************************
		private void GageCtrl_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if(e.Button == MouseButtons.Right)
			{
			// build menu items
	
				// Kept for GetSubSel, which the units menu and the menu handlers call.
				MouseX = e.X;
				MouseY = e.Y;
				InitUnitsMenu();
				// Shows the menu at the click position in control coordinates.
				PopUpMenu.Show(this,new Point(e.X, e.Y));
			}
					
		}

		//******************************************************
		private void DefaultColorItem_Click(object sender, System.EventArgs e)
		{
			int GageSelect = GetSubSel();
			
			cGageData GetGageData;
			GetGageData = FindGageData(GageSelect);

			if(GetGageData != null)
			{
				// The page resets the color by monitored variable name; then the language data is
				// reloaded and the cached dial redrawn.
				ParentPage.SetDefaultColor(GetGageData.strMonVariable);
				GetGageData.LoadLangData();
				RedrawBmp();
			}
		}

		//******************************************************
		private void CustomColorItem_Click(object sender, System.EventArgs e)
		{
			ChangeGageColor();
		}

		//******************************************************
		private void RemoveGageItem_Click(object sender, System.EventArgs e)
		{
			RemoveGage();
		}
		//******************************************************
		private void DefaultLimitsItem_Click(object sender, System.EventArgs e)
		{
			DefaultGageLimits();
		}

		//******************************************************
		private void CustomLimitsItem_Click(object sender, System.EventArgs e)
		{
			ChangeGageLimits();
		}

		//******************************************************
		private void UnitChange_0_Click(object sender, System.EventArgs e)
		{
			// Each numbered handler passes its own index to ChangeGageUnits, matching the language
			// position set up in InitUnitsMenu.
			ChangeGageUnits(0);
		}

		//******************************************************
		private void UnitChange_1_Click(object sender, System.EventArgs e)
		{
			ChangeGageUnits(1);

		}

		//******************************************************
		private void UnitChange_2_Click(object sender, System.EventArgs e)
		{
			ChangeGageUnits(2);
		}

		//******************************************************
		private void UnitChange_3_Click(object sender, System.EventArgs e)
		{
			ChangeGageUnits(3);
		}

		//******************************************************
		private void UnitChange_4_Click(object sender, System.EventArgs e)
		{
			ChangeGageUnits(4);
		}

		//******************************************************
		private void UnitChange_5_Click(object sender, System.EventArgs e)
		{
			ChangeGageUnits(5);
		}

		//******************************************************
		private void UnitChange_6_Click(object sender, System.EventArgs e)
		{
			ChangeGageUnits(6);
		}

		//******************************************************
		private void UnitChange_7_Click(object sender, System.EventArgs e)
		{
			ChangeGageUnits(7);
		}

		//******************************************************
		private void UnitChange_8_Click(object sender, System.EventArgs e)
		{
			ChangeGageUnits(8);
		}

		//******************************************************
		private void UnitChange_9_Click(object sender, System.EventArgs e)
		{
			ChangeGageUnits(9);
		}


	}
}
