/*
 * Hosts the extended-screen playback window, keeping it maximized on the main screen and tying its
 * display mode to the view model. On load it maximizes itself on the main screen and registers
 * DoubleControl's transfer and this window with MultiScreenControlHelper. It also starts watching
 * its own position and adds an application-wide handler that absorbs SharpDX exceptions; OnClosed
 * undoes the registrations and that handler. Each ShowMode change on the view model's control
 * model is applied on the UI thread, setting Topmost and forwarding the mode to DoubleControl and
 * MultiScreenControlHelper.
 */
using SolreVia.Common;
using SolreVia.Common.DoubleScreen;
using SolreVia.Converter;
using SolreVia.Model;
using SolreVia.ViewModel.DoubleScreen;
using System;
using System.Threading.Tasks;
using System.Windows;

namespace SolreVia.Views.DoubleScreen
{
    /// <summary>
    /// DoubleScreenExView.xaml 的交互逻辑
    /// </summary>
    public partial class DoubleScreenExView : IDoubleScreenPlay
    {
        public DoubleScreenExView()
        {
            InitializeComponent();
            Loaded += OnLoaded;
            Closed += OnClosed;
            // 解决点到副屏窗口时ppt最小化
            Activated += OnActivated;
            Deactivated += OnDeactivated;
        }

        private async void OnDeactivated(object sender, EventArgs e)
        {
        }

        private async void OnActivated(object sender, EventArgs e)
        {
            // Awaiting the 50 ms delay on the UI context lets this activation event finish
            // dispatching before ActiveStartupChangePoint runs.
            await Task.Delay(50);
            await DoubleControl.ActiveStartupChangePoint();
        }

        private void OnClosed(object sender, EventArgs e)
        {
            DoubleControl.UnRegisterTransfer();
            MultiScreenControlHelper.UnRegisterMultiScreenControl(this);
            // After unregistering, null is passed in place of a show mode.
            MultiScreenControlHelper.ChangeMultiScreenMode(null);
            // Detaches the handler added in OnLoaded, because Application.Current outlives the
            // window and would otherwise keep referencing it.
            Application.Current.DispatcherUnhandledException -= CurrentOnDispatcherUnhandledException;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            SetWindowMainScreen();
            DoubleControl.RegisterTransfer();
            MultiScreenControlHelper.RegisterMultiScreenControl(this);
            ExScreenMessageTransfer.GetInstance().SendNotSupportMoveWindow(this, true);
            LocationChanged += OnLocationChanged;
            Application.Current.DispatcherUnhandledException += CurrentOnDispatcherUnhandledException;
            if (DataContext is DoubleScreenExViewModel model)
            {
                // 显示模式由控制模型切换（显示、双击铺满、停止），视图随之切换
                model.ExControlModel.PropertyChanged += (s, args) =>
                {
                    // PropertyChanged can come from any thread, so Invoke moves ChangeShowMode
                    // onto this window's thread before Topmost is set.
                    if (args.PropertyName == nameof(DoubleScreenExControlModel.ShowMode))
                        Dispatcher.Invoke(() => ChangeShowMode(model.ExControlModel.ShowMode));
                };
            }
        }

        private void CurrentOnDispatcherUnhandledException(object sender,
            System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // Only SharpDX exceptions are logged and marked handled; every other exception passes
            // through unhandled.
            if (e.Exception is SharpDX.SharpDXException)
            {
                LogHelper.Error(e.Exception);
                e.Handled = true;
            }
        }

        private bool _isCheckingLocation;

        private async void OnLocationChanged(object sender, EventArgs e)
        {
            // While a check is pending, further LocationChanged events return at once, so a drag
            // triggers at most one check per 500 ms wait.
            if (_isCheckingLocation)
                return;
            _isCheckingLocation = true;

            await Task.Delay(500);
            try
            {
                var rect = new NativeMethods.Rect();
                NativeMethods.GetWindowRect(new System.Windows.Interop.WindowInteropHelper(this).Handle, ref rect);

                // Example: an extended screen at XPosition 1920 with width 1920 accepts a left
                // edge from 1870 to 3790; a left edge at 100 fails the test and
                // SetWindowMainScreen runs.
                var screen = DoubleScreenHelper.GetExtendScreen();
                // 对比窗口的坐标和教师端屏幕对应的大屏幕的坐标区别，移动到对应的屏幕做展示
                if (rect.Left < screen.XPosition - 50 || rect.Left > screen.XPosition + screen.ScreenWidth - 50)
                {
                    // The window is restored first so SetWindowMainScreen can move it as a normal
                    // window and then maximize it again.
                    if (WindowState == WindowState.Maximized)
                        WindowState = WindowState.Normal;
                    SetWindowMainScreen();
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

        private void SetWindowMainScreen()
        {
            var mainScreen = DoubleScreenHelper.GetMainScreen();

            // The window is shrunk to 2x2 pixels, 10 pixels inside the main screen's corner, so
            // the following maximize fills the monitor that now contains it.
            NativeMethods.MoveWindow(new System.Windows.Interop.WindowInteropHelper(this).Handle,
                mainScreen.XPosition + 10, mainScreen.YPosition + 10, 2, 2, false);
            WindowState = WindowState.Maximized;
        }

        /// <summary>
        /// 改变显示状态
        /// </summary>
        /// <param name="showMode"></param>
        public void ChangeShowMode(ExScreenShowMode showMode)
        {
            // Min and Hide make the window topmost, Fill clears Topmost, and None leaves it
            // unchanged; the mode is forwarded in every case.
            switch (showMode)
            {
                case ExScreenShowMode.Min:
                case ExScreenShowMode.Hide:
                    Topmost = true;
                    break;
                case ExScreenShowMode.Fill:
                    Topmost = false;
                    break;
                case ExScreenShowMode.None:
                    break;
            }

            DoubleControl.ChangeShowMode(showMode);

            MultiScreenControlHelper.ChangeMultiScreenMode(showMode);
        }

        public void ChangePptControlVisible()
        {
            DoubleControl.ChangePptControlVisible();
        }
    }
}
