/*
 * Holds the teacher's current course, version, chapter and class selection, and keeps one instance
 * of each question-and-answer window in static properties. Each window's Closed handler sets its
 * property back to null, so a later call either creates a new window or restores and activates the
 * existing one. OpenQaByTeacherAsync first asks IQAService for the running task id. It then
 * decides from the source type whether the modal course/class dialog is needed, may push a
 * sync-start to the service, and hands off to OpenQaWindow. OpenQaWindow opens the create window,
 * the status window or the latest result window. RegisterQAType must have been applied to the
 * container behind AutofacLocator.Current before any of these Resolve calls run.
 */
using System;
using System.Threading.Tasks;
using Autofac;
using Common.CommonLibrary.FunctionControl;
using Common.Mvvm.Extensions;
using Common.ServiceLocator;
using CommonLibrary.CefSharp;
using RalneNix.BoundObjects;
using RalneNix.Enums;
using RalneNix.Models;
using RalneNix.Services;
using RalneNix.ViewModels;
using RalneNix.Views;
using DialogView;
using Common.ServiceWeb;
using System.Collections.Generic;
using System.Windows.Media.Imaging;

namespace RalneNix {
    public static class RalneNixHelper {
        /// <summary>
        /// Reassigned by GetCurrentTask, GetCurrentTaskById and GetHasEndQaTaskAsync, each of which
        /// resolves IQAService again on every call.
        /// </summary>
        static IQAService qAService = null;
        /// <summary>
        /// SelectCourse, SelectVersion and SelectChapter are filled from the course/class dialog
        /// when it returns OK. Together with a non-empty ClassIds they count as "lesson info
        /// already known", and the dialog is then skipped.
        /// </summary>
        public static CourseInfo SelectCourse;
        public static CourseInfo SelectVersion;
        public static Chapter SelectChapter;
        /// <summary>
        /// Passed on to the create view model as its CourseInfo text, and overwritten whenever the
        /// dialog returns OK.
        /// </summary>
        public static string CourseChapterStr;

        /// <summary>
        /// This list is only ever cleared and refilled, never replaced. The create view model keeps
        /// a reference to it through Classes, so it sees later selections.
        /// </summary>
        public static List<ClassInfo> ClassIds=new List<ClassInfo>();

        /// <summary>
        /// OpenSelectCourseAndClassView hands this field, not the dialog result, to its openAction
        /// callback.
        /// </summary>
        public static SelectCourseClassInfo SelectCourseClassInfo;

        /// <summary>
        /// 白板本地保存路径
        /// </summary>
        public static string LocalSavePath;
        private static bool isWhiteBordOpen = false;
        /// <summary>
        /// The setter raises WhiteboardOpenStatusChanged only when the value actually changes, so
        /// assigning the same value twice fires nothing. OpenQaUnLine attaches the main window to
        /// its parent only while this is true.
        /// </summary>
        public static bool IsWhiteBordOpen
        {
            get { return isWhiteBordOpen; }
            set
            {
                if (isWhiteBordOpen != value)
                {
                    isWhiteBordOpen = value;
                    WhiteboardOpenStatusChanged?.Invoke(value);
                }
            }
        }


        /// <summary>
        /// WorkAddress, UserHeaderImage and UserName are copied into the save dialog's view model
        /// by OpenCourseClassSelectForWhiteBoardSave, so they must be set before that dialog opens.
        /// </summary>
        public static string WorkAddress { get; set; }
        public static BitmapImage UserHeaderImage;

        public static string UserName;

        /// <summary>
        /// Subscribers receive the new value of IsWhiteBordOpen after the backing field has been
        /// updated.
        /// </summary>
        public static event Action<bool>  WhiteboardOpenStatusChanged;

