/*
 * A WPF control shows the extended screen in three modes: Min, Fill and Hide. ChangeShowMode sends
 * stop messages for features the new mode loses and hides the duplication overlay. It then lays
 * the overlay out through Play, runs a storyboard transition, and finally sends start messages
 * carrying screen-coordinate areas. Outgoing and incoming messages go through the transfer that
 * RegisterTransfer sets; incoming DragStart and DragEnd toggle IsDraging. _showMode and
 * _isChangePoint record the current mode and whether a change-point session is running. Files
 * dropped on the Min area are opened, and double-clicking the Min view asks the model to switch to
 * Fill.
 */
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using DoubleScreenTransferModel;
using HelixToolkit.Wpf.SharpDX;
using System;
using System.Linq;
using System.Windows.Interop;
using SolreVia.Common;
using SolreVia.Common.DoubleScreen;
using SolreVia.Converter;
using SolreVia.Model;
using SolreVia.ViewModel.DoubleScreen;

namespace SolreVia.Views.DoubleScreen
{
    /// <summary>
    /// DoubleScreenExControl.xaml 的交互逻辑
    /// </summary>
    public partial class DoubleScreenExControl : UserControl,IDoubleScreenPlay
    {
        #region 字段

        /// <summary>
        /// Backing property for IsDraging; it is written only from received DragStart and DragEnd
        /// messages.
        /// </summary>
        public static readonly DependencyProperty IsDragingProperty = DependencyProperty.Register(
            "IsDraging", typeof(bool), typeof(DoubleScreenExControl), new PropertyMetadata(default(bool)));

        private DoubleScreenExControlModel _model;
        /// <summary>
        /// Defaults to true, so Play returns false in Min mode until the hint is switched off;
        /// every change re-runs CheckPlay.
        /// </summary>
        public static readonly DependencyProperty IsShowDragFileHintProperty =
            DependencyProperty.Register("IsShowDragFileHint", typeof(bool), typeof(DoubleScreenExControl),
                new PropertyMetadata(true, IsShowDragFileHintPropertyChangedCallback));
        /// <summary>
        /// 扩屏幕控件宽度共享变量
        /// </summary>
        public static double ControlWidth { get; set; }

        /// <summary>
        /// 扩屏幕控件高度共享变量
        /// </summary>
        public static double ControlHeight { get; set; }
        /// <summary>
        /// Null until the first ChangeShowMode; ShowAnimation treats null as having no source mode
        /// and simply makes the target grid visible.
        /// </summary>
        private ExScreenShowMode? _showMode;
        /// <summary>
        /// True from StartupChangePoint until StopChangePoint; DeactiveStopChangePoint checks it so
        /// that it skips a stop when nothing was started.
        /// </summary>
        private bool _isChangePoint;
        /// <summary>
        /// Captured in OnLoaded and sent as WindowHwnd in startup messages; it stays zero before
        /// the control loads.
        /// </summary>
        private IntPtr _hwnd = IntPtr.Zero;

        /// <summary>
        /// Assigned by RegisterTransfer; every send and receive in this control goes through it.
        /// </summary>
        private IMessageTransfer _transfer;
        #endregion

        #region 构造函数
        /// <summary>
        /// 构造函数
        /// </summary>
        public DoubleScreenExControl()
        {
            InitializeComponent();
            Loaded += OnLoaded;
            GrdDragAreaMin.SizeChanged += GrdDragAreaMinOnSizeChanged;
            GrdDragAreaMin.IsVisibleChanged += GrdDragAreaMinOnIsVisibleChanged;
            // Drop and double-click handlers are attached once here, so they work in every mode;
            // each handler checks its own conditions.
            StartDragOpenFile();
            StartDoubleClickToMax();
        }
        #endregion
        #region 事件
        /// <summary>
        /// Only the transition to visible does anything: the handler waits 500 ms, measures the Min
        /// drag area in screen coordinates and sends DragAreaChanged.
        /// </summary>
        private async void GrdDragAreaMinOnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((sender as FrameworkElement)?.IsVisible != true)
            {
                return;
            }

            await Task.Delay(500);
            // The sender is read again after the await to get the element whose area is measured.
            var fe = sender as FrameworkElement;
            SendTransferMessage(new MessageInfo()
            {
                Type = MessageType.DragAreaChanged,
                DragArea = DoubleScreenHelper.GetControlAreaToScreen(fe)
            });
        }

