using System;
using System.ComponentModel;

namespace ZendaTia
{
	/// <summary>
	/// A row of the monitor-plot grid, one per channel. The grid makes one column per public
	/// property and FormMonPlot addresses them by index, so the properties are only these six,
	/// in this order. A new row is selected, so its channel is drawn.
	/// </summary>
	public class MonPlotGui : INotifyPropertyChanged
	{
		private bool _Selected = true;
		private string _Name = "";
		private string _Data = "";
		private string _CursorOne = "";
		private string _CursorTwo = "";
		private string _DeltaY = "";
		public event PropertyChangedEventHandler PropertyChanged;

		public bool Selected
		{
			get { return _Selected; }
			set
			{
				if (value != _Selected)
				{
					_Selected = value;
					NotifyPropertyChanged("Selected");
				}
			}
		}
		public string Name
		{
			get { return _Name; }
			set
			{
				if (value != _Name)
				{
					_Name = value;
					NotifyPropertyChanged("Name");
				}
			}
		}
		public string Data
		{
			get { return _Data; }
			set
			{
				if (value != _Data)
				{
					_Data = value;
					NotifyPropertyChanged("Data");
				}
			}
		}
		public string CursorOne
		{
			get { return _CursorOne; }
			set
			{
				if (value != _CursorOne)
				{
					_CursorOne = value;
					NotifyPropertyChanged("CursorOne");
				}
			}
		}
		public string CursorTwo
		{
			get { return _CursorTwo; }
			set
			{
				if (value != _CursorTwo)
				{
					_CursorTwo = value;
					NotifyPropertyChanged("CursorTwo");
				}
			}
		}
		public string DeltaY
		{
			get { return _DeltaY; }
			set
			{
				if (value != _DeltaY)
				{
					_DeltaY = value;
					NotifyPropertyChanged("DeltaY");
				}
			}
		}
		private void NotifyPropertyChanged(string ColName)
		{
			if (this.PropertyChanged != null)
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(ColName));
			}
		}
	}
}
