using System;
using System.Linq;

namespace ZendaTia
{
  public class TextVar : Variable
  {
    private string MffName = "";      //  from MFF file
    private string UserName = "";     //  for the IXMETOR file

    //  constructor for definition from an MFF file
    public TextVar(string strPgn, ProductForm MyParent)
    {
      _prefix = 'T';
      ParentProduct = MyParent;

      // Split keeps empty fields, so "T;103;Description;;;" gives an empty enable rule and empty
      // help.
      string[] words = strPgn.Split(new char[] { ';' });

      //  PGN;Id;Name;Enable;Help
      //  T;103;Description;;;
      //  TextVar at position 0: T
      //  TextVar at position 1: Id
      //  TextVar at position 2: title
      //  TextVar at position 3: Enable
      //  TextVar at position 4: help string
      if (words.Length > 1)
      {
        Id = words[1];
      }

      if (words.Length > 2)
      {
        MffName = words[2];
      }

      if (words.Length > 3)
      {
        strEnable = words[3];
      }

      // Fields missing from a short line keep their prior values, so a line with only "T;103"
      // still builds a usable variable.
      if (words.Length > 4)
      {
        strHelp = words[4];
      }
    }

    public override string get_display_value()
    {
      // An empty user name means none was set, so the default name from the definition shows
      // instead.
      if (UserName.Length > 0)
        return UserName;
      else
        return MffName;
    }

    public override string get_display_name()
    {
      if (UserName.Length > 0)
        return UserName;
      else
        return MffName;
    }

    public string get_user_name()
    {
      return UserName;
    }

    public string get_default_name()
    {
      return MffName;
    }

    /// <summary>
    /// Setting an empty string restores the default name for display.
    /// </summary>
    public void set_user_name(string strName)
    {
      UserName = strName;
    }
  }
}
