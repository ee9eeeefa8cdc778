/*
 * A Variable with prefix 'R' and the given Id, owned by a ProductForm, that only stores a tab text
 * string and a tab location string through paired getters and setters.
 */
using System.Windows.Forms;

namespace ZendaTia
{
	public class TabVariable : Variable
	{
		private string TabText = "";
		private string strLocation = "";

		public TabVariable(string strVar, ProductForm MyParent) : base()
		{
			_prefix = 'R';
			ParentProduct = MyParent;
			Id = strVar; 
		}

		public string GetTabText()
		{
			return TabText;
		}

		public void SetTabText(string strText)
		{
			TabText = strText;
		}

		public void SetTabLocation(string MyLocation)
		{
			strLocation = MyLocation;
		}

		public string GetTabLocation()
		{
			return strLocation;
		}

	}
}
