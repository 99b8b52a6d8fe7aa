/*
 * Declares the native entry points the touch helper uses. The user32 calls read and release a
 * touch message's points. The exports of a bundled manipulation library register a window, accept
 * per-finger down, move and up points, and report back through three callbacks whose signatures
 * the delegate types fix.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace RalvoDor.MSO7000X.Touch
{
    /// <summary>
    /// Win32本机调用
    /// </summary>
    public static class TouchWin32
    {
        /// <summary>
        /// The message data from the touch event
        /// </summary>
        public struct TOUCHINPUT
        {
            /// <summary>
            /// Fields follow the order of the Windows TOUCHINPUT structure because
            /// GetTouchInputInfo writes into this layout; x and y are screen coordinates in
            /// hundredths of a pixel.
            /// </summary>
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

        /// <summary>
        /// Parameter order must match what the native library passes, since values arrive by
        /// position.
        /// </summary>
        public delegate void OnManipulationStartedDelegate(float x, float y);
        public delegate void OnManipulationDeltaDelegate(
                        float x, float y,
                        float translationDeltaX, float translationDeltaY,
                        float scaleDelta, float expansionDelta,
                        float rotationDelta, float cumulativeTranslationX,
                        float cumulativeTranslationY, float cumulativeScale,
                        float cumulativeExpansion, float cumulativeRotation,
                        float verlocityX, float verlocityY);
        public delegate void OnManipulationCompletedDelegate(float x, float y, float cumulativeTranslationX,
                                                            float cumulativeTranslationY, float cumulativeScale,
                                                            float cumulativeExpansion, float cumulativeRotation);

        /// <summary>
        /// Flag bits tested against TOUCHINPUT.dwFlags; a point can carry several bits at once, so
        /// callers test each with a bitwise AND.
        /// </summary>
        public const int TOUCHEVENTF_DOWN = 0x0002;
        public const int TOUCHEVENTF_UP = 0x0004;
        public const int TOUCHEVENTF_MOVE = 0x0001;

        private const string ManipulationHelperPath = @"RalvoDor.MSO7000X.Touch.ManupulationHelper.dll";

        /// <summary>
        /// Returns the handle that ProcessDown, ProcessMove and ProcessUp take; callers treat
        /// IntPtr.Zero as no registration.
        /// </summary>
        [DllImport(ManipulationHelperPath, EntryPoint = "RegisterWnd")]
        public static extern IntPtr RegisterWnd(IntPtr hWnd, IntPtr msCallback, IntPtr mdCallback, IntPtr mcCallBack);

        [DllImport(ManipulationHelperPath, EntryPoint = "ProcessDown")]
        public static extern void ProcessDown(IntPtr helper, int manipulatorId, float x, float y);

        [DllImport(ManipulationHelperPath, EntryPoint = "ProcessMove")]
        public static extern void ProcessMove(IntPtr helper, int manipulatorId, float x, float y);

        [DllImport(ManipulationHelperPath, EntryPoint = "ProcessUp")]
        public static extern void ProcessUp(IntPtr helper, int manipulatorId, float x, float y);

        /// <summary>
        /// cbSize is the size of one TOUCHINPUT element.
        /// </summary>
        [DllImport("user32")]
        public static extern bool GetTouchInputInfo(IntPtr hTouchInput, int cInputs, [In, Out] TOUCHINPUT[] pInputs, int cbSize);

        [DllImport("user32")]
        public static extern bool CloseTouchInputHandle(IntPtr hTouchInfo);

    }

}
