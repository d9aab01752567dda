/*
 * Hosts the classroom attendance web page and the scan sign-in and history windows it opens. The
 * constructor creates a ClassRoomAttendanceBoundObject that loads the first-load URL. It wires the
 * object's OpenScan, OpenHistoryRecord and EditClassed actions back to this window, each
 * marshalled to the UI thread. Closing asks for confirmation unless the page reported a successful
 * close or the window function entity began closing. Scan sign-in hides this window and asks its
 * page to close first, forcing the close after about ten seconds; afterwards this window reappears
 * and its page refreshes sign-in status. All windows are registered with one WhiteboardOpenHelper.
 */
using ClassRoomAttendance.BoundObject;
using ClassRoomAttendance.Common;
using Autofac;
using CefSharp;
using Common.CommonLibrary.Extensions;
using Common.ServiceLocator;
using DialogView;
using MicroLecturerLive.IServices;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using RalneNix;
using RalneNix.Models;
using Common.CommonLibrary.FunctionControl;
using Common.Log;

namespace ClassRoomAttendance.Views
{
    /// <summary>
    /// 课堂考勤
    /// </summary>
    public partial class ClassRoomAttendanceView : Window
    {
        private readonly ClassRoomAttendanceBoundObject _boundObject;
        /// <summary>
        /// Stays true until the page closes with success or the window function entity begins
        /// closing; while true, OnClosing asks the user to confirm.
        /// </summary>
        private bool _isShowCloseHint = true;
        /// <summary>
        /// Reused while DialogHelper.CheckWindow still accepts it, otherwise recreated.
        /// </summary>
        private Window _historyWindow;
        private readonly WhiteboardOpenHelper _whiteboardOpenHelper = new WhiteboardOpenHelper();

        /// <summary>
        /// 课堂考勤
        /// </summary>
        public ClassRoomAttendanceView(SelectCourseClassInfo selectInfo)
        {
            InitializeComponent();
            this.MaxCoverTaskbarNot();
            // Runs after InitializeComponent because the bound object attaches to H5Control.
            _boundObject = CreateBoundObject(selectInfo);

            //窗口方法实体对象
            SetFunctionEntity(this, _ => _isShowCloseHint = false);

            Closing += OnClosing;
            BtnModify.Click += BtnModifyOnClick;

            SetClassName(selectInfo);
            _whiteboardOpenHelper.SetWindow(this);

            H5Control.Browser.LoadError += BrowserOnLoadError;
        }


        private void BrowserOnLoadError(object sender, LoadErrorEventArgs e)
        {
        }

        private async void BtnModifyOnClick(object sender, RoutedEventArgs e)
        {
            // Warns only if the page reported a status change since it last fetched the selection
            // or was refreshed.
            if (_boundObject.IsChangeStatus)
            {
                var confirmResult = await DialogHelper.ShowDialogAsync("修改课程班级将清空考勤结果，您确认修改吗？",
                               ShowButtonFlag.Left | ShowButtonFlag.Right, "取消", "确认修改", this, "提示");
                if (confirmResult != ShowDialogResult.Right)
                {
                    return;
                }
            }

            AttendanceHelper.Modify(this, _boundObject.SelectInfo, ModifyCompleted);
        }

        private async void ModifyCompleted(SelectCourseClassInfo selectInfo, Window parentWindow)
        {
            _boundObject.SelectInfo = selectInfo;
            SetClassName(selectInfo);
            // Built without the first-load query.
            var url = GetAttendanceUrl(false);
            // The first modification always takes this branch, because the page was loaded with
            // ?is_first_load=true; later modifications see the same address and just reload.
            if (url != H5Control.Browser.Address)
            {
                H5Control.Browser.Address = url;
                await Task.Delay(200);
                H5Control.Browser.Load(url);
            }
            else
            {
                H5Control.Browser.Reload();
            }
        }

        private void SetClassName(SelectCourseClassInfo selectInfo)
        {
            var className = string.Join("、", selectInfo.ClassInfos.Select(m => m.Name));
            // Example: class names joined with "、" are cut to 20 characters plus "...", then the
            // total count is appended, giving text like "A、B(共85人)".
            if (className.Length > 20) className = className.Substring(0, 20) + "...";

            var cont = AttendanceHelper.GetStudentCount(selectInfo);

            className = $"{className}(共{cont}人)";

            TbClassName.Text = className;
        }

        /// <summary>
        /// 获取考勤页面url
        /// </summary>
        private string GetAttendanceUrl(bool isFirst)
        {
            var configService = AutofacLocator.Current.Resolve<IConfigService>();
            // The page location is the configured H5Url followed by a fixed route.
            var url = configService.GetConfig().H5Url + "/class-attend/index.html#/index";
            if (isFirst) url += $"?is_first_load=true";
            return url;
        }

        private ClassRoomAttendanceBoundObject CreateBoundObject(SelectCourseClassInfo selectInfo)
        {
            var boundObject = new ClassRoomAttendanceBoundObject{SelectInfo = selectInfo};
            var url = GetAttendanceUrl(true);
            boundObject.Init(H5Control, url);
            boundObject.OpenHistoryRecord = OpenHistoryRecord;
            boundObject.OpenScan = OpenScan;
            boundObject.EditClassed = EditClassed;

            // success true suppresses the close prompt; false or a missing value keeps it.
            boundObject.CloseWindowed += isSuccess => _isShowCloseHint = !(isSuccess ?? false);

            return boundObject;
        }

