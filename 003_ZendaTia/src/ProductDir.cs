/*
 * Two classes hold one product's part number, description, serial number and connection status so
 * that GUI controls can bind to them through INotifyPropertyChanged. ProductDir also holds the
 * port strings, a sub-port flag, a no-application flag and a topped flag, and a reference to an
 * open ProductForm, which close() shuts down and GetMenuText() reads. ProductSelect is built from
 * a ProductDir and copies its four display values and its form reference at that moment, then
 * keeps its own state and raises its own change events.
 */
using ZendaTia;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using System.Web.Services.Protocols;
using System.Security.Cryptography.X509Certificates;

namespace ZendaTia
{
    /// <summary>
    /// this class stores details on a MSD directory entry for use
    /// in the main menu window
    /// </summary>
    public class ProductDir : INotifyPropertyChanged
    {
        private bool _Selected;
        /// <summary>
        /// Null until some caller assigns an open form. close() and GetMenuText() both check it for
        /// null before using it.
        /// </summary>
        public ProductForm product_form;  // product form corresponding to this product, if open
        public bool SubPort;

        // for phones where multiple sub-ports are support but
        // some are not listed
        private bool NoApplication_pdir;

        // flag to indicate product has been topped
        private bool _Topped;

        /// <summary>
        /// Bound controls subscribe here. It is raised only from NotifyPropertyChanged, and only
        /// when a bound property's value actually changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        // variables for gui
        private string _ProductPn = "";
        private string _Part_Description = "";
        private string _ProductSn = "";
        private string _Connect_Status = "";
        private string _Connect_Status_Description = "";

        public string ActiveComPort = "";
        public string AllComPorts = "";

        // a string representation of object, used to set top-level menu text
        public string strMenuText = "";

        /// <summary>
        /// constructor #1
        /// </summary>
        /// <param name="Part_Number"></param>
        /// <param name="Part_Description"></param>
        /// <param name="Serial_Number"></param>
        /// <param name="Connect_Status"></param>
        public ProductDir(string Part_Number, string Part_Description, string Serial_Number, string Connect_Status, string strComPort, bool MySub, string strAllPorts)
        {
            // Backing fields are written directly, so construction raises no PropertyChanged
            // events. Null arguments are stored as given because the setters' null-to-empty rule
            // is skipped.
            _Selected = false;
            _ProductPn = Part_Number;
            _Part_Description = Part_Description;
            _ProductSn = Serial_Number;
            _Connect_Status = Connect_Status;
            ActiveComPort = strComPort;

            // This first text has no '&' prefix. GetMenuText() replaces it with the '&P/N' form
            // whenever it is called.
            strMenuText = "P/N " + Part_Number + ", S/N " + Serial_Number;
            SubPort = MySub;
            AllComPorts = strAllPorts;
        }


        /// <summary>
        /// constructor #2
        /// </summary>
        public ProductDir()
        {
            // strMenuText is not set here, so it keeps its "" initializer until GetMenuText() is
            // called.
            _Selected = false;
            _ProductPn = "";
            _Part_Description = "";
            _ProductSn = "";
            _Connect_Status = "";
            ActiveComPort = "";
            SubPort = false;
            AllComPorts = "";
        }

        /// <summary>
        /// close the product form associated 
        /// with this directory entry, if open
        /// </summary>
        public void close()
        {
            // Without a form nothing happens. Otherwise the form is closed and then disposed.
            if (product_form != null)
            {
                product_form.Close();
                product_form.Dispose();
            }
        }

        /// <summary>
        /// inidcate that product has no corresponding application
        /// </summary>
        /// <param name="status"></param>
        public void SetNoApp(bool status)
        {
            // An OR, so the flag can be raised but never lowered here. For example, SetNoApp(true)
            // followed by SetNoApp(false) leaves it true. Only ClearNoApp or CopyNoApp can reset
            // it.
            NoApplication_pdir |= status;
        }

        /// <summary>
        /// clear the no application flag
        /// </summary>
        public void ClearNoApp()
        {
            NoApplication_pdir = false;
        }

        /// <summary>
        /// copy no application flag from another instance
        /// </summary>
        public void CopyNoApp(bool status)
        {
            // Unlike SetNoApp, this overwrites the flag outright, so passing false clears it.
            NoApplication_pdir = status;
        }

        /// <summary>
        /// get no application flag status
        /// </summary>
        /// <returns></returns>
        public bool GetNoApp()
        {
            return NoApplication_pdir;
        }

        /// <summary>
        /// set the topped flag
        /// </summary>
        /// <param name="status"></param>
        public void SetTopped(bool status)
        {
            _Topped = status;
        }

        /// <summary>
        /// get the status of the topped flag
        /// </summary>
        /// <returns></returns>
        public bool GetTopped()
        {
            return _Topped;
        }

