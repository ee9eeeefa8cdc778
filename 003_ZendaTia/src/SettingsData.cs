/*
 * Holds one value row of a settings page as a bindable item whose Function, Value and Units raise
 * PropertyChanged when they change, so a bound view updates. SetValue loads a raw data string into
 * Value. GetSetVar finds the row's setting variable through the parent page's product once and
 * keeps it for later calls.
 */
using System.ComponentModel;

namespace ZendaTia
    {
    public class SettingsData: INotifyPropertyChanged
        {
        public string strVariable = "";
        private string _Function = "";
        private string _Value = "";
        private string _Units = "";

        public PageSettings ParentPage;
        private SettingVar SetVariable;
        public int RowIndex;

        public SettingsData(string MySetSel, PageSettings MyParent, int MyRow)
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
                // Null becomes an empty string before the comparison, so assigning null over empty
                // text fires no event.
                if (value == null)
                    { value = ""; }
                if (value != _Function)
                    {
                    _Function = value;
                    NotifyPropertyChanged("Function");
                    }
                }
            }

        public string Value
            {
            get
                {
                // SetValue can store null directly, so this check turns that into an empty string
                // on the next read.
                if (_Value == null)
                    { _Value = ""; }
                return _Value;
                }
            set
                {
                if (value == null)
                    { value = ""; }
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
        /// Unlike the Value setter, this skips both the null coercion and the equality test: the
        /// string is stored as given and the event is raised every time, so a listener rereads
        /// Value even when it is unchanged.
        /// </summary>
        public void SetValue(string strData)
            {
            _Value = strData;
            NotifyPropertyChanged("Value");
            }

        public SettingVar GetSetVar()
            {
            // The result is kept after the first non-null lookup. ParentPage must be set, since it
            // is dereferenced here without a check.
            if (SetVariable == null)
                {
                SetVariable = ParentPage.ParentProduct.FindSettingVar(strVariable);
                }
            return SetVariable;
            }
        }
    }
