/*
 * Hosts the main full-screen drawing window and links it to outside processes. The constructor
 * stores the screen size in the shared Constant class, wires key, wheel and close handlers, and
 * resolves MicroLecturerServer from the Autofac locator. Loaded then maximizes the window and runs
 * the panel, button, touch and multi-screen setup. Once the window handle exists,
 * OnSourceInitialized hooks WndProc, which sends WM_COPYDATA JSON payloads to
 * DealCourseDesignSendMessage and numeric WM_MICMSG commands to DealMiroLectuerSendMessage; for
 * one command the result is sent back through the server. Two reflection helpers switch WPF's own
 * stylus handling off and on.
 */
using Autofac;
using Common.CommonLibrary;
using Common.CommonLibrary.Extensions;
using Common.ServiceLocator;
using CommonLibrary.CefSharp.Model;
using MicroLecturerLive.View;
using Mvvm.Common.WindowExtensions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using RalneNix;
using RalneNix.Enums;
using SolreVia.Common;
using SolreVia.Common.DoubleScreen;
using SolreVia.Common.MultiTouch;
using SolreVia.Enum;
using SolreVia.Server;
using SolreVia.ViewModel;
using LogHelper = SolreVia.Common.LogHelper;

namespace SolreVia
{
    /// <summary>
    /// DragWindow.xaml 的交互逻辑
    /// </summary>
    public partial class DragWindow : Window
    {
        /// <summary>
        /// Standard Win32 message id for WM_COPYDATA; Loaded lets it through the message filter and
        /// WndProc matches it.
        /// </summary>
        public const int WM_COPYDATA = 0x004A;
        /// <summary>
        /// Window-message id checked in WndProc; the wParam of such a message carries the command
        /// number that DealMiroLectuerSendMessage switches on.
        /// </summary>
        public const int WM_MICMSG = 0x0FB8;
        /// <summary>
        /// Win32 import. Loaded passes flag 1, which adds the message to the process-wide filter so
        /// UIPI lets it arrive from lower-integrity processes.
        /// </summary>
        [DllImport("user32", EntryPoint = "ChangeWindowMessageFilter")]
        public static extern bool ChangeWindowMessageFilter(uint msg, int flags);
        /// <summary>
        /// Matches the layout of the Win32 COPYDATASTRUCT, so Marshal.PtrToStructure in WndProc can
        /// read the block that lParam points to.
        /// </summary>
        public struct CopyDataStruct
        {
            public IntPtr dwData;
            public int cbData;
            /// <summary>
            /// LPStr makes the marshaler read lpData as a null-terminated ANSI string, converted
            /// with the system code page.
            /// </summary>
            [MarshalAs(UnmanagedType.LPStr)]
            public string lpData;
        }
        private bool hardwareIsLink = false;
        private bool isDogLink = false;
        private SolreVia.Server.MciroLecturerControlServer mControlServer = new SolreVia.Server.MciroLecturerControlServer();
        private SolreVia.Server.SendMsgToPPTControlServer mSendMsgToPPTControlServer = new SolreVia.Server.SendMsgToPPTControlServer();

        private bool isFirstSetup = true;
        private bool isBoardLink = true;
        private string ClickBtnName = "";
        private SolreVia.Server.DelayDealServer delayDealServer = new SolreVia.Server.DelayDealServer();
        private SolreVia.Enum.RecordType recordType;

        private DragWindowViewModel _viewModel;
        private SolreVia.Model.HotKeyValue hotKeyValue;
        /// <summary>
        /// These static fields are shared by every DragWindow instance and outlive any one window.
        /// </summary>
        private static bool _isInitLogin;
        private const int _lecturerValue = 2;
        private static CefSharpLogin _login;
        private List<SolreVia.Common.Browser> browsers;
        private float stylusPressure;