        /// <summary>
        /// Rebuilds strMenuText from the current part and serial numbers, stores it and returns it.
        /// The leading '&amp;' makes 'P' the mnemonic in Windows Forms menu text.
        /// </summary>
        public string GetMenuText()
        {
            // A serial number of exactly "File" selects the file-based label. Here the form's
            // FileGuiName replaces the serial number, or an empty name is used when no form is
            // open.
            if (_ProductSn == "File")
            {
                string strName = "";

                if (product_form != null)
                {
                    strName = product_form.FileGuiName;
                }

                // Part number 123 with form name "abc" gives "&P/N 123  abc". Without a form it
                // gives "&P/N 123  " with trailing spaces.
                strMenuText = "&P/N " + _ProductPn + "  " + strName;
            }
            else
            {
                // Part number 123 and serial number 456 give "&P/N 123, S/N 456".
                strMenuText = "&P/N " + _ProductPn + ", S/N " + _ProductSn;
            }

            return strMenuText;
        }

        ///
        /// gui stuff
        ///
        /// 
        public bool Selected  // reference to the selected checkbox
        {
            get { return _Selected; }
            set
            {
                // Notifies only on a real change, so setting the current value again raises no
                // event.
                if (value != _Selected)
                {
                    _Selected = value;
                    NotifyPropertyChanged("Selected");
                }
            }
        }

        public string ProductPn // Part_Number
        {
            get { return _ProductPn; }
            set
            {
                // Null is normalized to "" before comparing, so the getter never returns null
                // after a set. Setting null when the value is already "" raises nothing.
                if (value == null) value = "";

                if (value != _ProductPn)
                {
                    _ProductPn = value;
                    NotifyPropertyChanged("ProductPn");
                }
            }
        }

        public string Part_Description // Part_Description
        {
            get { return _Part_Description; }
            set
            {
                if (value == null) value = "";

                if (value != _Part_Description)
                {
                    _Part_Description = value;
                    NotifyPropertyChanged("Part_Description");
                }
            }
        }

        public string ProductSn // Serial_Number
        {
            get { return _ProductSn; }
            set
            {
                if (value == null) value = "";

                if (value != _ProductSn)
                {
                    _ProductSn = value;
                    NotifyPropertyChanged("ProductSn");
                }
            }
        }

        public string Connect_Status // Connect_Status
        {
            get { return _Connect_Status; }
            set
            {
                if (value == null) value = "";

                if (value != _Connect_Status)
                {
                    _Connect_Status = value;
                    NotifyPropertyChanged("Connect_Status");
                }
            }
        }

        /// <summary>
        /// The names passed in are the exact property names, which bound controls match to know
        /// which value to refresh. With no subscribers the event is null and nothing is raised.
        /// </summary>
        private void NotifyPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }

    /// <summary>
    /// Carries the same four bound values as ProductDir but without the flags, ports or menu text.
    /// </summary>
    public class ProductSelect : INotifyPropertyChanged
    {
        public ProductForm product_form;  // product form corresponding to this product, if open

        public event PropertyChangedEventHandler PropertyChanged;

        // variables for gui
        private string _ProductPn = "";
        private string _Part_Description = "";
        private string _ProductSn = "";
        private string _Connect_Status = "";

        /// <summary>
        /// Values are copied through the source's getters at construction. Later changes on either
        /// object do not reach the other, and neither raises events for the other.
        /// </summary>
        public ProductSelect(ProductDir MyDir)
        {
            _ProductPn = MyDir.ProductPn;
            _Part_Description = MyDir.Part_Description;
            _ProductSn = MyDir.ProductSn;
            _Connect_Status = MyDir.Connect_Status;
            // This copies the reference, so both objects point at the same form. Closing it
            // through ProductDir.close() affects what this one holds.
            product_form = MyDir.product_form;
        }

        public string ProductPn // Part_Number
        {
            get { return _ProductPn; }
            set
            {
                // Same rule as ProductDir: null becomes "" and only a real change raises
                // PropertyChanged.
                if (value == null) value = "";

                if (value != _ProductPn)
                {
                    _ProductPn = value;
                    NotifyPropertyChanged("ProductPn");
                }
            }
        }

        public string Part_Description // Part_Description
        {
            get { return _Part_Description; }
            set
            {
                if (value == null) value = "";

                if (value != _Part_Description)
                {
                    _Part_Description = value;
                    NotifyPropertyChanged("Part_Description");
                }
            }
        }

        public string ProductSn // Serial_Number
        {
            get { return _ProductSn; }
            set
            {
                if (value == null) value = "";

                if (value != _ProductSn)
                {
                    _ProductSn = value;
                    NotifyPropertyChanged("ProductSn");
                }
            }
        }

        public string Connect_Status // Connect_Status
        {
            get { return _Connect_Status; }
            set
            {
                if (value == null) value = "";

                if (value != _Connect_Status)
                {
                    _Connect_Status = value;
                    NotifyPropertyChanged("Connect_Status");
                }
            }
        }

        /// <summary>
        /// Raises this instance's own event, separate from any ProductDir it was copied from.
        /// </summary>
        private void NotifyPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }
}
