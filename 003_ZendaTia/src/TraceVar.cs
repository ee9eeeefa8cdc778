/*
 * Holds one plot trace as a list of raw X/Y points, each with its own X and Y color, alongside a
 * reply list and a per-point reply status used when the trace is exchanged with the product. Reply
 * points are cut at the first X that does not increase, then either copied into the raw list by
 * RcvToRaw or checked against it by CompareToRaw using the parent plot's display formatting. Chart
 * edits (drags, cursor adds, whole-trace shifts) work on copies from get_point_list_copy, clamp
 * their deltas to limits, and write back through set_point_list; before and after snapshots go to
 * a per-trace UndoRedo. Every raw write goes through set_raw_data_point, which marks that index's
 * reply status as saved, and GetNoReplyTrace later checks that status. Outgoing MFF lines are
 * built four hex points at a time.
 */
using System ;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Diagnostics;
using SelriRix;

namespace ZendaTia
{
  /// <summary>
  /// A trace belonging to one PlotVar. Point indexes in the public methods are 1-based: index P
  /// maps to list slot P-1, and out-of-range indexes are mostly ignored or answered with a (0,0)
  /// point.
  /// </summary>
  public class TraceVar : Variable
  {
    // This is the upgrade to PlotVar... a collection of points with color, or a collection of points from DSP
    //  Initial implementation is a list of points with color in raw format
    private List<ColorDataPoint> _trace_color_data;
    /// <summary>
    /// Reply points indexed like the raw points; filled by set_reply_data_point, which pads any gap
    /// with (0,0).
    /// </summary>
    private List<PointD> _reply_trace;
    /// <summary>
    /// Per-point reply state: 0 none, 1 loaded, 2 validated, 3 saved. Loaded tests check for 1 or
    /// more, so validated and saved points also count as loaded.
    /// </summary>
    private List<int>    _reply_status;
    /// <summary>
    /// Per-point flag saying whether a point should be shown blank; slots added by padding start as
    /// true.
    /// </summary>
    private List<bool>   _display_blank;
    
    public    int trace_number;
    /// <summary>
    /// Set by both set_imported_trace and set_math_trace. While it is set, RcvToRaw and
    /// CompareToRaw do nothing to the points.
    /// </summary>
    private   bool GhostTrace;
    private   bool ImportedTrace;
    private   bool MathTrace;
    private   string strTraceMath="";
    private   Color _traceColor=Color.Red;
    private   string _traceHelp="";
    private   PlotVar ParentPlotVar;
    public    string UserName="";
    /// <summary>
    /// Undo stack for this trace only. Every entry pushed by the methods here is a
    /// List&lt;cUndoTrace&gt;, which UndoLast and RedoLast cast back.
    /// </summary>
    private   UndoRedo TraceUndo;
    public    bool IniViewOn;
    public    bool TraceViewOn;
    

    public TraceVar(string MyTraceName, int MyTraceNumber,
                    Color MyColor, ProductForm MyParent,
                    PlotVar MyPlotVar, string MyHelp) 
    {
      _prefix = 't';
      ParentProduct = MyParent;
      ParentPlotVar = MyPlotVar;
      // Builds the variable id from the 't' prefix and the number, so trace number 3 gets the id
      // "t3".
      Id = _prefix + MyTraceNumber.ToString();
      _Name = MyTraceName;
      trace_number = MyTraceNumber;
      _trace_color_data = new List<ColorDataPoint>();
      _reply_trace = new List<PointD>();
      _reply_status = new List<int>();
      _display_blank = new List<bool>();
      _traceColor = MyColor;
      _traceHelp = MyHelp;
      TraceUndo = new UndoRedo();
    }

  public void SetTraceViewOn(bool status)
  {
    TraceViewOn = status;
  }

  // ***** Communications *****

  public void RcvToRaw(bool ForcedSend) // Copy the received trace into the raw
  {
    bool ValidReply = true;

    // Imported and math traces set GhostTrace and are never filled from a reply.
    if (!is_ghost_trace())
    {
      // Drops any reply points from the first X that fails to increase, so only a rising run is
      // copied.
      RemoveEnd();
      int reply_count = get_reply_count();
      ParentPlotVar.GetMaxPoints();
      // A point that is loaded or saved but not validated clears ForcedSend.
      for(int P =  1; P <= reply_count; P++)
      {
        if (!get_reply_validated(P))
        {
          ForcedSend = false;
        }
      }
      for (int P = 1; P <= reply_count; P++)
      {
          PointD MyData = get_reply_point(P);
          // Limit errors are reported per axis, but the point is still copied.
          CheckDataRange(MyData, P);
          // ValidReply is passed as ForceColor, so both color strings are set to Black on every
          // point, and set_raw_data_point marks each point saved.
          SetRawDataPoint(P, MyData.X, MyData.Y, "Black", "Black", ValidReply);
      }
    }
  }