        public DragWindow()
        {
            // Exceptions are caught and ignored here, so if a step fails, every step after it is
            // skipped without notice.
            try
            {
                Constant.isScreenCopy = false;
                InitializeComponent();

                ///获取屏幕分辨率
                Constant.realFullScreenWidth = SystemParameters.PrimaryScreenWidth;
                Constant.realFullScreenHeight = SystemParameters.PrimaryScreenHeight;
                // With a 1920x1080 primary screen in device-independent units, the caps become 972
                // high and 1728 wide; Convert.ToInt32 rounds to the nearest integer, with halves
                // going to the even number.
                Constant.imgMaxHeight = Convert.ToInt32(Constant.realFullScreenHeight * 0.9);
                Constant.imgMaxWidth = Convert.ToInt32(Constant.realFullScreenWidth * 0.9);

                PreviewKeyDown += DragWindow_PreviewKeyDown;
                PreviewMouseWheel += DragWindow_PreviewMouseWheel;
                // The view model receives the window itself, and one expression assigns it to both
                // DataContext and _viewModel.
                this.DataContext = _viewModel = new DragWindowViewModel(this);
                this.RegisterContext(_viewModel);
                Closed += OnClosed;
                // Publishes this instance through the static Constant class, so code elsewhere can
                // reach the window.
                Constant.DragWindow = this;
                _microLecturerServer = AutofacLocator.Current.Resolve<MicroLecturerServer>();
                // Paired with the unsubscription in OnClosed.
                _microLecturerServer.ProcessExit += MicroLecturerServerOnProcessExit;
            }
            catch
            {

            }
        }

        private void MicroLecturerServerOnProcessExit()
        {
            // Dispatcher.Invoke runs the status update on the window's UI thread and blocks the
            // caller until it finishes, so ProcessExit can be raised from any thread; recording is
            // then shown as stopped.
            this.Dispatcher.Invoke(() =>
            {
                UpdateRecordStatus(false);
            });
        }

        private bool isThumpMouseLeave = false;

        private void OnClosed(object sender, EventArgs e)
        {
            // Removing the handler drops the server's reference to this window, so a later process
            // exit no longer calls UpdateRecordStatus on a closed window.
            _microLecturerServer.ProcessExit -= MicroLecturerServerOnProcessExit;
            MultiTouchHelper.GetInstance().Remove(this);
        }

        /// <summary>
        /// 禁用 WPF 的触控笔和鼠标输入，增强板书体验
        /// </summary>
        public void DisableWPFTabletSupport()
        {
            // WPF exposes no public API for this, so the internal StylusLogic is reached by
            // reflection. The loop calls the internal OnTabletRemoved with index 0 again and again
            // and stops only when the collection reports zero devices, so each call must remove
            // the first device.
            TabletDeviceCollection devices = Tablet.TabletDevices;

            if (devices.Count > 0)
            {
                object stylusLogic = typeof(InputManager).InvokeMember("StylusLogic",
                        BindingFlags.GetProperty | BindingFlags.Instance | BindingFlags.NonPublic, null,
                            InputManager.Current, null);

                if (stylusLogic != null)
                {
                    Type stylusLogicType = stylusLogic.GetType();

                    while (devices.Count > 0)
                    {
                        stylusLogicType.InvokeMember("OnTabletRemoved",
                            BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.NonPublic, null,
                                stylusLogic, new object[] { 0u });
                    }
                }
            }
        }

        /// <summary>
        /// Reverses DisableWPFTabletSupport through the internal EnableCore, then rebuilds the
        /// device list with the internal UpdateTablets. If a framework release renames either
        /// member, InvokeMember throws MissingMethodException.
        /// </summary>
        public void EnableWPFTabletSupport()
        {
            TabletDeviceCollection devices = Tablet.TabletDevices;

            if (devices.Count > 0)
            {
                object stylusLogic = typeof(InputManager).InvokeMember("StylusLogic",
                        BindingFlags.GetProperty | BindingFlags.Instance | BindingFlags.NonPublic, null,
                            InputManager.Current, null);

                if (stylusLogic != null)
                {
                    stylusLogic.GetType().InvokeMember("EnableCore",
                        BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.NonPublic, null,
                            stylusLogic, null);

                    devices.GetType().InvokeMember("UpdateTablets",
                        BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.NonPublic, null,
                        devices, null);
                }
            }
        }

