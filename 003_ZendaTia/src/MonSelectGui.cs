using System;
using System.ComponentModel;

namespace ZendaTia
{
	/// <summary>
	/// A row of the monitor and gage select grids. The grid makes one column per public property,
	/// so the properties are only Selected and Name, in that order.
	/// </summary>
	public class MonSelectGui : INotifyPropertyChanged
	{
		private ProductForm ParentProduct;
		public string strVariable;
		public int OrigIndex;		//position in the list as built, for the unsorted order
		private bool _Selected;
		private string _Name = "";
		public event PropertyChangedEventHandler PropertyChanged;

		public MonSelectGui(ProductForm MyProduct, string MyVariable, int MyIndex)
		{
			ParentProduct = MyProduct;
			strVariable = MyVariable;
			OrigIndex = MyIndex;
		}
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
