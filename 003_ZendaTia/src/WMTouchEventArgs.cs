using System;

namespace ZendaTia
{
    /// <summary>
    /// One touch point of a WM_TOUCH message: its contact id, its position in the form's client
    /// area, the size of the contact area and whether it is the primary contact.
    /// </summary>
    public class WMTouchEventArgs : EventArgs
    {
        public int Id { get; }
        public int LocationX { get; }
        public int LocationY { get; }
        public int ContactX { get; }
        public int ContactY { get; }
        public bool IsPrimaryContact { get; }

        public WMTouchEventArgs(int MyId, int MyLocationX, int MyLocationY, int MyContactX, int MyContactY, bool MyPrimary)
        {
            Id = MyId;
            LocationX = MyLocationX;
            LocationY = MyLocationY;
            ContactX = MyContactX;
            ContactY = MyContactY;
            IsPrimaryContact = MyPrimary;
        }
    }
}