  public bool CompareToRaw()
  {
    string StrToDisp, StrToReply, strErr, strMsg, PntNumStr;
    bool is_trace_data_good = true;

    StrToDisp = "";
    StrToReply = "";

    if (!is_ghost_trace())
    {
      RemoveEnd();
      int reply_count = get_reply_count();
      ParentPlotVar.GetMaxPoints();

      // Any reply point not in the validated state (2) makes the comparison fail at once, before
      // any message is shown or logged.
      for (int P = 1; P <= reply_count; P++)
      {
        if (!get_reply_validated(P))
        {
          return false;
        }
      }

      for (int P = 1; P <= reply_count; P++)
      {
        PointD PntTrace = get_data_point(P);
        PointD PntReply = get_reply_point(P);
        // When there is no parent plot, no point can mismatch and the result stays true.
        if (ParentPlotVar != null)
        {
          // X values are compared as display strings rather than as doubles, so raw values that
          // format to the same text count as equal.
          StrToDisp = ParentPlotVar.RawToDisplayStr(PntTrace.X, "XX");
          StrToReply = ParentPlotVar.RawToDisplayStr(PntReply.X, "XX");
          if (StrToDisp != StrToReply)
          {
            is_trace_data_good = false;
            PntNumStr = P.ToString();
            strMsg = "Compare: Trace Data X " + StrToDisp + " to Reply Data " + StrToReply
              + "\nPoint Number " + PntNumStr + "\nTrace Name " + get_display_name() + "\n\n";
            ParentProduct.ShowCompareMsg(strMsg);
            // Builds fixed log columns: "Error_" padded to 11 characters, then the 23-character
            // timestamp padded and cut to end at column 39. That leaves five spaces after the
            // timestamp before the P/N and S/N fields.
            strErr = "Error_         ";
            strErr = strErr.Substring(0, 11); ;
            strErr = strErr + DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.fff") + "         ";
            strErr = strErr.Substring(0, 39);
            strErr = strErr + "P/N " + ParentProduct.GetProductPn() + ", S/N " + ParentProduct.GetProductSn();
            strErr = strErr + ", " + strMsg;
            ParentProduct.main_hub.AddToLogQue(strErr);
          }

          // The Y check repeats the X check, so one point can produce two messages and two log
          // lines.
          StrToDisp = ParentPlotVar.RawToDisplayStr(PntTrace.Y, "Y");
          StrToReply = ParentPlotVar.RawToDisplayStr(PntReply.Y, "Y");
          if (StrToDisp != StrToReply)
          {
            is_trace_data_good = false;
            PntNumStr = P.ToString();
            strMsg = "Compare: Trace Data Y " + StrToDisp + " to Reply Data " + StrToReply
              + "\nPoint Number " + PntNumStr + "\nTrace Name " + get_display_name() + "\n\n";
            ParentProduct.ShowCompareMsg(strMsg);
            strErr = "Error_         ";
            strErr = strErr.Substring(0, 11); ;
            strErr = strErr + DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.fff") + "         ";
            strErr = strErr.Substring(0, 39);
            strErr = strErr + "P/N " + ParentProduct.GetProductPn() + ", S/N " + ParentProduct.GetProductSn();
            strErr = strErr + ", " + strMsg;
            ParentProduct.main_hub.AddToLogQue(strErr);
          }
        }       
      }
    }
    return is_trace_data_good;
  }

  /// <summary>
  /// Compares two raw points the same way CompareToRaw does, through the parent's display strings
  /// for X and Y. It returns true when there is no parent plot.
  /// </summary>
  public bool CompareRawPoints(PointD RawPointA, PointD RawPointB)
  {
    string strA, strB;
    bool is_point_equal = true;

      if (ParentPlotVar != null)
      {
        strA = ParentPlotVar.RawToDisplayStr(RawPointA.X, "XX");
        strB = ParentPlotVar.RawToDisplayStr(RawPointB.X, "XX");
        if (strA != strB)
        {
          is_point_equal = false;
        }

        strA = ParentPlotVar.RawToDisplayStr(RawPointA.Y, "Y");
        strB = ParentPlotVar.RawToDisplayStr(RawPointB.Y, "Y");
        if (strA != strB)
        {
          is_point_equal = false;
        }
      }   
    return is_point_equal;
  }

  private void CheckDataRange(PointD MyData, int PointSel)
  {
    string strErr;
    // An empty string from CheckRawLimits means the value is in range.
    strErr = ParentPlotVar.CheckRawLimits(MyData.X, "X", trace_number);
    if (strErr.Length > 0)
    {
      ParentProduct.ShowRangeMsg(strErr, false);
      // The point index is passed zero-based, and the last argument names the axis: 0 for X, 1 for
      // Y.
      ParentProduct.LogPlotError(Id, trace_number, PointSel - 1, 0);
    }
    strErr = ParentPlotVar.CheckRawLimits(MyData.Y, "Y", trace_number);
    if (strErr.Length > 0)
    {
      ParentProduct.ShowRangeMsg(strErr, false);
      ParentProduct.LogPlotError(Id, trace_number, PointSel - 1, 1);
    }
  }

  // ***** Set Trace Data *****

  public void ClearTraceData()
  {
    int PntNum;

    if (!is_ghost_trace())
    {
      for (PntNum = 1; (PntNum <= get_point_count()); PntNum++)
      {
      }
    }
  }

  /// <summary>
  /// Walks the raw points and looks for any whose reply status is not saved (3). Each such point
  /// clears this trace's dirty state and the product's transfer-dirty flags, and shows its own
  /// no-reply message. Afterwards every point's colors are reset to Black, whatever the result.
  /// Returns true if at least one point was unsaved.
  /// </summary>
  public bool GetNoReplyTrace()
  {
    // if all reply_trace data came back try to save the data; else error
    int PntNum;
    bool no_reply = false;

    int point_count = get_point_count();
    for (PntNum = 1; (PntNum <= point_count); PntNum ++)
    {
      if (!GetReplySaved(PntNum))
      {
        no_reply = true;
        if (ParentPlotVar != null)
        {
          SetDirty(false);
          ParentProduct.ReqXferDirty = 0;
          ParentProduct.DirtyFlag = false;
          ParentProduct.ShowNoReplyMsg("Plot Trace: " + get_display_name() + ",  " +
                                       ParentPlotVar.Id + " Trace " + trace_number + "\n");
        }
      }
    }
    AllDataBlack();
    return no_reply;
  }

  /// <summary>
  /// Counts the raw points whose reply status is not saved, using the same test as GetNoReplyTrace
  /// but without side effects.
  /// </summary>
  public int DetectNoReplyTrace()
  {
    // if all reply_trace data came back try to save the data; else error
    int PntNum;
    int counter = 0;

    int point_count = get_point_count();
    for (PntNum = 1; (PntNum <= point_count); PntNum++)
    {
      if (!GetReplySaved(PntNum))
      {
        counter++;
      }
    }
    return counter;
  }

  // ***** for dragging on Chart *****

  public void MovePointsList(List<int> PntSelList, double xDelta, double yDelta,
                             double xRawMin, double xRawMax, double yRawMin, double yRawMax, int MaxPoints)
  {
    List<PointD> tempPointList;

    // First pass moves the selected points on a scratch copy only, to find how far the result
    // would break the limits or the X ordering.
    tempPointList = get_point_list_copy();  // Test with copy first
    foreach (int PntSel in PntSelList)
    {
      MoveDotList(tempPointList, PntSel, xDelta, yDelta);
    }
    // Reduces the requested deltas by the measured overshoot, so the second pass stays inside the
    // limits.
    xDelta = MinMaxDeltaX(tempPointList, xRawMin, xRawMax, xDelta);
    yDelta = MinMaxDeltaY(tempPointList, yRawMin, yRawMax, yDelta);

    // Starts again from a fresh copy, because the scratch copy already holds the unclamped move.
    tempPointList = get_point_list_copy();  // Move it now
    foreach (int PntSel in PntSelList)
    {
      MoveDotList(tempPointList, PntSel, xDelta, yDelta);
    }
    {
      bool ForceColor = false;
      // Changed coordinates are colored Red, since ForceColor is false.
      set_point_list(tempPointList, MaxPoints, "Red", ForceColor);
    }
  }

