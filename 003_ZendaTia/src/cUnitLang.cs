/*
 * Describes one unit system for a value: a label, a decimal count, a math string that converts raw
 * values to display values and back, and optional gauge scale settings. The math string is a
 * series of space-separated steps, each an operator from *, +, - or ^ followed by a number.
 * forward_math applies the steps left to right, and reverse_math undoes them right to left.
 */
using System;

namespace ZendaTia
{
    public class cUnitLang
    {
        public string unit_label = "";
        private string _math = "";
        private int _decimal_points;
        public int TotalSteps;
        public double StepSize;
        public double StepStart;
        public int DecPlaces;
        public int MinorTics;
        public double GageMin;
        public double GageMax;
        public double UserMin;
        public double UserMax;

        public cUnitLang(String strLanguage)
        {
            string[] str_array = strLanguage.Split(',');
            if (str_array.Length > 0)
            {
                unit_label = str_array[0];
            }
            if (str_array.Length > 1)
            {
                int.TryParse(str_array[1], out _decimal_points);
            }
            if (str_array.Length > 2)
            {
                _math = str_array[2];
            }
            // The gauge part needs at least seven space-separated numbers: steps, step size,
            // start, decimals, minor tics, min and max; with fewer, all stay 0. UserMin and
            // UserMax start at the gauge range.
            if (str_array.Length > 3)
            {
                string[] SubArray = str_array[3].Split(' ');
                if (SubArray.Length > 6)
                {
                    int.TryParse(SubArray[0], out TotalSteps);
                    double.TryParse(SubArray[1], out StepSize);
                    double.TryParse(SubArray[2], out StepStart);
                    int.TryParse(SubArray[3], out DecPlaces);
                    int.TryParse(SubArray[4], out MinorTics);
                    double.TryParse(SubArray[5], out GageMin);
                    double.TryParse(SubArray[6], out GageMax);
                    UserMin = GageMin;
                    UserMax = GageMax;
                }
            }
        }

        public string get_unit_label()
        {
            return unit_label;
        }

        public double forward_math(double RawData)
        {
            return (forward_math(RawData, _math));
        }
        public double forward_math(double RawData, String strMath)
        {
            double Tdbl = 0.0;
            string[] SubArray = strMath.Split(' ');
            foreach (string SubItem in SubArray)
            {
                // Tdbl isn't reset between steps, so a step with no number reuses the previous
                // step's number. Example: "*0.1 +5" turns 100 into 10 and then 15.
                if (SubItem.Length > 1)
                    double.TryParse(SubItem.Substring(1), out Tdbl);
                if (SubItem.StartsWith("*"))
                    RawData *= Tdbl;
                if (SubItem.StartsWith("+"))
                    RawData += Tdbl;
                if (SubItem.StartsWith("-"))
                    RawData -= Tdbl;
                if (SubItem.StartsWith("^"))
                    RawData = Math.Pow(RawData, Tdbl);
            }
            return RawData;
        }

        /// <summary>
        /// Undoes the steps from last to first using their inverses, so with "*0.1 +5" the value 15
        /// becomes 10 and then 100.
        /// </summary>
        public double reverse_math(double BinData)
        {
            double Tdbl = 0.0;
            string[] SubArray = _math.Split(' ');
            for (int Tsel = SubArray.Length; Tsel > 0; --Tsel)
            {
                string SubItem = SubArray[Tsel - 1];
                Tdbl = 0.0;
                // Finds the step's number the same way forward_math does, as the last one parsed
                // among steps 0 to Tsel-1, so a bare operator reuses the number before it.
                for (int Tidx = 0; Tidx < Tsel; ++Tidx)
                    if (SubArray[Tidx].Length > 1)
                        double.TryParse(SubArray[Tidx].Substring(1), out Tdbl);
                if (SubItem.StartsWith("*"))
                {
                    // A zero factor divides by 1 instead, so "*0" gives no infinity here.
                    if (Tdbl == 0.0)
                        Tdbl = 1.0;
                    BinData /= Tdbl;
                }
                if (SubItem.StartsWith("+"))
                    BinData -= Tdbl;
                if (SubItem.StartsWith("-"))
                    BinData += Tdbl;
                // Undoes a power step by taking the matching root.
                if (SubItem.StartsWith("^"))
                    BinData = Math.Pow(BinData, 1 / Tdbl);
            }
            return BinData;
        }

        public int get_decimal_places()
        {
            return _decimal_points;
        }
        public string get_math_equation()
        {
            return _math;
        }
    }// cUnitLang
}
