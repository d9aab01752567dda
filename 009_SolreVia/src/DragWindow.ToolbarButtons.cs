/*
 * Runs the floating window's toolbar: login and logout, exit, help and feedback pages, the cloud
 * disk, the organization site, video upload, the in-class test, slide-show control, global hotkeys
 * and stylus buttons. Many buttons first close the open panels. When no user is logged in, they
 * store their name in Constant.ClickBtnName and start WebLogin; DealLogin later reads that name to
 * finish the click and then clears it. Login state lives in static fields on Constant (user list,
 * organization list, open child windows), which UserLogout clears and closes. Web pages open in a
 * browser chosen from the BrowserFinder list, or through a direct start of the address when none
 * is chosen.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SolreVia.Common;
using SolreVia.CustomControls;
using SolreVia.Enum;
using SolreVia.Model;
using SolreVia.Server;
using SolreVia.UserControls;
using SolreVia.ViewModel;
using SolreVia.ViewModel.PanelModel;
using Application = System.Windows.Application;
using Button = System.Windows.Controls.Button;
using Color = System.Windows.Media.Color;
using Control = System.Windows.Controls.Control;
using DataFormats = System.Windows.DataFormats;
using DragDropEffects = System.Windows.DragDropEffects;
using DragEventArgs = System.Windows.DragEventArgs;
using Keyboard = System.Windows.Input.Keyboard;
using Panel = System.Windows.Controls.Panel;
using UserControl = System.Windows.Controls.UserControl;
using MouseButtons = System.Windows.Forms.MouseButtons;
using Pen = System.Drawing.Pen;
using Point = System.Windows.Point;
using MediaColor = System.Windows.Media.Color;
using MediaBrushes = System.Windows.Media.Brushes;
using Common.Model.Login;
using Common.CommonLibrary.FunctionControl;
using Autofac;
using Common.ServiceLocator;
using Common.ServiceWeb;
using Microsoft.Win32;
using RalneNix;
using MicroLecturerLive.ViewModel.Upload;
using System.Windows.Resources;
using System.Windows.Media.Animation;
using Double = System.Double;
using Image = System.Drawing.Image;
using Rectangle = System.Windows.Shapes.Rectangle;

namespace SolreVia
{
    /// <summary>
    /// DragWindow.xaml 的交互逻辑
    /// </summary>
    public partial class DragWindow : Window
    {
        #region 工具栏面板按钮事件处理

        #region Private Methods

        /// <summary>
        /// Applies a finished login. The view model is told first, on the calling thread; all
        /// control work is then queued with BeginInvoke, so it runs on the UI thread whatever
        /// thread calls this. Inside, an exception is only logged, so an unreadable head image path
        /// also skips the pending-click handling and the clearing of ClickBtnName below.
        /// </summary>
        public void DealLogin(WebCatUser model)
        {
            _viewModel?.Login(model);
            Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    DragThumb.IsSelect = true;
                    LoginButton.IsSelect = true;
                    UserLoginButton.IsSelect = true;
                    // Both brushes are found by the same template part name. The image, user name
                    // and work address block runs only when the thumb's brush is found.
                    ImageBrush header = DragThumb.Template.FindName("userImg", DragThumb) as ImageBrush;
                    ImageBrush btnHeader = UserLoginButton.Template.FindName("userImg", UserLoginButton) as ImageBrush;
                    if (header != null)
                    {
                        if (!string.IsNullOrEmpty(model.HeadImagePath))
                        {
                            // The file is read through System.Drawing, re-encoded as BMP into
                            // memory and decoded by WPF from that memory copy. Disposing the
                            // Bitmap at the end of the using releases the file.
                            using (Bitmap img = new Bitmap(model.HeadImagePath))
                            {
                                using (MemoryStream ms = new MemoryStream())
                                {
                                    img.Save(ms, System.Drawing.Imaging.ImageFormat.Bmp);
                                    byte[] byteimg = ms.GetBuffer();

                                    var imgsource = new BitmapImage();
                                    imgsource.BeginInit();
                                    imgsource.StreamSource = new MemoryStream(byteimg);
                                    imgsource.EndInit();
                                    // Freezing makes the image read-only and usable across
                                    // threads, so one instance backs both brushes; the helper gets
                                    // its own clone.
                                    imgsource.Freeze();
                                    header.ImageSource = imgsource;
                                    btnHeader.ImageSource = imgsource;

                                    RalneNix.RalneNixHelper.UserHeaderImage = imgsource.Clone(); //头像

                                }
                            }
                        }
                        else
                        {
                            // With no stored path, the packaged default head image is used for
                            // both brushes and for the helper.
                            BitmapImage image = new BitmapImage(new Uri("pack://application:,,,/MelteLio;component/Images/head.png"));
                            header.ImageSource = image;
                            btnHeader.ImageSource = image;
                            RalneNix.RalneNixHelper.UserHeaderImage = image.Clone();//头像
                        }
                        // The name and work address come from Constant.LoginParam, not from the
                        // model argument. If LoginParam or its UserInfo is missing here, the
                        // access throws and is only logged.
                        RalneNix.RalneNixHelper.UserName = Constant.LoginParam.UserInfo.Name; //用户名
                        RalneNix.RalneNixHelper.WorkAddress = Constant.LoginParam.UserInfo.WorkAddress; //地市
                    }
                    //处理登录回调中内容
                    switch (Constant.ClickBtnName)
                    {
                        // Replays the toolbar click that started the login, as recorded in
                        // Constant.ClickBtnName. Names not listed, such as VideoUploadButton or
                        // CourseTestButton, fall through and are just cleared.
                        case "PicOCRButton":
                            DesignPanel.ClickPicOCRButton(); //触发
                            break;
                        case "AudioOCRButton":
                            DesignPanel.ClickAudioOCRButton();
                            break;
                        case "OrgSiteButton":
                            {
                                // Blocks the UI thread for 400 ms before the organization list is
                                // read.
                                Thread.Sleep(400);
                                // Same three-way rule as OrgSiteButton_Click. Zero or several
                                // organizations toggle ucUserRegOrg between Visible and Hidden.
                                // Exactly one opens the thirdLogin address with the first user's
                                // id, that organization's id and the current token.
                                if (Constant.ListUserOrg.Count == 0)
                                {   //当为0时，发送通知消息
                                    ucUserRegOrg.Visibility = ucUserRegOrg.Visibility == Visibility.Visible ?
                                    Visibility.Hidden : Visibility.Visible;
                                }
                                else if (Constant.ListUserOrg.Count == 1)
                                {   //当为1时，直接打开报名网站
                                    openWebbrower($"{Constant.RedirectUrl}/comms/thirdLogin?userId={Constant.Login_UserList[0].UserId}&orgId={Constant.ListUserOrg[0].Id}&access_token={ServiceHelper.GetToken()}");
                                }
                                else
                                {  //当大于1显示机构列表
                                    ucUserRegOrg.Visibility = ucUserRegOrg.Visibility == Visibility.Visible ?
                                     Visibility.Hidden : Visibility.Visible;
                                }
                            }
                            break;
                        case "YunPanButton":
                            {
                                // Opens the cloud disk only when no instance exists. Unlike
                                // YunPanButton_Click, an existing window is not restored or
                                // activated here.
                                if (Constant.winMyCloudDisk == null)
                                {
                                    Constant.winMyCloudDisk = new MyCloudDisk();
                                    Constant.winMyCloudDisk.Show();
                                    Constant.winMyCloudDisk.Activate();
                                }
                            }
                            break;
                    }
                    // Clearing the name makes each recorded click replay at most once; a later
                    // login with no new click does nothing extra.
                    Constant.ClickBtnName = "";
                }
                catch (Exception ex)
                {
                    LogHelper.Info("显示头像出现问题,原因:" + ex.Message);
                }
            }));
        }


        /// <summary>
        /// 用户退出登录
        /// </summary>
        /// <param name = "isShowHint" ></ param >
        public void UserLogout(bool isShowHint = true)
        {
            // Any exception is logged and ends the teardown at the failing step, so the steps
            // after it (ini reset, upload transfer stop, analytics logout) are skipped for that
            // call.
            try
            {
                if (isShowHint)
                {
                    bool? dlg = DialogHelper.ShowDialog("注销帐号将退出所有与帐号相关的应用，您确定要注销吗？", "提示",
                  true, true, "确定", "取消", this);
                    // Only an explicit true from the dialog continues; null and false both cancel
                    // the logout.
                    if (dlg == null || dlg == false)
                    {
                        return;
                    }
                }
                //关闭所有打开REST软件
                AutofacLocator.Current.Resolve<FunctionEntityManager>().CloseAll();
                RalneNixHelper.ClearCourseClassData();
                //清除登录信息
                AutofacLocator.Current.Resolve<AbstractServiceBase>().ClearToken();
                // The course design process is killed and waited on, so it has exited before the
                // login data below is wiped.
                Process pro = CourseDesignPanelModel.GetCourseDesignProcess();
                if (pro != null && !pro.HasExited)
                {
                    pro.Kill();
                    pro.WaitForExit();
                }
                //关闭下载口
                if (Constant.myDiskServer != null)
                {
                    Constant.myDiskServer.StopAllDoingTaskItemAndClose();
                }
                // Child windows are closed and their static references set to null, so the next
                // toolbar click builds new windows instead of reusing closed ones.
                if (Constant.winMyCloudDisk != null)
                {
                    Constant.winMyCloudDisk.Close();
                    Constant.winMyCloudDisk = null;
                }

                if (Constant.winCourseTest != null)
                {
                    Constant.winCourseTest.Close();
                    Constant.winCourseTest = null;
                }


                //清除数据
                AutofacLocator.Current.Resolve<LoginInfo>().Param = null;
                // The toolbar handlers treat an empty Login_UserList as logged out: their Count ==
                // 0 checks send the next click to WebLogin.
                Constant.Login_UserList.Clear();
                Constant.ListUserOrg.Clear();
                //界面显示

                _viewModel?.LoginOut();
                DragThumb.IsSelect = false;
                LoginButton.IsSelect = false;
                UserLoginButton.IsSelect = false;

                //写配置文件
                OperateIniFile.WriteIniData("UserLogin", "Uid", "", Constant.iniFile);
                OperateIniFile.WriteIniData("UserLogin", "HeadImagePath", "", Constant.iniFile);
                OperateIniFile.WriteIniData("UserLogin", "UserOccupationType", "", Constant.iniFile);
                OperateIniFile.WriteIniData("UserLogin", "UserName", "", Constant.iniFile);

                // Local state is cleared before the control and micro-lecturer servers are
                // notified, the upload transfer is stopped and the analytics session is ended.
                mControlServer.NoteMicroLecturer();
                //关闭互动云课
                _microLecturerServer.ShowMicroLecturer((int)ViewStatus.FinishLogo);
                //关闭数据统计日志

                AutofacLocator.Current.Resolve<UploadMessageTransfer>().Stop();

                UserLoginServer.DataAnalyticsLogout();
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }

        private async void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Exit is refused while Constant.IsRecord is set and
                // ApplicationHelper.FindProc("MicroLecturer") finds the process. The tip shows for
                // 2.8 s, and awaiting the delay keeps the UI responsive meanwhile.
                if (Constant.IsRecord && ApplicationHelper.FindProc("MicroLecturer"))
                {
                    TsContent.Content = "您正在录课中，请先停止录课再关闭软件";
                    TsClose.Visibility = Visibility.Visible;
                    await Task.Delay(2800);
                    TsClose.Visibility = Visibility.Collapsed;
                    return;
                }
                bool? dlg = DialogHelper.ShowDialog("退出软件将关闭所有应用，您确定要立即退出吗？", "提示",
              true, true, "确定", "取消", this);
                // Only an explicit confirmation calls CloseWindow; null or false leaves the
                // application running.
                if (dlg != null && dlg.Value)
                {
                    //确认退出
                    CloseWindow();
                }
            }
            catch (Exception ex)
            {
                // Any failure, including one inside CloseWindow, is logged and then ends the
                // process with exit code 0.
                LogHelper.Error(ex);
                Environment.Exit(0);
            }
        }

        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Closes the settings, clear, custom and course panels before choosing a browser.
                // The choice logic is the same chain as in openWebbrower.
                CloseSysSetPanel();
                CloseBtnClear();
                CloseCustomPanel();
                CloseCoursePanel();
                getBrowser();
                if (browsers.Count > 0)
                {
                    // Name loops have no break, so the last matching entry wins; the edge check
                    // stops at the first match. Each later group runs only while browseapp is
                    // still empty. This method does not clear browseapp, so a value from an
                    // earlier call skips the fallbacks, though the first loop can still overwrite
                    // it. Example: if entries X and Y both contain the first name key, Y's exec is
                    // used.
                    foreach (Common.Browser br in browsers)
                    {
                        if (br.name.Contains("360"))
                        {
                            LogHelper.Info("启动360浏览器");
                            browsName = br.name;
                            browseapp = br.exec;
                        }
                    }
                    if (browseapp == "")
                    {
                        foreach (Common.Browser br in browsers)
                        {
                            if (br.name.Contains("Google"))
                            {
                                LogHelper.Info("启动google浏览器");
                                browsName = br.name;
                                browseapp = br.exec;
                            }
                        }
                    }
                    if (browseapp == "")
                    {
                        foreach (Common.Browser br in browsers)
                        {
                            if (br.name.Contains("Mozilla"))
                            {
                                LogHelper.Info("启动火狐浏览器" + br.name + "|" + br.exec);
                                browsName = br.name;
                                browseapp = br.exec;
                            }
                        }
                    }

                    if (browseapp == "")
                    {
                        foreach (Common.Browser br in browsers)
                        {
                            if (br.exec == "edge")
                            {
                                LogHelper.Info("启动edge浏览器" + br.name + "|" + br.exec);
                                browsName = br.name;
                                browseapp = br.exec;
                                break;
                            }
                        }
                    }
                    if (browseapp == "")
                    {
                        foreach (Common.Browser br in browsers)
                        {
                            if (br.name.Contains("Internet"))
                            {
                                LogHelper.Info("启动IE浏览器" + br.name + "|" + br.exec);
                                browsName = br.name;
                                browseapp = br.exec;
                            }
                        }
                    }
                    if (browseapp == "")
                    {
                        // When no name matched, the first entry in the list is used.
                        LogHelper.Info("启动浏览器" + browsers[0].name);
                        browsName = browsers[0].name;
                        browseapp = browsers[0].exec;
                    }
                    // open_url can throw; the catch below then starts the same address directly.
                    open_url("https://service.example/index.html#/article/848ce108-9f1b-46b7-a4d5-c7999425d63d/list");
                }
                else
                {
                    // With an empty browser list, a ProcessStartInfo holding only the address is
                    // started.
                    Process.Start(new ProcessStartInfo("https://service.example/index.html#/article/848ce108-9f1b-46b7-a4d5-c7999425d63d/list"));
                }
            }
            catch
            {
                Process.Start(new ProcessStartInfo("https://service.example/index.html#/article/848ce108-9f1b-46b7-a4d5-c7999425d63d/list"));
            }
        }

        private void AboutButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only closes the four panels; any failure is ignored.
                CloseSysSetPanel();
                CloseBtnClear();
                CloseCustomPanel();
                CloseCoursePanel();
            }
            catch
            {
            }
        }

        private async void tordenexYunButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CloseCustomPanel();
                CloseCoursePanel();
                CloseSysSetPanel();
                CloseBtnClear();
                // Awaiting the address keeps the UI thread free. Process.Start then gets the
                // address as the file name. A failure in the panels, the address or the start is
                // logged and shown in a dialog.
                Process.Start(await GetTordenexYunUrl());
            }
            catch (Exception exception)
            {
                LogHelper.Error(exception);
                DialogView.DialogHelper.ShowDialog("打开个人云盘失败", DialogView.ShowButtonFlag.Confirm, "确定", "确定", this, "提示", null);
            }
        }

        private Task<string> GetTordenexYunUrl()
        {
            // For a logged-in user, the redirect address carries the first user's id and the
            // current token, and it is built on the thread pool, so ServiceHelper.GetToken runs
            // off the UI thread. Otherwise a fixed address is returned as an already completed
            // task.
            if (Constant.Login_UserList.Count > 0)
            {
                return Task.Run(() =>
                {
                    return
                        $"{Constant.RedirectUrl}/comms/zbktHardware/hardSendRedirect?userId={Constant.Login_UserList[0].UserId}&access_token={ServiceHelper.GetToken()}";
                });
            }
            return Task.FromResult("https://cloud.example");
        }


        #endregion

        #region 浏览器

        private void getBrowser()
        {
            try
            {
                // If BrowserFinder.find throws, browsers keeps the empty list set just before.
                // Callers then take the no-browser branch instead of reading an older list.
                browsers = new List<Common.Browser>();
                browsers = BrowserFinder.find();
            }
            catch
            {
            }
        }

        private void open_url(string siteUrl)
        {
            try
            {
                // "edge" is a marker exec value, not a path, and is opened through the protocol
                // form with spaces and quotes percent-encoded. Any other browseapp is run as an
                // executable with the address in quotes and inner quotes encoded, so a"b is passed
                // as "a%22b".
                if (browseapp == "edge")
                {
                    Process.Start("microsoft-edge:" + siteUrl.Replace(" ", "%20").Replace("\"", "%22"));
                }
                else
                {
                    Process.Start(browseapp, "\"" + siteUrl.Replace("\"", "%22") + "\"");
                }
            }
            catch (Exception)
            {
                // Rethrows unchanged, so the caller's catch can fall back to starting the address
                // directly.
                throw;
            }
        }

        public void openWebbrower(string url)
        {
            try
            {
                // Same browser priority chain as HelpButton_Click, for any address. DealLogin,
                // OrgSiteButton_Click and FeedBackButton_Click use it here.
                getBrowser();
                if (browsers.Count > 0)
                {
                    foreach (Common.Browser br in browsers)
                    {
                        if (br.name.Contains("360"))
                        {
                            LogHelper.Info("启动360浏览器");
                            browsName = br.name;
                            browseapp = br.exec;
                        }
                    }
                    if (browseapp == "")
                    {
                        foreach (Common.Browser br in browsers)
                        {
                            if (br.name.Contains("Google"))
                            {
                                LogHelper.Info("启动google浏览器");
                                browsName = br.name;
                                browseapp = br.exec;
                            }
                        }
                    }
                    if (browseapp == "")
                    {
                        foreach (Common.Browser br in browsers)
                        {
                            if (br.name.Contains("Mozilla"))
                            {
                                LogHelper.Info("启动火狐浏览器" + br.name + "|" + br.exec);
                                browsName = br.name;
                                browseapp = br.exec;
                            }
                        }
                    }
                    if (browseapp == "")
                    {
                        foreach (Common.Browser br in browsers)
                        {
                            if (br.exec == "edge")
                            {
                                LogHelper.Info("启动edge浏览器" + br.name + "|" + br.exec);
                                browsName = br.name;
                                browseapp = br.exec;
                                break;
                            }
                        }
                    }
                    if (browseapp == "")
                    {
                        foreach (Common.Browser br in browsers)
                        {
                            if (br.name.Contains("Internet"))
                            {
                                LogHelper.Info("启动IE浏览器" + br.name + "|" + br.exec);
                                browsName = br.name;
                                browseapp = br.exec;
                            }
                        }
                    }
                    if (browseapp == "")
                    {
                        LogHelper.Info("启动浏览器" + browsers[0].name);
                        browsName = browsers[0].name;
                        browseapp = browsers[0].exec;
                    }
                    open_url(url);
                }
                else
                {
                    Process.Start(new ProcessStartInfo(url));
                }
            }
            catch
            {
                // Any exception, including one rethrown by open_url, falls back to starting the
                // address directly.
                Process.Start(new ProcessStartInfo(url));
            }
        }

        #endregion

        #endregion



        #region PPT全屏控制面板

        /// <summary>
        /// The previous, next and escape buttons each send one PPTControlAction (up, down or stop)
        /// through setMessengeToControlPPT, which logs the action name before handing it to
        /// mSendMsgToPPTControlServer.
        /// </summary>
        private void BtnPPtPrev_Click(object sender, RoutedEventArgs e)
        {
            setMessengeToControlPPT(PPTControlAction.up);
        }

        private void BtnPPtNext_Click(object sender, RoutedEventArgs e)
        {
            setMessengeToControlPPT(PPTControlAction.down);
        }

        private void BtnPPtESC_Click(object sender, RoutedEventArgs e)
        {
            setMessengeToControlPPT(PPTControlAction.stop);
        }

        private void setMessengeToControlPPT(PPTControlAction action)
        {
            LogHelper.Info("PPT全屏控制面板触发事件：" + action.ToString());
            mSendMsgToPPTControlServer.SendMsgToPPTControl(action);
        }
        #endregion





        #region 同屏模块

        private void CloseMicroLecturer()
        {
            // Only delegates to the micro-lecturer server; nothing else in this window is reset.
            _microLecturerServer.CloseMicroLecturer();
        }

        #endregion

        #region 注册快捷键

        public void SetHotKeyEvent()
        {
            //快捷键注册
            try
            {
                // Registers Ctrl+Alt+Shift+L and Ctrl+Alt+Shift+R on this window, passing
                // _isInstallHotHook by ref so HotKey can update it. Exceptions are swallowed, so
                // if the L key fails, the R key is not registered either.
                LeftButtonHotKey = new HotKey(this, HotKey.KeyFlags.MOD_ALT | HotKey.KeyFlags.MOD_CONTROL | HotKey.KeyFlags.MOD_SHIFT, Key.L, ref _isInstallHotHook);
                LeftButtonHotKey.OnHotKey +=
                       new HotKey.OnHotKeyEventHandler(LeftButtonHotKeyOnHotKey);
                RightButtonHotKey = new HotKey(this, HotKey.KeyFlags.MOD_ALT | HotKey.KeyFlags.MOD_CONTROL | HotKey.KeyFlags.MOD_SHIFT, Key.R, ref _isInstallHotHook);
                RightButtonHotKey.OnHotKey +=
                 new HotKey.OnHotKeyEventHandler(RightButtonHotKeyOnHotKey);
            }
            catch
            {
            }
        }

        /// <summary>
        /// 注册快捷键
        /// </summary>
        public void RegisterKey()
        {
            // Publishing SetHotKey through Constant.UpdateHotKeyAction lets other code run the
            // switch-key registration again.
            Constant.UpdateHotKeyAction = SetHotKey;
            SetHotKey();
            //鼠标按钮变换状态改变时候进行切换
            PenShotKeyHelper.Instance.StatusChanged -= InstanceOnStatusChanged;
            PenShotKeyHelper.Instance.StatusChanged += InstanceOnStatusChanged;
        }

        public void SetHotKey(HotKeyValue key = null)
        {
            try
            {
                // The old switch key is unregistered first, so the old and new registrations never
                // both exist. The new HotKey is stored in SwitchInputDeviceKey only after it
                // registers and its label is set, so a throw leaves the field on the removed key.
                if (SwitchInputDeviceKey != null)
                {
                    Console.WriteLine("移除快捷键");
                    SwitchInputDeviceKey.removeHotHey();
                }
                //换切换画笔相应的参数数
                string keyDb = OperateIniFile.ReadIniData("SwitchInputDevice", "Keys", "", Constant.iniFile);
                // A missing setting is replaced by the default key string, which is also written
                // back so later reads return it.
                if (string.IsNullOrEmpty(keyDb))
                {
                    keyDb = "0|0|1|X";
                    OperateIniFile.WriteIniData("SwitchInputDevice", "Keys", keyDb, Constant.iniFile);
                }

                if (hotKeyValue == null)
                {
                    hotKeyValue = new HotKeyValue(HotKeyType.SwitchInputDevice, key);
                }
                // hotKeyValue is rebuilt from the key argument on every call. KeyDb then sets the
                // stored key string, and GetHotKeyFlag together with Key give the combination to
                // register.
                hotKeyValue = new HotKeyValue(HotKeyType.SwitchInputDevice, key);
                hotKeyValue.KeyDb = keyDb;

                var newSwitchInputDeviceKey = new HotKey(this, GetHotKeyFlag(hotKeyValue), hotKeyValue.Key,
                    ref _isInstallHotHook);
                newSwitchInputDeviceKey.OnHotKey += SwitchInputDeviceOnHotKey;
                hotkeyContent.Content = hotKeyValue.HotKeyStr;

                SwitchInputDeviceKey = newSwitchInputDeviceKey;
             }
            catch (Exception e)
            {
                // On failure the stored key is cleared, so the next call falls back to the default
                // string. The error window appears when the HotKeySetError setting is missing or
                // exactly "1"; any other value hides it.
                isShowHotKeyTip = false;
                OperateIniFile.WriteIniData("SwitchInputDevice", "Keys", "", Constant.iniFile);
                string isShow = OperateIniFile.ReadIniData("WindowsShowSet", "HotKeySetError", "", Constant.iniFile);
                bool isShowTip = false;
                if (!string.IsNullOrEmpty(isShow))
                {
                    if (isShow == "1")
                    {
                        isShowTip = true;
                    }
                }
                else
                {
                    isShowTip = true;
                }
                //win键冲突的情况提示并跳转到设置界面
                if (isShowTip)
                {
                    // The error window's callback opens system settings by running
                    // winSetButton_Click with null arguments on this window's dispatcher.
                    var f = new HotKeySetError()
                    {
                        M_Action_ShowSysSetWin = (isOpen) =>
                        {
                            Dispatcher.Invoke(new Action(() =>
                            {
                                winSetButton_Click(null, null);
                            }));
                        },
                    };
                    f.Show();
                }
            }
        }

        private async void InstanceOnStatusChanged(CursorStatus status)
        {
            // Ignored while DragThumb is not visible. The switch reads Constant.curStatus, not the
            // status argument. Eraser, Pen and Cursor each reapply their mode; other values change
            // nothing.
            if (DragThumb.Visibility != Visibility.Visible)
            {
                return;
            }
            switch (Constant.curStatus)
            {
                case CursorStatus.Eraser:
                    SetEraserStatus();
                    break;
                case CursorStatus.Pen:
                    SetPencil();
                    break;
                case CursorStatus.Cursor:
                    SetCursorStatus();
                    break;
            }
            // Captures the mouse on the active ink canvas: the design panel's when
            // Constant.IsDesignPanelOpen is set, otherwise this window's. It is released 100 ms
            // later, and the flag is read again then, so the release follows its value at that
            // moment.
            if (Constant.IsDesignPanelOpen)
            {
                DesignPanel.ink.CaptureMouse();
            }
            else
            {
                ink.CaptureMouse();
            }
            await Task.Delay(100);
            if (Constant.IsDesignPanelOpen)
            {
                DesignPanel.ink.ReleaseMouseCapture();
            }
            else
            {
                ink.ReleaseMouseCapture();
            }
        }

        private void SwitchInputDeviceOnHotKey(object hot, uint control, uint key)
        {
            LogHelper.Info("————————————————————————快捷键切换");
            // The hotkey only calls PenShotKeyHelper.ChangePenStatus; this handler sets no mode
            // itself.
            PenShotKeyHelper.ChangePenStatus();
        }

        /// <summary>
        /// 获取快捷键状态
        /// </summary>
        /// <param name="hotKey"></param>
        /// <returns></returns>
        private HotKey.KeyFlags GetHotKeyFlag(HotKeyValue hotKey)
        {
            // Starts with no modifier and adds each active one. Example: IsCtrl and IsAlt true
            // with IsShift false gives MOD_CONTROL | MOD_ALT.
            HotKey.KeyFlags keyFlag = HotKey.KeyFlags.MOD_NONE;
            if (hotKey.IsCtrl)
            {
                keyFlag = HotKey.KeyFlags.MOD_CONTROL;
            }
            if (hotKey.IsShift)
            {
                keyFlag |= HotKey.KeyFlags.MOD_SHIFT;
            }
            if (hotKey.IsAlt)
            {
                keyFlag |= HotKey.KeyFlags.MOD_ALT;
            }
            return keyFlag;
        }

        /// <summary>
        /// 移除快捷键
        /// </summary>
        public void RemoveHotKey()
        {
            try
            {
                // Unregisters the L and R keys and detaches their handlers; a new delegate for the
                // same method and target removes the earlier subscription. The switch key is
                // unregistered last. Any failure silently stops the rest.
                if (LeftButtonHotKey != null)
                {
                    LeftButtonHotKey.removeHotHey();
                    LeftButtonHotKey.OnHotKey -=
                      new HotKey.OnHotKeyEventHandler(LeftButtonHotKeyOnHotKey);
                }
                if (RightButtonHotKey != null)
                {
                    RightButtonHotKey.removeHotHey();
                    RightButtonHotKey.OnHotKey -=
                      new HotKey.OnHotKeyEventHandler(RightButtonHotKeyOnHotKey);
                }
                if (SwitchInputDeviceKey != null)
                {
                    SwitchInputDeviceKey.removeHotHey();
                }
            }
            catch
            {

            }
        }

        #endregion

        #region 快捷键功能

        /// <summary>
        /// 点击左部快捷键
        /// </summary>
        /// <param name="hot"></param>
        /// <param name="control"></param>
        /// <param name="key"></param>
        private void LeftButtonHotKeyOnHotKey(object hot, uint control, uint key)
        {
            try
            {
                LogHelper.Info("收到数位板左键快捷键消息");
                // Toggles between pen and cursor: Pen goes to Cursor, while Cursor and Eraser both
                // go to Pen.
                switch (Constant.curStatus)
                {
                    case CursorStatus.Pen://笔状态
                        SetCursorStatus();
                        break;
                    case CursorStatus.Cursor:
                        SetPencil();
                        break;
                    case CursorStatus.Eraser://橡皮状态
                        SetPencil();
                        break;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// 点击右部快捷键
        /// </summary>
        /// <param name="hot"></param>
        /// <param name="control"></param>
        /// <param name="key"></param>
        private void RightButtonHotKeyOnHotKey(object hot, uint control, uint key)
        {
            try
            {
                LogHelper.Info("收到数位板右快捷键消息");
                // Forwards to WhitePanelButton_Click with null sender and arguments, so that
                // handler must not depend on them.
                WhitePanelButton_Click(null, null);
            }
            catch
            {
            }
        }

        private void OrgSiteButton_Click(object sender, RoutedEventArgs e)
        {
            // The name is recorded before anything else so DealLogin can finish this click if
            // WebLogin is needed. When logged in, zero or several organizations toggle
            // ucUserRegOrg, and exactly one opens the thirdLogin address with user id,
            // organization id and token. Exceptions are ignored.
            Constant.ClickBtnName = "OrgSiteButton";
            try
            {
                CloseCustomPanel();
                CloseCoursePanel();
                CloseSysSetPanel();
                CloseBtnClear();
                if (Constant.Login_UserList.Count == 0)
                {
                    WebLogin();
                }
                else
                {
                    if (Constant.ListUserOrg.Count == 0)
                    {   //当为0时，发送通知消息
                        ucUserRegOrg.Visibility = ucUserRegOrg.Visibility == Visibility.Visible ?
                        Visibility.Hidden : Visibility.Visible;
                    }
                    else if (Constant.ListUserOrg.Count == 1)
                    {   //当为1时，直接打开报名网站
                        openWebbrower($"{Constant.RedirectUrl}/comms/thirdLogin?userId={Constant.Login_UserList[0].UserId}&orgId={Constant.ListUserOrg[0].Id}&access_token={ServiceHelper.GetToken()}");
                    }
                    else//当大于1显示机构列表
                    {
                        ucUserRegOrg.Visibility = ucUserRegOrg.Visibility == Visibility.Visible ?
                        Visibility.Hidden : Visibility.Visible;
                    }
                }
            }
            catch
            {
            }
        }

        private void ink_StylusButtonDown(object sender, StylusButtonEventArgs e)
        {
            // The first stylus point's pressure is kept in stylusPressure. A barrel button press
            // switches to the eraser only when no StylusDown came before it, that is, when the tip
            // is not touching. Either way isStylusDown is reset so the next press is judged
            // afresh.
            if (e.GetStylusPoints(ink).Count > 0)
            {
                stylusPressure = e.GetStylusPoints(ink)[0].PressureFactor; //获取手写笔按笔压力度
            }
            if (!isStylusDown)
            {
                SetEraserStatus();
            }
            isStylusDown = false;
        }

        private void ink_StylusDown(object sender, StylusDownEventArgs e)
        {
            // Marks tip contact so that the next barrel button press does not switch to the
            // eraser.
            isStylusDown = true;
        }

        private void ink_StylusButtonUp(object sender, StylusButtonEventArgs e)
        {
            // If the button is released with no StylusUp since then (pen_StylusUp sets
            // isStylusUp), Constant.preStatus is restored when it is Cursor or Pen; other values
            // keep the current mode. Pressure then returns to 0 and the flag is reset.
            if (!isStylusUp)
            {
                switch (Constant.preStatus)
                {
                    case CursorStatus.Cursor:
                        SetCursorStatus();
                        break;
                    case CursorStatus.Pen:
                        SetPencil();
                        break;
                }
            }
            stylusPressure = 0;
            isStylusUp = false;
        }

        private void pen_StylusUp(object sender, StylusEventArgs e)
        {
            isStylusUp = true;
        }

        private void YunPanButton_Click(object sender, RoutedEventArgs e)
        {
            // Recorded so DealLogin opens the cloud disk after a login. When logged in, an open
            // design panel is hidden, the cursor mode set and both whiteboard flags cleared. The
            // cloud disk window is then created and shown, or the existing one is restored to
            // Normal and activated.
            Constant.ClickBtnName = "YunPanButton";
            try
            {
                CloseCustomPanel();
                CloseCoursePanel();
                CloseSysSetPanel();
                CloseBtnClear();
                if (Constant.Login_UserList.Count == 0)
                {
                    WebLogin();
                }
                else
                {
                    //关闭白板与画笔
                    if (Constant.IsDesignPanelOpen)
                    {
                        DesignPanel.Visibility = Visibility.Hidden;
                        SetCursorStatus();
                        Constant.IsDesignPanelOpen = false;
                        RalneNix.RalneNixHelper.IsWhiteBordOpen = false; //关闭白纸
                        RalneNix.RalneNixHelper.SetQaMainViewOwer(false);
                    }
                    if (Constant.winMyCloudDisk == null)
                    {
                        Constant.winMyCloudDisk = new MyCloudDisk();
                        Constant.winMyCloudDisk.Show();
                    }

                    else
                    {
                        Constant.winMyCloudDisk.WindowState = WindowState.Normal;
                        Constant.winMyCloudDisk.Activate();
                    }
                }
            }
            catch
            {
            }
        }

        private void VideoUploadButton_Click(object sender, RoutedEventArgs e)
        {
            // Both paths require lecturer status: the login callback checks param?.UserInfo and
            // the logged-in path checks Constant.LoginParam.UserInfo. Non-lecturers get
            // OpenApplyLecturerWindow, with OpenVideoUploadTool passed as the action to run.
            Constant.ClickBtnName = "VideoUploadButton";
            try
            {
                CloseCustomPanel();
                CloseCoursePanel();
                CloseSysSetPanel();
                CloseBtnClear();
                if (Constant.Login_UserList.Count == 0)
                {
                    WebLogin((user, param) =>
                    {
                        if (CheckIsLecturer(param?.UserInfo))
                        {
                            OpenVideoUploadTool();
                        }
                        else
                        {
                            OpenApplyLecturerWindow(param, new System.Action(() =>
                            {
                                OpenVideoUploadTool();
                            }));
                        }
                    });
                }
                else
                {
                    if (CheckIsLecturer(Constant.LoginParam.UserInfo))
                    {
                        OpenVideoUploadTool();
                    }
                    else
                    {
                        OpenApplyLecturerWindow(Constant.LoginParam, new System.Action(() =>
                        {
                            OpenVideoUploadTool();
                        }));
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// 打开视频上传工具
        /// </summary>
        private void OpenVideoUploadTool()
        {
            //关闭白板与画笔
            if (Constant.IsDesignPanelOpen)
            {
                // Hides the design panel and resets the pen before another tool takes over; the
                // same four steps appear in YunPanButton_Click and LoginAndOpenCourseTestWin.
                DesignPanel.Visibility = Visibility.Hidden;
                SetCursorStatus();
                Constant.IsDesignPanelOpen = false;
                RalneNix.RalneNixHelper.IsWhiteBordOpen = false; //关闭白纸
                RalneNix.RalneNixHelper.SetQaMainViewOwer(false);
            }
            // A running ResourcesUpload process is asked through the control server to show
            // itself, then the UI thread waits 200 ms. Otherwise SetupResourcesUpload starts it
            // with an empty argument.
            if (ApplicationHelper.FindProc("ResourcesUpload"))
            {
                mControlServer.ShowVideoUploadApp(1);
                Thread.Sleep(200);
            }
            else
            {
                SetupResourcesUpload("");
            }
        }

        #endregion

        private void FeedBackButton_Click(object sender, RoutedEventArgs e)
        {
            // Opens the support page with the same browser choice as the help button, including
            // the direct-start fallbacks.
            openWebbrower("https://support.example/im_client/?web_plugin_id=PLUGIN_ID&agent_id=AGENT_ID&group_id=GROUP_ID");
        }

        private void CourseTestButton_Click(object sender, RoutedEventArgs e)
        {
            // The name is recorded, the panels are closed and LoginAndOpenCourseTestWin does the
            // rest; any failure is ignored.
            Constant.ClickBtnName = "CourseTestButton";
            try
            {
                CloseCustomPanel();
                CloseCoursePanel();
                CloseSysSetPanel();
                CloseBtnClear();
                //课中答题
                LoginAndOpenCourseTestWin();
            }
            catch { }
        }

        private void LoginAndOpenCourseTestWin()
        {
            //关闭白板与画笔
            if (Constant.IsDesignPanelOpen)
            {
                DesignPanel.Visibility = Visibility.Hidden;
                SetCursorStatus();
                Constant.IsDesignPanelOpen = false;
                RalneNix.RalneNixHelper.IsWhiteBordOpen = false; //关闭白纸
                RalneNix.RalneNixHelper.SetQaMainViewOwer(false);
            }
            // Same lecturer check as VideoUploadButton_Click, with OpenCourseTestWin as the target
            // both directly and after the apply window.
            if (Constant.Login_UserList.Count == 0)
            {
                WebLogin((user, param) =>
                {
                    if (CheckIsLecturer(param?.UserInfo))
                    {
                        OpenCourseTestWin();
                    }
                    else
                    {
                        OpenApplyLecturerWindow(param, new System.Action(() =>
                        {
                            OpenCourseTestWin();
                        }));
                    }
                });
            }
            else
            {
                if (CheckIsLecturer(Constant.LoginParam.UserInfo))
                {
                    OpenCourseTestWin();
                }
                else
                {
                    OpenApplyLecturerWindow(Constant.LoginParam, new System.Action(() =>
                    {
                        OpenCourseTestWin();
                    }));
                }
            }
        }
        private async void OpenCourseTestWin()
        {
            // The window is created once and kept in Constant.winCourseTest until UserLogout
            // clears it; later calls reuse it through ReOpen. Each callback goes through
            // Dispatcher.Invoke, so it runs on this window's thread whatever thread the test
            // window raises it from.
            if (Constant.winCourseTest == null)
            {
                Constant.winCourseTest = new CourseTest();

                //进入课中授课状态 切换授课模式时候触发、
                Constant.winCourseTest.M_Action_SetPenForWiteBoard = (isOpen) =>
                {
                    Dispatcher.Invoke(new System.Action(() =>
                    {
                        if (isOpen)
                        {
                            // A true flag selects the black pen for whiteboard teaching; false
                            // returns to the cursor mode.
                            pencolorBlack_Click(null, null);
                        }
                        else
                        {
                            SetCursorStatus();
                        }
                    }));
                };
                //选择课程
                Constant.winCourseTest.M_Action_OpenCourse = (isOpen) =>
                {
                    Dispatcher.Invoke(new System.Action(() =>
                    {
                        SelectCourseForCourseTest();
                    }));
                };
                //登录
                Constant.winCourseTest.M_Action_UserLogin = (module) =>
                {
                    Dispatcher.Invoke(new System.Action(() =>
                    {
                        LoginAndOpenOCRASR(module);
                    }));
                };
                //打开课件浏览
                Constant.winCourseTest.M_Action_OpenCourseDesign = (isOpen) =>
                {
                    Dispatcher.Invoke(new System.Action(() =>
                    {
                        OpenCourseDesign();
                    }));
                };
                // Topmost is set only while the design panel is open; this method never sets it
                // back to false.
                if (Constant.IsDesignPanelOpen)
                {
                    Constant.winCourseTest.Topmost = true;
                }
                Constant.winCourseTest.Show();
                // Activation waits 500 ms after Show, awaited so the UI stays responsive, before
                // NativeMethods.ActivateWindow brings the window forward; the ReOpen path below
                // does the same.
                await Task.Delay(500);
                NativeMethods.ActivateWindow(Constant.winCourseTest);

            }
            else
            {
                if (Constant.IsDesignPanelOpen)
                {
                    Constant.winCourseTest.Topmost = true;
                }
                Constant.winCourseTest.ReOpen();
                await Task.Delay(500);
                NativeMethods.ActivateWindow(Constant.winCourseTest);
            }
        }
    }
}
