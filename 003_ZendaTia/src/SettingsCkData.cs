/*
 * Holds one checkbox row of a settings page as a bindable item whose Function, Selected and Units
 * raise PropertyChanged when they change, so a bound view updates. SetValue turns a raw data
 * string into the Selected flag. GetSetVar finds the row's setting variable through the parent
 * page's product on first use and keeps it.
 */
using System.ComponentModel;

namespace ZendaTia
    {
    public class SettingsCkData : INotifyPropertyChanged
        {
        public string strVariable = "";
        private string _Function = "";
        private bool _Selected;
        private string _Units = "";

        public PageSettings ParentPage;
        private SettingVar SetVariable;
        public int RowIndex;

        /// <summary>
        /// Only stores the row's variable name, owning page and row position; no lookup happens
        /// until GetSetVar is called.
        /// </summary>
        public SettingsCkData(string MySetSel, PageSettings MyParent, int MyRow)
            {
            ParentPage = MyParent;
            strVariable = MySetSel;
            RowIndex = MyRow;
            }

        public string Function
            {
            get
                {
                if (_Function == null)
                    { _Function = ""; }
                return _Function;
                }
            set
                {
                // Null is turned into an empty string before the comparison, so assigning null
                // over empty text raises no event.
                if (value == null)
                    { value = ""; }
                if (value != _Function)
                    {
                    _Function = value;
                    NotifyPropertyChanged("Function");
                    }
                }
            }

        public bool Selected
            {
            get
                {
                return _Selected;
                }
            set
                {
                if (value != _Selected)
                    {
                    _Selected = value;
                    NotifyPropertyChanged("Selected");
                    }
                }
            }

        public string Units
            {
            get
                {
                if (_Units == null)
                    { _Units = ""; }
                return _Units;
                }
            set
                {
                if (value == null)
                    { value = ""; }
                if (value != _Units)
                    {
                    _Units = value;
                    NotifyPropertyChanged("Units");
                    }
                }
            }

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string name)
            {
            if (PropertyChanged != null)
                {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
                }
            }

        /// <summary>
        /// Only the exact string "0" clears the box; "1", "2" or even an empty string set it. The
        /// field is written directly and the event is raised every time, even when the flag did not
        /// change.
        /// </summary>
        public void SetValue(string strData)
            {
            if (strData != "0")
                { _Selected = true; }
            else
                { _Selected = false; }
            NotifyPropertyChanged("Selected");
            }

        public SettingVar GetSetVar()
            {
            // A null lookup result is not kept, so a later call searches again.
            if (SetVariable == null)
                {
                SetVariable = ParentPage.ParentProduct.FindSettingVar(strVariable);
                }
            return SetVariable;
            }
        }
    }
