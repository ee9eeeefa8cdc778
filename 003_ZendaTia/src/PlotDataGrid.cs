/*
 * Holds the row objects for a plot page's grids: PlotTrace carries one trace's edit, view and
 * color flags and its display name, PlotData one row of x/y cell text with a color per cell, and
 * PlotSettingData one setting's function, value and units. Every property setter raises
 * PropertyChanged only when the new value differs, so listeners hear each real change once.
 * Set_X_Data, Set_Y_Data and SetValue instead write the field directly and always notify. PlotData
 * also recolors its own cell in the parent page's DataGridView, using Row as the row index and 0
 * or 1 as the column.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZendaTia
{
	public class PlotTrace : System.ComponentModel.INotifyPropertyChanged
	{
		public PagePlot ParentPage;
		public int _TraceNumber;        //from main data file
		public bool ImportedCsv;        //if using csv trace file
		private bool _TraceEdit;        //if trace is selected for edit
		private bool _TraceView;        //if trace is checked for view
		private bool _FakeColor;     //if munge colors.
		private string _TraceName = "";         //from id_page_pt.csv, may not be set and is dangerous
		private string _MffTraceName = "";         //from MFF, used as name if _TraceName not set
		private TraceVar _RefTraceVar;
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		//Constructor for each trace
		public PlotTrace(int MyTraceNumber, string MyTraceName, PagePlot MyParent, TraceVar MyVariable)
		{
			ParentPage = MyParent;
			_TraceNumber = MyTraceNumber;
			_MffTraceName = MyTraceName;
			_RefTraceVar = MyVariable;
			// The fields already default to false, so these setters raise no event here; with no
			// handler attached yet, nothing would hear one anyway.
			Select = false;
			View = false;
			_FakeColor = false;
			_TraceEdit = false;
		}
		public bool Select		//If this trace is selected for edit
		{
			get
			{
				return _TraceEdit;
			}
			set
			{
				if (value != _TraceEdit)
				{
					_TraceEdit = value;
					NotifyPropertyChanged("Select");
				}
			}
		}
		public bool View		//If this trace is checked for view
		{
			get
			{
				return _TraceView;
			}
			set
			{
				if (value != _TraceView)
				{
					_TraceView = value;
					NotifyPropertyChanged("View");
				}
			}
		}
		public bool Color		//If colors are munged
		{
			get
			{
				return _FakeColor;
			}
			set
			{
				if (value != _FakeColor)
				{
					_FakeColor = value;
					NotifyPropertyChanged("Color");
				}
			}
		}

		public string Name				//Name that user sees
		{
			get
			{
				// A non-empty user name wins; setting Name to "" makes the getter fall back to the
				// MFF name again.
				if (_TraceName.Length > 0) { return _TraceName; }
				return _MffTraceName;
			}
			set
			{
				if (value != _TraceName) 
				{ 
					_TraceName = value; 
					NotifyPropertyChanged("Name");
				}
			}
		}					
		private void NotifyPropertyChanged(string ColName)
		{
			if (this.PropertyChanged != null)
			{
				this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(ColName));
			}
		}
		public void SetTraceEdit(bool EditSel)
		{
			// The Select setter already skips equal values, so this check only saves a call.
			if (Select != EditSel) { Select = EditSel; }
		}
		
		public TraceVar GetTraceVar()
		{
			return _RefTraceVar;
		}
		public void SetTraceVar(TraceVar MyTraceVar)
		{
			_RefTraceVar = MyTraceVar;
		}
	}

	public class PlotData : System.ComponentModel.INotifyPropertyChanged
	{
		public PagePlot ParentPage;
		public int Row;
		private string _x_data = "";
		private string _y_data = "";
		string x_color = "Black";
		string y_color = "Black";
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		public PlotData(string MyX, string MyY, PagePlot MyParent, int MyRow, 
										string strColorX, string strColorY)
		{
			// Nulls become "" before the setters run, and the colors are only stored, not applied
			// to the grid, since Row and ParentPage are not yet set.
			if (MyX == null) { MyX = ""; }
			if (MyY == null) { MyY = ""; }
			X_Data = MyX;
			Y_Data = MyY;
			ParentPage = MyParent;
			Row = MyRow;
			x_color = strColorX;
			y_color = strColorY;
		}
		public string X_Data
		{
			get 
			{
				// Repairs a null that Set_X_Data can store, so readers always get a string.
				if (_x_data == null) { _x_data = ""; }
				return _x_data; 
			}
			set 
			{
				if (value == null) { value = ""; }
				if (_x_data != value) 
				{
					_x_data = value;
					NotifyPropertyChanged("X_Data");
				}
			}
		}
		public string Y_Data
		{
			get
			{
				if (_y_data == null) { _y_data = ""; }
				return _y_data;
			}
			set
			{
				if (value == null) { value = ""; }
				if (_y_data != value)
				{
					_y_data = value;
					NotifyPropertyChanged("Y_Data");
				}
			}
		}
		private void NotifyPropertyChanged(string ColName)
		{
			if (this.PropertyChanged != null)
			{
				this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(ColName));
			}
		}

		public void Set_X_Data(string MyData, string strColor)
		{
			// Writes the field directly, skipping the null and equality checks, so a notification
			// is sent even when nothing changed.
			_x_data = MyData;
			x_color = strColor;
			SetGridFontColor(0, strColor);
			NotifyPropertyChanged("X_Data");
		}
		public void Set_Y_Data(string MyData, string strColor)
		{
			_y_data = MyData;
			y_color = strColor;
			SetGridFontColor(1, strColor);
			NotifyPropertyChanged("Y_Data");
		}
		/// <summary>
		/// Column 0 is X and 1 is Y; returns silently with no page, no grid, or a Row or column
		/// past the grid's counts. The match is case-sensitive: "Red" gives red, while "red" or
		/// "Black" gives black.
		/// </summary>
		public void SetGridFontColor(int MyCol, string strColor)
		{
			if (ParentPage == null) { return; }
			System.Windows.Forms.DataGridView MyGrid = ParentPage.PlotDataGrid;
			if (MyGrid == null) { return; }
			if ((Row >= MyGrid.RowCount) || (MyCol >= MyGrid.ColumnCount)) { return; }
			Color fontColor = Color.Black;
			if (strColor.StartsWith("R")) { fontColor = Color.Red; }
			MyGrid[MyCol, Row].Style.ForeColor = fontColor;
		}
	}

	public class PlotSettingData : System.ComponentModel.INotifyPropertyChanged
	{
		public PagePlot ParentPage;
		public string strVariable = "";
		private string _Func = "";
		private string _Value = "";
		private string _Units = "";
		private SettingVar SetVariable;
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// SetVariable stays null until GetSetVar resolves it by name.
		/// </summary>
		public PlotSettingData(string MySetVar, PagePlot MyParent)
		{
			ParentPage = MyParent;
			strVariable = MySetVar;
		}
		public string Func
		{
			get 
			{
				if (_Func == null) { _Func = ""; }
				return _Func; 
			}
			set 
			{
				if (value == null) { value = ""; }
				if (value != _Func) 
				{
					_Func = value;
					NotifyPropertyChanged("Func");
				}
			}
		}
		public string Value
		{
			get
			{
				if (_Value == null) {  _Value = ""; }
				return _Value;
			}
			set
			{
				if (value == null) { value = ""; }
				if (value != _Value)
				{
					_Value = value;
					NotifyPropertyChanged("Value");
				}
			}
		}
		public string Units
		{
			get
			{
				if (_Units == null) { _Units = ""; }
				return _Units;
			}
			set
			{
				if (value == null) { value = ""; }
				if (value != _Units)
				{
					_Units = value;
					NotifyPropertyChanged("Units");
				}
			}
		}
		private void NotifyPropertyChanged(string name)
		{
			if (PropertyChanged != null) 
				PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(name));
		}
		public void SetValue(string strData)
		{
			// Unlike the Value setter, a null is stored as is (the getter turns it into "") and
			// the event fires even for an unchanged value.
			_Value = strData;
			NotifyPropertyChanged("Value");
		}
		public SettingVar GetSetVar()
		{
			// The lookup result is cached; if FindSettingVar returns null, the lookup runs again
			// on the next call. ParentPage and its ParentProduct must be set by then.
			if (SetVariable == null)
			{
				SetVariable = ParentPage.ParentProduct.FindSettingVar(strVariable);
			}
			return SetVariable;
		}
	}
}
