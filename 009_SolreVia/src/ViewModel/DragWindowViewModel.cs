/*
 * Builds and holds the view models behind the drag window's feature buttons. Most of them are a
 * concrete panel wrapped in one or more wrapper panels. It also holds the login flags that those
 * wrappers and the view bind to. Loaded and Login call GetPanelUsed before InitUsed, because
 * IsMoreUsed is computed from the IsUsed values of the proxies in _calcUsedPanelModels. Login sets
 * IsDrarerenUser before IsDrarerenAndTeacher, and it adds the classroom-assess proxy to that list
 * only for users who pass both checks; LoginOut clears the flags and removes the proxy again. The
 * multi-screen model lives in a static field shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common.Model.Login;
using Common.ServiceLocator;
using Common.ServiceWeb;
using Mvvm.Common;
using SolreVia.Common;
using SolreVia.Common.DoubleScreen;
using SolreVia.Services;
using SolreVia.ViewModel.ControlModel;
using SolreVia.ViewModel.PanelModel;
using SolreVia.ViewModel.PanelModel.ClassRoomAttendance;
using SolreVia.ViewModel.PanelModel.Decorator;
using SolreVia.ViewModel.PanelModel.UsedCalcService;

namespace SolreVia.ViewModel
{
    public class DragWindowViewModel : ViewModelBase, IModelLoaded
    {
        private bool _isDrarerenUser;
        private bool _isTeacher;
        /// <summary>
        /// Recomputed by SetIsDrarerenTeacher each time Login or LoginOut changes IsDrarerenUser,
        /// so it holds IsDrarerenUser combined with the org check.
        /// </summary>
        private bool _IsDrarerenAndTeacher;

        /// <summary>
        /// 拖动区
        /// </summary>
        public DragWindow DragWindow { get; }

        /// <summary>
        /// 是否是平台环境中的教师，只有该类型用户会被记录统计鉴权
        /// </summary>
        public bool IsDrarerenAndTeacher
        {
            get { return _IsDrarerenAndTeacher; }
            set { SetProperty(ref _IsDrarerenAndTeacher, value); }
        }

        /// <summary>
        /// 是否是教师，限制使用点名功能
        /// </summary>
        public bool IsTeacher
        {
            get { return _isTeacher; }
            set { SetProperty(ref _isTeacher, value); }
        }

        /// <summary>
        /// 是否多功能面板应该展开,是否所有的功能都已经使用过
        /// </summary>
        public bool IsMoreUsed
        {
            // Starts true, which matches GetMoreUsed on the empty list before any login, since
            // TrueForAll returns true when a list has no elements.
            get { return _isMoreUsed; }
            set { SetProperty(ref _isMoreUsed, value); }
        }

        /// <summary>
        /// 是不是平台环境
        /// </summary>
        public bool IsDrarerenUser
        {
            get { return _isDrarerenUser; }
            set { SetProperty(ref _isDrarerenUser, value); }
        }

        /// <summary>
        /// 是否调入统计次数统计模块的值
        /// </summary>
        private bool _isMoreUsed = true;

        /// <summary>
        /// 课堂点名模块
        /// </summary>
        public AbstractPanelModel ClassRoomAttendanceModel { get; set; }

        /// <summary>
        /// 课堂激励模块
        /// </summary>
        public UsedProxyPanelModel ClassRoomAssessModel { get; set; }

        /// <summary>
        /// 课程设计模块
        /// </summary>
        public AbstractPanelModel CourseDesignModel { get; set; }

        public BubbleControlModel BubbleModel { get; } = new BubbleControlModel();

        /// <summary>
        /// 多屏控制模块
        /// </summary>
        public MultiControlPanelModel MultiControlPanelModel
        {
            get { return _multiControlPanelModel; }
            set { SetProperty(ref _multiControlPanelModel, value); }
        }

        /// <summary>
        /// 直播
        /// </summary>
        public AbstractPanelModel LivePanelModel { get; set; }

        /// <summary>
        /// 双师课堂
        /// </summary>
        public AbstractPanelModel DoubleTeacherPanelModel { get; set; }

        /// <summary>
        /// 课堂问答
        /// </summary>
        public AbstractPanelModel ClassRoomQuestionPanelModel { get; set; }

        /// <summary>
        /// 班级答疑
        /// </summary>
        public AbstractPanelModel ClassAnswerPanelModel { get; set; }

        /// <summary>
        /// 手机控制
        /// </summary>
        public AbstractPanelModel MobileControlPanelModel { get; set; }


        /// <summary>
        /// 用于统计次数的模型列表
        /// </summary>
        private List<UsedProxyPanelModel> _calcUsedPanelModels = new List<UsedProxyPanelModel>();

        /// <summary>
        /// Static, so every DragWindowViewModel reads and writes the same multi-screen model, and
        /// its ControlType carries over to a new instance; Init reads that earlier ControlType to
        /// decide whether to reopen the thumbnail windows.
        /// </summary>
        private static MultiControlPanelModel _multiControlPanelModel = new MultiControlPanelModel();



        /// <summary>
        /// Each property is given the outermost wrapper, not the inner panel, so the OpenCommand a
        /// view binds to belongs to that wrapper.
        /// </summary>
        public DragWindowViewModel(DragWindow dragWindow)
        {
            DragWindow = dragWindow;

           // One service instance is handed to the usage proxy around the classroom-assess panel,
           // which is the only proxy that Login adds to _calcUsedPanelModels.
           AbstractUsedService service= new UserAndTimeLimitService(30);
            ClassRoomAttendanceModel = CreateClassRoomAttendanceModel();

            ClassRoomAssessModel = new UsedProxyPanelModel(new ClassRoomAssessPanelModel(this), this, service);
            // CourseDesignModel is read when OpenAction runs, not when the action is assigned, so
            // the lambda below opens whatever model the property holds at that moment.
            CourseDesignModel =
                new LoginPanelModel(this,
                    new ApplyLecturerPanelModel(this, new CourseDesignPanelModel()));
            // 问答的选课窗口里"打开课程设计"走白板的课程设计入口
            RalneNix.CourseDesignOpenHelper.OpenAction = () => CourseDesignModel.Open(null);
            LivePanelModel = new LoginPanelModel(this, new ApplyLecturerPanelModel(this, new LivePanelModel()));

            DoubleTeacherPanelModel =
                new LoginPanelModel(this, new ApplyLecturerPanelModel(this, new DoubleTeacherPanelModel()));

            ClassRoomQuestionPanelModel = CreateClassRoomQuestionModel();

            ClassAnswerPanelModel =
                new LoginPanelModel(this,
                    new ApplyLecturerPanelModel(this, new ClassAnswerPanelModel(this)));

            MobileControlPanelModel = CreateMobileControlPanelModel();
        }

        /// <summary>
        /// 创建课堂问答模型
        /// </summary>
        /// <returns></returns>
        private AbstractPanelModel CreateClassRoomQuestionModel()
        {
            AbstractPanelModel newModel = new ClassRoomQuestionPanelModel(this);

            // Wrapped from the inside out: the question panel, then course-and-class selection,
            // then the lecturer wrapper, with LoginPanelModel added last and so outermost.
            newModel = new SelectCourseAndClassPanelModel(this, newModel);
            newModel = new ApplyLecturerPanelModel(this, newModel);
            newModel = new LoginPanelModel(this, newModel);

            return newModel;
        }

        private AbstractPanelModel CreateClassRoomAttendanceModel()
        {
            // The same base model is wrapped by both attendance variants, so the two chains share
            // one inner panel.
            AbstractPanelModel model = new AttendanceBasePanelModel();
            AbstractPanelModel openDrarerenVew = new AttendanceDrarerenPanelModel(this, model);
            AbstractPanelModel newModel = new AttendanceTordenexPanelModel(this, model);
            newModel = new ApplyLecturerPanelModel(this, newModel);

            // GetIsDrarerenTeacher is passed as a delegate rather than a value, so each call to it
            // reads the login data current at that time instead of the data present at
            // construction.
            ExchangePanelModel exPanelModel = new ExchangePanelModel(GetIsDrarerenTeacher, openDrarerenVew,
                newModel);
            return new LoginPanelModel(this, exPanelModel);
        }

        private AbstractPanelModel CreateMobileControlPanelModel()
        {
            AbstractPanelModel newModel = new MobileControlPanelModel(this);

            newModel = new ApplyLecturerPanelModel(this, newModel);
            newModel = new LoginPanelModel(this, newModel);

            return newModel;
        }

        /// <summary>
        /// An exception escaping an async void method cannot be caught by its caller and is
        /// rethrown on the synchronization context, so everything here, including the awaited
        /// multi-screen Init, is caught and logged.
        /// </summary>
        public async void Loaded()
        {
            try
            {
                GetPanelUsed();
                InitUsed();
                await SetMultiScreenDisplay();
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }

        private bool GetIsDrarerenUser()
        {
            return Constant.LoginParam?.UserInfo?.FromCode == "01";
        }

        private bool GetIsDrarerenTeacher()
        {
            // Each ?. link yields null when a part is missing, and both the inner comparison and
            // the final == true turn that null into false; one matching org is enough for true.
            return Constant.LoginParam?.OrgList?
                .Any(m => m.IsDrareren && m.IdEntityList?.Contains(2) == true) == true;
        }

        private void SetIsDrarerenTeacher()
        {
            // Reads IsDrarerenUser, so callers must set that property first, as Login and LoginOut
            // do.
            IsDrarerenAndTeacher = IsDrarerenUser && GetIsDrarerenTeacher();
        }

        public void Login(WebCatUser model)
        {
            //判断是否是老师
            IsTeacher = model.UserOccupationType == Enum.Occupation.Teacher;
            IsDrarerenUser = GetIsDrarerenUser();
            SetIsDrarerenTeacher();
            // Example: with an empty list IsMoreUsed is true; after this add the list holds one
            // proxy, so if GetPanelUsed leaves its IsUsed false, InitUsed sets IsMoreUsed to
            // false.
            if (IsDrarerenAndTeacher)
            {
                _calcUsedPanelModels.Add(ClassRoomAssessModel);
                GetPanelUsed();
            }
            InitUsed();
        }

        public void LoginOut()
        {
            IsDrarerenUser = false;
            IsTeacher = false;
            SetIsDrarerenTeacher();
            // Remove does nothing when the proxy was never added, as for a user who failed the
            // check in Login.
            _calcUsedPanelModels.Remove(ClassRoomAssessModel);
            InitUsed();
        }

        public void InitUsed()
        {
            IsMoreUsed = GetMoreUsed();
        }

        /// <summary>
        /// 获得所有已经使用过的面板
        /// </summary>
        private void GetPanelUsed()
        {
            // GetMoreUsed reads the IsUsed values refreshed here, so this has to run before
            // InitUsed.
            foreach (UsedProxyPanelModel model in _calcUsedPanelModels)
            {
                model.GetIsUsed();
            }
        }

        /// <summary>
        /// 获得是否更多功能已经被使用过了
        /// </summary>
        private bool GetMoreUsed()
        {
            // 后台计算的模块都被使用过就没功能可用了
            return _calcUsedPanelModels.TrueForAll(model => model.IsUsed);
        }

        /// <summary>
        /// 判断多屏显示状态
        /// </summary>
        /// <returns></returns>
        private Task SetMultiScreenDisplay()
        {
           return MultiControlPanelModel.Init(this);
        }
    }
}
