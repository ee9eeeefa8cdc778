/*
 * Registers the window for touch in OnLoad, then catches each WM_TOUCH in WndProc. DecodeTouch
 * reads all points of the message, turns them into client coordinates and raises one of the three
 * events for each point. A decoded message still goes on to base.WndProc, and its result is set
 * afterwards.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ZendaTia
{
    /// <summary>
    /// A form registered for Windows touch input: each point of a WM_TOUCH message is raised as a
    /// Touchdown, Touchup or TouchMove event.
    /// </summary>
    public class WMTouchForm : Form
    {
        private const int WM_TOUCH = 0x0240;
        private const int TOUCHEVENTF_MOVE = 0x0001;
        private const int TOUCHEVENTF_DOWN = 0x0002;
        private const int TOUCHEVENTF_UP = 0x0004;
        private const int TOUCHEVENTF_PRIMARY = 0x0010;

        /// <summary>
        /// The sequential layout follows the native TOUCHINPUT field order. Marshal.SizeOf of this
        /// struct is passed as cbSize, and IntPtr fields let that size follow the pointer width.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct TOUCHINPUT
        {
            public int x;
            public int y;
            public IntPtr hSource;
            public int dwID;
            public int dwFlags;
            public int dwMask;
            public int dwTime;
            public IntPtr dwExtraInfo;
            public int cxContact;
            public int cyContact;
        }

        [DllImport("user32")]
        private static extern bool RegisterTouchWindow(IntPtr hWnd, uint ulFlags);

        [DllImport("user32")]
        private static extern bool GetTouchInputInfo(IntPtr hTouchInput, int cInputs, [Out] TOUCHINPUT[] pInputs, int cbSize);

        [DllImport("user32")]
        private static extern void CloseTouchInputHandle(IntPtr lParam);

        public event EventHandler<WMTouchEventArgs> Touchdown;
        public event EventHandler<WMTouchEventArgs> Touchup;
        public event EventHandler<WMTouchEventArgs> TouchMove;

        protected override void OnLoad(EventArgs e)
        {
            // Without user32's touch calls (Mono, or Windows before 7) the form works without touch.
            try
            {
                // Flags 0 asks for the default registration. The bool result is ignored, so only a
                // thrown exception, such as a missing entry point, is reported.
                RegisterTouchWindow(Handle, 0);
            }
            catch (Exception ex)
            {
                Console.WriteLine("RegisterTouchWindow: " + ex.Message);
            }
            base.OnLoad(e);
        }

        protected override void WndProc(ref Message m)
        {
            bool Handled = false;
            if (m.Msg == WM_TOUCH)
            {
                Handled = DecodeTouch(ref m);
            }
            // base.WndProc runs for WM_TOUCH too. Result is set only after it, so the base call
            // cannot replace the 1.
            base.WndProc(ref m);
            if (Handled)
            {
                m.Result = new IntPtr(1);
            }
        }

        private bool DecodeTouch(ref Message m)
        {
            // The low word of wParam is the number of touch points in the message.
            int InputCount = m.WParam.ToInt32() & 0xFFFF;
            TOUCHINPUT[] Inputs = new TOUCHINPUT[InputCount];
            // On failure nothing is raised, the handle is not closed here and Result is left to
            // base.WndProc.
            if (!GetTouchInputInfo(m.LParam, InputCount, Inputs, Marshal.SizeOf(typeof(TOUCHINPUT))))
            {
                return false;
            }
            foreach (TOUCHINPUT ti in Inputs)
            {
                // Positions and contact sizes come in hundredths of a screen pixel.
                Point p = PointToClient(new Point(ti.x / 100, ti.y / 100));
                WMTouchEventArgs Args = new WMTouchEventArgs(ti.dwID, p.X, p.Y, ti.cxContact / 100, ti.cyContact / 100,
                    (ti.dwFlags & TOUCHEVENTF_PRIMARY) != 0);
                EventHandler<WMTouchEventArgs> Handler = null;
                // Only one event per point. DOWN is tested before UP and UP before MOVE, and a
                // point with none of these bits raises nothing.
                if ((ti.dwFlags & TOUCHEVENTF_DOWN) != 0) Handler = Touchdown;
                else if ((ti.dwFlags & TOUCHEVENTF_UP) != 0) Handler = Touchup;
                else if ((ti.dwFlags & TOUCHEVENTF_MOVE) != 0) Handler = TouchMove;
                if (Handler != null)
                {
                    // The delegate is copied to a local first, so an unsubscribe between the check
                    // and the call cannot leave a null. Handlers run synchronously inside WndProc.
                    Handler(this, Args);
                }
            }
            // The handle is closed only after every point's handler has run.
            CloseTouchInputHandle(m.LParam);
            return true;
        }
    }
}