  /// <summary>
  /// Snapshots the points, runs the clamped move, snapshots again, and stores the before and after
  /// lists under this trace's number on the undo stack.
  /// </summary>
  public void MovePointsWithUndo(List<int> PntSelList, double xDelta, double yDelta,
                                 double xRawMin, double xRawMax, double yRawMin, double yRawMax, int MaxPoints)
  {
    List<cUndoTrace> tempPointDataList = new List<cUndoTrace>();

    List<PointD> tempOldPointList = get_point_list_copy();
    MoveSelPnts(PntSelList, xDelta, yDelta, xRawMin, xRawMax, yRawMin, yRawMax, MaxPoints);
    List<PointD> tempNewPointList = get_point_list_copy();

    tempPointDataList.Add(new cUndoTrace(trace_number, tempOldPointList, tempNewPointList));

    SaveUndo(tempPointDataList);
  }

  private void MoveSelPnts(List<int> PntSelList, double xDelta, double yDelta,
                           double xRawMin, double xRawMax, double yRawMin, double yRawMax, int MaxPoints)
  {
    List<PointD> tempPointList;

    tempPointList = get_point_list_copy();  // Test with copy first
    foreach (int PntSel in PntSelList)
    {
      MoveDotList(tempPointList, PntSel, xDelta, yDelta);
    }
    xDelta = MinMaxDeltaX(tempPointList, xRawMin, xRawMax, xDelta);
    yDelta = MinMaxDeltaY(tempPointList, yRawMin, yRawMax, yDelta);

    tempPointList = get_point_list_copy();  // Move it now
    foreach (int PntSel in PntSelList)
    {
      MoveDotList(tempPointList, PntSel, xDelta, yDelta);
    }
    {
      bool ForceColor = false;
      // Same two-pass clamped move as MovePointsList, but the write-back goes through
      // SetPointListWithUndo, which pushes its own undo entry.
      SetPointListWithUndo(tempPointList, MaxPoints, ForceColor);
    }
  }

  /// <summary>
  /// Adds the deltas to one 1-based point in the given list; an index outside the list is ignored.
  /// </summary>
  private void MoveDotList(List<PointD> PointList, int PointSel, double xDelta, double yDelta)
  {
    int x = PointSel - 1;
    if ((x >= 0) && (x < PointList.Count))
    {
      PointD pnt = PointList[PointSel - 1];

      double xnew = pnt.X + xDelta;

      double ynew = pnt.Y + yDelta;
      PointList[PointSel - 1] = new PointD(xnew, ynew);
    }
  }

  private double MinMaxDeltaX(List<PointD> PointList, double xRawMin, double xRawMax, double xDelta)
  {
    double xChg;
    string xFormat = xGetFormat();

    // The sign of the requested delta decides which side's limit and ordering are checked.
    if (xDelta < 0)
    {
      // MinXDelta returns 0 or a negative overshoot. Subtracting it shrinks the leftward move; for
      // example, a delta of -10 with an overshoot of -2 becomes -8.
      xChg = MinXDelta(PointList, xRawMin, xFormat);
      // Whichever xChg is more negative is what we look for
      //  does not matter if both are 0 or positive
      // This just calculates how much diff between requested delta and fth distance
      xDelta -= xChg;
    }
    else
    {
      // MaxXDelta returns 0 or a positive overshoot, which likewise shrinks a rightward move.
      xChg = MaxXDelta(PointList, xRawMax, xFormat);
      // Whichever xChg is more positive is what we look for
      //  does not matter if both are 0 or negative
      xDelta -= xChg;
    }
    return xDelta;
  }

  /// <summary>
  /// Returns the parent's X format string, or an empty string when there is no parent, which the X
  /// checks treat as the integer spacing case.
  /// </summary>
  private string xGetFormat()
  {
    string xFormat = "";
    if (ParentPlotVar != null)
    {
      xFormat = ParentPlotVar.get_x_format();
    }
    return xFormat;
  }

  private double MinMaxDeltaY(List<PointD> PointList, double yRawMin, double yRawMax, double yDelta)
  {
    double yChg;

    if (yDelta < 0)
    {
      yChg = MinYDelta(PointList, yRawMin);
      // Whichever yChg is more negative is what we look for
      //  does not matter if both are 0 or positive
      yDelta -= yChg;
    }
    else
    {
      yChg = MaxYDelta(PointList, yRawMax);
      // Whichever yChg is more positive is what we look for
      //  does not matter if both are 0 or negative
      yDelta -= yChg;
    }
    return yDelta;
  }

