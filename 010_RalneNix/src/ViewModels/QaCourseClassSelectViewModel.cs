/*
 * A WPF view model for a dialog where the user picks a course, a version, a chapter and classes,
 * or saves board notes locally or to the cloud. On load it resolves IQAService and fills the
 * course list. Each property setter then loads the next level: course, then version, then chapter
 * and classes. Earlier choices held in RalneNixHelper are restored where they still exist.
 * Confirming writes the choice back to RalneNixHelper and calls the caller's actions before
 * closing. The Tb button starts a sync through the service instead.
 */
using Autofac;
using Common.Mvvm;
using Common.Mvvm.Model;
using Common.ServiceLocator;
using DialogView;
using GalaSoft.MvvmLight.Command;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using RalneNix.Enums;
using RalneNix.Models;
using Common.CustomControls.MultiComboBox;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using RalneNix.Services;
using System.Threading.Tasks;






namespace RalneNix.ViewModels
{
    public class QaCourseClassSelectViewModel : VModelBase, IViewLoaded, IViewModel, IViewClose, IViewClosing, IViewCloseCompleted
    {

		/// <summary>
		/// Called after a confirmed selection with the shared RalneNixHelper.SelectCourseClassInfo,
		/// not the local copy handed to SelectCompletedCheck.
		/// </summary>
		public Action<RalneNix.Models.SelectCourseClassInfo> OpenOkAction { get; set; }
		/// <summary>
		/// Receives the file name and folder when saving to local disk; in that case no course data
		/// is checked or stored.
		/// </summary>
		public Action<string, string> SaveWhiteBoardAction { get; set; }
		/// <summary>
		/// Invoked after OpenOkAction, only when IsForSave is set and SaveType is UploadToCloud.
		/// </summary>
		public Action<RalneNix.Models.SelectCourseClassInfo> UploadWhiteBoardAction { get; set; }

		/// <summary>
		/// Optional veto on confirm: gets the built selection and the owner window, and returning
		/// false leaves the dialog open with nothing written to RalneNixHelper.
		/// </summary>
		public Func<RalneNix.Models.SelectCourseClassInfo,Window, bool> SelectCompletedCheck { get; set; }

		/// <summary>
		/// Stays Cancel unless SelectClick completes or SynStart reports success, so any other way
		/// of closing reads as Cancel.
		/// </summary>
		public QaDialogResult QaDialogResult { get; set; } = QaDialogResult.Cancel;

        /// <summary>
        /// 页面关闭对象
        /// </summary>
        public IViewCloseModel CloseModel { get; set; } = new DefaultCloseModel();
		/// <summary>
		/// 章节目录
		/// </summary>
		public string CourseChapterStr { get; set; }
		public string WinTitle
		{
			get { return _winTitle; }
			set { Set(ref _winTitle, value); }
		}
		private string _winTitle;


		/// <summary>
		/// Sent to SynStart as ClassQATaskId by TbClick.
		/// </summary>
		public string QaTaskId { get; set; }
		public bool IsTbWin
		{
			get { return _isTbWin; }
			set { Set(ref _isTbWin, value); }
		}
		private bool _isTbWin;

		/// <summary>
		/// 是否为打开课程需要上传临时白板
		/// </summary>
		public bool IsForLoginOpen
		{
			get { return _isForLoginOpen; }
			set { Set(ref _isForLoginOpen, value); }
		}
		private bool _isForLoginOpen;

		/// <summary>
		/// 是否显示选中直接打开课件确认
		/// </summary>
		public bool IsShowCheckForOpenCourse
		{
			get { return _isShowCheckForOpenCourse; }
			set { Set(ref _isShowCheckForOpenCourse, value); }
		}
		/// <summary>
		/// When true, SelectClick asks only for course and chapter; when false it also requires
		/// classes.
		/// </summary>
		private bool _isShowCheckForOpenCourse;


		public bool IsOpenAndDownd
		{
			get { return _isOpenAndDownd; }
			set { Set(ref _isOpenAndDownd, value); }
		}
		/// <summary>
		/// Copied into IsOpenCourse of both the local and the shared selection info.
		/// </summary>
		private bool _isOpenAndDownd;

		/// <summary>
		/// 是否显示班级选择
		/// </summary>
		public bool IsShowClassSelect
		{
			get { return _isShowClassSelect; }
			set { Set(ref _isShowClassSelect, value); }
		}
		/// <summary>
		/// When false, picking a version does not load the class list.
		/// </summary>
		private bool _isShowClassSelect;

