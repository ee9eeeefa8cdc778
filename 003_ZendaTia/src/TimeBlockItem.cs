using System;

namespace ZendaTia
{
    /// <summary>
    /// One line a product sent, with the time the log file recorded for it. LogForm builds them
    /// from a Log/*.LOG file and ProductForm.RunToTargetTime replays them.
    /// </summary>
    public class TimeBlockItem
    {
        public DateTime BlockTime;
        public string BlockData;

        public TimeBlockItem(DateTime MyTime, string MyData)
        {
            BlockTime = MyTime;
            BlockData = MyData;
        }
    }
}