  /// <summary>
  /// Finds the most negative of two things: each point's distance above xRawMin, and each gap to
  /// the next point minus the minimum spacing (0.01 for format "F", 1 otherwise). It starts from 0,
  /// so in-range, well-spaced points give 0. For example, trial points at X 20 and 20 give a gap of
  /// 0, which minus 1 is -1.
  /// </summary>
  private double MinXDelta(List<PointD> PointList, double xRawMin, string xFormat)
  {
    double xTemp, xChg;
    xTemp = 0.0;
    xChg = 0.0;
    if (PointList.Count > 0)
    {
      foreach (PointD pnt in PointList)
      {
        xTemp = pnt.X - xRawMin;
        if (xTemp < xChg)
        {
          xChg = xTemp;
        }
      }
      // Every adjacent pair is checked, not just the moved points, so a pair that is already too
      // close also limits the move.
      for (int PntSel = 0; PntSel < PointList.Count - 1; PntSel++)
      {
        xTemp = PointList[PntSel + 1].X - PointList[PntSel].X;
        if (xFormat == "F")
        {
          xTemp -= 0.01; // Check with scaling
        }
        else
        {
          xTemp--;
        }
        if (xTemp < xChg)
        {
          xChg = xTemp;
        }
      }
    }
    return xChg;
  }
  /// <summary>
  /// Mirror of MinXDelta for rightward moves. It finds the largest positive amount by which any
  /// point exceeds xRawMax, or by which a point comes within the minimum spacing of the next one.
  /// For example, points at X 10 and 10.5 in integer format give 10 - 10.5 + 1 = 0.5.
  /// </summary>
  private double MaxXDelta(List<PointD> PointList, double xRawMax, string xFormat)
  {
    double xTemp, xChg;
    xTemp = 0.0;
    xChg = 0.0;
    if (PointList.Count > 0)
    {
      foreach (PointD pnt in PointList)
      {
        xTemp = pnt.X - xRawMax;
        if (xTemp > xChg)
        {
          xChg = xTemp;
        }
      }
      for (int PntSel = 0; PntSel < PointList.Count - 1; PntSel++)
      {
        xTemp = PointList[PntSel].X - PointList[PntSel + 1].X;
        if (xFormat == "F")
        {
          xTemp += 0.01; // Check with scaling
        }
        else
        {
          xTemp += 1;
        }
        if (xTemp > xChg)
        {
          xChg = xTemp;
        }
      }
    }
    return xChg;
  }

  /// <summary>
  /// Y has only range limits and no ordering rule; the result is the most negative distance of any
  /// point below yRawMin, or 0.
  /// </summary>
  private double MinYDelta(List<PointD> PointList, double yRawMin)
  {
    double yTemp, yChg;
    yTemp = 0.0;
    yChg = 0.0;
    if (PointList.Count > 0)
    {
      foreach (PointD pnt in PointList)
      {
        yTemp = pnt.Y - yRawMin;
        if (yTemp < yChg)
        {
          yChg = yTemp;
        }
      }
    }
    return yChg;
  }

  /// <summary>
  /// Largest distance of any point above yRawMax, or 0 when all points are within the limit.
  /// </summary>
  private double MaxYDelta(List<PointD> PointList, double yRawMax)
  {
    double yTemp, yChg;
    yTemp = 0.0;
    yChg = 0.0;
    if (PointList.Count > 0)
    {
      foreach (PointD pnt in PointList)
      {
        yTemp = pnt.Y - yRawMax;
        if (yTemp > yChg)
        {
          yChg = yTemp;
        }
      }
    }
    return yChg;
  }

  // ***** for cursors on Chart *****

  public void AddPointWithUndo(PointD MyData)
  {
    bool DuplicatesRemoved;
    List<cUndoTrace> UndoPointList = new List<cUndoTrace>();
    List<PointD> OldPointList = get_point_list_copy();
    // The new point is appended in Red, then sorted into X order. The bubble sort swaps only on a
    // strictly greater X, so a new point whose X already exists stays after the existing one, and
    // RemoveDuplicates deletes the new point.
    add_data_point(MyData);
    Sort();
    DuplicatesRemoved = RemoveDuplicates();
    if (DuplicatesRemoved)
    {
      // When a duplicate is found, no undo entry is recorded; the existing points remain, now in
      // sorted order.
      MessageBox.Show("Duplicate X data detected");
      return;
    }
    List<PointD> NewPointList = get_point_list_copy();
    UndoPointList.Add(new cUndoTrace(trace_number, OldPointList, NewPointList));
    SaveUndo(UndoPointList);
  }
  /// <summary>
  /// Wraps set_point_list with before and after snapshots; the new points are written with Red as
  /// the change color.
  /// </summary>
  public void SetPointListWithUndo(List<PointD> MyPointList, int MaxPnts, bool ForceColor)
  {
    List<cUndoTrace> UndoPointList = new List<cUndoTrace>();
    List<PointD> OldPointList = get_point_list_copy();
    set_point_list(MyPointList, MaxPnts, "Red", ForceColor);
    List<PointD> NewPointList = get_point_list_copy();
    UndoPointList.Add(new cUndoTrace(trace_number, OldPointList, NewPointList));
    SaveUndo(UndoPointList);

  }
  public void MoveTraceWithUndo(int yDelta, int yRawMin, int yRawMax)
  {
    List<cUndoTrace> UndoPointList = new List<cUndoTrace>();
    List<PointD> OldPointList = get_point_list_copy();
    // MoveTrace clamps the shift so that no point leaves the Y limits.
    MoveTrace(yDelta, yRawMin, yRawMax);
    List<PointD> NewPointList = get_point_list_copy();
    UndoPointList.Add(new cUndoTrace(trace_number, OldPointList, NewPointList));
    SaveUndo(UndoPointList);
  }

  public void MovePointXWithUndo(int PointSel, int xDelta, int xRawMin, int xRawMax)
  {
    List<cUndoTrace> UndoPointList = new List<cUndoTrace>();
    List<PointD> OldPointList = get_point_list_copy();
    MovePointX(PointSel, xDelta, xRawMin, xRawMax);
    List<PointD> NewPointList = get_point_list_copy();
    UndoPointList.Add(new cUndoTrace(trace_number, OldPointList, NewPointList));
    SaveUndo(UndoPointList);
  }
  public void MovePointYWithUndo(int PointSel, int yDelta, int yRawMin, int yRawMax)
  {
    List<cUndoTrace> UndoPointList = new List<cUndoTrace>();
    List<PointD> OldPointList = get_point_list_copy();
    MovePointY(PointSel, yDelta, yRawMin, yRawMax);
    List<PointD> NewPointList = get_point_list_copy();
    UndoPointList.Add(new cUndoTrace(trace_number, OldPointList, NewPointList));
    SaveUndo(UndoPointList);
  }

  /// <summary>
  /// For a drag done elsewhere: the caller supplies the list taken before the drag, and the current
  /// points become the redo state.
  /// </summary>
  public void SaveDragUndo(List<PointD> OldPointList)
  {
    List<cUndoTrace> UndoPointList = new List<cUndoTrace>();
    List<PointD> NewPointList = get_point_list_copy();
    UndoPointList.Add(new cUndoTrace(trace_number, OldPointList, NewPointList));
    SaveUndo(UndoPointList);
  }

  // ***** Undo Redo Support ****

