/*
 * Evaluates an expression by recursive descent. CalcVarMath starts Compare at position 0, and each
 * level calls the next tighter one, all sharing one position passed by ref. Every level returns a
 * cXyList that holds either a single Value or a PointList, and Apply combines two of them for each
 * operator. A failure anywhere returns null up the chain, and CalcVarMath turns that, or any text
 * left unread, into an empty cXyList.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using SelriRix;

namespace ZendaTia
{
    /// <summary>
    /// The product's expressions: enables, gage arcs and blinks, and math traces.
    ///   compare := sum [ ("=" | "!=" | "&lt;" | "&gt;" | "&lt;=" | "&gt;=") sum ]   true gives 1, false 0
    ///   sum     := term { ("+" | "-") term }
    ///   term    := unary { ("*" | "/") unary }
    ///   unary   := "-" unary | primary
    ///   primary := number | name | "(" compare ")"
    /// A name is a letter and a number, leading zeros allowed: S (setting), M (monitor) and K
    /// (button) give the raw value; P with ".t" and a trace number (P0001.t2) gives that trace's
    /// raw points. Any other or unknown name gives 0. With a point list each operation works on
    /// the Y of every point; two lists pair up point by point, X from the left one. Division by 0
    /// and text that does not parse give 0.
    /// </summary>
    public class Algebra
    {
        /// <summary>
        /// Two-character operators come first, so "&lt;=" is not read as "&lt;" followed by a stray
        /// "=".
        /// </summary>
        private static readonly string[] CompareOps = { "!=", "<=", ">=", "=", "<", ">" };
        private ProductForm ParentProduct;

        public Algebra(ProductForm MyProduct)
        {
            ParentProduct = MyProduct;
        }

        public cXyList CalcVarMath(string strMath)
        {
            int Pos = 0;
            cXyList Result = Compare(strMath, ref Pos);
            SkipSpace(strMath, ref Pos);
            // Trailing text, such as the second operator of "1 < 2 < 3", makes the whole result
            // empty.
            if (Result == null || Pos < strMath.Length)
            {
                Result = new cXyList();
            }
            return Result;
        }

        // Each step returns null when the text does not parse.
        private cXyList Compare(string s, ref int Pos)
        {
            cXyList Left = Sum(s, ref Pos);
            SkipSpace(s, ref Pos);
            // At most one comparison is read. Its right side is a Sum, and a null there makes
            // Apply return null.
            foreach (string Op in CompareOps)
            {
                if (Left != null && s.Substring(Pos).StartsWith(Op, StringComparison.Ordinal))
                {
                    Pos += Op.Length;
                    return Apply(Op, Left, Sum(s, ref Pos));
                }
            }
            return Left;
        }

        private cXyList Sum(string s, ref int Pos)
        {
            cXyList Left = Term(s, ref Pos);
            // Left-associative: "8 - 3 - 2" folds as (8 - 3) - 2 = 3.
            while (Left != null && NextIs(s, ref Pos, "+-"))
            {
                string Op = s.Substring(Pos++, 1);
                Left = Apply(Op, Left, Term(s, ref Pos));
            }
            return Left;
        }

        private cXyList Term(string s, ref int Pos)
        {
            cXyList Left = Unary(s, ref Pos);
            while (Left != null && NextIs(s, ref Pos, "*/"))
            {
                string Op = s.Substring(Pos++, 1);
                Left = Apply(Op, Left, Unary(s, ref Pos));
            }
            return Left;
        }

        private cXyList Unary(string s, ref int Pos)
        {
            if (NextIs(s, ref Pos, "-"))
            {
                Pos++;
                // Negation is Apply of "-" with a new cXyList on the left, so a point list keeps
                // its X and each Y is combined with that list's Value; "--2" recurses twice.
                return Apply("-", new cXyList(), Unary(s, ref Pos));
            }
            return Primary(s, ref Pos);
        }

        private cXyList Primary(string s, ref int Pos)
        {
            if (NextIs(s, ref Pos, "("))
            {
                Pos++;
                cXyList Inner = Compare(s, ref Pos);
                if (Inner == null || !NextIs(s, ref Pos, ")"))
                {
                    return null;
                }
                Pos++;
                return Inner;
            }
            // A number is digits and dots only, and signs come from Unary. Text such as "1.2.3"
            // fails TryParse and gives null.
            if (Pos < s.Length && (char.IsDigit(s[Pos]) || s[Pos] == '.'))
            {
                int Start = Pos;
                while (Pos < s.Length && (char.IsDigit(s[Pos]) || s[Pos] == '.'))
                {
                    Pos++;
                }
                double Number;
                // InvariantCulture keeps the dot as the decimal separator in any locale.
                if (!double.TryParse(s.Substring(Start, Pos - Start), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out Number))
                {
                    return null;
                }
                return new cXyList { Value = Number };
            }
            if (Pos < s.Length && char.IsLetter(s[Pos]))
            {
                // Any letter is taken, and one that GetValue or GetTrace does not handle gives 0
                // or an empty list. The match is case-sensitive, so "s5" gives 0.
                char Prefix = s[Pos++];
                string Number = Digits(s, ref Pos);
                if (Number.Length == 0)
                {
                    return null;
                }
                string Id = Prefix + Number;
                int Value;
                // Leading zeros are dropped for the lookup, so "S007" looks up "S7". Digits too
                // many for an int keep the text as written.
                if (int.TryParse(Number, out Value))
                {
                    Id = Prefix + Value.ToString();
                }
                // ".t" followed by a trace number gives a point list instead of a single value.
                if (s.Substring(Pos).StartsWith(".t", StringComparison.Ordinal))
                {
                    Pos += 2;
                    string Trace = Digits(s, ref Pos);
                    if (Trace.Length == 0)
                    {
                        return null;
                    }
                    return GetTrace(Prefix, Id, Trace);
                }
                return new cXyList { Value = GetValue(Prefix, Id) };
            }
            return null;
        }

        private double GetValue(char Prefix, string Id)
        {
            if (Prefix == 'S')
            {
                SettingVar MySetting = ParentProduct.FindSettingVar(Id);
                if (MySetting != null) return MySetting.get_raw_data();
            }
            if (Prefix == 'M')
            {
                MonitorVar MyMonitor = ParentProduct.FindMonitorVar(Id);
                if (MyMonitor != null) return MyMonitor.get_raw_data();
            }
            if (Prefix == 'K')
            {
                ButtonVar MyButton = ParentProduct.FindButtonVar(Id);
                if (MyButton != null) return MyButton.get_raw_data();
            }
            return 0;
        }

        private cXyList GetTrace(char Prefix, string Id, string Trace)
        {
            cXyList Result = new cXyList();
            int TraceSel;
            PlotVar MyPlot = (Prefix == 'P') ? ParentProduct.FindPlotVar(Id) : null;
            // A prefix other than P, an unknown plot, or a trace number that does not fit an int
            // gives an empty list.
            if (MyPlot != null && int.TryParse(Trace, out TraceSel))
            {
                List<PointD> MyPoints = MyPlot.GetPointListCopy(TraceSel);
                if (MyPoints != null)
                {
                    foreach (PointD MyPoint in MyPoints)
                    {
                        Result.PointList.Add(new cDblPoint(MyPoint.X, MyPoint.Y));
                    }
                }
            }
            return Result;
        }

        private cXyList Apply(string Op, cXyList Left, cXyList Right)
        {
            if (Left == null || Right == null)
            {
                return null;
            }
            int LeftCount = Left.GetXyCount();
            int RightCount = Right.GetXyCount();
            // Two single values give a single value; every other case gives a point list.
            if (LeftCount == 0 && RightCount == 0)
            {
                return new cXyList { Value = Calc(Op, Left.Value, Right.Value) };
            }
            cXyList Result = new cXyList();
            // Example: 5 points with a single value give 5 points; 5 points with 3 points give 3,
            // paired by index, with X from the left list.
            int Count = (LeftCount == 0) ? RightCount : (RightCount == 0) ? LeftCount : Math.Min(LeftCount, RightCount);
            for (int i = 0; i < Count; i++)
            {
                cDblPoint LeftPnt = (LeftCount > 0) ? Left.PointList[i] : null;
                cDblPoint RightPnt = (RightCount > 0) ? Right.PointList[i] : null;
                double X = (LeftPnt != null) ? LeftPnt.X : RightPnt.X;
                // A side with no points takes part through its Value at every point.
                double Y = Calc(Op, (LeftPnt != null) ? LeftPnt.Y : Left.Value, (RightPnt != null) ? RightPnt.Y : Right.Value);
                Result.PointList.Add(new cDblPoint(X, Y));
            }
            return Result;
        }

        private double Calc(string Op, double A, double B)
        {
            switch (Op)
            {
                case "+": return A + B;
                case "-": return A - B;
                case "*": return A * B;
                // Division by zero gives 0 rather than infinity or NaN.
                case "/": return (B == 0) ? 0 : A / B;
                case "=": return (A == B) ? 1 : 0;
                case "!=": return (A != B) ? 1 : 0;
                case "<": return (A < B) ? 1 : 0;
                case ">": return (A > B) ? 1 : 0;
                case "<=": return (A <= B) ? 1 : 0;
                // Only ">=" reaches here, because Compare, Sum, Term and Unary pass no other
                // operator.
                default: return (A >= B) ? 1 : 0;
            }
        }

        private string Digits(string s, ref int Pos)
        {
            int Start = Pos;
            while (Pos < s.Length && char.IsDigit(s[Pos]))
            {
                Pos++;
            }
            // Empty when no digit follows, and both callers treat that as a parse failure.
            return s.Substring(Start, Pos - Start);
        }

        private void SkipSpace(string s, ref int Pos)
        {
            // Only the space character is skipped, so a tab makes the text fail to parse.
            while (Pos < s.Length && s[Pos] == ' ')
            {
                Pos++;
            }
        }

        // Skips spaces; true when the next character is one of Chars.
        private bool NextIs(string s, ref int Pos, string Chars)
        {
            SkipSpace(s, ref Pos);
            // Pos stays past the skipped spaces even when the answer is false.
            return Pos < s.Length && Chars.IndexOf(s[Pos]) >= 0;
        }
    }
}
