#define DBG_GRID
using Autofac;
using Common.CommonLibrary.Extensions;
using Common.Log;
using Common.Mvvm;
using Common.Mvvm.Model;
using Common.ServiceLocator;
using Common.ServiceWeb;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Enums = RalneNix.Enums;
using Model = RalneNix.Models;
using Services = RalneNix.Services;

namespace RalneNix.ViewModels
{
    public class QaAnswerModel : VModelBase, IViewLoaded, IViewModel, IViewClose
    {

        /// <summary>
        /// 当前问答来源(直播，双师)
        /// </summary>
        public Enums.QaSourceType Soursetype
        {
            get { return soursetype; }
            set { Set("Soursetype", ref soursetype, value); }
        }
        private Enums.QaSourceType soursetype = Enums.QaSourceType.Live;

        /// <summary>
        /// 问答类型，单选，判断，多选
        /// </summary>
        public Enums.QaType Qatype
        {
            get { return qatype; }
            set { Set("Qatype", ref qatype, value); }
        }
        private Enums.QaType qatype;



        /// <summary>
        /// tip提示显示类型（作答成功，完成作答，作答选项未选提示）
        /// </summary>
        public Enums.QaShowType Qashowtype
        {
            get { return qashowtype; }
            set { Set("Qashowtype", ref qashowtype, value); }
        }
        private Enums.QaShowType qashowtype = Enums.QaShowType.QaHide;


        /// <summary>
        /// 问答结果提示弹框类型
        /// </summary>
        public Enums.QaShowType Qashowtypepop
        {
            get { return qashowtypepop; }
            set { Set("Qashowtypepop", ref qashowtypepop, value); }
        }
        private Enums.QaShowType qashowtypepop = Enums.QaShowType.QaPop;



        /// <summary>
        /// 问题选项个数
        /// </summary>
        public Enums.QaCountType Qacounttype
        {
            get { return qacounttype; }
            set { Set("Qacounttype", ref qacounttype, value); }
        }
        private Enums.QaCountType qacounttype = Enums.QaCountType.QaCountTwo;


        /// <summary>
        /// 提交状态（提交成功，提交时间结束等）
        /// </summary>
        public Enums.QaSubmitType Qasubtype
        {
            get { return qasubtype; }
            set { Set("Qasubtype", ref qasubtype, value); }
        }
        private Enums.QaSubmitType qasubtype = Enums.QaSubmitType.QaSubNotCheck;



        /// <summary>
        /// 题目类型提示(单选，判断，多选)
        /// </summary>
        public string Tiptype
        {
            get { return tiptype; }
            set { Set("Tiptype", ref tiptype, value); }
        }
        private string tiptype;

        /// <summary>
        /// 问答提示标志
        /// </summary>
        public string Qatips
        {
            get { return qatips; }
            set { Set("Qatips", ref qatips, value); }
        }
        private string qatips;

        /// <summary>
        /// 问答提示标志
        /// </summary>
        public string Qatipsuser
        {
            get { return qatipsuser; }
            set { Set("Qatipsuser", ref qatipsuser, value); }
        }
        private string qatipsuser;

        /// <summary>
        /// 计时器提示标志（“离结束还剩”，“已结束”）
        /// </summary>
        public string Timestatetip
        {
            get { return timestatetip; }
            set { Set("Timestatetip", ref timestatetip, value); }
        }
        private string timestatetip;


        /// <summary>
        /// 计时器
        /// </summary>
        public string Timetip
        {
            get { return timetip; }
            set { Set("Timetip", ref timetip, value); }
        }
        private string timetip;


        /// <summary>
        /// 提交问题
        /// </summary>
        public ICommand SubMitICommand { get; private set; }

        /// <summary>
        /// TIP折叠切换
        /// </summary>
        public ICommand ExpandCollapICommand { get; private set; }



        private DispatcherTimer timersanswer;
        /// <summary>
        /// 开始计时时间
        /// </summary>
        private DateTime TimeBegin { get; set; }
        /// <summary>
        /// 计时时间
        /// </summary>
        private long TimerLimit { get; set; }
        /// <summary>
        /// 当前计时时间
        /// </summary>
        private long TimerCur { get; set; }
        /// <summary>
        /// 是否已经提交
        /// </summary>
        private bool IsSubmit { get; set; }

