/*
 * Checks TouchHelper on a panel whose window procedure passes each WM_TOUCH to DecodeTouch, with
 * the helper's events recorded as strings. Scale is recorded only as above or below 1, and
 * rotation only by its sign, so the tests assert direction, not magnitude. PumpUntil is shared
 * with TouchHelperExTests.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using RalvoDor.MSO7000X.Touch;
using Xunit;

public class TouchHelperTests : IDisposable
{
    // A control as the library's users write it: its window procedure hands WM_TOUCH to DecodeTouch.
    private class TouchPanel : Panel
    {
        /// <summary>
        /// The field is assigned in the test constructor after the form has been shown.
        /// </summary>
        public TouchHelper Helper;

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == TouchScreen.WM_TOUCH)
            {
                // The return keeps WM_TOUCH away from base.WndProc once DecodeTouch has taken it.
                Helper.DecodeTouch(ref m);
                return;
            }
            base.WndProc(ref m);
        }
    }

    private readonly Form _form = new Form { Width = 400, Height = 300 };
    private readonly TouchPanel _panel = new TouchPanel { Dock = DockStyle.Fill };
    private readonly List<string> _events = new List<string>();

    // Mono's first control would replace xunit's synchronization context with one nobody pumps between tests.
    static TouchHelperTests() => WindowsFormsSynchronizationContext.AutoInstall = false;

    public TouchHelperTests()
    {
        _form.Controls.Add(_panel);
        _form.Show();
        _panel.Helper = new TouchHelper(_panel);
        _panel.Helper.TouchDown += (x, y) => _events.Add($"Down {x} {y}");
        _panel.Helper.TouchMove += (x, y, dx, dy) => _events.Add($"Move {x} {y} {dx} {dy}");
        _panel.Helper.TouchUp += (x, y) => _events.Add($"Up {x} {y}");
        // For example, a scale of 1.5 with a horizontal direction is recorded as "Scale >1
        // Horizontal".
        _panel.Helper.TouchScale += (scale, direction) => _events.Add($"Scale {(scale > 1 ? ">1" : "<1")} {direction}");
        _panel.Helper.TouchRotation += degrees => _events.Add($"Rotation {(degrees > 0 ? "+" : "-")}");
    }

    public void Dispose() => _form.Dispose();

    // Pumps the UI thread until the expected events have arrived (in any order) or the time is up.
    internal static void PumpUntil(Func<bool> done, int milliseconds = 2000)
    {
        var watch = Stopwatch.StartNew();
        // The condition is checked before each pump, so an event that has already arrived ends the
        // wait at once. PumpUntil never throws; the caller's assertion reports a timeout.
        while (!done() && watch.ElapsedMilliseconds < milliseconds)
        {
            // This dispatches the messages queued by TouchScreen.Invoke calls and by the helper,
            // which run only when the loop pumps.
            Application.DoEvents();
            Thread.Sleep(5);
        }
    }

    private void Expect(params string[] expected)
    {
        PumpUntil(() => expected.All(_events.Contains));
        // Assert.Subset passes when every expected string is among the recorded ones; extra or
        // repeated events do not fail it.
        Assert.Subset(new HashSet<string>(_events), new HashSet<string>(expected));
    }

    [Fact]
    public void OneFingerDragRaisesDownMoveAndUpInClientPixels()
    {
        TouchScreen.Touch(_panel, (1, "down", 20, 30));
        TouchScreen.Touch(_panel, (1, "move", 30, 30));
        TouchScreen.Touch(_panel, (1, "move", 30, 45));
        TouchScreen.Touch(_panel, (1, "up", 30, 45));

        // From (20, 30) to (30, 30) is dx 10 and dy 0; from there to (30, 45) is dx 0 and dy 15.
        Expect("Down 20 30", "Move 30 30 10 0", "Move 30 45 0 15", "Up 30 45");
        Assert.DoesNotContain(_events, e => e.StartsWith("Scale") || e.StartsWith("Rotation"));
    }

    [Fact]
    public void TwoFingerHorizontalPinchScalesUpWhileOpeningAndDownWhileClosing()
    {
        TouchScreen.Touch(_panel, (1, "down", 100, 100));
        TouchScreen.Touch(_panel, (2, "down", 140, 100));
        // Both fingers are on y = 100, and their gap grows from 40 to 60 pixels, so the test
        // expects a scale above 1 in the horizontal direction.
        TouchScreen.Touch(_panel, (2, "move", 160, 100));
        Expect("Scale >1 Horizontal");

        // The gap shrinks from 60 to 50 pixels, so the test expects a scale below 1.
        TouchScreen.Touch(_panel, (2, "move", 150, 100));
        TouchScreen.Touch(_panel, (1, "up", 100, 100));
        TouchScreen.Touch(_panel, (2, "up", 150, 100));
        Expect("Scale <1 Horizontal", "Up 150 100");
        Assert.DoesNotContain(_events, e => e.StartsWith("Rotation"));
        // Only the first finger down and the last finger up are reported.
        Assert.Equal(new[] { "Down 100 100", "Up 150 100" }, _events.Where(e => e.StartsWith("Down") || e.StartsWith("Up")));
    }

    [Fact]
    public void TwoFingerTwistRotatesWithTheSignOfTheTurn()
    {
        // Both fingers go down in a single WM_TOUCH holding two TOUCHINPUT records.
        TouchScreen.Touch(_panel, (1, "down", 100, 100), (2, "down", 140, 100));
        // The line from finger 1 to finger 2 turns from 0° to about 26.6° (atan2(20, 40)), with
        // client y growing downward; the test expects a positive rotation for this.
        TouchScreen.Touch(_panel, (2, "move", 140, 120));
        Expect("Rotation +");
        Assert.DoesNotContain("Rotation -", _events);

        // Moving back to (140, 100) turns the line the other way, so the test expects a negative
        // rotation.
        TouchScreen.Touch(_panel, (2, "move", 140, 100));
        Expect("Rotation -");
    }
}
