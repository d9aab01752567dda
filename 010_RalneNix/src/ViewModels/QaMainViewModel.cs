/*
 * Backs the main question panel. It shows the currently selected classes with their total
 * headcount and lets the user pick another course, chapter and classes through a modal picker. The
 * selection is stored in the static RalneNixHelper fields, which other view models read. After an
 * OK pick, a "Reload" message is broadcast so that listeners refresh. The window used as the
 * dialog owner is fetched through the view-supplied CustomEvent callback, and QaEventInfo carries
 * that request.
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
using Newtonsoft.Json;
using System;
using System.Windows;
using System.Windows.Input;
using RalneNix.Enums;
using RalneNix.Models;
using RalneNix.Services;
using RalneNix.Views;

namespace RalneNix.ViewModels
{
    public class QaMainViewModel : VModelBase, IViewLoaded, IViewClose, IViewClosing, IViewCloseCompleted
    {
        private string _classInfo;
        private IQAService _qAService;

        public string ClassInfo
        {
            get { return _classInfo; }
            set { Set(() => ClassInfo, ref _classInfo, value); }
        }

        public ICommand CommandSetCourseInfoClick { get; set; }
        public IViewCloseModel CloseModel { get; set; } = new DefaultCloseModel();


        public QaMainViewModel()
        {
            _qAService = AutofacLocator.Current.Resolve<IQAService>();
        }

        public async void LoadedAsync()
        { 
            SetCouseClassInfo();
        }

        protected override void RegisterEvent()
        {
            base.RegisterEvent();
            CommandSetCourseInfoClick = new RelayCommand<object>(SetCourseInfoClick);
        }

        void SetCourseInfoClick(object obj)
        {
            QaCourseClassSelectView classView = AutofacLocator.Current.Resolve<QaCourseClassSelectView>();
            QaCourseClassSelectViewModel viewModel = AutofacLocator.Current.Resolve<QaCourseClassSelectViewModel>();
            classView.RegisterDataContext(viewModel);
            classView.Owner = GetWindow();
            classView.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            // The picker is set up for this panel, unlike the create dialog: it has its own title,
            // shows class selection and hides the required-chapter option.
            viewModel.WinTitle = "打开上课课程和班级";
            viewModel.IsTbWin = false;
            viewModel.IsForLoginOpen = false;
            viewModel.IsShowClassSelect = true;  //显示类别选择框
            viewModel.IsShowCheckForOpenCourse = false; //不展示必选章节
            classView.ShowDialog();
            // State changes only on an OK result. The shared class list is rebuilt from the
            // picker's items, whose Tag must hold a boxed int headcount.
            if (viewModel.QaDialogResult == QaDialogResult.OK)
            {
                if (viewModel.SelectCourseVersion != null)
                {
                    RalneNixHelper.SelectCourse = viewModel.SelectCourseVersion;
                }
                if (viewModel.SelectClasses != null)
                {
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
                RalneNixHelper.SelectChapter = viewModel.SelectChapter;
                //重新发起检索
                GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(true, "Reload");
            }
        }


        /// <summary>
        /// 设置课程班级的展示信息
        /// </summary>
        private async void SetCouseClassInfo()
        {
            int personNum = 0;
            for (int i = 0; i < RalneNixHelper.ClassIds.Count; i++)
            {
                if (i == 0)
                {
                    ClassInfo = RalneNixHelper.ClassIds[i].Name;
                }
                else
                {
                    ClassInfo = ClassInfo + "、" + RalneNixHelper.ClassIds[i].Name;
                }
                personNum += RalneNixHelper.ClassIds[i].PersonNum;
            }
            if (ClassInfo?.Length > 23)
            {
                ClassInfo = ClassInfo.Substring(0, 23) + "...";
            }

            // The suffix is added only when there is some class text, so the headcount is never
            // shown without names.
            if(!string.IsNullOrEmpty(ClassInfo))
                ClassInfo += $"(共{personNum}个人)";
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

    /// <summary>
    /// A request sent through CustomEvent. Key identifies the request kind, and the view that
    /// handles GetWindowKey reports its window back by calling GetWindow.
    /// </summary>
    public class QaEventInfo : CustomEventInfo
    {
        public const string GetWindowKey = "GetWindow";

        public Action<Window> GetWindow { get; set; }
    }
}
