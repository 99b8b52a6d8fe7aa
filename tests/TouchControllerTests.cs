/*
 * Checks TouchController against a device table kept in a temporary file whose path is placed in
 * PNP_ENTITIES. Each line of the table is a tab-separated device name and status. Every test gets
 * a fresh file and a handler that records each TouchChanged value. Dispose removes the handler and
 * the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using RalvoDor.MSO7000X.Touch;
using Xunit;

public class TouchControllerTests : IDisposable
{
    private readonly string _table = Path.GetTempFileName();
    private readonly List<bool> _changes = new List<bool>();
    /// <summary>
    /// TouchChanged is static, so the same delegate must be kept to unsubscribe it; otherwise a
    /// leftover handler would write into an earlier instance's list.
    /// </summary>
    private readonly Action<bool> _onChanged;

    public TouchControllerTests()
    {
        Environment.SetEnvironmentVariable("PNP_ENTITIES", _table);
        _onChanged = isEnable => _changes.Add(isEnable);
        TouchController.TouchChanged += _onChanged;
    }

    public void Dispose()
    {
        TouchController.TouchChanged -= _onChanged;
        Environment.SetEnvironmentVariable("PNP_ENTITIES", null);
        File.Delete(_table);
    }

    private void WriteTable(string text) => File.WriteAllText(_table, text, Encoding.UTF8);

    [Fact]
    public void EnableTouchSwitchesTheTouchscreenAndRaisesTouchChanged()
    {
        // The second device, an HID-compliant touch screen, is the one the test expects
        // IsTouchable and EnableTouch to act on.
        WriteTable("USB 输入设备\tOK\n符合 HID 标准的触摸屏\tOK\n");
        Assert.True(TouchController.IsTouchable());

        Assert.True(TouchController.EnableTouch(false));
        Assert.Equal(new[] { false }, _changes);
        Assert.False(TouchController.IsTouchable());

        Assert.True(TouchController.EnableTouch(true));
        Assert.Equal(new[] { false, true }, _changes);
        Assert.True(TouchController.IsTouchable());
    }

    [Fact]
    public void WithoutTheTouchscreenNothingIsTouchableOrSwitched()
    {
        // With only an HID mouse listed, the test expects both calls to return false and no
        // TouchChanged to be raised.
        WriteTable("USB 输入设备\tOK\n符合 HID 标准的鼠标\tOK\n");
        Assert.False(TouchController.IsTouchable());
        Assert.False(TouchController.EnableTouch(false));
        Assert.Empty(_changes);
    }
}