        /// <summary>
        /// 编辑班级
        /// </summary>
        private void EditClassed()
        {
            // Page calls arrive through the bound object, so the selection view is opened on the
            // UI thread.
            Dispatcher.Invoke(() =>
            {
                AttendanceHelper.Modify(this, _boundObject.SelectInfo, ModifyCompleted);
            });
        }

        private void OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!_isShowCloseHint) return;

            var confirmResult = DialogHelper.ShowDialog("关闭将清空考勤结果，您确认关闭吗？",
                ShowButtonFlag.Left | ShowButtonFlag.Right, "取消", "确定", this, "提示");

            // Any result other than the right-hand confirm button cancels the close.
            e.Cancel = confirmResult != ShowDialogResult.Right;
        }

        private void OpenScan(string url)
        {
            Dispatcher.Invoke(() =>
            {
                var configService = AutofacLocator.Current.Resolve<IConfigService>();
                // The page supplies a path relative to the configured H5Url.
                url = configService.GetConfig().H5Url + url;

                var window = new ScanSignInView();
                window.MaxCoverTaskbarNot();
                _whiteboardOpenHelper.SetWindow(window);

                var _scanObject = new ScanSignInBoundObject();
                _scanObject.Init(window.H5Control, url);

                // Set when the page calls CloseWindow with any success value, when CloseEntity
                // runs, or when CheckWindowClosed times out; until then Closing is cancelled.
                var isTrueClose = false;
                _scanObject.CloseWindowed += (isSuccess) =>
                {
                    isTrueClose = true;
                };

                // The attendance window stays hidden while scanning; the Closed handler shows it
                // again.
                Hide();

                //添加功能实体对象
                FunctionEntityManager manager = AutofacLocator.Current.Resolve<FunctionEntityManager>();
                manager.AddEntity(_scanObject, true);

                window.Closing += (object sender, System.ComponentModel.CancelEventArgs args) =>
                {
                    if (isTrueClose) return;
                    args.Cancel = true;

                    _scanObject.NotifyCloseMessage();
                    // Not awaited: the Closing handler returns at once with the close cancelled
                    // while polling continues.
                    CheckWindowClosed(window, () =>
                    {
                        isTrueClose = true;
                    });
                };

                window.Closed += async (sender, args) =>
                {
                    // Unsubscribes from IM messages before the entity is removed from the manager.
                    _scanObject.ClosedCompleted();

                    await manager.RemoveEntity(_scanObject);

                    await Task.Delay(50);
                    // Shows this window again only if DialogHelper.CheckWindow still accepts it,
                    // then refreshes the page's sign-in status.
                    if (DialogHelper.CheckWindow(this))
                    {
                        Show();
                        _boundObject.RefreshScanSignInStatus();
                    }
                };
                window.Show();
            });
        }

        /// <summary>
        /// 检查窗口关闭
        /// </summary>
        private async Task CheckWindowClosed(Window window, Action setTrueClose)
        {
            // Polls once a second up to ten times and stops as soon as the window fails
            // CheckWindow; after about ten seconds it marks the close as real and closes, which
            // the Closing handler then allows.
            for (int i = 0; i < 10; i++)
            {
                await Task.Delay(1000);
                if (!DialogHelper.CheckWindow(window)) return;
            }

            setTrueClose();
            window.Close();
        }

        private void OpenHistoryRecord(string url)
        {
            Dispatcher.Invoke(() =>
            {
                // A new window is created when none exists or the previous one no longer passes
                // the check.
                if (!DialogHelper.CheckWindow(_historyWindow))
                {
                    _historyWindow = CreateHistoryWindow(url);
                }

                _historyWindow.Show();
                _historyWindow.Activate();
                if (_historyWindow.WindowState == WindowState.Minimized)
                {
                    _historyWindow.WindowState = WindowState.Normal;
                }
            });
        }

        private Window CreateHistoryWindow(string url)
        {
            var configService = AutofacLocator.Current.Resolve<IConfigService>();
            url = configService.GetConfig().H5Url + url;
            var window = new HistoryRecordView();
            window.MaxCoverTaskbarNot();
            _whiteboardOpenHelper.SetWindow(window);
            SetFunctionEntity(window);

            window.Title = "历史考勤记录";
            // The bound object is not kept and its CloseWindowed has no handler, so closing the
            // history window shows no prompt.
            var boundObject = new NormalBoundObject();
            boundObject.Init(window.H5Control, url);
            return window;
        }

        /// <summary>
        /// 设置窗口方法实体对象
        /// </summary>
        /// <param name="window">窗口</param>
        /// <param name="beginClosed">窗口开始关闭（有关闭动画情况下）</param>
        private void SetFunctionEntity(Window window, Action<Window> beginClosed = null)
        {
            // Resolved from the container on each call.
            var windowFunctionEntity = AutofacLocator.Current.Resolve<WindowFunctionEntity>();
            windowFunctionEntity.SetWindow(window, beginClosed);
        }
    }

    /// <summary>
    /// 历史考勤记录
    /// </summary>
    public partial class HistoryRecordView : Window
    {
        /// <summary>
        /// 历史考勤记录
        /// </summary>
        public HistoryRecordView()
        {
            InitializeComponent();
        }
    }

    
    /// <summary>
    /// 扫码签到
    /// </summary>
    public partial class ScanSignInView : Window
    {
        /// <summary>
        /// 扫码签到
        /// </summary>
        public ScanSignInView()
        {
            InitializeComponent();
        }
    }
}