        /// <summary>
        /// 以下为DI的注入
        /// </summary>
        /// <param name="builder"></param>
        public static ContainerBuilder RegisterQAType(this ContainerBuilder builder) {
            // Unless marked otherwise, each registration is per-dependency. Every Resolve in this
            // class therefore gets a fresh window or view model.
            builder.RegisterType<QAService>().As<IQAService>();
            builder.RegisterType<QaMainViewModel>();
            builder.RegisterType<QaCourseClassSelectViewModel>();
            builder.RegisterType<QaCreateNewViewModel>();
            builder.RegisterType<QaNewViewModel>();
            // A single shared instance: every status window created in OpenQaWindow gets the same
            // view model object and keeps its earlier state until the properties are set again.
            builder.RegisterType<QaStatusViewModel>().SingleInstance();
            builder.RegisterType<QaAnswerViewModel>();
            builder.RegisterType<QaEndTaskTipViewModel>();
            // One model per lifetime scope, with property injection that tolerates circular
            // references between the resolved components.
            builder.RegisterType<QaAnswerModel>().InstancePerLifetimeScope().PropertiesAutowired(PropertyWiringOptions.AllowCircularDependencies);
            // Every resolve of AbstractServiceBase returns the same DefaultServiceClient instance.
            builder.RegisterType<DefaultServiceClient>().As<Common.ServiceWeb.AbstractServiceBase>().SingleInstance();

            builder.RegisterCefSharpHandel();
            // The bound objects get their public properties filled by the container after
            // construction.
            builder.RegisterType<QaResultBoundObject>().PropertiesAutowired();
            builder.RegisterType<QaBoundObject>().PropertiesAutowired();
            builder.RegisterType<QaResultView>();
            builder.RegisterType<QaCreateNewView>();
            builder.RegisterType<QaNewView>();
            builder.RegisterType<QaStatusView>();
            builder.RegisterType<QaEndTaskTip>();
            builder.RegisterType<QaCourseClassSelectView>();
            builder.RegisterType<QaMainView>();

            builder.RegisterType<QaMainBoundObject>().PropertiesAutowired();


            // Returns the same builder so the call can be chained with other registrations.
            return builder;
        }

        #region QaAnswerWin
        /// <summary>
        /// The answer window that was shown last. ShowQaAnswerViewDialog reads it to decide whether
        /// to hide or re-show instead of creating another one.
        /// </summary>
        public static QaAnswerView QaWindow { get; set; } = null;

        //问答窗口数据model
        private static QaAnswerModel _model = null;

        /// <summary>
        /// Lazily builds the model with the parameterless constructor. It shares _model with
        /// GetQaModel, so whichever runs first decides which constructor is used.
        /// </summary>
        public static QaAnswerModel QaModel
        {
            get { return _model ?? (_model = new QaAnswerModel()); }
        }

        //获取问答窗口数据model
        public static QaAnswerModel GetQaModel(QaSourceType stype = QaSourceType.Live)
        {
            // The source type only matters on the first creation. For example, once QaModel has
            // been read, GetQaModel(any type) returns that existing model unchanged.
            if (_model == null)
            {
                _model = new QaAnswerModel(stype);
            }
            return _model;
        }

        /// <summary>
        /// 弹出问答窗口
        /// </summary>
        /// <param name="modalqa">初始化窗口数据</param>
        /// <param name="ownerWindow">所属父窗口</param>
        /// <param name="modelAction">窗口数据model中的内容的参数值</param>
        public static void ShowQaAnswerViewDialog(QaAnswerModel modalqa = null, System.Windows.Window ownerWindow = null, Action<QaAnswerViewModel> modelAction = null)
        {
            // isNew becomes true only when a model was passed and neither the hide nor the inner
            // case ended the call. A null modalqa always opens a window with a fresh
            // QaAnswerModel.
            bool isNew = false;

            if (modalqa != null)
            {
                switch (modalqa.Qashowtype)
                {
                    // QaHide drops the reference without closing the window, so the next call
                    // builds a new one. The check further down then returns without opening
                    // anything.
                    case QaShowType.QaHide:
                        QaWindow = null;
                        break;
                }

                switch (modalqa.Qashowtypepop)
                {
                    // QaInner never creates a window. If one exists it is hidden, and otherwise
                    // the combined check below returns.
                    case QaShowType.QaInner:
                        if (QaWindow != null)
                        {
                            QaWindow.Hide();//避免多次点击问答内嵌，出现多个问答窗口情况
                            return;
                        }
                        break;
                    // QaPop re-shows an existing window. Only when none exists does the call go on
                    // to build one that uses the passed model.
                    case QaShowType.QaPop:
                        if (QaWindow != null) //重复点击弹出框重复显示
                        {
                            QaWindow.Show();
                            return;
                        }
                        break;
                }

                // Example: Qashowtype QaHide with Qashowtypepop QaPop and no window reaches here
                // and returns without opening. Qashowtypepop QaPop with any other Qashowtype goes
                // on to create a window.
                if (modalqa.Qashowtype == QaShowType.QaHide || modalqa.Qashowtypepop == QaShowType.QaInner)
                {
                    modalqa = null;
                    return;
                }

                isNew = true;
            }

            QaAnswerViewModel viewModel = new QaAnswerViewModel
            {
                QaModel = isNew ? modalqa : new QaAnswerModel()
            };
            QaAnswerView window = new QaAnswerView();
            // The window is handed to SetFunctionEntity before the data context is attached and
            // before it is shown.
            SetFunctionEntity(window);
            // The reference is stored before Show, so a repeated call already sees this window.
            QaWindow = window;
            window.RegisterDataContext(viewModel);

            // With an owner the window centres on it. Without one it centres on the screen and
            // stays topmost.
            if (ownerWindow != null)
            {
                window.Owner = ownerWindow;
                window.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;

            }
            else
            {
                window.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                window.Topmost = true;
            }
            // modelAction runs after the data context and placement are set and before UpdatePos,
            // so changes it makes to the view model are in place for UpdatePos and the first show.
            if (modelAction != null)
            {
                modelAction(viewModel);
            }
            viewModel.UpdatePos();
            window.Show();
        }
        #endregion