  public void SaveUndo(object UndoData)
  {
    TraceUndo.SaveUndo(UndoData);
  }

  public void UndoLast()
  {
    // A null result means there is nothing to undo; otherwise each entry's OldList replaces the
    // whole point list.
    List<cUndoTrace> UndoList = (List<cUndoTrace>)TraceUndo.UndoLast();
    if (UndoList != null)
    {
      foreach (cUndoTrace PointData in UndoList)
      {
        List<PointD> ListPoints = (List<PointD>)PointData.OldList;
        if (ListPoints != null)
        {
          bool ForceColor = false;  // Override when resetting
          // MaxPnts 0 means no limit, so the list is rewritten in full and truncated to the
          // snapshot's length.
          set_point_list(ListPoints, 0, "Red", ForceColor);
        }
      }
    }
  }

  public void RedoLast()
  {
    List<cUndoTrace> UndoList = (List<cUndoTrace>)TraceUndo.RedoLast();
    if (UndoList != null)
    {
      foreach (cUndoTrace PointData in UndoList)
      {
        // Redo applies each entry's NewList in the same way.
        List<PointD> ListPoints = (List<PointD>)PointData.NewList;
        if (ListPoints != null)
        {
          bool ForceColor = false;  // Override when resetting
          set_point_list(ListPoints, 0, "Red", ForceColor);
        }
      }
    }
  }
  // ***** Functions to fetch Variables *****

  public void set_trace_name(string MyName)
  {
    // A name containing "@T" refers to a text variable, looked up by the name without its first
    // character. The new name is set on that variable, and UserName is left unchanged.
    if (_Name.Contains("@T"))
    {
      TextVar TempTextVar = ParentProduct.FindTextVar(_Name.Substring(1));
      if (TempTextVar != null)
      {
        TempTextVar.set_user_name(MyName);
      }
    }
    else
    {
      UserName = MyName;
    }
  }

  /// <summary>
  /// Resets both color strings of every raw point to Black, typically once the data counts as
  /// settled.
  /// </summary>
  public void AllDataBlack()
  {
    foreach (ColorDataPoint PntData in _trace_color_data)
    {
      PntData.strColorX = "Black";
      PntData.strColorY = "Black";
    }
  }

  /// <summary>
  /// Writes the given points over the raw list from index 1 on. A MaxPnts of 0 or less means no
  /// limit, and at that limit the loop stops. set_point_count then cuts any old points past the
  /// last index reached. For example, 10 stored points and a 6-point list with MaxPnts 0 leave 6
  /// points. Only coordinates that change get strColor unless ForceColor is set.
  /// </summary>
  public void set_point_list(List<PointD> MyPointList, int MaxPnts, string strColor, bool ForceColor)
  {
    int JetSel = 0;
    foreach (PointD PntData in MyPointList)
    {
      JetSel++;
      if ((MaxPnts > 0) && (JetSel > MaxPnts)) break;
      set_raw_data_point(JetSel, PntData.X, PntData.Y, strColor, strColor, ForceColor);
    }
    set_point_count(JetSel);
  }

  public void SetRawDataPoint(int PointSel, double xData, double yData, string strColorX, string strColorY, bool ForceColor)
  {
    set_raw_data_point(PointSel, xData, yData, strColorX, strColorY, ForceColor);
  }

  /// <summary>
  /// Appends without sorting and without touching reply status; callers such as AddPointWithUndo
  /// sort afterwards.
  /// </summary>
  public void add_data_point(PointD MyData)
  {
    _trace_color_data.Add(new ColorDataPoint(MyData.X, MyData.Y, "Red", "Red"));
  }

  public void MoveTrace(double yDelta, int yRawMin, int yRawMax)
  {
    double yChangeToMax, yChangeToMin;

    // Narrows yDelta in turn against every point, so the final value keeps the whole trace inside
    // [yRawMin, yRawMax]. For example, with points at Y 40 and 90, a max of 100 and a delta of
    // +30, the delta becomes +10.
    foreach (ColorDataPoint TempPntData in _trace_color_data)
    {
      yChangeToMax = yRawMax - TempPntData.yRaw;
      yChangeToMin = yRawMin - TempPntData.yRaw;
      if (yDelta > yChangeToMax) yDelta = yChangeToMax;
      if (yDelta < yChangeToMin) yDelta = yChangeToMin;
    }

    if (yDelta != 0)
    {
      // Every point gets the same clamped shift, and each changed Y is colored Red.
      for (int PntSel = 1; PntSel <= get_point_count(); ++PntSel)
      {
        MovePointY(PntSel, yDelta);
      }
    }
  }

  public void MovePointY(int PointSel, double yDelta, int yRawMin, int yRawMax)
  {
    double yChangeToMax, yChangeToMin;

    // Clamps the shift for one point so that its Y stays within the limits; a delta clamped to 0
    // makes no write.
    if (PointSel <= get_point_count())
    {
      PointD TempPntData = get_data_point(PointSel);

      yChangeToMax = yRawMax - TempPntData.Y;
      yChangeToMin = yRawMin - TempPntData.Y;
      if (yDelta > yChangeToMax) yDelta = yChangeToMax;
      if (yDelta < yChangeToMin) yDelta = yChangeToMin;

      if (yDelta != 0)
      {
        MovePointY(PointSel, yDelta);
      }
    }
  }

  public void MovePointY(int PointSel, double yDelta)
  {
    bool ForceColor;

    if (PointSel <= get_point_count())
    {
      // Works on a new ColorDataPoint built from the stored one, so the write below is the only
      // change to the list; the X color is kept and the Y color becomes Red.
      ColorDataPoint TempPntData = get_color_data_point(PointSel);
      if (TempPntData != null)
      {
        ForceColor = false;
        set_raw_data_point(PointSel, TempPntData.xRaw, TempPntData.yRaw + yDelta,
                           TempPntData.strColorX, "Red", ForceColor);
      }
    }
  }