		public bool IsShowVersion
		{
			get { return _isShowVersion; }
			set { Set(ref _isShowVersion, value); }
		}
		/// <summary>
		/// Set by GetCourseVersion: true only when the course has two or more versions.
		/// </summary>
		private bool _isShowVersion;


		private readonly System.Collections.ObjectModel.ObservableCollection<RalneNix.Models.CourseInfo> _courseDataSources = new System.Collections.ObjectModel.ObservableCollection<RalneNix.Models.CourseInfo>();
		/// <summary>
		/// 课程列表
		/// </summary>
		public System.Collections.ObjectModel.ObservableCollection<CourseInfo> CourseDataSources { get { return _courseDataSources; } }

		public RalneNix.Models.CourseInfo SelectCourse
		{
			get { return _selectCourse; }
			set {
				// A null course or one with an empty Id is ignored, so the previous selection
				// stays.
				if (value == null || value.Id == "") return;
				Set(ref _selectCourse, value);
				// The "请选择" entry is stored as selected but triggers no version lookup, so the
				// lower lists keep their content.
				if(value.Name != "请选择")
				{
					GetCourseVersion(value);

				}
			}
		}
		private RalneNix.Models.CourseInfo _selectCourse;

		private readonly System.Collections.ObjectModel.ObservableCollection<RalneNix.Models.CourseInfo> _courseVersionDataSources = new System.Collections.ObjectModel.ObservableCollection<RalneNix.Models.CourseInfo>();
		/// <summary>
		/// 课程版本列表
		/// </summary>
		public System.Collections.ObjectModel.ObservableCollection<CourseInfo> CourseVersionDataSources { get { return _courseVersionDataSources; } }



		public RalneNix.Models.CourseInfo SelectCourseVersion
		{
			get { return _selectCourseVersion; }
			set {
				// The value is stored before the null check, so clearing the version is still
				// recorded even though nothing is reloaded.
				Set(ref _selectCourseVersion, value);
				if (value == null || value.Id == "") return;
				if (IsShowClassSelect)
				{
					GetClass(value);
				}
				// Chapters are reloaded for every non-empty version, whether or not classes are
				// shown.
				GetCourseChapter(value);
			}
		}
		private RalneNix.Models.CourseInfo _selectCourseVersion;



		private readonly System.Collections.ObjectModel.ObservableCollection<RalneNix.Models.Chapter> _courseChapterInfoDataSources = new System.Collections.ObjectModel.ObservableCollection<RalneNix.Models.Chapter>();
		/// <summary>
		/// 课程章节列表
		/// </summary>
		public System.Collections.ObjectModel.ObservableCollection<Chapter> CourseChapterInfoDataSources { get { return _courseChapterInfoDataSources; } }

		public RalneNix.Models.Chapter SelectChapter
		{
			get { return _selectChapter; }
			set {

				
				Set(ref _selectChapter, value);
				//特殊章节处理
				if(_courseChapterInfoDataSources.Count>0 && _selectChapter !=null)
				{
					CourseChapterStr = SelectCourse?.Name;
					GetCourseChapterStr(_courseChapterInfoDataSources, _selectChapter.Id);
				}
			}
		}

		//递归获取章节目录结构
		private string GetCourseChapterStr(string str, RalneNix.Models.Chapter selectChapter)
		{
			var n = _courseChapterInfoDataSources.First(c => c.ChapterId == selectChapter.Id);

			str = n.Name + ">" + str;

			return CourseChapterStr;
		}

		private RalneNix.Models.Chapter _selectChapter;

		/// <summary>
		/// Incremented per chapter request; a reply whose number no longer matches is dropped, so
		/// only the latest version's chapters are shown.
		/// </summary>
		private int _chapterRequestId;

		/// <summary>
		/// Same guard as _chapterRequestId, for class list requests.
		/// </summary>
		private int _classRequestId;

		private readonly System.Collections.ObjectModel.ObservableCollection<Common.CustomControls.MultiComboBox.MultiCbxBaseData> _classDataSources = new System.Collections.ObjectModel.ObservableCollection<Common.CustomControls.MultiComboBox.MultiCbxBaseData>();
		/// <summary>
		/// 班级列表
		/// </summary>
		public System.Collections.ObjectModel.ObservableCollection<MultiCbxBaseData> ClassDataSources { get { return _classDataSources; } }