        #region 创建问答

        /// <summary>
        /// The create, status and result windows below are each reset to null by their own Closed
        /// handler.
        /// </summary>
        public static QaNewView qaCreateNewView { get; set; } = null;
        public static QaNewViewModel qaCreateNewViewModel { get; set; } = null;

        public static QaStatusView qaStatusView { get; set; } = null;
        public static QaStatusViewModel qaStatusViewModel { get; set; } = null;

        public static QaResultView qaResultView { get; set; } = null;

        #endregion

        /// <summary>
        /// 手机端发起问答按钮所触发的方法
        /// </summary>
        /// <param name="qaSourceType"></param>
        /// <param name="parenWin"></param>
        /// <param name="isJoinTeacher"></param>
        /// <param name="groupId"></param>
        /// <param name="liveId"></param>
        /// <param name="courseDesignCourseId"></param>
        /// <param name="courseDesignChapterId"></param> 
        /// 
        public static async  Task OpenQaByTeacherAsync(QaSourceType qaSourceType,
                                        System.Windows.Window parenWin = null, bool isJoinTeacher = false,
                                        string groupId = null, string liveId = null, string courseDesignCourseId = null, string courseDesignChapterId = null)
        {
            // A null task id is treated below as "no running task".
            string qaTaskId= await GetCurrentTask();

            bool showCourseClassSlectWin = false;
            bool isOpenQa = false;
            string title = null;
            bool isTbWin = false;
            bool isSyn = false;

            // MoreModel and WiteBoard always ask for the lesson. DoubleTeach asks too, but a
            // joining teacher gets the sync title and IsTbWin. Live and any other value open the
            // QA window directly.
            switch (qaSourceType)
            {
                case QaSourceType.MoreModel:
                case QaSourceType.WiteBoard:
                    showCourseClassSlectWin = true;
                    title = "打开上课课程和班级";
                    isTbWin = false;
                    break;
                case QaSourceType.DoubleTeach:
                    if (isJoinTeacher)
                    {
                        title = "同步为我的班级开启课堂问答";
                        isTbWin = true;
                        showCourseClassSlectWin = true;
                    }
                    else
                    {
                        showCourseClassSlectWin = true;
                        title = "打开上课课程和班级";
                        isTbWin = false;
                    }
                    break;
                case QaSourceType.Live:
                default://手机
                    isOpenQa = true;
                    break;
            }

            if (showCourseClassSlectWin)
            {
                // If a course, a chapter and at least one class are already chosen, the dialog is
                // skipped and the QA window opens straight away.
                if (SelectCourse != null && ClassIds.Count != 0 && SelectChapter != null)//先判断主功能是否已有上课信息，若有则不再弹出上课课程班级选择
                {
                    showCourseClassSlectWin = false;
                    isOpenQa = true;
                }
                // For a joining teacher with no task from the service, the id stored on QaModel is
                // used instead (its getter creates the model if needed). isSyn is set only when
                // the dialog was skipped and an id was found. The stored id is then cleared, so it
                // is used only once.
                if(isTbWin && qaTaskId == null)
                {
                    if (QaModel != null)
                    {
                        qaTaskId = QaModel.QaTaskId;
                        // Example: DoubleTeach with isJoinTeacher and a complete selection, where
                        // the service returns null and QaModel.QaTaskId holds an id. The dialog is
                        // skipped, isOpenQa and isSyn become true, and that id is used for the
                        // status window.
                        if (!showCourseClassSlectWin && qaTaskId != null)
                        {
                            isSyn = true;
                        }
                        QaModel.QaTaskId = null;
                    }
                }
            }

            //课程管理和双师host都需要要提前选择上课课程班级
            //（课程管理是通过"开启课堂问答"按钮来选择
            //  双师正常为同步开启问答发起，若点击刷新（调用了打开问答的接口）按钮则会触发"开启课堂问答"，需选择上课课程班级）
            if (showCourseClassSlectWin)
            {
                // ShowDialog below blocks until the user closes the dialog, and the result is read
                // afterwards.
                QaCourseClassSelectView courseClassWin = Autofac.ResolutionExtensions.Resolve<QaCourseClassSelectView>(AutofacLocator.Current);
                QaCourseClassSelectViewModel viewModel = Autofac.ResolutionExtensions.Resolve<QaCourseClassSelectViewModel>(AutofacLocator.Current);
                courseClassWin.RegisterDataContext(viewModel);
                if (parenWin != null)
                {
                    courseClassWin.Owner = parenWin;
                    courseClassWin.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                }
                else
                {
                    courseClassWin.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                    courseClassWin.Topmost = true;
                }
                viewModel.WinTitle = title;
                viewModel.IsTbWin = isTbWin;
                viewModel.QaTaskId = qaTaskId;
                viewModel.IsForLoginOpen = false;
                viewModel.IsShowClassSelect = true;
                viewModel.IsShowCheckForOpenCourse = false;
                courseClassWin.ShowDialog();
                if (viewModel.QaDialogResult == QaDialogResult.OK)
                {
                    if (viewModel.SelectCourseVersion != null)
                    {
                        SelectCourse = viewModel.SelectCourse;
                    }
                    if (viewModel.SelectCourseVersion != null)
                    {
                        SelectVersion = viewModel.SelectCourseVersion;
                    }
                    // Each class's Tag is unboxed to int. A null Tag throws NullReferenceException
                    // and a non-int Tag throws InvalidCastException.
                    if (viewModel.SelectClasses != null)
                    {
                        ClassIds.Clear();
                        foreach (var item in viewModel.SelectClasses)
                        {
                            ClassInfo c = new ClassInfo
                            {
                                Id = item.ID,
                                Name = item.ViewName,
                                PersonNum = (int)item.Tag
                            };
                            ClassIds.Add(c);
                        }
                    }
                    // The chapter and course text are overwritten on OK even when the dialog left
                    // them null.
                    SelectChapter = viewModel.SelectChapter;
                    CourseChapterStr = viewModel.CourseChapterStr;
                    isOpenQa = true;
                }
                else
                {
                    // A cancelled dialog opens nothing.
                    isOpenQa = false;
                }
            }

            //双师参与老师点击了师生互动问答按钮，并且有默认发起问答的任务id连接
            if (isSyn)
            {
                //将发起问答状态同步给互动老师
                QaTaskCourseInfo arg = new QaTaskCourseInfo();
                if (arg.ClassIds == null)
                {
                    arg.ClassIds = new List<string>();
                }
                foreach (var item in ClassIds)
                {
                    arg.ClassIds.Add(item.Id);
                }
                // Reads SelectVersion.Id, so a version must already have been chosen by an earlier
                // selection.
                arg.CourseId = SelectVersion.Id;
                arg.ClassQATaskId = qaTaskId;
                var iQAService = Autofac.ResolutionExtensions.Resolve<IQAService>(AutofacLocator.Current);
                if (iQAService != null)
                {
                   // The sync start is awaited before the QA window opens.
                   await  iQAService.SynStart(arg);
                }
            }

            if (isOpenQa)
            {
                // OpenQaWindow is async void, so this call is not awaited and errors inside it do
                // not reach this method's Task.
                OpenQaWindow(qaSourceType, parenWin, isJoinTeacher, groupId, liveId, qaTaskId, courseDesignCourseId, courseDesignChapterId);
            }
            else
            {
                return;
            }
        }
        /// <summary>
        /// Resolves the service afresh each time and returns the running task id reported by
        /// GetQaTask.
        /// </summary>
        public static async Task<string> GetCurrentTask()
        {
            qAService = Autofac.ResolutionExtensions.Resolve<IQAService>(AutofacLocator.Current);
            return await qAService.GetQaTask();
        }
        public static async Task<QaTaskStatusInfo> GetCurrentTaskById(string Id)
        {
            qAService = Autofac.ResolutionExtensions.Resolve<IQAService>(AutofacLocator.Current);
            return await qAService.GetQaTaskByTaskId(Id);
        }

