/*
 * Holds one unit-converted variable built from a semicolon-separated definition string. The
 * constructor reads the byte count, format and raw limits from the third segment, then builds one
 * cUnitLang per unit language. When built, LanguageList has the metric entry at index 0 and the
 * English entry at index 1, followed by any extra languages, so the index-based overloads and the
 * metric/English overloads reach the same objects. Parameterless overloads choose metric or
 * English through is_english(), bool overloads take that choice from the caller, and int overloads
 * index LanguageList directly. With fewer than three segments no languages exist and the getters
 * return an empty string, 0, 0.0, 1 or null.
 */
using System;
using System.Collections.Generic;

namespace ZendaTia
{
    public class UnitVar : Variable
    {
        private string _str_format = "";
        /// <summary>
        /// Count from the first CSV field; 0 when that field is missing or does not parse.
        /// </summary>
        private int HexBytes;
        /// <summary>
        /// Raw limits from CSV fields three and four; they stay 0 when unparsed, and
        /// override_limits can replace them later.
        /// </summary>
        private double _raw_min, _raw_max;
        private int Lock;
        /// <summary>
        /// LangEnglish can be the very same object as LangMetric when no English segment is given,
        /// and get_unique_language_count depends on that shared reference.
        /// </summary>
        private cUnitLang LangMetric, LangEnglish;
        /// <summary>
        /// Null until the constructor sees at least three segments.
        /// </summary>
        private List<cUnitLang> LanguageList;

        public UnitVar(string strPgn, ProductForm MyParent)
        {
            this._prefix = 'U';
            this.ParentProduct = MyParent;

            // Example: "P;ID;2,fmt,0,100;m;e" gives Id "ID", HexBytes 2, _str_format "fmt",
            // _raw_min 0, _raw_max 100, metric text "m" and English text "e"; segment 0 is not
            // read.
            string[] sp = strPgn.Split(';');
            if (sp.Length >= 3)
            {
                Id = sp[1];
                
                string[] csv = sp[2].Split(',');
                if (csv.Length >= 4)
                {
                    // TryParse writes 0 to its out argument on failure, so a bad field yields 0
                    // instead of throwing.
                    Int32.TryParse(csv[0], out HexBytes);
                    _str_format = csv[1];
                    Double.TryParse(csv[2], out _raw_min);
                    Double.TryParse(csv[3], out _raw_max);
                    // The fifth CSV field is optional; with only four fields Lock keeps its
                    // default 0.
                    if (csv.Length >= 5)
                    {                        
                        Int32.TryParse(csv[4], out Lock);
                    }
                }
                
                string metric = "";
                string english = "";
                if (sp.Length >= 4)
                {
                    metric = sp[3];                    
                }
                if (sp.Length >= 5)
                {
                    english = sp[4];
                }
                               
                LangMetric = new cUnitLang(metric);
                
                // An empty or absent English segment reuses the metric object instead of building
                // a second one, so both unit systems convert and label identically.
                if (english.Length == 0)
                {
                    LangEnglish = LangMetric;
                }
                else
                {
                    LangEnglish = new cUnitLang(english);
                }
                
                LanguageList = new List<cUnitLang>();
                LanguageList.Add(LangMetric);
                LanguageList.Add(LangEnglish);
                
                // Extra languages start at segment 5 and the loop stops before the last segment;
                // with seven segments only segment 5 is added. A blank entry builds a new
                // cUnitLang from the metric text, a separate object from LangMetric.
                for(int i = 5; i < sp.Length-1; i++)
                {
                    string strTemp = sp[i];
                    if (strTemp.Length == 0)
                    {
                        strTemp = metric;   
                    }
                    LanguageList.Add(new cUnitLang(strTemp));
                    
                }
            }

        }

        public double get_raw_min()
        {
            return _raw_min;
        }

        public double get_raw_max()
        {
            return _raw_max;
        }

        public string get_format()
        {
            return _str_format;
        }
        
