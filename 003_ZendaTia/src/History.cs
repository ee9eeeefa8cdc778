/*
 * Keeps a rolling, newest-first history of monitored channel samples and their timestamps, and
 * works out each channel's vertical display range and grid. MonHistory owns the timestamp list and
 * a list of MonChannel objects. Callers pass samples as text through SetMonTime and SetMonChan,
 * which grow the channel list on demand and insert at index 0, capping each list at 100000
 * entries. Pause copies the live lists into snapshots that reads then use, stop halts timestamp
 * recording, play after stop clears the data, and both states are applied to channels created
 * later. Each channel takes its decimal places from incoming text, and CalcDataMinMaxY,
 * GridAdjustY and CalcZoomScaleY use that count to round ranges into ten grid steps.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace ZendaTia
{
    public class MonHistory
    {
        /// <summary>
        /// Lock taken only by AddChannel and RemoveExtraChan around changes to MonChanList; the
        /// other members here read and iterate the list without it.
        /// </summary>
        public object _mutex_mon_chan_list;
        /// <summary>
        /// Cap on stored timestamps; when an insert makes the list longer, the oldest entry, at
        /// this index, is dropped.
        /// </summary>
        private int MaxDataPoints = 100000;

        public MonHistory()
        {
            _mutex_mon_chan_list = new object();
            MonChanList = new List<MonChannel>() { };
            MonTimeList = new List<string>() { };
            PauseTimeList = new List<string>() { };
        }

        /// <summary>
        /// Appends one empty channel, then replays the current pause or stop state on every channel
        /// so the new one matches. A repeated SetPause keeps the existing timestamp snapshot
        /// because GetPause is already true, and channels already paused keep their own snapshots.
        /// </summary>
        private void AddChannel()
        {
            lock (_mutex_mon_chan_list)
            {
                MonChanList.Add(new MonChannel());
            }

            if (PauseActive)
            {
                this.SetPause();
            }

            if (StopActive)
            {
                this.SetStop();
            }
        }

        /// <summary>
        /// Removes only the one channel at index ChanCount when the list is longer, then clears the
        /// timestamps and every channel's history. With five channels and ChanCount 3, index 3 goes
        /// and four remain.
        /// </summary>
        public void RemoveExtraChan(int ChanCount)
        {
            lock (_mutex_mon_chan_list)
            {
                if (ChanCount < MonChanList.Count)
                {
                    MonChanList.RemoveAt(ChanCount);
                    ClearHistory();
                }
            }
        }

        /// <summary>
        /// Returns null rather than throwing for an index past the end, which the wrappers below
        /// turn into default values.
        /// </summary>
        public MonChannel GetMonChan(int index)
        {
            if (index < MonChanList.Count)
            {
                return MonChanList[index];
            }
            return null;
        }

        /// <summary>
        /// Index 0 is the newest timestamp; while stopped nothing is recorded.
        /// </summary>
        public void SetMonTime(string strTime)
        {
            if (!StopActive)
            {
                MonTimeList.Insert(0, strTime);
                if (MonTimeList.Count > MaxDataPoints)
                {
                    MonTimeList.RemoveAt(MaxDataPoints);
                }
            }
        }

        // used to pre-allocate channel information
        public void SetMonChan(int ChanIndex)
        {
            if (MonChanList != null && ChanIndex >= 0)
            {
                // Because of this clamp, this overload creates at most 51 channels, indexes 0 to
                // 50.
                if (ChanIndex > 50)//anticipate max of 50 channels
                {
                    ChanIndex = 50;
                }

                while (ChanIndex >= MonChanList.Count)
                {
                    AddChannel();
                }
            }
        }

        /// <summary>
        /// Adds at most one channel per call, so a sample is stored only when ChanIndex is no more
        /// than one past the end. With two channels, index 2 creates a third and stores the sample,
        /// while index 4 creates a third and drops it.
        /// </summary>
        public void SetMonChan(int ChanIndex, string strChan)
        {
            if (ChanIndex >= 0)
            {
                if (ChanIndex >= MonChanList.Count)
                {
                    AddChannel();
                }

                if (ChanIndex < MonChanList.Count)
                {
                    MonChanList[ChanIndex].AddData(strChan);
                }
            }
        }

        /// <summary>
        /// Clears the live timestamps and every channel's data and snapshot, but leaves the
        /// timestamp snapshot PauseTimeList as it is.
        /// </summary>
        public void ClearHistory()
        {

            MonTimeList.Clear();
            for (int i = 0; i < MonChanList.Count; i++)
            {
                MonChanList[i].ClearHistory();
            }
        }

        /// <summary>
        /// Drops the user limits and flags each channel so its next CalcDataMinMaxY rebuilds the
        /// range from the data.
        /// </summary>
        public void SetAutoScale()
        {
            for (int i = 0; i < MonChanList.Count; i++)
            {
                MonChanList[i].RequestAutoScale = true;
                MonChanList[i].ClearUserMin();
                MonChanList[i].ClearUserMax();
            }
        }

        /// <summary>
        /// The timestamp snapshot is taken only on entry into pause, so repeated calls keep the
        /// first copy; GetTimeData reads this copy.
        /// </summary>
        public void SetPause()
        {
            if (!GetPause())
            {
                PauseTimeList = new List<string>(MonTimeList);

            }

            for (int i = 0; i < MonChanList.Count; i++)
            {
                MonChanList[i].SetPause();
            }
            PauseActive = true;
        }
        public bool GetPause()
        {
            return PauseActive;
        }
        public void SetStop()
        {
            // Stop overrides pause; the channels read their live list, which only an import fills
            // while stopped (the product window passes no live sample then), until play clears it.
            PauseActive = false;
            StopActive = true;
            for (int i = 0; i < MonChanList.Count; i++)
            {
                MonChanList[i].SetStop();
            }
        }
        public bool GetStop()
        {
            return StopActive;
        }
        /// <summary>
        /// Leaving stop clears the timestamp snapshot here and, through each channel's SetPlay,
        /// that channel's data. Leaving pause only switches reads back to the live lists.
        /// </summary>
        public void SetPlay()
        {
            PauseActive = false;
            if (StopActive)
            {
                StopActive = false;
                PauseTimeList.Clear();
            }
            for (int i = 0; i < MonChanList.Count; i++)
            {
                MonChanList[i].SetPlay();
            }
        }

        /// <summary>
        /// Largest sample count across channels, taken from each channel's snapshot while it is
        /// paused and from its live list otherwise; 0 with no channels.
        /// </summary>
        public int GetMaxDataCount()
        {
            int MaxCount = 0;
            int DataCount;
            foreach (MonChannel ChanObj in MonChanList)
            {
                DataCount = ChanObj.GetDataCount();
                if (DataCount > MaxCount)
                {
                    MaxCount = DataCount;
                }
            }
            return MaxCount;
        }
        public string GetExportData()
        {
            string strData = "";
            int MaxLines = GetMaxDataCount();
            // Index 0 is newest, so counting down writes the oldest line first; with three samples
            // the lines come from indexes 2, 1, 0.
            for (int i = MaxLines - 1; i >= 0; i--)//get lines in reverse order
            {
                strData += GetExportLine(i);
            }
            return strData;
        }
        /// <summary>
        /// Builds one line: the timestamp, then each channel's value with its own decimal places,
        /// then a newline. A channel with fewer samples repeats its oldest value because GetMonData
        /// clamps the index, and an empty channel gives 0.
        /// </summary>
        public string GetExportLine(int LineIndex)
        {
            string strLine = GetTimeData(LineIndex);
            foreach (MonChannel ChanObj in MonChanList)
            {
                if (ChanObj != null)
                {
                    strLine += "," + ChanObj.GetDisplayData(LineIndex);
                }
            }
            strLine += "\n";
            return strLine;
        }

        /// <summary>
        /// Reads only the pause snapshot of timestamps; an index past its end, or an empty
        /// snapshot, yields an empty string.
        /// </summary>
        public string GetTimeData(int index)
        {
            string strTime = "";
            if (PauseTimeList != null && index < PauseTimeList.Count)
            {
                strTime = PauseTimeList[index];
            }
            return strTime;
        }
        /// <summary>
        /// This and the next three accessors fall back to 0, an empty string, no change or White
        /// when the channel index is past the end.
        /// </summary>
        public Double GetMonData(int ChanIndex, int SampleIndex)
        {
            Double Data = 0;
            MonChannel ChanObj = GetMonChan(ChanIndex);
            if (ChanObj != null)
            {
                Data = ChanObj.GetMonData(SampleIndex);
            }
            return Data;
        }
        public string GetDisplayData(int ChanIndex, int SampleIndex)
        {
            string Data = "";
            MonChannel ChanObj = GetMonChan(ChanIndex);
            if (ChanObj != null)
            {
                Data = ChanObj.GetDisplayData(SampleIndex);
            }
            return Data;
        }

        public void SetTraceColor(int ChanIndex, Color MyColor)
        {
            MonChannel ChanObj = GetMonChan(ChanIndex);
            if (ChanObj != null)
            {
                ChanObj.TraceColor = MyColor;
            }
        }

        public Color GetTraceColor(int ChanIndex)
        {
            Color MyColor = Color.White;
            MonChannel ChanObj = GetMonChan(ChanIndex);
            if (ChanObj != null)
            {
                MyColor = ChanObj.TraceColor;
            }
            return MyColor;
        }

        #region "GETSET"
        public List<MonChannel> MonChanList;
        private List<string> MonTimeList;
        private List<string> PauseTimeList;
        public int SelectedIndex;
        private bool PauseActive;
        private bool StopActive;
        #endregion "GETSET"
    }

    /// <summary>
    /// One channel's samples, newest at index 0, with a copy used while paused, plus the display
    /// range, grid step and user limits used to draw it.
    /// </summary>
    public class MonChannel
    {
        private List<double> DataList;
        private List<double> PauseList;
        private List<int> PixalList;
        private int MaxDataPoints = 100000;
        /// <summary>
        /// Set when the range must be rebuilt from the data; CalcDataMinMaxY uses it and then
        /// clears it.
        /// </summary>
        public bool RequestAutoScale = true;
        public double DisplayMin;
        public double DisplayMax;
        public double DisplayStep;
        /// <summary>
        /// Decimal places of the latest sample text that contained a '.'; every rounding helper and
        /// the display format depend on it.
        /// </summary>
        public int NumberDp;
        public bool PauseActive;
        private bool StopActive;
        public double yTraceScale =1;
        public double yTraceOffset = 1;
        /// <summary>
        /// The user limits replace DisplayMin and DisplayMax in GetDisplayMin and GetDisplayMax
        /// only while the matching flag is set.
        /// </summary>
        public double UserMinY;
        public bool UserMinActive;
        public double UserMaxY = 100;
        public bool UserMaxActive;
        public Color TraceColor = Color.Black;

        public MonChannel()
        {
            DataList = new List<double>() { };
            PauseList = new List<double>() { };
            PixalList = new List<int>() { };
        }

        public void SetStop()
        {
            StopActive = true;
            PauseActive = false;
        }

        /// <summary>
        /// Only leaving stop clears the data; leaving pause keeps the live list, which AddData kept
        /// filling during the pause.
        /// </summary>
        public void SetPlay()
        {
            PauseActive = false;
            if (StopActive)
            {
                StopActive = false;
                ClearHistory();
            }
        }

        /// <summary>
        /// Copies the live list once on entry into pause; while paused, reads and counts use the
        /// copy.
        /// </summary>
        public void SetPause()
        {
            if (!PauseActive)
            {
                PauseList = new List<double>(DataList);
                PauseActive = true;
            }
        }

        /// <summary>
        /// Text that fails to parse under the current culture is stored as 0. The decimal count
        /// comes from the text after the first '.', so '12.345' sets NumberDp to 3, while '12'
        /// leaves the previous count in place.
        /// </summary>
        public void AddData(string strChan)
        {
            double Value = 0;

            Double.TryParse(strChan, out Value);
            DataList.Insert(0, Value);

            if (DataList.Count > MaxDataPoints)
            {
                DataList.RemoveAt(MaxDataPoints);
            }

            string[] temp = strChan.Split('.');
            if (temp.Length > 1)
            {
                NumberDp = temp[1].Length;
            }

            // Autoscale is requested while the range is empty, as after ClearHistory sets both
            // limits to 0, or while fewer than four samples exist.
            if (DisplayMin == DisplayMax || DataList.Count < 4)//set autoscale to insure history
            {
                RequestAutoScale = true;
            }
        }

        /// <summary>
        /// Appends at the end of the snapshot, the oldest end in this newest-first order; text that
        /// fails to parse becomes 0.
        /// </summary>
        public void PutPauseData(string strData)
        {

             Double Result = 0;
             Double.TryParse(strData, out Result);
             PauseList.Add(Result);
        }

        /// <summary>
        /// Clamps the index into 0..Count-1 of the snapshot while paused, or of the live list
        /// otherwise, so requests out of range return the newest or oldest sample; an empty list
        /// gives 0.
        /// </summary>
        public Double GetMonData(int index)
        {
            double Data = 0;
            if (index < 0)
            {
                index = 0;
            }

            if (PauseActive)
            {
                if (PauseList.Count > 0)
                {
                    if (index > PauseList.Count - 1)
                    {
                        index = PauseList.Count - 1;
                    }
                    Data = PauseList[index];
                }
            }

            else
            {
                if (DataList.Count > 0)
                {
                    if (index > DataList.Count - 1)
                    {
                        index = DataList.Count - 1;
                    }
                    Data = DataList[index];
                }
            }
            return Data;
        }
        /// <summary>
        /// Fixed-point format with NumberDp decimals, so 3.14159 with NumberDp 2 gives 3.14.
        /// </summary>
        public string GetDisplayData(int index)
        {
            double Data = GetMonData(index);
            string strData = Data.ToString("F" + NumberDp.ToString());
            return strData;
        }

        public int GetDataCount()
        {
            if (PauseActive)
            {
                return PauseList.Count;
            }
            else
            {
                return DataList.Count;
            }

        }

        /// <summary>
        /// Setting DisplayMin and DisplayMax to the same value makes the next AddData request
        /// autoscale; user limits, trace colour and RequestAutoScale are left unchanged.
        /// </summary>
        public void ClearHistory()
        {
            DataList.Clear();
            PauseList.Clear();
            DisplayMin = 0;
            DisplayMax = 0;
            yTraceScale = 1;
            yTraceOffset = 1;
            NumberDp = 0;
        }

        public void SetUserMin(double MyMin, bool MyActive)
        {
            UserMinY = MyMin;
            UserMinActive = MyActive;
        }

        public void SetUserMin(double MyMin)
        {
            UserMinY = MyMin;
            UserMinActive = true;
        }

        public void SetUserMax(double MyMax, bool MyActive)
        {
            UserMaxY = MyMax;
            UserMaxActive = MyActive;
        }

        public void SetUserMax(double MyMax)
        {
            UserMaxY = MyMax;
            UserMaxActive = true;
        }

        public void ClearUserMin()
        {
            UserMinActive = false;
        }

        public void ClearUserMax()
        {
            UserMaxActive = false;
        }

        public double GetDisplayMin()
        {
            double tempMin = DisplayMin;
            if (UserMinActive)
            {
                tempMin = UserMinY;
            }
            return tempMin;
        }

        public double GetDisplayMax()
        {
            double tempMax = DisplayMax;
            if (UserMaxActive)
            {
                tempMax = UserMaxY;
            }
            return tempMax;
        }

        /// <summary>
        /// Scans up to MaxScreenSamples samples starting at SampleOffset; an index past the end
        /// reads the oldest sample through the clamp in GetMonData.
        /// </summary>
        public void CalcDataMinMaxY(int MaxScreenSamples, int SampleOffset)
        {
            double MinData = Double.MaxValue;//start with extremes
            double MaxData = Double.MinValue;
            double DeltaMinMax;
            double TempData;
            bool Change = false;
            int NumberSamples = GetDataCount();

            //calcluate the mins and maxs from the samples that 
            //could be visible on the screen and will exclude trace appearing and disappearing
            //because of the canned samples on the bottom right side of the screen
            if (NumberSamples > MaxScreenSamples)
            {
                NumberSamples = MaxScreenSamples;
            }

            for (int i = 0; i < NumberSamples; i++)
            {
                TempData = GetMonData(i + SampleOffset);

                if (TempData < MinData)
                {
                    MinData = TempData;
                }

                if (TempData > MaxData)
                {
                    MaxData = TempData;
                }
            }

            // A new low shifts the whole range down and keeps its span, while a new high raises
            // only the top. At 0 dp, range 10..60 with data 5..40 becomes 5..55. Autoscale then
            // overrides both limits with the rounded data extremes and zeroes the step so
            // GridAdjustY works it out again.
            DeltaMinMax = DisplayMax - DisplayMin;
            if (MinData < DisplayMin)
            {
                DisplayMin = RoundDownDp(MinData);
                DisplayMax = DisplayMin + DeltaMinMax;
                Change = true;
            }
            if (MaxData > DisplayMax)
            {
                DisplayMax = RoundUpDp(MaxData);
                Change = true;
            }
            if (RequestAutoScale)
            {

                RequestAutoScale = false;
                DisplayMin = RoundDownDp(MinData);
                DisplayMax = RoundUpDp(MaxData);
                DisplayStep = 0;
                Change = true;
            }
            if (Change)
            {
                GridAdjustY();
            }
        }

        /// <summary>
        /// Fits ten equal grid steps from a rounded minimum to at least DisplayMax by growing the
        /// step one MinStep at a time. At 0 dp with range 3..47 and step 0, the step climbs 1, 2,
        /// 3, 4, 5 until 3+10*5=53, giving 3..53 with step 5.
        /// </summary>
        public void GridAdjustY()
        {
            double GridMin = DisplayMin;
            double GridStep = DisplayStep;
            double GridMax;
            double MinStep;

            GridMin = RoundDownDp(GridMin);
            GridStep = RoundUpDp(GridStep);
            MinStep = CalcMinStep();

            if (GridStep < MinStep)
            {
                GridStep = MinStep;
            }

            GridMax = GridMin + (10 * GridStep);
            while (GridMax < DisplayMax)
            {
                GridStep += MinStep;
                GridMax = GridMin + (10 * GridStep);
            }

            // With a step of 23 at 0 dp, RoundUpStep makes it 30 and RoundDownSpan turns a minimum
            // of 47 into 40, so the grid becomes 40..340.
            GridStep = RoundUpStep(GridStep, MinStep);
            GridMin = RoundDownSpan(GridMin, GridStep, MinStep);
            GridMax = GridMin + (10 * GridStep);

            DisplayStep = GridStep;
            DisplayMin = GridMin;
            DisplayMax = GridMax;
        }

        /// <summary>
        /// Rounds the step up on a coarser scale once it passes ten or a hundred minimum steps. At
        /// 0 dp, 23 becomes 30, and 150 stays 150 in the first test and then becomes 200 because
        /// 1.5 rounds up to 2.
        /// </summary>
        private double RoundUpStep(double MyStep, double MinStep)
        {
            if (MyStep > (10 * MinStep))
            {
                MyStep = RoundUpDp(MyStep / 10) * 10;
            }
            if (MyStep > (100 * MinStep))
            {
                MyStep = RoundUpDp(MyStep / 100) * 100;
            }
            return MyStep;
        }

        /// <summary>
        /// Turns two vertical positions given as fractions, where 0 maps to DisplayMax and 1 to
        /// DisplayMin, into user limits, in either order. At 0 dp with range 0..100, ratios 0.2 and
        /// 0.6 give 40..80. A span below CalcMinSpan is widened to that minimum, and the top is
        /// then set ten rounded steps above the bottom.
        /// </summary>
        public void CalcZoomScaleY(double yBeginZoomRatio, double yEndZoomRatio)
        {
            double ZoomDistanceFromMin=0;
            double ZoomDistanceFromMax =1;
            if (yBeginZoomRatio > yEndZoomRatio)
            {
                ZoomDistanceFromMin = 1 - yBeginZoomRatio;
                ZoomDistanceFromMax = 1 - yEndZoomRatio;
            }
            else
            {
                ZoomDistanceFromMin = 1 - yEndZoomRatio;
                ZoomDistanceFromMax = 1 - yBeginZoomRatio;
            }

            double Span = DisplayMax - DisplayMin;

            double MaxY = (Span * ZoomDistanceFromMax) + DisplayMin;
            double MinY = (Span * ZoomDistanceFromMin) + DisplayMin;


            MinY = RoundDownDp(MinY);
            MaxY = RoundUpDp(MaxY);//round to sig figs.

            Span = MaxY - MinY;
            double MinSpan = CalcMinSpan();

            if (Span < MinSpan)//keep spread minimum
            {
                Span = MinSpan;
            }

            double Step = Span / 10;
            Step = RoundUpDp(Step);

            MaxY = MinY + (Step * 10);

            SetUserMin(MinY);
            SetUserMax(MaxY);
        }

        /// <summary>
        /// Shifts the minimum by NumberDp places, divides it by ten once for each time the step is
        /// divided down to at most ten minimum steps, cuts it with an int cast, then scales it
        /// back. At 0 dp, minimum 47 with step 30 divides once to 4.7, truncates to 4 and returns
        /// 40.
        /// </summary>
        private double RoundDownSpan(double MyMin, double MyStep, double MinStep)
        {
            int EMult = 0;//Exponent Multiplier

            //scale up minimum for range check on step
            for (int i = Math.Min(NumberDp, 100); i-- > 0; MyMin *= 10) ;

            //loop to scale down step and min
            while (MyStep > (10 * MinStep))
            {
                MyMin /= 10;
                MyStep /= 10;
                EMult++;
            }

            MyMin = (int)(MyMin);//truncate

            while (EMult-- > 0)
            {
                MyMin *= 10;
            }

            //scale down minimum for display
            for (int i = Math.Min(NumberDp, 100); i-- > 0; MyMin /= 10) ;

            return MyMin;

        }

        private double RoundDownDp(double MyMin)
        {

            // Shifts left by NumberDp places, rounds down, shifts back: 3.78 at 1 dp becomes 3.7.
            for (int i = Math.Min(NumberDp, 100); i-- > 0; MyMin *= 10) ;
            MyMin = Math.Floor(MyMin);//round down

            for (int i = Math.Min(NumberDp, 100); i-- > 0; MyMin /= 10) ;
            return MyMin;
        }


        /// <summary>
        /// Adds just under one minimum step before rounding down, so a value past a multiple moves
        /// to the next multiple while an exact multiple stays: at 1 dp, 3.72 becomes 3.8 and 3.7
        /// stays 3.7.
        /// </summary>
        private double RoundUpDp(double OrigMax)
        {
            double MinStep = CalcMinStep();
            double NewMax = RoundDownDp(OrigMax + MinStep - (MinStep / 100));
            return NewMax;
        }

        /// <summary>
        /// One unit in the last shown decimal place: 1 at 0 dp, 0.01 at 2 dp; the place count is
        /// capped at 100.
        /// </summary>
        private double CalcMinStep()
        {
            double MinStep = 1;
            for (int i = Math.Min(NumberDp, 100); i-- > 0; MinStep /= 10) ;
            return MinStep;
        }
        /// <summary>
        /// Ten minimum steps, the smallest span a zoom keeps: 10 at 0 dp, 0.1 at 2 dp.
        /// </summary>
        private double CalcMinSpan()
        {
            double MinSpan = 10;
            for (int i = Math.Min(NumberDp, 100); i-- > 0; MinSpan /= 10) ;
            return MinSpan;
        }

    }
}