  public void MovePointX(int PointSel, double xDelta, int xRawMin, int xRawMax)
  {
    double xChangeToMax, xChangeToMin;

    // The clamp happens only when PointSel is within the count; the two-argument overload checks
    // the index again.
    if (PointSel <= get_point_count())
    {
      PointD TempPntData = get_data_point(PointSel);

      xChangeToMax = xRawMax - TempPntData.X;
      xChangeToMin = xRawMin - TempPntData.X;
      if (xDelta > xChangeToMax) xDelta = xChangeToMax;
      if (xDelta < xChangeToMin) xDelta = xChangeToMin;
    }
    if (xDelta != 0)
    {
      MovePointX(PointSel, xDelta);
    }
  }
  public void MovePointX(int PointSel, double xDelta)
  {
    bool ForceColor;

    if (PointSel <= get_point_count())
    {
      ColorDataPoint TempPntData = get_color_data_point(PointSel);
      if (TempPntData != null)
      {
        ForceColor = false;
        // Keeps the Y color and marks the X color Red. A moved X can break the ascending order,
        // because nothing here re-sorts.
        set_raw_data_point(PointSel, TempPntData.xRaw + xDelta, TempPntData.yRaw,
                           "Red", TempPntData.strColorY, ForceColor);
      }
    }
  }

  #region Reply Trace
  public void set_reply_data_point(int PointSel, PointD MyData)
  {
    // Pads the reply list with (0,0) up to PointSel, so replies can arrive out of order.
    while (_reply_trace.Count < PointSel)
    {
      _reply_trace.Add(new PointD(0.0, 0.0));
    }
    if (PointSel > 0 && PointSel <= _reply_trace.Count)
    {
      _reply_trace[PointSel - 1] = MyData;
    }
    // Marks the point validated (2), which lets RcvToRaw and CompareToRaw use it.
    set_reply_validated(PointSel);
  }
  #endregion

  public void remove_data_point(int PointSel)
  {
    int TotalPnts;

    TotalPnts = get_point_count();
    // Never removes the last remaining point, so a trace keeps at least one point through this
    // method.
    if ((PointSel > 0) && (PointSel <= TotalPnts) && (TotalPnts > 1))
    {
      _trace_color_data.RemoveAt(PointSel - 1);
    }
  }

  public void remove_data_all()
  {
    _trace_color_data.Clear();
  }

  /// <summary>
  /// Bubble sort of the raw points by ascending X; it repeats passes until a pass makes no swap.
  /// Returns true if any swap happened.
  /// </summary>
  public bool Sort()
  {
    int PntSel;
    ColorDataPoint TempPoint;
    bool sorted;
    bool do_again;

    sorted = false;
    do
    {
      do_again = false;
      for (PntSel = 0; PntSel < get_point_count() - 1; PntSel++)
      {
        if (_trace_color_data[PntSel].xRaw > _trace_color_data[PntSel + 1].xRaw)
        {
          TempPoint = _trace_color_data[PntSel];
          _trace_color_data[PntSel] = _trace_color_data[PntSel + 1];
          _trace_color_data[PntSel + 1] = TempPoint;
          do_again = true;
          sorted = true;
        }
      }
    } while (do_again);
    return sorted;
  }
  public bool RemoveDuplicates()
  {
    double LastX;
    bool removed;
    bool remove_found;

    removed = false;
    // Restarts the scan after each removal, because changing a List while a foreach runs over it
    // makes the enumerator throw. Only adjacent equal X values are found, so the list must be
    // sorted first.
    do
    {
      LastX = double.MinValue;
      remove_found = false;
      foreach (ColorDataPoint TempPoint in _trace_color_data)
      {
        if (TempPoint.xRaw == LastX)
        {
          _trace_color_data.Remove(TempPoint);
          removed = true;
          remove_found = true;
          break;
        }
        LastX = TempPoint.xRaw;
      }
    } while (remove_found);
    return removed;
  }

  public void CalcMathTrace()
  {
    int MyTraceX = 0;
    int MyTraceY = 0;

    // An empty math expression leaves the points unchanged.
    if (strTraceMath.Length > 0)
    {
      cXyList MathList = ParentProduct.ProductAlgebra.CalcVarMath(strTraceMath);
      remove_data_all();
      int MathPoints = MathList.GetXyCount();
      // A result with no XY pairs is a single value, stored as one point at X 0.
      if (MathPoints == 0)
      {
        MyTraceX = 0;
        MyTraceY = ConvertToInt32(MathList.Value);
        add_data_point(new PointD(MyTraceX, MyTraceY));
      }
      if (MathPoints > 0)
      {
        foreach (cDblPoint CurrPnt in MathList.PointList)
        {
          // Each coordinate goes through ConvertToInt32 before it is stored.
          MyTraceX = ConvertToInt32(CurrPnt.X);
          MyTraceY = ConvertToInt32(CurrPnt.Y);
          add_data_point(new PointD(MyTraceX, MyTraceY));
        }
      }
    }
  }

  // ***** Functions to fetch Variables *****

  public override string get_display_name()
  {
      string MyName = _Name;
      if (_Name.Contains("@T"))
      {
          string strTemp = _Name.Substring(1);
          TextVar MyTextVar = ParentProduct.FindTextVar(strTemp);
          if (MyTextVar != null)
          {
              MyName = MyTextVar.get_display_name();
          }
      }
      else
      {
          if (UserName.Length > 0)
          {
              MyName = UserName;
          }
      }
      return MyName;
  }

  public string get_default_name()  // For MFF saving
  {
    string MyName = _Name;  // For MFF saving
    if (_Name.Contains("@T"))
    {
      string strTemp = _Name.Substring(1);
      TextVar MyTextVar = ParentProduct.FindTextVar(strTemp);
      if (MyTextVar != null)
      {
        MyName = MyTextVar.get_default_name();
      }
    }
    return MyName;
  }

  public PointD get_data_point(int PointSel)
  {
    // Returns (0,0) for an index outside 1..count instead of throwing.
    PointD MyData = new PointD(0.0, 0.0);
    if ((PointSel > 0) && (PointSel <= get_point_count()))
    {
      ColorDataPoint TempPntData = _trace_color_data[PointSel - 1];
      MyData.X = TempPntData.xRaw;
      MyData.Y = TempPntData.yRaw;
    }
    return MyData;
  }
  public ColorDataPoint get_color_data_point(int PointSel)
  {
    ColorDataPoint MyData = null;
    if ((PointSel > 0) && (PointSel <= get_point_count()))
    {
      // Returns a new ColorDataPoint built from the stored one, or null when the index is out of
      // range.
      MyData = new ColorDataPoint(_trace_color_data[PointSel - 1]);
    }
    return MyData;
  }

