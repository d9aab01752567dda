/*
 * Drives the extended-screen view. It finds the graphics adapter and output that drive the
 * extended screen, so rendering can target that adapter. It also tracks the display mode and
 * decides whether to show a hint asking the user to put a window on that screen. Show switches to
 * Min mode. On the first call in the process it checks once for a window on the extended screen
 * and, if none is there, starts a background poll. Close stops that poll, and any mode change
 * other than Min hides the hint.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using HelixToolkit.Wpf.SharpDX;
using Mvvm.Common;
using Mvvm.Common.Commands;
using SharpDX.DXGI;
using SolreVia.Common;
using SolreVia.Common.DoubleScreen;
using SolreVia.Model;

namespace SolreVia.ViewModel.DoubleScreen
{
    public class DoubleScreenExControlModel : ViewModelBase
    {
        private ExScreenShowMode _showMode;
        private IEffectsManager _effectsManager;
        private int _displayIndex;
        /// <summary>
        /// _isCheck is static, so the window check runs once per process across all instances;
        /// every later Show call only hides the hint.
        /// </summary>
        private static bool _isCheck;

        public int DisplayIndex
        {
            get { return _displayIndex; }
            set { SetProperty(ref _displayIndex, value); }
        }

        public IEffectsManager EffectsManager
        {
            get { return _effectsManager; }
            set { SetProperty(ref _effectsManager, value); }
        }

        /// <summary>
        /// The hint starts visible and stays so until a window is found or a mode other than Min is
        /// chosen.
        /// </summary>
        private bool _showScreen = true;

        public ExScreenShowMode ShowMode
        {
            get { return _showMode; }
            set { SetProperty(ref _showMode, value); }
        }

        public bool IsShowScreenHint
        {
            get { return _showScreen; }
            set { SetProperty(ref _showScreen, value); }
        }

        public System.Windows.Input.ICommand ChangeShowModeCommand { get; set; }

        protected override void Initialize()
        {
            base.Initialize();
            ChangeShowModeCommand = new DelegateCommand<ExScreenShowMode>(ChangeShowMode);
            SetScreenAdapter();
        }

        private void SetScreenAdapter()
        {
            // If no output matches the extended screen's device name, this null survives both
            // loops.
            EffectsManager = null; //无屏时，直接drector2d
            var screen = DoubleScreenHelper.GetExtendScreen();
            using (var factory1 = new Factory1())
            {
                //获取显卡个数
                var stadapter = factory1.Adapters;
                try
                {
                    for (var i = 0; i < stadapter.Length; i++)
                    {
                        // Outputs are sorted by the left edge of their desktop bounds, so
                        // DisplayIndex is the matching output's position counted left to right on
                        // that adapter.
                        var stadapterLinq = stadapter[i].Outputs.OrderBy(m => m.Description.DesktopBounds.Left).ToArray();
                        try
                        {
                            for (var j = 0; j < stadapterLinq.Length; j++)
                            {
                                using (var stadapteroutput = stadapterLinq[j])
                                {
                                    if (screen.DeviceName.Equals(stadapteroutput.Description.DeviceName,
                                        StringComparison.OrdinalIgnoreCase))
                                    {
                                        // The adapter index i selects the adapter for the effects
                                        // manager. Returning from inside the loops still runs both
                                        // finally blocks, which dispose the outputs and adapters.
                                        EffectsManager = new DefaultEffectsManager(i);
                                        DisplayIndex = j;
                                        return;
                                    }
                                }
                            }
                        }
                        finally
                        {
                            foreach (var output in stadapterLinq)
                            {
                                output.Dispose();
                            }
                        }
                    }
                }
                finally
                {
                    foreach (var adapter in stadapter)
                    {
                        adapter.Dispose();
                    }
                }
            }
        }

        public void ChangeShowMode(ExScreenShowMode mode)
        {
            ShowMode = mode;
            // The hint is hidden on any mode other than Min (None, for example, via Stop);
            // entering Min leaves it as it is.
            if (IsShowScreenHint && mode != ExScreenShowMode.Min)
            {
                IsShowScreenHint = false;
            }
        }

        public void Stop()
        {
            ChangeShowMode(ExScreenShowMode.None);
        }

        private bool _isChecking;

        public void Close()
        {
            // This only clears the loop flag; the poll notices at its next pass, after its current
            // two-second sleep ends.
            _isChecking = false;
        }

        public void Show()
        {
            ChangeShowMode(ExScreenShowMode.Min);
            if (_isCheck)
            {
                //之前检测过，不检测
                if (IsShowScreenHint)
                {
                    IsShowScreenHint = false;
                }

                return;
            }

            _isCheck = true;
            if (DoubleScreenHelper.CheckExtentHasWindow())
            {
                //扩展屏上已经有窗口，不用提示，不检测

                IsShowScreenHint = false;
                return;
            }

            _isChecking = true;
            // LongRunning asks for a dedicated thread, because the loop blocks for long stretches
            // with Thread.Sleep.
            Task.Factory.StartNew(StartCheckWindow, TaskCreationOptions.LongRunning);
        }

        private void StartCheckWindow()
        {
            // The loop ends when Close clears the flag, when the hint has already been hidden
            // elsewhere, or once a window appears on the extended screen. A failed check is logged
            // and polling continues.
            while (_isChecking)
            {
                Thread.Sleep(2000);
                if (!IsShowScreenHint)
                {
                    return;
                }

                try
                {
                    if (DoubleScreenHelper.CheckExtentHasWindow())
                    {
                        IsShowScreenHint = false;
                        break;
                    }
                }
                catch (Exception e)
                {
                    LogHelper.Error(e);
                }
            }
        }
    }
}