        /// <summary>
        /// With no task id, a main teacher gets the create window and a joining teacher gets the
        /// latest ended result. With a task id, the status window opens. Example: qaTaskId "" with
        /// isJoinTeacher false gives the create window.
        /// </summary>
        private static async void OpenQaWindow(QaSourceType qaSourceType,
                                        System.Windows.Window parenWin = null, bool isJoinTeacher = false,
                                        string groupId = null, string liveId = null, string qaTaskId = null, string courseDesignCourseId = null, string courseDesignChapterId = null)
        {
            bool openCreate = false;
            bool openStatus = false;
            if (string.IsNullOrEmpty(qaTaskId) && !isJoinTeacher)//发起问答
            {
                openCreate = true;
            }
            else if (string.IsNullOrEmpty(qaTaskId))//以往问答记录
            {
                // Fire-and-forget: OpenRecentlyQaInfo is async void and runs on its own after this
                // call.
                OpenRecentlyQaInfo(parenWin);
            }
            else//问答开始状态简介
            {
                openStatus = true;
            }

            if (openCreate)
            {
                // An existing create window is only re-owned, restored and activated. The new
                // group, live and course-design ids are not applied to it.
                if (qaCreateNewView == null)
                {
                    qaCreateNewView = Autofac.ResolutionExtensions.Resolve<QaNewView>(AutofacLocator.Current);
                    qaCreateNewViewModel = Autofac.ResolutionExtensions.Resolve<QaNewViewModel>(AutofacLocator.Current);
                    qaCreateNewView.RegisterDataContext(qaCreateNewViewModel);
                    qaCreateNewViewModel.Course = SelectCourse;
                    if (SelectChapter != null)
                    {
                        qaCreateNewViewModel.ChapterId = SelectChapter.Id;
                    }
                    // Passes the shared list itself, so the create view model sees later changes
                    // to ClassIds.
                    qaCreateNewViewModel.Classes = ClassIds;
                    qaCreateNewViewModel.LiveId = liveId;
                    if (courseDesignCourseId != null)
                    {
                        qaCreateNewViewModel.CourseDesignCourseId = courseDesignCourseId;
                    }
                    if (courseDesignChapterId != null)
                    {
                        qaCreateNewViewModel.CourseDesignChapterId = courseDesignChapterId;
                    }
                    qaCreateNewViewModel.GroupId = groupId;
                    qaCreateNewViewModel.QaSourceType = qaSourceType;
                    qaCreateNewViewModel.CourseInfo = CourseChapterStr;
                    // Events raised by the view model are routed to the view's ReceiveQaEventInfo.
                    qaCreateNewViewModel.CustomEvent = qaCreateNewView.ReceiveQaEventInfo;
                    qaCreateNewView.Closed += (sender, args) =>
                    {
                        qaCreateNewView = null;
                    };
                    // With an owner, no startup location is set here. Without one, the window
                    // centres on the screen.
                    if (parenWin != null)
                        qaCreateNewView.Owner = parenWin;
                    else
                    {
                        qaCreateNewView.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                    }
                    qaCreateNewView.Show();
                    qaCreateNewView.Activate();
                }
                else
                {
                    if (parenWin != null)
                    {
                        qaCreateNewView.Owner = parenWin;
                    }
                    qaCreateNewView.WindowState = System.Windows.WindowState.Normal;
                    qaCreateNewView.Activate();
                }
            }
            if (openStatus)
            {
                // Properties are set only when the window is created. Because the view model is a
                // single instance, a reused window keeps the task id it was opened with.
                if (qaStatusView == null)
                {
                    qaStatusView = Autofac.ResolutionExtensions.Resolve<QaStatusView>(AutofacLocator.Current);
                    qaStatusViewModel = Autofac.ResolutionExtensions.Resolve<QaStatusViewModel>(AutofacLocator.Current);
                    qaStatusView.RegisterDataContext(qaStatusViewModel);
                    qaStatusViewModel.CustomEvent = qaStatusView.ReceiveQaEventInfo;
                    qaStatusViewModel.IsJoinTeacher = isJoinTeacher;
                    qaStatusViewModel.isFromPublish = false;
                    qaStatusViewModel.QaTaskId = qaTaskId;

                    qaStatusView.Closed += (sender, args) =>
                    {
                        qaStatusView = null;
                    };
                    if (parenWin != null)
                        qaStatusView.Owner = parenWin;
                    qaStatusView.Show();
                }
                else
                {
                    if (parenWin != null)
                    {
                        qaStatusView.Owner = parenWin;
                    }
                    qaStatusView.WindowState = System.Windows.WindowState.Normal;
                    qaStatusView.Activate();
                }
            }
        }

