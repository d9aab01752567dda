/*
 * Tracks and switches the multi-monitor mode, with values such as Single, Copy, Extension and
 * ExtensionThumb. Init reads the current display layout to set ControlType. OpenCommand passes a
 * requested mode to Open, which runs the matching switch step against the old ControlType and then
 * stores the new one. ExtensionThumb is the extended layout plus a DoubleScreenExView and an
 * ExScreenInkView. Those two windows open together and close together through the first window's
 * Closed handler, and a display-settings change closes them.
 */
using Mvvm.Common;
using Mvvm.Common.Commands;
using Mvvm.Common.WindowExtensions;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using SolreVia.Common;
using SolreVia.Common.DoubleScreen;
using SolreVia.Enum;
using SolreVia.ViewModel.DoubleScreen;
using SolreVia.Views;
using SolreVia.Views.DoubleScreen;
using Application = System.Windows.Application;

namespace SolreVia.ViewModel.PanelModel
{
    public class MultiControlPanelModel : ViewModelBase
    {
        private DragWindowViewModel _dragModel;

        private MultiControlType _controlType;

        private bool _isSupport;

        private bool _isInit = false;

        /// <summary>
        /// 是否支持控制
        /// </summary>
        public bool IsSupport
        {
            get { return _isSupport; }
            set { SetProperty(ref _isSupport, value); }
        }

        /// <summary>
        /// 当前的多屏控制模式
        /// </summary>
        public MultiControlType ControlType
        {
            get { return _controlType; }
            set { SetProperty(ref _controlType, value); }
        }

        public ICommand OpenCommand { get; set; }


        protected override void Initialize()
        {
            base.Initialize();
            Microsoft.Win32.SystemEvents.DisplaySettingsChanged += SystemEventsOnDisplaySettingsChanged;
            OpenCommand = new DelegateCommand<MultiControlType>(Open);
        }

        private void SystemEventsOnDisplaySettingsChanged(object sender, EventArgs e)
        {
            if (_view == null)
            {
                return;
            }

            try
            {
                // The close goes through the window's Dispatcher so it runs on the thread that
                // owns the window, whichever thread raised the event; the Closed handler then
                // closes the ink window too.
                _view.Dispatcher.Invoke(() => { _view.Close(); });
            }
            catch (Exception exception)
            {
                LogHelper.Error(exception);
            }
        }


        /// <summary>
        /// 设置多屏控制模式
        /// </summary>
        /// <param name="controlType"></param>
        private void Open(MultiControlType controlType)
        {
            if (ControlType == controlType)
            {
                return;
            }

            // Each step below compares against ControlType, which still holds the previous mode
            // until the assignment after the switch.
            switch (controlType)
            {
                case MultiControlType.Copy:
                    SetCopyModel();
                    break;
                case MultiControlType.Extension:
                    SetExtensionModel();
                    break;
                case MultiControlType.ExtensionThumb:
                    SetExtensionThumbModel();
                    break;
            }
            ControlType = controlType;
        }

        /// <summary>
        /// 切换为复制屏幕
        /// </summary>
        private async void SetCopyModel()
        {
            // Only leaving an extended mode needs work here: the thumbnail windows close first,
            // then after a 200 ms pause the display switches to clone mode. This check runs before
            // the first await, so it sees the old ControlType that Open replaces right after.
            if (ControlType == MultiControlType.Extension ||
                ControlType == MultiControlType.ExtensionThumb)
            {
                CloseDoubleScreen();
                await Task.Delay(200);
                LogHelper.Info("开始设置复制模式");
                ScreenModelHelper.SetDisplayCloneModel();
                LogHelper.Info("设置复制模式完成");
            }
        }

        /// <summary>
        /// 切换为扩展屏幕
        /// </summary>
        private void SetExtensionModel()
        {
            // Coming from ExtensionThumb the display is already extended, so only the extra
            // windows are closed; from any other mode the display is switched to extend mode.
            if (ControlType == MultiControlType.ExtensionThumb)
            {
                CloseDoubleScreen();
            }
            else
            {
                LogHelper.Info("开始设置扩展模式");
                ScreenModelHelper.SetDisplayExtentModel();
                LogHelper.Info("设置扩展模式完成");
            }
        }

        /// <summary>
        /// 切换为扩展缩略屏幕
        /// </summary>
        private void SetExtensionThumbModel()
        {
            // From Copy this only switches the display to extend mode and opens no thumbnail
            // windows; from other modes it opens them.
            if (ControlType == MultiControlType.Copy)
            {
                SetExtensionModel();
            }
            else
            {
                OpenDoubleScreen();
            }
        }

        /// <summary>
        /// 初始化多屏模式
        /// </summary>
        /// <param name="dragModel"></param>
        /// <returns></returns>
        public async Task Init(DragWindowViewModel dragModel)
        {
            _dragModel = dragModel;

            IsSupport = ProcessHelper.GetIsWin10();
            if (!DoubleScreenHelper.GetIsMultiScreen())
            {
                ControlType = MultiControlType.Single;
            }
            else
            {
                // With several screens, an extended layout becomes ExtensionThumb only when the
                // shared instance already held that mode, and then the thumbnail windows are
                // reopened after a two-second wait; otherwise it becomes Extension.
                if (ScreenModelHelper.GetIsExtentModel())
                {
                    if (this.ControlType == MultiControlType.ExtensionThumb)
                    {
                        ControlType = MultiControlType.ExtensionThumb;

                        await Task.Delay(2000);
                        OpenDoubleScreen();
                    }
                    else
                    {
                        ControlType = MultiControlType.Extension;
                    }
                }
                else
                {
                    ControlType = MultiControlType.Copy;
                }
            }
        }

        private DoubleScreenExView _view;
        private ExScreenInkView _inkView;

        private void OpenDoubleScreen()
        {
            // A live ink window means the pair is already open, so a second pair is not created.
            if (_inkView != null)
            {
                return;
            }
            DoubleScreenExViewModel model = new DoubleScreenExViewModel();
            _view = model.CreateWindow<DoubleScreenExView>();
            // Closing the main window also closes the ink window and clears both fields, which
            // lets OpenDoubleScreen create the pair again later.
            _view.Closed += (sender, args) =>
            {
                _view = null;
                _inkView.Close();
                _inkView = null;
            };
            _view.Show();

            _inkView = new ExScreenInkViewModel().CreateWindow<ExScreenInkView>();
            _inkView.Show();
        }

        /// <summary>
        /// 关闭
        /// </summary>
        private void CloseDoubleScreen()
        {
            // Does nothing when no thumbnail window is open; otherwise the Closed handler set in
            // OpenDoubleScreen closes the ink window as well.
            _view?.Close();
        }
    }
}