        /// <summary>
        /// Takes whole numbers and stores them as doubles, with no check that raw_min is below
        /// raw_max.
        /// </summary>
        public void override_limits(int raw_min, int raw_max)
        {
        	_raw_max = raw_max;
        	_raw_min = raw_min;
        }

        public int get_hex_byte_count()
        {
            return HexBytes;
        }

        public override string get_display_unit()
        {
            // Both labels are read first, then is_english() from the base class picks which one to
            // return; a null language contributes an empty label.
            string eng_unit = (LangEnglish != null) ? LangEnglish.get_unit_label() : "";
            string met_unit = (LangMetric != null) ? LangMetric.get_unit_label() : "";
            if ((is_english() == false))
            {
                return met_unit;
            }
            else
            {
                return eng_unit;
            }
        }
        
        public string get_display_unit(int LanguageSelect)
        {
            string eng_unit = "";
            // Only the upper bound is checked, so LanguageSelect must be zero or more; an index at
            // or past Count returns an empty string.
            if((LanguageList != null) && (LanguageSelect < LanguageList.Count))
            {
               cUnitLang unitLang = LanguageList[LanguageSelect];
               if(unitLang != null)
               {
                   eng_unit = unitLang.get_unit_label();
               }
            }
            return eng_unit;
        }
        
        public int get_language_count()
        {
            // Returns 1, not 0, when no list exists, and a shared metric/English object is still
            // counted as two entries here.
            int unique_lang = 1;
            if(LanguageList != null)
            {
                unique_lang = LanguageList.Count;
            }
            return unique_lang;          
        }
        
        public List<cUnitLang> get_language_list()
        {
            return LanguageList;
        }
        
        public int get_unique_language_count()
        {
            // Example: with an empty English segment and no extras the list holds two references
            // to one object, so this returns 1 while get_language_count returns 2; once any extra
            // language is present the full count is returned unchanged.
            int unique_lang = 1;
            if (LanguageList != null)
            {
                unique_lang = LanguageList.Count;
            }
            
            // if count is 2, and both entries are the same object, just return 1
            if((unique_lang == 2) && ((object)LanguageList[0] == (object)LanguageList[1]))
            {
                unique_lang = 1;
            }
            return unique_lang;          
        }
        
        public cUnitLang get_language_var(int LanguageSelect)
        {
            // Stays null when no list exists or the index is at or past Count; callers must check
            // before use.
            cUnitLang retval = null;
            
            if(LanguageList != null)
            {
                if(LanguageSelect < LanguageList.Count)
                {
                    retval = LanguageList[LanguageSelect];
                }
            }
            
            return retval;
        }

        public double get_display_value(double raw_data)
        {
            // Both conversions run on every call, and only the one matching is_english() is
            // returned; a missing language gives 0.0.
            double display_eng = (LangEnglish != null) ? LangEnglish.forward_math(raw_data) : 0.0;
            double display_met = (LangMetric != null) ? LangMetric.forward_math(raw_data) : 0.0; 
            double display_val;

            if (is_english() == false)
            {
                display_val = display_met;
            }
            else
            {
                display_val = display_eng;
            }

            return display_val;
        }


        /// <summary>
        /// Lets the caller pick the unit system directly instead of relying on is_english().
        /// </summary>
        public double get_display_value(double raw_data, bool isEnglish)
        {
            double display_val = 0.0;

            if(isEnglish)
            {
                display_val = (LangEnglish != null) ? LangEnglish.forward_math(raw_data) : 0.0;
            }
            else
            {
                display_val = (LangMetric != null) ? LangMetric.forward_math(raw_data) : 0.0;
            }

            return display_val;
        }