		/// <summary>
		/// Filled by GetClass from RalneNixHelper.ClassIds or with the first class; SelectClick and
		/// TbClick read it.
		/// </summary>
		private System.Collections.ObjectModel.ObservableCollection<Common.CustomControls.MultiComboBox.MultiCbxBaseData> _selectClasses = new System.Collections.ObjectModel.ObservableCollection<Common.CustomControls.MultiComboBox.MultiCbxBaseData>();
		public System.Collections.ObjectModel.ObservableCollection<Common.CustomControls.MultiComboBox.MultiCbxBaseData> SelectClasses
		{
			get { return _selectClasses; }
			set { Set(ref _selectClasses, value); }
		}

		private string _courseText;


		private string _chapterText;


		private string _classText;

		private ImageSource _userHeaderImage;

		private string _userName;

		private string _openCourseTitle;

		public string OpenCourseTitle
        {
            get { return _openCourseTitle; }
            set { Set(ref _openCourseTitle, value); }
        }

		public string UserName
        {
            get { return _userName; }
            set { Set(ref _userName, value); }
        }

		public ImageSource UserHeaderImage
        {
            get { return _userHeaderImage; }
            set { Set(ref _userHeaderImage, value); }
        }

		public string CourseText
		{
			get { return _courseText; }
			set { Set(ref _courseText, value); }
		}

		public string ChapterText
		{
			get { return _chapterText; }
			set { Set(ref _chapterText, value); }
		}

		public string ClassText
		{
			get { return _classText; }
			set { Set(ref _classText, value); }
		}

		public ICommand CommandSelectClick { get; set; }
		public ICommand CommandCancelClick { get; set; }

		public ICommand CommandOpenCourseDesignClick { get; set; }

		public ICommand CommandTbClick { get; set; }
		public ICommand CommandBtnSaveTypeClick { get; set; }

		public string SaveFileName
        {
            get { return _saveFileName; }
            set { Set(ref _saveFileName, value); }
        }

        public string SaveFilePath
        {
            get { return _saveFilePath; }
            set { Set(ref _saveFilePath, value); }
        }

        private string _saveFileName;
		private string _saveFilePath;

        public Visibility IsIcoVisibility
        {
            get { return _isIcoVisibility; }
            set { Set(ref _isIcoVisibility, value); }
        }

        public bool IsForSave
        {
            get { return _isForSave; }
            set { Set(ref _isForSave, value); }
        }

        public RalneNix.Enums.SaveType SaveType
        {
            get { return _saveType; }
            set { Set(ref _saveType, value); }
        }

        public string WorkUnit
        {
            get => _workUnit;
            set => Set(ref _workUnit, value);
        }

        private bool _isForSave;
        private Visibility _isIcoVisibility;

        private RalneNix.Enums.SaveType _saveType;

		private CourseDesignOpenHelper _courseDesignOpenHelper;

		private IQAService _qAService;

        private string _workUnit;

        /// <summary>
        /// Defaults: not in save mode, cloud upload chosen, icon visible.
        /// </summary>
        public QaCourseClassSelectViewModel()
		{
			IsForSave = false;
			SaveType = RalneNix.Enums.SaveType.UploadToCloud;
			IsIcoVisibility = System.Windows.Visibility.Visible;
		}

		/// <summary>
		/// async void, so exceptions from InitData are not observed by the caller; the file name
		/// and path are set even when the course list is empty.
		/// </summary>
		public async void LoadedAsync()
		{
			await InitData();

			// The time part uses TimeSpan hours 00–23, so 14:05:09 gives the suffix "-140509".
			this.SaveFileName = "板书笔记" + DateTime.Now.Date.ToString("yyyyMMdd").ToString() + "-" + DateTime.Now.TimeOfDay.ToString("hhmmss");
			if (!string.IsNullOrEmpty(RalneNixHelper.LocalSavePath))
            {
				SaveFilePath = RalneNixHelper.LocalSavePath;
			}
			else
            {
				// Falls back to the user's Documents folder when no earlier save path is
				// remembered.
				SaveFilePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);

			}

			
			
		}

		/// <summary>
		/// Builds the commands the view binds to; the save type button passes the SaveType value as
		/// its parameter.
		/// </summary>
		protected override void RegisterEvent()
		{
			base.RegisterEvent();
			this.CommandSelectClick = new RelayCommand<object>(this.SelectClick);
			this.CommandCancelClick = new RelayCommand<object>(this.CancelClick);
			this.CommandTbClick = new RelayCommand<object>(this.TbClick);
			this.CommandOpenCourseDesignClick = new RelayCommand<object>(this.OpenCourseDesignClick);
			this.CommandBtnSaveTypeClick = new RelayCommand<RalneNix.Enums.SaveType>(this.BtnSaveTypeClick);
		}

		