        private void DragWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The window is hidden while it is set to Normal, moved to Left = 0 and then
                // maximized. Maximizing from that position fills the monitor at the left edge of
                // the virtual desktop, and the hidden in-between state is never drawn.
                this.Visibility = Visibility.Hidden;
                this.WindowState = WindowState.Normal;
                this.Left = 0;
                this.WindowState = WindowState.Maximized;
                this.Visibility = Visibility.Visible;
                // The storyboard exists only after Loaded, so code that touches _sb before this
                // point finds it null.
                _sb = new Storyboard();
                _sb.Completed += _sb_Completed;

                // The interface and design panel are set up before the buttons and the touch
                // registration, which come later in this method.
                InitInterface();
                InitDesignPanel();
                InitDesignPanelActionProgress();

                //解决在win7以及下操作系统下的消息被屏蔽问题
                if (!SolreVia.Common.RegistryHelpers.isXPOS())
                {
                    ChangeWindowMessageFilter(DragWindow.WM_COPYDATA, 1);
                }
                InitButtionStyle();
                //串口打开要终止系统睡眠
                if (!string.IsNullOrEmpty(Constant.YNSerialPortNum))
                {
                    // Sleep is blocked only when a serial port number is configured.
                    SolreVia.Common.SystemSleep.PreventForCurrentThread(true);
                }

                #region 双屏相关处理
                // Registers the PPT tool button and three drag surfaces (canvas, ink, design
                // panel) with the multi-screen helper.
                MultiScreenControlHelper.RegisterPptControl(BtnPPTTool);
                List<FrameworkElement> drags = new List<FrameworkElement>();
                drags.AddRange(new FrameworkElement[] { DragCanvas, ink, DesignPanel });
                MultiScreenControlHelper.RegisterDragThumb(drags.ToArray());
                #endregion

                RegisterFingerTouch();
                RegisterPptControl();
                RegisterExitLogin();
            }
            catch (Exception ex)
            {
                LogHelper.Info("窗体加载时失败,原因:" + ex.Message);
            }
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            try
            {
                // Global hotkeys are set only when FindProc reports true for "TabletDriver"; the
                // keyboard hook below is registered in every case.
                if (SolreVia.Common.ApplicationHelper.FindProc("TabletDriver"))
                {
                    SetHotKeyEvent();
                }
                RegisterKey();   //通过包含的方式设置win键盘钩子事件

                // The HwndSource exists only once the source is initialized. Adding the hook here
                // lets WndProc see every message sent to this window from then on.
                base.OnSourceInitialized(e);
                var source = PresentationSource.FromVisual(this) as HwndSource;
                if (source != null)
                {
                    var hwnd1 = source.Handle;
                    source.AddHook(WndProc);
                }
            }
            catch
            {

            }
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // For WM_COPYDATA, lParam points to a CopyDataStruct from the sending process. The
            // struct is valid only while the message is being handled, so it is read at once.
            if (msg == DragWindow.WM_COPYDATA) //消息ID
            {
                try
                {
                    DragWindow.CopyDataStruct dataStruct = (DragWindow.CopyDataStruct)Marshal.PtrToStructure(lParam, typeof(DragWindow.CopyDataStruct)); //通过窗体传递数据结构
                    // wParam tells what kind of payload arrived. Only 1034 does anything; 0, 1024,
                    // 1026 and all other values are ignored. A payload that cannot be read is
                    // dropped by the empty catch.
                    switch (wParam.ToInt32())
                    {
                        case 1034:
                            LogHelper.Info("获取课程设计发送过来的消息" + dataStruct.lpData);
                            DealCourseDesignSendMessage(dataStruct.lpData);
                            break;
                        case 0:
                            break;
                        case 1024:
                            break;
                        case 1026:
                            break;
                        default:
                            break;
                    }
                }
                catch
                {
                }
            }
            // For this message, wParam is a command number and lParam is not used.
            if (msg == WM_MICMSG)
            {
                int returnValue = DealMiroLectuerSendMessage(wParam.ToInt32());
                // Only command 1120 sends a reply. A return of 0 sends 1123, any other value sends
                // 1124; for example, a board with ink makes DealMiroLectuerSendMessage return 1,
                // so 1124 is sent.
                if (wParam.ToInt32() == 1120)
                {
                    if (returnValue == 0)
                    {
                        _microLecturerServer.ShowMicroLecturer(1123);
                    }
                    else
                    {
                        _microLecturerServer.ShowMicroLecturer(1124);
                    }
                }
            }