        /// <summary>
        /// Same index rules as get_display_unit(int): the index must be non-negative, and an
        /// out-of-range one gives 0.0.
        /// </summary>
        public double get_display_value(double raw_data, int LanguageSelect)
        {
            double display_val = 0.0;
            if(LanguageList != null)
            {
                if(LanguageSelect < LanguageList.Count)
                {
                    cUnitLang languageItem = LanguageList[LanguageSelect];
                    if(languageItem != null)
                    {
                        display_val = languageItem.forward_math(raw_data);
                    }
                }
            }
           
            return display_val;
        }


        /// <summary>
        /// Mirrors get_display_value but passes the value through reverse_math of the selected
        /// language; 0.0 if that language is missing.
        /// </summary>
        public double get_reverse_value(double raw_data)
        {
            double display_eng = (LangEnglish != null) ? LangEnglish.reverse_math(raw_data) : 0.0;
            double display_met = (LangMetric != null) ? LangMetric.reverse_math(raw_data) : 0.0;
            double display_val;

            if (is_english() == false)
            {
                display_val = display_met;
            }
            else
            {
                display_val = display_eng;
            }

            return display_val;
        }
        

        public double get_reverse_value(double raw_data, bool isEnglish)
        {
            double display_val = 0.0;

            if (isEnglish)
            {
                display_val = (LangEnglish != null) ? LangEnglish.reverse_math(raw_data) : 0.0;
            }
            else
            {
                display_val = (LangMetric != null) ? LangMetric.reverse_math(raw_data) : 0.0;
            }

            return display_val;
        }
        
        /// <summary>
        /// Uses the same indexing and fallback rules as the other int overloads.
        /// </summary>
        public double get_reverse_value(double raw_data, int LanguageSelect)
        {
            double display_val = 0.0;
            if(LanguageList != null)
            {
                if(LanguageSelect < LanguageList.Count)
                {
                    cUnitLang languageItem = LanguageList[LanguageSelect];
                    if(languageItem != null)
                    {
                        display_val = languageItem.reverse_math(raw_data);
                    }
                }
            }
           
            return display_val;
        }

       
        // get the number of decimal places used for the display value.
        public int get_decimal_places()
        {
            // A missing language counts as 0 places.
            int places_eng = (LangEnglish != null) ? LangEnglish.get_decimal_places() : 0;
            int places_met = (LangMetric != null) ? LangMetric.get_decimal_places() : 0;
            int places;

            if (is_english() == false)
            {
                places = places_met;
            }
            else
            {
                places = places_eng;
            }

            return places;
        }
        
        // get the number of decimal places used for the display value.
        public int get_decimal_places(bool isEnglish)
        {
            int places = 0;

            if (isEnglish)
            {
                places = (LangEnglish != null) ? LangEnglish.get_decimal_places() : 0;
            }
            else
            {
                places = (LangMetric != null) ? LangMetric.get_decimal_places() : 0;
            }

            return places; 
        }
        
        /// <summary>
        /// Returns 0 for an index at or past Count or a null entry.
        /// </summary>
        public int get_decimal_places(int LanguageSelect)
        {
            int places = 0;
            if(LanguageList != null)
            {
                if(LanguageSelect < LanguageList.Count)
                {
                    cUnitLang languageItem = LanguageList[LanguageSelect];
                    if(languageItem != null)
                    {
                        places = languageItem.get_decimal_places();
                    }
                }
            }
           
            return places;
        }
        

        /// <summary>
        /// Returns the selected language's equation text, or an empty string when that language is
        /// null.
        /// </summary>
        public string get_math_equation()
        {
            string strReturn = "";
            
            if(is_english())
            {
                if(LangEnglish != null)
                {
                    strReturn = LangEnglish.get_math_equation();
                }
            }
            else
            {
                if(LangMetric != null)
                {
                    strReturn = LangMetric.get_math_equation();
                }
            }
            
            return strReturn;
        }
        
        /// <summary>
        /// Returns null when the constructor built no languages.
        /// </summary>
        public cUnitLang get_unit_lang()
        {
            if(is_english() == false)
            {
                return LangMetric;
            }
            else
            {
                return LangEnglish;
            }
        }
     
    }
}
