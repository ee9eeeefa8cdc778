/*
 * Holds one plot variable: a set of numbered data traces parsed from a semicolon-separated
 * definition string, the imported and file traces added later, and the unit and limit lookups that
 * turn raw values into display text and back. Most calls pick a trace by its number, scan the
 * regular traces and often the imported list, and forward the work to each match. Raw edits pass
 * through AlignRaw and CheckRawLimits, and out-of-range values are reported and queued to the
 * product log. Unit and limit objects are looked up lazily from the axis names on first use, so
 * every conversion calls Init_Units_Limits before reading them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using SelriRix;

namespace ZendaTia
{
    public class PlotVar : Variable
    {
        /// <summary>
        /// Regular traces built from the definition string and by AddMathTrace. PlotPgn numbers
        /// them from the count in field 1, and AddMathTrace uses the number its caller passes.
        /// </summary>
        public List<TraceVar> TraceList;
        /// <summary>
        /// Imported and file traces, numbered by ImportReNumber to follow straight after the
        /// regular traces, so both lists share one numbering space.
        /// </summary>
        public List<TraceVar> ImportList;
        public List<RefLineData> RefLineList;
        /// <summary>
        /// Row of the clashing point found by the last CheckDuplicateX call that reported a
        /// duplicate; it is left unchanged when no duplicate is found.
        /// </summary>
        public int LastDuplicateSelect;
        int xLastEdit;
        /// <summary>
        /// Unit objects are resolved lazily by Init_Units_Limits from _str_x_units and _str_y_units
        /// and then cached once they are non-null.
        /// </summary>
        public UnitVar _x_unit;
        UnitVar _y_unit;
        /// <summary>
        /// A limit object, when found, takes precedence over the unit's own range in the
        /// get_*_raw_min and get_*_raw_max methods.
        /// </summary>
        LimitVar _x_limit;
        LimitVar _y_limit;
        /// <summary>
        /// Number of the trace that AddPointWithUndo, SaveDragUndo, GetPointSelect,
        /// RemoveDisplayErrors and CheckDisplayLimits act on, instead of taking a trace argument.
        /// </summary>
        public int TraceSelected = 1;
        public string strSettingHighLight = "";
        /// <summary>
        /// Set by GetStrPointList when adjacent X values would look the same; while true, any "XX"
        /// formatting shows one extra decimal place.
        /// </summary>
        bool AddDp = false;

        public int MaxPoints = 64;
        string _str_x_units = "";
        string _str_y_units = "";

        public PlotVar(string strPgn, ProductForm MyProduct)
        {
            // ParentProduct must be set and all three lists created before PlotPgn, because
            // PlotPgn expands names through the product and adds traces to TraceList.
            ParentProduct = MyProduct;
            TraceList = new List<TraceVar>();
            ImportList = new List<TraceVar>();
            RefLineList = new List<RefLineData>();
            _prefix = 'P';
            PlotPgn(strPgn);
        }

        /// <summary>
        /// Asks the owning product for this plot's point limit and returns 0 when there is no
        /// product; the local variable hides the MaxPoints field, so the field is not read here.
        /// </summary>
        public int GetMaxPoints()
        {
            int MaxPoints = 0;

            if (ParentProduct != null)
            {
                MaxPoints = ParentProduct.GetMaxPlotPoints(Id);
            }
            return (MaxPoints);
        }

        /// <summary>
        /// Parses the definition, split on ';': field 1 is "Id,firstTraceNumber", field 2 is the
        /// trace names, field 3 is "xUnits,yUnits", field 4 is the per-trace enable flags and field
        /// 5 is the help text. For example "X;PLT1,1;A,B;XU,YU;1,0;help" gives Id PLT1, trace A as
        /// number 1 in blue and B as number 2 in red, units XU and YU, and enables "1" and "0".
        /// Field 0 is not read.
        /// </summary>
        public void PlotPgn(string strPgn)
        {
            int TraceCount = 1;
            string[] strLines;
            string[] PgnFields = strPgn.Split(';');

            if (PgnFields.Length > 1)
            {
                strLines = PgnFields[1].Split(',');
                if (strLines.Length >= 2)
                {
                    Id = strLines[0];
                    // A number that does not parse leaves TraceCount at 0, so the first trace is
                    // numbered 0.
                    int.TryParse(strLines[1], out TraceCount);
                }
            }

            // The help text is read before the traces are built so each new TraceVar receives it.
            if (PgnFields.Length > 5)
            {
                strHelp = PgnFields[5];
            }

            if (PgnFields.Length > 2)
            {
                // Names are expanded through the product before splitting, so one field can yield
                // more traces than it lists literally.
                string strBuff = ParentProduct.ExpandAtAll(PgnFields[2]);
                string[] TraceNameList = strBuff.Split(',');
                foreach (string Name in TraceNameList)
                {
                    // Each trace's default colour comes from its number, so trace 1 is blue, trace
                    // 2 red and so on.
                    System.Drawing.Color MyColor = GetDefaultColor(TraceCount);
                    TraceList.Add(new TraceVar(Name, TraceCount, MyColor, ParentProduct, this, strHelp));
                    TraceCount++;
                }
            }

            if (PgnFields.Length > 3)
            {
                strLines = PgnFields[3].Split(',');
                if (strLines.Length >= 2)
                {
                    _str_x_units = strLines[0];
                    _str_y_units = strLines[1];
                }
            }

            if (PgnFields.Length > 4)
            {
                // Enable flags are matched to trace numbers counted from 1 by position, whatever
                // starting number field 1 gave the traces.
                TraceCount = 1;
                string strBuff = ParentProduct.ExpandAll(PgnFields[4]);
                strLines = strBuff.Split(',');
                foreach (string strTrace in strLines)
                {
                    set_trace_enable(TraceCount, strTrace);
                    TraceCount++;
                }
            }
        }

        /// <summary>
        /// Aligns the point to a representable raw value and appends it, with undo, to the trace
        /// picked by TraceSelected rather than by an argument.
        /// </summary>
        public void AddPointWithUndo(PointD MyData)
        {
            MyData = AlignRaw(MyData);
            foreach (TraceVar tr in TraceList)
            {
                if (TraceSelected == tr.trace_number)
                {
                    tr.AddPointWithUndo(MyData);
                }
            }
        }

        /// <summary>
        /// Imported traces are given a point limit of 0 before the list is passed on; regular
        /// traces keep the caller's limit.
        /// </summary>
        public void SetPointListWithUndo(int TraceSel, List<PointD> MyPointList, int MaxPnts, bool ForceColor)
        {
            if (is_imported_trace(TraceSel))
            {
                MaxPnts = 0;
            }
            foreach (TraceVar tr in TraceList)
            {
                if (TraceSel == tr.trace_number)
                {
                    tr.SetPointListWithUndo(MyPointList, MaxPnts, ForceColor);
                }
            }
        }

        public void MoveTraceWithUndo(int TraceSel, int yDelta)
        {
            // Pending GUI edit errors are copied into the data before the move, so the move starts
            // from what the user sees.
            RemoveDisplayErrors(1);
            foreach (TraceVar tr in TraceList)
            {
                if (TraceSel == tr.trace_number)
                {
                    // The axis limits are cast to int, so fractional raw limits are truncated
                    // before the trace checks the move against them.
                    tr.MoveTraceWithUndo(yDelta, (int)get_y_raw_min(), (int)get_y_raw_max());
                }
            }
        }

        /// <summary>
        /// Clears pending display errors first, then hands the selected point indices and the raw
        /// bounds to the matching trace, which applies the move with undo.
        /// </summary>
        public void MovePointsWithUndo(int TraceSel, List<int> PntSelList, double xDelta, double yDelta, double xRawMin, double xRawMax, double yRawMin, double yRawMax, int MaxPoints)
        {
            RemoveDisplayErrors(1);
            foreach (TraceVar tr in TraceList)
            {
                if (TraceSel == tr.trace_number)
                {
                    tr.MovePointsWithUndo(PntSelList, xDelta, yDelta, xRawMin, xRawMax, yRawMin, yRawMax, MaxPoints);
                }
            }
        }

        public void SaveDragUndo(List<PointD> OldDataList)
        {
            foreach (TraceVar tr in TraceList)
            {
                if (TraceSelected == tr.trace_number)
                {
                    tr.SaveDragUndo(OldDataList);
                }
            }
        }

        public void SaveUndo(int TraceSel, object UndoData)
        {
            foreach (TraceVar tr in TraceList)
            {
                if (TraceSel == tr.trace_number)
                {
                    tr.SaveUndo(UndoData);
                }
            }
        }

        public void UndoLast(int TraceSel)
        {
            foreach (TraceVar tr in TraceList)
            {
                if (TraceSel == tr.trace_number)
                {
                    tr.UndoLast();
                }
            }
        }

        public void RedoLast(int TraceSel)
        {
            foreach (TraceVar tr in TraceList)
            {
                if (TraceSel == tr.trace_number)
                {
                    tr.RedoLast();
                }
            }
        }

        public void AllDataBlack()
        {
            foreach (TraceVar tr in TraceList)
            {
                tr.AllDataBlack();
            }
        }

        /// <summary>
        /// Range checks are skipped for ghost traces. For other traces an out-of-range X or Y is
        /// reported only when ReportErrors is true, yet the value is still stored, and
        /// CheckRawLimits queues a log line even when nothing is shown.
        /// </summary>
        public void SetColorDataPoint(int TraceSel, int PointSel, ColorDataPoint MyData, bool ReportErrors)
        {
            string ErrorMsg = "";
            if (is_ghost_trace(TraceSel) == false)
            {
                ErrorMsg = CheckRawLimits(MyData.xRaw, "X", TraceSel);
                if (ReportErrors && ErrorMsg.Length > 0)
                {
                    ParentProduct.ShowRangeMsg(ErrorMsg, false);
                    // The logger receives a zero-based point index (PointSel - 1) and axis 0 for
                    // X; the Y check below logs axis 1.
                    ParentProduct.LogPlotError(Id, TraceSel, PointSel - 1, 0);
                }
                ErrorMsg = CheckRawLimits(MyData.yRaw, "Y", TraceSel);
                if (ReportErrors && ErrorMsg.Length > 0)
                {
                    ParentProduct.ShowRangeMsg(ErrorMsg, false);
                    ParentProduct.LogPlotError(Id, TraceSel, PointSel - 1, 1);
                }
            }

            foreach (TraceVar tr in TraceList)
            {
                if (TraceSel == tr.trace_number)
                {
                    bool SendData = false;
                    // Regular traces are updated without sending; the same point on an imported
                    // trace with this number is stored with sending turned on.
                    tr.SetRawDataPoint(PointSel, MyData.xRaw, MyData.yRaw,
                        MyData.strColorX, MyData.strColorY, SendData);
                    tr.SetReplyLoaded(PointSel);
                    if (ReportErrors == true)
                    {
                        // End-of-display handling runs only for reported edits, so the quiet
                        // nudges from the move_point_* methods skip it.
                        tr.EndOfDisplay(PointSel);
                    }
                }
            }
            foreach (TraceVar tr in ImportList)
            {
                if (TraceSel == tr.trace_number)
                {
                    bool SendData = true;
                    tr.SetRawDataPoint(PointSel, MyData.xRaw, MyData.yRaw,
                        MyData.strColorX, MyData.strColorY, SendData);
                    tr.SetReplyLoaded(PointSel);
                }
            }
        }

        /// <summary>
        /// Same as AddPointWithUndo but with no undo record, and the trace is given by the argument
        /// rather than by TraceSelected.
        /// </summary>
        public void add_data_point(int TraceSel, PointD MyData)
        {
            MyData = AlignRaw(MyData);
            foreach (TraceVar tr in TraceList)
            {
                if (TraceSel == tr.trace_number)
                {
                    tr.add_data_point(MyData);
                }
            }
        }

        public void RemoveDataPoint(int TraceSel, int PointSel)
        {
            foreach (TraceVar tr in TraceList)
            {
                if (TraceSel == tr.trace_number)
                {
                    tr.remove_data_point(PointSel);
                }
            }
        }

        /// <summary>
        /// Regular traces keep the caller's limit unless the trace is imported; imported traces
        /// with this number always receive 0.
        /// </summary>
        public void SetPointList(int TraceSel, List<PointD> MyPointList, int MaxPnts, string strColor, bool ForceColor)
        {
            if (is_imported_trace(TraceSel))
            {
                MaxPnts = 0;
            }
            foreach (TraceVar tr in TraceList)
            {
                if (TraceSel == tr.trace_number)
                {
                    tr.set_point_list(MyPointList, MaxPnts, strColor, ForceColor);
                }
            }
            MaxPnts = 0;
            foreach (TraceVar tr in ImportList)
            {
                if (TraceSel == tr.trace_number)
                {
                    tr.set_point_list(MyPointList, MaxPnts, strColor, ForceColor);
                }
            }
        }

        /// <summary>
        /// Renames only the first imported trace with this number and stops; nothing happens when
        /// no imported trace matches.
        /// </summary>
        public void ReNameImportedTrace(string TraceName, int TraceNumber)
        {
            if (ImportList != null)
            {
                foreach (TraceVar tr in ImportList)
                {
                    if (TraceNumber == tr.trace_number)
                    {
                        tr.set_trace_name(TraceName);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// A positive number renames an existing imported trace and is returned unchanged. Zero
        /// creates a new imported trace, renumbers the list, shows the trace and returns its new
        /// number. A negative number does nothing and is returned as given.
        /// </summary>
        public int AddImportedTrace(string TraceName, int TraceNumber)
        {
            if (ImportList != null)
            {
                if (TraceNumber > 0)
                {
                    ReNameImportedTrace(TraceName, TraceNumber);
                }
                if (TraceNumber == 0)
                {
                    // The colour is picked from number 0 (black) because the trace has no real
                    // number until ImportReNumber runs.
                    System.Drawing.Color MyColor = GetDefaultColor(TraceNumber);
                    string strHelp = "Imported Trace";
                    TraceVar tr = new TraceVar(TraceName, TraceNumber, MyColor, ParentProduct, this, strHelp);
                    tr.set_imported_trace();
                    ImportList.Add(tr);
                    ImportReNumber();
                    TraceNumber = tr.trace_number;
                    SetTraceView(TraceNumber, true);
                }
            }
            return TraceNumber;
        }

        /// <summary>
        /// Sets visibility on every regular and imported trace that carries this number.
        /// </summary>
        public void SetTraceView(int TraceSel, bool ViewOn)
        {
            foreach (TraceVar tr in TraceList)
            {
                if (TraceSel == tr.trace_number)
                {
                    tr.SetTraceViewOn(ViewOn);
                }
            }
            foreach (TraceVar tr in ImportList)
            {
                if (TraceSel == tr.trace_number)
                {
                    tr.SetTraceViewOn(ViewOn);
                }
            }
        }

        /// <summary>
        /// Numbers imported traces in list order straight after the regular traces: with three
        /// regular traces and two imports, the imports become 4 and 5. This assumes the regular
        /// traces occupy 1 to count.
        /// </summary>
        public void ImportReNumber()
        {
            int ImportCount = GetTraceCnt() + 1;
            foreach (TraceVar tr in ImportList)
            {
                tr.trace_number = ImportCount;
                ImportCount++;
            }
        }

        /// <summary>
        /// Builds a file trace with placeholder number -1, appends it, renumbers, then colours it
        /// from its final number; with three regular traces and no imports it becomes trace 4 in
        /// purple. Returns null only when ImportList is null.
        /// </summary>
        public TraceVar AddUserTrace(string TraceName)
        {
            int TraceSel = -1;
            TraceVar tr = null;

            if (ImportList != null)
            {
                string strHelp = "File Trace";
                tr = new TraceVar(TraceName, TraceSel, Color.Black, ParentProduct, this, strHelp);
                tr.set_imported_trace();
                ImportList.Add(tr);
                ImportReNumber();
                tr.set_trace_color(GetDefaultColor(tr.trace_number));
            }
            return tr;
        }

        /// <summary>
        /// Reads a ';' definition in which field 2 is the trace name, 3 the math expression, 5 the
        /// enable flag and 6 the help text; fields 0, 1 and 4 are not read and missing fields stay
        /// empty. The trace number is supplied by the caller, not taken from the string.
        /// </summary>
        public void AddMathTrace(string Buff, int TraceNumber)
        {
            string TraceName = "";
            string strMath = "";
            string strEnable = "";
            string strHelp = "";

            string[] strFields = Buff.Split(';');
            if (strFields.Length >= 3)
            {
                TraceName = strFields[2];
            }
            if (strFields.Length >= 4)
            {
                strMath = strFields[3];
            }
            if (strFields.Length >= 6)
            {
                strEnable = strFields[5];
            }
            if (strFields.Length >= 7)
            {
                strHelp = strFields[6];
            }

            System.Drawing.Color MyColor = GetDefaultColor(TraceNumber);
            TraceList.Add(new TraceVar(TraceName, TraceNumber, MyColor, ParentProduct, this, strHelp));
            // The math expression and enable flag are applied by number after the add, so they
            // reach the new trace along with any earlier trace that has the same number.
            set_math_trace(TraceNumber, strMath);
            set_trace_enable(TraceNumber, strEnable);
        }

        public void AddRefLine(string Buff)
        {
            RefLineList.Add(new RefLineData(Buff));
        }

        /// <summary>
        /// Stores a point received back from the device on each regular trace with this number;
        /// imported traces are not touched.
        /// </summary>
        public void rcv_data_point(int TraceSel, int PointSel, PointD MyData)
        {
            foreach (TraceVar tr in TraceList)
            {
                if (TraceSel == tr.trace_number)
                {
                    tr.set_reply_data_point(PointSel, MyData);
                }
            }
        }

        void remove_data_all(int TraceSel)
        {
            foreach (TraceVar tr in TraceList)
            {
                if (TraceSel == tr.trace_number)
                {
                    tr.remove_data_all();
                }
            }
        }

        void remove_data_all()
        {
            foreach (TraceVar tr in TraceList)
            {
                tr.remove_data_all();
            }
        }

        public void remove_reply_all(int TraceSel)
        {
            foreach (TraceVar tr in TraceList)
            {
                if (TraceSel == tr.trace_number)
                {
                    tr.remove_reply_all();
                }
            }
        }

        /// <summary>
        /// Moves the listed points like MovePointsWithUndo but records no undo and does not clear
        /// pending display errors first.
        /// </summary>
        public void MoveDotList(int TraceSel, List<int> PntSelList, double xDelta, double yDelta, double xRawMin, double xRawMax, double yRawMin, double yRawMax, int MaxPoints)
        {
            foreach (TraceVar tr in TraceList)
            {
                if (TraceSel == tr.trace_number)
                {
                    tr.MovePointsList(PntSelList, xDelta, yDelta, xRawMin, xRawMax, yRawMin, yRawMax, MaxPoints);
                }
            }
        }

        /// <summary>
        /// Shrinks yDelta to the smallest headroom of any point so the trace moves as one block
        /// without passing the maximum. With max 100, points at 90 and 95 and a delta of 10, the
        /// delta becomes 5; if any point already sits at the maximum, the delta becomes 0 and
        /// nothing moves.
        /// </summary>
        public void move_trace_up(int TraceSel, double yDelta)
        {
            RemoveDisplayErrors(1);
            double yMax = get_y_raw_max();
            List<ColorDataPoint> PntList = get_point_list(TraceSel);
            foreach (ColorDataPoint pt in PntList)
            {
                double MaxDelta = yMax - pt.yRaw;
                if (yDelta > MaxDelta)
                {
                    yDelta = MaxDelta;
                }
            }
            if (yDelta > 0)
            {
                // Each point is moved by index through move_point_up, which checks again for
                // display errors and may re-resolve the index.
                for (int PntSel = 1; PntSel <= GetPointCount(TraceSel); PntSel++)
                {
                    move_point_up(TraceSel, PntSel, yDelta);
                }
            }
        }

        /// <summary>
        /// Only a point that starts below the maximum is moved, by the full yDelta. The Y colour is
        /// set to red to mark the edit, and the point is written back with ReportErrors off.
        /// </summary>
        public void move_point_up(int TraceSel, int PointSel, double yDelta)
        {
            PointSel = RemoveDisplayErrors(PointSel);
            ColorDataPoint MyData = GetColorDataPoint(TraceSel, PointSel);
            if (MyData.yRaw < get_y_raw_max())
            {
                MyData.yRaw += yDelta;
                MyData.strColorY = "Red";
                SetColorDataPoint(TraceSel, PointSel, MyData, false);
            }
        }

        /// <summary>
        /// Mirror of move_trace_up that clamps the delta to the smallest distance above the
        /// minimum, which is truncated to int before use.
        /// </summary>
        public void move_trace_down(int TraceSel, double yDelta)
        {
            RemoveDisplayErrors(1);
            int yMin = (int)get_y_raw_min();
            List<ColorDataPoint> PntList = get_point_list(TraceSel);
            foreach (ColorDataPoint pt in PntList)
            {
                double MaxDelta = pt.yRaw - yMin;
                if (yDelta > MaxDelta)
                {
                    yDelta = MaxDelta;
                }
            }
            if (yDelta > 0)
            {
                for (int PntSel = 1; PntSel <= GetPointCount(TraceSel); PntSel++)
                {
                    move_point_down(TraceSel, PntSel, yDelta);
                }
            }
        }

        public void move_point_down(int TraceSel, int PointSel, double yDelta)
        {
            PointSel = RemoveDisplayErrors(PointSel);
            ColorDataPoint MyData = GetColorDataPoint(TraceSel, PointSel);
            if (MyData.yRaw > get_y_raw_min())
            {
                MyData.yRaw -= yDelta;
                MyData.strColorY = "Red";
                SetColorDataPoint(TraceSel, PointSel, MyData, false);
            }
        }

        /// <summary>
        /// Steps raw X by exactly 1 unless it is already at the maximum, and marks the X colour
        /// red; move_point_left below does the same toward the minimum.
        /// </summary>
        public void move_point_right(int TraceSel, int PointSel)
        {
            PointSel = RemoveDisplayErrors(PointSel);
            ColorDataPoint MyData = GetColorDataPoint(TraceSel, PointSel);
            if (MyData.xRaw < get_x_raw_max())
            {
                MyData.xRaw += 1;
                MyData.strColorX = "Red";
                SetColorDataPoint(TraceSel, PointSel, MyData, false);
            }
        }

        public void move_point_left(int TraceSel, int PointSel)
        {
            PointSel = RemoveDisplayErrors(PointSel);
            ColorDataPoint MyData = GetColorDataPoint(TraceSel, PointSel);
            if (MyData.xRaw > get_x_raw_min())
            {
                MyData.xRaw -= 1;
                MyData.strColorX = "Red";
                SetColorDataPoint(TraceSel, PointSel, MyData, false);
            }
        }

        /// <summary>
        /// Asks every regular trace to copy received data into its raw data; ForcedSend is passed
        /// to each unchanged.
        /// </summary>
        public void RcvToRaw(bool ForcedSend)
        {
            foreach (TraceVar tr in TraceList)
            {
                tr.RcvToRaw(ForcedSend);
            }
        }

        /// <summary>
        /// True only when every regular trace matches its raw data, and also true when there are no
        /// traces. The &amp;= runs the compare on every trace with no early exit.
        /// </summary>
        public bool CompareToRaw()
        {
            bool EqualByte = true;
            foreach (TraceVar tr in TraceList)
            {
                EqualByte &= tr.CompareToRaw();
            }
            return EqualByte;
        }

        public void ClearPlotData()
        {
            remove_data_all();
        }

        public void ClearPlotData(int TraceSel)
        {
            remove_data_all(TraceSel);
        }

        /// <summary>
        /// Recalculates only the traces flagged as math traces, in list order.
        /// </summary>
        public void CalcMathTraces()
        {
            foreach (TraceVar te in TraceList)
            {
                if (te.is_math_trace())
                {
                    te.CalcMathTrace();
                }
            }
        }

        /// <summary>
        /// Returns the result from the last matching trace, or false when no trace has this number.
        /// </summary>
        public bool SortTrace(int TraceSel)
        {
            bool PointsChanged = false;
            foreach (TraceVar te in TraceList)
            {
                if (TraceSel == te.trace_number)
                {
                    PointsChanged = te.Sort();
                }
            }
            return PointsChanged;
        }

        public void RemoveDuplicates(int TraceSel)
        {
            foreach (TraceVar te in TraceList)
            {
                if (TraceSel == te.trace_number)
                {
                    te.RemoveDuplicates();
                }
            }
        }

        /// <summary>
        /// Returns the point from the last matching regular trace, or (0, 0) when none matches.
        /// </summary>
        public PointD GetDataPoint(int TraceSel, int PointSel)
        {
            PointD MyPoint = new PointD(0.0, 0.0);
            foreach (TraceVar te in TraceList)
            {
                if (TraceSel == te.trace_number)
                {
                    MyPoint = te.get_data_point(PointSel);
                }
            }
            return MyPoint;
        }

        /// <summary>
        /// Returns null when no regular trace has this number; the move_point_* methods read the
        /// result directly.
        /// </summary>
        public ColorDataPoint GetColorDataPoint(int TraceSel, int PointSel)
        {
            ColorDataPoint MyPoint = null;
            foreach (TraceVar te in TraceList)
            {
                if (TraceSel == te.trace_number)
                {
                    MyPoint = te.get_color_data_point(PointSel);
                }
            }
            return MyPoint;
        }

        public int GetPointCount(int TraceSel)
        {
            int PntCnt = 0;
            foreach (TraceVar te in TraceList)
            {
                if (TraceSel == te.trace_number)
                {
                    PntCnt = te.get_point_count();
                }
            }
            return PntCnt;
        }

        /// <summary>
        /// Returns the trace's own list object, not a copy, or null when no regular trace matches.
        /// </summary>
        public List<ColorDataPoint> get_point_list(int TraceSel)
        {
            List<ColorDataPoint> Point_List = null;
            foreach (TraceVar te in TraceList)
            {
                if (TraceSel == te.trace_number)
                {
                    Point_List = te.get_point_list();
                }
            }
            return Point_List;
        }

        /// <summary>
        /// Returns a copy from the first regular trace with this number, then from the imported
        /// list, and null when neither has one.
        /// </summary>
        public List<PointD> GetPointListCopy(int TraceSel)
        {
            List<PointD> Point_List = null;
            foreach (TraceVar te in TraceList)
            {
                if (TraceSel == te.trace_number)
                {
                    Point_List = te.get_point_list_copy();
                    return Point_List;
                }
            }
            foreach (TraceVar te in ImportList)
            {
                if (TraceSel == te.trace_number)
                {
                    Point_List = te.get_point_list_copy();
                    return Point_List;
                }
            }
            return Point_List;
        }

        /// <summary>
        /// Builds "x,y,colorX,colorY" strings. The first pass sets AddDp if two neighbouring X
        /// values give the same text, so the second pass's "XX" format shows one more decimal. For
        /// example 2.51 and 2.54 shown with one decimal both read "2.5", so the output uses "2.51"
        /// and "2.54".
        /// </summary>
        public List<string> GetStrPointList(int TraceSel)
        {
            List<string> StrPntList = new List<string>();
            List<ColorDataPoint> Point_List = get_point_list(TraceSel);
            if (Point_List != null)
            {
                // AddDp is a field, so its value persists and also affects later "XX" calls
                // elsewhere; it is reset only when the trace exists.
                AddDp = false;
                string DspLast = "";
                foreach (ColorDataPoint pnt in Point_List)
                {
                    string DspData = RawToDisplayStr(pnt.xRaw, "X");
                    if (DspLast == DspData)
                    {
                        AddDp = true;
                    }
                    DspLast = DspData;
                }

                foreach (ColorDataPoint pnt in Point_List)
                {
                    string DspData1 = RawToDisplayStr(pnt.xRaw, "XX");
                    string DspData2 = RawToDisplayStr(pnt.yRaw, "Y");
                    StrPntList.Add(DspData1 + "," + DspData2 + "," + pnt.strColorX + "," + pnt.strColorY);
                }
            }
            return StrPntList;
        }

        /// <summary>
        /// Returns the 1-based index of the first point in the selected trace whose raw X equals
        /// the reference X exactly; when none matches it returns the point count plus one.
        /// </summary>
        public int GetPointSelect(PointD RefDataPoint)
        {
            int PointSel = 1;
            List<ColorDataPoint> PointList = get_point_list(TraceSelected);
            foreach (ColorDataPoint pnt in PointList)
            {
                if (pnt.xRaw == RefDataPoint.X)
                    break;
                PointSel++;
            }
            return PointSel;
        }

        /// <summary>
        /// Builds "0203;Id;trace,point;" followed by up to four hex points from PointSel and a
        /// closing ";". With Id P1, trace 2, point 5 and six points, the result has the hex for
        /// points 5 and 6. From MffVersion 4 on, it stops at the first point whose reply is not yet
        /// loaded.
        /// </summary>
        public string get_loaded_mff_data(int TraceSel, int PointSel, int MffVersion)
        {
            int i = 0;
            int Pnt_Cnt = GetPointCount(TraceSel);
            string PgnData = "0203;" + Id + ";" + TraceSel.ToString() + "," + PointSel.ToString() + ";";
            // The loop always runs four times, and passes past the last point add nothing.
            while (i++ < 4)
            {
                if (PointSel <= Pnt_Cnt)
                {
                    if (MffVersion >= 4 && !GetReplyLoaded(TraceSel, PointSel))
                        break;
                    PgnData += GetHexDataPoint(TraceSel, PointSel++);
                }
            }
            PgnData += ";";
            return PgnData;
        }

        /// <summary>
        /// Same block layout as get_loaded_mff_data but with no reply-loaded check, so up to four
        /// points are always included while they exist.
        /// </summary>
        public string get_mff_data(int TraceSel, int PointSel)
        {
            int i = 0;
            int Pnt_Cnt = GetPointCount(TraceSel);
            string PgnData = "0203;" + Id + ";" + TraceSel.ToString() + "," + PointSel.ToString() + ";";
            while (i++ < 4)
            {
                if (PointSel <= Pnt_Cnt)
                {
                    PgnData += GetHexDataPoint(TraceSel, PointSel++);
                }
            }
            PgnData += ";";
            return PgnData;
        }

        /// <summary>
        /// Concatenates X then Y as hex, each with its unit's byte count. Formats starting with "F"
        /// pass the double as it is; other formats round to long first with Convert.ToInt64, which
        /// rounds halves to even. An axis with no unit adds nothing.
        /// </summary>
        public string GetHexDataPoint(int TraceSel, int PointSel)
        {
            string HexPoint = "";
            PointD MyPoint = GetDataPoint(TraceSel, PointSel);
            Init_Units_Limits();
            if (_x_unit != null)
            {
                string FmtX = _x_unit.get_format();
                int HexByteCntX = get_x_hex_byte_cnt();
                if (FmtX.StartsWith("F"))
                {
                    HexPoint += get_hex_string(MyPoint.X, HexByteCntX);
                }
                else
                {
                    long Xll = System.Convert.ToInt64(MyPoint.X);
                    HexPoint += get_hex_string(Xll, HexByteCntX);
                }
            }

            if (_y_unit != null)
            {
                string FmtY = _y_unit.get_format();
                int HexByteCntY = get_y_hex_byte_cnt();
                if (FmtY.StartsWith("F"))
                {
                    HexPoint += get_hex_string(MyPoint.Y, HexByteCntY);
                }
                else
                {
                    long Yll = System.Convert.ToInt64(MyPoint.Y);
                    HexPoint += get_hex_string(Yll, HexByteCntY);
                }
            }
            return HexPoint;
        }

        /// <summary>
        /// Falls back to 2 bytes when no X unit resolves; get_y_hex_byte_cnt below does the same
        /// for Y.
        /// </summary>
        public int get_x_hex_byte_cnt()
        {
            int HexByteCnt = 2;
            Init_Units_Limits();
            if (_x_unit != null)
            {
                HexByteCnt = _x_unit.get_hex_byte_count();
            }
            return HexByteCnt;
        }

        public int get_y_hex_byte_cnt()
        {
            int HexByteCnt = 2;
            Init_Units_Limits();
            if (_y_unit != null)
            {
                HexByteCnt = _y_unit.get_hex_byte_count();
            }
            return HexByteCnt;
        }

        public double get_y_raw_data(int TraceSel, int PointSel)
        {
            PointD MyPoint = GetDataPoint(TraceSel, PointSel);
            return MyPoint.Y;
        }

        /// <summary>
        /// The limit object's range wins over the unit's; with neither resolved the bound is 0.0.
        /// The other three bound getters follow the same order.
        /// </summary>
        public double get_x_raw_min()
        {
            double RawMin = 0.0;
            Init_Units_Limits();
            if (_x_limit != null)
            {
                RawMin = _x_limit.get_raw_min();
            }
            else if (_x_unit != null)
            {
                RawMin = _x_unit.get_raw_min();
            }
            return RawMin;
        }

        public double get_y_raw_min()
        {
            double RawMin = 0.0;
            Init_Units_Limits();
            if (_y_limit != null)
            {
                RawMin = _y_limit.get_raw_min();
            }
            else if (_y_unit != null)
            {
                RawMin = _y_unit.get_raw_min();
            }
            return RawMin;
        }

        public double get_x_raw_max()
        {
            Init_Units_Limits();
            if (_x_limit != null)
            {
                return(_x_limit.get_raw_max());
            }
            else if (_x_unit != null)
            {
                return(_x_unit.get_raw_max());
            }
            return 0.0;
        }

        public double get_y_raw_max()
        {
            Init_Units_Limits();
            if (_y_limit != null)
            {
                return(_y_limit.get_raw_max());
            }
            else if (_y_unit != null)
            {
                return(_y_unit.get_raw_max());
            }
            return 0.0;
        }

        /// <summary>
        /// Finds the smallest whole raw step up from the axis minimum that changes the displayed
        /// text, trying up to 1000 steps. If the text never changes the result is 1001, which is
        /// also what any xySel other than "X" or "Y" gives, since both texts are then empty.
        /// </summary>
        public double get_raw_step(string xySel)
        {
            string UnitStr = "";
            string NewStr = "";
            double display = 0.0;
            double step = 1.0;
            if (xySel == "X")
            {
                display = get_x_raw_min();
            }
            if (xySel == "Y")
            {
                display = get_y_raw_min();
            }
            int LpCnt = 1000;
            UnitStr = RawToDisplayStr(display, xySel);
            while (LpCnt-- > 0)
            {
                NewStr = RawToDisplayStr(display + step, xySel);
                if (UnitStr != NewStr)
                {
                    break;
                }
                step += 1.0;
            }
            return step;
        }

        public string get_x_format()
        {
            string Fmt = "";
            Init_Units_Limits();
            if (_x_unit != null)
            {
                Fmt = _x_unit.get_format();
            }
            return Fmt;
        }

        public string get_y_format()
        {
            string Fmt = "";
            Init_Units_Limits();
            if (_y_unit != null)
            {
                Fmt = _y_unit.get_format();
            }
            return Fmt;
        }

        /// <summary>
        /// Looks up the row whose X matches the stored xLastEdit in the last matching trace; 0 when
        /// no trace matches.
        /// </summary>
        public int FindLastEdit(int TraceSel)
        {
            int RowSel = 0;
            foreach (TraceVar tr in TraceList)
            {
                if (TraceSel == tr.trace_number)
                {
                    RowSel = tr.find_x_data_match(xLastEdit);
                }
            }
            return RowSel;
        }

        /// <summary>
        /// Sets the trace name itself, unlike set_trace_name below, which sets the display name;
        /// the returned string is always empty.
        /// </summary>
        public string SetTraceName(int MyTrace, string MyName)
        {
            string DonotDelName = "";
            foreach (TraceVar tr in TraceList)
            {
                if (MyTrace == tr.trace_number)
                {
                    tr.set_trace_name(MyName);
                }
            }

            return DonotDelName;
        }

        /// <summary>
        /// Resets every regular and imported trace to the colour derived from its current number,
        /// so the colours follow any renumbering.
        /// </summary>
        public void setDefaultColors()
        {
            foreach (TraceVar te in TraceList)
            {
                Color MyColor = GetDefaultColor(te.trace_number);
                te.set_trace_color(MyColor);
            }

            foreach (TraceVar te in ImportList)
            {
                Color MyColor = GetDefaultColor(te.trace_number);
                te.set_trace_color(MyColor);
            }
        }

        public void ClearDisplayBlank()
        {
            foreach (TraceVar te in TraceList)
            {
                te.ClearDisplayBlank();
            }
        }

        public void set_math_trace(int TraceSel, string strMath)
        {
            foreach (TraceVar te in TraceList)
            {
                if (TraceSel == te.trace_number)
                {
                    te.set_math_trace(strMath);
                }
            }
        }

        public void set_trace_name(int TraceSel, string MyName)
        {
            foreach (TraceVar te in TraceList)
            {
                if (TraceSel == te.trace_number)
                {
                    te.set_display_name(MyName);
                }
            }
        }

        public void set_trace_enable(int TraceSel, string MyEnable)
        {
            foreach (TraceVar te in TraceList)
            {
                if (TraceSel == te.trace_number)
                {
                    te.set_trace_enable(MyEnable);
                }
            }
        }

        public void set_trace_color(int TraceSel, System.Drawing.Color MyColor)
        {
            foreach (TraceVar te in TraceList)
            {
                if (TraceSel == te.trace_number)
                {
                    te.set_trace_color(MyColor);
                }
            }
            foreach (TraceVar te in ImportList)
            {
                if (TraceSel == te.trace_number)
                {
                    te.set_trace_color(MyColor);
                }
            }
        }

        /// <summary>
        /// Returns the regular trace count, which ImportReNumber uses as the base for import
        /// numbers.
        /// </summary>
        public int GetTraceCnt()
        {
            int TraceCnt = 0;
            if (TraceList != null)
            {
                TraceCnt = TraceList.Count;
            }
            return TraceCnt;
        }

        public int GetImportCnt()
        {
            int ImportCnt = 0;
            if (ImportList != null)
            {
                ImportCnt = ImportList.Count;
            }
            return ImportCnt;
        }

        /// <summary>
        /// Searches regular traces first and returns the first match; among imported traces the
        /// last match wins. Returns an empty string when nothing matches.
        /// </summary>
        public string GetTraceName(int TraceSel)
        {
            string TraceName = "";
            foreach (TraceVar te in TraceList)
            {
                if (TraceSel == te.trace_number)
                {
                    TraceName = te.get_display_name();
                    return TraceName;
                }
            }
            foreach (TraceVar te in ImportList)
            {
                if (TraceSel == te.trace_number)
                {
                    TraceName = te.get_display_name();
                }
            }
            return TraceName;
        }

        /// <summary>
        /// The enabled check is on this plot, not on the trace, so a disabled plot finds nothing;
        /// otherwise the first trace with an equal display name is returned.
        /// </summary>
        public TraceVar FindTraceByName(string strName)
        {
            foreach (TraceVar te in TraceList)
            {
                if (get_enabled() && strName == te.get_display_name())
                {
                    return(te);
                }
            }
            return (null);
        }

        public string GetDefaultTraceName(int MyTrace)
        {
            string TraceName = "";
            foreach (TraceVar tr in TraceList)
            {
                if (MyTrace == tr.trace_number)
                {
                    TraceName = tr.get_default_name();
                }
            }
            return TraceName;
        }

        /// <summary>
        /// Starts from the default colour for the number, then takes the trace's own colour; an
        /// imported match overrides a regular one.
        /// </summary>
        public Color get_trace_color(int TraceSel)
        {
            Color MyColor = GetDefaultColor(TraceSel);
            foreach (TraceVar te in TraceList)
            {
                if (TraceSel == te.trace_number)
                {
                    MyColor = te.get_trace_color();
                }
            }
            foreach (TraceVar te in ImportList)
            {
                if (TraceSel == te.trace_number)
                {
                    MyColor = te.get_trace_color();
                }
            }
            return MyColor;
        }
        
        /// <summary>
        /// This check and the is_* checks below answer from the first regular trace with the number
        /// and return false when none matches; is_imported_trace also searches the imported list.
        /// </summary>
        public bool is_ghost_trace(int TraceSel)
        {
            foreach (TraceVar te in TraceList)
            {
                if (TraceSel == te.trace_number)
                {
                    return (te.is_ghost_trace());
                }
            }
            return(false);
        }

        public bool is_imported_trace(int TraceSel)
        {
            foreach (TraceVar te in TraceList)
            {
                if (TraceSel == te.trace_number)
                {
                    return (te.is_imported_trace());
                }
            }
            foreach (TraceVar te in ImportList)
            {
                if (TraceSel == te.trace_number)
                {
                    return (te.is_imported_trace());
                }
            }
            return(false);
        }
        
        public bool is_math_trace(int TraceSel)
        {
            foreach (TraceVar te in TraceList)
            {
                if (TraceSel == te.trace_number)
                {
                    return (te.is_math_trace());
                }
            }
            return(false);
        }

        public bool is_xfer_trace(int TraceSel)
        {
            foreach (TraceVar te in TraceList)
            {
                if (TraceSel == te.trace_number)
                {
                    return (te.is_xfer_trace());
                }
            }
            return (false);
        }

        /// <summary>
        /// Reports blank when no regular trace has this number.
        /// </summary>
        public bool GetDisplayBlank(int TraceSel, int PointSel)
        {
            bool IsBlank = true;
            if (TraceList != null)
            {
                foreach (TraceVar te in TraceList)
                {
                    if (TraceSel == te.trace_number)
                    {
                        IsBlank = te.GetDisplayBlank(PointSel);
                    }
                }
            }
            return IsBlank;
        }

        /// <summary>
        /// Lists every regular trace's display name, or none at all when this plot is disabled.
        /// </summary>
        public List<string> get_trace_name_list()
        {
            List<string> StrList = new List<string>();
            foreach (TraceVar te in TraceList)
            {
                if (this.get_enabled())
                {
                    StrList.Add(te.get_display_name());
                }
            }
            return StrList;
        }

        /// <summary>
        /// Returns the trace's 1-based position in TraceList, not its trace number, or 0 when no
        /// name matches or the plot is disabled.
        /// </summary>
        public int GetPlotNameMatch(string strName)
        {
            int TraceCnt = 0;
            int TraceSel = 0;
            foreach (TraceVar te in TraceList)
            {
                if (get_enabled())
                {
                    TraceCnt++;
                    if (strName == te.get_display_name())
                    {
                        TraceSel = TraceCnt;
                        break;
                    }
                }
            }
            return (TraceSel);
        }

        public List<string> get_xfer_trace_list()
        {
            List<string> StrList = new List<string>();
            foreach (TraceVar te in TraceList)
            {
                if (get_enabled() && te.is_xfer_trace())
                {
                    StrList.Add(te.get_display_name());
                }
            }
            return StrList;
        }

        /// <summary>
        /// Returns the selected tab of the first plot page bound to this plot's Id, or an empty
        /// string when no page is bound.
        /// </summary>
        public string GetTabSel()
        {
            string TabName = "";
            foreach (PagePlot PgPlot in ParentProduct.PlotPageList)
            {
                if (PgPlot != null && PgPlot.strPlotVariable == Id)
                {
                    TabName = PgPlot.strSelectedTab;
                    break;
                }
            }
            return TabName;
        }

        /// <summary>
        /// TraceIndex is a zero-based list position, not a trace number; positions at or past the
        /// count give an empty string.
        /// </summary>
        public string GetTraceHelp(int TraceIndex)
        {
            string MyHelpText = "";
            if (TraceIndex < this.TraceList.Count)
            {
                TraceVar MyTraceVar = TraceList[TraceIndex];
                MyHelpText = MyTraceVar.GetTraceHelp();
            }
            return (MyHelpText);
        }
        
        /// <summary>
        /// When the plot page holds pending GUI errors, the page's values are copied into this
        /// plot, which can reorder points. The selected trace's point is remembered first and found
        /// again by its X, so the returned index may differ from the one passed in.
        /// </summary>
        public int RemoveDisplayErrors(int PointSel)
        {
            PagePlot PgPlot = ParentProduct.FindPlotPage(Id);
            if (PgPlot != null && PgPlot.GuiErrorList.Count > 0)
            {
                PointD OldPoint = GetDataPoint(TraceSelected, PointSel);
                PgPlot.CopyGuiToPlotVar(-1);
                PointSel = GetPointSelect(OldPoint);
            }
            return PointSel;
        }

        /// <summary>
        /// Parses the display text to raw for the given axis and checks it against the limits of
        /// the selected trace.
        /// </summary>
        public string CheckDisplayLimits(string DisplayData, string strXySel)
        {
            double RawData = DisplayStrToRaw(DisplayData, strXySel);
            return CheckRawLimits(RawData, strXySel, TraceSelected);
        }

        /// <summary>
        /// A trace number of 0 marks every regular trace.
        /// </summary>
        public void SetTraceDirty(bool MyDirty, int TraceSel)
        {
            foreach (TraceVar tr in TraceList)
            {
                if (TraceSel == 0 || TraceSel == tr.trace_number)
                {
                    tr.SetDirty(MyDirty);
                }
            }
        }

        public void ClearReplyStatus()
        {
            foreach (TraceVar tr in TraceList)
            {
                if (tr != null)
                {
                    tr.ClearReplyStatus();
                }
            }
        }

        bool GetReplyLoaded(int TraceSel, int PointSel)
        {
            bool Status = false;
            foreach (TraceVar tr in TraceList)
            {
                if (tr != null && tr.trace_number == TraceSel)
                {
                    Status = tr.GetReplyLoaded(PointSel);
                }
            }
            return Status;
        }

        public void SetReplyLoaded()
        {
            foreach (TraceVar tr in TraceList)
            {
                if (tr != null)
                {
                    tr.SetReplyLoaded();
                }
            }
        }

        public void SetReplyLoaded(int MyTraceNumber)
        {
            foreach (TraceVar tr in TraceList)
            {
                if (tr != null && MyTraceNumber == tr.trace_number)
                {
                    tr.SetReplyLoaded();
                }
            }
        }

        public void SetReplyLoaded(int MyTraceNumber, int MyPointSel)
        {
            foreach (TraceVar tr in TraceList)
            {
                if (tr != null && MyTraceNumber == tr.trace_number)
                {
                    tr.SetReplyLoaded(MyPointSel);
                }
            }
        }

        public void ClearReplyStatus(int ReqTraceNumber)
        {
            foreach (TraceVar tr in TraceList)
            {
                if (tr != null && tr.trace_number == ReqTraceNumber)
                {
                    tr.ClearReplyStatus();
                }
            }
        }

        /// <summary>
        /// Concatenates the limit errors for every non-ghost regular trace. The reported trace
        /// number is a list position counted from 1, and ghost traces still use up a position. A
        /// console line is written even when no error is found.
        /// </summary>
        public string check_send_limits()
        {
            string Buff = "";
            int TraceNum = 1;
            foreach (TraceVar tr in TraceList)
            {
                if (!tr.is_ghost_trace())
                {
                    List<ColorDataPoint> MyPointList = tr.get_point_list();
                    foreach (ColorDataPoint PntPair in MyPointList)
                    {
                        Buff += CheckRawLimits(PntPair.xRaw, "X", TraceNum);
                        Buff += CheckRawLimits(PntPair.yRaw, "Y", TraceNum);
                    }
                }
                TraceNum++;
            }
            System.Console.WriteLine("Error: " + Buff + " trace sel " + TraceNum);
            return Buff;
        }
        
        /// <summary>
        /// Converts the display text to raw, then looks for another row in the trace with the same
        /// X. A match on any row other than RowSel is reported and saved in LastDuplicateSelect; a
        /// match on RowSel itself is not a duplicate.
        /// </summary>
        public string CheckDuplicateX(int TraceSel, int RowSel, string DisplayData)
        {
            string DisplayError = "";
            double RawData = DisplayStrToRaw(DisplayData, "X");
            foreach (TraceVar te in TraceList)
            {
                if (TraceSel == te.trace_number)
                {
                    int DupRow = te.find_x_data_match(RawData);
                    if (DupRow > 0 && DupRow != RowSel)
                    {
                        LastDuplicateSelect = DupRow;
                        string OldData = RawToDisplayStr(RawData, "X");
                        DisplayError = "Duplicate X data detected\n New Data = " + DisplayData + ", Old Data = " + OldData;
                    }
                }
            }
            return (DisplayError);
        }

        /// <summary>
        /// Formats a value that is already in display units, with no conversion. "XX" picks the X
        /// unit and adds a decimal while AddDp is set; an axis with no unit gives an empty string.
        /// </summary>
        public string DisplayDblToStr(double DisplayData, string xySel)
        {
            string DisplayStr = "";
            int DecPlaces = 0;
            UnitVar MyUnits = null;
            Init_Units_Limits();

            if (xySel.StartsWith("X"))
            {
                MyUnits = _x_unit;
            }
            if (xySel.StartsWith("Y"))
            {
                MyUnits = _y_unit;
            }
            if (MyUnits != null)
            {
                DecPlaces = MyUnits.get_decimal_places();
                if (xySel.StartsWith("XX") && AddDp)
                {
                    DecPlaces++;
                }
                DisplayStr = DisplayData.ToString(get_fmt_str(DecPlaces));
            }
            return DisplayStr;
        }

        /// <summary>
        /// Converts raw to display units before formatting. Any xySel starting with X or Y picks
        /// that axis, so "XX" works here, unlike RawToDisplayDbl.
        /// </summary>
        public string RawToDisplayStr(double RawData, string xySel)
        {
            string DisplayStr = "";
            double DisplayData = 0;
            int DecPlaces = 0;
            UnitVar MyUnits = null;
            Init_Units_Limits();

            if (xySel.StartsWith("X"))
            {
                MyUnits = _x_unit;
            }
            if (xySel.StartsWith("Y"))
            {
                MyUnits = _y_unit;
            }
            if (MyUnits != null)
            {
                DisplayData = MyUnits.get_display_value(RawData);
                DecPlaces = MyUnits.get_decimal_places();
                if (xySel.StartsWith("XX") && AddDp)
                {
                    DecPlaces++;
                }
                DisplayStr = DisplayData.ToString(get_fmt_str(DecPlaces));
            }
            return DisplayStr;
        }

        /// <summary>
        /// Matches only exactly "X" or "Y"; any other value, including "XX", returns 0.
        /// </summary>
        public double RawToDisplayDbl(double RawData, string xySel)
        {
            double DisplayData = 0;
            UnitVar MyUnits = null;
            Init_Units_Limits();
            if (xySel.Equals("X"))
            {
                MyUnits = _x_unit;
            }
            if (xySel.Equals("Y"))
            {
                MyUnits = _y_unit;
            }
            if (MyUnits != null)
            {
                DisplayData = MyUnits.get_display_value(RawData);
            }
            return DisplayData;
        }

        /// <summary>
        /// Text that does not parse yields 0, which is then reverse-converted. Parsing follows the
        /// current culture's number format.
        /// </summary>
        public double DisplayStrToRaw(string DisplayData, string xySel)
        {
            double RawData = 0;
            UnitVar MyUnits = null;
            Init_Units_Limits();
            if (xySel.Equals("X"))
            {
                MyUnits = _x_unit;
            }
            if (xySel.Equals("Y"))
            {
                MyUnits = _y_unit;
            }
            Double.TryParse(DisplayData, out RawData);

            if (MyUnits != null)
            {
                RawData = MyUnits.get_reverse_value(RawData);

                //round so the exact value is sent when the units use decimal places
                RawData = RoudnFunction(RawData, MyUnits.get_decimal_places(false));
            }     
            return RawData;
        }

        /// <summary>
        /// Rounds to the given number of decimals: 12.3456 at 2 places becomes round(1234.56) =
        /// 1235, then 12.35. Math.Round rounds halves to even, so 0.125 becomes 0.12.
        /// </summary>
        public double RoudnFunction(double DblData, int decimal_places)
        {
            double multiplierFactor = Math.Pow(10, decimal_places);
            DblData = Math.Round(DblData * multiplierFactor) / multiplierFactor;

            return DblData;
        }

        /// <summary>
        /// Same as DisplayStrToRaw but passes isEnglish to the unit and skips the decimal rounding.
        /// </summary>
        public double DisplayStrToRaw(string DisplayData, string xySel, Boolean isEnglish)
        {
            double RawData = 0;
            UnitVar MyUnits = null;
            Init_Units_Limits();
            if (xySel.Equals("X"))
            {
                MyUnits = _x_unit;
            }
            if (xySel.Equals("Y"))
            {
                MyUnits = _y_unit;
            }
            Double.TryParse(DisplayData, out RawData);
            if (MyUnits != null)
            {
                RawData = MyUnits.get_reverse_value(RawData, isEnglish);
            }
            return RawData;
        }

        /// <summary>
        /// Reverse-converts a display double and returns it as an int through ConvertToInt32; with
        /// no unit the value is converted unchanged.
        /// </summary>
        public int DisplayDblToRaw(double DblData, string xySel)
        {
            int RawData = 0;
            UnitVar MyUnits = null;
            Init_Units_Limits();
            if (xySel.Equals("X"))
            {
                MyUnits = _x_unit;
            }
            if (xySel.Equals("Y"))
            {
                MyUnits = _y_unit;
            }
            if (MyUnits != null)
            {
                DblData = MyUnits.get_reverse_value(DblData);
            }
            RawData = ConvertToInt32(DblData);
            return RawData;
        }

        public double DisplayDblToRawDbl(double DblData, string xySel)
        {
            double RawData = 0;
            UnitVar MyUnits = null;
            Init_Units_Limits();
            if (xySel.Equals("X"))
            {
                MyUnits = _x_unit;
            }
            if (xySel.Equals("Y"))
            {
                MyUnits = _y_unit;
            }
            if (MyUnits != null)
            {
                DblData = MyUnits.get_reverse_value(DblData);
            }
            RawData = DblData;
            return RawData;
        }

        /// <summary>
        /// Decodes the hex text with the axis format; any xySel other than "X" or "Y" decodes with
        /// an empty format.
        /// </summary>
        public double HexToRawData(string strHex, string xySel)
        {
            string strFmt = "";
            double RawNum = 0;

            if (xySel.Equals("X"))
            {
                strFmt = get_x_format();
            }
            if (xySel.Equals("Y"))
            {
                strFmt = get_y_format();
            }
            RawNum = HexToBinary(strHex, strFmt);
            return RawNum;
        }

        /// <summary>
        /// For non-float formats, the raw value is sent to display units and back to an integer
        /// raw, so it snaps to a value the unit can represent. Float formats are kept as given, and
        /// an xySel matching neither axis returns 0.
        /// </summary>
        public double AlignRaw(double RawData, string xySel)
        {
            double AlignRaw = 0.00;
            double DisplayData = 0.00;

            if (xySel.StartsWith("X"))
            {
                if (get_x_format().StartsWith("F"))
                {
                    AlignRaw = RawData;
                }
                else
                {
                    DisplayData = RawToDisplayDbl(RawData, "X");
                    AlignRaw = DisplayDblToRaw(DisplayData, "X");
                }
            }
            if (xySel.StartsWith("Y"))
            {
                if (get_y_format().StartsWith("F"))
                {
                    AlignRaw = RawData;
                }
                else
                {
                    DisplayData = RawToDisplayDbl(RawData, "Y");
                    AlignRaw = DisplayDblToRaw(DisplayData, "Y");
                }
            }
            return AlignRaw;
        }

        public PointD AlignRaw(PointD RawData)
        {
            double xAlign = AlignRaw(RawData.X, "X");
            double yAlign = AlignRaw(RawData.Y, "Y");
            return new PointD(xAlign, yAlign);
        }

        /// <summary>
        /// A name is tried first as a limit. If a limit is found its unit id gives the unit;
        /// otherwise the name is used directly as a unit id. Found objects are cached, and lookups
        /// that return null are retried on every call.
        /// </summary>
        void Init_Units_Limits()
        {
            if (_str_x_units.Length > 0)
            {
                if (_x_limit == null)
                {
                    _x_limit = ParentProduct.FindLimitVar(_str_x_units);
                }
                if (_x_unit == null)
                {
                    if (_x_limit != null)
                    {
                        _x_unit = ParentProduct.FindUnitVar(_x_limit.get_unit_Id());
                    }
                    else
                    {
                        _x_unit = ParentProduct.FindUnitVar(_str_x_units);
                    }
                }
            }
            if (_str_y_units.Length > 0)
            {
                if (_y_limit == null)
                {
                    _y_limit = ParentProduct.FindLimitVar(_str_y_units);
                }
                if (_y_unit == null)
                {
                    if (_y_limit != null)
                    {
                        _y_unit = ParentProduct.FindUnitVar(_y_limit.get_unit_Id());
                    }
                    else
                    {
                        _y_unit = ParentProduct.FindUnitVar(_str_y_units);
                    }
                }
            }
        }

        //This checks the raw data for a given trace.
        public string CheckRawLimits(double RawData, string strXySel, int TraceSel)
        {
            // The range is inclusive. For an xySel other than "X" or "Y" both bounds are 0, so any
            // nonzero value is out of range.
            string ErrorMessage = "";
            double Tmin = 0.0;
            double Tmax = 0.0;

            if (strXySel == "X")
            {
                Tmin = get_x_raw_min();
                Tmax = get_x_raw_max();
            }
            if (strXySel == "Y")
            {
                Tmin = get_y_raw_min();
                Tmax = get_y_raw_max();
            }

            //Report errors when data exceeds limit.
            if (RawData < Tmin || RawData > Tmax)
            {
                // An out-of-range value produces a multi-line message for the caller, and a log
                // line is always queued as well.
                string tabName = GetTabSel();
                string strLowLimit = RawToDisplayStr(Tmin, strXySel);
                string strHighLimit = RawToDisplayStr(Tmax, strXySel);
                string strData = RawToDisplayStr(RawData, strXySel);
                string PlotName = GetTraceName(TraceSel);
                ErrorMessage = "Trace: " + TraceSel.ToString() + "\nRange: " +
                    strLowLimit + " to " + strHighLimit + "\n" + strXySel + " Data: " +
                    strData + "\n" + PlotName + "\nTab " + tabName + "\n\n";
                // Fixed-width columns: "Error_" padded to 12 characters, plus the 23-character
                // timestamp, gives 35, which is padded to 39 before the product fields.
                string LogMessage = "Error_         ";
                LogMessage = LogMessage.Substring(0, 12);   //pad with spaces
                LogMessage += DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.fff") + "         ";
                LogMessage = LogMessage.Substring(0, 39);
                LogMessage += "P/N " + ParentProduct.GetProductPn() + ", S/N " + ParentProduct.GetProductSn();
                LogMessage += ", CheckRawLimits, " + Id + " Trace " + TraceSel.ToString() + ", Range " + strLowLimit + " to " + strHighLimit +
                    ", " + strXySel + " Data " + strData + ",  " + PlotName + "\n";
                this.ParentProduct.main_hub.AddToLogQue(LogMessage);
            }
            return ErrorMessage;
        }

        Color GetDefaultColor(int trace)
        {
            Color MyColor;
            // Colours repeat every 16 trace numbers, so 17 gives blue like 1. A remainder of 12, 0
            // or a negative value falls to black.
            int color = (trace % 16);
            switch (color)
            {
                case 0:
                    MyColor = Color.Black;
                    break;
                case 1:
                    MyColor = Color.Blue;
                    break;
                case 2:
                    MyColor = Color.Red;
                    break;
                case 3:
                    MyColor = Color.Green;
                    break;
                case 4:
                    MyColor = Color.Purple;
                    break;
                case 5:
                    MyColor = Color.BlueViolet;
                    break;
                case 6:
                    MyColor = Color.Gray;
                    break;
                case 7:
                    MyColor = Color.IndianRed;
                    break;
                case 8:
                    MyColor = Color.DarkMagenta;
                    break;
                case 9:
                    MyColor = Color.DarkOrchid;
                    break;
                case 10:
                    MyColor = Color.DarkRed;
                    break;
                case 11:
                    MyColor = Color.DarkSeaGreen;
                    break;
                case 13:
                    MyColor = Color.DarkSlateBlue;
                    break;
                case 14:
                    MyColor = Color.DarkSlateGray;
                    break;
                case 15:
                    MyColor = Color.DarkTurquoise;
                    break;
                default:
                    MyColor = Color.Black;
                    break;
            }
            return MyColor;
        }
    }
}