        #region 问答结果
        /// <summary>
        /// Asks the service for an ended task. A null or empty id shows a notice that a joining
        /// teacher must wait for the main teacher to start QA. Otherwise it opens that task's
        /// result.
        /// </summary>
        private static async void OpenRecentlyQaInfo(System.Windows.Window window)
        {
            string taskId = await GetHasEndQaTaskAsync();
            if (string.IsNullOrEmpty(taskId))
            {
                DialogHelper.ShowDialog("您当前是参与老师，请等待主讲老师发起课堂问答后才能使用此功能。",
                    ShowButtonFlag.OK, "确定", "确定", null, "提示");
                return;
            }
            OpenQaResultWin(taskId, window);
        }

        public static void OpenQaResultWin(string qaTaskId, System.Windows.Window window = null)
        {
            // Any open result window is closed first, so at most one result window exists and it
            // always shows the latest task id.
            if (qaResultView != null)
            {
                qaResultView.Close();
                qaResultView = null;
            }
            if (qaResultView == null)
            {
                qaResultView = Autofac.ResolutionExtensions.Resolve<QaResultView>(AutofacLocator.Current);
                // Init receives the task id before the window is shown.
                qaResultView.Init(qaTaskId);
                qaResultView.Closed += (sender, args) =>
                {
                    qaResultView = null;
                };
                if (window != null)
                {
                    qaResultView.Owner = window;
                    qaResultView.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                }
                else
                {
                    qaResultView.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;

                }
                qaResultView.Show();
            }
        }