		/// <summary>
		/// Confirms the dialog in one of two modes. Local save validates the path and closes at
		/// once. Otherwise it validates the selection and lets SelectCompletedCheck veto. It then
		/// writes the choice to RalneNixHelper, updates the toolbar knowledge, and calls
		/// OpenOkAction and the upload action.
		/// </summary>
		private void SelectClick(object obj)
		{
            #region 判断数据是否选中并提示保存
            if (IsForSave && SaveType == RalneNix.Enums.SaveType.SaveToLocal)
            {
				// Both a name and a folder are required before a local save.
				if(string.IsNullOrEmpty(SaveFileName) || string.IsNullOrEmpty(SaveFilePath))
				{
					DialogHelper.ShowDialog("必须输入文件名并选择保存路径", ShowButtonFlag.Ok,
						"确定", "确定", GetWindow());
					return;
				}
				if (!Directory.Exists(SaveFilePath))
				{
					// An invalid folder is cleared so the user must pick it again.
					DialogHelper.ShowDialog("保存路径不存在，请重新选择", ShowButtonFlag.Ok,
						"确定", "确定", GetWindow());
					SaveFilePath = "";
					return;
				}
				SaveWhiteBoardAction?.Invoke(SaveFileName, SaveFilePath);
				// Remembered so the next dialog's LoadedAsync offers the same folder.
				RalneNixHelper.LocalSavePath = SaveFilePath;
				CloseModel.Close();
				return;
			}
			else 
			{
				if (IsShowCheckForOpenCourse)
				{
					
					if (SelectCourse == null || SelectChapter == null)
					{
						DialogHelper.ShowDialog("请选择课程、目录", ShowButtonFlag.Ok,
						"确定", "确定", GetWindow());


						return;
					}

				}
				else
				{
					// A null SelectClasses does not trigger this message, because null == 0 is
					// false.
					if (SelectCourse == null || SelectClasses?.Count == 0 || SelectChapter == null)
					{
						DialogHelper.ShowDialog("请选择课程、目录和班级", ShowButtonFlag.Ok,
						"确定", "确定", GetWindow());


						return;
					}

				}
			}
            #endregion
            // A local copy used only for the SelectCompletedCheck veto; the shared object is
            // filled separately below.
            RalneNix.Models.SelectCourseClassInfo selectCourseClassInfo = new RalneNix.Models.SelectCourseClassInfo();
			selectCourseClassInfo.SelectCourse = SelectCourse;
			selectCourseClassInfo.SelectVersion = SelectCourseVersion;
			//设置课程班级
			if(SelectClasses!=null)
            {
				selectCourseClassInfo.ClassInfos = new List<ClassInfo>();

				foreach (var item in SelectClasses)
				{
					// Tag holds the person count put there by GetClass, which the cast reads back.
					ClassInfo classInfo = new ClassInfo()
					{
						Id = item.ID,
						Name = item.ViewName,
						PersonNum = (int)item.Tag
					};
					selectCourseClassInfo.ClassInfos.Add(classInfo);
				}
			}

			selectCourseClassInfo.SelectChapter = SelectChapter; 
			selectCourseClassInfo.IsOpenCourse = IsOpenAndDownd;
       

			if (SelectCompletedCheck != null)
			{

				// A false result returns before any shared state changes, so the veto leaves
				// RalneNixHelper untouched.
				bool? check = SelectCompletedCheck(selectCourseClassInfo, this.GetWindow());

				//返回false ，不执行完成操作 ，执行取消操作
				if (!(bool)check)
				{
					return;
				}
			}
			//保存选中对象
			if (RalneNixHelper.SelectCourseClassInfo == null)
			{
				// The shared object is created once and reused, so fields not set here keep values
				// from earlier confirmations.
				RalneNixHelper.SelectCourseClassInfo = new SelectCourseClassInfo();
			}
			RalneNixHelper.SelectCourse = SelectCourse;
			RalneNixHelper.SelectVersion = SelectCourseVersion;

			RalneNixHelper.SelectCourseClassInfo.SelectCourse = SelectCourse;
			RalneNixHelper.SelectCourseClassInfo.SelectVersion = SelectCourseVersion;
			//设置课程班级
			if (SelectClasses != null)
			{
				if (RalneNixHelper.SelectCourseClassInfo.ClassInfos == null)
				{
					RalneNixHelper.SelectCourseClassInfo.ClassInfos = new List<ClassInfo>();
				}
				RalneNixHelper.SelectCourseClassInfo.ClassInfos?.Clear();
				// ClassIds is rebuilt here; GetClass uses it to restore class choices the next
				// time the dialog opens.
				RalneNixHelper.ClassIds.Clear();
				foreach (var item in SelectClasses)
				{
					ClassInfo classInfo = new ClassInfo()
					{
						Id = item.ID,
						Name = item.ViewName,
						PersonNum = (int)item.Tag
					};
					RalneNixHelper.SelectCourseClassInfo.ClassInfos.Add(classInfo);
					RalneNixHelper.ClassIds.Add(classInfo);
				}
			}
		
			RalneNixHelper.SelectCourseClassInfo.SelectChapter = SelectChapter;
			RalneNixHelper.SelectChapter = SelectChapter;
			RalneNixHelper.SelectCourseClassInfo.ChapterId = SelectChapter?.Id;
			RalneNixHelper.SelectCourseClassInfo.CourseChapterStr = CourseChapterStr;
			RalneNixHelper.SelectCourseClassInfo.IsOpenCourse = IsOpenAndDownd;




			#region 顶部toobar 设置课程章节目录信息

			if (RalneNixHelper.curKnowledge == null)
			{
				// curKnowledge holds the chapter and course shown in the top toolbar.
				RalneNixHelper.curKnowledge = new SelectCourseKnowledge();
			}


			// A change is flagged only when an earlier chapter existed and differs; the first
			// selection sets no flag.
			if (!string.IsNullOrEmpty(RalneNixHelper.curKnowledge.chapter) && RalneNixHelper.curKnowledge.chapter != RalneNixHelper.SelectCourseClassInfo.ChapterId)
			{
				RalneNixHelper.isSelectKnowledgeChange = true;
			}

			RalneNixHelper.curKnowledge.chapter = RalneNixHelper.SelectCourseClassInfo.ChapterId;
			RalneNixHelper.curKnowledge.chapterName = RalneNixHelper.SelectCourseClassInfo.CourseChapterStr;

			RalneNixHelper.curKnowledge.id = RalneNixHelper.SelectCourseClassInfo.CourseId;
			RalneNixHelper.curKnowledge.version = RalneNixHelper.SelectCourseClassInfo.CourseId;
			RalneNixHelper.curKnowledge.courseName = RalneNixHelper.SelectCourseClassInfo.SelectCourse.Name;
			if (RalneNixHelper.SelectCourseClassInfo.SelectVersion != null)
			{
				RalneNixHelper.curKnowledge.courseName += "【" + RalneNixHelper.SelectCourseClassInfo.SelectVersion.Name + "】";
			}

			// Strips the leading course name, e.g. "Math>A>B" becomes "A>B".
			RalneNixHelper.curKnowledge.chapterStr = RalneNixHelper.SelectCourseClassInfo.CourseChapterStr.Replace(RalneNixHelper.SelectCourseClassInfo.SelectCourse.Name + ">", "");//课程名称>章节信息>小节

			// The toolbar is notified only for a normal selection, not when opening for login or
			// saving.
			if (!IsForLoginOpen && !IsForSave)
			{
				RalneNixHelper.M_Action_SelectCourseKnowledge?.Invoke(RalneNixHelper.curKnowledge);
			}

            #endregion

            // Set before the actions run, so they already see the OK result.
            QaDialogResult = RalneNix.Enums.QaDialogResult.OK;


            OpenOkAction?.Invoke(RalneNixHelper.SelectCourseClassInfo);

			if (IsForSave && SaveType == RalneNix.Enums.SaveType.UploadToCloud)
			{

				UploadWhiteBoardAction?.Invoke(RalneNixHelper.SelectCourseClassInfo);
			}

			// Closes on success in every non-local path; the early returns above keep the dialog
			// open.
			CloseModel.Close();
		}