        /// <summary>
        /// 是否是老师后台结束答题，进行自动提交
        /// </summary>
        private bool IsSubmitHide { get; set; }

        /// <summary>
        /// 已选答案
        /// </summary>
        public List<string> ListCheck { get; set; }




        /// <summary>
        /// 当前题目索引
        /// </summary>
        private int Index { get; set; }

        public Action<QaAnswerModel, Enums.QaUiState> QaDealStatus { get; set; }
        public Action<QaAnswerModel, Enums.QaUiState> QaDealViewStatus { get; set; }

        /// <summary>
        /// 每次开始时间
        /// </summary>
        DateTime StartTime { get; set; }
        /// <summary>
        /// 结束时间
        /// </summary>
        DateTime StopTime { get; set; } 

        /// <summary>
        /// 是否需要激活窗口
        /// </summary>
        public bool IsNeedActiveWindow { get; set; }

        //last-presenter
        public bool IsPresenter { get; set; }
        public string GroupId { get; set; }
        public string LiveId { get; set; }
        public string QaTaskId { get; set; }

        //临时box问答
        private Model.QaQuestionItem CurData { get; set; }

        public List<Model.QaQuestionItem> ListQa { get; set; }

        public List<Model.QaQuestionItem> ListQaBack { get; set; }

        public string UserId { get; set; }


        private int TimePopShow { get; set; }

        public IViewCloseModel CloseModel { get; set; } = new DefaultCloseModel();
        #region init
        private void Init()
        {
            Qatips = "课堂问答";
            Qatipsuser = "由 老师发起";
            Timestatetip = "离结束还剩";
            Timetip = "00:00";

            TimerLimit = 180;
            TimerCur = 0;
            IsSubmit = false;

            ListCheck = new List<string>();

            TimePopShow = 2000;


        }
        #endregion

        public QaAnswerModel()
        {
            Init();
        }

        public QaAnswerModel(Enums.QaSourceType stype)
        {
            Soursetype = stype;
            Init();
            UpdateData();
        }

        #region 更新界面加载UI数据

        /// <summary>
        /// 加载数据
        /// </summary>
        public void UpdateData()
        {
            InitQaData();

            DealNextQa();

            if (ListQa != null && ListQa.Count != 0)
            {
                Qashowtype = Enums.QaShowType.QaExpand;
            }
        }

        #endregion


        public bool InsertItem(string message)
        {
            var model = message.JsonDeserializeObject<Model.QaQuestionItemCmd>();
            if(model==null)
                return false;
            if (model.dataBody != null)
            {
                model.dataBodyItem = model.dataBody.ToString().JsonDeserializeObject<Model.QaQuestionItemCmdBody>();
            }
            if(model.dataBodyItem ==null)
                return false;
            if (model.dataBodyItem.bizIdentifier == null)
                return false;
            if (!model.dataBodyItem.bizIdentifier.Equals("classQA"))
                return false;
            if(model.dataBodyItem.command ==null)
                return false;
            if(model.dataBodyItem.customContent ==null)
                return false;
            if (model.dataBodyItem.customContent != null)
            {
                model.dataBodyItem.customContentItem = model.dataBodyItem.customContent.ToString().JsonDeserializeObject<Model.QaQuestionItem>();
            }

            //直播教师，创建课堂问答
            if (model.dataBodyItem.command.Equals("SYN_START_CLASS_QA"))
            {
                if (model.dataBodyItem.customContentItem != null)
                {
                    //任务Id
                    QaTaskId = model.dataBodyItem.customContentItem.TaskId;

                    if (QaTaskId != null && Enums.QaSourceType.DoubleTeach == Soursetype)
                    {
                        RalneNixHelper.CloseQaResultWin();

                        RalneNixHelper.OpenQaByTeacherAsync(Enums.QaSourceType.DoubleTeach, null, !IsPresenter, GroupId, LiveId);
                        
                    }
                }
            }
            //收消息，id，账户，插入课堂问答
            //直播教师，开始答题提醒计时开始
            else if (model.dataBodyItem.command.Equals("START_ANSWER"))
            {
                bool isInsertQaList = true;
                if (Soursetype == Enums.QaSourceType.DoubleTeach)
                {
                    //不接收开始答题消息
                    isInsertQaList = false;

                    ComLogHelper.Debug(this.GetType(), "#322#receive msg#DoubleTeach inject answer");

                }

                
                if (isInsertQaList && InsertItem(model.dataBodyItem.customContentItem))
                {
                    //激活窗口
                    IsNeedActiveWindow = true;
                }
            }
            //直播教师， 结束课堂问答
            //直播学生，自动提交答案，停掉计时器，并不可作答
            else if (model.dataBodyItem.command.Equals("END_ANSWER"))
            {
                //清除taskid
                QaTaskId = null;

                if (CurData != null && CurData.TaskId == model.dataBodyItem.customContentItem.TaskId)
                {
                    IsNeedActiveWindow= true;

                    SubmitDeal(true);
                }
                else if(ListQa !=null)
                {
                    foreach (var m in ListQa)
                    {
                        if (m.TaskId == model.dataBodyItem.customContentItem.TaskId)
                        {
                            m.IsSubmitHide = true;
                            m.Qasubtype = (m.ListCheck == null) ? Enums.QaSubmitType.QaSubNotTeacher : Enums.QaSubmitType.QaSubAutoTeacher;
                            break;
                        }
                    }
                }
            }

            return true;
        }

