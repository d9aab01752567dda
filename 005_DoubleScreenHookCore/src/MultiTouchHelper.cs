/*
 * Turns raw multi-touch pointer frames into gestures and reports them through the MoveHook. Add
 * enqueues frames from any caller, and a long-running loop started in the constructor dequeues and
 * processes them one at a time. Each frame first updates per-finger state, then drives a
 * two-finger Up→Down→Move state machine that emits down, move and up messages. While that machine
 * has not just finished, holding exactly three fingers down stops touch injection. When every
 * tracked finger has lifted, a four- or five-finger tap is reported or a three-finger horizontal
 * swipe moves the window under the fingers, and the finger table is cleared for the next gesture.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;
using CommonServiceLocator;
using DoubleScreenHookCore.Hooks;
using DoubleScreenHookCore.Model;
using DoubleScreenTransferModel;
using WindowsInput;
using WindowsInput.Native;
using Log.Common;

namespace DoubleScreenHookCore
{
    public class MultiTouchHelper
    {
        /// <summary>
        /// Lets the caller hand frames off without locking; the polling loop is the consumer.
        /// </summary>
        private readonly ConcurrentQueue<PointerTouchInfo[]> _queue = new ConcurrentQueue<PointerTouchInfo[]>();
        /// <summary>
        /// Keyed by pointer id. Entries stay after their finger lifts until all are up and the
        /// table is cleared, so Count is the number of fingers used in the current gesture.
        /// </summary>
        private readonly Dictionary<int, TouchInfo> _dictPointer = new Dictionary<int, TouchInfo>(10);
        /// <summary>
        /// Current state of the two-finger gesture machine in CalcTwoFingerDown; it starts idle.
        /// </summary>
        private TouchType _twoFingerType = TouchType.Up;
        private readonly MoveHook _hook;
        private ConfigInfo _configInfo;
        /// <summary>
        /// 显示器个数（WinForms Screen；测试时替换）
        /// </summary>
        internal static Func<int> ScreenCount = () => Screen.AllScreens.Length;

        public MultiTouchHelper(MoveHook hook)
        {
            _hook = hook;
            _configInfo = ServiceLocator.Current.GetInstance<ConfigInfo>();
            // LongRunning gives the endless polling loop its own thread instead of holding a pool
            // thread.
            Task.Factory.StartNew(StartCheck,TaskCreationOptions.LongRunning);
        }
        /// <summary>
        /// A Down flag (re)creates the entry with the touch point as both down and last-move point.
        /// Up and Update only change entries already present, so a finger whose Down was never seen
        /// is ignored. Flags are tested in the order Down, Up, Update.
        /// </summary>
        private void CalcPointerId(PointerTouchInfo[] touchPointers)
        {
            foreach (var info in touchPointers)
            {
                var pointerInfo = info;
                if (pointerInfo.PointerInfo.PointerFlags.HasFlag(PointerFlags.Down))
                {
                    _dictPointer[pointerInfo.PointerInfo.PointerID] = new TouchInfo
                    {
                        TouchType = TouchType.Down,
                        DownPoint = pointerInfo.PointerInfo.PtPixelLocation,
                        LastMovePoint = pointerInfo.PointerInfo.PtPixelLocation,
                        DownTime = Environment.TickCount
                    };
                }
                else if (pointerInfo.PointerInfo.PointerFlags.HasFlag(PointerFlags.Up)) //报点停止记为抬起
                {
                    if (_dictPointer.TryGetValue(pointerInfo.PointerInfo.PointerID, out var value))
                    {
                        value.TouchType = TouchType.Up;
                        value.UpPoint = pointerInfo.PointerInfo.PtPixelLocation;
                        value.UpTime = Environment.TickCount;
                    }
                }
                else if (pointerInfo.PointerInfo.PointerFlags.HasFlag(PointerFlags.Update))
                {
                    if (_dictPointer.TryGetValue(pointerInfo.PointerInfo.PointerID, out var value))
                    {
                        value.TouchType = TouchType.Move;
                        value.LastMovePoint = pointerInfo.PointerInfo.PtPixelLocation;
                        value.LastMoveTime = Environment.TickCount;
                    }
                }
            }
        }

        /// <summary>
        /// Called only once all fingers have lifted, so this fires for a tap or gesture that used
        /// four or five fingers; any other count sends nothing.
        /// </summary>
        private void CalcFourFingerClick(int count)
        {
            if (count != 4 && count != 5)
                return;
            _hook?.SendMessage(new MessageInfo
            {
                Type = MessageType.FourFingleDown
            });
        }

        private void CheckThreeFingerDown()
        {
            // True only while exactly three fingers are tracked and none has lifted. A fourth
            // finger or any lift turns injection back on.
            var isStop = _dictPointer.Count == 3 && _dictPointer.All(m => m.Value.TouchType != TouchType.Up);
            _hook.IsStopTouchInject = isStop;
        }


        /// <summary>
        /// Runs at gesture end with exactly three fingers. Every finger must have travelled at
        /// least 100 px horizontally, but direction and start point come from whichever finger is
        /// enumerated last.
        /// </summary>
        private async void CalcThreeFinger()
        {
            if (!_hook.IsAllowThreeFinger)
                return;
            if (_dictPointer.Count != 3)
                return;
            var minX = int.MaxValue;
            var downX = 0;
            var downY = 0;
            var isRight = true;
            foreach (var info in _dictPointer)
            {
                var pointer = info.Value;
                // Negative means the finger moved right. For example, travels of -150, -120 and
                // -130 give minX 120 (enough) and isRight true.
                var l = pointer.DownPoint.X - pointer.UpPoint.X;
                isRight = l < 0;
                minX = Math.Min(Math.Abs(l), minX);
                downX = pointer.DownPoint.X;
                downY = pointer.DownPoint.Y;
            }
            if (minX < 100)
                return;
            // The move needs a second monitor to go to.
            if (ScreenCount() < 2)
                return;
            try
            {
                var isForeground = GetIsForeground(ref downX, ref downY);
                // The flag is cleared in finally even if the move throws, though only for the part
                // of MoveWindow before its first await.
                _hook.IsMovingExScreenWindowToMainScreen = true;
                await MoveWindow(downX, downY, isRight, isForeground);
            }
            catch (Exception ex)
            {
                ConsoleHelper.Info(ex.ToString());
            }
            finally
            {
                _hook.IsMovingExScreenWindowToMainScreen = false;
            }
        }

        /// <summary>
        /// Converts x,y in place through ChangePointHelper when point changing is on. Returns false
        /// only when the change info says IsFill and the converted point lies in ExScreenArea; the
        /// result picks the branch MoveWindow takes.
        /// </summary>
        private bool GetIsForeground(ref int x, ref int y)
        {
            if (!_hook.IsChangePoint)
                return true;
            //处理任意横屏或者竖屏变化
            ChangePointHelper.GetIsNeedChangeTouchPoint(_hook.ChangePointMessageInfo, ref x, ref y);
            if (_hook.ChangePointMessageInfo?.IsFill!=true)
                return true;
            return !(ChangePointHelper.PointInArea(x, y, _hook.ChangePointMessageInfo.ExScreenArea, 1));
        }

        /// <summary>
        /// Finds the top-level window under the point and captures an image of its area. It sends
        /// that image with the area to the hook, then moves the window with a Win+Shift+Left/Right
        /// keystroke.
        /// </summary>
        private async Task MoveWindow(int x,int y,bool isRight,bool isForeground)
        {
            var hWnd = NativeMethods.WindowFromPoint(new System.Drawing.Point(x, y));
            if (hWnd==IntPtr.Zero)
                return;
            IntPtr hWndParent;
            // Climbs parents until GetParent returns zero; hWndParent ends as the last non-zero
            // handle, the top-level window.
            do
            {
                hWndParent = hWnd;
                hWnd = NativeMethods.GetParent(hWnd);
            } while (hWnd != IntPtr.Zero);
            // Windows in the V2 list abort the move. Windows in the other list are replaced by the
            // next suitable window found under the same point.
            if (_hook.NotSupportMoveWindowsV2.Contains(hWndParent.ToInt64()))
                return;
            if (_hook.NotSupportMoveWindows.Contains(hWndParent.ToInt64()))
            {
                hWndParent=GetNextWindowFromPoint(x, y);
                if (hWndParent == IntPtr.Zero)
                    return;
            }
            Rect rect;
            rect = new Rect();
            var flag = NativeMethods.GetWindowRect(hWndParent, ref rect);
            if (!flag)
                return;
            var data = GetImageData(rect);
            _hook?.SendMessage(new MessageInfo
            {
                Type = MessageType.ThreeFingleUp,
                MoveWindowInfo = new MoveWindowInfo
                {
                    IsRight = isRight,
                    WindowImageData = data,
                    WindowArea = new System.Drawing.Rectangle(rect.Left,rect.Top,rect.Width,rect.Height),
                    FingerPoint = new System.Drawing.Point(x,y)
                }
            });
            // The message carries the window's image and area from before the move, since the
            // keystroke is only sent after this delay.
            await Task.Delay(500);
            // The keystroke acts on the foreground window, so the target is activated first if
            // needed.
            if (isForeground)
            {
                if (NativeMethods.GetForegroundWindow().ToInt64() != hWndParent.ToInt64())
                {
                    NativeMethods.SetForegroundWindow(hWndParent);
                    await Task.Delay(100);
                }
                var simulator = new InputSimulator();
                simulator.Keyboard.ModifiedKeyStroke(new[] { VirtualKeyCode.LWIN, VirtualKeyCode.SHIFT },
                    isRight ? VirtualKeyCode.RIGHT : VirtualKeyCode.LEFT);
                NativeMethods.ShowWindowAsync(hWndParent, 3);
            }
            else
            {
                NativeMethods.ShowWindowAsync(hWndParent, 1);
                NativeMethods.SetForegroundWindow(hWndParent);
                await Task.Delay(100);
                var simulator = new InputSimulator();
                simulator.Keyboard.ModifiedKeyStroke(new[] { VirtualKeyCode.LWIN, VirtualKeyCode.SHIFT },
                    isRight ? VirtualKeyCode.RIGHT : VirtualKeyCode.LEFT);
                await Task.Delay(50);
                NativeMethods.SetWindowPos(hWndParent, new IntPtr(1), 0, 0, 0, 0,
                    NativeMethods.SetWindowPosFlags.DoNotActivate | NativeMethods.SetWindowPosFlags.IgnoreMove |
                    NativeMethods.SetWindowPosFlags.IgnoreResize);
                await Task.Delay(50);
                NativeMethods.SetForegroundWindow(new IntPtr(_hook.ChangePointMessageInfo.WindowHwnd));
            }
        }

        /// <summary>
        /// EnumWindows visits top-level windows and stops when the callback returns false. The
        /// result is the first window passing every filter whose rectangle contains the point, or
        /// IntPtr.Zero if none does.
        /// </summary>
        private IntPtr GetNextWindowFromPoint(int x, int y)
        {
            var shellWindow = NativeMethods.GetShellWindow(); //获取桌面窗口句柄IntPtr
            var trueHwnd = IntPtr.Zero;  //当前窗口句柄
            NativeMethods.EnumWindows(delegate(IntPtr hWnd, IntPtr lParam)   //回调函数，对于每一个窗口执行以下判断
            {
                if (hWnd == shellWindow)  //如果获取到的句柄是桌面则继续，不反回结果。
                {
                    return true;
                }
                if (NativeMethods.HasSomeExtendedWindowsStyles(hWnd))
                {
                    return true;
                }
                //如果句柄IntPtr不是桌面，则分别获取当前窗口的显示状态bool、标题string、大小Rect
                //第一个是是否被cloaked(在Windows 8中会用到，正常的窗口都是false)
                NativeMethods.DwmGetWindowAttribute(hWnd, NativeMethods.DwmWindowAttribute.DWMWA_CLOAKED, out bool cloaked,
                    Marshal.SizeOf(typeof(bool)));
                if (cloaked)
                {
                    return true;
                }
                //第二个显示窗口是否最小化了(也就是说最小化也不会继续)
                if (NativeMethods.IsIconic(hWnd))
                {
                    return true;
                }
                //第三个值获取该窗口的标题
                var caption = NativeMethods.GetWindowText(hWnd);
                if (caption == null)
                {
                    return true;
                }
                //第四个获取窗口所属进程
                NativeMethods.GetWindowThreadProcessId(hWnd, out int pid);
                var p = Process.GetProcessById(pid);
                // Windows of the configured parent process are never chosen.
                if (p.Id == _configInfo.ParentProcessId)
                {
                    return true;
                }
                var rect = new Rect();
                NativeMethods.GetWindowRect(hWnd, ref rect);
                // Comparisons are strict, so a point exactly on a window edge does not select it.
                if (x > rect.Left && x < rect.Right && y > rect.Top && y < rect.Bottom)  //如果传入的截图区域的坐标包含在当前窗口Rect坐标里，则将该窗口句柄赋值给trueHwnd.
                {
                    trueHwnd = hWnd;
                    return false;
                }
                return true;
            }, 0);
            return trueHwnd;
        }

        /// <summary>
        /// Returns the captured area encoded as PNG bytes for the message.
        /// </summary>
        private byte[] GetImageData(Rect rect)
        {
            using (var bmp = GetImage(rect))
            {
                using (var ms = new MemoryStream())
                {
                    bmp.Save(ms, ImageFormat.Png);
                    return ms.ToArray();
                }
            }
        }

        /// <summary>
        /// Copies the pixels currently on screen in the rectangle from the desktop DC, so
        /// overlapping windows appear in the image too. The bitmap has the same width and height as
        /// the rectangle.
        /// </summary>
        private Bitmap GetImage(Rect rect)
        {
            //获取指定窗口的设备场景  
            var desktopDc = NativeMethods.GetWindowDC(NativeMethods.GetDesktopWindow());
            var width = rect.Width;
            var height = rect.Height;
            var bmp = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            using (var g = Graphics.FromImage(bmp))
            {
                //获取图像的设备场景
                var dc = g.GetHdc();
                //自dc（源地址）复制位图到g对应的设备场景（目标地址）
                NativeMethods.BitBlt(dc, 0, 0, width, height, desktopDc, rect.Left, rect.Top,
                    0x00CC0020);
                //释放由调用GetHdc方法产生的设备场景
                g.ReleaseHdc(dc);
                // Only the Graphics is disposed here; the caller owns and disposes the bitmap.
                return bmp;
            }
        }

        /// <summary>
        /// Returns true only on the frame that emits TowFingleUp. StartCheck uses that to skip
        /// three-finger and tap handling for that frame.
        /// </summary>
        private bool CalcTwoFingerDown()
        {
            switch (_twoFingerType)
            {
                case TouchType.Move:
                    // In Move, throttled move messages carry every finger still down. Once all
                    // fingers are up, the machine returns to Up and reports the end.
                    if (_dictPointer.Any(m => m.Value.TouchType != TouchType.Up))
                    {
                        if (GetCanMoveEvent())
                        {
                            _hook?.SendMessage(new MessageInfo
                            {
                                Type = MessageType.TowFingleMove,
                                TwoFingerPoints = _dictPointer.Where(m => m.Value.TouchType != TouchType.Up).Select(m=>GetValidPoint(m.Value.LastMovePoint)).ToArray()
                            });
                        }
                    }
                    else
                    {
                        _twoFingerType = TouchType.Up;
                        _hook?.SendMessage(new MessageInfo
                        {
                            Type = MessageType.TowFingleUp
                        });
                        return true;
                    }
                    break;
                case TouchType.Down:
                    // Down becomes Move only when both fingers moved more than 200 ms after
                    // touching. With downs at tick 10000 and moves at 10250 and 10300, the minimum
                    // is 250. A finger that never moved keeps LastMoveTime 0, so the difference is
                    // negative and the state stays Down.
                    if (GetIsValidTwoFingerDown())
                    {
                        if (_dictPointer.Min(m => m.Value.LastMoveTime - m.Value.DownTime) > 200)
                        {
                            _twoFingerType = TouchType.Move;
                            _hook?.SendMessage(new MessageInfo
                            {
                                Type = MessageType.TwoFingleDown,
                                TwoFingerPoints = _dictPointer.Select(m=>GetValidPoint(m.Value.LastMovePoint)).ToArray()
                            });
                        }
                    }
                    else
                        _twoFingerType = TouchType.Up;
                    break;
                // A valid two-finger pair moves the machine from idle to Down.
                case TouchType.Up:
                    if (GetIsValidTwoFingerDown())
                        _twoFingerType = TouchType.Down;
                    break;
            }

            return false;
        }

        private bool GetIsValidTwoFingerDown()
        {
            // Valid means exactly two tracked fingers, both still down, within 800 px on each axis
            // and touched within 1000 ms of each other. Fingers at (100,200) and (700,300)
            // qualify; (100,200) and (1000,200) do not.
            if (_dictPointer.Count!=2||_dictPointer.Any(m=>m.Value.TouchType==TouchType.Up))
                return false;
            var first = _dictPointer.First();
            var last = _dictPointer.Last();
            return Math.Abs(first.Value.LastMovePoint.X - last.Value.LastMovePoint.X) < 800 &&
                   Math.Abs(first.Value.LastMovePoint.Y - last.Value.LastMovePoint.Y) < 800 &&
                   Math.Abs(first.Value.DownTime - last.Value.DownTime) < 1000;
        }

        private System.Drawing.Point GetValidPoint(Point info)
        {
            var x = info.X;
            var y = info.Y;
            // With point changing on, the point is converted to the other coordinate space before
            // being sent.
            if (_hook.IsChangePoint)
            {
                ChangePointHelper.GetIsNeedChangeTouchPoint(_hook.ChangePointMessageInfo, ref x, ref y);
            }
            return new System.Drawing.Point(x, y);
        }
        private bool GetCanMoveEvent()
        {
            var time = Environment.TickCount;
            // Allows at most one move message per 50 ms. With the last send at 1000, a call at
            // 1030 returns false; one at 1060 returns true and stores 1060.
            if (Math.Abs(time - _lastMoveTime) > 50)
            {
                _lastMoveTime = time;
                return true;
            }
            return false;
        }

        private bool GetIsAllTouchUp()
        {
            // An empty table returns false, so end-of-gesture handling does not run with nothing
            // tracked.
            if (!_dictPointer.Any())
                return false;
            return _dictPointer.All(m => m.Value.TouchType.HasFlag(TouchType.Up));
        }

        private async Task StartCheck()
        {
            try
            {
                while (true)
                {
                    // Polls every millisecond when the queue is empty. Each frame is fully
                    // processed before the next is dequeued.
                    if (_queue.TryDequeue(out var points))
                    {
                        CalcPointerId(points);
                        var result = CalcTwoFingerDown();
                        //stop touch inject
                        if (!result)
                        {
                            CheckThreeFingerDown();
                        }
                        //allow threeFinger
                        if (GetIsAllTouchUp())
                        {
                            if (!result)
                            {
                                var count = _dictPointer.Count;
                                CalcFourFingerClick(count);
                                CalcThreeFinger();
                            }
                            // The table is cleared only once every finger is up, including when a
                            // two-finger gesture just ended, so the next Down starts a new
                            // gesture.
                            _dictPointer.Clear();
                        }
                    }
                    else
                        await Task.Delay(1);
                }
            }
            catch (Exception e)
            {
                ConsoleHelper.Info(e);
            }

            // After a logged exception the loop restarts by awaiting itself, keeping the queue and
            // the finger table.
            await StartCheck();
        }
        public void Add(PointerTouchInfo[] touchPointers)
        {
            _queue.Enqueue(touchPointers);
        }

        /// <summary>
        /// Tick count of the last accepted move message, used by GetCanMoveEvent.
        /// </summary>
        private int _lastMoveTime;
    }
}
