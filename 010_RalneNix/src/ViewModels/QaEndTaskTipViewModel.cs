/*
 * Drives a short tip window that counts down SurplusTime once per second on the UI dispatcher and
 * closes itself when the count reaches zero. SurplusTime must be set before the view loads,
 * because LoadedAsync starts the countdown only if it is positive.
 */
using Common.Mvvm;
using Common.Mvvm.Extensions;
using Common.Mvvm.Model;
using System;
using System.Windows;

namespace RalneNix.ViewModels
{
    public class QaEndTaskTipViewModel : VModelBase, IViewLoaded, IViewClose, IViewClosing, IViewCloseCompleted
    {
        private int _surplusTime;
        private readonly System.Windows.Threading.DispatcherTimer timer;
        public int SurplusTime
        {
            get { return _surplusTime; }
            set { Set(() => SurplusTime, ref _surplusTime, value); }
        }

        public IViewCloseModel CloseModel { get; set; } = new DefaultCloseModel();

        public QaEndTaskTipViewModel()
        {           
            // This DispatcherTimer constructor overload starts the timer as soon as it is built,
            // so it is stopped at once and started only in LoadedAsync.
            timer = new System.Windows.Threading.DispatcherTimer(TimeSpan.FromMilliseconds(1000),
                System.Windows.Threading.DispatcherPriority.Normal,
                OnTimerTick, Application.Current.Dispatcher);
            timer.Stop();
        }

        public async void LoadedAsync()
        {
            if(_surplusTime > 0)
            {
                timer.Start();
            }
        }

        protected override void RegisterEvent()
        {
            base.RegisterEvent();           
        }

        /// <summary>
        /// Each tick subtracts one second, so a starting value of 3 closes the window after about
        /// three ticks; the timer is stopped before closing so that it cannot tick again.
        /// </summary>
        private void OnTimerTick(object sender, EventArgs e)
        {
            SurplusTime--;
            if (SurplusTime <= 0)
            {
                timer.Stop();
                CloseModel.Close();
            }
        }

        #region 窗体关闭相关
        public bool IsCloseCompleted { get; set; } = false;

        public bool IsCancelCloseView()
        {
            return false;
        }

        /// <summary>
        /// Stops the timer when the window is closed by any means, so no ticks arrive after close.
        /// </summary>
        public void CloseCompleted()
        {
            timer.Stop();
            IsCloseCompleted = true;
        }

        #endregion
      
    }
}