		/// <summary>
		/// Closes without touching shared state, leaving QaDialogResult at Cancel.
		/// </summary>
		private void CancelClick(object obj)
		{
			QaDialogResult = RalneNix.Enums.QaDialogResult.Cancel;
			CloseModel.Close();
		}


		/// <summary>
		/// Starts the QA task sync for the chosen classes and version. The dialog closes whether or
		/// not SynStart succeeds; only success sets OK.
		/// </summary>
		private async void TbClick(object obj)
		{

			if (SelectCourse == null || SelectClasses?.Count == 0 || SelectChapter == null)
			{
				DialogHelper.ShowDialog("请选择课程、章节和班级", ShowButtonFlag.Ok, "确定", "确定", GetWindow());
				return;
			}

			QaTaskCourseInfo qaTaskCourseInfo = new QaTaskCourseInfo();

			// QaTaskCourseInfo may not create the list itself, so it is created here before class
			// IDs are added.
			if(qaTaskCourseInfo.ClassIds ==null)
            {
				qaTaskCourseInfo.ClassIds = new List<string>();
			}

			foreach (var item in SelectClasses)
			{
				qaTaskCourseInfo.ClassIds.Add(item.ID);
			}
			// The version's Id is sent as the course id, not the course's.
			qaTaskCourseInfo.CourseId = SelectCourseVersion.Id;
			qaTaskCourseInfo.ClassQATaskId = QaTaskId;
			var b= await _qAService.SynStart(qaTaskCourseInfo);
			if (b)
			{
				QaDialogResult = RalneNix.Enums.QaDialogResult.OK;
			}

			CloseModel.Close();
		}

