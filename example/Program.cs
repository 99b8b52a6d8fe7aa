/*
 * Runs a window whose panel reports touch events, replays touch and mouse messages read from a
 * file through TouchScreen, and prints every event raised. Main reads the file named by args[0]
 * before building the form and wires each handler to Print. The replay starts only in the form's
 * Shown handler, so the panel's window exists before any message reaches it. After the last line,
 * the touchscreen is queried and switched through TouchController, and the form closes, which ends
 * Application.Run.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using RalvoDor.MSO7000X.Touch;

/// <summary>
/// 示例：一个带触控事件的面板，逐条接收文件中的触控消息并打印它引发的事件，然后查询和切换触摸屏
/// </summary>
public static class Program
{
    private class TouchPanel : Panel, ITouchAbleEx
    {
        public event Action<int, int> TouchDown;
        public event Action<int, int, int, int> TouchMove;
        public event Action<int, int> TouchUp;
        public event Action<float> TouchRotation;
        public event Action<float, ScaleDirection> TouchScale;

        public TouchHelperEx TouchHelperEx { get; set; }

        public TouchPanel()
        {
            // The helper is built in the constructor, so it is in place before WndProc can receive
            // any message.
            TouchHelperEx = new TouchHelperEx(this);
        }

        protected override void WndProc(ref Message m)
        {
            // A message that ProcTouchMsg reports as handled returns here and never reaches
            // base.WndProc, so the control's default handling, such as raising MouseMove, is
            // skipped for it.
            if (TouchHelperEx != null && TouchHelperEx.ProcTouchMsg(ref m)) return;
            base.WndProc(ref m);
        }
    }

    private static void Print(string name, params object[] values)
    {
        // Floats print with at most three decimals and everything else in the invariant culture,
        // so 1.23456f prints "1.235" and true prints "True", whatever the machine's locale is.
        Console.WriteLine(string.Join(" ", new[] { name }.Concat(values.Select(
            v => v is float f ? f.ToString("0.###", CultureInfo.InvariantCulture) : Convert.ToString(v, CultureInfo.InvariantCulture)))));
    }

    // "mouse X Y" is a WM_MOUSEMOVE; otherwise points "ID down|move|up X Y" separated by ';' make one WM_TOUCH.
    private static void Hand(Control panel, string line)
    {
        // Tabs and repeated spaces both separate words, so "mouse  5\t6" gives ["mouse", "5",
        // "6"].
        var words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
        if (words[0] == "mouse")
        {
            TouchScreen.Mouse(panel, int.Parse(words[1]), int.Parse(words[2]));
            return;
        }
        // "1 down 20 30;2 down 60 30" becomes (1, "down", 20, 30) and (2, "down", 60, 30), both
        // sent in one WM_TOUCH.
        TouchScreen.Touch(panel, line.Split(';').Select(point => point.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
            .Select(p => (int.Parse(p[0]), p[1], int.Parse(p[2]), int.Parse(p[3]))).ToArray());
    }

    /// <summary>
    /// Windows Forms needs its UI thread to be single-threaded apartment.
    /// </summary>
    [STAThread]
    public static int Main(string[] args)
    {
        var lines = File.ReadAllLines(args[0]);
        var form = new Form { Text = "RalvoDor.MSO7000X.Touch", Width = 400, Height = 300 };
        var panel = new TouchPanel { Dock = DockStyle.Fill };
        form.Controls.Add(panel);

        panel.TouchDown += (x, y) => Print("TouchDown", x, y);
        panel.TouchMove += (x, y, dx, dy) => Print("TouchMove", x, y, dx, dy);
        panel.TouchScale += (scale, direction) => Print("TouchScale", scale, direction);
        panel.TouchRotation += degrees => Print("TouchRotation", degrees);
        panel.TouchUp += (x, y) => Print("TouchUp", x, y);
        panel.MouseMove += (sender, e) => Print("MouseMove", e.X, e.Y);
        TouchController.TouchChanged += isEnable => Print("TouchChanged", isEnable);

        // The handler awaits on the UI thread, and TouchScreen's Invoke calls made from here run
        // synchronously on that same thread.
        form.Shown += async (sender, e) =>
        {
            // One line every 50 ms; a blank line hands nothing and so makes a pause.
            foreach (var line in lines)
            {
                if (line.Trim().Length > 0) Hand(panel, line);
                await Task.Delay(50);
            }
            await Task.Delay(300);

            // Each EnableTouch result is printed after whatever TouchChanged line the call itself
            // causes.
            Print("IsTouchable", TouchController.IsTouchable());
            Print("EnableTouch(False)", TouchController.EnableTouch(false));
            Print("IsTouchable", TouchController.IsTouchable());
            Print("EnableTouch(True)", TouchController.EnableTouch(true));
            Print("IsTouchable", TouchController.IsTouchable());
            form.Close();
        };
        Application.Run(form);
        return 0;
    }
}