        public bool InsertItem(Model.QaQuestionItem item)
        {
            if (item == null)
                return false;

            //cerate list for qa
            if (ListQa == null)
            {
                ListQa = new List<Model.QaQuestionItem>();
            }

            //一个计划不允许重复
            foreach (var m in ListQa)
            {
                if (item.TaskId == m.TaskId)
                {
                    return false;
                }
            }
            if (CheckTimeOut(item))
                return false;

            //insert item
            ListQa.Add(item);

            DealNextQa();

            //<!--last-展开逻辑-->
            Qashowtype = Enums.QaShowType.QaExpand;

            return true;
        }


        public bool CheckTimeOut(Model.QaQuestionItem item)
        {
            //check if time out
            DateTime EndTimeDt = ConvertLongToDateTime(item.EndTime.Value);
            DateTime nowDt = AutofacLocator.Current.Resolve<SystemTimeService>().GetSystemDateTime();

            if (nowDt.Ticks <= EndTimeDt.Ticks)
                return false;

            return true;
        }

        //init curr qa item data
        private void SetQaData(Model.QaQuestionItem item)
        {
            if (item == null)
                return;

            CurData = item;

            //monitor
            QaDealStatus?.Invoke(this, Enums.QaUiState.QaUiResetAll);

            //set qatype
            Qatype = (Enums.QaType)item.QuestionType;

            //set selcount
            Qacounttype = (Enums.QaCountType)item.AnswerOptions.Count;

            TimerLimit = (long)(ConvertLongToDateTime(item.EndTime.Value) - AutofacLocator.Current.Resolve<SystemTimeService>().GetSystemDateTime()).TotalSeconds;

            TimerCur = 0;

            IsSubmit = false;
            IsSubmitHide = item.IsSubmitHide;
            Qatipsuser = $"由{item.TeacherName}老师发起";

            //pal-题数
            if (ListQa != null && ListQa.Count > 1)
            {
                Qatips = $"课堂问答（{Index + 1}/{ListQa.Count()}）";
            }
            else
            {
                Qatips = $"课堂问答";
            }

            UpdateTipInfo();

            StartTimer();
        }

        private async void DealNextQa()
        {
            if (ListQa == null)
                return;
            int index = 0;
            bool issetshow = false;
            foreach (var m in ListQa)
            {
                if (m.IsSubmit == false)
                {
                    Index = index;
                    SetQaData(m);

                    issetshow = true;
                    break;
                }
                index++;
            }

            if (!issetshow)
            {
                //final-答案结果显示
                if (Enums.QaSubmitType.QaSubNotTeacher == Qasubtype)
                {
                    ShowBubble(GetSubMitTip(Qasubtype), GetTipType(), 3000);
                    await Task.Delay(TimePopShow);
                }

                Qashowtype = Enums.QaShowType.QaHide;

                TraceAnswer(ListQa);

                //<!--last-进度条可关闭-->
                QaDealViewStatus?.Invoke(this, Enums.QaUiState.QaUiViewClose);

                // 保存ques start
                // 清空ques list
                CopyToBack();
            }
        }