        /// <summary>
        /// Each known pair of modes maps to a storyboard, so Fill to Min runs SbFillToMin. Hide to
        /// Fill returns without an animation and without touching any grid. Every other pair,
        /// including a null source or the same mode twice, falls through and makes the target grid
        /// visible directly.
        /// </summary>
        private async Task ShowAnimation(ExScreenShowMode? fromMode, ExScreenShowMode toMode)
        {
            if (fromMode == ExScreenShowMode.Fill)
            {
                if (toMode == ExScreenShowMode.Min)
                {
                    await StartAnimation("SbFillToMin");
                    return;
                }

                if (toMode == ExScreenShowMode.Hide)
                {
                    await StartAnimation("SbFillToHide");
                    return;
                }
            }

            if (fromMode == ExScreenShowMode.Hide)
            {
                if (toMode == ExScreenShowMode.Min)
                {
                    await StartAnimation("SbHideToMin");
                    return;
                }

                if (toMode == ExScreenShowMode.Fill)
                {
                    return;
                }
            }

            if (fromMode == ExScreenShowMode.Min)
            {
                if (toMode == ExScreenShowMode.Fill)
                {
                    await StartAnimation("SbMinToFill");
                    return;
                }

                if (toMode == ExScreenShowMode.Hide)
                {
                    await StartAnimation("SbMinToHide");
                    return;
                }
            }

            var grd = GetGrd(toMode);
            if (grd != null)
            {
                grd.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Turns the storyboard's Completed event into an awaitable task. The handler removes
        /// itself before completing, so repeated runs of the same storyboard do not pile up
        /// handlers.
        /// </summary>
        private Task StartAnimation(string storyboardName)
        {
            var sb = Resources[storyboardName] as Storyboard;
            var tcs = new TaskCompletionSource<object>();
            EventHandler handler = null;
            handler = (sender, args) =>
            {
                sb.Completed -= handler;
                tcs.TrySetResult(null);
            };
            sb.Completed += handler;
            sb.Begin();
            return tcs.Task;
        }

        private void GrdDragAreaMinOnSizeChanged(object sender, SizeChangedEventArgs e)
        {

        }
        private async void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The hosting window's handle is available only once the control is loaded, which is
            // why it is read here rather than in the constructor.
            _hwnd = new WindowInteropHelper(Window.GetWindow(this)).Handle;
            var dpi = DoubleScreenHelper.GetPrimaryTaskBarHeight();
            var oldMargin = GrdMin.Margin;
            // Adds the primary taskbar height to the bottom margin of GrdMin; for example, a
            // bottom margin of 10 and a value of 40 give 50. Play later reuses this margin to
            // anchor the overlay.
            GrdMin.Margin = new Thickness(oldMargin.Left, oldMargin.Top, oldMargin.Right, oldMargin.Bottom + dpi);

            _model = DataContext as DoubleScreenExControlModel;
            // Publishes the loaded size through the static properties, so every instance
            // overwrites the same values.
            ControlWidth = ActualWidth;
            ControlHeight = ActualHeight;
            await UpdatePopupLocation();
        }
        #endregion
        #region Public方法

        /// <summary>
        /// Stops happen first: Min and Hide stop the change point, and Hide and Fill stop dragging.
        /// The overlay is hidden, laid out and animated, then shown again 100 ms later if Play
        /// succeeded. Fill then starts the change point and Min starts dragging, so Startup
        /// measures areas after the transition has run.
        /// </summary>
        public async void ChangeShowMode(ExScreenShowMode showMode)
        {
            var oldModel = _showMode;
            _showMode = showMode;
            if (showMode == ExScreenShowMode.Min || showMode == ExScreenShowMode.Hide)
            {
                await StopChangePoint();
            }

            if (showMode == ExScreenShowMode.Hide || showMode == ExScreenShowMode.Fill)
            {
                await StopDrag();
            }
            Stop();
            var isPlay = await Play(showMode);
            IsRendering = isPlay;

            await ShowAnimation(oldModel, showMode);
            if (isPlay)
            {
                await Task.Delay(100);
                GrdDuplication.Visibility = Visibility.Visible;
            }

            if (showMode == ExScreenShowMode.Fill)
            {
                await StartupChangePoint(showMode);
            }

            if (showMode == ExScreenShowMode.Min)
            {
                await StartupDrag(showMode);
            }
        }

        /// <summary>
        /// Sends the current PPT control area so the receiver can update that control's visibility.
        /// </summary>
        public async void ChangePptControlVisible()
        {
            var info = new MessageInfo()
            {
                PptControlArea = MultiScreenControlHelper.GetPptControlArea(),
                Type = MessageType.PptChangeControlVisible
            };
            await SendTransferMessage(info);
        }

        /// <summary>
        /// 恢复切换点位
        /// </summary>
        /// <returns></returns>
        public async Task ActiveStartupChangePoint()
        {
            // Does nothing before any mode has been set; only Fill sends ResumeChangePoint, and
            // Min and Hide are ignored.
            if (!_showMode.HasValue)
            {
                return;
            }

            if (_showMode.Value == ExScreenShowMode.Fill)
            {
                var info = new MessageInfo() ;
                info.Type = MessageType.ResumeChangePoint;
                await SendTransferMessage(info);
            }
        }

        /// <summary>
        /// 停止切换点位
        /// </summary>
        /// <returns></returns>
        public async Task DeactiveStopChangePoint()
        {
            // Sends StopChangePoint only while a change-point session is marked as running.
            if (!_isChangePoint)
            {
                return;
            }

            await StopChangePoint();
        }
        #endregion
        #region 私有方法

        /// <summary>
        /// Only Fill has a title element; every other mode yields null, and that null is passed to
        /// GetControlAreaToScreen for TitleArea.
        /// </summary>
        private FrameworkElement GetTitleElement(ExScreenShowMode showMode)
        {
            if (showMode == ExScreenShowMode.Fill)
            {
                return GrdTitleFill;
            }

            return null;
        }

        /// <summary>
        /// Only Min has a drag area; for other modes the DragArea sent is computed from null.
        /// </summary>
        private FrameworkElement GetDragAreaElement(ExScreenShowMode showMode)
        {
            if (showMode == ExScreenShowMode.Min)
            {
                return GrdDragAreaMin;
            }

            return null;
        }

        private FrameworkElement GetGrd(ExScreenShowMode showMode)
        {
            switch (showMode)
            {
                case ExScreenShowMode.Min:
                    return GrdMin;
                case ExScreenShowMode.Fill:
                    return GrdFillContainer;
                case ExScreenShowMode.Hide:
                    return GrdHide;
                default:
                    return null;
            }
        }

        /// <summary>
        /// In Min mode Play returns false while the drag-file hint is shown. Otherwise it polls up
        /// to 40 times at 100 ms, about 4 s, for GrdMinContainer to be wider than 10. It then sizes
        /// the overlay to that container, even if the wait ran out. The overlay is anchored
        /// bottom-right using GrdMin's right and bottom margins. Fill clears the size with NaN and
        /// stretches the overlay over the whole control. Hide returns false.
        /// </summary>
        private async ValueTask<bool> Play(ExScreenShowMode showMode)
        {
            if (showMode == ExScreenShowMode.Min)
            {
                if (IsShowDragFileHint)
                {
                    return false;
                }

                //最小化模式
                for (var i = 0; i < 40; i++)
                {
                    if (GrdMinContainer.ActualWidth > 10)
                    {
                        break;
                    }

                    await Task.Delay(100);
                }

                GrdDuplication.Width = GrdMinContainer.ActualWidth;
                GrdDuplication.Height = GrdMinContainer.ActualHeight;
                GrdDuplication.HorizontalAlignment = HorizontalAlignment.Right;
                GrdDuplication.VerticalAlignment = VerticalAlignment.Bottom;
                GrdDuplication.Margin = new Thickness(0, 0, GrdMin.Margin.Right, GrdMin.Margin.Bottom);
                return true;
            }
            if (showMode == ExScreenShowMode.Fill)
            {
               
                GrdDuplication.Width = double.NaN;
                GrdDuplication.Height = double.NaN;
                GrdDuplication.HorizontalAlignment = HorizontalAlignment.Stretch;
                GrdDuplication.VerticalAlignment = VerticalAlignment.Stretch;
                GrdDuplication.Margin = new Thickness(0);
                return true;
            }
          

            return false;
        }



        /// <summary>
        /// Hidden keeps the overlay's layout slot, unlike Collapsed, so its size and margin stay in
        /// place for the next Play.
        /// </summary>
        private void Stop()
        {
            GrdDuplication.Visibility = Visibility.Hidden;
        }

        private async Task StartupChangePoint(ExScreenShowMode showMode)
        {
            // The flag is set before the message is sent, so a DeactiveStopChangePoint arriving
            // during the send still issues a stop.
            _isChangePoint = true;
            await Startup(MessageType.StartChangePoint, showMode);
        }

        private async Task StopChangePoint()
        {
            _isChangePoint = false;
            var info = new MessageInfo()
            {
                Type = MessageType.StopChangePoint
            };
            await SendTransferMessage(info);
        }
        
        private async Task StartupDrag(ExScreenShowMode showMode)
        {
            await Startup(MessageType.StartDrag, showMode);
        }
        /// <summary>
        /// 启动拖拽或切换点位
        /// </summary>
        private async Task Startup(MessageType type, ExScreenShowMode showMode)
        {
            var grd = GetGrd(showMode);
            if (grd == null)
            {
                return;
            }

            try
            {
                var exScreenArea = DoubleScreenHelper.GetExScreenArea();
                if (exScreenArea == null)
                {
                    return;
                }

                await Task.Delay(500);
                var info = new MessageInfo()
                {
                    Type = type,
                    ShadowArea = DoubleScreenHelper.GetControlAreaToScreen(grd),
                    ExShowArea = exScreenArea.Value,
                    TitleArea = DoubleScreenHelper.GetControlAreaToScreen(GetTitleElement(showMode)),
                    IsFill = showMode == ExScreenShowMode.Fill,
                    MainScreenArea = DoubleScreenHelper.GetMainScreen()?.Bounds ?? default(System.Drawing.Rectangle),
                    ExScreenArea = DoubleScreenHelper.GetExtendScreen()?.Bounds ?? default(System.Drawing.Rectangle),
                    WindowHwnd = _hwnd.ToInt64(),
                    PptControlArea = MultiScreenControlHelper.GetPptControlArea(),
                    DragArea = DoubleScreenHelper.GetControlAreaToScreen(GetDragAreaElement(showMode)),
                    MainScreenDpi = DoubleScreenHelper.GetDpi(DoubleScreenHelper.GetMainScreen()),
                    ExScreenDpi = DoubleScreenHelper.GetDpi(DoubleScreenHelper.GetExtendScreen()),
                };
                await SendTransferMessage(info);
            }
            catch (Exception e)
            {
                LogHelper.Error(e);
            }


        }

        private async Task StopDrag()
        {
            var info = new MessageInfo()
            {
                Type = MessageType.StopDrag
            };
            await SendTransferMessage(info);
        }

        /// <summary>
        /// Returns the transfer's own send task; the transfer comes from RegisterTransfer.
        /// </summary>
        private Task SendTransferMessage(MessageInfo info)
        {
            return _transfer?.SendMessage(info);
        }
        /// <summary>
        /// Subscribes to the shared transfer instance; each call adds another handler, so it should
        /// be balanced by UnRegisterTransfer.
        /// </summary>
        public void RegisterTransfer()
        {
            _transfer = ExScreenMessageTransfer.GetInstance();
            _transfer.ReceiveMessage += TransferOnReceiveMessage;
        }
        /// <summary>
        /// Dispatcher.Invoke sets the dependency property on the control's own thread, whichever
        /// thread raised the event. Every other message type is ignored.
        /// </summary>
        private void TransferOnReceiveMessage(MessageInfo info)
        {

            switch (info.Type)
            {
                case MessageType.DragStart:
                    Dispatcher.Invoke(() =>
                    {
                        IsDraging = true;
                    });
                    break;
                case MessageType.DragEnd:
                    Dispatcher.Invoke(() =>
                    {
                        IsDraging = false;
                    });
                    break;
                default:
                    break;
            }
        }

        public void UnRegisterTransfer()
        {
            _transfer.ReceiveMessage -= TransferOnReceiveMessage;
        }

        public bool IsDraging
        {
            get => (bool) GetValue(IsDragingProperty);
            set => SetValue(IsDragingProperty, value);
        }
        /// <summary>
        /// Dependency property callbacks are static, so this one casts the object back to the
        /// control and defers to CheckPlay.
        /// </summary>
        private static async void IsShowDragFileHintPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is DoubleScreenExControl control))
            {
                return;
            }

            await control.CheckPlay();
        }

        /// <summary>
        /// After 100 ms, re-runs Play only when the current mode is Min, so turning the hint off
        /// can start rendering without a mode change.
        /// </summary>
        private async Task CheckPlay()
        {
            await Task.Delay(100);
            var showMode = _showMode.GetValueOrDefault();
            if (showMode == ExScreenShowMode.Min)
            {
                var play = await Play(showMode);
                IsRendering = play;
                if (play)
                {
                    GrdDuplication.Visibility = Visibility.Visible;
                }
            }
        }
        public bool IsShowDragFileHint
        {
            get => (bool) GetValue(IsShowDragFileHintProperty);
            set => SetValue(IsShowDragFileHintProperty, value);
        }

        /// <summary>
        /// Write-only; it forwards the flag to DuplicationModel and has no getter.
        /// </summary>
        public bool IsRendering
        {
            set => DuplicationModel.IsRendering = value;
        }
        private void StartDragOpenFile()
        {
            GrdMin.Drop += GrdMinOnDrop;
            GrdMin.DragOver += GrdMinOnDragOver;
        }

        /// <summary>
        /// Accepts the drag only when it carries a file list whose first path is non-empty, showing
        /// a Link effect; anything else is refused.
        /// </summary>
        private void GrdMinOnDragOver(object sender, System.Windows.DragEventArgs e)
        {
            var data = e.Data.GetData(DataFormats.FileDrop) as string[];
            bool enable = !string.IsNullOrEmpty(data?.FirstOrDefault());
            if (enable == false)
            {
                e.Effects = DragDropEffects.None;
            }
            else
            {
                e.Effects = DragDropEffects.Link;
            }
            e.Handled = true;
        }

        /// <summary>
        /// Only the first dropped file is opened; a null path or a failure inside the open call is
        /// caught and logged.
        /// </summary>
        private async void GrdMinOnDrop(object sender, System.Windows.DragEventArgs e)
        {
            try
            {
                var data = e.Data.GetData(DataFormats.FileDrop) as string[];
                var file = data?.FirstOrDefault();
                await ProcessHelper.OpenProgramAndMoveExScreenAndMax(file);
            }
            catch (Exception exception)
            {
                LogHelper.Error(exception);
            }
        }

        private void StartDoubleClickToMax()
        {
            Duplication.PreviewMouseLeftButtonDown += DuplicationOnPreviewMouseLeftButtonDown;
        }
        private int _lastDownTime;

        /// <summary>
        /// Detects a double click from Environment.TickCount, only in Min mode. Presses at 1000 and
        /// 1300 differ by 300, which is under 500, so the mode switches to Fill. The last press
        /// time is updated on every press.
        /// </summary>
        private void DuplicationOnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (_showMode != ExScreenShowMode.Min)
            {
                return;
            }

            var tick = Environment.TickCount;
            if (tick - _lastDownTime < 500)
            {
                // Goes through the view model rather than calling ChangeShowMode on the control
                // directly.
                _model.ChangeShowMode(ExScreenShowMode.Fill);
            }

            _lastDownTime = tick;
        }

        /// <summary>
        /// Walks up the visual tree from the popup's child until it finds the element whose
        /// ToString gives the PopupRoot type name. It then sizes that root to this control's actual
        /// size. If the root is not found yet, the walk is repeated every 10 ms.
        /// </summary>
        private async Task UpdatePopupLocation()
        {
            await Task.Delay(50);
            var isRun = true;
            while (isRun)
            {
                DependencyObject element = PopMain.Child;
                do
                {
                    element = VisualTreeHelper.GetParent(element);
                    if (element?.ToString() == "System.Windows.Controls.Primitives.PopupRoot")
                    {
                        (element as FrameworkElement).Height = ActualHeight;
                        (element as FrameworkElement).Width = ActualWidth;
                        isRun = false;
                        break;
                    }
                } while (element != null);


                await Task.Delay(10);
            }
        }

        #endregion
    }
}
