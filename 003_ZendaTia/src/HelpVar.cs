/*
 * Loads a help file from the help folder next to the application into a dictionary keyed "H" plus
 * a block number, then serves texts by key. The constructor reads the whole file once through
 * read_help_file. After that, get_text only looks up the finished dictionary and returns an empty
 * string for unknown keys.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Collections.Generic;

namespace ZendaTia
{
    public class HelpVar
    {
        /// <summary>
        /// Keys are "H" plus a block number and values are block texts joined with CRLF; the
        /// dictionary stays empty when the file does not exist.
        /// </summary>
        private Dictionary<string, string> _help_texts;

        public HelpVar(string FileName)
        {
            // The field is always null at this point, so every instance reads its file.
            if (_help_texts == null)
            {
                read_help_file(Application.StartupPath + @"\help\" + FileName);
            }
        }
        public string get_text(string hvarname)
        {
            string help_text = "";
            // TryGetValue sets the out value to null on a miss, so it is reset to an empty string
            // here.
            if (!_help_texts.TryGetValue(hvarname, out help_text))
            {
                help_text = "";
            }
            return help_text;
        }
        private void read_help_file(string FileName)
        {
            string line;
            string text = "";
            int current_line = 0;
            int current_id = 0;
            string[] elements;

            this._help_texts = new Dictionary<string,string>();
            if (File.Exists(FileName))
            {
                try
                {
                    using (StreamReader sr = File.OpenText(FileName))
                    {
                        while ((line = sr.ReadLine()) != null)
                        {
                            // The split makes at most two parts, so semicolons inside the text
                            // stay in the second part.
                            elements = line.Split(new char[] { ';' }, 2);
                            if (elements.Length >= 2)
                            {
                                // A failed parse leaves 0, so a line whose first field is not a
                                // positive number is dropped.
                                int.TryParse(elements[0], out current_line);
                                if (current_line > 0)
                                {
                                    // A line carrying the same number as the open block continues
                                    // that block.
                                    if (current_line == current_id)
                                    {
                                        if (text.Length > 0)
                                        {
                                            text += "\r\n";
                                        }
                                        text += line;

                                    }
                                    else
                                    {
                                        // A new number stores the previous block before starting
                                        // the next one, and the first time this stores an empty
                                        // text under H0. Example: "5;Hello", "more", "7;Bye" gives
                                        // H0 empty, H5 "Hello\r\nmore" and H7 "Bye". A block
                                        // number seen again later overwrites the earlier text.
                                        string hvarname = string.Format("H{0}", current_id);
                                        _help_texts[hvarname] = text;
                                        current_id = current_line;
                                        text = elements[1];
                                    }
                                }
                            }
                            else
                            {
                                // A line without a semicolon continues the current block on a new
                                // line.
                                if (text.Length > 0)
                                {
                                    text += "\r\n";
                                }
                                text += line;
                            }
                        }
                    }
                    // The last block is stored only here, after the loop ends.
                    string key = string.Format("H{0}", current_id);
                    _help_texts[key] = text;
                }
                catch (Exception exc)
                {
                    // Read errors are rethrown with the method name in front and the original kept
                    // as the inner exception.
                    throw new Exception("read_help_file  " + exc.Message, exc);
                }
            }
        }
    }
}