        #region 读数据

        private void InitQaData()
        {
            //create List
            if (ListQa == null)
            {
                ListQa = new List<Model.QaQuestionItem>();
            }

            var qaSvc = AutofacLocator.Current.Resolve<Services.IQAService>();
            if (qaSvc != null)
            {
                qaSvc.GetQaTask(this);
            }
        }

        #endregion

        #region 数据拷贝，完成操作


        private void CopyToBack()
        {
            //cerate List
            if (ListQaBack == null)
            {
                ListQaBack = new List<Model.QaQuestionItem>();
            }

            if (ListQa != null)
            {
                foreach (var m in ListQa)
                {
                    ListQaBack.Add(m);
                }

                ListQa.Clear();
            }

            Index = 0;
            IsSubmit = false;

            TraceAnswer(ListQaBack);
        }


        #region Trace
        private void TraceAnswer(List<Model.QaQuestionItem> li)
        {
            if (li == null)
                return;

            int index = 0;
            Trace.WriteLine($"------{li.Count}------");
            foreach (var m in li)
            {
                Trace.WriteLine($"[{++index}]{m.GetResult(" ")}");
            }

        }

        #endregion

        #endregion




        public void LoadedAsync()
        {
        }

        protected override void RegisterEvent()
        {
            base.RegisterEvent();

            SubMitICommand = new RelayCommand(SubMitCommand);
            ExpandCollapICommand = new RelayCommand(ExpandCollapCommand);
        }

        #region 按钮处理

        private void SubMitCommand()
        {
#if (DBG_GRID)
            if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                QaDealStatus?.Invoke(this, Enums.QaUiState.QaUiResetAll);

                switch (Qatype)
                {
                    case Enums.QaType.QaSingle:
                        Qatype = Enums.QaType.QaMulti;
                        break;
                    case Enums.QaType.QaMulti:
                        Qatype = Enums.QaType.QaRightCheck;
                        break;
                    case Enums.QaType.QaRightCheck:
                        Qatype = Enums.QaType.QaSingle;
                        break;
                }

                UpdateTipInfo();
            }
#endif
            if (IsSubmitHide)
            {
                SubmitDeal();
                return;
            }

            if (IsQaCheck())
            {
                Qasubtype = Enums.QaSubmitType.QaSubSuc;

                //提交
                SubmitDeal();
            }
            else
            {
                //未选择选项主动提示一下
                Qasubtype = Enums.QaSubmitType.QaSubNotCheck;

                ShowBubble(GetSubMitTip(Qasubtype), GetTipType(), 3000);
            }
        }

        private void ExpandCollapCommand()
        {
            switch (Qashowtype)
            {
                case Enums.QaShowType.QaExpand:
                    Qashowtype = Enums.QaShowType.QaCollap;
                    break;
                case Enums.QaShowType.QaCollap:
                    Qashowtype = Enums.QaShowType.QaExpand;
                    break;
                case Enums.QaShowType.QaHide:
                    Qashowtype = Enums.QaShowType.QaExpand;
                    break;
            }
        }
        #endregion


        public void QaDealShowType(Enums.QaShowType type)
        {
            Qashowtypepop = type;
        }


        #region common



        //paltform-some
        private void UpdateTipInfo()
        {
            switch (Qatype)
            {
                case Enums.QaType.QaSingle:
                    Tiptype = "单选题";
                    break;
                case Enums.QaType.QaMulti:
                    Tiptype = "选择题";
                    break;
                case Enums.QaType.QaRightCheck:
                    Tiptype = "判断题";
                    break;
                default:
                    break;
            }
        }

        public string GetSubMitTip(Enums.QaSubmitType type)
        {
            string str = "";

            switch (type)
            {
                case Enums.QaSubmitType.QaSubSuc:
                    str = "提交成功！";
                    break;
                case Enums.QaSubmitType.QaSubAuto:
                    str = "答题时间结束，已自动提交！";
                    break;
                case Enums.QaSubmitType.QaSubNotTimeOut:
                    str = "答题时间结束，不能再作答！";
                    break;
                case Enums.QaSubmitType.QaSubAutoTeacher:
                    str = "老师手动结束答题，已为您自动提交！";
                    break;
                case Enums.QaSubmitType.QaSubNotTeacher:
                    str = "老师手动结束答题，不能再作答！";
                    break;
                case Enums.QaSubmitType.QaSubNotCheck:
                    str = "请选择作答选项后再提交！";
                    break;
                default:
                    break;
            }

            if (IsSubmitHide)
            {
                str += "即将进行下一题！";
            }

            return str;
        }

