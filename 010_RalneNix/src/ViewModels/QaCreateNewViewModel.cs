/*
 * Backs the dialog where a teacher sets up and publishes a classroom question task: question type,
 * answer option count, time limit in minutes, and the course, chapter and classes it goes to.
 * LoadedAsync resolves IQAService, sets the defaults and asks the service for a recent task id,
 * which LookOverClick later uses to open a results window. Course and class choices come from a
 * modal picker and are written both to this object and to the static RalneNixHelper state.
 * PublishTask builds a QaTaskInfo from these fields, opens a shared status window on success, then
 * closes this dialog. Window lookups go through the CustomEvent callback that the view supplies.
 */
using Autofac;
using Common.CustomControls.MultiComboBox;
using Common.Log;
using Common.Mvvm;
using Common.Mvvm.Extensions;
using Common.Mvvm.Model;
using Common.ServiceLocator;
using DialogView;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using RalneNix.Enums;
using RalneNix.Models;
using RalneNix.Services;
using RalneNix.Views;

namespace RalneNix.ViewModels
{
    public class QaCreateNewViewModel : VModelBase, IViewLoaded, IViewClose, IViewClosing, IViewCloseCompleted
    {
        private QuestionType _questionType;
        private int _optionNum;
        private string _inputMinute;
        private bool _isFromCourseLive;
        private string _courseInfo;
        private string _classInfo;
        private bool _hasRecentlyTask;
        /// <summary>
        /// Task id from GetHasEndQaTaskAsync, kept for LookOverClick; it stays null when the
        /// service returns nothing.
        /// </summary>
        private string _recentlyTaskId;
        private QaSourceType _qaSourceType;

        private IQAService _qAService;

        /// <summary>
        /// Holds the open results window so that repeated clicks reuse one instance; it is reset to
        /// null when that window closes.
        /// </summary>
        private QaResultView _qaResultView;
        public Models.CourseInfo Course { get; set; }
        private List<ClassInfo> _classInfos;
        public List<ClassInfo> Classes { get { return _classInfos; } set { _classInfos = value; } }
        public string ChapterId { get; set; }
        public string GroupId { get; set; }
        public string LiveId { get; set; }

        /// <summary>
        /// Also sets IsFromCourseLive, which is true only for QaSourceType.Live, so bindings that
        /// depend on it follow the source type.
        /// </summary>
        public QaSourceType QaSourceType
        {
            get { return _qaSourceType; }
            set
            {
                _qaSourceType = value;
                if (_qaSourceType == QaSourceType.Live)
                {
                    IsFromCourseLive = true;
                }
                else
                {
                    IsFromCourseLive = false;
                }
            }
        }
        /// <summary>
        /// 是否有最近发布的任务（未关闭看结果）
        /// </summary>
        public bool HasRecentlyTask
        {
            get { return _hasRecentlyTask; }
            set { Set(() => HasRecentlyTask, ref _hasRecentlyTask, value); }
        }


        public QuestionType QuestionType
        {
            get { return _questionType; }
            set { Set(() => QuestionType, ref _questionType, value); }
        }

        public int OptionNum
        {
            get { return _optionNum; }
            set { Set(() => OptionNum, ref _optionNum, value); }
        }
        public string InputMinute
        {
            get { return _inputMinute; }
            set { Set(() => InputMinute, ref _inputMinute, value); }
        }
        public bool IsFromCourseLive
        {
            get { return _isFromCourseLive; }
            set { Set(() => IsFromCourseLive, ref _isFromCourseLive, value); }
        }

        public string CourseInfo
        {
            get { return _courseInfo; }
            set { Set(() => CourseInfo, ref _courseInfo, value); }
        }
        public string ClassInfo
        {
            get { return _classInfo; }
            set { Set(() => ClassInfo, ref _classInfo, value); }
        }
        public ICommand CommandQuestionTypeClick { get; set; }
        public ICommand CommandSetOptionClick { get; set; }

        public ICommand CommandSetCourseInfoClick { get; set; }

        public ICommand CommandPublishClick { get; set; }
        public ICommand CommandLookOverClick { get; set; }

        public IViewCloseModel CloseModel { get; set; } = new DefaultCloseModel();



        public QaCreateNewViewModel()
        {

        }

        /// <summary>
        /// Runs when the view loads. The service is resolved here rather than in the constructor,
        /// so any command that uses _qAService must run after load. Defaults are a single-select
        /// question, 4 options and "3" minutes.
        /// </summary>
        public async void LoadedAsync()
        {
            _qAService = AutofacLocator.Current.Resolve<IQAService>();
            QuestionType = QuestionType.SingleSelect;
            OptionNum = 4;
            InputMinute = "3";
            string taskId = await GetHasEndQaTaskAsync();
            // A null or empty id means there is no recent task, so HasRecentlyTask is false and
            // _recentlyTaskId keeps its old value.
            if (string.IsNullOrEmpty(taskId))
            {
                HasRecentlyTask = false;
            }
            else
            {
                HasRecentlyTask = true;
                _recentlyTaskId = taskId;
            }
            // Called after the await, so the class text is built only once the task lookup has
            // finished.
            SetCouseClassInfo();
            
        }

