/*
 * Holds a two-dimensional table variable for a ProductForm. The constructor reads a
 * semicolon-delimited definition in one of three layouts, sets the row and column counts, and
 * sizes three parallel grids for raw values, reply values and per-cell reply status. Row 0 and
 * column 0 are headers, and when an axis variable is bound, header reads and writes go to that
 * axis instead of the local grid. Display conversions, limit checks and hex export call
 * Init_Units_Limits, which resolves unit and limit objects from the parent by name. Replies arrive
 * through save_reply_data, RcvToRaw copies them into the raw grid, CompareToRaw checks them, and
 * the table is written out as hex records.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace ZendaTia
{
	public class TableVar : Variable
	{
		/// <summary>
		/// Definition layout chosen by the constructor. PGN_NONE is the default value, and it
		/// remains when the code at positions 7 and 8 matches no known case.
		/// </summary>
		enum PgnFormat 
		{
			PGN_NONE, 
			PGN_A, 
			PGN_B, 
			PGN_C
		}

		private PgnFormat _format;		// Which table PGN format being used
		private UnitVar   _data_unit;	// Units & Scaling for Data Items
		private LimitVar  _data_limit;	// Raw data limits
		private UnitVar   _col_hdr_unit;	// Units & Scaling for Column Headers
		private LimitVar  _col_hdr_limit;	// Raw data limits
		private UnitVar   _row_hdr_unit;	// Units & Scaling for Row Headers
		private LimitVar  _row_hdr_limit;	// Raw data limits
		private AxisVar   _x_axis_var;	// X Axis variable pointer
		private AxisVar   _y_axis_var;	// Y Axis variable pointer
		private string _str_x_axis = "";// External X Axis, PGN B
		private string _str_y_axis = "";// External Y Axis, PGN B
		private string _str_x_axis_all;// All X Axis, PGN C
		private string _str_y_axis_all;// All Y Axis, PGN C
		private string _str_data_units = "";// _data_unit,_data_limit
		private string _str_col_hdr_units = "";// _col_hdr_unit, _col_hdr_limit
		private string _str_row_hdr_units = "";// _row_hdr_unit,_row_hdr_limit
		/// <summary>
		/// Live monitor variable names, filled only by layout A from control fields 2 and 3. When
		/// empty, GetMonSelX and GetMonSelY fall back to the axis variable.
		/// </summary>
		private string _str_x_mon_sel = "";
		private string _str_y_mon_sel = "";
		             
		private int _col_cnt = 0;		// Column Count  Signal Count 
		private int _row_cnt = 0;		// Row Count Bottom
		
		/// <summary>
		/// Parallel grids sized from the counts. Callers index rows 0 to _row_cnt and columns 0 to
		/// _col_cnt, and index 0 holds the headers.
		/// </summary>
		private List2D _raw_data_array;
		private List2D _reply_data_array;
		/// <summary>
		/// Per-cell reply state: 1 loaded, 2 validated, 3 saved. Values are compared numerically,
		/// and anything below 1 counts as not loaded.
		/// </summary>
		private List2D _reply_status_array;
		public Boolean Table3D_On = false;

		public TableVar(string strPgn, ProductForm MyParent) : base()
		{
			// strPgn must be at least 9 characters or Substring throws. If the two characters are
			// not hex, iBam stays 0, so no case below matches.
			int iBam = 0;
			_prefix = 'T';
			ParentProduct = MyParent;

			int.TryParse(strPgn.Substring(7,2), System.Globalization.NumberStyles.HexNumber, null, out iBam);
			// Codes 0x12, 0x22 and 0x2C select layouts A, B and C. Any other code leaves _format
			// at PGN_NONE with 0 rows and 0 columns.
			switch (iBam)
			{
				case 0x12:
					DecodeTableA(strPgn);
					_format = PgnFormat.PGN_A;
					break;
				case 0x22:
					DecodeTableB(strPgn);
					_format = PgnFormat.PGN_B;
					break;
				case 0x2C:
					DecodeTableC(strPgn);
					_format = PgnFormat.PGN_C;
					break;
			}

			// The grids are built after decoding because their size depends on the counts the
			// decoder set. For layouts B and C those counts come from axis variables, so the axes
			// must already exist in the parent.
			_raw_data_array = new List2D(_row_cnt, _col_cnt);
			_reply_data_array = new List2D(_row_cnt, _col_cnt);
			_reply_status_array = new List2D(_row_cnt, _col_cnt);
		}

		/// <summary>
		/// Layout A: after the first semicolon come Id, then
		/// "cols,rows,xMon,yMon,colHdrUnits,rowHdrUnits,dataUnits", then enable and help. Missing
		/// fields keep their defaults, and an unparseable count becomes 0. Example: control "8,4"
		/// gives 8 columns, 4 rows and no unit names.
		/// </summary>
		private void DecodeTableA(string strPgn)
		{
			// TableA uses _data_unit,_data_limit;
			// TableA uses _col_hdr_unit,_col_hdr_limit;
			// TableA uses _row_hdr_unit,_row_hdr_limit;

			string[] strTemp;
			string[] strEntries;
			string strCntrl = "";

			strEntries = strPgn.Split(';');
			if (strEntries.Length > 1) Id = strEntries[1];
			if (strEntries.Length > 2) strCntrl = strEntries[2];
			if (strEntries.Length > 3) strEnable = strEntries[3];
			if (strEntries.Length > 4) strHelp = strEntries[4];

			// Splitting an empty control string yields one empty element, so with no control field
			// both counts stay 0.
			strTemp = strCntrl.Split(',');

			if (strTemp.Length > 0) int.TryParse(strTemp[0], out _col_cnt);
			if (strTemp.Length > 1) int.TryParse(strTemp[1], out _row_cnt);
			if (strTemp.Length > 2) _str_x_mon_sel = strTemp[2];
			if (strTemp.Length > 3) _str_y_mon_sel = strTemp[3];
			if (strTemp.Length > 4) _str_col_hdr_units = strTemp[4];
			if (strTemp.Length > 5) _str_row_hdr_units = strTemp[5];
			if (strTemp.Length > 6) _str_data_units = strTemp[6];
		}

		/// <summary>
		/// Format B is ";Id;xAxis,yAxis,dataUnits;enable;help". Both counts come from the named
		/// axis variables. A missing axis is reported in a message box, and its count stays at
		/// 0.
		/// </summary>
		private void DecodeTableB(string strPgn)
		{
			// TableB uses _data_unit,_data_limit;
			// TableB uses external X Axis
			// TableB uses external Y Axis
			// TableB has no Column Header
			// TableB has no Row Header

			string[] strTemp;
			string[] strEntries;
			string strCntrl = "";

			strEntries = strPgn.Split(';');
			if (strEntries.Length > 1) Id = strEntries[1];
			if (strEntries.Length > 2) strCntrl = strEntries[2];
			if (strEntries.Length > 3) strEnable = strEntries[3];
			if (strEntries.Length > 4) strHelp = strEntries[4];

			strTemp = strCntrl.Split(',');

			if (strTemp.Length > 0) _str_x_axis = strTemp[0];
			if (strTemp.Length > 1) _str_y_axis = strTemp[1];
			if (strTemp.Length > 2) _str_data_units = strTemp[2];

			_x_axis_var = ParentProduct.FindAxisVar(_str_x_axis);
			_y_axis_var = ParentProduct.FindAxisVar(_str_y_axis);
			if (_x_axis_var == null) MessageBox.Show("Missing Axis Variable " + _str_x_axis);
			if (_y_axis_var == null) MessageBox.Show("Missing Axis Variable " + _str_y_axis);

			if (_x_axis_var != null) _col_cnt = _x_axis_var.GetCellCnt(); // Column Count
			if (_y_axis_var != null) _row_cnt = _y_axis_var.GetCellCnt(); // Row Count
		}

		/// <summary>
		/// Layout C: after the first semicolon come Id, an X axis list, a Y axis list, data units
		/// and help, with no enable field. Only the first name of each comma-separated list is
		/// bound here. The full list is kept so GetColAxisId and GetRowAxisId can choose from it
		/// later.
		/// </summary>
		private void DecodeTableC(string strPgn)
		{
			// TableC uses _data_unit,_data_limit;
			// TableC uses external X Axis
			// TableC uses external Y Axis
			// TableC has no Column Header
			// TableC has no Row Header
			
			string[] strTemp;
			string[] strEntries;
			
			strEntries = strPgn.Split(';');
			if (strEntries.Length > 1) Id = strEntries[1];
			if (strEntries.Length > 2)
			{
				_str_x_axis_all = strEntries[2];

				strTemp = _str_x_axis_all.Split(',');
	
				if (strTemp.Length > 0)
				{
					_str_x_axis = strTemp[0];
				}
				_x_axis_var = ParentProduct.FindAxisVar(_str_x_axis);
				// A missing axis shows a message and leaves that count at 0.
				if (_x_axis_var == null) MessageBox.Show("Missing Axis Variable " + _str_x_axis);
				else _col_cnt = _x_axis_var.GetCellCnt(); // Column Count
			}
			if (strEntries.Length > 3)
			{
				_str_y_axis_all = strEntries[3];

				strTemp = _str_y_axis_all.Split(',');

				if (strTemp.Length > 0)
				{
					_str_y_axis = strTemp[0];
				}
				_y_axis_var = ParentProduct.FindAxisVar(_str_y_axis);
				if (_y_axis_var == null) MessageBox.Show("Missing Axis Variable " + _str_y_axis);
				else _row_cnt = _y_axis_var.GetCellCnt(); // Row Count
			}

			if (strEntries.Length > 4) _str_data_units = strEntries[4];
			if (strEntries.Length > 5) strHelp = strEntries[5];
		}

		/// <summary>
		/// Layouts B and C bind header rows and columns to axis variables. Layout A and PGN_NONE
		/// keep headers in this table's own grid.
		/// </summary>
		public Boolean UsesExternalAxis()
		{
			// Check for External X Axis or Y Axis
			if (_format == PgnFormat.PGN_B)return true;
			if (_format == PgnFormat.PGN_C) return true;
			return false;
		}

		/// <summary>
		/// For layout C, _str_y_axis_all is read as name,selector pairs, and the first name whose
		/// selector get_enabled accepts wins. It also rebinds _y_axis_var to that name but leaves
		/// _row_cnt unchanged. Example: "YA,S1,YB,S2" with S1 disabled and S2 enabled returns "YB".
		/// An unpaired trailing name, or no enabled selector, returns "".
		/// </summary>
		public string GetRowAxisId()
		{
			if (_format == PgnFormat.PGN_B) return _str_y_axis;
			if (_format == PgnFormat.PGN_C)
			{
				string[] strTemp = _str_y_axis_all.Split(',');

				int i = 0;
				string strSel = "";
				do
				{
					strSel = ""; // clear for next check
					
					if (strTemp.Length > i)
					{
						// _str_y_axis is overwritten with each candidate, so after a "" return it
						// holds the last name tried.
						_str_y_axis = strTemp[i++]; // for return
					}
					else return "";

					if (strTemp.Length > i)
					{
						strSel = strTemp[i++];  // compare 
					}
					else return "";
				
				}while (!get_enabled(strSel));

				_y_axis_var = ParentProduct.FindAxisVar(_str_y_axis);
				return _str_y_axis;
			}

			return "";
		}

		/// <summary>
		/// Runs the same pair scan as GetRowAxisId over _str_x_axis_all, updating _str_x_axis and
		/// _x_axis_var. _col_cnt keeps the count from construction.
		/// </summary>
		public string GetColAxisId()
		{
			if (_format == PgnFormat.PGN_B) return _str_x_axis;
			if (_format == PgnFormat.PGN_C)
			{
				string[] strTemp = _str_x_axis_all.Split(',');

				int i = 0;
				string strSel = "";
				do
				{
					strSel = ""; // clear for next check
					
					if (strTemp.Length > i)
					{
						_str_x_axis = strTemp[i++]; // for return
					}
					else return "";

					if (strTemp.Length > i)
					{
						strSel = strTemp[i++];  // compare 
					}
					else return "";

				}while (!get_enabled(strSel));

				_x_axis_var = ParentProduct.FindAxisVar(_str_x_axis);
				return _str_x_axis;
			}

			return "";
		}

		/// <summary>
		/// A non-empty name from layout A takes priority. Otherwise the bound X axis supplies its
		/// own monitor selection, and with no axis the result is "".
		/// </summary>
		public string GetMonSelX()
		{
			if (0 < _str_x_mon_sel.Length) return _str_x_mon_sel; // PGN_A Live Monitor X Var

			if (null != _x_axis_var) return _x_axis_var.GetMonSel();

			return "";
		}

		public string GetMonSelY()
		{
			if (0 < _str_y_mon_sel.Length) return _str_y_mon_sel; // PGN_A Live Monitor Y Var

			if (null != _y_axis_var) return _y_axis_var.GetMonSel();

			return "";
		}

		/// <summary>
		/// Header cells go to the axis variable when one is bound: a row below 1 reads X axis index
		/// ColSel, and a column below 1 reads Y axis index RowSel. Everything else, including
		/// layout A headers, uses this table's units.
		/// </summary>
		public string get_display_value(int RowSel, int ColSel)
		{
			if (RowSel < 1 && _x_axis_var != null) return _x_axis_var.get_display_value(ColSel);
			if (ColSel < 1 && _y_axis_var != null) return _y_axis_var.get_display_value(RowSel);
			return get_cell_display_value(RowSel, ColSel);
		}


		/// <summary>
		/// Unit choice: a column below 1 picks the row-header unit, a row below 1 then overrides it
		/// with the column-header unit, and two positive indexes pick the data unit. So (0,0) uses
		/// the column-header unit. Without a unit, the raw value is returned unformatted.
		/// </summary>
		public string get_cell_display_value(int RowSel, int ColSel)
		{
			string strData = "";
			double dData = 0;
			int iPlaces = 0;
			UnitVar myUnit = null;

			Init_Units_Limits();

			double dRaw = get_raw_data(RowSel, ColSel);
			strData = dRaw.ToString();

			if (ColSel < 1) myUnit = _row_hdr_unit;
			if (RowSel < 1) myUnit = _col_hdr_unit;
			if (RowSel > 0 && ColSel > 0) myUnit = _data_unit;

			if(myUnit != null)
			{ 	
				dData = myUnit.get_display_value(dRaw);
				iPlaces = myUnit.get_decimal_places();
				strData = dData.ToString(get_fmt_str(iPlaces));
			}
			return strData;
		}

		public double get_display_dbl(int RowSel, int ColSel)
		{
			if (RowSel < 1 && _x_axis_var != null) return _x_axis_var.get_display_dbl(ColSel);
			if (ColSel < 1 && _y_axis_var != null) return _y_axis_var.get_display_dbl(RowSel);
			return get_cell_display_dbl(RowSel, ColSel);
		}

		/// <summary>
		/// Unlike get_cell_display_value, this returns 0 rather than the raw value when no unit
		/// resolves.
		/// </summary>
		public double get_cell_display_dbl(int RowSel, int ColSel)
		{
			string strData = "";
			double dData = 0;
			UnitVar myUnit = null;

			Init_Units_Limits();

			double dRaw = get_raw_data(RowSel, ColSel);
			strData = dRaw.ToString();

			if (ColSel < 1) myUnit = _row_hdr_unit;
			if (RowSel < 1) myUnit = _col_hdr_unit;
			if (RowSel > 0 && ColSel > 0) myUnit = _data_unit;

			if(myUnit != null)
			{ 	
				dData = myUnit.get_display_value(dRaw);
			}
			return dData;
		}

		public int get_decimal_places(int RowSel, int ColSel)
		{
			if (RowSel < 1 && _x_axis_var != null) return _x_axis_var.get_decimal_places();
			if (ColSel < 1 && _y_axis_var != null) return _y_axis_var.get_decimal_places();
			return get_cell_decimal_places(RowSel, ColSel);
		}

		/// <summary>
		/// Returns 0 places when no unit resolves for the cell's region.
		/// </summary>
		public int get_cell_decimal_places(int RowSel, int ColSel)
		{
			int iPlaces = 0;
			UnitVar myUnit = null;

			Init_Units_Limits();

			if (ColSel < 1) myUnit = _row_hdr_unit;
			if (RowSel < 1) myUnit = _col_hdr_unit;
			if (RowSel > 0 && ColSel > 0) myUnit = _data_unit;

			if(myUnit != null)
			{ 	
				iPlaces = myUnit.get_decimal_places();
			}
			return iPlaces;
		}

		/// <summary>
		/// Returns true only when editing is enabled and the converted value lies within the raw
		/// limits. An out-of-range entry is reported and not stored.
		/// </summary>
		public Boolean CopyGuiToTableVar(int RowSel, int ColSel, string strDisplayData)
		{
			Boolean bUpdated = false;
			if (!ParentProduct.EditEnabled()) return false;
			
			// Unparseable text converts as 0 before the reverse unit conversion.
			double dRawData = DisplayStrToRaw(RowSel, ColSel, strDisplayData);
			string strError = CheckRawLimits(RowSel, ColSel, dRawData);

			if(strError.Length > 0) 
			{
				ParentProduct.ShowRangeMsg(strError, true);
				ParentProduct.ReqShowAllGui = true; // Restore Screen
			}
			else
			{
				save_raw_data(RowSel, ColSel, dRawData);
				bUpdated = true;
			}
			return bUpdated;
		}

		/// <summary>
		/// Applies the same limit check as CopyGuiToTableVar, but takes a raw value directly and
		/// does not require editing to be enabled.
		/// </summary>
		public Boolean CopyImportToTableVar(int RowSel, int ColSel, double RawData)
		{
			Boolean bUpdated = false;
			string strError = CheckRawLimits(RowSel, ColSel, RawData);
			if (strError.Length > 0) 
			{
				ParentProduct.ShowRangeMsg(strError, true);
				ParentProduct.ReqShowAllGui = true; // Restore Screen
			}
			else
			{
				save_raw_data(RowSel, ColSel, RawData);
				bUpdated = true;
			}
			return bUpdated;
		}

		/// <summary>
		/// Parses the text with the language-aware reverse conversion, then reformats it with the
		/// normal display conversion for the cell's unit.
		/// </summary>
		public string DataToUserLang(int RowSel, int ColSel, string strData, Boolean isEnglish)
		{
			// Used only by clipboard
			double dRawData = DisplayStrToRaw(RowSel, ColSel, strData, isEnglish);
			return RawToDisplayStr(RowSel, ColSel, dRawData);
		}

		/// <summary>
		/// Copies reply values into the raw grid for validated cells, or for every cell when
		/// ForcedSend is set. Row 0 is visited only when no X axis is bound, and column 0 only when
		/// no Y axis is bound, so axis-owned headers are left to the axis variables. Out-of-range
		/// values are reported and logged but still stored.
		/// </summary>
		public void RcvToRaw(Boolean ForcedSend)
		{
			for(int i= 0; i <= _row_cnt; i++)
			{
				if (i >= 1 || _x_axis_var == null)
				{
					for(int k = 0; k <= _col_cnt; k++)
					{
						if (k >= 1 || _y_axis_var == null)
						{
							Boolean bVal = GetReplyValidated(i,k);
					
							if(true == bVal || ForcedSend)
							{
								double dRawData = get_reply_data(i,k);
								string strError = CheckRawLimits(i, k, dRawData);
								if (strError.Length > 0) 
								{
									// User display in Hex and limits in intuitive display format
									ParentProduct.ShowRangeMsg(strError, false);
									ParentProduct.LogTableError(Id, i, k);
								}

								// Storing marks the cell saved (3), so it no longer counts as
								// validated on the next pass.
								save_raw_data(i, k, dRawData);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Compares only validated cells, and compares them as formatted display strings, so raw
		/// values that round to the same text count as equal. Cells already copied by RcvToRaw have
		/// status 3 and are skipped. Every mismatch is shown and queued to the log, and the result
		/// is false if any cell differs.
		/// </summary>
		public Boolean CompareToRaw() 
		{
			Boolean bResult = true;
		
			for(int i= 0; i <= _row_cnt; i++)
			{
				if (i >= 1 || _x_axis_var == null)
				{
					for(int k = 0; k <= _col_cnt; k++)
					{
						if (k >= 1 || _y_axis_var == null)
						{
							Boolean bVal = GetReplyValidated(i,k);
							
							if(bVal)
							{
								double dRawData = get_reply_data(i,k);
								double dTableData = get_raw_data(i,k);
								string strTableData = RawToDisplayStr(i, k, dTableData);
								string strReplyData = RawToDisplayStr(i, k, dRawData);
								if(strTableData != strReplyData)
								{
									bResult = false;
									string strMsg = get_display_name();
									strMsg = "Compare: Table Data " + strTableData 
										+ " to Reply Data " + strReplyData 
										+ "\nRow " + i.ToString() 
										+ "\nCol " + k.ToString() 
										+ "\n" + strMsg + "\n\n";
									
        							// Display Table Init Error Message
									ParentProduct.ShowCompareMsg(strMsg);

									// Log File
									string strLog = "Error_         ";
									// The prefix is cut to 11 characters; with the 23-character
									// timestamp and 5 spaces, "P/N" starts at column 39.
									strLog = strLog.Substring(0, 11);
									strLog += DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.fff") + "         ";
									strLog = strLog.Substring(0, 39);
									strLog += "P/N " + ParentProduct.GetProductPn() + ", S/N " + ParentProduct.GetProductSn();
									strLog += ", " + strMsg;	
									ParentProduct.main_hub.AddToLogQue(strLog);

								}
							}
						}
					}
				}
			}

			return bResult;
		}

		/// <summary>
		/// Returns "" for the corner cell (0,0) or when RawData lies within min to max inclusive.
		/// Otherwise it returns a display message and also queues one log line per failing call.
		/// </summary>
		private string CheckRawLimits(int RowSel, int ColSel, double RawData)
		{			
			string strResult = "";
			if(RowSel == 0 && ColSel == 0) return strResult;

			double dMin = get_raw_min(RowSel, ColSel);
			double dMax = get_raw_max(RowSel, ColSel);
			if(RawData < dMin || RawData > dMax)
			{
				string strMsg;
				// The tab that lists this table supplies the message heading through FindTabText.
				string strTab = GetTabSel(Id);
				string strLo = RawToDisplayStr(RowSel, ColSel, dMin);
				string strHi = RawToDisplayStr(RowSel, ColSel, dMax);
				string strData = RawToDisplayStr(RowSel, ColSel, RawData);

				strMsg = ParentProduct.FindTabText(strTab); // Display Message
				strMsg += "\nData: " + strData; 
				strMsg += "\nRange: " + strLo + " to " + strHi; 
				strMsg += "\nTab: " + strTab + "  Row " + RowSel.ToString() + "  Column " + ColSel.ToString() +"\n\n";

				strResult = strMsg;

				string strLog = "Error_         ";
				// The prefix is cut to 12 characters; with the 23-character timestamp and 4
				// spaces, "P/N" again starts at column 39.
				strLog = strLog.Substring(0, 12);
				strLog += DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.fff") + "         ";
				strLog = strLog.Substring(0, 39);
				strLog += "P/N " + ParentProduct.GetProductPn() + ", S/N " + ParentProduct.GetProductSn();
				strLog += ", CheckRawLimits, " + Id;	

				strLog += ", Range " + strLo + " to " + strHi + ", Data " + strData 
					+ ", Row " + RowSel.ToString() + "  Column " + ColSel.ToString() + "\n";

				ParentProduct.main_hub.AddToLogQue(strLog);
			}

			return strResult;
		}

		public string GetDisplayMinStr(int RowSel, int ColSel)
		{
			double dLoData = get_raw_min(RowSel, ColSel);
			string strMin = RawToDisplayStr(RowSel, ColSel, dLoData); 
			return strMin;
		}

		/// <summary>
		/// Goes through the formatted string, so the limit is rounded to the unit's decimal places.
		/// With no unit the string is empty and 0 is returned.
		/// </summary>
		public double GetDisplayMinDbl(int RowSel, int ColSel)
		{
			double dResult = 0;
			double dLoData = get_raw_min(RowSel, ColSel);
			string strData = RawToDisplayStr(RowSel, ColSel, dLoData);
			double.TryParse(strData , out dResult);	
			return dResult;
		}

		public string GetDisplayMaxStr(int RowSel, int ColSel)
		{
			double dHiData = get_raw_max(RowSel, ColSel);
			string strMax = RawToDisplayStr(RowSel, ColSel, dHiData); 
			return strMax;
		}

		/// <summary>
		/// Applies the same rounding through text as GetDisplayMinDbl.
		/// </summary>
		public double GetDisplayMaxDbl(int RowSel, int ColSel)
		{
			double dResult = 0;
			double dHiData = get_raw_max(RowSel, ColSel);
			string strData = RawToDisplayStr(RowSel, ColSel, dHiData);
			double.TryParse(strData , out dResult);	
			return dResult;
		}

		/// <summary>
		/// Entry point for received values: it raises the cell to validated (2) and stores the
		/// reply for RcvToRaw and CompareToRaw. A cell already at 3 stays saved, so both skip it
		/// until ClearReplyStatus lowers it to 1.
		/// </summary>
		public void save_reply_data(int RowSel, int ColSel, double MyData)
		{
			set_reply_validated(RowSel, ColSel); // WriteProtect set false
			set_reply_data(RowSel, ColSel, MyData);
		}

		public int GetRowCnt()
		{
			return _row_cnt;
		}

		public int GetColCnt()
		{
			return _col_cnt;
		}

		/// <summary>
		/// Tests equality by display text, as CompareToRaw does.
		/// </summary>
		private Boolean CompareRawData(int RowSel, int ColSel, double RawDataA, double RawDataB)
		{
			Boolean bResult = true;
			string strDataA = RawToDisplayStr(RowSel, ColSel, RawDataA);
			string strDataB = RawToDisplayStr(RowSel, ColSel, RawDataB);
			if(strDataA != strDataB)
			{
				bResult = false;
			}
			return bResult;
		}
		
		/// <summary>
		/// Checks only data cells, not headers, and concatenates every failure message. An empty
		/// result means all cells are in range, and each failure is also logged.
		/// </summary>
		public string check_send_limits()
		{			
			string strResult = "";
			for(int i= 1; i <= _row_cnt; i++)
			{
				for(int k = 1; k <= _col_cnt; k++)
				{
					double dRawData = get_raw_data(i,k);
					strResult += CheckRawLimits(i, k, dRawData);
				}
			}
			return strResult;
		}

		/// <summary>
		/// Returns a separate grid that includes row 0 and column 0, with headers read from the
		/// axis variables where bound.
		/// </summary>
		public List2D GetTableRawData()
		{
			List2D grd1 = new List2D(_row_cnt, _col_cnt);

			for(int r = 0; r <= _row_cnt; r++)
			{
				for(int c = 0; c <= _col_cnt; c++)
				{
					grd1.SetCell(r,c,get_raw_data(r,c));
				}
			}
			return grd1;
		}

		/// <summary>
		/// Writes data cells only; headers in ResultData are ignored, and every written cell is
		/// marked saved.
		/// </summary>
		public void SetTableRawData(List2D ResultData)
		{
			for(int r = 1; r <= _row_cnt; r++)
			{
				for(int c = 1; c <= _col_cnt; c++)
				{
					set_raw_data(r,c,ResultData.GetCell(r,c));
				}
			}
		}

		/// <summary>
		/// Indexes beyond the counts are dropped without any message.
		/// </summary>
		public void save_raw_data(int RowSel, int ColSel, double RawData)
		{
			if(RowSel > _row_cnt || ColSel > _col_cnt) return;
			set_raw_data(RowSel, ColSel, RawData);
		}

		/// <summary>
		/// Uses the same unit choice as RawToDisplayStr. Unparseable text becomes 0 before
		/// get_reverse_value, and with no unit the parsed number is returned as raw.
		/// </summary>
		private double DisplayStrToRaw(int RowSel, int ColSel, string DisplayData)
		{
			double dData = 0;
			UnitVar myUnit = null;

			Init_Units_Limits();
			if(ColSel < 1) myUnit = _row_hdr_unit;
			if(RowSel < 1) myUnit = _col_hdr_unit;
			if(RowSel > 0 && ColSel > 0) myUnit = _data_unit;

			double.TryParse(DisplayData, out dData);	
			
			if(myUnit != null)
			{
				dData = myUnit.get_reverse_value(dData);
			}
			return dData;
		}


		/// <summary>
		/// Overload that passes isEnglish to the unit's reverse conversion; otherwise the same as
		/// the private version.
		/// </summary>
		public double DisplayStrToRaw(int RowSel, int ColSel, string DisplayData, Boolean isEnglish)
		{
			double dData = 0;
			UnitVar myUnit = null;

			Init_Units_Limits();
			if(ColSel < 1) myUnit = _row_hdr_unit;
			if(RowSel < 1) myUnit = _col_hdr_unit;
			if(RowSel > 0 && ColSel > 0) myUnit = _data_unit;

			double.TryParse(DisplayData, out dData);	
			
			if(myUnit != null)
			{
				dData = myUnit.get_reverse_value(dData, isEnglish);
			}
			return dData;
		}

		/// <summary>
		/// Returns 0, not RawData, when no unit resolves.
		/// </summary>
		public double RawToDisplayDouble(int RowSel, int ColSel, double RawData)
		{
			double dData = 0;
			UnitVar myUnit = null;

			Init_Units_Limits();
			if(ColSel < 1) myUnit = _row_hdr_unit;
			if(RowSel < 1) myUnit = _col_hdr_unit;
			if(RowSel > 0 && ColSel > 0) myUnit = _data_unit;

			if(myUnit != null)
			{
				dData = myUnit.get_display_value(RawData);
			}
			return dData;
		}


		/// <summary>
		/// Returns "" when no unit resolves. CompareToRaw and CompareRawData then see every pair of
		/// values as equal.
		/// </summary>
		public string RawToDisplayStr(int RowSel, int ColSel, double RawData)
		{
			string strData = "";
			double dData = 0;
			int iPlaces = 0;
			UnitVar myUnit = null;

			Init_Units_Limits();

			if(ColSel < 1) myUnit = _row_hdr_unit;
			if(RowSel < 1) myUnit = _col_hdr_unit;
			if(RowSel > 0 && ColSel > 0) myUnit = _data_unit;

			if(myUnit != null)
			{
				dData = myUnit.get_display_value(RawData);
				iPlaces = myUnit.get_decimal_places();
				strData = dData.ToString(get_fmt_str(iPlaces));
			}
			return strData;
		}
	
		/// <summary>
		/// Example: (0,3) with an X axis returns the X axis value at index 3, while (2,0) with a Y
		/// axis returns the Y axis value at index 2.
		/// </summary>
		public double get_raw_data(int RowSel, int ColSel)
		{
			if (RowSel < 1 && _x_axis_var != null) return _x_axis_var.get_raw_data(ColSel);
			if (ColSel < 1 && _y_axis_var != null) return _y_axis_var.get_raw_data(RowSel);
			return _raw_data_array.GetCell(RowSel, ColSel);
		}

		private double get_reply_data(int RowSel, int ColSel)
		{
			return _reply_data_array.GetCell(RowSel, ColSel);
		}
		
		/// <summary>
		/// A header write with a bound axis goes to the axis and is also mirrored into the local
		/// grid. The status update then routes to the same owner and marks it saved.
		/// </summary>
		public void set_raw_data(int RowSel, int ColSel, double RawData)
		{
			if (RowSel < 1 && _x_axis_var != null) _x_axis_var.save_raw_data(ColSel,RawData);
			if (ColSel < 1 && _y_axis_var != null) _y_axis_var.save_raw_data(RowSel,RawData);
			_raw_data_array.SetCell(RowSel, ColSel, RawData);
			SetReplySaved(RowSel, ColSel);
		}

		private void set_reply_data(int RowSel, int ColSel, double RawData)
		{
			_reply_data_array.SetCell(RowSel, ColSel, RawData);
		}

		/// <summary>
		/// In each region the limit object's minimum overrides the unit's. When both row and column
		/// are below 1, the column-header pair is applied last. With neither object the result is
		/// 0.
		/// </summary>
		private double get_raw_min(int RowSel, int ColSel)
		{
			double dLimit = 0;
			Init_Units_Limits();
			if(ColSel < 1)
			{
				if(_row_hdr_unit != null) dLimit = _row_hdr_unit.get_raw_min();
				if(_row_hdr_limit != null) dLimit = _row_hdr_limit.get_raw_min();
			}
			if(RowSel < 1)
			{
				if(_col_hdr_unit != null) dLimit = _col_hdr_unit.get_raw_min();
				if(_col_hdr_limit != null) dLimit = _col_hdr_limit.get_raw_min();
			}
			if(RowSel > 0 && ColSel > 0)
			{
				if(_data_unit != null) dLimit = _data_unit.get_raw_min();
				if(_data_limit != null) dLimit = _data_limit.get_raw_min();
			}
			return dLimit;
		}

		/// <summary>
		/// Uses the same precedence as get_raw_min. With neither object the range collapses to 0 to
		/// 0, so any nonzero value fails CheckRawLimits.
		/// </summary>
		private double get_raw_max(int RowSel, int ColSel)
		{
			double dLimit = 0;
			Init_Units_Limits();
			if(ColSel < 1)
			{
				if(_row_hdr_unit != null) dLimit = _row_hdr_unit.get_raw_max();
				if(_row_hdr_limit != null) dLimit = _row_hdr_limit.get_raw_max();
			}
			if(RowSel < 1)
			{
				if(_col_hdr_unit != null) dLimit = _col_hdr_unit.get_raw_max();
				if(_col_hdr_limit != null) dLimit = _col_hdr_limit.get_raw_max();
			}
			if(RowSel > 0 && ColSel > 0)
			{
				if(_data_unit != null) dLimit = _data_unit.get_raw_max();
				if(_data_limit != null) dLimit = _data_limit.get_raw_max();
			}
			return dLimit;
		}

		/// <summary>
		/// Returns the unit's format code, or "" when there is no unit. GetHexData treats codes
		/// starting with F as floating point.
		/// </summary>
		private string get_format(int RowSel, int ColSel)
		{
			string strCode = "";
			Init_Units_Limits();
			if(ColSel < 1 && _row_hdr_unit != null) strCode = _row_hdr_unit.get_format();
			if(RowSel < 1 && _col_hdr_unit != null) strCode = _col_hdr_unit.get_format();
			if(RowSel > 0 && ColSel > 0 && _data_unit != null) strCode = _data_unit.get_format();
			return strCode;
		}
		
		/// <summary>
		/// Builds "0203;Id;row,col;" followed by the hex of up to four consecutive cells along the
		/// row and a closing ";". From MffVersion 4 on, the run stops at the first cell not loaded,
		/// so (2,5) with only (2,5) and (2,6) loaded yields two values.
		/// </summary>
		public string get_loaded_mff_data(int RowSel, int ColSel, int MffVersion)
		{
			int i = 0;
			string strData = "0203;" + Id + ";" + RowSel.ToString() + "," + ColSel.ToString() + ";";
			while(i++ < 4)
			{
				if(MffVersion >= 4 && !GetReplyLoaded(RowSel,ColSel)) // Writelist for only the data that has been loaded
				{
					break;
				}
				strData += GetHexData(RowSel,ColSel++);
			}
			
			strData += ";";
			return strData;
		}

		/// <summary>
		/// Always emits four cells, (RowSel,ColSel) through (RowSel,ColSel+3), whatever their load
		/// status.
		/// </summary>
		public string get_mff_data(int RowSel, int ColSel)
		{
			int i = 0;
			string strData = "0203;" + Id + ";" + RowSel.ToString() + "," + ColSel.ToString() + ";";
			while(i++ < 4) strData += GetHexData(RowSel,ColSel++);
			strData += ";";
			return strData;
		}

		/// <summary>
		/// Single-cell record; the hex part is left empty when MffVersion is 4 or more and the cell
		/// was never loaded.
		/// </summary>
		public string get_mff_data_cell(int RowSel, int ColSel, int MffVersion)
		{
			string strData = "0203;" + Id + ";" + RowSel.ToString() + "," + ColSel.ToString() + ";";
			if(MffVersion < 4 || GetReplyLoaded(RowSel,ColSel)) // Writelist for only the data that has been loaded
			{
				strData += GetHexData(RowSel,ColSel++);
			}
			strData += ";";
			return strData;
		}

		public string get_loaded_mff_row_header(int ColSel, int MffVersion)
		{
			int i = 0;
			// Row -1 sends every read down the header path while walking four columns from ColSel.
			int RowSel = -1; // x Axis
			string strData = "";
			strData = "0203;" + Id + ";" + RowSel.ToString() + "," + ColSel.ToString() + ";";
			while(i++ < 4)
			{
				if(MffVersion >= 4 && !GetReplyLoaded(RowSel,ColSel))// Writelist for only the data that has been loaded
				{
					break;
				}
				strData += GetHexData(RowSel,ColSel++);
			}
			
			strData += ";";
			return strData;
		}

		public string get_mff_row_header(int ColSel)
		{
			int RowSel = -1; // x Axis
			string strData = "";
			strData = "0203;" + Id + ";" + RowSel.ToString() + "," + ColSel.ToString() + ";"
				+ GetHexData(RowSel, ColSel++)
				+ GetHexData(RowSel, ColSel++)
				+ GetHexData(RowSel, ColSel++)
				+ GetHexData(RowSel, ColSel++)
				+ ";"; 
			return strData;
		}

		public string get_loaded_mff_col_header(int RowSel, int MffVersion)
		{
			int i = 0;
			// Column -1 sends every read down the header path while walking four rows from RowSel.
			int ColSel = -1; // y Axis
			string strData = "";
			strData = "0203;" + Id + ";" + RowSel.ToString() + "," + ColSel.ToString() + ";";
			while(i++ < 4)
			{
				if(MffVersion >= 4 && !GetReplyLoaded(RowSel,ColSel)) // Writelist for only the data that has been loaded
				{
					break;
				}
				strData += GetHexData(RowSel++,ColSel);
			}
			
			strData += ";";
	
			return strData;
		}
	
		public string get_mff_col_header(int RowSel)
		{
			int ColSel = -1; // y Axis
			string strData = "";
			strData = "0203;" + Id + ";" + RowSel.ToString() + "," + ColSel.ToString() + ";"
				+ GetHexData(RowSel++, ColSel)
				+ GetHexData(RowSel++, ColSel)
				+ GetHexData(RowSel++, ColSel)
				+ GetHexData(RowSel++, ColSel)
				+ ";"; 
			return strData;
		}

		/// <summary>
		/// Format codes starting with F pass the double through unchanged. Other codes first
		/// convert to Int64 with Convert.ToInt64, which rounds halves to even, so 2.5 becomes 2.
		/// </summary>
		public string GetHexData(int RowSel, int ColSel)
		{
			string strHex = "";
			int iByteCnt = get_hex_byte_cnt(RowSel, ColSel);
			string strFormat = get_format(RowSel, ColSel);
			double RawData = get_raw_data(RowSel, ColSel);
			if(strFormat.StartsWith("F"))
			{
				strHex = get_hex_string(RawData, iByteCnt);
			} 
			else 
			{
				long lData = System.Convert.ToInt64(RawData);
				strHex = get_hex_string(lData, iByteCnt);
			}
			return  strHex;
		}

		public int get_hex_byte_cnt(int RowSel, int ColSel)
		{
			// The 2-byte default applies when no unit resolves for the cell's region.
			int iByteCnt = 2;
			Init_Units_Limits();
			if(ColSel < 1 && _row_hdr_unit != null) iByteCnt = _row_hdr_unit.get_hex_byte_count();
			if(RowSel < 1 && _col_hdr_unit != null) iByteCnt = _col_hdr_unit.get_hex_byte_count();
			if(RowSel > 0 && ColSel > 0 && _data_unit != null) iByteCnt = _data_unit.get_hex_byte_count();
			return  iByteCnt;
		}

		public double HexToRawData(string strHex, int RowSel, int ColSel)
		{
			double dValue = 0;
			// The cell's format code tells HexToBinary how to read the hex string.
			string strFormat = get_format(RowSel, ColSel);
			dValue = HexToBinary(strHex, strFormat);
			return dValue;
		}

		/// <summary>
		/// Resolves only fields that are still null, so it can run before every conversion, and a
		/// failed lookup is retried on the next call. For each region, a limit named by the unit
		/// string is tried first; if found, its unit id selects the unit, otherwise the string
		/// names the unit directly.
		/// </summary>
		private void Init_Units_Limits()
		{
			if (_str_data_units.Length > 0)
			{
				if (_data_limit == null) _data_limit = ParentProduct.FindLimitVar(_str_data_units);
				if (_data_unit == null)
				{
					if ( _data_limit != null) _data_unit = ParentProduct.FindUnitVar(_data_limit.get_unit_Id());
					else _data_unit = ParentProduct.FindUnitVar(_str_data_units);
				}
			}

			// Header unit names missing from the definition are taken from the bound axis
			// variable. Once that name is non-empty, later calls keep it.
			if (_str_col_hdr_units.Length == 0 && _x_axis_var != null)
				_str_col_hdr_units = _x_axis_var.GetUnitSel();

			if (_str_col_hdr_units.Length > 0)
			{
				if (_col_hdr_limit == null) _col_hdr_limit = ParentProduct.FindLimitVar(_str_col_hdr_units);
				if (_col_hdr_unit == null)
				{
					if ( _col_hdr_limit != null) _col_hdr_unit = ParentProduct.FindUnitVar(_col_hdr_limit.get_unit_Id());
					else _col_hdr_unit = ParentProduct.FindUnitVar(_str_col_hdr_units);
				}
			}

			if (_str_row_hdr_units.Length == 0 && _y_axis_var != null)
				_str_row_hdr_units = _y_axis_var.GetUnitSel();

			if (_str_row_hdr_units.Length > 0)
			{
				if (_row_hdr_limit == null) _row_hdr_limit = ParentProduct.FindLimitVar(_str_row_hdr_units);
				if (_row_hdr_unit == null)
				{
					if ( _row_hdr_limit != null) _row_hdr_unit = ParentProduct.FindUnitVar(_row_hdr_limit.get_unit_Id());
					else _row_hdr_unit = ParentProduct.FindUnitVar(_str_row_hdr_units);
				}
			}
		}

		/// <summary>
		/// break leaves only the inner loop, so if several page tables list the Id, the last one
		/// wins. The result is "" when none does.
		/// </summary>
		private string GetTabSel(string strId)
		{
			string strResult = "";

			// Need to find Tab with defined table

			foreach(PageTable pt in ParentProduct.TablePageList) 
			{
				if(pt != null)
				{
					foreach(string page in pt.strVarList)
					{
						if(page == strId)
						{
							strResult = pt.strSelectedTab;
							break;
						}
					}
				}
			}
			return strResult;
		}

		public string GetTableHelp()
		{
			return strHelp;
		}

		/// <summary>
		/// Header status lives in the axis variable when one is bound; otherwise it lives in the
		/// local grid.
		/// </summary>
		private double GetReplyStatus(int RowSel, int ColSel)
		{
			if (RowSel < 1 && _x_axis_var != null) return _x_axis_var.get_reply_status(ColSel);
			if (ColSel < 1 && _y_axis_var != null) return _y_axis_var.get_reply_status(RowSel);
			return _reply_status_array.GetCell(RowSel, ColSel);
		}

		private void SetReplyStatus(int RowSel, int ColSel, int MyStatus)
		{
			// Unlike set_raw_data, this else chain writes to exactly one owner.
			if (RowSel < 1 && _x_axis_var != null) _x_axis_var.set_reply_status(ColSel,MyStatus);
			else if (ColSel < 1 && _y_axis_var != null) _y_axis_var.set_reply_status(RowSel,MyStatus);
			else _reply_status_array.SetCell(RowSel, ColSel, MyStatus);
		}


		private Boolean GetReplyValidated(int RowSel, int ColSel)
		{
			double dVal = GetReplyStatus(RowSel, ColSel);
			// Only exactly 2 counts; a saved cell (3) is not validated.
			if(dVal == 2) return true;
			return false; // note: if reply then loaded and validated
		}

		/// <summary>
		/// Drops validated or saved cells back to loaded (1); cells at 0 stay unloaded.
		/// </summary>
		public void ClearReplyStatus(int RowSel, int ColSel)
		{
			double dVal = GetReplyStatus(RowSel, ColSel);
			if(dVal > 1) SetReplyStatus(RowSel,ColSel,1);	
		}

		/// <summary>
		/// Covers the headers too, which for bound axes lowers the axis variable's status.
		/// </summary>
		public void ClearReplyStatus()
		{
			for(int r = 0; r <= _row_cnt; r++)
				for(int c = 0; c <= _col_cnt; c++) ClearReplyStatus(r,c);

		}

		private void set_reply_validated(int RowSel, int ColSel)
		{
			double dVal = GetReplyStatus(RowSel, ColSel);
			if(dVal < 2) SetReplyStatus(RowSel,ColSel,2);	
		}

		/// <summary>
		/// Raises any lower status to 3; set_raw_data calls this for every write.
		/// </summary>
		public void SetReplySaved(int RowSel, int ColSel)
		{
			double dVal = GetReplyStatus(RowSel, ColSel);
			if(dVal < 3) SetReplyStatus(RowSel,ColSel,3);	
		}
	
		/// <summary>
		/// Any status of 1 or more counts, so validated and saved cells are also loaded.
		/// </summary>
		public Boolean GetReplyLoaded(int ReqRow, int ReqCol)
		{
			double dVal = GetReplyStatus(ReqRow,ReqCol);
			if(dVal >= 1) return true;
			return false;
		}

		public Boolean GetReplySaved(int ReqRow, int ReqCol)
		{
			double dVal = GetReplyStatus(ReqRow,ReqCol);
			if(dVal == 3) return true;
			return false;
		}


	}
}