  /// <summary>
  /// Builds one MFF line: "0203;", the plot id, then "trace,start;", up to four hex points and a
  /// closing ";". The loop always runs four times but skips indexes past the last point; for
  /// example, start 7 of 9 points adds points 7, 8 and 9. For MffVersion 4 and up, it stops at the
  /// first point whose reply is not loaded.
  /// </summary>
  public string get_loaded_mff_data(int PointSel, int MffVersion)
  {
    int NumPnts, TxCount;
    string SndStr;

    SndStr = "";
    if (ParentPlotVar != null)
    {
      TxCount = 0;
      NumPnts = get_point_count();
      SndStr = "0203;" + ParentPlotVar.Id + ";" + trace_number + "," + PointSel + ";";

      while (TxCount++ < 4)
      {
        if (PointSel <= NumPnts)
        {
          if ((MffVersion >= 4) && (!GetReplyLoaded(PointSel)))
          {
            break;
          }
          SndStr = SndStr + GetHexDataPoint(PointSel++);
        }
      }
      SndStr = SndStr + ";";
    }
    return SndStr;
  }

  /// <summary>
  /// Same line as get_loaded_mff_data, but without the reply-loaded check.
  /// </summary>
  public string get_mff_data(int PointSel)
  {
    int NumPnts, TxCount;
    string SndStr;

    SndStr = "";
    if (ParentPlotVar != null)
    {
      TxCount = 0;
      NumPnts = get_point_count();
      SndStr = "0203;" + ParentPlotVar.Id + ";" + trace_number + "," + PointSel + ";";

      while (TxCount++ < 4)
      {
        if (PointSel <= NumPnts)
        {
          SndStr = SndStr + GetHexDataPoint(PointSel++);
        }
      }
      SndStr = SndStr + ";";
    }
    return SndStr;
  }

  /// <summary>
  /// Exact double match on X; returns the 1-based index of the first match, or 0 if there is none.
  /// </summary>
  public int find_x_data_match(double xRawData)
  {
    int PntSel;
    for (PntSel = 0; PntSel < get_point_count(); ++PntSel)
    {
      if (xRawData == _trace_color_data[PntSel].xRaw)
      {
        return PntSel + 1;
      }
    }
    return 0;
  }

  /// <summary>
  /// Returns the live list, so a caller's changes alter the trace directly.
  /// </summary>
  public List<ColorDataPoint> get_point_list()
  {
    return _trace_color_data;
  }

  /// <summary>
  /// Returns new PointD objects without colors, safe to edit on trial before writing back.
  /// </summary>
  public List<PointD> get_point_list_copy()
  {
    return CopyPointList(get_point_list()); 
  }

  private List<PointD> CopyPointList(List<ColorDataPoint> OldPointList)
  {
    List<PointD> NewPointList = new List<PointD>();
    if (OldPointList != null)
    {
      foreach (ColorDataPoint PointData in OldPointList)
      {
        NewPointList.Add(new PointD(PointData.xRaw, PointData.yRaw));
      }
    }
    return NewPointList;
  }

  public int get_point_count()
  {
    return _trace_color_data.Count;
  }

  /// <summary>
  /// Only shrinks the list; a larger request leaves it unchanged.
  /// </summary>
  public void set_point_count(int ReqCount)
  {
    int CurrCount = get_point_count();
    if (CurrCount > ReqCount)
    {
      _trace_color_data.RemoveRange(ReqCount, CurrCount - ReqCount);
    }
  }

  // ***** Functions to fetch Reply Variables *****

  public List<PointD> get_reply_list()
  {
    return _reply_trace;
  }

  public PointD get_reply_point(int PointSel)
  {
    PointD MyData = new PointD(0.0, 0.0);  // Initialize()
    if ((PointSel > 0) && (PointSel <= get_reply_count()))
    {
      MyData = _reply_trace[PointSel - 1];
    }
    return MyData;
  }

  public int get_reply_count()
  {
    return _reply_trace.Count;
  }

  public string GetTraceHelp()
  {
    return _traceHelp;
  }

  /// <summary>
  /// Finds the first reply point whose X is not above the one before it, and removes it and
  /// everything after it. For example, X values 0, 5, 9, 3, 12 keep 0, 5, 9. Returns true when it
  /// truncated.
  /// </summary>
  public bool RemoveEnd()
  {
    for (int PntSel = 1; PntSel < _reply_trace.Count; PntSel++)
    {
      if (_reply_trace[PntSel].X <= _reply_trace[PntSel - 1].X)
      {
        while (_reply_trace.Count > PntSel)
        {
          _reply_trace.RemoveRange(PntSel, 1);
        }
        return true;
      }
    }
    return false;
  }

  // ***** Functions to fetch Variables *****
  public void set_trace_enable(string MyEnable)
  {
    strEnable = MyEnable;
  }
  public void set_trace_color(Color MyColor)
  {
    _traceColor = MyColor;
  }
  public void remove_reply_all()
  {
    _reply_trace.Clear();
  }
  public void set_imported_trace()
  {
    ImportedTrace = true;
    GhostTrace = true;
  }
  public void set_math_trace(string strMath)
  {
    MathTrace = true;
    GhostTrace = true;
    strTraceMath = strMath;
  }
  /// <summary>
  /// Pads with true, so points in a gap are treated as blank until they are set.
  /// </summary>
  public void SetDisplayBlank(int PointSel, bool isBlank)
  {
    while (_display_blank.Count < PointSel)
    {
      _display_blank.Add(true);
    }
    if (PointSel > 0 && PointSel <= _display_blank.Count)
    {
      _display_blank[PointSel - 1] = isBlank;
    }
  }
  public void ClearDisplayBlank()
  {
    _display_blank.Clear();
  }

  public void EndOfDisplay(int PointSel)
  {
    // A point with no loaded reply is marked blank.
    bool endofDisplay = !get_reply_loaded(PointSel);
    SetDisplayBlank(PointSel, endofDisplay);
  }