		/// <summary>
		/// Switches between cloud upload and local save; SelectClick reads SaveType to pick the
		/// path.
		/// </summary>
		private void BtnSaveTypeClick(RalneNix.Enums.SaveType obj)
		{
			this.SaveType = obj;
		}

		/// <summary>
		/// Opens course design through a helper created on first use and kept, then closes this
		/// dialog.
		/// </summary>
		private void OpenCourseDesignClick(object obj)
		{
			if(_courseDesignOpenHelper == null)
			{
				_courseDesignOpenHelper = new CourseDesignOpenHelper();
			}
			_courseDesignOpenHelper.Open();

			//增加打开页面时关闭当前页面
			CloseModel.Close();
		}

		#region 初始化数据


		/// <summary>
		/// 初始化信息
		/// </summary>
		private async Task InitData()
		{
			// The service is resolved here and used by every later load, so the chapter, class and
			// Tb calls depend on InitData having run.
			_qAService = AutofacLocator.Current.Resolve<IQAService>();
			var courseInfos = await _qAService.GetCourseList();
            //防止返回为NULL
			if(courseInfos==null)
            {
				return;
            }
            // A null or empty reply leaves the old list and selection as they are.
            if (courseInfos.Count==0)
            {
				return;
            }
            _courseDataSources.Clear();
            foreach (var item in courseInfos)
            {
                _courseDataSources.Add(item);
            }
            if (_courseDataSources.Count > 0)
            {
                if (RalneNixHelper.SelectCourse == null)
                {
					SelectCourse = _courseDataSources[0];

                }
                else
                {
					// Restores the remembered course by Id, falling back to the first course;
					// setting SelectCourse starts the version, chapter and class loads.
					SelectCourse = _courseDataSources.FirstOrDefault(c => c.Id == RalneNixHelper.SelectCourse.Id) ?? _courseDataSources[0];

                }
            }
        }

		/// <summary>
		/// 查询课程版本
		/// </summary>
		/// <param name="courseInfo"></param>
		private async void GetCourseVersion(CourseInfo courseInfo)
		{
			// Versions come from the course's children, not from a service call; despite async,
			// this method never awaits.
			var courseInfos = courseInfo.children;
			//防止返回为NULL
			if (courseInfos == null)
			{
				return;
			}
			if (courseInfos.Length == 0)
			{
				return;
			}
			else if (courseInfos.Length == 1)
			{
				// A single version is selected directly without being added to
				// _courseVersionDataSources.
				IsShowVersion = false;
				SelectCourseVersion = courseInfos[0];
			}
			else
			{
				IsShowVersion = true;
				_courseVersionDataSources.Clear();
				foreach (var item in courseInfos)
				{
					_courseVersionDataSources.Add(item);
				}
				if (_courseVersionDataSources.Count > 0)
				{
					if (RalneNixHelper.SelectVersion == null)
					{
						SelectCourseVersion = _courseVersionDataSources[0];

					}
					else
					{
						// Restores the remembered version by Id, or the first one when it is not
						// in this course.
						SelectCourseVersion = _courseVersionDataSources.FirstOrDefault(c => c.Id == RalneNixHelper.SelectVersion.Id);
						if(SelectCourseVersion == null)
                        {
							SelectCourseVersion = _courseVersionDataSources[0];
						}
					}
				}

			}

		}

