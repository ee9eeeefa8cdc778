using System;
using System.ComponentModel;

namespace ZendaTia
{
	/// <summary>
	/// A row of the monitor data grid. The grid makes one column per public property, so the
	/// properties are only Name, Value and Units, in that order.
	/// </summary>
	public class MonDataGui : INotifyPropertyChanged
	{
		private ProductForm ParentProduct;
		public string strVariable;
		public int OrigIndex;		//position in the list as built, for the unsorted order
		private string _Name = "";
		private string _Value = "";
		private string _Units = "";
		public event PropertyChangedEventHandler PropertyChanged;

		public MonDataGui(ProductForm MyProduct, string MyVariable, int MyIndex)
		{
			ParentProduct = MyProduct;
			strVariable = MyVariable;
			OrigIndex = MyIndex;
		}
		/// <summary>
		/// Unless set, the monitor variable's display name, or its Id while it is not defined yet.
		/// </summary>
		public string Name
		{
			get
			{
				if (_Name.Length > 0) { return _Name; }
				MonitorVar MyVar = GetMonitorVar();
				if (MyVar != null) { return MyVar.get_display_name(); }
				return strVariable;
			}
			set
			{
				if (value != _Name)
				{
					_Name = value;
					NotifyPropertyChanged("Name");
				}
			}
		}
		public string Value
		{
			get { return _Value; }
			set
			{
				if (value != _Value)
				{
					_Value = value;
					NotifyPropertyChanged("Value");
				}
			}
		}
		public string Units
		{
			get { return _Units; }
			set
			{
				if (value != _Units)
				{
					_Units = value;
					NotifyPropertyChanged("Units");
				}
			}
		}
		public MonitorVar GetMonitorVar()
		{
			return ParentProduct.FindMonitorVar(strVariable);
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
