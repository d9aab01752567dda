/*
 * Backs the window that tracks a published question task while students answer. Values are set on
 * it before the window loads. LoadedAsync registers with FunctionEntityManager, subscribes to IM
 * messages, fetches the task status unless isFromPublish is set, and starts a one-second countdown
 * when time remains. Incoming classQA system messages update the submitted and not-submitted
 * counts, or close the window when answering ends. The timer warns at ten seconds and ends the
 * task at zero. Student lists load page by page into DataSources, and CloseCompleted undoes the
 * timer, manager and IM registrations.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Autofac;
using Common.CommonLibrary.Extensions;
using Common.CommonLibrary.FunctionControl;
using Common.IM;
using Common.IM.Enums;
using Common.IM.TIMEnum;
using Common.IM.TIMEntity.Message;
using Common.IM.TIMEntity.Message.Elem;
using Common.IM.TIMEntity.SysMsg;
using Common.Log;
using Common.Mvvm;
using Common.Mvvm.Extensions;
using Common.Mvvm.Model;
using Common.ServiceLocator;
using DialogView;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Newtonsoft.Json;
using RalneNix.Models;
using RalneNix.Services;
using RalneNix.Views;

namespace RalneNix.ViewModels
{
    public class QaStatusViewModel : VModelBase, IViewLoaded, IViewModel, IViewClose, IFunctionEntity, IViewClosing, IViewCloseCompleted
    {
        /// <summary>
        /// Registry this view model joins on load and leaves in CloseCompleted; through CloseEntity
        /// it can also close this window.
        /// </summary>
        private readonly FunctionEntityManager _manager;


        /// <summary>
        /// Rows of the student list popup, numbered across pages. The backing field is readonly, so
        /// the list is cleared and refilled but never replaced.
        /// </summary>
        public ObservableCollection<QaStatusUser> DataSources
        {
            get { return dataSources; }
        }

        private string _studentListPopTitle;

        public string StudentListPopTitle
        {
            get { return _studentListPopTitle; }
            set { Set(ref _studentListPopTitle, value); }
        }

        private bool _isStudentListPopOpen;

        public bool IsStudentListPopOpen
        {
            get { return _isStudentListPopOpen; }
            set { Set(ref _isStudentListPopOpen, value); }
        }

        private string _studentCount;

        public string StudentCount
        {
            get { return _studentCount; }
            set { Set(ref _studentCount, value); }
        }

        public string QaTaskId { get; set; }


        private int _surplusTime;

        /// <summary>
        /// Remaining seconds. The setter stores the value and refreshes the formatted Time, and
        /// Time is the property the view is notified about.
        /// </summary>
        public int SurplusTime 
        {
            get { return _surplusTime; }
            set
            {
                _surplusTime = value;
                Time = CommonHelper.SecToHMS(value);
            }
        }

        private string _time;

        public string Time
        {
            get { return _time; }
            set { Set(ref _time, value); }
        }

        /// <summary>
        /// The counts are text. The IM handler parses them with int.Parse, so they must hold
        /// numbers before a count message arrives.
        /// </summary>
        private string _noSubmitNum;

        public string NoSubmitNum
        {
            get { return _noSubmitNum; }
            set { Set(ref _noSubmitNum, value); }
        }

        private string _hasSubmitNum;

        public string HasSubmitNum
        {
            get { return _hasSubmitNum; }
            set { Set(ref _hasSubmitNum, value); }
        }

        private readonly DispatcherTimer timer;

        public ICommand CommandFinishTaskClick { get; set; }

        public ICommand CommandGetQaUserClick { get; set; }

        public ICommand CommandMouseWheel { get; set; }

        private IQAService _qAService;
        private IMClient _imClient;

        private string _deleteNum;

        /// <summary>
        /// DeleteNewSubmitNum and AddNewSubmitNum hold the last change as signed text, such as -3
        /// or +2, and are reset to empty on load.
        /// </summary>
        public string DeleteNewSubmitNum
        {
            get { return _deleteNum; }
            set { Set(ref _deleteNum, value); }
        }
        private string _addNum;

        public string AddNewSubmitNum
        {
            get { return _addNum; }
            set { Set(ref _addNum, value); }
        }

        private bool _isJoinTeacher;

        /// <summary>
        /// When set, reaching zero or receiving an end message only closes this window and opens
        /// the result, instead of ending the task here.
        /// </summary>
        public bool IsJoinTeacher
        {
            get { return _isJoinTeacher; }
            set { Set(ref _isJoinTeacher, value); }
        }


        /// <summary>
        /// Set after the fresh counts have been copied in, so LoadedAsync skips the status request.
        /// </summary>
        public bool isFromPublish;

        /// <summary>
        /// Page count from the last list response. It stays int.MaxValue until the first response,
        /// so the wheel can keep asking for pages until then.
        /// </summary>
        private int total = int.MaxValue;
        private bool _isCommit;
        private readonly ObservableCollection<QaStatusUser> dataSources = new ObservableCollection<QaStatusUser>();
        /// <summary>
        /// Index of the last requested list page, counted from zero.
        /// </summary>
        private int pageNumber = 0;
        /// <summary>
        /// Owner of this window, captured on load and later used as the owner of the result window,
        /// after this window has closed.
        /// </summary>
        private Window _baseWindow;

        #region Impement IViewClose

        public IViewCloseModel CloseModel { get; set; } = new DefaultCloseModel();

        #endregion


        #region 构造方法
        public QaStatusViewModel(FunctionEntityManager manager)
        {
            _manager = manager;
            // This DispatcherTimer constructor starts the timer at once, so it is stopped right
            // away; LoadedAsync restarts it only once the remaining time is known.
            timer = new DispatcherTimer(TimeSpan.FromMilliseconds(1000), DispatcherPriority.Normal, OnTimerTick, Application.Current.Dispatcher);
            timer.Stop();
        }
        #endregion

        #region LoadedAsync

        /// <summary>
        /// Registers with the manager first, then resolves the services and subscribes to IM. The
        /// timer starts only for a positive SurplusTime, so a task already at zero never counts
        /// down. GetWindow must work here, which requires CustomEvent to be set before load.
        /// </summary>
        public async void LoadedAsync()
        {
            await _manager.AddEntity(this);
            _qAService = AutofacLocator.Current.Resolve<IQAService>();
            _imClient = AutofacLocator.Current.Resolve<IMClient>();
            _imClient.ReceiveMessage += _imClient_ReceiveMessage;
            if (!isFromPublish)
            {
                await GetQaTaskByTaskId();
            }
            if (_surplusTime>0)
                timer.Start();
            IsCloseCompleted = false;
            _baseWindow = GetWindow().Owner;
            AddNewSubmitNum = "";
            DeleteNewSubmitNum = "";
        }

        /// <summary>
        /// IM callbacks are handled on the application dispatcher, so the bound properties and the
        /// windows are touched there. Only System conversations carrying Custom elements with a
        /// TextCommand body whose BizIdentifier is classQA are acted on. Any exception, such as a
        /// failed parse, is logged and dropped.
        /// </summary>
        private void _imClient_ReceiveMessage(Message message)
        {
            Application.Current.Dispatcher.InvokeAsync(() =>
            {
                try
                {
                    if (message.ConvType != TIMConvType.System)
                        return;
                    foreach (var item in message.Elems)
                    {
                        if (item.Type == TIMElemType.Custom)
                        {
                            var customDataInfo = (item as CustomElem).GetData();
                            if (customDataInfo == null)
                                return;
                            if (customDataInfo.Type == Common.IM.Enums.CustomDataType.TextCommand)
                            {
                                var body = customDataInfo.GetBody<IMSysCustomMsg>();
                                if (body.BizIdentifier == "classQA")
                                {
                                    switch (body.Command)
                                    {
                                        case "UPDATE_ANSWER_NUMBER":
                                            var data = body.CustomContent.JsonDeserializeObject<QaTaskStatusMsg>();
                                            // Counts only move forward: a change applies only when
                                            // not-submitted falls or answered rises. Example:
                                            // NoSubmitNum 10 and NotSubmitedNum 7 give -3 and 7;
                                            // HasSubmitNum 3 and AnsweredNum 5 give +2 and 5.
                                            if (int.Parse(NoSubmitNum) > int.Parse(data.NotSubmitedNum))
                                            {
                                                DeleteNewSubmitNum = "-" + (int.Parse(NoSubmitNum) - int.Parse(data.NotSubmitedNum));
                                                NoSubmitNum = data.NotSubmitedNum;
                                            }
                                            if (int.Parse(data.AnsweredNum) > int.Parse(HasSubmitNum))
                                            {
                                                AddNewSubmitNum = "+" + (int.Parse(data.AnsweredNum) - int.Parse(HasSubmitNum));
                                                HasSubmitNum = data.AnsweredNum;
                                                // Only a rise in answered sends the
                                                // ShowQaStatusNumberChange message.
                                                Messenger.Default.Send<object>(null, MessengTokenOfQaUI.ShowQaStatusNumberChange);
                                            }
                                            break;
                                        case "END_ANSWER":
                                            var data2 = body.CustomContent.JsonDeserializeObject<QaTaskStatusMsg>();
                                            // Answering has ended, so the window closes; when
                                            // IsJoinTeacher is set, the result window also opens
                                            // for the task id carried in the message.
                                            CloseModel.Close();
                                            if (IsJoinTeacher)
                                            {
                                                RalneNixHelper.OpenQaResultWin(data2.ClassQATaskId, null);
                                            }
                                            break;
                                        default:
                                            break;
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    ComLogHelper.Error(ex.Message);
                }
            });
        }

        #endregion


        #region 定时器
        /// <summary>
        /// Each tick removes one second. At 10, unless the close has completed, a tip window owned
        /// by this window is shown. At 0 the path depends on IsJoinTeacher. Without it, the task is
        /// ended as an automatic end, and the call is not awaited. With it, the timer stops, the
        /// window closes and the result opens.
        /// </summary>
        private void OnTimerTick(object sender, EventArgs e)
        {
            SurplusTime -= 1;
            if (SurplusTime == 10 && !IsCloseCompleted)
            {
                QaEndTaskTip qaEndTaskTip = AutofacLocator.Current.Resolve<QaEndTaskTip>();
                QaEndTaskTipViewModel qaEndTaskTipViewModel = AutofacLocator.Current.Resolve<QaEndTaskTipViewModel>();
                qaEndTaskTip.RegisterDataContext(qaEndTaskTipViewModel);
                qaEndTaskTipViewModel.SurplusTime = 10;
                qaEndTaskTip.Owner = GetWindow();
                qaEndTaskTip.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                qaEndTaskTip.Show();
            }


            if (SurplusTime == 0)
            {
                if (!IsJoinTeacher)
                {
                    EndTaskId(true);
                    return;
                }
                if (IsJoinTeacher)
                {
                    timer?.Stop();
                    CloseModel.Close();
                    RalneNixHelper.OpenQaResultWin(QaTaskId, null);
                }
            }
        }

        #endregion

        #region 注册命令

        /// <summary>
        /// Command parameters: GetQaUser expects a bool (true for the answered list), and
        /// MouseWheel expects an int where positive values load more.
        /// </summary>
        protected override void RegisterEvent()
        {
            base.RegisterEvent();
            CommandFinishTaskClick = new RelayCommand<object>(FinishTaskClick);
            CommandGetQaUserClick = new RelayCommand<bool>(GetQaUserClick);
            CommandMouseWheel = new RelayCommand<int>(OnMouseWheel);
        }
        #endregion

        #region 命令逻辑
        /// <summary>
        /// Ends the task manually only after the user confirms with the left button.
        /// </summary>
        private void FinishTaskClick(object obj)
        {
            var ownerWindow = GetWindow();
            var result = DialogView.DialogHelper.ShowDialog("结束后学生不能再作答，您确定结束？", ShowButtonFlag.Left | ShowButtonFlag.Right, "立即结束", "取消", ownerWindow);
            if (result == ShowDialogResult.Left)
            {
                EndTaskId(false);
            }
        }

        /// <summary>
        /// Chooses the answered or the not-submitted list, opens the popup, and restarts from page
        /// 0 with an empty list.
        /// </summary>
        private async void GetQaUserClick(bool isCommit)
        {
            _isCommit = isCommit;
            IsStudentListPopOpen = true;
            pageNumber = 0;
            dataSources.Clear();
            await Next(pageNumber);

        }

        /// <summary>
        /// Each positive wheel value requests the next page while pageNumber is below the last
        /// reported page count; the load runs without being awaited.
        /// </summary>
        private void OnMouseWheel(int obj)
        {
            if (obj >= 1)
            {
                if (pageNumber < total)
                {
                    pageNumber += 1;
                    Next(pageNumber);
                }
            }
        }

        #endregion


        #region 获取当前状态
        /// <summary>
        /// Refreshes the countdown and counts from the server; a null status leaves the current
        /// values as they are.
        /// </summary>
        private async Task GetQaTaskByTaskId()
        {
            QaTaskStatusInfo qaTaskStatusInfo = await _qAService.GetQaTaskByTaskId(QaTaskId);
            if (qaTaskStatusInfo == null)
                return;
            SurplusTime = qaTaskStatusInfo.SurplusTime;
            NoSubmitNum = qaTaskStatusInfo.NotSubmittedNum;
            HasSubmitNum = qaTaskStatusInfo.SubmittedNum;
        }
        #endregion
        #region 结束考问
        /// <summary>
        /// Stops the countdown while the end request runs. After a successful end, or after any
        /// automatic end, the result window opens owned by the captured base window and this window
        /// closes.
        /// </summary>
        private async Task EndTaskId(bool isAutoEnd)
        {
            timer?.Stop();
            // 手动结束失败时任务仍在进行：提示后继续倒计时（到时的结束由服务器按时间处理）
            if (!await _qAService.EndQaTaskByTaskId(QaTaskId, isAutoEnd) && !isAutoEnd)
            {
                DialogView.DialogHelper.ShowDialog("结束失败，请重试", ShowButtonFlag.OnlyYes, "确定", "确定", GetWindow());
                timer?.Start();
                return;
            }
            var qaResultView = AutofacLocator.Current.Resolve<QaResultView>();
            RalneNixHelper.OpenQaResultWin(QaTaskId, _baseWindow);
            CloseModel.Close();
        }
        #endregion

        /// <summary>
        /// Appends one page of names. Numbering continues from the current count, so with 20 rows
        /// the next page starts at 21. A null or empty page adds nothing.
        /// </summary>
        private async Task Next(int pagenum)
        {
            var result = await GetQaUserList(pagenum);
            if (result == null || !result.Any())
            {
                return;
            }
            
             int orderIndex = dataSources.Count + 1;
            foreach (var quaUserInfo in result)
            {
                var one = new QaStatusUser();
                one.Number = orderIndex.ToString();
                one.UserName = quaUserInfo.JoinerName;
                DataSources.Add(one);
                orderIndex ++;
            }

        }

        /// <summary>
        /// Sets the popup count and title from TotalElements and sets total from TotalPages before
        /// copying the page's entries; a null response changes none of them.
        /// </summary>
        private async Task<IEnumerable<QaUserInfo>> GetQaUserList(int pagenum = 0)
        {
            var pageQaUserInfo = await _qAService.GetQaUserList(QaTaskId, _isCommit, pagenum);
            if (pageQaUserInfo == null)
            {
                return null;
            }
            StudentCount = pageQaUserInfo.TotalElements.ToString();

            if (_isCommit)
                StudentListPopTitle = "已作答名单("+ StudentCount + ")";
            else
                StudentListPopTitle = "未提交名单(" + StudentCount + ")";

            List<QaUserInfo> qaUserInfos = new List<QaUserInfo>();
            total = (int)pageQaUserInfo.TotalPages;
            foreach (var item in pageQaUserInfo.Content)
            {
                qaUserInfos.Add(item);
            }
            return qaUserInfos;
        }

        #region IViewCloseCompleted

        public bool IsCloseCompleted { get; set; }
        /// <summary>
        /// Returning false means this view model never cancels a close.
        /// </summary>
        public bool IsCancelCloseView()
        {
            return false;
        }

        /// <summary>
        /// Stops the timer, leaves the manager and drops the IM handler, so a closed window gets no
        /// ticks or messages; setting IsCloseCompleted also suppresses the ten-second tip.
        /// </summary>
        public void CloseCompleted()
        {
            timer.Stop();
            _manager.RemoveEntity(this);
            _imClient.ReceiveMessage -= _imClient_ReceiveMessage;
            IsCloseCompleted = true;
        }


        #endregion

        #region 自定义窗口事件

        public Action<QaEventInfo> CustomEvent { get; set; }

        /// <summary>
        /// Same lookup as in the publishing dialog: the view answers through the callback, and the
        /// result stays null when no CustomEvent is set.
        /// </summary>
        public Window GetWindow()
        {
            Window resultwindow = null;
            QaEventInfo eventInfo = new QaEventInfo
            {
                Key = "GetWindow",
                GetWindow = (window) => { resultwindow = window; }
            };
            CustomEvent?.Invoke(eventInfo);
            return resultwindow;
        }
        #endregion

        #region IFunctionEntity

        /// <summary>
        /// Lets FunctionEntityManager close this window through the same close model the view uses.
        /// </summary>
        public void CloseEntity()
        {
            CloseModel?.Close();
        }

        #endregion
    }
}
