/*
 * Runs an ink window maximized on the extended screen, with draggable pen tool panels and page
 * navigation forwarded to the PPT control server. On load it moves to the extended screen and
 * publishes its Ink control in Constant.exInk. It also registers a two-finger check with
 * MultiTouchHelper and starts a position watcher that pulls the window back when it leaves that
 * screen. The clear-screen and pen-type panels are wrapped in TimeCloseElement, which hides a
 * panel 1.8 s after it becomes visible or the mouse leaves it; pressing on the ink hides both at
 * once. Keys and every third wheel event become up, down or stop actions for
 * SendMsgToPPTControlServer.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Mvvm.Common.WindowExtensions;
using SolreVia.Common;
using SolreVia.Common.DoubleScreen;
using SolreVia.Common.MultiTouch;
using SolreVia.Enum;
using SolreVia.Server;
using SolreVia.ViewModel.DoubleScreen;

namespace SolreVia.Views.DoubleScreen
{
    /// <summary>
    /// ExScreenInkView.xaml 的交互逻辑
    /// </summary>
    public partial class ExScreenInkView : Window
    {
        /// <summary>
        /// Holds the auto-hide wrappers for SpClearScreen and SpPenType; they are collapsed
        /// together on an ink press and disposed on close.
        /// </summary>
        private readonly IList<TimeCloseElement> _closeElements;

        public ExScreenInkView()
        {
            InitializeComponent();
            // 做限制
            this.SetTopMost(option => { option.CheckTopInterval = TimeSpan.FromMilliseconds(2000); });
            // The position is set in code by MoveWindowToExtensionScreen on load, not by WPF at
            // startup.
            WindowStartupLocation = WindowStartupLocation.Manual;
            Loaded += WindowLoaded;
            Closed += WindowClosed;

            _closeElements = new List<TimeCloseElement>();
            _closeElements.Add(new TimeCloseElement(SpClearScreen));
            _closeElements.Add(new TimeCloseElement(SpPenType));
            Ink.PreviewMouseDown += InkOnMouseDown;
            this.SizeChanged += ExScreenInkView_SizeChanged;
            // The key and wheel hooks are attached here in the constructor, so they are active
            // before the window is loaded.
            StartDragShotKey();
        }

        private bool _isCheckingLocation;

        private async void OnLocationChanged(object sender, EventArgs e)
        {
            // Only one location check runs per 500 ms wait; events arriving during the wait are
            // ignored.
            if (_isCheckingLocation)
                return;
            _isCheckingLocation = true;

            await Task.Delay(500);
            try
            {
                var rect = new NativeMethods.Rect();
                NativeMethods.GetWindowRect(new System.Windows.Interop.WindowInteropHelper(this).Handle, ref rect);

                var screen = DoubleScreenHelper.GetExtendScreen();
                // 对比窗口的坐标和教师端屏幕对应的大屏幕的坐标区别，移动到对应的屏幕做展示
                if (rect.Left < screen.XPosition - 50 || rect.Left > screen.XPosition + screen.ScreenWidth - 50)
                {
                    if (WindowState == WindowState.Maximized)
                        WindowState = WindowState.Normal;
                    MoveWindowToExtensionScreen();
                }
            }
            catch (Exception exception)
            {
                LogHelper.Error(exception);
            }
            finally
            {
                _isCheckingLocation = false;
            }
        }

        private void ExScreenInkView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The canvas and ink surface track the window's actual size so they cover the whole
            // window.
            Cvs.Height = this.ActualHeight;
            Cvs.Width = this.ActualWidth;


            Ink.Height = this.ActualHeight;
            Ink.Width = this.ActualWidth;

            // The three panels sit 120 pixels above the bottom, the same 120-pixel margin that
            // sp_MouseMove keeps below a dragged panel.
            SpClearScreen.SetValue(Canvas.TopProperty, Ink.Height - 120);
            SpPenType.SetValue(Canvas.TopProperty, Ink.Height - 120);
            sp_device.SetValue(Canvas.TopProperty, Ink.Height - 120);
        }

        private void InkOnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // PreviewMouseDown tunnels, so a press anywhere on the ink collapses both panels even
            // if a child element handles the press.
            foreach (var col in _closeElements)
            {
                col.Collapsed();
            }
        }

        private void WindowClosed(object sender, EventArgs e)
        {
            foreach (var col in _closeElements)
            {
                col.Dispose();
            }

            // Clears the shared Ink reference set in WindowLoaded so it does not outlive this
            // window.
            Constant.exInk = null;
            // Removes the registration made by AddTwoFingerCheck in WindowLoaded.
            SolreVia.Common.MultiTouch.MultiTouchHelper.GetInstance().Remove(this);
        }

        /// <summary>
        /// oldPoint is the last mouse position in window coordinates and isMove is true between a
        /// panel's mouse down and left button up.
        /// </summary>
        private Point oldPoint;
        private bool isMove;
        private UIElement _dummyDragSource = new UIElement();

        private SendMsgToPPTControlServer _mSendMsgToPPTControlServer = new SendMsgToPPTControlServer();
        /// <summary>
        /// Counts wheel events toward the next page action; reset to 0 after each action.
        /// </summary>
        private int mouseWheelTime;

        /// <summary>
        /// 鼠标移动事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void sp_MouseMove(object sender, MouseEventArgs e)
        {
            // The dragged element moves by the mouse delta since the previous event, and the
            // clear-screen and pen panels follow so they stay anchored to it.
            if (isMove)
            {
                var ele = sender as FrameworkElement;
                double x = e.GetPosition(null).X - oldPoint.X + (double) ele.GetValue(Canvas.LeftProperty);
                double y = e.GetPosition(null).Y - oldPoint.Y + (double) ele.GetValue(Canvas.TopProperty);
                // Horizontal movement is accepted only while x stays positive and the device panel
                // still fits inside the canvas width.
                if (x > 0 && Cvs.ActualWidth >= x + sp_device.ActualWidth)
                {
                    ele.SetValue(Canvas.LeftProperty, x);
                    // The clear-screen panel is offset left by its border width less 5 pixels.
                    SpClearScreen.SetValue(Canvas.LeftProperty, x - br_ClearScreen.Width + 5);
                    SpPenType.SetValue(Canvas.LeftProperty, x);
                }

                // Vertical movement keeps the same 120-pixel bottom margin used in the size
                // handler.
                if (y > 0 && Cvs.ActualHeight >= y + 120)
                {
                    ele.SetValue(Canvas.TopProperty, y);
                    SpClearScreen.SetValue(Canvas.TopProperty, y - br_ClearScreen.Height - br_triangle.Height);
                    var penActualH = br_penControl.ActualHeight;
                    if (penActualH == 0)
                    {
                        // Before the pen control is laid out its ActualHeight is 0, so 68 stands
                        // in for it; with y = 500 and a 12-pixel polygon, the pen panel's top
                        // becomes 420.
                        penActualH = 68;
                    }

                    SpPenType.SetValue(Canvas.TopProperty, y - penActualH - PolygonUpPen.Height);
                }

                // The reference point is refreshed even when both axes were rejected, so movement
                // beyond the canvas bounds is dropped rather than saved up.
                oldPoint = e.GetPosition(null);
            }
        }

        private void sp_MouseDown(object sender, MouseButtonEventArgs e)
        {
            isMove = true;
            oldPoint = e.GetPosition(null);
        }

        private void sp_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            isMove = false;
        }

        private void MoveWindowToExtensionScreen()
        {
            var extendScreen = DoubleScreenHelper.GetExtendScreen();
            // Shrinks the window to 2x2 pixels inside the extended screen's corner so the
            // following maximize fills that monitor.
            NativeMethods.MoveWindow(new System.Windows.Interop.WindowInteropHelper(this).Handle,
                extendScreen.XPosition + 10, extendScreen.YPosition + 10, 2, 2, false);
            WindowState = WindowState.Maximized;
        }

        private void WindowLoaded(object sender, RoutedEventArgs e)
        {
            MoveWindowToExtensionScreen();
            Constant.exInk = this.Ink;
            var model = (DataContext as ExScreenInkViewModel);
            MultiTouchHelper.GetInstance().AddTwoFingerCheck(this, BrInk,
                () => model.PreviousStatus, () => model.Status,
                () =>
                {
                    // For this callback the status is set to Cursor and then to Pen, in that
                    // order.
                    model.SetStatus(CursorStatus.Cursor);
                    model.SetStatus(CursorStatus.Pen);
                }, () => { model.SetStatus(CursorStatus.Cursor); },
                status => { model.BubbleModel.Show(status); }, () => { return true; }, () => Ink, Ink);

            ExScreenMessageTransfer.GetInstance().SendNotSupportMoveWindow(this, true);
            LocationChanged += OnLocationChanged;
        }

        private void StartDragShotKey()
        {
            this.PreviewKeyDown += WindowPreviewKeyDown;
            this.PreviewMouseWheel += WindowPreviewMouseWheel;
        }

        private void WindowPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Counts every wheel event, whatever its direction; the third one sends a page action
            // chosen by that event's delta and resets the count, so two down events followed by
            // one up event send up.
            mouseWheelTime++;
            if (mouseWheelTime > 2)
            {
                if (e.Delta > 0)
                {
                    SetMessengeToControlPPT(PPTControlAction.up);
                }
                else
                {
                    SetMessengeToControlPPT(PPTControlAction.down);
                }

                mouseWheelTime = 0;
            }
        }

        private void WindowPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // PageDown, Right, Down, Space and Enter send down; PageUp, Left and Up send up;
            // Escape sends stop.
            if (e.Key == Key.Next || e.Key == Key.Right || e.Key == Key.Down || e.Key == Key.Space ||
                e.Key == Key.Return)
            {
                LogHelper.Info("按了下一页");
                SetMessengeToControlPPT(PPTControlAction.down);
            }
            else if (e.Key == Key.Prior || e.Key == Key.Left || e.Key == Key.Up)
            {
                LogHelper.Info("按了上一页");
                SetMessengeToControlPPT(PPTControlAction.up);
            }
            else if (e.Key == Key.Delete || e.Key == Key.Back)
            {
            }
            else if (e.Key == Key.Escape)
            {
                SetMessengeToControlPPT(PPTControlAction.stop);
            }
            else if (e.KeyStates == Keyboard.GetKeyStates(Key.F4) && Keyboard.Modifiers == ModifierKeys.Alt)
            {
                //屏蔽alt+F4快捷键
                e.Handled = true;
            }
        }

        private void SetMessengeToControlPPT(PPTControlAction action)
        {
            // Each action is logged before it is forwarded to SendMsgToPPTControlServer.
            LogHelper.Info("PPT全屏控制面板触发事件："+action.ToString());
            //通知ppt全屏的操控窗口发生了操作
            _mSendMsgToPPTControlServer.SendMsgToPPTControl(action);
        }
    }

    /// <summary>
    /// Hides an element 1.8 s after it becomes visible or the mouse leaves it, and cancels the
    /// pending hide while the mouse is over it or once it is no longer visible.
    /// </summary>
    public class TimeCloseElement : IDisposable
    {
        private readonly FrameworkElement _element;
        private System.Threading.Timer _timer;
        private object _lockObj = new object();

        public TimeCloseElement(FrameworkElement element)
        {
            _element = element;
            _element.IsVisibleChanged += ElementOnIsVisibleChanged;
            _element.MouseEnter += ElementOnMouseEnter;
            _element.MouseLeave += ElementOnMouseLeave;
        }

        private void StartTimer()
        {
            lock (_lockObj)
            {
                // The timer is created on first use and without a due time, so nothing fires until
                // Change is called.
                if (_timer == null)
                    _timer = new Timer(Callback);
                // A one-shot 1800 ms due time with no period; each call restarts the countdown.
                _timer.Change(1800, -1);
            }
        }

        public void Collapsed()
        {
            _element.Visibility = Visibility.Collapsed;
        }

        private void Callback(object state)
        {
            try
            {
                // The timer calls back on a thread-pool thread, so Collapsed is invoked through
                // the element's Dispatcher.
                this._element.Dispatcher.Invoke(Collapsed);
            }
            catch (Exception ex)
            {
            }
        }

        private void StopTimer()
        {
            lock (_lockObj)
            {
                // Setting both times to -1 disables the timer without disposing it, so StartTimer
                // can reuse it.
                _timer.Change(-1, -1);
            }
        }

        private void ElementOnMouseLeave(object sender, MouseEventArgs e)
        {
            StartTimer();
        }

        private void ElementOnMouseEnter(object sender, MouseEventArgs e)
        {
            StopTimer();
        }

        private void ElementOnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (_element.IsVisible)
                StartTimer();
            else
                StopTimer();
        }

        public void Dispose()
        {
            // After Dispose the field is null, so a later StartTimer would create a new timer.
            _timer?.Dispose();
            _timer = null;
        }
    }
}
