// Stand-in for a touchscreen and for Windows' delivery of WM_TOUCH, for this machine, which has neither.
// It turns touch points given in a control's client pixels into TOUCHINPUT records in hundredths of a
// screen pixel, in a block that stubs/user32.c reads and frees, and hands the control's window procedure
// a WM_TOUCH (or a WM_MOUSEMOVE) on its UI thread, as Windows' dispatch would.
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using RalvoDor.MSO7000X.Touch;

public static class TouchScreen
{
    public const int WM_TOUCH = 0x0240;
    public const int WM_MOUSEMOVE = 0x0200;

    private static readonly MethodInfo WndProc = typeof(Control).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic);

    /// <summary>
    /// One WM_TOUCH holding the given points; action is "down", "move" or "up".
    /// </summary>
    public static void Touch(Control control, params (int id, string action, int x, int y)[] points)
    {
        int size = Marshal.SizeOf(typeof(TouchWin32.TOUCHINPUT));
        IntPtr block = Marshal.AllocHGlobal(size * points.Length);
        for (int i = 0; i < points.Length; i++)
        {
            var screen = (System.Drawing.Point)control.Invoke(new Func<System.Drawing.Point>(
                () => control.PointToScreen(new System.Drawing.Point(points[i].x, points[i].y))));
            var input = new TouchWin32.TOUCHINPUT
            {
                x = screen.X * 100,
                y = screen.Y * 100,
                dwID = points[i].id,
                dwFlags = points[i].action == "down" ? TouchWin32.TOUCHEVENTF_DOWN
                        : points[i].action == "move" ? TouchWin32.TOUCHEVENTF_MOVE
                        : points[i].action == "up" ? TouchWin32.TOUCHEVENTF_UP
                        : throw new ArgumentException("Unknown touch action: " + points[i].action),
            };
            Marshal.StructureToPtr(input, block + i * size, false);
        }
        Send(control, WM_TOUCH, (IntPtr)points.Length, block);
    }

    /// <summary>
    /// One WM_MOUSEMOVE at the given client pixel.
    /// </summary>
    public static void Mouse(Control control, int x, int y)
    {
        Send(control, WM_MOUSEMOVE, IntPtr.Zero, (IntPtr)((y << 16) | (x & 0xFFFF)));
    }

    private static void Send(Control control, int msg, IntPtr wParam, IntPtr lParam)
    {
        control.Invoke(new Action(() =>
            WndProc.Invoke(control, new object[] { Message.Create(control.Handle, msg, wParam, lParam) })));
    }
}