        protected override void RegisterEvent()
        {
            base.RegisterEvent();
            CommandQuestionTypeClick = new RelayCommand<QuestionType>(QuestionTypeClick);
            CommandSetOptionClick = new RelayCommand<bool>(SetOptionClick);
            CommandSetCourseInfoClick = new RelayCommand<object>(SetCourseInfoClick);
            CommandPublishClick = new RelayCommand<object>(PublishClick); ;
            CommandLookOverClick = new RelayCommand<object>(LookOverClick);
        }

        void QuestionTypeClick(QuestionType questionType)
        {
            QuestionType = questionType;
        }

        /// <summary>
        /// Keeps OptionNum between 2 and 8. For example, at 8 an add click only shows a notice and
        /// returns, and at 2 a remove click does the same; from the default 4, one add gives 5.
        /// </summary>
        void SetOptionClick(bool isAdd)
        {
            if (isAdd)
            {
                if (OptionNum == 8)
                {
                    Window win = GetWindow();
                    DialogHelper.ShowDialog("最多支持8个选项", ShowButtonFlag.OnlyYes, "确定", "确定",win, "提示");
                    return;
                }
                OptionNum++;
            }
            else
            {
                if (OptionNum == 2)
                {
                    Window win = GetWindow();
                    DialogHelper.ShowDialog("至少支持2个选项", ShowButtonFlag.OnlyYes, "确定", "确定", win, "提示");
                    return;
                }
                OptionNum--;
            }
        }


        /// <summary>
        /// Opens the course and class picker as a modal child of this window and waits for it to
        /// close. Only an OK result changes any state; any other result leaves everything as it
        /// was.
        /// </summary>
        void SetCourseInfoClick(object obj)
        {
            QaCourseClassSelectView classView = AutofacLocator.Current.Resolve<QaCourseClassSelectView>();
            QaCourseClassSelectViewModel viewModel = AutofacLocator.Current.Resolve<QaCourseClassSelectViewModel>();
            classView.RegisterDataContext(viewModel);
            classView.Owner = GetWindow();
            classView.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            viewModel.WinTitle = "选择发布班级";
            viewModel.IsTbWin = false;
            classView.ShowDialog();
            if (viewModel.QaDialogResult == QaDialogResult.OK)
            {
                if(viewModel.SelectCourseVersion != null)
                {
                    // The chained assignment stores the selected course both in the shared helper
                    // and in Course, which PublishTask reads for CourseId.
                    RalneNixHelper.SelectCourse = Course = viewModel.SelectCourseVersion;
                }
                if(viewModel.SelectClasses != null)
                {
                     // The shared class list is cleared before it is refilled, so it holds only
                     // the latest selection. Each item's Tag must hold a boxed int, because it is
                     // cast to PersonNum.
                     RalneNixHelper.ClassIds.Clear();
                    foreach (MultiCbxBaseData multiCbxBase in viewModel.SelectClasses)
                    {
                        ClassInfo classInfo = new ClassInfo()
                        {
                            Id = multiCbxBase.ID,
                            Name = multiCbxBase.ViewName,
                            PersonNum = (int)multiCbxBase.Tag
                        };
                        RalneNixHelper.ClassIds.Add(classInfo);
                    }
                }
                SetCouseClassInfo();
                CourseInfo = viewModel.CourseChapterStr;
                // When no chapter is selected, ChapterId becomes null and that null is passed on
                // to the published task.
                ChapterId = viewModel.SelectChapter?.Id;
                RalneNixHelper.SelectChapter = viewModel.SelectChapter;
            }
        }

        /// <summary>
        /// Any exception from PublishTask, including a failed int.Parse of the minute text or a
        /// service error, is caught here and shown in a dialog; this dialog then stays open because
        /// CloseModel.Close is never reached.
        /// </summary>
        async void PublishClick(object obj)
        {
            try
            {
                await PublishTask();
            }
            catch (Exception ex)
            {
                DialogHelper.ShowDialog("发布失败：" + ex.Message, ShowButtonFlag.OnlyYes, "确定", "确定", GetWindow(), "提示");
            }
        }

        void LookOverClick(object obj)
        {
            // Only one results window exists at a time. Its Closed handler clears the field so
            // that the next click builds a new one; otherwise the existing window is restored from
            // minimized and brought to the front.
            if (_qaResultView == null)
            {
                _qaResultView = AutofacLocator.Current.Resolve<QaResultView>();
                _qaResultView.Init(_recentlyTaskId);
                _qaResultView.Closed += (sender, args) => { _qaResultView = null; };
                Window win = GetWindow();
                _qaResultView.Owner = win;
                _qaResultView.Show();
            }
            else
            {
                _qaResultView.WindowState = WindowState.Normal;
                _qaResultView.Activate();
            }
        }
        /// <summary>
        /// 获取最近一次发布的课堂测试的任务Id
        /// </summary>
        /// <returns></returns>
        private async Task<string> GetHasEndQaTaskAsync()
        {
            return await _qAService.GetHasEndQaTask();
        }


