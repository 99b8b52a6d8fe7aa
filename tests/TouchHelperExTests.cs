/*
 * Checks TouchHelperEx through a panel that declares its own touch events and passes window
 * messages to ProcTouchMsg. TouchScreen sends the messages, and every raised event is recorded as
 * a string. Each check pumps the UI thread until the expected string appears, so the order of
 * arrival is not asserted.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using RalvoDor.MSO7000X.Touch;
using Xunit;

public class TouchHelperExTests : IDisposable
{
    // A control as ITouchAble asks: field-like events, and a WndProc that returns early for handled messages.
    private class TouchExPanel : Panel, ITouchAbleEx
    {
        public event Action<int, int> TouchDown;
        public event Action<int, int, int, int> TouchMove;
        public event Action<int, int> TouchUp;
        public event Action<float> TouchRotation;
        public event Action<float, ScaleDirection> TouchScale;

        public TouchHelperEx TouchHelperEx { get; set; }

        protected override void WndProc(ref Message m)
        {
            if (TouchHelperEx != null && TouchHelperEx.ProcTouchMsg(ref m)) return;
            base.WndProc(ref m);
        }
    }

    private readonly Form _form = new Form { Width = 400, Height = 300 };
    private readonly TouchExPanel _panel = new TouchExPanel { Dock = DockStyle.Fill };
    private readonly List<string> _events = new List<string>();

    /// <summary>
    /// The reason for this setting is the same as in TouchHelperTests.
    /// </summary>
    static TouchHelperExTests() => WindowsFormsSynchronizationContext.AutoInstall = false;

    public TouchHelperExTests()
    {
        _form.Controls.Add(_panel);
        _form.Show();
        _panel.TouchHelperEx = new TouchHelperEx(_panel);
        _panel.TouchDown += (x, y) => _events.Add($"Down {x} {y}");
        _panel.TouchMove += (x, y, dx, dy) => _events.Add($"Move {x} {y} {dx} {dy}");
        _panel.TouchUp += (x, y) => _events.Add($"Up {x} {y}");
        _panel.MouseMove += (sender, e) => _events.Add($"Mouse {e.X} {e.Y}");
    }

    public void Dispose() => _form.Dispose();

    /// <summary>
    /// PumpUntil gives up after its default 2000 ms, so a missing event fails the assertion instead
    /// of hanging the test.
    /// </summary>
    private void Expect(string expected)
    {
        TouchHelperTests.PumpUntil(() => _events.Contains(expected));
        Assert.Contains(expected, _events);
    }

    [Fact]
    public void ControlRaisesItsOwnTouchEventsInClientPixels()
    {
        TouchScreen.Touch(_panel, (1, "down", 50, 60));
        Expect("Down 50 60");
        TouchScreen.Touch(_panel, (1, "move", 70, 60));
        // The finger moves from (50, 60) to (70, 60), which gives a dx of 20 and a dy of 0.
        Expect("Move 70 60 20 0");
        TouchScreen.Touch(_panel, (1, "up", 70, 60));
        Expect("Up 70 60");
    }

    [Fact]
    public void AnEventWithoutHandlersDoesNotStopTheOthers()
    {
        // This panel has no TouchDown or TouchMove handlers; the test expects its TouchUp handler
        // to be raised anyway.
        var bare = new TouchExPanel { Dock = DockStyle.Fill };
        _form.Controls.Add(bare);
        bare.TouchHelperEx = new TouchHelperEx(bare);
        bare.TouchUp += (x, y) => _events.Add($"Bare up {x} {y}");

        TouchScreen.Touch(bare, (1, "down", 50, 60));
        TouchScreen.Touch(bare, (1, "up", 50, 60));
        Expect("Bare up 50 60");
    }

    [Fact]
    public void MouseMessagesAreHeldBackDuringATouchAndFor100MsAfterIt()
    {
        TouchScreen.Mouse(_panel, 5, 6);
        Expect("Mouse 5 6");

        TouchScreen.Touch(_panel, (1, "down", 50, 60));
        Expect("Down 50 60");
        // This point is sent while finger 1 is down, so the test expects it never to appear as
        // MouseMove.
        TouchScreen.Mouse(_panel, 7, 8);
        TouchScreen.Touch(_panel, (1, "up", 50, 60));
        // This point is sent just after the lift, within the 100 ms window.
        TouchScreen.Mouse(_panel, 9, 10);
        Expect("Up 50 60");

        // The condition is never met, so this simply pumps for 300 ms, well past the 100 ms after
        // the lift.
        TouchHelperTests.PumpUntil(() => false, 300);
        TouchScreen.Mouse(_panel, 11, 12);
        Expect("Mouse 11 12");
        Assert.DoesNotContain("Mouse 7 8", _events);
        Assert.DoesNotContain("Mouse 9 10", _events);
    }
}
