/*
 * Turns raw Windows touch messages on a control into higher-level touch events. DecodeTouch reads
 * the points of each touch message and feeds them to a native manipulation helper registered for
 * the control's window. That helper calls back OnManipulationStarted, OnManipulationDelta and
 * OnManipulationCompleted, which append event raising to one task chain so handlers run in
 * callback order, each run on the control's thread with Invoke. A touching flag is set on start
 * and cleared 100 ms after completion, and a new start cancels a pending clear; the flag gates
 * delta events and lets callers tell touch from mouse input.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using static RalvoDor.MSO7000X.Touch.TouchWin32;
using System.Numerics;
using System.Threading;

namespace RalvoDor.MSO7000X.Touch
{
    /// <summary>
    /// 用于提供触控功能的帮助类
    /// </summary>
    public class TouchHelper
    {
        #region 触控默认事件
        public event Action<int, int> TouchDown;
        public event Action<int, int, int, int> TouchMove;
        public event Action<int, int> TouchUp;
        public event Action<float> TouchRotation;
        public event Action<float, ScaleDirection> TouchScale;
        #endregion

        #region 非公开变量
        /// <summary>
        /// The control whose window is registered for manipulation and on whose thread every event
        /// is raised.
        /// </summary>
        protected readonly Control _TouchControl;
        /// <summary>
        /// Stays IntPtr.Zero until RegisterWnd returns a helper, and while zero DecodeTouch reads
        /// no points.
        /// </summary>
        private IntPtr _ManipulationHelper = IntPtr.Zero;   //触控矫正指针    
        private bool _TouchingFlag = false; //触控状态标志
        private ScaleDirection _SclDrection = ScaleDirection.Both;  //接收触控缩放事件的方向标志
        private CancellationTokenSource _TokenSource;       //接收TokenSource的属性变量，主要用于在验证执行异步任务过程中发生的延时操作
        private Task _EventTask = Task.CompletedTask;       //Last queued event task; each callback's events run after it, so they keep their order

        /// <summary>
        /// Sums over all points of the latest message; read only by CalculateDirctByXYSum, which
        /// compares them with the sums stored at its previous call.
        /// </summary>
        private (int, int) _CurrentTouchPointSum = (0, 0);      //当前触控点坐标之和，主要用于触控缩放方向计算
        private (int, int) _LastScaleTouchPointSum = (0, 0);    //上个阶段触控点坐标之和
        #endregion
        #region 非公开类变量
        /// <summary>
        /// These delegates stay referenced in fields because the native helper holds only function
        /// pointers to them; if they were collected, its callbacks would have nothing valid to
        /// call.
        /// </summary>
        private TouchWin32.OnManipulationStartedDelegate _OnManipulationStartedDelegate;        //用于截获的触控“开始”事件回调使用的委托变量，定义在TouchWin32中        
        private TouchWin32.OnManipulationDeltaDelegate _OnManipulationDeltaDelegate;            //用于截获的触控“滑动”事件回调使用的委托变量，定义在TouchWin32中
        private TouchWin32.OnManipulationCompletedDelegate _OnManipulationCompletedDelegate;    //用于截获的触控“结束”事件回调使用的委托变量，定义在TouchWin32中
        #endregion

        /// <summary>
        /// 供外部判断触摸状态
        /// </summary>
        public bool TouchingFlag => _TouchingFlag;

        /// <summary>
        /// Registration happens at construction, so reading the control's Handle here creates its
        /// window if it does not exist yet.
        /// </summary>
        public TouchHelper(Control touchCtl)
        {
            _TouchControl = touchCtl;
            RegisterTouch();
        }

        /// <summary>
        /// 执行触控事件处理的方法
        /// </summary>
        /// <param name="touchMsg"> 需要处理的触控消息对象</param>
        public void DecodeTouch(ref Message touchMsg)
        {
            if (_ManipulationHelper == IntPtr.Zero) return;

            int numInput = (int)touchMsg.WParam;    //获取需要处理的触控点个数
            TouchWin32.TOUCHINPUT[] ti = new TouchWin32.TOUCHINPUT[numInput];   //定义一个结构用于接收触控点具体参数

            // GetTouchInputInfo fills the array from the handle in LParam, given the size of one
            // element. If reading fails no points are processed, but the handle is still closed
            // below.
            if (GetTouchInputInfo(touchMsg.LParam, numInput, ti, Marshal.SizeOf(typeof(TouchWin32.TOUCHINPUT))))//执行触控点信息的解析
            {
                _CurrentTouchPointSum.Item1 = _CurrentTouchPointSum.Item2 = 0;  //恢复当前触控点坐标之和为0
                //执行触控和计算，用于判断触控事件
                ti.ToList().ForEach(input =>
                {
                    // Example: two fingers at (1000, 2000) and (3000, 500) in hundredths of a
                    // pixel give a sum of (4000, 2500).
                    _CurrentTouchPointSum.Item1 += input.x; _CurrentTouchPointSum.Item2 += input.y;
                });

                for (uint i = 0; i < numInput; i++)     //枚举所有触控点，根据标志位执行下一步处理
                {
                    // Only the first matching flag is acted on, tested in the order down, move,
                    // up. Each point goes to the helper with its contact ID so the helper can
                    // track fingers separately.
                    if ((ti[i].dwFlags & TouchWin32.TOUCHEVENTF_DOWN) != 0)  //触控"开始"事件，执行相应处理
                        TouchWin32.ProcessDown(_ManipulationHelper, ti[i].dwID, ti[i].x, ti[i].y);
                    else if ((ti[i].dwFlags & TouchWin32.TOUCHEVENTF_MOVE) != 0)//触控"移动"事件，执行相应处理
                        TouchWin32.ProcessMove(_ManipulationHelper, ti[i].dwID, ti[i].x, ti[i].y);
                    else if ((ti[i].dwFlags & TouchWin32.TOUCHEVENTF_UP) != 0)  //触控"结束"事件，执行相应处理
                        TouchWin32.ProcessUp(_ManipulationHelper, ti[i].dwID, ti[i].x, ti[i].y);
                }
            }

            // Reached after reading, whether it succeeded or not.
            TouchWin32.CloseTouchInputHandle(touchMsg.LParam);    //收回触控信息的处理句柄
        }

        #region 相应触控事件的触发方法
        #region 开始触控事件
        /// <summary>
        /// 执行触控“开始”事件的方法,用于截获后续的触控事件
        /// </summary>
        /// <param name="x">执行触控"开始"的X坐标</param>
        /// <param name="y">执行触控"开始"的Y坐标</param>
        protected virtual async void OnManipulationStarted(float x, float y)
        {
            // Cancelling the pending delay of a previous completion keeps it from clearing the
            // flag this start sets; with nothing pending _TokenSource is null and nothing happens.
            _TokenSource?.Cancel();//取消继续执行之前缓冲的任务
            _TouchingFlag = true; //置起触控状态标志            

            // The continuation is stored as the new chain end before awaiting, so later delta and
            // completion callbacks queue behind this TouchDown. Invoke runs the handler on the
            // control's thread and waits for it.
            await (_EventTask = _EventTask.ContinueWith(t =>
            {
                var p = TranslateTouchXYToClient(x, y);// 将触控点位置信息转化为相应位置的坐标位置
                if (TouchDown != null)// 触发"开始事件"(TouchDown)            
                {
                    _TouchControl.Invoke(TouchDown, p.X, p.Y);
                }
            }));
        }
        #endregion

        #region 处理按下滑动事件
        /// <summary>
        /// 触控“按下滑动”事件的方法
        /// </summary>
        /// <param name="x">当前触控点X坐标</param>
        /// <param name="y">当前触控点Y坐标</param>
        /// <param name="translationDeltaX">X方向移动的触控点距离上次事件触发的距离</param>
        /// <param name="translationDeltaY">Y方向移动的触控点距离上次事件触发的距离</param>
        /// <param name="scaleDelta">当前触控点的缩放幅度（双指执行张开和闭合操作时）</param>
        /// <param name="rotationDelta">当前触控点的旋转幅度，0到360度</param>
        /// <param name="verlocityX">触控点在横方向上的移动速度</param>
        /// <param name="verlocityY">触控点在纵方向上的移动速度</param>
        protected virtual void OnManipulationDelta(float x, float y,
                                            float translationDeltaX, float translationDeltaY,
                                            float scaleDelta, float expansionDelta,
                                            float rotationDelta, float cumulativeTranslationX,
                                            float cumulativeTranslationY, float cumulativeScale,
                                            float cumulativeExpansion, float cumulativeRotation,
                                            float verlocityX, float verlocityY)
        {
            if (!_TouchingFlag) return;   //若当前没有处于触控（可以是移动触控点超出触控范围）状态，则不执行任何操作，直接返回

            // Not awaited, so the native callback returns at once while the events wait their turn
            // in the chain.
            _EventTask = _EventTask.ContinueWith(t =>
            {
                var p = TranslateTouchXYToClient(x, y);// 将触控点位置信息转化为相应位置的坐标位置，用于给调用层传递合适的位置信息        

                // Rotation and scaling can both fire from one callback; a rotationDelta of 0 means
                // no turn since the last delta.
                if (TouchRotation != null && rotationDelta != 0)//   触发"旋转事件"(TouchRotation)
                {
                    _TouchControl.Invoke(TouchRotation, rotationDelta);
                }
                // A scaleDelta of 1 means unchanged size. When a scale is raised TouchMove is
                // skipped for this callback, but with no TouchScale handlers moves still fire
                // during a pinch.
                if (TouchScale != null && scaleDelta != 1)//    触发"缩放事件"(TouchScale) 
                {
                    // The larger absolute velocity decides the direction: velocities (3, -5) give
                    // Veritcal, equal magnitudes give Both.
                    _SclDrection = CalculateDirctByVerlocity(verlocityX, verlocityY);
                    _TouchControl.Invoke(TouchScale, scaleDelta, _SclDrection);
                }
                else if (TouchMove != null)//触发"滑动事件"(TouchMove) 
                {
                    if (translationDeltaX != 0 || translationDeltaY != 0)
                    {
                        // Deltas are in hundredths of a pixel and truncate toward zero: 250
                        // becomes 2, -150 becomes -1, and 80 becomes 0 but still raises the event.
                        _TouchControl.Invoke(TouchMove, p.X, p.Y, (int)(translationDeltaX / 100), (int)(translationDeltaY / 100));
                    }
                }
            });
        } 
        #endregion

        #region 触控结束触发事件的方法
        /// <summary>
        /// 触控“结束”事件的方法
        /// </summary>
        /// <param name="x">触控点X坐标</param>
        /// <param name="y">触控点Y坐标</param>
        protected virtual async void OnManipulationCompleted(float x, float y, float cumulativeTranslationX,
                                                            float cumulativeTranslationY, float cumulativeScale,
                                                            float cumulativeExpansion, float cumulativeRotation)
        {
            // TouchUp joins the same chain, so it follows every TouchDown and TouchMove queued
            // earlier.
            _EventTask = _EventTask.ContinueWith(t =>
            {
                var p = TranslateTouchXYToClient(x, y);// 将触控点位置信息转化为相应位置的坐标位置，用于给调用层传递合适的位置信息             
                if (TouchUp != null)// 触发"结束事件"(TouchUp)
                {
                    _TouchControl.Invoke(TouchUp, p.X, p.Y);
                }
            });

            // Each completion gets its own source, also kept locally so the finally block can tell
            // whether a newer one replaced it.
            var tokenSource = _TokenSource = new CancellationTokenSource();
            try
            {
                // Mouse messages arriving within this delay after the finger lifts still see the
                // flag set, and TouchHelperEx uses that to swallow them. A cancellation from a new
                // start throws here and skips the reset.
                await Task.Delay(100, tokenSource.Token);
                _TouchingFlag = false;//重置触控状态标志
            }
            catch { }
            finally
            {
                // Cleared unless a later completion has already set its own, so a later Cancel call
                // from a new touch is a no-op once the delay has ended.
                if (_TokenSource == tokenSource) _TokenSource = null;
            }
        } 
        #endregion

        #endregion

        #region 执行触控注册的方法
        /// <summary>
        /// 为需要响应触控的窗口绑定触控事件
        /// </summary>
        private void RegisterTouch()
        {
            //先创建或准备相应的的事件委托变量
            _OnManipulationStartedDelegate = new OnManipulationStartedDelegate(OnManipulationStarted);
            // RegisterWnd receives the start, delta and completion pointers in that order,
            // matching its msCallback, mdCallback and mcCallBack parameters.
            _OnManipulationDeltaDelegate = new OnManipulationDeltaDelegate(OnManipulationDelta);
            _OnManipulationCompletedDelegate = new OnManipulationCompletedDelegate(OnManipulationCompleted);

            //执行触控事件的绑定并返回相应的触控事件处理指针句柄
            _ManipulationHelper = TouchWin32.RegisterWnd(_TouchControl.Handle,
                                                    Marshal.GetFunctionPointerForDelegate(_OnManipulationStartedDelegate), //覆盖"开始事件"
                                                    Marshal.GetFunctionPointerForDelegate(_OnManipulationDeltaDelegate), //覆盖"滑动事件"
                                                    Marshal.GetFunctionPointerForDelegate(_OnManipulationCompletedDelegate)); //覆盖"结束事件"
        }
        #endregion

        #region 非公开方法        
        /// <summary>
        /// 将触控点位置信息转化为相应的坐标窗口位置
        /// </summary>
        /// <param name="touchX">目标触控点X坐标</param>
        /// <param name="touchY">目标触控点Y坐标</param>
        /// <returns>相应的位置坐标信息</returns>
        private Point TranslateTouchXYToClient(float touchX, float touchY)
        {
            // Example: a touch at (123456, 7890) becomes screen point (1234, 78) before
            // PointToClient.
            var screenpoint = new Point((int)(touchX / 100), (int)(touchY / 100));//将以百分之一像素为单位的触控坐标转换为像素坐标
            Point p;

            //按照调用层外壳窗口触发事件情况执行相应的转换操作
            if (_TouchControl.InvokeRequired)
            {
                //跨线程执行转换
                p = (Point)_TouchControl.Invoke(new Func<Point>(() => _TouchControl.PointToClient(screenpoint)));
            }
            else
            {
                //此线程直接执行转换
                p = _TouchControl.PointToClient(screenpoint);
            }
            return p;
        }
        /// <summary>
        /// 根据X和Y坐标触发机制计算触控缩放方向的方法（运动距离判断法）
        /// </summary>
        /// <param name="xTrans">在X方向上的移动量</param>        
        /// <param name="yTrans">在Y方向上的移动量</param>
        /// <returns>相应的触控缩放方向</returns>
        private ScaleDirection CalculateDirctByXY(float xTrans, float yTrans)
        {
            // Compares absolute movement: (-6, 4) gives Horizontal and (2, -2) gives Both.
            if (Math.Abs(xTrans) > Math.Abs(yTrans)) return ScaleDirection.Horizontal;
            else if (Math.Abs(xTrans) == Math.Abs(yTrans)) return ScaleDirection.Both;
            else return ScaleDirection.Veritcal;
        }

        /// <summary>
        /// 根据X和Y坐标触控点坐标和的变化情况计算触控缩放方向的方法（触控点总体位置变化判断法），需要首先开启计算当前触控点的坐标之和
        /// </summary>
        /// <returns>相应的触控缩放方向</returns>
        private ScaleDirection CalculateDirctByXYSum()
        {
            // Measures how far the point sums moved on each axis since the previous call, then
            // stores the current sums as the new baseline, so each call sees only the change since
            // the last one.
            var xMove = Math.Abs(_CurrentTouchPointSum.Item1 - _LastScaleTouchPointSum.Item1);
            var yMove = Math.Abs(_CurrentTouchPointSum.Item2 - _LastScaleTouchPointSum.Item2);

            _LastScaleTouchPointSum.Item1 = _CurrentTouchPointSum.Item1;
            _LastScaleTouchPointSum.Item2 = _CurrentTouchPointSum.Item2;

            if (xMove > yMove) return ScaleDirection.Horizontal;
            else if (xMove < yMove) return ScaleDirection.Veritcal;
            return ScaleDirection.Both;
        }

        /// <summary>
        /// 根据X和Y坐标触发机制计算触控缩放方向的方法（移动速度比较法）
        /// </summary>
        /// <param name="xV">在X方向上的移动速度</param>        
        /// <param name="yV">在Y方向上的移动速度</param>
        /// <returns>相应的触控缩放方向</returns>
        private ScaleDirection CalculateDirctByVerlocity(float xV, float yV)
        {
            if (Math.Abs(xV) > Math.Abs(yV)) return ScaleDirection.Horizontal;
            else if (Math.Abs(xV) < Math.Abs(yV)) return ScaleDirection.Veritcal;
            else return ScaleDirection.Both;
        }

        #endregion


    }

}