        /// <summary>
        /// Closing also triggers the Closed handler, which clears the same property.
        /// </summary>
        public static void CloseQaResultWin()
        {
            if (qaResultView != null)
            {
                qaResultView.Close();
                qaResultView = null;
            }
        }
        /// <summary>
        /// Returns the id that GetHasEndQaTask reports. OpenRecentlyQaInfo treats null or empty as
        /// "none".
        /// </summary>
        private static async Task<string> GetHasEndQaTaskAsync()
        {
            qAService = Autofac.ResolutionExtensions.Resolve<IQAService>(AutofacLocator.Current);
            return await qAService.GetHasEndQaTask();
        }
        #endregion

        #region 问答互动

        public static QaMainView qaMainView { get; set; } = null;
        public static QaMainViewModel qaMainViewModel { get; set; } = null;

        public static SelectCourseKnowledge curKnowledge = null;
        public static Action<SelectCourseKnowledge> M_Action_SelectCourseKnowledge = null;
        public static bool isSelectKnowledgeChange = false;
        /// <summary>
        /// Keeps one main QA window. It is attached to the parent only when a parent is given and
        /// the whiteboard is open. Otherwise a new window centres on the screen.
        /// </summary>
        public static void OpenQaUnLine(System.Windows.Window parenWin = null)
        {
            if (qaMainView == null)
            {
                qaMainView = Autofac.ResolutionExtensions.Resolve<QaMainView>(AutofacLocator.Current);
                qaMainViewModel = Autofac.ResolutionExtensions.Resolve<QaMainViewModel>(AutofacLocator.Current);
                qaMainViewModel.CustomEvent = qaMainView.ReceiveQaEventInfo;
                qaMainView.RegisterDataContext(qaMainViewModel);
                // Init runs after the data context is attached and before the window is shown.
                qaMainView.Init();
                qaMainView.Closed += (sender, args) =>
                {
                    qaMainView = null;
                };
                //需要上课课程或者课程班级时如此操作
                if (parenWin != null && IsWhiteBordOpen)
                {
                    qaMainView.Owner = parenWin;
                    qaMainView.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                }
                else
                {
                    qaMainView.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                }
                qaMainView.Show();
                qaMainView.Activate();
            }
            else
            {
                // A reused window also becomes topmost when it is attached. Without a parent or an
                // open whiteboard, its previous owner is left unchanged.
                if (parenWin != null && IsWhiteBordOpen)
                {
                    qaMainView.Owner = parenWin;
                    qaMainView.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                    qaMainView.Topmost = true;
                }
                qaMainView.WindowState = System.Windows.WindowState.Normal;
                qaMainView.Activate();
            }
        }
        #endregion

