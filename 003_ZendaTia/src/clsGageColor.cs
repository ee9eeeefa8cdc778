using System.Collections.Generic;
using System.Drawing;

namespace ZendaTia
{
    /// <summary>
    /// Back colors of monitored variables for gage boxes
    /// </summary>
    public class cGageColor
    {
        #region Variable Definitions

        /// <summary>
        /// Holds only variables with their own colour; a variable absent from the list shows
        /// DefaultColor, so removing an entry is how it goes back to default.
        /// </summary>
        private
            List<cMonColor> MonColorList;

        // This is the default Back Color for Gage Boxes when first creating them
        private
            Color DefaultColor = Color.FromArgb(0, 0, 160);

        #endregion
        #region Public Methods
        public cGageColor()
        {

            MonColorList = new List<cMonColor>();
        }

        public Color GetColor(string strVar)
        {
            Color clrTemp = DefaultColor;

            // Find the color and return it
            foreach (cMonColor MyColor in MonColorList)
            {
                // Names are matched with ordinal, case-sensitive string equality, so "Temp" and
                // "temp" get separate colours.
                if(strVar == MyColor.strMonitor)
                {
                    clrTemp = MyColor.BackColor;
                    break;
                }
            }
            return (clrTemp);
        }

        /// <summary>
        /// Return the Default Color
        /// </summary>
        public Color GetDefaultColor()
        {
            return (DefaultColor);
        }

        /// <summary>
        /// Sets a Monitored Variables back color
        /// </summary>
        /// <param name="strVar">The name of the monitored variable</param>
        /// <param name="MyColor">The new color</param>
        public void SetColor(string strVar, Color MyColor)
        {
            // Find the color and change it
            foreach (cMonColor gColor in MonColorList)
            {
                // Is this the variable the user selected
                if (strVar == gColor.strMonitor)
                {
                    // An existing entry is changed in place, so each variable has at most one
                    // entry and GetColor's first match is the only match.
                    gColor.BackColor = MyColor;
                    return;
                }
            }
            // Not found so let's add a new item to the MonColorlist
            MonColorList.Add(new cMonColor(strVar, MyColor));
        }

        /// <summary>
        /// Sets a monitored variable back to default color
        /// </summary>
        public void SetDefaultColor(string strVar)
        {
            // Find the color and change it
            foreach (cMonColor gColor in MonColorList)
            {
                // Is this the variable the user selected
                if (strVar == gColor.strMonitor)
                {
                    // Removing inside the foreach is only valid because the method returns at
                    // once; continuing the loop after Remove would throw, since the enumerator is
                    // invalidated.
                    MonColorList.Remove(gColor);
                    return;
                }
            }
        }
        

        /// <summary>
        /// Reset All Colors to the default color
        /// </summary>
        public void SetDefaultColors()
        {
            // Emptying the list makes every variable fall back to DefaultColor.
            MonColorList.Clear();

        }
        #endregion

    }

    #region Class cMonColor
    public class cMonColor
    {
        /// <summary>
        /// This initialiser repeats DefaultColor, but the constructor always overwrites it.
        /// </summary>
        public
            Color BackColor = Color.FromArgb(0, 0, 160);
        public
            string strMonitor = "";
        
        public
            cMonColor(string MyVar, Color MyColor)
        {
            strMonitor = MyVar;
            BackColor = MyColor;
        }



    }
    #endregion

}
