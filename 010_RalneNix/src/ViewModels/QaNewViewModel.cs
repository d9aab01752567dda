/*
 * Drives the dialog where a question task is set up and published. LoadedAsync resolves
 * IQAService, fills in defaults and checks for a recently ended task. The commands then change the
 * question type, the option count (2 to 8), or the course and class selection, which is written
 * both here and into the shared RalneNixHelper state. PublishClick builds a QaTaskInfo from these
 * values, sends it through IQAService, opens the shared status window with the returned counts and
 * closes this dialog. GetWindow reaches the hosting window only through CustomEvent, so the view
 * must set that callback before any command that shows a dialog.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Autofac;
using Common.CommonLibrary.Extensions;
using Common.CustomControls.MultiComboBox;
using Common.Log;
using Common.Mvvm;
using Common.Mvvm.Extensions;
using Common.Mvvm.Model;
using Common.ServiceLocator;
using DialogView;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using RalneNix.Enums;
using RalneNix.Models;
using RalneNix.Services;
using RalneNix.Views;
using ClassInfo = RalneNix.Models.ClassInfo;

namespace RalneNix.ViewModels
{
    public class QaNewViewModel : VModelBase, IViewLoaded, IViewModel, IViewClose, IViewClosing, IViewCloseCompleted
    {
        #region 属性

        /// <summary>
        /// Course of the task; the selection dialog replaces it, and PublishTask sends its Id as
        /// CourseId only when the source is not Live.
        /// </summary>
        public CourseInfo Course { get; set; }

        private List<ClassInfo> _classInfos;
        /// <summary>
        /// This class only reads the list: PublishTask takes each entry's Id as a class id when the
        /// source is not Live.
        /// </summary>
        public List<ClassInfo> Classes
        {
            get { return _classInfos; }
            set { _classInfos = value; }
        }

        /// <summary>
        /// Set from the chapter chosen in the selection dialog, or null when none was chosen; sent
        /// as the task chapter for non-Live sources.
        /// </summary>
        public string ChapterId { get; set; }

        /// <summary>
        /// GroupId and LiveId are copied into the task unchanged for every source.
        /// </summary>
        public string GroupId { get; set; }

        public string LiveId { get; set; }

        /// <summary>
        /// The two course-design ids replace the course and chapter only for Live tasks, and only
        /// when they are non-empty.
        /// </summary>
        public string CourseDesignCourseId { get; set; }

        public string CourseDesignChapterId { get; set; }

        /// <summary>
        /// 是否从培训课堂求答界面打开 
        /// </summary>
        private bool _isFromCourseLive;

        /// <summary>
        /// 求答来源
        /// </summary>
        private QaSourceType _qaSourceType;
        
        /// <summary>
        /// Setting the source also keeps IsFromCourseLive in step: it is true only for Live and
        /// false for every other value.
        /// </summary>
        public QaSourceType QaSourceType
        {
            get { return _qaSourceType; }
            set
            {
                _qaSourceType = value;
                if (_qaSourceType == QaSourceType.Live)
                    IsFromCourseLive = true;
                else
                    IsFromCourseLive = false;
            }
        }

        private string _courseInfo;

        private string _classInfo;

        private QuestionType _questionType;

        private int _optionNum;

        /// <summary>
        /// Answer time as text. PublishTask parses it with int.Parse into ExpiredTime, so
        /// non-numeric text makes publishing throw, and PublishClick then shows the exception
        /// message.
        /// </summary>
        private string _inputMinute;

        /// <summary>
        /// 是否有最近结束任务
        /// </summary>
        private bool _hasRecentlyTask;
        /// <summary>
        /// True when the load-time query returned a non-empty task id; LookOverClick then opens
        /// that task's result.
        /// </summary>
        public bool HasRecentlyTask
        {
            get { return _hasRecentlyTask; }
            set { Set(ref _hasRecentlyTask, value); }
        }

        public QuestionType QuestionType
        {
            get { return _questionType; }
            set { Set(ref _questionType, value); }
        }


        public int OptionNum
        {
            get { return _optionNum; }
            set { Set(ref _optionNum, value); }
        }
        

        public string InputMinute
        {
            get { return _inputMinute; }
            set { Set(ref _inputMinute, value); }
        }

        public bool IsFromCourseLive
        {
            get { return _isFromCourseLive; }
            set { Set(ref _isFromCourseLive, value); }
        }

        public string CourseInfo
        {
            get { return _courseInfo; }
            set { Set(ref _courseInfo, value); }
        }

        public string ClassInfo
        {
            get { return _classInfo; }
            set { Set(ref _classInfo, value); }
        }

        public ICommand CommandQuestionTypeClick { get; set; }

        public ICommand CommandSetOptionClick { get; set; }

        public ICommand CommandSetCourseInfoClick { get; set; }

        public ICommand CommandPublishClick { get; set; }

        public ICommand CommandLookOverClick { get; set; }
        #endregion

        /// <summary>
        /// Resolved in LoadedAsync. GetHasEndQaTaskAsync and PublishTask both use it, so they
        /// depend on the view having loaded first.
        /// </summary>
        private IQAService _qAService;

        /// <summary>
        /// Id of the recently ended task, kept for LookOverClick; it stays null when none exists.
        /// </summary>
        private string _recentlyTaskId;

        #region 构造方法
        public QaNewViewModel()
        {
        }
        #endregion

        #region LoadedAsync

        /// <summary>
        /// Resolves the service first because GetHasEndQaTaskAsync uses it, then sets the defaults:
        /// single-choice type, 4 options and "3" as the time text. The class summary is built last,
        /// after the awaited query.
        /// </summary>
        public async void LoadedAsync()
        {
            _qAService = AutofacLocator.Current.Resolve<IQAService>();
            QuestionType = QuestionType.Select;
            OptionNum = 4;
            InputMinute = "3";
            string taskId = await GetHasEndQaTaskAsync();
            if (string.IsNullOrEmpty(taskId))
            {
                //没有最近任务
                HasRecentlyTask = false;
            }
            else
            {
                HasRecentlyTask = true;
                _recentlyTaskId = taskId;
            }
            SetCouseClassInfo();
        }
        #endregion

        #region 注册命令

        /// <summary>
        /// Binds each command to its handler. The typed RelayCommands expect the XAML parameter to
        /// be a QuestionType, a bool (true adds an option) or any object.
        /// </summary>
        protected override void RegisterEvent()
        {
            base.RegisterEvent();
            CommandQuestionTypeClick = new RelayCommand<QuestionType>(QuestionTypeClick);
            CommandSetOptionClick = new RelayCommand<bool>(SetOptionClick);
            CommandSetCourseInfoClick = new RelayCommand<object>(SetCourseInfoClick);
            CommandPublishClick = new RelayCommand<object>(PublishClick);
            CommandLookOverClick = new RelayCommand<object>(LookOverClick);
        }

        #endregion

        #region 命令逻辑

        private void QuestionTypeClick(QuestionType questionType)
        {
            QuestionType = questionType;
        }

        /// <summary>
        /// Keeps OptionNum between 2 and 8. With 8 options an add shows a dialog and changes
        /// nothing, and with 2 a remove does the same; from the default 4, an add gives 5.
        /// </summary>
        private void SetOptionClick(bool isAdd)
        {
            if (isAdd)
            {
                if (OptionNum == 8)
                {
                    DialogHelper.ShowDialog("最多支持8个选项", ShowButtonFlag.Right, "确定", "确定", GetWindow());
                    return;
                }
                else
                {
                    OptionNum += 1;
                }
            }
            else
            {
                if (OptionNum == 2)
                {
                    DialogHelper.ShowDialog("至少支持2个选项", ShowButtonFlag.Right, "确定", "确定", GetWindow());
                    return;
                }
                else
                {
                    OptionNum -= 1;
                }
            }
        }



        /// <summary>
        /// Opens the course and class picker modally, owned by and centered on this dialog. Only an
        /// OK result changes state: a chosen course replaces Course and
        /// RalneNixHelper.SelectCourse, a chosen class list replaces RalneNixHelper.ClassIds
        /// entirely, and the chapter is copied even when it is null.
        /// </summary>
        private void SetCourseInfoClick(object obj)
        {
            var view = AutofacLocator.Current.Resolve<QaCourseClassSelectView>();
            var viewModel = AutofacLocator.Current.Resolve<QaCourseClassSelectViewModel>();
            view.RegisterDataContext(viewModel);
            view.Owner = GetWindow();
            view.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            viewModel.WinTitle = "打开上课课程和班级";
            viewModel.IsTbWin = false;
            viewModel.IsForLoginOpen = false;
            viewModel.IsShowClassSelect = true;
            viewModel.IsShowCheckForOpenCourse = false;
            view.ShowDialog();
            if (viewModel.QaDialogResult == QaDialogResult.OK)
            {
                if (viewModel.SelectCourseVersion != null)
                {
                    RalneNixHelper.SelectCourse = Course = viewModel.SelectCourseVersion;
                }
                if (viewModel.SelectClasses != null)
                {
                    // Clearing first keeps classes from an earlier selection out of the shared
                    // list.
                    RalneNixHelper.ClassIds.Clear();

                    foreach (var classInfo in viewModel.SelectClasses)
                    {
                        // Tag must hold a boxed int head count, otherwise the cast throws;
                        // PersonNum feeds the total that SetCouseClassInfo shows.
                        ClassInfo qaClassInfo = new ClassInfo
                        {
                            Id = classInfo.ID,
                            Name = classInfo.ViewName,
                            PersonNum = (int)classInfo.Tag
                        };
                        RalneNixHelper.ClassIds.Add(qaClassInfo);
                    }
                }
                // Runs after the shared list is refilled, so the summary text reflects the new
                // classes.
                SetCouseClassInfo();
                CourseInfo = viewModel.CourseChapterStr;
                ChapterId = viewModel.SelectChapter?.Id;
                RalneNixHelper.SelectChapter = viewModel.SelectChapter;
            }
        }

        /// <summary>
        /// Any exception from PublishTask, such as a failed parse of InputMinute or a service
        /// error, is shown in a dialog. The dialog then stays open because PublishTask never
        /// reaches CloseModel.Close.
        /// </summary>
        private async void PublishClick(object obj)
        {
            try
            {
                await PublishTask();
            }
            catch (Exception ex)
            {
                DialogHelper.ShowDialog(ex.Message, ShowButtonFlag.Right, "确定", "确定", GetWindow());
            }
        }

        private void LookOverClick(object obj)
        {
            // Passes a null owner window; _recentlyTaskId is null if the load found no ended task.
            RalneNixHelper.OpenQaResultWin(_recentlyTaskId, null);
        }

        #endregion
        /// <summary>
        /// 获取是否有最近结束的考问
        /// </summary>
        /// <returns></returns>
        private async Task<string> GetHasEndQaTaskAsync()
        {
            return await _qAService.GetHasEndQaTask();
        }

        /// <summary>
        /// Maps the dialog state to a QaTaskInfo. Every type other than Judge is sent as
        /// MultiSelect; Judge gets two fixed answers, and the other types get the options that
        /// CommonHelper generates for OptionNum (4 by default).
        /// </summary>
        private async Task PublishTask()
        {
            QaTaskInfo taskInfo = new QaTaskInfo();
            taskInfo.Source = _qaSourceType;
            taskInfo.ExpiredTime = int.Parse(_inputMinute);
            taskInfo.GroupId = GroupId;
            taskInfo.LiveInfoId = LiveId;
            taskInfo.QuestionType = _questionType;
            if (_questionType != QuestionType.Judge)
            {
                taskInfo.QuestionType = QuestionType.MultiSelect;
            }


            List<string> options = new List<string>();
            if (_questionType == QuestionType.Judge)
            {
                options.Add("对");
                options.Add("错");
            }
            else
            {
                options = CommonHelper.GetAnserOptionByCount(_optionNum);
            }
            taskInfo.AnswerOptions = options;
            // Non-Live tasks take course, classes and chapter from this dialog's selection. Live
            // tasks take them only from the course-design ids, and only from those that are
            // non-empty.
            if (taskInfo.Source != QaSourceType.Live)
            {
                if (Course != null)
                {
                    taskInfo.CourseId = Course.Id;
                }

                List<string> classIdLis = new List<string>();
                foreach (var ClassID in Classes)
                {
                    classIdLis.Add(ClassID.Id);
                }
                taskInfo.ClassIds = classIdLis;
                taskInfo.ChapterId = ChapterId;
            }
            else
            {
                if (!string.IsNullOrEmpty(CourseDesignCourseId))
                    taskInfo.CourseId = CourseDesignCourseId;
                if (!string.IsNullOrEmpty(CourseDesignChapterId))
                    taskInfo.ChapterId = CourseDesignChapterId;
            }

            QaTaskStatusInfo qaTaskStatusInfo = await _qAService.PublishQaTask(taskInfo);
            // The status window is a single shared instance. It is created only when the service
            // returned a status and none is open, and its Closed handler clears the shared
            // reference so a later publish can open a new one.
            if (qaTaskStatusInfo != null && RalneNixHelper.qaStatusView == null)
            {
                RalneNixHelper.qaStatusView = AutofacLocator.Current.Resolve<QaStatusView>();
                RalneNixHelper.qaStatusViewModel = AutofacLocator.Current.Resolve<QaStatusViewModel>();
                //View层注入DataContext(ViewModel)
                RalneNixHelper.qaStatusView.RegisterDataContext(RalneNixHelper.qaStatusViewModel);
                // Hands the view's event receiver to the status view model, so that its GetWindow
                // can return this window.
                RalneNixHelper.qaStatusViewModel.CustomEvent = RalneNixHelper.qaStatusView.ReceiveQaEventInfo;
                RalneNixHelper.qaStatusViewModel.SurplusTime = qaTaskStatusInfo.SurplusTime;
                RalneNixHelper.qaStatusViewModel.NoSubmitNum = qaTaskStatusInfo.NotSubmittedNum;
                RalneNixHelper.qaStatusViewModel.HasSubmitNum = qaTaskStatusInfo.SubmittedNum;
                // isFromPublish makes the status view model keep these counts instead of
                // requesting them again on load.
                RalneNixHelper.qaStatusViewModel.isFromPublish = true;
                RalneNixHelper.qaStatusViewModel.QaTaskId = qaTaskStatusInfo.TaskId;
                RalneNixHelper.qaStatusView.Closed += (sender, args) =>
                {
                    RalneNixHelper.qaStatusView = null;
                };

                // Owned by this dialog's owner, because this dialog closes right after.
                RalneNixHelper.qaStatusView.Owner = GetWindow().Owner;
                RalneNixHelper.qaStatusView.Show();
            }
            // Closes this dialog after every completed publish, including when the service
            // returned null or a status window was already open.
            CloseModel.Close();
        }

        /// <summary>
        /// Builds the class summary from RalneNixHelper.ClassIds: names joined by 、, cut to 23
        /// characters plus ..., and then the head count appended, so the count survives the cut.
        /// Example: classes A (30 people) and B (25 people) give A、B(共55个人).
        /// </summary>
        private void SetCouseClassInfo()
        {
            int peopleNum = 0;
            for (int i = 0; i < RalneNixHelper.ClassIds.Count; i++)
            {
                if (i == 0)
                    ClassInfo = RalneNixHelper.ClassIds[i].Name;
                else
                    ClassInfo = ClassInfo + "、" + RalneNixHelper.ClassIds[i].Name;
                peopleNum += RalneNixHelper.ClassIds[i].PersonNum;
            }

            if (ClassInfo?.Length > 23)
            {
                ClassInfo = ClassInfo.Substring(0, 23) + "...";
            }

            if (!string.IsNullOrEmpty(ClassInfo))
            {
                ClassInfo += $"(共{peopleNum}个人)";
            }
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
        public void CloseCompleted()
        {
            IsCloseCompleted = true;
        }

        #endregion


        #region Impement IViewClose

        public IViewCloseModel CloseModel { get; set; } = new DefaultCloseModel();

        #endregion

        #region 自定义窗口事件

        public Action<QaEventInfo> CustomEvent { get; set; }

        /// <summary>
        /// Asks the view for its window by invoking CustomEvent with the key GetWindow and a
        /// callback that stores the answer. The result is null when no CustomEvent is set or the
        /// handler never calls the callback.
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
    }
}