        /// <summary>
        /// 发布任务
        /// </summary>
        private async Task PublishTask()
        {
            // Builds the task from the current bindings. ExpiredTime comes from the minute text,
            // for example "3" becomes 3.
            QaTaskInfo taskInfo = new QaTaskInfo();
            taskInfo.Source = _qaSourceType;
            taskInfo.ExpiredTime = int.Parse(_inputMinute);
            taskInfo.GroupId = GroupId;
            taskInfo.LiveInfoId = LiveId;
            taskInfo.QuestionType = _questionType;
            List<string> answerOps = new List<string>();
            // A judge question always gets the two fixed options 对 and 错 and ignores OptionNum;
            // other types take their options from the helper based on OptionNum.
            if (_questionType == QuestionType.Judge)
            {
                answerOps.Add("对");
                answerOps.Add("错");
            }
            else
            {
                answerOps = CommonHelper.GetAnserOptionByCount(_optionNum);
            }
            taskInfo.AnswerOptions = answerOps;
            if (Course != null)
            {
                taskInfo.CourseId = Course.Id;
            }
            List<string> classIds = new List<string>();
            // Class ids come from Classes, not from RalneNixHelper.ClassIds.
            foreach(var item in Classes)
            {
                classIds.Add(item.Id);
            }
            taskInfo.ClassIds = classIds;
            taskInfo.ChapterId = ChapterId;
            QaTaskStatusInfo taskStatus = await _qAService.PublishQaTask(taskInfo);
            // The status window is static and shared, so it is created only when publishing
            // returned a status and no status window is already open. Its fields are seeded from
            // the returned counts, remaining time and task id.
            if (taskStatus != null && RalneNixHelper.qaStatusView == null)
            {
                RalneNixHelper.qaStatusView = AutofacLocator.Current.Resolve<QaStatusView>();
                RalneNixHelper.qaStatusViewModel = AutofacLocator.Current.Resolve<QaStatusViewModel>();
                RalneNixHelper.qaStatusView.RegisterDataContext(RalneNixHelper.qaStatusViewModel);
                RalneNixHelper.qaStatusViewModel.CustomEvent = RalneNixHelper.qaStatusView.ReceiveQaEventInfo;
                RalneNixHelper.qaStatusViewModel.SurplusTime = taskStatus.SurplusTime;
                RalneNixHelper.qaStatusViewModel.NoSubmitNum = taskStatus.NotSubmittedNum;
                RalneNixHelper.qaStatusViewModel.HasSubmitNum = taskStatus.SubmittedNum;
                RalneNixHelper.qaStatusViewModel.isFromPublish = true;
                RalneNixHelper.qaStatusViewModel.QaTaskId = taskStatus.TaskId;
                // Clearing the shared reference on close lets a later publish create a fresh
                // status window.
                RalneNixHelper.qaStatusView.Closed += (sender, args) => { RalneNixHelper.qaStatusView = null; };
                // The status window is owned by this dialog's owner, not by this dialog, so it can
                // stay open after CloseModel.Close below closes the dialog.
                RalneNixHelper.qaStatusView.Owner = GetWindow().Owner;
                RalneNixHelper.qaStatusView.Show();

            }
            CloseModel.Close();
        }


        /// <summary>
        /// 设置课程班级的展示信息
        /// </summary>
        private void SetCouseClassInfo()
        {
            // Joins class names with 、, for example "A" and "B" give "A、B". An empty list leaves
            // ClassInfo unchanged.
            for (int i = 0; i < _classInfos.Count; i++)
            {
                if (i == 0)
                {
                    ClassInfo = _classInfos[i].Name;
                }
                else
                {
                    ClassInfo = ClassInfo + "、" + _classInfos[i].Name;
                }
            }
        }


        #region 窗体关闭相关
        public bool IsCloseCompleted { get; set; } = false;

        public bool IsCancelCloseView()
        {
            return false;
        }

        public void CloseCompleted()
        {
            IsCloseCompleted = true;
        }

        #endregion

        public Action<QaEventInfo> CustomEvent { get; set; }
        /// <summary>
        /// 获取当前窗体对象
        /// </summary>
        /// <returns></returns>
        public Window GetWindow()
        {
            // Sends a GetWindow request through CustomEvent, and the view answers by calling the
            // callback with its window. The result is null unless a handler runs that callback
            // during the Invoke.
            Window window = null;
            QaEventInfo viewEvent = new QaEventInfo()
            {
                Key = QaEventInfo.GetWindowKey,
                GetWindow = (temp) => { window = temp; }
            };
            CustomEvent?.Invoke(viewEvent);
            return window;
        }
    }
}
