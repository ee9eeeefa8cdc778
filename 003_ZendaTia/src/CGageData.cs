/*
 * Holds the display settings for one gauge bound to a named monitor variable and rebuilds its dial
 * scale from that variable's per-language unit data. Each lookup method finds the MonitorVar by
 * name through the parent product on that call. When the variable is missing, it returns a default
 * (empty string, 0, 1, Dial or null). Choosing a language runs LoadLangData, which copies the unit
 * label and tick settings, orders the user limits and, for more than one step, recomputes a
 * rounded dial through CalcGageDial and LangStepSize. User limits round-trip through a
 * semicolon-separated string with one slot per language. GageType holds integer display-mode
 * constants, and IdPackage is a plain record of identification values.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
namespace ZendaTia
{
    public class cGageData
    {
        private PageGage ParentPage;
        public ProductForm ParentProduct;
        public string GageName = "";
        public string strMonVariable = "";

        public int OrigIndex = 0;

        public Color DialColor;
        public string DisplayUnits = "";
        public int TicTotalSteps = 10;
        public double TicStepSize = 1.0;
        public double TicStart = 0.0;
        public int TicMinors = 1;
        public int TicDecPlaces = 0;
        private string DisplayDp = "";
        public double MinMon = 0.0; //actual min and max for spreadsheet
        public double MaxMon = 0.0;

        /// <summary>
        /// Last arc values read by LoadArcValues, kept so the next read can tell whether any of
        /// them changed.
        /// </summary>
        public double ArcValueFA = 0;
        public double ArcValueFB = 0;
        public double ArcValueBA = 0;
        public double ArcValueBB = 0;

        public int BlinkOn = 0;
        public double OldMonValue = 0;

        private int GageLanguage = 0;
        /// <summary>
        /// ParentProduct must be set before LoadLangData runs, because the starting language comes
        /// from its LangSelect and every lookup goes through it; LoadLangData also needs ParentPage
        /// for the color.
        /// </summary>
        public cGageData(PageGage MyParentPage, ProductForm MyParentProduct, string MyVariable)
        {
            this.ParentPage = MyParentPage;
            this.ParentProduct = MyParentProduct;
            strMonVariable = MyVariable;
            DisplayDp = "F0";
            DisplayUnits = "";
            OldMonValue = 0;
            // This starting color is replaced by the page's color as soon as LoadLangData runs at
            // the end of the constructor.
            DialColor = Color.FromArgb(0, 0, 160); //0,0,160
            BlinkOn = 0;
            GageLanguage = (int)ParentProduct.LangSelect;
            LoadLangData();
        }
        public void set_gage_language(int MyLang)
        {
            GageLanguage = MyLang;
            // Any index at or above the variable's language count falls back to language 0. With
            // no variable found, the count is 1, so every index of 1 or more resets.
            if (GageLanguage >= get_language_count())
            {
                GageLanguage = 0;
            }
            LoadLangData();
        }
        public int get_gage_language()
        {
            return GageLanguage;
        }
        public void LoadLangData()
        {
            cUnitLang LangData = get_language_var(GageLanguage);
            if (LangData != null)
            {
                DisplayUnits = LangData.unit_label;
                TicTotalSteps = LangData.TotalSteps;
                TicStepSize = LangData.StepSize;
                TicStart = LangData.StepStart;
                TicDecPlaces = LangData.DecPlaces;
                TicMinors = LangData.MinorTics;

                double decMin = LangData.UserMin;
                double decMax = LangData.UserMax;
                // Stores the pair in ascending order, so MinMon never exceeds MaxMon even if the
                // user limits were saved reversed.
                if (decMax > decMin) 
                {
                    MinMon = decMin;
                    MaxMon = decMax;
                }
                else
                {
                    MinMon = decMax;
                    MaxMon = decMin;
                }
                // A step count of 1 means on/off and 0 means digital (see GetDisplayMode), so only
                // real dials get a recomputed scale; otherwise the copied tick settings stay.
                if(LangData.TotalSteps >1)
                    CalcGageDial(MinMon, MaxMon);
            }
            MonitorVar Mon = ParentProduct.FindMonitorVar(strMonVariable);
            if (Mon != null)
            {
                // The numeric format used for the value follows the tick decimal places, which
                // CalcGageDial may just have changed.
                DisplayDp = Mon.get_fmt_str(TicDecPlaces);
                
            }
            DialColor = ParentPage.GetGageColor(strMonVariable);
        }
        /// <summary>
        /// Builds one slot per non-null language, holding "min,max" only when it differs from the
        /// gauge defaults. For example, three languages with only the second set to 0..50 give
        /// ";0,50;;". When every slot matches its defaults, the result is "", so no string needs
        /// storing.
        /// </summary>
        public string GetUserLimits()
        {
            bool bNonStandard = false;
            string strList = "";
            List<cUnitLang> langList = GetLangList();
            if (langList == null)
                return "";
            foreach (cUnitLang LnVar in langList)
            {
                if (LnVar != null)
                {
                    double UserMin = LnVar.UserMin;
                    double userMax = LnVar.UserMax;
                    if ((UserMin != LnVar.GageMin) || (userMax != LnVar.GageMax))
                    {
                        // The invariant culture keeps the decimal point as "." so the "," and ";"
                        // separators stay unambiguous when SetUserLimits parses the string.
                        strList += UserMin.ToString(CultureInfo.InvariantCulture) + "," + userMax.ToString(CultureInfo.InvariantCulture);
                        bNonStandard = true;
                    }
                    strList += ";";
                }

            }
            if (bNonStandard)
                return strList;
            return "";
        }
        /// <summary>
        /// Reads the format written by GetUserLimits. The language index advances for every piece,
        /// including empty ones, so ";0,50;;" sets only language 1. Entries with fewer than two
        /// values are skipped, and a value that fails to parse becomes 0.0.
        /// </summary>
        public void SetUserLimits(string strLimits)
        {
            string[] strSplit = strLimits.Split(';');
            int Langidx = 0;
            foreach (string strVals in strSplit)
            {
                if (strVals.Length > 0)
                {
                    string[] strEntry = strVals.Split(',');
                    if (strEntry.Length >= 2)
                    {
                        string strMin = strEntry[0];
                        string strMax = strEntry[1];
                        double dMin = 0.0;
                        double dMax = 0.0;
                        double.TryParse(strMin, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out dMin);
                        double.TryParse(strMax, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out dMax);
                        cUnitLang langVar = get_language_var(Langidx);
                        if (langVar != null)
                        {
                            langVar.UserMin = dMin;
                            langVar.UserMax = dMax;
                        }
                    }
                }
                Langidx++;
            }
        }
        /// <summary>
        /// Snaps a range to a rounded dial. For example, 3.7..97 gives step 10, 0 decimals and 9
        /// steps (93.3/10 truncated); the start 3.7 formatted "F0" becomes 4, so the dial runs
        /// 4..94.
        /// </summary>
        public void CalcGageDial(double MyMin, double MyMax)
        {
            TicStepSize = LangStepSize(MyMin, MyMax);
            if (TicStepSize == 0)
                TicStepSize = 1;
            TicDecPlaces = CalcDecimalPts(TicStepSize);
            // The cast truncates, so the last partial step is dropped and MaxMon can land below
            // the requested maximum.
            TicTotalSteps = (int)((MyMax - MyMin) / TicStepSize);
            string strBegin = MyMin.ToString(GetDecPtFmt(TicDecPlaces));
            // Formatting and parsing back rounds the start to the step's decimal places; both use
            // the current culture, so they agree.
            double.TryParse(strBegin, out TicStart);
            MinMon = TicStart;
            MaxMon = MinMon + (TicStepSize * TicTotalSteps);
        }
        private string GetDecPtFmt(int DecPlaces)
        {
            return "F" + DecPlaces.ToString();
        }
        /// <summary>
        /// Maps a step size to display decimals by magnitude. For example, 10 gives 0, 0.5 gives 1,
        /// 0.05 gives 2 and 0.005 gives 3; anything below 0.001 stays at 4.
        /// </summary>
        private int CalcDecimalPts(double MyData)
        {
            int DecimalPts = 0;
            double TestData = MyData;
            if (TestData < 0)
                TestData = -MyData;
            if (TestData < 1)
                DecimalPts = 1;
            if (TestData < 0.1)
                DecimalPts = 2;
            if (TestData < 0.01)
                DecimalPts = 3;
            if (TestData < 0.001)
                DecimalPts = 4;
            return DecimalPts;
        }
        /// <summary>
        /// Aims for about ten ticks. It scales a tenth of the range into 1..10, records the power
        /// of ten used, then rounds up to 1, 2, 5 or 10 times that power. For example, a range of
        /// 0.37 gives a test value of 3.7 with ratio 0.01, so the step is 0.05.
        /// </summary>
        private double LangStepSize(double LangMin, double LangMax)
        {
            double TotalRange = LangMax - LangMin;
            // A zero range would leave the scaling loops stuck at zero, so it is treated as 1.
            if (TotalRange == 0)
                TotalRange = 1;
            double StepTest = TotalRange / 10;
            double StepRatio = 1;
            while (StepTest > 10)
            {
                StepTest /= 10;
                StepRatio *= 10;
            }
            while (StepTest < 1)
            {
                StepTest *= 10;
                StepRatio /= 10;
            }
            // After both loops, StepTest lies in 1..10, so this branch only catches exactly 1.
            if (StepTest <= 1)
            {
                return 1 * StepRatio;
            }
            if (StepTest <= 2)
            {
                return 2 * StepRatio;
            }
            if (StepTest <= 5)
            {
                return 5 * StepRatio;
            }
            return 10 * StepRatio;
        }
        /// <summary>
        /// Stores the limits as given, unordered, for the current language; the dial only changes
        /// once LoadLangData runs again, which also orders them.
        /// </summary>
        public void SaveUserMinMax(double MyMin, double MyMax)
        {
            cUnitLang langVar = get_language_var(GageLanguage);
            if (langVar != null)
            {
                langVar.UserMin = MyMin;
                langVar.UserMax = MyMax;
            }
        }
        /// <summary>
        /// Restores the current language's user limits to the gauge's own min and max.
        /// </summary>
        public void DefaultMinMax()
        {
            cUnitLang langVar = get_language_var(GageLanguage);
            if (langVar != null)
            {
                langVar.UserMin = langVar.GageMin;
                langVar.UserMax = langVar.GageMax;
            }
        }
        public cUnitLang get_language_var(int LanguageSelect)
        {
            cUnitLang TempLang = null;
            MonitorVar Mon = ParentProduct.FindMonitorVar(strMonVariable);
            if (Mon != null)
            {
                TempLang = Mon.get_language_var(LanguageSelect);
            }
            return TempLang;
        }
        public List<cUnitLang> GetLangList()
        {
            List<cUnitLang> TempLang = null;
            MonitorVar Mon = ParentProduct.FindMonitorVar(strMonVariable);
            if (Mon != null)
            {
                TempLang = Mon.get_language_list();
            }
            return TempLang;
        }
        /// <summary>
        /// Returns true only when at least one of the four arc values differs from the stored one.
        /// Because the fields start at 0, the first read of any nonzero value reports a change.
        /// </summary>
        public bool LoadArcValues()
        {
            bool ArcChanged = false;
            MonitorVar Mon = ParentProduct.FindMonitorVar(strMonVariable);
            if (Mon != null)
            {
                double TestFA = Mon.GetArcValue(Mon.strArcMathFA);
                double TestFB = Mon.GetArcValue(Mon.strArcMathFB);
                double TestBA = Mon.GetArcValue(Mon.strArcMathBA);
                double TestBB = Mon.GetArcValue(Mon.strArcMathBB);
                if ((TestFA != ArcValueFA) || (TestFB != ArcValueFB) || (TestBA != ArcValueBA) || (TestBB != ArcValueBB))
                {
                    ArcValueFA = TestFA;
                    ArcValueFB = TestFB;
                    ArcValueBA = TestBA;
                    ArcValueBB = TestBB;
                    ArcChanged = true;
                }
            }
            return ArcChanged;
        }
        public int GetDisplayMode()
        {
            // Dial is the result when no language data is found, and for any step count other than
            // 0 or 1.
            int TempMode = GageType.Dial;
            cUnitLang LangVar = get_language_var(GageLanguage);
            if (LangVar != null)
            {
                if (LangVar.TotalSteps ==1)
                    TempMode = GageType.OnOff;
                if (LangVar.TotalSteps == 0)
                    TempMode = GageType.Digital;
                
            }
            return TempMode;
        }
        public string get_gage_value()
        {
            string strValue = "";
            MonitorVar Mon = ParentProduct.FindMonitorVar(strMonVariable);
            if (Mon != null)
            {
                strValue = Mon.get_display_value(GageLanguage);                
            }
            return strValue;
        }
        public double get_gage_dbl()
        {
            double dblValue = 0;
            MonitorVar Mon = ParentProduct.FindMonitorVar(strMonVariable);
            if (Mon != null)
            {
                dblValue = Mon.get_monitor_dbl(GageLanguage);
            }
            return dblValue;
        }
        public string get_display_units()
        {
            // This local shadows the DisplayUnits field, so the field set by LoadLangData is left
            // untouched.
            string DisplayUnits = "";
            MonitorVar Mon = ParentProduct.FindMonitorVar(strMonVariable);
            if (Mon != null)
            {
                DisplayUnits = Mon.get_display_unit(GageLanguage);
            }
            return DisplayUnits;
        }
        public int get_language_count()
        {
            int LanguageCount = 1;
            MonitorVar Mon =ParentProduct.FindMonitorVar(strMonVariable);
            if (Mon != null)
            {
                LanguageCount = Mon.get_language_count();
            }
            return LanguageCount;
        }
        public int get_unique_language_count()
        {
            int LanguageCount = 1;
            MonitorVar Mon = ParentProduct.FindMonitorVar(strMonVariable);
            if (Mon != null)
            {
                LanguageCount = Mon.get_unique_language_count();
            }
            return LanguageCount;
        }
        /// <summary>
        /// Unlike get_gage_dbl, this reads the variable's value without passing the gauge's
        /// language.
        /// </summary>
        public double get_monitor_dbl()
        {
            double dblValue = 0;
            MonitorVar Mon = ParentProduct.FindMonitorVar(strMonVariable);
            if(Mon !=null)
            {
                dblValue = Mon.get_monitor_dbl();
            }
            return dblValue;
        }
    }

    /// <summary>
    /// Holds display-mode constants as plain ints; the private constructor stops instances from
    /// being created.
    /// </summary>
    public sealed class GageType
    {
        public const int None      = 0;
        public const int Dial      = 1;
        public const int Digital   = 2;
        public const int OnOff     = 3;
        private GageType(){}
    }

    /// <summary>
    /// Groups identification strings and port flags into one object; the constructor only copies
    /// its arguments.
    /// </summary>
    public class IdPackage
    {
        public IdPackage(string strPn, string strSn, string strDesc, string strComPort, bool NoApp, bool MySub, string strAllPorts)
        {
            PartNumber = strPn;
            SerialNumber = strSn;
            Description = strDesc;
            ComPort = strComPort;
            NoApplication_id = NoApp;
            SubPort = MySub;
            AllPorts = strAllPorts;
        }
        public string PartNumber;
        public string SerialNumber;
        public string Description;
        public string ComPort;
        public bool NoApplication_id;
        public bool SubPort;
        public string AllPorts;
    }

}