  public bool is_imported_trace()
  {
    return ImportedTrace;
  }
  public bool is_ghost_trace()
  {
    return GhostTrace;
  }
  public bool is_math_trace()
  {
    return MathTrace;
  }
  /// <summary>
  /// True only for a trace that is not imported, not ghost and not math.
  /// </summary>
  public bool is_xfer_trace()
  {
    if (ImportedTrace) return false;
    if (GhostTrace) return false;
    if (MathTrace) return false;
    return true;
  }
  public Color get_trace_color()
  {
    return _traceColor;
  }

  /// <summary>
  /// Out-of-range indexes read as not blank, even though padded slots default to blank.
  /// </summary>
  public bool GetDisplayBlank(int PointSel)
  {
    bool displayBlank = false;
    if (PointSel > 0 && PointSel <= _display_blank.Count)
    {
      displayBlank = _display_blank[PointSel - 1];
    }
    return displayBlank;
  }

  /// <summary>
  /// Demotes validated and saved points back to loaded, and keeps loaded and empty points as they
  /// are.
  /// </summary>
  public void ClearReplyStatus()
  {  // Clear out all the partial 
    for (int ndx = 0; ndx < _reply_status.Count; ndx++)
    {
      if (_reply_status[ndx] > 1)
      {
        _reply_status[ndx] = 1;
      }
    }
  }
  public void SetReplyLoaded(int PointSel)
  {
    while (_reply_status.Count < PointSel)
    {
      _reply_status.Add(0);
    }
    if (PointSel > 0 && PointSel <= _reply_status.Count)
    {
      _reply_status[PointSel - 1] = 1;
    }
  }

  /// <summary>
  /// Marks every current reply point as loaded (1), overwriting validated or saved states.
  /// </summary>
  public void SetReplyLoaded()
  {  //  Arc Data Recieved, All Points Count as Loaded
    int PntSel;
    int TotalPnts;

    TotalPnts = get_reply_count();
    for (PntSel = 1; PntSel <= TotalPnts; PntSel++)
    {
      SetReplyLoaded(PntSel);
    }
  }

  public void set_reply_validated(int PointSel)
  {
    while (_reply_status.Count < PointSel)
    {
      _reply_status.Add(0);
    }
    if (PointSel > 0 && PointSel <= _reply_status.Count)
    {
      _reply_status[PointSel - 1] = 2;
    }
  }

  public void set_reply_saved(int PointSel)
  {
    while (_reply_status.Count < PointSel)
    {
      _reply_status.Add(0);
    }
    if (PointSel > 0 && PointSel <= _reply_status.Count)
    {
      _reply_status[PointSel - 1] = 3;
    }
  }

  private int get_reply_status(int PointSel)
  {
    int reply_status = 0;
    if (PointSel > 0 && PointSel <= _reply_status.Count)
    {
      reply_status = _reply_status[PointSel - 1];
    }
    return reply_status;
  }

  public bool GetReplyLoaded(int PointSel)
  {
    return get_reply_loaded(PointSel);
  }
  private bool get_reply_loaded(int PointSel)
  {
    return (get_reply_status(PointSel) >= 1);
  }

  private bool get_reply_validated(int PointSel)
  {
    return (get_reply_status(PointSel) == 2);
  }

  public bool GetReplySaved(int PointSel)
  {
    return get_reply_saved(PointSel);
  }
  private bool get_reply_saved(int PointSel)
  {
    return (get_reply_status(PointSel) == 3);
  }

  /// <summary>
  /// Pads the raw list with Black (0,0) points up to PointSel, so writing index 5 into 3 points
  /// creates points 4 and 5. An axis color changes only when that value changes or ForceColor is
  /// set. Each write marks that index's reply status saved (3), which is what GetNoReplyTrace
  /// checks.
  /// </summary>
  private void set_raw_data_point(int PointSel, double xData, double yData,
                                  string strColorX, string strColorY, bool ForceColor)
  {
    while (PointSel > _trace_color_data.Count)
    {
      _trace_color_data.Add(new ColorDataPoint(0.0, 0.0, "Black", "Black"));
    }

    if ((PointSel > 0) && (PointSel <= get_point_count()))
    {
      if (ForceColor || (_trace_color_data[PointSel - 1].xRaw != xData))
      {
        _trace_color_data[PointSel - 1].strColorX = strColorX;
      }
      if (ForceColor || (_trace_color_data[PointSel - 1].yRaw != yData))
      {
        _trace_color_data[PointSel - 1].strColorY = strColorY;
      }
      _trace_color_data[PointSel - 1].xRaw = xData;
      _trace_color_data[PointSel - 1].yRaw = yData;
      set_reply_saved(PointSel);
    }
  }

  public PointD get_trace_data_point(int PointSel)
  {
    PointD MyData = new PointD(0.0, 0.0);  // Initialize()
    if ((PointSel > 0) && (PointSel <= get_point_count()))
    {
      MyData.X = _trace_color_data[PointSel - 1].xRaw;
      MyData.Y = _trace_color_data[PointSel - 1].yRaw;
    }
    return MyData;
  }

  private string GetHexDataPoint(int PointSel)
  {
    string SndStr = "";
    if (ParentPlotVar != null)
    {
      int XByteCnt, YByteCnt;
      string strFormat;
      // Field widths come from the parent plot's X and Y hex byte counts.
      XByteCnt = ParentPlotVar.get_x_hex_byte_cnt();
      YByteCnt = ParentPlotVar.get_y_hex_byte_cnt();
      strFormat = ParentPlotVar.get_x_format();
      PointD MyData = get_data_point(PointSel);
      // Convert.ToInt64 rounds a double to the nearest whole value, with halves going to the even
      // one.
      long MyDataX = Convert.ToInt64(MyData.X);
      long MyDataY = Convert.ToInt64(MyData.Y);
      // The X format alone decides the encoding for both coordinates: format "F" encodes the
      // double values, any other format encodes the rounded longs.
      if (strFormat == "F")
      {
        string SndXStr = get_hex_string(MyData.X, XByteCnt);
        string SndYStr = get_hex_string(MyData.Y, YByteCnt);
        SndStr = SndStr + SndXStr + SndYStr;
      }
      else
      {
        string SndXLong = get_hex_string(MyDataX, XByteCnt);
        string SndYLong = get_hex_string(MyDataY, YByteCnt);
        SndStr = SndStr + SndXLong + SndYLong;
      }
    }
    return SndStr;
  }

  }
}