		/// <summary>
		/// 获取课程章节
		/// </summary>
		/// <param name="courseInfo"></param>
		private async void GetCourseChapter(CourseInfo courseInfo)
		{
			// Taking a number before the await lets a slower earlier reply be detected and
			// discarded.
			var requestId = ++_chapterRequestId;
			_courseChapterInfoDataSources.Clear();
			// Clearing first means the view shows an empty tree until the reply arrives.
			SelectChapter = null;
			var courseChapterInfos = await _qAService.GetCourseChapterList(courseInfo.Id);
			if (requestId != _chapterRequestId)
			{
				return;
			}
			//防止返回为NULL
			if (courseChapterInfos == null)
			{
				return;
			}
			if (courseChapterInfos.Count == 0)
			{
				return;
			}
			foreach (var item in courseChapterInfos)
			{
				// Top-level chapters are given no Parent here, which ends the upward walk in
				// GetCourseChapterStr.
				Chapter chapter = new Chapter()
				{
					Id = item.Id,
					Name = item.Name,
					ChapterId = item.ChapterId,
					IsExpanded = IsIsExpanded(item)
				};
				chapter.Children = GetChapterChildren(item, chapter);
				// For top-level chapters IsOnlyRoot marks a node that has children.
				chapter.IsOnlyRoot = chapter.Children.Count > 0;
				_courseChapterInfoDataSources.Add(chapter);
			}
			if (_courseChapterInfoDataSources.Count > 0)
			{
				if (RalneNixHelper.SelectChapter == null)
				{
					SelectChapter = SetDefauldChapter(_courseChapterInfoDataSources);

				}
				else
				{
					// Restores the remembered chapter by Id anywhere in the tree; on a course or
					// version change where it is absent, the first leaf is chosen.
					SelectChapter = GetSelectChapter(_courseChapterInfoDataSources, RalneNixHelper.SelectChapter.Id);
					if (SelectChapter == null)
					{//切换课程、或切换课程版本是，选中章节不存在，选中第一个末级章节
						SelectChapter = SetDefauldChapter(_courseChapterInfoDataSources);

					}
				}
			}
			if (SelectChapter == null)
			{
				// Shows the placeholder when the tree had no usable chapter.
				ChapterText = "请选择";
			}
		}


		/// <summary>
		/// True only for a non-null chapter with at least one child; a null Children list counts as
		/// none.
		/// </summary>
		private bool IsIsExpanded(CourseChapterInfo courseChapterInfo)
		{
			if (courseChapterInfo == null) return false;
			if (!(courseChapterInfo.Children?.Count() > 0)) return false;
			return true;
		}
		//递归获取子集展开章节
		private ObservableCollection<RalneNix.Models.Chapter> GetChapterChildren(CourseChapterInfo courseChapterInfo, RalneNix.Models.Chapter parent)
		{
			// Always returns a collection, empty for a leaf, so callers can read Children.Count
			// without a null check.
			ObservableCollection<RalneNix.Models.Chapter> chapters = new ObservableCollection<Chapter>();
            if (courseChapterInfo.Children != null && courseChapterInfo.Children.Length > 0)
            {
				foreach (var item in courseChapterInfo.Children)
				{
					Chapter chapter = new Chapter()
					{
						Id = item.Id,
						Name = item.Name,
						ChapterId = item.ChapterId,
						IsExpanded = IsIsExpanded(item),
						IsOnlyRoot = false
					};
					chapter.Children = GetChapterChildren(item, chapter);//当前节点为父级节点
					// Links each child to its parent; GetCourseChapterStr walks these links to
					// build the path.
					chapter.Parent = parent;
					chapters.Add(chapter);
				}

			}







			return chapters;
		}

