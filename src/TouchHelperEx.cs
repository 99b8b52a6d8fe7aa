using System.Reflection;
using System.Windows.Forms;

namespace RalvoDor.MSO7000X.Touch
{
    //为TouchHelper维护事件预定场
    public class TouchHelperEx:TouchHelper
    {
        private static class WindowMessages
        {
            public const int WM_TOUCH = 0x0240;
            public const int WM_MOUSEMOVE = 0x0200;
            public const int WM_LBUTTONDOWN = 0x0201;
            public const int WM_LBUTTONUP = 0x0202;
            public const int WM_RBUTTONDOWN = 0x0204;
            public const int WM_RBUTTONUP = 0x0205;
            public const int WM_MOUSELEAVE = 0x02A3;
        }

        public TouchHelperEx(Control ctl):base(ctl)
        {
            // Each helper event is re-raised as the control's own event field of the same
            // name.
            TouchDown += (x, y) => RaiseControlEvent(nameof(TouchDown),new object[] { x, y });
            TouchMove += (x, y,transX,transY) => RaiseControlEvent(nameof(TouchMove), new object[] { x, y ,transX,transY});
            TouchUp += (x, y) => RaiseControlEvent(nameof(TouchUp), new object[] { x, y});
            TouchRotation += (x) => RaiseControlEvent(nameof(TouchRotation), new object[] {x });
            TouchScale += (x, y) => RaiseControlEvent(nameof(TouchScale), new object[] { x, y });
        }

        private  void RaiseControlEvent(string eventName, object[] eventArgs)
        {
            // The control must declare an instance field with this exact name; the private field
            // behind a field-like event such as those in ITouchAble qualifies. If no such field
            // exists this line throws; a field holding no subscribers raises nothing.
            var e = _TouchControl.GetType().GetField(eventName, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(_TouchControl);
            e?.GetType().GetMethod("Invoke").Invoke(e, eventArgs);

        }

        /// <summary>
        /// 处理触控消息，需要先判断是否为触控消息，
        /// 当触控标识符为true时，拦截鼠标消息
        /// </summary>
        /// <param name="m"> 需要处理的触控消息对象</param>
        /// <returns>处理成功返回true，反之返回false</returns>
        public bool ProcTouchMsg(ref Message m)
        {
            switch (m.Msg)
            {
                // Returning true marks the message as handled, so the caller should not pass it on
                // to default processing.
                case WindowMessages.WM_TOUCH:

                    DecodeTouch(ref m);
                    return true;

                case WindowMessages.WM_MOUSEMOVE:
                case WindowMessages.WM_LBUTTONDOWN:
                case WindowMessages.WM_LBUTTONUP:
                case WindowMessages.WM_RBUTTONDOWN:
                case WindowMessages.WM_RBUTTONUP:
                case WindowMessages.WM_MOUSELEAVE:

                    // While a touch is active, or for 100 ms after it ends, mouse messages
                    // synthesized from the touch are swallowed.
                    if (TouchingFlag)
                    {
                        return true;
                    }


                    break;
            }
            return false;

        }


    }
}