        #region 打开上课课程和班级
        /// <summary>
        /// When staysOpen is false and course, chapter and classes are already chosen, openAction
        /// runs at once with no dialog. staysOpen true always shows the modal dialog.
        /// completedCheck is given to the dialog to validate the selection.
        /// </summary>
        public static void OpenSelectCourseAndClassView(System.Windows.Window parentWin, SelectCourseClassInfo selectInfo, bool staysOpen, 
            Func<SelectCourseClassInfo, System.Windows.Window,  bool> completedCheck, Action<SelectCourseClassInfo, System.Windows.Window> openAction)
        {
            if (!staysOpen && SelectCourse != null)
            {
                // The null-conditional Count gives null for a null list, and null > 0 is false.
                if (ClassIds?.Count > 0 && SelectChapter != null)
                {
                    openAction?.Invoke(SelectCourseClassInfo, parentWin);
                    return;
                }
            }
            QaCourseClassSelectView courseClassWin = Autofac.ResolutionExtensions.Resolve<QaCourseClassSelectView>(AutofacLocator.Current);
            QaCourseClassSelectViewModel viewModel = Autofac.ResolutionExtensions.Resolve<QaCourseClassSelectViewModel>(AutofacLocator.Current);
            courseClassWin.RegisterDataContext(viewModel);
            if (parentWin != null)
            {
                courseClassWin.Owner = parentWin;
                courseClassWin.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            }
            else
            {
                courseClassWin.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                courseClassWin.Topmost = true;
            }
            viewModel.WinTitle = "打开上课课程和班级";
            viewModel.IsTbWin = false;
            viewModel.IsForLoginOpen = false;
            viewModel.IsShowClassSelect = true;
            viewModel.IsShowCheckForOpenCourse = false;
            viewModel.SelectCompletedCheck = completedCheck;
            courseClassWin.ShowDialog(); 
            // OK copies the dialog result into the static selection, exactly as
            // OpenQaByTeacherAsync does, and then calls openAction. On cancel openAction is never
            // called.
            if (viewModel.QaDialogResult == QaDialogResult.OK)
            {
                if (viewModel.SelectCourseVersion != null)
                {
                    SelectCourse = viewModel.SelectCourse;
                }
                if (viewModel.SelectCourseVersion != null)
                {
                    SelectVersion = viewModel.SelectCourseVersion;
                }
                if (viewModel.SelectClasses != null)
                {
                    ClassIds.Clear();
                    foreach (var item in viewModel.SelectClasses)
                    {
                        ClassInfo c = new ClassInfo
                        {
                            Id = item.ID,
                            Name = item.ViewName,
                            PersonNum = (int)item.Tag
                        };
                        ClassIds.Add(c);
                    }
                }
                SelectChapter = viewModel.SelectChapter;
                CourseChapterStr = viewModel.CourseChapterStr;
                openAction?.Invoke(SelectCourseClassInfo, parentWin);
            }
            else
            {
                return; 
            }
        }
        #endregion

        /// <summary>
        /// Does nothing when no main window exists. Topmost is applied 100 ms after the owner
        /// change, and the method is async void, so callers do not wait for that delay.
        /// </summary>
        public static async void SetQaMainViewOwer(bool hasOwer, System.Windows.Window owerWin =null)
        {
            if (qaMainView != null)
            {
                if (hasOwer)
                {
                    qaMainView.Owner = owerWin;
                    qaMainView.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                    await Task.Delay(100);
                    qaMainView.Topmost = true;
                }
                else
                {
                    qaMainView.Owner = null;
                    await Task.Delay(100);
                    qaMainView.Topmost = false;
                }
            }
        }

        /// <summary>
        /// After this, OpenQaByTeacherAsync and OpenSelectCourseAndClassView show the dialog again.
        /// CourseChapterStr and SelectCourseClassInfo are left as they are.
        /// </summary>
        public static void ClearCourseClassData()
        {
            SelectCourse = null;
            SelectVersion = null;
            SelectChapter = null;
            ClassIds.Clear();
        }

        /// <summary>
        /// 设置为独立窗口并具有同类型窗口大小联动功能
        /// </summary>
        /// <param name="window"></param>
        public static void SetFunctionEntity(System.Windows.Window window)
        {
            // A new WindowFunctionEntity is resolved for each window and bound to it with a null
            // second argument.
            var entity = Autofac.ResolutionExtensions.Resolve<WindowFunctionEntity>(AutofacLocator.Current);
            entity.SetWindow(window, null);
        }