		//获取章节末级对象，设置默认章节
		private RalneNix.Models.Chapter SetDefauldChapter(ObservableCollection<RalneNix.Models.Chapter> chapters)
		{
			// Depth-first search for the first chapter without children, e.g. [A[B, C], D] yields
			// B; returns null only for an empty list.
			RalneNix.Models.Chapter defuTemp = null;
			foreach (var item in chapters)
			{
				if (item.Children.Count == 0)
				{
					defuTemp = item;
					break;
				}
				else
				{
					defuTemp = SetDefauldChapter(item.Children);
					if (defuTemp != null)
					{
						break;
					}
				}
			}
			return defuTemp;
		}
		//获取选中章节
		private RalneNix.Models.Chapter GetSelectChapter(ObservableCollection<RalneNix.Models.Chapter> chapters,string id)
		{
			// Depth-first search by Id through all levels; returns null when no chapter matches.
			RalneNix.Models.Chapter defuTemp = null;
			foreach (var item in chapters)
			{
				if (item.Id == id)
				{
					defuTemp = item;
					break;
				}
				else 
				{
					if (item.Children?.Count>0)
					{
						defuTemp = GetSelectChapter(item.Children,id);
						if (defuTemp != null)
						{
							break;
						}
					}
				}
			}
			return defuTemp;
		}
		//获取章节结构
		private void GetCourseChapterStr(ObservableCollection<RalneNix.Models.Chapter> chapters, string id)
		{
			// Appends ">" and the path to CourseChapterStr, which the caller has set to the course
			// name. A top-level match adds its own name; a deeper match adds the names from its
			// top-level ancestor down.
			RalneNix.Models.Chapter defuTemp = null;
			foreach (var item in chapters)
			{
				if (item.Id == id)
				{
					defuTemp = item;
					CourseChapterStr = CourseChapterStr + ">" + defuTemp.Name;

					break;
				}
				else
				{
					if (item.Children?.Count > 0)
					{
						defuTemp = GetSelectChapter(item.Children, id);
						if (defuTemp != null)
						{
							var path = defuTemp.Name;
							// Walks Parent links upward, prepending each name: B under A becomes
							// "A>B".
							for (var p = defuTemp.Parent; p != null; p = p.Parent)
							{
								path = p.Name + ">" + path;
							}
							CourseChapterStr = CourseChapterStr + ">" + path;
						}
					}
				}
			}			
		}

		/// <summary>
		/// 获取班级列表
		/// </summary>
		/// <param name="courseInfo">当前课程</param>
		private async void GetClass(CourseInfo courseInfo)
		{
			// Same stale-reply guard as GetCourseChapter, with its own counter.
			var requestId = ++_classRequestId;
			_classDataSources.Clear();
			// The old selection is cleared at once, so a reply that comes back empty leaves no
			// class selected.
			SelectClasses.Clear(); 

			var classInfos = await _qAService.GetClassList(courseInfo.Id);
			if (requestId != _classRequestId)
			{
				return;
			}
			//防止返回为NULL
			if (classInfos == null)
			{
				return;
			}
			if (classInfos.Count == 0)
			{
				return;
			}
			foreach (var item in classInfos)
			{
				// Every class starts unchecked; Tag carries the person count that SelectClick
				// converts back into ClassInfo.
				Common.CustomControls.MultiComboBox.MultiCbxBaseData classInfo = new Common.CustomControls.MultiComboBox.MultiCbxBaseData()
				{
					ID = item.Id,
					ViewName = item.Name,

					IsCheck = false,
					Tag = item.PersonNum
				};
				_classDataSources.Add(classInfo);
			}
			if (_classDataSources.Count > 0)
			{

				// With nothing remembered, the first class is chosen by default.
				if (RalneNixHelper.ClassIds?.Count == 0)
				{
					SelectClasses.Add(_classDataSources[0]);
				}
				else
                {
					// Keeps only the remembered classes that exist in this course, and falls back
					// to the first class when none match.
					foreach (var item in RalneNixHelper.ClassIds)
                    {
						if(_classDataSources.FirstOrDefault(c => c.ID == item.Id) != null)
                        {
							SelectClasses.Add(_classDataSources.FirstOrDefault(c => c.ID == item.Id));
						}
                    }
					if (SelectClasses.Count == 0)
					{
						SelectClasses.Add(_classDataSources[0]);
					}
				}
			}
			if (SelectClasses == null)
			{
				ClassText = "请选择";
			}
		}
        #endregion

        /// <summary>
        /// Set by CloseCompleted once the view reports that closing has finished.
        /// </summary>
        public bool IsCloseCompleted { get; set; }

        /// <summary>
        /// Closing is never cancelled by this view model.
        /// </summary>
        public bool IsCancelCloseView()
        {
            return false;
        }

        public void CloseCompleted()
        {
            IsCloseCompleted = true;
        }

        /// <summary>
        /// Channel to the view; GetWindow uses it to ask for the hosting window.
        /// </summary>
        public Action<QaEventInfo> CustomEvent { get; set; }

        /// <summary>
        /// Raises a "GetWindow" event with a callback that stores the window. The result is set
        /// only if a handler calls that callback before Invoke returns.
        /// </summary>
        public Window GetWindow()
        {
            Window win = null;
            this.CustomEvent?.Invoke(new QaEventInfo()
            {
                Key = "GetWindow",
                GetWindow = temp =>
                {
                    win = temp;
                }
            });

            // Null when no handler is attached or none called back; the dialogs above receive that
            // null as their owner.
            return win;
        }
    }
}
