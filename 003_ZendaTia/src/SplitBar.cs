using System;
using System.Windows.Forms;

namespace ZendaTia
{
    /// <summary>
    /// A SplitContainer whose splitter is set and read as a percent of its width, or of its height
    /// when Horizonal (panels above each other). A percent set before the control is shown at its
    /// size is kept, and SplitTimer, called on each tick of the product window, applies it then.
    /// </summary>
    public class SplitBar : SplitContainer
    {
        private int PendingPercent = -1;

        public bool Horizonal
        {
            get { return Orientation == Orientation.Horizontal; }
            set { Orientation = value ? Orientation.Horizontal : Orientation.Vertical; }
        }

        /// <summary>
        /// A percent not applied yet is returned as it was set.
        /// </summary>
        public float GetSplitPercent()
        {
            if (PendingPercent >= 0)
            {
                return PendingPercent;
            }
            int Length = Horizonal ? Height : Width;
            if (Length < 1) Length = 1;
            return SplitterDistance * 100f / Length;
        }

        public void SetSplitPercent(int Percent)
        {
            PendingPercent = Percent;
            SplitTimer();
        }

        /// <summary>
        /// The splitter is kept within the panels' minimum sizes.
        /// </summary>
        public void SplitTimer()
        {
            int Length = Horizonal ? Height : Width;
            int MaxDistance = Length - Panel2MinSize - SplitterWidth;
            if (PendingPercent >= 0 && Visible && MaxDistance > Panel1MinSize)
            {
                SplitterDistance = Math.Max(Panel1MinSize, Math.Min(MaxDistance, Length * PendingPercent / 100));
                PendingPercent = -1;
            }
        }
    }
}
