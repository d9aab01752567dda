/*
 * Starts the application from a hidden window. The constructor shows the main DragWindow, resets
 * login and hardware fields in the ini file, then starts self-update, hardware checks, network
 * polling, add-in registration and helper processes, many of them on background tasks. The
 * DragWindow held in mainForm is the shared state: arrival of one USB device, display changes, a
 * relaunched tablet driver and power resume each close it and build a new one. A two-second timer
 * watches for the tablet driver process while Constant.hasBordUsb is set. Hardware, network and
 * path results are published through static fields on Constant for other code to read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Autofac;
using Common.ServiceLocator;
using HidSharp.Exceptions;
using LibUsbDotNet.DeviceNotify;
using Microsoft.Win32;
using SolreVia.Common;
using SolreVia.Common.DoubleScreen;
using SolreVia.Common.IMLoginManager;
using SolreVia.Server;
using SolreVia.Services.PluginService;
using MicroLecturerLive.IServices;

namespace SolreVia
{
    /// <summary>
    /// StartUp.xaml 的交互逻辑
    /// </summary>
    public partial class StartUp : Window
    {
        //先创建对象，后面会在切换逻辑中用到
        System.Timers.Timer _timer;
        MciroLecturerControlServer mControlServer = new MciroLecturerControlServer();
        /// <summary>
        /// Used only by the display-change handler, to wait 1000 ms before deciding whether to
        /// rebuild the main window.
        /// </summary>
        DelayDealServer delayDealServer = new DelayDealServer();
        /// <summary>
        /// The current main window. It is null between pause and continu and briefly inside
        /// ReBuidMainform, so each user of it checks for null first.
        /// </summary>
        DragWindow mainForm;

        bool isYNhardware = false;
        bool isBoardLink = false;
        bool isBoardLinkChange = false;
        bool isPenTabletLink = false;
        bool isDealay = false;
        System.IO.Ports.SerialPort ComDevice = new System.IO.Ports.SerialPort();
        List<string> portNames = new List<string>();
        /// <summary>
        /// The delegates are kept in fields so that detachEventsHandlers can remove the same
        /// instances it added.
        /// </summary>
        SessionEndedEventHandler seeh;
        PowerModeChangedEventHandler pmceh;
        private bool isFirstSetup = true;
        int errorCount;
        bool isCheckAgain = false;
        bool isFisrtCheckOk = false;
        /// <summary>
        /// Every step runs inside one try block, so an exception in any step skips all the steps
        /// after it and is only logged. initIniFile runs before the hardware checks because it
        /// writes HardCheck Status false; GetHidHardwareNum and the USB handler write true later
        /// when hardware is found.
        /// </summary>
        public StartUp()
        {
            try
            {
                InitializeComponent();

                mainForm = new DragWindow();
                mainForm.Show();
                initIniFile();
                Update();
                // Subscribed before DogCheck and USBBoardCheck run, so devices that change after
                // startup are still seen.
                Constant.UsbDeviceNotifier.OnDeviceNotify += UsbDeviceNotifier_OnDeviceNotify;
                SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;
                DogCheck();
                USBBoardCheck();
                GetHidHardwareNum();
                //检查是否需要模拟ppt
                if (!CheckYNPPTPlugIn())
                {
                    // Registration runs only when CheckYNPPTPlugIn reports that the add-in keys
                    // are not all present.
                    RegistaPPT();
                }


                CheckNet();
                InitServer();

                // System.Timers.Timer raises Elapsed on a thread-pool thread, so Timer_Tick must
                // marshal any work on mainForm through the Dispatcher.
                _timer = new System.Timers.Timer(2000);  //实例化Timer类，设置间隔时间为2000毫秒（即2秒）；    
                _timer.Elapsed += Timer_Tick;
                _timer.AutoReset = true;
                _timer.Start();

                UserCursorCanSetCheck();
                MoveAndStartDoubleScreenHookCore();
                StartPPTControl();

                //检测是否需要传输文件
                SetupUploadTool();

                // Runs after mainForm has been created, because the manager is handed a callback
                // that returns the window.
                InitIMLoginManager();

                //开启
                StartMobileControl();
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }

        }

        /// <summary>
        /// 初次设置安装的soft
        /// </summary>
        private void SetupUploadTool()
        {
            // Runs on a background task. The uploader starts only when the ini file exists,
            // Setup/TaskFinish reads "false" in any letter case, and the configured upload path
            // exists. A missing TaskFinish value reads as "", so nothing is launched.
            Task.Factory.StartNew(() =>
            {
                if (File.Exists(Constant.iniFile))
                {
                    if (OperateIniFile.ReadIniData(EnumIni.Setup.ToString(), "TaskFinish", "", Constant.iniFile).ToLower() == "false")
                    {
                        var uploadPath = AutofacLocator.Current.Resolve<MicroLecturerLive.IServices.IConfigService>().GetResourcesUploadFilePath();
                        if (File.Exists(uploadPath))
                        {
                            ApplicationHelper.StartApp(uploadPath, "");
                        }
                    }
                }
            });
        }


        private void GetHidHardwareNum()
        {
            // Reads the serial number off the UI thread. A non-empty result marks the serial port
            // as present and is stored in three Constant fields. It also sets HardCheck Status to
            // true and is passed to data analytics. An empty result or an exception leaves all of
            // that unchanged; exceptions are logged at Info level only.
            Task.Run(() =>
            {
                try
                {
                    LogHelper.Info("开始读取新版讲台编号");
                    var hardwardNum = HidManager.GetSnFromHid();
                    LogHelper.Info("成功读取新版讲台编号：" + hardwardNum);

                    if (!string.IsNullOrEmpty(hardwardNum))
                    {
                        Constant.hasYNSerialPort = true;
                        Constant.YNSerialPortNum = hardwardNum;
                        Constant.hardwareNum = hardwardNum; // 设置窗口显示的序列号
                        OperateIniFile.WriteIniData(EnumIni.HardCheck.ToString(), EnumIni.Status.ToString(), true.ToString(), Constant.iniFile);
                        UserLoginServer.SetDataAnalyticsSn(hardwardNum);
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.Info("读取新版讲台编号出错：" + ex.Message);
                }
            });
        }

        /// <summary>
        /// 初始化配置文件
        /// </summary>
        private void initIniFile()
        {
            // Clears the stored user fields and sets HardCheck Status to false on every start, so
            // a true value left from an earlier run does not survive. Any error is swallowed.
            try
            {
                OperateIniFile.WriteIniData(EnumIni.HardCheck.ToString(), EnumIni.Status.ToString(), false.ToString(), Constant.iniFile);
                OperateIniFile.WriteIniData(EnumIni.UserLogin.ToString(), EnumIni.Uid.ToString(), "", Constant.iniFile);
                OperateIniFile.WriteIniData(EnumIni.UserLogin.ToString(), EnumIni.HeadImagePath.ToString(), "", Constant.iniFile);
                OperateIniFile.WriteIniData(EnumIni.UserLogin.ToString(), EnumIni.UserOccupationType.ToString(), "", Constant.iniFile);
                OperateIniFile.WriteIniData(EnumIni.UserLogin.ToString(), EnumIni.UserName.ToString(), "", Constant.iniFile);
                OperateIniFile.WriteIniData(EnumIni.UserLogin.ToString(), EnumIni.UserName.ToString(), "", Constant.iniFile);
                OperateIniFile.WriteIniData(EnumIni.UserLogin.ToString(), EnumIni.ExportBoardPath.ToString(), "", Constant.iniFile);
            }
            catch { }
        }
        /// <summary>
        /// Only the device with vendor 0x256C and product 0x6e changes hasBordUsb and the ini
        /// status. A notification from any other device, whether arrival or removal, only reruns
        /// DogCheck.
        /// </summary>
        private void UsbDeviceNotifier_OnDeviceNotify(object sender, DeviceNotifyEventArgs e)
        {
            try
            {
                if ((e.Device.IdVendor == 0x256C) && (e.Device.IdProduct == 0x6e))
                {
                    switch (e.EventType)
                    {
                        case EventType.DeviceArrival://插入
                            Constant.hasBordUsb = true;
                            // On arrival the main window is rebuilt before the status is written.
                            // Removal clears the flag and the status but does not rebuild.
                            ReBuidMainform();
                            OperateIniFile.WriteIniData(EnumIni.HardCheck.ToString(), EnumIni.Status.ToString(), true.ToString(), Constant.iniFile);
                            break;
                        case EventType.DeviceRemoveComplete://拔出
                            Constant.hasBordUsb = false;
                            OperateIniFile.WriteIniData(EnumIni.HardCheck.ToString(), EnumIni.Status.ToString(), false.ToString(), Constant.iniFile);
                            break;
                    }
                }
                else
                {
                    //兼容新用户量产的黑板狗，把量产的狗又改回原来的官网狗了
                    DogCheck();
                }
            }
            catch (Exception ex)
            {
                LogHelper.Info("硬件检测时出现错误：" + ex.Message);
            }

        }

        /// <summary>
        /// Does nothing when mainForm is null, so a rebuild cannot run while the window is paused.
        /// Ink and the current page are saved and hotkeys are removed before Close, so the new
        /// window can start from saved content. Called from the USB handler, from the
        /// display-change callback and from the timer through the Dispatcher.
        /// </summary>
        private void ReBuidMainform()
        {
            try
            {
                if (mainForm != null)
                {
                    mainForm.SaveCurrentIInk();
                    mainForm.RemoveHotKey();
                    mainForm.DesignPanel.SaveCurrentPage();
                    mainForm.Close();
                    mainForm = null;
                    // The second preview screen belongs to the old window, so it is closed and
                    // cleared together with it.
                    if (Constant.wSecondPreScreen != null)
                    {
                        Constant.wSecondPreScreen.Close();
                        Constant.wSecondPreScreen = null;
                    }
                    if (mainForm == null)
                    {
                        // Resets the shared drag-thumb and design-panel geometry on Constant
                        // before the new window is constructed, so values from the old window are
                        // not carried over.
                        Constant.DragThumbLeft = -100;
                        Constant.DragThumbTop = -100;
                        Constant.DesigenPanelGridWith = 0;
                        Constant.DesigenPanelGridHeight = 0;
                        Constant.DesigenPanelGridLeft = -1000;
                        Constant.DesigenPanelGridTop = -1000;
                        mainForm = new DragWindow();
                        mainForm.Show();
                        // Only the first entry of each login list is replayed into the new window;
                        // an empty list leaves that part logged out.
                        if (Constant.userList.Count > 0)
                            mainForm.DesignPanel.DealLogin(Constant.userList[0]);
                        if (Constant.Login_UserList.Count > 0)
                            mainForm.DealLogin(Constant.Login_UserList[0]);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }


        /// <summary>
        /// Called once at startup and again for every USB notification that does not come from the
        /// board device.
        /// </summary>
        private void DogCheck()
        {
            DogCheckServer.HardWareCheck();
        }
        private void USBBoardCheck()
        {
            BoardCheckServer bcs = new BoardCheckServer();
            bcs.BoardCheck();
        }
        /// <summary>
        ///屏幕分辨率发生改变需要操作
        /// </summary>
        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            // The callback is assigned after DelayDeal is started. When it reports isOK, the work
            // is marshalled to the UI thread and the window is rebuilt unless
            // Constant.isStartSetScreenEx is set.
            LogHelper.Info("屏幕分辨率改变了");
            delayDealServer.DelayDeal(1000);
            delayDealServer.M_Action_Progress = (isOK) =>
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    if (isOK)
                    {
                        if (!Constant.isStartSetScreenEx)
                        {
                            ReBuidMainform();
                        }
                        else
                        {
                            // The flag works once: this change is skipped and the flag is cleared,
                            // so the next display change rebuilds the window again.
                            Constant.isStartSetScreenEx = false;
                        }
                    }
                }));
            };
        }
        /// <summary>
        /// Uses reflection to read the non-public StylusLogic of InputManager.Current. It removes
        /// tablets until the collection is empty, and does nothing when no tablet is listed or
        /// StylusLogic comes back null.
        /// </summary>
        public static void DisableWPFTabletSupport()
        {
            // Get a collection of the tablet devices for this window.  
            TabletDeviceCollection devices = Tablet.TabletDevices;

            if (devices.Count > 0)
            {
                // Call the StylusLogic method on the InputManager.Current instance.  
                object stylusLogic = typeof(System.Windows.Input.InputManager).InvokeMember("StylusLogic",
                    BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.GetProperty,
                    null, InputManager.Current, null);

                if (stylusLogic != null)
                {
                    Type stylusLogicType = stylusLogic.GetType();

                    // The following code gets all of the tablet destroyed.  
                    while (devices.Count > 0)
                    {
                        // Each call removes the tablet at index 0, so the loop ends because every
                        // pass makes devices.Count smaller by one.
                        stylusLogicType.InvokeMember("OnTabletRemoved",
                          BindingFlags.NonPublic | BindingFlags.InvokeMethod | BindingFlags.Instance,
                          null, stylusLogic, new object[] { (uint)0 });
                    }
                }
            }
        }
        /// <summary>
        /// The reverse of DisableWPFTabletSupport. EnableCore re-enables stylus handling and
        /// UpdateTablets re-enumerates the collection. It is skipped when no tablet is listed.
        /// </summary>
        public static void EnableWPFTabletSupport()
        {
            // Get a collection of the tablet devices for this window.  
            TabletDeviceCollection devices = Tablet.TabletDevices;

            if (devices.Count > 0)
            {
                // Call the StylusLogic method on the InputManager.Current instance.  
                object stylusLogic = typeof(System.Windows.Input.InputManager).InvokeMember("StylusLogic",
                    BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.GetProperty,
                    null, InputManager.Current, null);

                if (stylusLogic != null)
                {
                    Type stylusLogicType = stylusLogic.GetType();

                    stylusLogicType.InvokeMember("EnableCore",
                    BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.InvokeMethod,
                    null, stylusLogic, null);

                    devices.GetType().InvokeMember("UpdateTablets",
                    BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.InvokeMethod,
                    null, devices, null);

                }
            }
        }

        /// <summary>
        /// 定时器处理方法
        /// </summary>
        private void Timer_Tick(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Every tick does the same work; there is no state between ticks apart from the cached
            // driver path.
            TimerTabletDriverRunCheck();
        }

        /// <summary>
        /// Runs only while hasBordUsb is set and no TabletDriver process is found. The install path
        /// is looked up once and cached in Constant.tabletDriverPath; the second uninstall key is
        /// tried only when the first key is missing altogether.
        /// </summary>
        private void TimerTabletDriverRunCheck()
        {
            try
            {
                string tName = "TabletDriver";
                if (Constant.hasBordUsb)
                {
                    if (!ApplicationHelper.FindProc(tName))
                    {
                        if (string.IsNullOrEmpty(Constant.tabletDriverPath))
                        {
                            RegistryKey rs = RegistryHelpers.GetRegistryKey(@"SOFTWARE\Microsoft\Windows\" +
                                    "CurrentVersion\\Uninstall\\{39089688-F09E-4DAD-8C80-647D3DF68630}_is1");

                            if (rs != null)
                            {
                                // "Nothing" is the default for a missing InstallLocation. In that
                                // case the path stays empty, and File.Exists returns false for an
                                // empty path, so nothing is started.
                                string proPath = rs.GetValue("InstallLocation", "Nothing").ToString();
                                if (proPath != "Nothing")
                                {
                                    // The path is built by plain concatenation. For example, an
                                    // InstallLocation of "D:\Tools\" gives
                                    // "D:\Tools\TabletDriver.exe".
                                    Constant.tabletDriverPath = proPath + tName + ".exe";
                                }
                            }
                            else
                            {
                                rs = RegistryHelpers.GetRegistryKey(@"SOFTWARE\Microsoft\Windows\" +
                                    "CurrentVersion\\Uninstall\\{62047893-F186-48B8-83A5-1C74D8666D19}_is1");
                                if (rs != null)
                                {
                                    string proPath = rs.GetValue("InstallLocation", "Nothing").ToString();
                                    if (proPath != "Nothing")
                                    {
                                        Constant.tabletDriverPath = proPath + tName + ".exe";
                                    }
                                }
                            }
                        }
                        if (File.Exists(Constant.tabletDriverPath))
                        {
                            // After the driver is started, the window is rebuilt on the UI thread
                            // because this code runs on the timer's thread-pool thread.
                            ApplicationHelper.StartApp(Constant.tabletDriverPath, "-hide");
                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                if (mainForm != null)
                                {
                                    ReBuidMainform();
                                }
                            }));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }

        private void Update()
        {
            // Waits one second on a background task, then runs the self-update and the normal
            // update. The connection's Closed callback closes the main window on the UI thread;
            // the ?. skips this while mainForm is null.
            Task.Factory.StartNew(() =>
            {
                System.Threading.Thread.Sleep(1000);
                UpdateHelper.StartSelfUpdate();
                UpdateHelper.StartUpdate(true);
                var uc = new UpdateConnectServer();
                uc.Closed = () =>
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        mainForm?.CloseWindow();
                    }));
                };
                uc.StartTask();
            });
        }
        private void CheckNet()
        {
            // A long-running loop for the lifetime of the process. Every 10 seconds it pings the
            // host list and stores the result in Constant.isNetLink for other code to read. Any
            // exception is swallowed and the loop goes on.
            Task.Factory.StartNew(() =>
            {
                while (true)
                {
                    try
                    {
                        string[] host = "www.baidu.com;www.cnblogs.com;www.csdn.com".Split(';');
                        int timeout = 0;
                        // How success over several hosts is judged is up to MyPing; this code only
                        // maps its result to true or false.
                        if (ApplicationHelper.MyPing(host, out timeout))
                        {
                            Constant.isNetLink = true;
                        }
                        else
                        {
                            Constant.isNetLink = false;
                        }
                        System.Threading.Thread.Sleep(10000);
                    }
                    catch
                    {
                    }
                }
            }, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// 自己创建鼠标
        /// </summary>
        private void UserCursorCanSetCheck()
        {
            // The cursors are stored on Constant so other windows can use them.
            Constant.penCursor = CursorCreater.GetCursorFromResource("Pen");
            Constant.eraserCur = CursorCreater.GetCursorFromResource("EraserCur");
        }

        /// <summary>
        /// Subscribes the suspend/resume and session-end handlers. Any failure is logged at Info
        /// level and leaves the handlers unsubscribed.
        /// </summary>
        private void addEventsHandlers()
        {
            try
            {
                // Make a new event handler for the session ended event
                seeh = new SessionEndedEventHandler(SystemEvents_SessionEnded);

                // Make a new event handler for the power mode changed event
                pmceh = new PowerModeChangedEventHandler(SystemEvents_PowerModeChanged);

                // Add the event handlers
                SystemEvents.SessionEnded += seeh;
                SystemEvents.PowerModeChanged += pmceh;
            }
            catch (Exception ex)
            {
                LogHelper.Info("添加对系统休眠处理事件时出现异常：" + ex.Message);
            }
        }
        /// <summary>
        /// Both removals are guarded by the pmceh null check.
        /// </summary>
        private void detachEventsHandlers()
        {
            // This function is used to properly detatch the event handlers
            // Make sure we aren't trying to detatch a pointer we don't have
            if (pmceh != null)

                // Detatch the event handler since we're unloading
                SystemEvents.SessionEnded -= seeh;

            if (pmceh != null)

                // Detatch the event handler again
                SystemEvents.PowerModeChanged -= pmceh;
        }

        /// <summary>
        /// Suspend leads to pause and Resume leads to continu; every other mode is ignored.
        /// Exceptions are swallowed.
        /// </summary>
        private void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            LogHelper.Info("SystemEvents_PowerModeChanged事件");
            try
            {
                // If the mode is suspended, show the tip box
                if (e.Mode == PowerModes.Suspend)
                {
                    pause();
                }
                else if (e.Mode == PowerModes.Resume)
                {
                    continu();
                }
            }
            catch
            {
            }
        }

        private void SystemEvents_SessionEnded(object sender, SessionEndedEventArgs e)
        {
            LogHelper.Info("SystemEvents_SessionEnded事件");
            try
            {
                // Ends the whole application with exit code 0 when the Windows session ends.
                Application.Current.Shutdown(0);
            }
            catch
            {
            }
        }

        /// <summary>
        /// The timer is stopped first so a tick cannot relaunch the driver or rebuild a window
        /// while it is being closed. The main window saves its ink and page, has its interface set
        /// to false, is closed, and is then set to null.
        /// </summary>
        private void pause()
        {
            LogHelper.Info("系统休眠了");
            _timer.Stop();
            if (mainForm != null)
            {
                mainForm.SaveCurrentIInk();
                mainForm.DesignPanel.SaveCurrentPage();
                mainForm.SetInterfaceByGraphicstabletCheck(false);
                mainForm.Close();
                mainForm = null;
            }
        }

        /// <summary>
        /// Creates a new window only when pause has cleared the old one, then starts the timer
        /// again.
        /// </summary>
        private void continu()
        {
            LogHelper.Info("系统唤醒了");
            if (mainForm == null)
            {
                LogHelper.Info("重新创建窗口");
                mainForm = new DragWindow();
                mainForm.Show();

            }
            _timer.Start();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The StartUp window itself is never shown to the user; DragWindow is the visible
            // interface.
            Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Creates MyDiskServer at most once, since the null check skips it when one already
        /// exists, and starts its task processing.
        /// </summary>
        public void InitServer()
        {
            if (Constant.myDiskServer == null)
            {
                Constant.myDiskServer = new MyDiskServer();
                Constant.myDiskServer.GetTaskAndDeal();
            }
        }

        /// <summary>
        /// 通过检测检查PPT插件是否启用
        /// </summary>
        /// <returns></returns>
        public static bool CheckYNPPTPlugIn()
        {
            //Microsoft Office PowerPoint
            RegistryKey rsPPT = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Office\PowerPoint\Addins\YNPPTAddIn");
            // Returns true only when the Office add-in key for YNPPTAddIn exists, the second
            // suite's Office key exists, and that suite's AddinsWL holds a YNPPTAddIn value. For
            // example, if the add-in key is present but the suite key is absent, the result is
            // false and the constructor calls RegistaPPT.
            if (rsPPT == null)
            {
                LogHelper.Info("当前用户没有注册PPT插件");
                return false;
            }
            if (Registry.CurrentUser.OpenSubKey(@"Software\Kingsoft\Office") != null)
            {
                RegistryKey rsWPS = Registry.CurrentUser.OpenSubKey(@"Software\Kingsoft\Office\WPP\AddinsWL\");
                if (rsWPS == null)
                {
                    LogHelper.Info("当前用户没有注册WPS");
                    return false;
                }
                else
                {
                    // The name match uses string.Equals, which is ordinal and case-sensitive.
                    if (rsWPS.GetValueNames().FirstOrDefault(M => M.Equals("YNPPTAddIn")) == null)
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// 双大屏幕屏幕偏移程序相关，启动幕偏移程序，以及拷贝幕偏移程序到当前目录下
        /// </summary>
        private static void MoveAndStartDoubleScreenHookCore()
        {
            #region 屏幕偏移
            try
            {
                // The transfer program is copied and started only on Windows 10, as reported by
                // ProcessHelper.
                if (!ProcessHelper.GetIsWin10())//只有win10+双大屏
                {
                    LogHelper.Info("当前不是win10系统，不启动双大屏偏移程序");
                    return;
                }

                // The valid transfer file is copied first, so that the message transfer it starts
                // has its program in place.
                ExScreenMessageTransfer.GetAndCopyValidTransferFile();
                ExScreenMessageTransfer.GetInstance().StartMessageTransfer();
            }
            catch (Exception err)
            {
                LogHelper.Error("拷贝屏幕偏移程序失败", err);
            }
            #endregion
        }

        /// <summary>
        /// 启动PPT控制器（程序目录下的JaltaRen.exe），它的窗口已在时不启动
        /// </summary>
        private static void StartPPTControl()
        {
            try
            {
                var pptControlPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "JaltaRen.exe");
                // Starts the controller only when no window with that title exists and the
                // executable sits in the application base directory, so a second copy is not
                // launched.
                if (SendMsgToPPTControlServer.FindWindow(null, "微讲师PPT控制器") == IntPtr.Zero && File.Exists(pptControlPath))
                {
                    ApplicationHelper.StartApp(pptControlPath, "");
                }
            }
            catch (Exception err)
            {
                LogHelper.Error("启动PPT控制器失败", err);
            }
        }

        /// <summary>
        /// 注册PPT
        /// </summary>
        /// <returns></returns>
        private static bool RegistaPPT()
        {
            try
            {
                // b1 is false when the second suite's Office key is missing, and then its step is
                // skipped. b2 stays true in every branch, so the Office add-in key is written
                // every time. The method returns false at the first failing step, so later steps
                // do not run; any exception also gives false.
                bool b1 = true;
                bool b2 = true;
                RegistryKey rsWPS1 = Registry.CurrentUser.OpenSubKey(@"Software\Kingsoft\Office");
                if (rsWPS1 == null)
                {
                    b1 = false;
                }
                RegistryKey rsPPT = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Office\PowerPoint\Addins");
                if (rsPPT == null)
                {
                    b2 = true;
                }
                if (b1)
                {
                    if (!CreateWPSKey(true, @"Software\Kingsoft\Office\WPP\AddinsWL"))
                    {
                        return false;
                    }
                }
                if (b2)
                {
                    if (!CreateMSPPTKey(@"Software\Microsoft\Office\PowerPoint\Addins\YNPPTAddIn"))
                    {
                        return false;
                    }
                }
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 默认是目录directory\\Addins,100401\\Manifest==XXXXXXX.vsto
        /// 位置："Software\Microsoft\Office\PowerPoint\Addins"
        /// 添加注册表信息
        /// 该插件是微软PPT插件
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static bool CreateMSPPTKey(string name)
        {
            try
            {
                // CreateSubKey opens the key or creates it, so each run overwrites the four
                // values. The string "3" is converted to a DWord by SetValue. Any failure returns
                // false.
                RegistryKey rc = Registry.CurrentUser.CreateSubKey(name);
                rc.SetValue("Description", "YNPPTAddIn", RegistryValueKind.String);
                rc.SetValue("FriendlyName", "微讲师PPT Controller", RegistryValueKind.String);
                rc.SetValue("LoadBehavior", "3", RegistryValueKind.DWord);
                // The manifest path is absolute, built from the application base directory at
                // registration time.
                rc.SetValue("Manifest", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "YNCOMAddInFile", "YNPPTAddIn.vsto"), RegistryValueKind.String);
            }
            catch
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// 位置：/Software/Kingsoft/Office/WPP/AddinsWL
        /// 二级节点下是#{YNPPTAddIn}全名，值为""
        /// </summary>
        /// <param name="isthisUser">true是用当前用户</param>
        /// <param name="name">注册表位置</param>
        /// <returns></returns>
        public static bool CreateWPSKey(bool isthisUser, string name)
        {
            try
            {
                RegistryKey rc = null;
                // true writes under CurrentUser and false under LocalMachine. The value is named
                // YNPPTAddIn with an empty string. Any exception, for example from too few rights
                // under LocalMachine, gives false.
                if (isthisUser)
                {
                    rc = Registry.CurrentUser.CreateSubKey(name);
                }
                else
                {
                    rc = Registry.LocalMachine.CreateSubKey(name);
                }
                rc.SetValue("YNPPTAddIn", "", RegistryValueKind.String);
            }
            catch { return false; }
            return true;
        }

        /// <summary>
        /// 初始化IM登录管理器
        /// </summary>
        private void InitIMLoginManager()
        {
            // Both managers are resolved from the Autofac container.
            var functionManger = new IMFunctionManger(AutofacLocator.Current.Resolve<global::Common.CommonLibrary.FunctionControl.FunctionEntityManager>(),
                AutofacLocator.Current.Resolve<global::Common.CommonLibrary.FunctionControl.IMConnectEntityManager>());

            // The callback reads this.mainForm each time it is called, so after a rebuild or a
            // pause it returns the new window or null.
            functionManger.Start(() =>
            {
                return this.mainForm;
            });
        }

        /// <summary>
        /// 开启远程控制
        /// </summary>
        private void StartMobileControl()
        {
            // Resolves the mobile control service from the container and starts it. This is the
            // last startup step inside the constructor's try block.
            AutofacLocator.Current.Resolve<MobileControlMefService>().Start();
        }
    }
}