        private int GetTipType()
        {
            //1-suc,2-err,3-limit,bak4-warning
            int tiptype = 1;
            switch (Qasubtype)
            {
                case Enums.QaSubmitType.QaSubNotTimeOut:
                case Enums.QaSubmitType.QaSubNotTeacher:
                    tiptype = 2;
                    break;
                case Enums.QaSubmitType.QaSubNotCheck:
                    tiptype = 3;
                    break;
                case Enums.QaSubmitType.QaSubSuc:
                case Enums.QaSubmitType.QaSubAuto:
                default:
                    break;
            }

            return tiptype;
        }

        private bool IsQaCheck()
        {
            bool ischeck = false;

            if (ListCheck != null && ListCheck.Count() != 0)
            {
                ischeck = true;
            }

            return ischeck;
        }


        /// <summary>
        /// 开始计时
        /// </summary>
        private void StartTimer()
        {
            TimeBegin = DateTime.Now;

            //create timer
            if (timersanswer == null)
            {
                timersanswer = new DispatcherTimer();
                timersanswer.Interval = TimeSpan.FromMilliseconds(1000);
                timersanswer.Tick += timersanswer_Tick;
            }

            InitTimer();

            timersanswer.Start();
        }

        public static long ConvertDateTimeToLong(DateTime dt)
        {
            DateTime dtStart = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
            TimeSpan toNow = dt.Subtract(dtStart);
            long timeStamp = toNow.Ticks;
            timeStamp = long.Parse(timeStamp.ToString().Substring(0, timeStamp.ToString().Length - 4));
            return timeStamp;
        }

        public static DateTime ConvertLongToDateTime(long d)
        {
            DateTime dtStart = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
            long lTime = long.Parse(d + "0000");
            TimeSpan toNow = new TimeSpan(lTime);
            return dtStart.Add(toNow);
        }

        private void InitTimer()
        {
            StartTime = AutofacLocator.Current.Resolve<SystemTimeService>().GetSystemDateTime();
            DateTime nowDt = StartTime;

            //init a stop time
            if (TimerLimit > 0)
            {
                int limitSec = (int)(nowDt.Second + TimerLimit % 60);
                int limitMin = (int)(nowDt.Minute + TimerLimit / 60);

                int a = limitSec < 60 ? 0 : 1;
                int b = limitMin + a < 60 ? 0 : 1;

                StopTime = new DateTime(nowDt.Year, nowDt.Month, nowDt.Day, (nowDt.Hour + b) % 24, (limitMin + a) % 60, limitSec % 60, nowDt.Millisecond);

                if (CurData != null)
                {
                    StopTime = ConvertLongToDateTime(CurData.EndTime.Value);
                    ComLogHelper.Info("课堂问答，获取当前全局时间" +
                        AutofacLocator.Current.Resolve<SystemTimeService>().GetSystemDateTime().ToString("yyyyMMddHHmmss") 
                        + ",课堂问答结束时间" + 
                        StopTime.ToString("yyyyMMddHHmmss"));
                }

                TimeSpan ts1 = new TimeSpan(StartTime.Ticks);
                TimeSpan ts2 = new TimeSpan(StopTime.Ticks);
                TimeSpan ts3 = ts1.Subtract(ts2).Duration();
                Timetip = $"{ ts3.Minutes.ToString().PadLeft(2, '0')}:{ts3.Seconds.ToString().PadLeft(2, '0')}";
            }
        }

