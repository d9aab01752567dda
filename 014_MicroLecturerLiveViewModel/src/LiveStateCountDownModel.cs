/*
 * Runs a one-second countdown for a view. Start picks the prompt text for the given CountDownType,
 * resets Timelimit and starts a DispatcherTimer. Each tick decrements Timelimit and copies it into
 * Timecur. Once the count drops below 1, the tick stops the timer and passes this model to
 * CountDownAction. The timer is created once and reused, so a later Start restarts the same timer.
 * LoadedAsync restarts the countdown with the current Viewtype and the default count.
 */
using Common.Mvvm;
using Common.Mvvm.Model;
using MicroLecturerLive.Common;
using MicroLecturerLive.Models;
using System;
using System.Windows.Threading;

namespace MicroLecturerLive.ViewModel
{
    /// <summary>
    /// 开始/暂停 倒计时
    /// </summary>
    public class LiveStateCountDownModel : VModelBase, IViewLoaded, IViewModel, IViewClose
    {
        /// <summary>
        /// 关闭视图接口，视图关闭前触发命令逻辑的绑定接口
        /// </summary>
        public IViewCloseModel CloseModel { get; set; } = new DefaultCloseModel();

        /// <summary>
        /// (开始/暂停)倒计时-为0时执行动作
        /// </summary>
        public Action<LiveStateCountDownModel> CountDownAction { get; set; }
        /// <summary>
        /// 倒计时-开始/暂停的时间
        /// </summary>
        private int timelimit = 3;
        public int Timelimit
        {
            get { return timelimit; }
            set { Set(ref timelimit, value); }
        }
        /// <summary>
        /// (开始/暂停)倒计时-显示的时间
        /// </summary>
        private string timecur;
        public string Timecur
        {
            get { return timecur; }
            set { Set(ref timecur, value); }
        }
        /// <summary>
        /// (开始/暂停)倒计时-提示信息
        /// </summary>
        private string tipmsg;
        public string Tipmsg
        {
            get { return tipmsg; }
            set { Set(ref tipmsg, value); }
        }
        /// <summary>
        /// 开始页面用到的定时器
        /// </summary>
        private DispatcherTimer timer;
        /// <summary>
        /// 倒计时
        /// </summary>
        private CountDownType viewtype = CountDownType.开始分享;
        public CountDownType Viewtype
        {
            get { return viewtype; }
            set { Set(ref viewtype, value); }
        }

        /// <summary>
        /// 启动倒计时
        /// </summary>
        /// <param name="type"></param>
        /// <param name="timecount"></param>
        public void Start(CountDownType type, int timecount = 3)
        {
            Viewtype = type;
            // A type outside these three cases changes neither Tipmsg nor Timelimit, so the timer
            // resumes from whatever Timelimit already held.
            switch (Viewtype)
            {
                case CountDownType.开始分享:
                    Tipmsg = "开始分享";
                    Timelimit = timecount;
                    break;
                case CountDownType.开启摄像头:
                    Tipmsg = "开启摄像头";
                    Timelimit = timecount;
                    break;
                case CountDownType.开始直播:
                    Tipmsg = "开始直播";
                    Timelimit = timecount;
                    break;
            }
            // The timer is created lazily and kept. Repeated Start calls therefore reuse one timer
            // and one Tick subscription rather than leaving an earlier timer running beside a new
            // one.
            if (timer == null)
            {
                timer = new DispatcherTimer();
                timer.Interval = TimeSpan.FromMilliseconds(1000);
                timer.Tick += new EventHandler(timer1_Tick);
            }
            timer.Start();
        }

        /// <summary>
        /// 暂停定时器
        /// </summary>
        public void StopTimer()
        {
            // Timelimit is left as it is; the next Start resets it from its timecount argument.
            timer.Stop();
        }

        /// <summary>
        /// 视图加载函数
        /// </summary>
        public void LoadedAsync()
        {
            // No count is passed, so every load resets the countdown to the default of 3, whatever
            // count an earlier Start used.
            Start(Viewtype);
        }

        /// <summary>
        /// 倒计时启动定时器-开始直播
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void timer1_Tick(object sender, EventArgs e)
        {
            // With a count of 3, the ticks show 2, 1, 0, and the third tick stops the timer and
            // runs the action about three seconds after Start. A count of 0 fires after one tick
            // at -1. Timecur is only written here, so it keeps its old value until the first tick.
            Timelimit--;
            Timecur = string.Format("{0}", Timelimit);
            if (Timelimit < 1)
            {
                timer.Stop();
                CountDownAction?.Invoke(this);
            }
        }


    }
}
