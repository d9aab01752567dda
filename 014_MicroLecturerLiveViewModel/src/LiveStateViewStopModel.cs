/*
 * Fills the summary shown after a live session or class has ended. SetData copies the teacher, the
 * start time and the elapsed-time text from a LiveStateViewTimeModel. The start is the real start
 * when one exists. SetData then sets the heading and button text by type, resets the joiner
 * figures to zero and hides them. The two SetCurtainTime overloads overwrite the start time and
 * turn a length in seconds into the replay duration. ContinueLiveICommand, created in
 * RegisterEvent, hands this model to DealLiveStopAction and then reruns SetData without data. That
 * rerun refreshes only the type texts and counters.
 */
using Common.CommonLibrary.Utils;
using Common.Mvvm;
using Common.Mvvm.Model;
using GalaSoft.MvvmLight.Command;
using MicroLecturerLive.Common;
using MicroLecturerLive.Models.Enums;
using System;
using System.Windows.Input;

namespace MicroLecturerLive.ViewModel
{
    /// <summary>
    /// 直播已结束视图
    /// </summary>
    public class LiveStateViewStopModel : VModelBase, IViewLoaded, IViewModel, IViewClose
    {
        /// <summary>
        /// 关闭视图接口，视图关闭前触发命令逻辑的绑定接口
        /// </summary>
        public IViewCloseModel CloseModel { get; set; } = new DefaultCloseModel();
        /// <summary>
        /// This is invoked by ContinueLiveICommand with this model. When it is null, the command
        /// only refreshes the texts.
        /// </summary>
        public Action<LiveStateViewStopModel> DealLiveStopAction { get; set; }
        /// <summary>
        /// 页面标题
        /// </summary>
        private string titletip;
        public string Titletip
        {
            get => titletip;
            set => Set(ref titletip, value);
        }
        /// <summary>
        /// 页面按钮文案
        /// </summary>
        private string titlebtn;
        public string Titlebtn
        {
            get => titlebtn;
            set => Set(ref titlebtn, value);
        }
        private bool isshowstop;
        public bool Isshowstop
        {
            get => isshowstop;
            set => Set(ref isshowstop, value);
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
        /// 直播时长
        /// </summary>
        private string timedurlive;
        public string Timedurlive
        {
            get => timedurlive;
            set => Set(ref timedurlive, value);
        }
        /// <summary>
        /// 加入人数
        /// </summary>
        private string livejoincount;
        public string Livejoincount
        {
            get => livejoincount;
            set => Set(ref livejoincount, value);
        }
        /// <summary>
        /// 未加入人数
        /// </summary>
        private string livenotjoincount;
        public string Livenotjoincount
        {
            get => livenotjoincount;
            set => Set(ref livenotjoincount, value);
        }
        private bool ismainspeaker;
        public bool Ismainspeaker
        {
            get => ismainspeaker;
            set => Set(ref ismainspeaker, value);
        }

        private bool isShowJoiner;

        public bool IsShowJoiner
        {
            get { return isShowJoiner; }
            set { Set(ref isShowJoiner, value); }
        }
        /// <summary>
        /// 直播类型-默认是直播
        /// </summary>
        private LiveType viewtype = LiveType.直播教学;
        public LiveType Viewtype
        {
            get => viewtype;
            set => Set(ref viewtype, value);
        }
        /// <summary>
        /// 重新开始直播
        /// </summary>
        public ICommand ContinueLiveICommand { get; private set; }

        private string realDuration;
        /// <summary>
        /// 直播真实回放时长
        /// </summary>
        public string RealDuration
        {
            get { return realDuration; }
            set { Set(ref realDuration, value); }
        }

        /// <summary>
        /// 注册一些命令
        /// </summary>
        protected override void RegisterEvent()
        {
            base.RegisterEvent();
            // The base registration runs first, and then the command is bound to
            // ContinueLiveCommand. The command is null until this method has run.
            ContinueLiveICommand = new RelayCommand(ContinueLiveCommand);
        }


        /// <summary>
        /// 设置开始时间与回放时长
        /// </summary>
        /// <param name="Timestart"></param>
        /// <param name="realDuration"></param>
        public void SetCurtainTime(long? Timestart, long? realDuration)
        {
            if (Timestart.HasValue)
            {
                // The long value is converted by DateTimeUtil.LongTimeStampToDateTime. A null
                // argument leaves the earlier Timestart in place.
                this.Timestart = DateTimeUtil.LongTimeStampToDateTime(Timestart.Value).ToString("yyyy-MM-dd HH:mm:ss");
            }
            if (realDuration.HasValue)
            {

                // Seconds are formatted as hours, minutes and seconds, so 3725 becomes 01:02:05. A
                // null argument leaves RealDuration unchanged.
                RealDuration = TimeSpan.FromSeconds(realDuration.Value).ToString(@"hh\:mm\:ss");
            }
        }
        /// <summary>
        /// This works like the nullable overload, except that the start is already a DateTime and
        /// is always written.
        /// </summary>
        public void SetCurtainTime(DateTime Timestart, long? realDuration)
        {
            this.Timestart = Timestart.ToString("yyyy-MM-dd HH:mm:ss");
            if (realDuration.HasValue)
            {

                RealDuration = TimeSpan.FromSeconds(realDuration.Value).ToString(@"hh\:mm\:ss");
            }
        }


        private void ContinueLiveCommand()
        {
            // The action runs first, and then the texts are refreshed without new data. Fields
            // that were filled from LiveInfo keep their values.
            DealLiveStopAction?.Invoke(this);
            this.SetData(null);
        }

        /// <summary>
        /// 视图加载函数
        /// </summary>
        public void LoadedAsync()
        {
            // SetData is called with null, so only the type-based texts and the counters are set.
            // Session details come from SetData with a model or from SetCurtainTime.
            this.SetData(null);
        }

        /// <param name="obj"></param>
        public void SetData(LiveStateViewTimeModel obj)
        {
            if (obj != null)
            {
                // obj.LiveInfo is read without a check, so any model passed here must carry
                // LiveInfo.
                Viewtype = obj.LiveInfo.LiveType;
                this.Teacher = string.Format("主讲：{0}", obj.LiveInfo.TeacherUserName);
                this.Timestart = obj.LiveInfo.StartTime.ToString("yyyy-MM-dd HH:mm:ss");

                // The planned start is written first and replaced by the real start when one
                // exists. SetCurtainTime can overwrite it again later.
                if (obj.LiveInfo.RealStartTime.HasValue)
                {
                    this.Timestart = obj.LiveInfo.RealStartTime.Value.ToString("yyyy-MM-dd HH:mm:ss");
                }
                this.Timedurlive = obj.Titlelivetime;
            }
            // This switches on the backing field. 自习室直播 sets no button text, so Titlebtn keeps
            // whatever an earlier call left, or null.
            switch (viewtype)
            {
                case LiveType.直播教学:
                    this.Titletip = "直播已结束";
                    this.Titlebtn = "查看回放";
                    break;
                case LiveType.双师课堂:
                    this.Titletip = "课堂已结束";
                    this.Titlebtn = "查看回放";
                    break;
                case LiveType.自习室直播:
                    this.Titletip = "直播已结束";
                    break;
            }
            // These are reset on every call, with or without data, so the joiner section is always
            // hidden with zero counts.
            IsShowJoiner = false;
            Livejoincount = "0";
            Livenotjoincount = "0";
        }
    }
}
