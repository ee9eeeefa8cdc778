/*
 * Decides whether a screen is enabled by evaluating an equation through the parent's algebra and
 * treating any nonzero result as enabled. enable_changed reports changes in that result to the
 * caller. GetEnableMsg turns a simple name=value equation into instructions that name the setting,
 * the value to choose and the location of its tab.
 */
using System;

namespace ZendaTia
{
    public class EnableVar : Variable
    {
        private string strEquation = "";

        private bool DisplayEnable;
        private bool OldEnable;
        private bool OldValid = false;

        public EnableVar(String strPgn, ProductForm MyParent)
        {
            _prefix = 'E';
            ParentProduct = MyParent;

            string[] str_array = strPgn.Split(';');
            if (str_array.Length > 1)
            {
                Id = str_array[1];
            }
            if (str_array.Length > 2)
            {
                strEquation = str_array[2];
            }
        }

        /// <summary>
        /// Recomputed on every call; an empty equation means disabled.
        /// </summary>
        public bool is_enabled()
        {
            if (strEquation.Length > 0)
            {
                cXyList MyList = ParentProduct.ProductAlgebra.CalcVarMath(strEquation);
                DisplayEnable = (MyList.Value != 0.0);
                return (DisplayEnable);
            }
            return (false);
        }


        /// <summary>
        /// True on the first call, and afterwards only when the result differs from the previous
        /// call's.
        /// </summary>
        public bool enable_changed()
        {
            bool bRetVal = false;
            bool ChkEnable = is_enabled();
            if (ChkEnable != OldEnable || OldValid == false)
            {
                OldEnable = ChkEnable;
                OldValid = true;
                bRetVal = true;
            }
            return (bRetVal);
        }

        public String GetEnableMsg()
        {
            String strTemp = "";
            if (strEquation.Length > 0)
            {
                if(strEquation.Contains("="))
                {
                    // Only the first two parts are used, so "A=B=C" reads as setting "A" and value
                    // "B".
                    String[] strArray = strEquation.Split(new char[] {'='});
                    if (strArray.Length >= 2)
                    {
                        String strEquName = strArray[0];
                        String strEquVal = strArray[1];
                        SettingVar settingVar = ParentProduct.FindSettingVar(strEquName);
                        if(settingVar != null)
                        {
                            String strCombo = settingVar.get_combo_text();
                            if (strCombo.Length > 0)
                            {
                                String[] strComboArray = strCombo.Split(new char[] { ',' });
                                int ind;
                                ind = 0;
                                // When the setting has combo text, the numeric value picks the
                                // entry to show: value "1" with combo text "Off,On" shows "On",
                                // and an index outside the list leaves the number.
                                Int32.TryParse(strEquVal, out ind);
                                if ((ind >= 0) && (strComboArray.Length > ind))
                                {
                                    strEquVal = strComboArray[ind];
                                }
                            }
                            String strTemp1;
                            String strTemp2;
                            strTemp1 = settingVar.get_display_name();
                            strTemp2 = ParentProduct.FindFullTabNumbers(strEquName);
                            String strTemp3 = ParentProduct.FindTabText(strTemp2);
                            // No message is built when the setting has no display name or isn't
                            // found.
                            if (strTemp1.Length > 0)
                            {
                                strTemp = ("To enable this screen.\nSet   \"" + strTemp1 +
                                    "\"   to   \"" + strEquVal + "\".\nTab location   " + strTemp2 + "\n" + strTemp3 );
                            }
                        }
                    }
                }
            }
            return (strTemp);
        }
    }//EnableVar
}