        #region 教师系统点击问答登录到页面后打开上课课程班级选择窗口
        /// <summary>
        /// Non-modal Show: this method returns at once, and the choice reaches the caller only
        /// through OpenOkAction. The static selection is not updated here.
        /// </summary>
        public static void OpenCourseClassSelectForLogin(System.Windows.Window parenWin, Action<SelectCourseClassInfo> action = null)
        {
            QaCourseClassSelectView courseClassWin = Autofac.ResolutionExtensions.Resolve<QaCourseClassSelectView>(AutofacLocator.Current);
            QaCourseClassSelectViewModel viewModel = Autofac.ResolutionExtensions.Resolve<QaCourseClassSelectViewModel>(AutofacLocator.Current);
            courseClassWin.RegisterDataContext(viewModel);
            if (parenWin != null)
            {
                courseClassWin.Owner = parenWin;
                courseClassWin.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            }
            else
            {
                courseClassWin.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                courseClassWin.Topmost = true;
            }
            viewModel.IsIcoVisibility = System.Windows.Visibility.Collapsed;
            viewModel.WinTitle = "您现在需要打开课程吗？";
            viewModel.OpenCourseTitle = "自动打开课程目录已关联的PPT课件、板书笔记";
            viewModel.IsTbWin = false;
            viewModel.IsForLoginOpen = true;
            viewModel.IsShowClassSelect = true;
            viewModel.IsShowCheckForOpenCourse = true;
            viewModel.IsOpenAndDownd = true;
            viewModel.OpenOkAction = action;
            courseClassWin.Show();
        }
        #endregion

        #region 教师系统点击白板功能后打开选择课程目录窗口
        /// <summary>
        /// Same non-modal dialog as the login variant, but class selection is hidden and
        /// IsForLoginOpen is false.
        /// </summary>
        public static void OpenCourseClassSelectForWhiteBoard(System.Windows.Window parenWin, Action<SelectCourseClassInfo> action = null)
        {
            QaCourseClassSelectView courseClassWin = Autofac.ResolutionExtensions.Resolve<QaCourseClassSelectView>(AutofacLocator.Current);
            QaCourseClassSelectViewModel viewModel = Autofac.ResolutionExtensions.Resolve<QaCourseClassSelectViewModel>(AutofacLocator.Current);
            courseClassWin.RegisterDataContext(viewModel);
            if (parenWin != null)
            {
                courseClassWin.Owner = parenWin;
                courseClassWin.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            }
            else
            {
                courseClassWin.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                courseClassWin.Topmost = true;
            }
            viewModel.IsIcoVisibility = System.Windows.Visibility.Collapsed;
            viewModel.WinTitle = "请选择课程目录";
            viewModel.OpenCourseTitle = "自动打开课程目录已关联的PPT课件、板书笔记";
            viewModel.IsTbWin = false;
            viewModel.IsForLoginOpen = false;
            viewModel.IsShowClassSelect = false;
            viewModel.IsShowCheckForOpenCourse = true;
            viewModel.IsOpenAndDownd = true;
            viewModel.OpenOkAction = action;
            courseClassWin.Show();
        }

        #endregion

        #region 教师系统点击白板功能后打开选择课程目录窗口(保存)
        /// <summary>
        /// Opens the dialog in save mode with cloud upload as the default. The local-save and
        /// upload callbacks are handed to the view model, which decides when to call them, along
        /// with the user name, header image and work address held in the static fields.
        /// </summary>
        public static void OpenCourseClassSelectForWhiteBoardSave(System.Windows.Window parenWin,
                                                                  Action<string, string> localSaveAction = null,
                                                                  Action<SelectCourseClassInfo> uploadAction = null)
        {
            QaCourseClassSelectView courseClassWin = Autofac.ResolutionExtensions.Resolve<QaCourseClassSelectView>(AutofacLocator.Current);
            QaCourseClassSelectViewModel viewModel = Autofac.ResolutionExtensions.Resolve<QaCourseClassSelectViewModel>(AutofacLocator.Current);
            courseClassWin.RegisterDataContext(viewModel);
            if (parenWin != null)
            {
                courseClassWin.Owner = parenWin;
                courseClassWin.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            }
            else
            {
                courseClassWin.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                courseClassWin.Topmost = true;
            }
            viewModel.IsIcoVisibility = System.Windows.Visibility.Collapsed;
            viewModel.WinTitle = "保存";
            viewModel.IsTbWin = false;
            viewModel.IsForLoginOpen = false;
            viewModel.IsForSave = true;
            viewModel.SaveType = RalneNix.Enums.SaveType.UploadToCloud;
            viewModel.IsShowClassSelect = false;
            viewModel.IsShowCheckForOpenCourse = true;
            viewModel.IsOpenAndDownd = true;
            viewModel.SaveWhiteBoardAction = localSaveAction;
            viewModel.UploadWhiteBoardAction = uploadAction;
            viewModel.UserHeaderImage = UserHeaderImage;
            viewModel.UserName = UserName;
            viewModel.WorkUnit = WorkAddress;
            courseClassWin.Show();
        }
        #endregion
    }
}