        //timer callback
        private void timersanswer_Tick(object sender, EventArgs e)
        {
            int tiplimit = 0;
            if (TimerLimit > 0)
            {
                TimerCur++;
                tiplimit = (int)(TimerLimit - TimerCur);

                Timetip = $"{(tiplimit / 60).ToString().PadLeft(2, '0')}:{(tiplimit % 60).ToString().PadLeft(2, '0')}";
            }

            //校准
            DateTime curTimerDt = AutofacLocator.Current.Resolve<SystemTimeService>().GetSystemDateTime();
            TimeSpan ts1 = new TimeSpan(curTimerDt.Ticks);
            TimeSpan ts2 = new TimeSpan(StopTime.Ticks);
            TimeSpan ts3 = ts1.Subtract(ts2).Duration();
            Timetip = $"{ ts3.Minutes.ToString().PadLeft(2, '0')}:{ts3.Seconds.ToString().PadLeft(2, '0')}";

            bool isTiemout = false;
            if (ts3.TotalSeconds > TimerLimit || curTimerDt.Ticks > StopTime.Ticks)
            {
                isTiemout = true;
            }

            //to dealdata
            if (isTiemout || IsSubmitHide)
            {
                //倒计时结束，还有未选的
                if (IsQaCheck())
                {
                    Qasubtype = Enums.QaSubmitType.QaSubAuto;
                }
                else
                {
                    Qasubtype = Enums.QaSubmitType.QaSubNotTimeOut;
                }

                if (IsSubmitHide)
                {
                    Qasubtype = Enums.QaSubmitType.QaSubAutoTeacher;

                }

                //提交
                SubmitDeal();

            }
        }


        //stop clock
        private void StopTimer()
        {
            if (timersanswer != null)
            {
                timersanswer.Stop();
            }
        }

        /// <summary>
        /// idx-now item comlpete next-则是到下一题中
        /// </summary>
        public async void SubmitDeal(bool isremote=false, string taskid=null)
        {
            if (IsSubmit)
            {
                return;
            }

            //只有本地操作才提交答案
            bool issubmit = false;
            if (isremote)
            {
                if (IsQaCheck())
                {
                    issubmit = true;
                    Qasubtype = Enums.QaSubmitType.QaSubAutoTeacher;
                }
                else
                {
                    Qasubtype = Enums.QaSubmitType.QaSubNotTeacher;
                }
            }
            else
            {
                if (IsQaCheck())
                {
                    issubmit = true;
                }
            }
            StopTimer();

            IsSubmit = true;

            int index = 0;

            if (ListQa != null)
            {
                foreach (var m in ListQa)
                {
                    //write its result to each ques-curr every answer only one ques
                    if (index == Index)
                    {
                        //同大家作答一样
                        m.IsSubmit = IsSubmit;
                        m.CopyResult(ListCheck);   //no clone
                        m.Qasubtype = Qasubtype;

                        //time out
                        CurData = null;

                        //only user answer commit primitive-
                        if(!issubmit || IsSubmitHide)
                            break;

                        var qaSvc = AutofacLocator.Current.Resolve<Services.IQAService>();
                        if (qaSvc != null)
                        {
                            await qaSvc.Submit(m);
                        }

                        int tiptype = GetTipType();
                        string tipstr = GetSubMitTip(Qasubtype);

                        if (!m.IsSubmitSuc)
                        {
                            tiptype = 2;
                            tipstr = m.ErrMsg;
                        }

                        ShowBubble(tipstr, tiptype, 3000);
                        await Task.Delay(TimePopShow);

                        break;
                    }
                    index++;
                }

                DealNextQa();
            }
        }

        //<!--除了single-也需要支持取消选答案-->
        //<!--last-多选模式下点击反选也需要-->
        //判断-处理选中
        public void CheckDeal(string str, bool? ischeck)
        {
            if (str == "" || str == null)
            {
                return;
            }

            if (ListCheck == null)
            {
                ListCheck = new List<string>();
            }

            //special be: qatype and checked is null
            switch (Qatype)
            {
                case Enums.QaType.QaSingle:
                    ListCheck.Clear();
                    break;
                //last-judge
                case Enums.QaType.QaRightCheck:
                    ListCheck.Clear();
                    break;
            }

            //true-checked
            if (!ListCheck.Contains(str))
            {
                ListCheck.Add(str);
                ListCheck.Sort();
            }
            else if (ischeck != null && ischeck == false)
            {
                //false-uncheckedit

                ListCheck.Remove(str);
            }
        }

        #endregion


    }
}
