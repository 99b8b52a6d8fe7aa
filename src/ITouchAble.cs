using System;
using System.Windows.Forms;

namespace RalvoDor.MSO7000X.Touch
{
    /// <summary>
    /// 可产生触控的事件接口
    /// </summary>
    public interface ITouchAble
    {
        /// <summary>
        /// Implementers are expected to expose these as field-like events, because TouchHelperEx
        /// raises them by reflecting on the non-public fields behind them, of those names.
        /// </summary>
        event Action<int, int> TouchDown;
        event Action<int, int, int, int> TouchMove;
        event Action<int, int> TouchUp;
        event Action<float> TouchRotation;
        event Action<float, ScaleDirection> TouchScale;
    }

    /// <summary>
    /// 可产生触控事件并持有TouchHelperEx的接口
    /// </summary>
    public interface ITouchAbleEx:ITouchAble
    {
        TouchHelperEx TouchHelperEx { get; set; }
    }
}
