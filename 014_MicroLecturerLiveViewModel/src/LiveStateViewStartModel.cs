/*
 * Prepares the text and visibility flags for the screen shown before a live session or class
 * starts. SetData reads the viewtype field plus the inherited LiveInfo and IsPresenter. The type
 * chooses the heading, the button text and the label placed before the session name. LiveInfo
 * supplies the teacher, the planned duration and the planned start. A start already in the past
 * shows a delayed note and hides the countdown. Otherwise the countdown is shown, and the count
 * tip is switched on when the start is close enough per Timecount. Callers set Viewtype, Timecount
 * and LiveInfo before SetData, which this class does not call itself.
 */
using Common.Mvvm.Model;
using MicroLecturerLive.Common;
using MicroLecturerLive.Models.Enums;
using System;

namespace MicroLecturerLive.ViewModel
{
    /// <summary>
    /// 直播/自习室未开始的视图
    /// </summary>
    public class LiveStateViewStartModel : LiveClassRoomVModel
    {

        /// <summary>
        /// 关闭视图接口，视图关闭前触发命令逻辑的绑定接口
        /// </summary>
        public IViewCloseModel CloseModel { get; set; } = new DefaultCloseModel();
        /// <summary>
        /// 开课类型
        /// </summary>
        private LiveType viewtype = LiveType.直播教学;
        /// <summary>
        /// 直播状态-》进行中状态显示的视图类型
        /// </summary>
        public LiveType Viewtype
        {
            get => viewtype;
            set => Set(ref viewtype, value);
        }
        /// <summary>
        /// 提示文案
        /// </summary>
        private string titletip;
        public string Titletip
        {
            get => titletip;
            set => Set(ref titletip, value);
        }
        /// <summary>
        /// 提示文案-时间
        /// </summary>
        private string titletiptime;
        public string Titletiptime
        {
            get => titletiptime;
            set => Set(ref titletiptime, value);
        }
        /// <summary>
        /// 开始按钮文案
        /// </summary>
        private string titlebtn = "开始直播";
        public string Titlebtn
        {
            get => titlebtn;
            set => Set(ref titlebtn, value);
        }
        /// <summary>
        /// 主讲老师
        /// </summary>
        private string teacher;
        public string Teacher
        {
            get => teacher;
            set => Set(ref teacher, value);
        }
        /// <summary>
        /// 开始时间
        /// </summary>
        private string timestart;
        public string Timestart
        {
            get => timestart;
            set => Set(ref timestart, value);
        }
        /// <summary>
        /// 时长
        /// </summary>
        private string timedur;
        public string Timedur
        {
            get => timedur;
            set => Set(ref timedur, value);
        }
        /// <summary>
        /// 标题-主讲
        /// </summary>
        private bool ismainspeaker = false;
        public bool Ismainspeaker
        {
            get => ismainspeaker;
            set => Set(ref ismainspeaker, value);
        }
        /// <summary>
        /// 开始按钮
        /// </summary>
        private bool isshowstart = false;
        public bool Isshowstart
        {
            get => isshowstart;
            set => Set(ref isshowstart, value);
        }
        /// <summary>
        /// 倒计时控件显示
        /// </summary>
        private bool isshowtimecount = false;
        public bool Isshowtimecount
        {
            get => isshowtimecount;
            set => Set(ref isshowtimecount, value);
        }
        /// <summary>
        /// 提示文案
        /// </summary>
        private bool isshowcounttip = false;
        public bool Isshowcounttip
        {
            get => isshowcounttip;
            set => Set(ref isshowcounttip, value);
        }
        /// <summary>
        /// 时间设置
        /// </summary>
        private int timecount = 30;
        public int Timecount
        {
            get => timecount;
            set => Set(ref timecount, value);
        }

        private string titlelivetime = "00:00:00";
        public string Titlelivetime { get => titlelivetime; set => Set(ref titlelivetime, value); }

        private string titlelivemainsub = "";
        public string Titlelivemainsub { get => titlelivemainsub; set => Set(ref titlelivemainsub, value); }

        /// <summary>
        /// 构造函数
        /// </summary>
        public LiveStateViewStartModel()
        {
        }

        /// <summary>
        /// 设置数据
        /// </summary>
        public void SetData()
        {
            string strlivetype = "";
            // This switches on the backing field, which holds the same value as Viewtype. A type
            // outside these cases leaves Titletip and Titlebtn unchanged and strlivetype empty.
            switch (viewtype)
            {
                case LiveType.直播教学:
                case LiveType.自习室直播:
                    this.Titletip = "直播未开始";
                    this.Titlebtn = "立即开始直播";
                    strlivetype = "直播教学";
                    break;
                case LiveType.双师课堂:
                    this.Titletip = "课堂未开始";
                    this.Titlebtn = "立即开始上课";
                    strlivetype = "双师课堂";
                    break;
            }
            if (this.LiveInfo != null)
            {
                this.Teacher = string.Format("主讲：{0}", this.LiveInfo.TeacherUserName);
                // Duration is shown divided by 60, so 5400 appears as 90 minutes.
                this.Timedur = string.Format("预计时长：{0}分钟", LiveInfo.Duration / 60);
                this.Timestart = this.LiveInfo.StartTime.ToString("预计开始时间：yyyy/MM/dd HH:mm:ss");
                this.Titlelivemainsub = string.Format("{0}-{1}", strlivetype, this.LiveInfo.Name);
                //教师端显示
                if (LiveInfo.StartTime.Ticks < DateTime.Now.Ticks)
                {
                    if (IsPresenter)
                        this.Titletiptime = "已延迟、请立即开始";
                    else
                        this.Titletiptime = "已延迟";
                    this.Isshowtimecount = false;
                    this.Isshowcounttip = true;
                    return;
                }
                else
                {
                    // Both instants become spans from tick zero, so their difference is the time
                    // left before the start. Duration() makes that difference non-negative.
                    TimeSpan ts1 = new TimeSpan(LiveInfo.StartTime.Ticks);
                    TimeSpan ts2 = new TimeSpan(DateTime.Now.Ticks);
                    TimeSpan ts = ts1.Subtract(ts2).Duration();

                    // The span must be under one hour and under Timecount minutes. With Timecount
                    // 30, a start 25 minutes away (1500 s < 1800 s) turns the tip on, while 45
                    // minutes away leaves it untouched. The flag is never cleared here, so a true
                    // value from an earlier call stays true.
                    if (ts.Hours <= 0 && ts.Minutes < Timecount && ts.Days <= 0 && ts.TotalSeconds < Timecount * 60)
                    {
                        this.Isshowcounttip = true;
                    }
                    this.Isshowtimecount = true;
                    this.Titletiptime = "距预计开始时间还剩：";
                }
            }
            else
            {
                // Without LiveInfo only the type label is shown. The teacher, time and tip fields
                // keep whatever earlier calls set.
                this.Titlelivemainsub = strlivetype;
            }
        }
    }
}