            return hwnd;
        }
        /// <summary>
        /// Parses a JSON OpenWindowParam and branches on its Type. Live view opens only for the
        /// EvaluateLive and LiveEnter keys. Exam and check-test types fill the shared
        /// RalneNixHelper.curKnowledge and open the course test window. Any parse or null failure
        /// is swallowed.
        /// </summary>
        public void DealCourseDesignSendMessage(string msg)
        {
            try
            {
                OpenWindowParam openParam = msg.JsonDeserializeObject<OpenWindowParam>();
                OpenWindowType openType = openParam.Type;
                switch (openType)
                {
                    case OpenWindowType.OpenEvaluate:
                    case OpenWindowType.Native:
                        OpenWindowData openWindowData = openParam.Data.JsonDeserializeObjectFromObject<OpenWindowData>();
                        // The Data part is deserialized a second time into the type that fits this
                        // branch. Any other key does nothing.
                        if (openWindowData.Key == OpenWindowDataKey.EvaluateLive || openWindowData.Key == OpenWindowDataKey.LiveEnter)
                        {
                            LiveSdkHelper.OpenLiveView(null, true, null, null, null, null,
                                openWindowData.LiveId, openWindowData.CourseId, openWindowData.ChapterId);
                        }
                        break;
                    case OpenWindowType.ArrangeExam:
                    case OpenWindowType.OpenCourseCheckTest:
                        CourseOpenParam courseOpenParam = openParam.Data.JsonDeserializeObjectFromObject<CourseOpenParam>();
                        if (courseOpenParam == null)
                        {
                            return;
                        }
                        // curKnowledge is static and shared, so it is created lazily and later
                        // opens overwrite its fields.
                        if (RalneNixHelper.curKnowledge == null)
                            RalneNixHelper.curKnowledge = new RalneNix.Models.SelectCourseKnowledge();
                        RalneNixHelper.curKnowledge.version = courseOpenParam.versionId;
                        RalneNixHelper.curKnowledge.chapter = courseOpenParam.chapterId;
                        RalneNixHelper.curKnowledge.id = courseOpenParam.courseId;
                        RalneNixHelper.curKnowledge.chapterName = courseOpenParam.chapterName;
                        // OpenCourseCheckTest selects the exam tab; ArrangeExam selects the
                        // assignment tab.
                        RalneNixHelper.curKnowledge.courseTestTab = openType == OpenWindowType.OpenCourseCheckTest ? CourseTestTab.exam : CourseTestTab.assignment;
                        OpenCourseTestWin();
                        break;
                    default:
                        break;
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Runs one command sent by another process and returns 0, except for 1120 when the board
        /// has content. Each case reads its settings from an INI file in the user's roaming
        /// application data. Unknown codes do nothing, and all exceptions are swallowed, so the
        /// caller gets 0 on failure.
        /// </summary>
        public int DealMiroLectuerSendMessage(int msgValue)
        {
            int isSK = 0;
            string capCamPath = string.Empty;
            string APPDataPath = string.Empty;
            string filePath = string.Empty;

            try
            {
                switch (msgValue)
                {
                    case 1111:
                        UpdateRecordStatus(true);
                        break;
                    case 1110:
                        UpdateRecordStatus(false);
                        break;
                    case 1112:
                        this.Activate();
                        this.Topmost = true;
                        break;
                    case 1115:
                        #region 文档
                        this.Activate();
                        // The config folder sits under the roaming ApplicationData folder; if the
                        // folder or the INI file is missing, capCamPath stays empty.
                        APPDataPath = String.Format("{0}\\ElleTia\\MicroLecturer\\", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
                        if (Directory.Exists(APPDataPath))
                        {
                            filePath = System.IO.Path.Combine(APPDataPath, "microconfig.ini");
                            if (File.Exists(filePath))
                            {
                                capCamPath = OperateIniFile.ReadIniData("CaptureCfg", "CapCamPath", "", filePath);
                            }
                        }

                        // Called even with an empty path when no config was found.
                        SetImageFromThirdApp(capCamPath);
                        #endregion
                        break;
                    case 1117:
                        this.Activate();
                        this.Topmost = true;

                        #region 笔飞
                        if (DesignPanel != null)
                        {
                            capCamPath = string.Empty;

                            double positionX = 0;
                            double positionY = 0;
                            APPDataPath = string.Empty;
                            filePath = string.Empty;

                            APPDataPath = String.Format("{0}\\ElleTia\\MicroLecturer\\", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
                            if (Directory.Exists(APPDataPath))
                            {
                                filePath = System.IO.Path.Combine(APPDataPath, "microconfig.ini");

                                if (File.Exists(filePath))
                                {
                                    capCamPath = OperateIniFile.ReadIniData("CaptureCfg", "CapCamPath", "", filePath);
                                    OperateIniFile.ReadIniData("CaptureCfg", "CapCamWidth", "", filePath);
                                    OperateIniFile.ReadIniData("CaptureCfg", "CapCamHeight", "", filePath);
                                }
                            }
                            else
                            {
                                Directory.CreateDirectory(APPDataPath);
                            }
                            // With no capture path configured, neither the tool switch nor the OCR
                            // below happens.
                            if (!string.IsNullOrEmpty(capCamPath))
                            {
                                // Switches to the cursor tool: the four mouse buttons are selected
                                // and the eraser and pencil buttons are cleared, so every toolbar
                                // copy shows the same state.
                                DesignPanel.SetCursor();
                                Constant.curStatus = CursorStatus.Cursor;
                                MouseButton.IsSelect = true;
                                MouseButton2.IsSelect = true;
                                MouseButton3.IsSelect = true;
                                MouseButton4.IsSelect = true;

                                EraserButton.IsSelect = false;
                                EraserButton2.IsSelect = false;
                                EraserButton3.IsSelect = false;
                                EraserButton4.IsSelect = false;

                                PencilButton.IsSelect = false;
                                PencilButton2.IsSelect = false;
                                PencilButton3.IsSelect = false;
                                PencilButton4.IsSelect = false;

                                // OCR runs only when at least one user is logged in; otherwise the
                                // login page opens.
                                if (Constant.Login_UserList.Count > 0)
                                {
                                    try
                                    {
                                        BaiduOCRServer baiduOCRServer = new BaiduOCRServer();
                                        // The callback may come from a worker thread, so the text
                                        // is added through the Dispatcher. positionX and positionY
                                        // are never changed, so the recognized text is placed at
                                        // (0, 0).
                                        baiduOCRServer.M_Action_CutPic = (OCRText) =>
                                        {
                                            this.Dispatcher.Invoke(() =>
                                            {
                                                DesignPanel.CreateText(OCRText, positionX, positionY);
                                            });
                                        };
                                        baiduOCRServer.PicOCR(capCamPath);
                                    }
                                    catch
                                    {
                                    }
                                }
                                else
                                {
                                    WebLogin(null);
                                }
                            }
                        }
                        #endregion

                        break;
                    case 1118:
                        #region 图片
                        // The design panel opens unless a camera image is being fetched while a
                        // course test window exists, and only if it is not open yet.
                        if (!Constant.IsGetCameraImage || Constant.winCourseTest == null)
                        {
                            if (!Constant.IsDesignPanelOpen)
                            {
                                ShowDesignPanel();
                            }
                        }
                        #endregion
                        break;
                    case 1119:
                        try
                        {
                            string savePath = string.Empty;
                            APPDataPath = String.Format("{0}\\ElleTia\\MicroLecturer\\", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
                            if (Directory.Exists(APPDataPath))
                            {
                                filePath = System.IO.Path.Combine(APPDataPath, "microconfig.ini");

                                if (File.Exists(filePath))
                                {
                                    savePath = OperateIniFile.ReadIniData("RecordCfg", "RecordPath", "", filePath);
                                }
                            }
                            else
                            {
                                Directory.CreateDirectory(APPDataPath);
                            }

                            // An empty RecordPath skips saving. The file name comes from the full
                            // path, so a path ending in "a.png" saves under "a.png".
                            if (savePath != "")
                            {
                                DesignPanel.SaveFile(savePath, Path.GetFileName(savePath), true);
                            }
                        }
                        catch
                        { }
                        break;
                    case 1120:
                        try
                        {
                            // When the flag is still false, IsInkCanvasHasContent is called first;
                            // the decision below reads Constant.IsBoardHasContent afterwards, not
                            // the call's return value.
                            if (!Constant.IsBoardHasContent)
                            {
                                DesignPanel.IsInkCanvasHasContent();
                            }

                            if (Constant.IsBoardHasContent)
                            {
                                // The only place isSK becomes nonzero; WndProc turns it into reply
                                // 1124.
                                isSK = 1;
                            }
                        }
                        catch
                        { }
                        break;
                    case 1121:
                        try
                        {
                            // Sets the static Constant.ClickBtnName, not this window's field of
                            // the same name, before the login opens.
                            Constant.ClickBtnName = "MiroLectuer";
                            WebLogin(null);
                        }
                        catch
                        { }
                        break;
                    case 1126:
                        OpenCourseDesign();
                        break;
                    case 1122:
                        // The callback runs only after the lecturer application window finishes.
                        // It tells the server with code 8 and notifies through a new
                        // MciroLecturerControlServer instance rather than the mControlServer
                        // field.
                        OpenApplyLecturerWindow(Constant.LoginParam, () =>
                        {
                            _microLecturerServer.ShowMicroLecturer(8);
                            SolreVia.Server.MciroLecturerControlServer mControlServer = new SolreVia.Server.MciroLecturerControlServer();
                            mControlServer.NoteMicroLecturer();
                        });
                        break;
                }
            }
            catch (Exception)
            { }
            return isSK;
        }



        #region 变量定义
        /// <summary>
        /// Tracks whether the global keyboard hook is already installed.
        /// </summary>
        private bool _isInstallHotHook = false;

        #region 全局快捷按钮相关的状态变量

        //全局快捷键定义
        HotKey LeftButtonHotKey;
        HotKey RightButtonHotKey;
        HotKey EHotKey;
        HotKey SwitchInputDeviceKey;//笔和手指输入切换组合键（+）
        #endregion

        private bool isStylusDown = false;
        private bool isStylusUp = false;
        private bool isCloseToobar = false;

        private Storyboard _sb;
        #endregion

        private string browseapp = "";
        private string browsName = "";
        private string isPlayInMainScren="1";
        object timerObject = new object();
        object timerObjectToolBar = new object();
        object timerObjectDragThumb = new object();
        /// <summary>
        /// System.Threading.Timer callbacks run on thread-pool threads, so any UI work they do has
        /// to go through the window's Dispatcher.
        /// </summary>
        System.Threading.Timer timer;
        System.Threading.Timer timerToolBar;
        System.Threading.Timer timerDragThumb;
        private int mouseWheelTime;
        private bool isEnableClose;
        private bool isShowHotKeyTip = true;
        /// <summary>
        /// Readonly: it is set only in the constructor from the Autofac locator. It carries
        /// ProcessExit, which is unsubscribed in OnClosed, and the ShowMicroLecturer replies sent
        /// from WndProc.
        /// </summary>
        private readonly MicroLecturerServer _microLecturerServer;
    }
}
