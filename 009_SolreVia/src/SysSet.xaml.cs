/*
 * Backs a settings window that controls start-with-Windows, a login-prompt flag in the ini file, a
 * list of network cameras, serial and version display, and one editable hotkey for switching the
 * input device. Init runs each time the window becomes visible. It reloads the cameras from an XML
 * file under AppData into the shared DataGridDataInit.Instance.NetCamerasList. The add, edit and
 * delete handlers change that same list, call SaveXml to rewrite the whole file, and then rebind
 * the list view. For the hotkey, Window_Loaded builds the single row and the reserved-key list.
 * PreviewKeyDown and LostFocus handlers on the grid then capture key combinations, check them, and
 * push accepted ones through UpdateSystemHotKey.
 */
using MicroLecturerLive.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Microsoft.Win32;
using SolreVia.CustomControls;
using System.Timers;
using SolreVia.Model;
using SolreVia.Enum;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using SolreVia.Common;
using Common.CommonLibrary;
using ImageResizer;
using SolreVia.Controllers;
using RalneNix;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Diagnostics;
using System.Net.Mail;
using Autofac;
using Common.ServiceLocator;
using Mvvm.Common.WindowExtensions;
using MicroLecturerLive.ViewModel;
using SolreVia.Server;
using Point = System.Windows.Point;
using System.Windows.Input;

namespace SolreVia
{
    /// <summary>
    /// SysSet.xaml 的交互逻辑
    /// </summary>
    public partial class SysSet : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Rows shown in dgr_HotKeyView; Window_Loaded fills it with one row whose Id 0 the key
        /// handlers find through the editing TextBox's Tag.
        /// </summary>
        ObservableCollection<HotKeyModel> lstHotkey = new ObservableCollection<HotKeyModel>();
        /// <summary>
        /// Combinations the hotkey may not take; LoadConflictHotKey fills it, and
        /// CheckHotKeyIsConflict reports Conflict when a capture matches any entry on all three
        /// modifier flags and the key.
        /// </summary>
        List<HotKeyValue> lstConflictHotKeyValues = new List<HotKeyValue>();
        HotKeyValue hotKeySwitchDevice = null;
        /// <summary>
        /// Assigning a new collection raises PropertyChanged; Window_Loaded still sets
        /// dgr_HotKeyView.ItemsSource directly after assigning it.
        /// </summary>
        public ObservableCollection<HotKeyModel> LstHotkey
        {
            get { return lstHotkey; }
            set
            {
                SetProperty(ref lstHotkey, value, "LstHotkey");
            }
        }


        public HotKeyValue HotKeySwitchDevice
        {
            get { return hotKeySwitchDevice; }
            set
            {
                SetProperty(ref hotKeySwitchDevice, value, "HotKeySwitchDevice");
            }
        }

        /// <summary>
        /// Returns false and raises nothing when EqualityComparer&lt;T&gt;.Default finds the values
        /// equal, so for HotKeyValue and the collection, equality follows those types' own Equals.
        /// </summary>
        protected bool SetProperty<T>(ref T field, T newValue, string propertyName)
        {
            if (EqualityComparer<T>.Default.Equals(field, newValue)) return false;
            field = newValue;
            OnPropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// Subscribing to IsVisibleChanged makes Init rerun on every show, so the camera list and
        /// checkboxes are re-read each time instead of once per window instance.
        /// </summary>
        public SysSet () {
            InitializeComponent();
            this.IsVisibleChanged += UcAbout_IsVisibleChanged;
            this.RegisterTitle("BrTitle", true);
            this.RegisterCloseButton("BtnClose");
        }
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the event only when there are subscribers.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {

            if (null != PropertyChanged)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }


        /// <summary>
        /// 设置开机启动
        /// </summary>
        /// <param name="isStart"></param>
        private void SetAutoStart(bool isStart)
        {
            // Tries the current-user helper first; if it throws, the error is logged and the
            // machine-wide helper is tried with the same arguments; a second failure is only
            // logged, so callers never see an exception.
            SystemSettingHelper system = new SystemSettingHelper();// 写入注册表的启动项
            OpenStartHelper openStart = new OpenStartHelper();//currentuser注册表启动项

            // 设置注册表启动项目
            string path = "";
            string exeFullName = System.Reflection.Assembly.GetExecutingAssembly().Location;
            // The startup entry points at the executable in the application's base directory;
            // BaseDirectory normally ends with a separator, so plain concatenation gives a full
            // file path.
            path = AppDomain.CurrentDomain.BaseDirectory.Trim() + "MelteLio.exe";
            try
            {
                if (isStart)
                {
                    openStart.RunWhenStart(true, path);

                }
                else
                {
                    openStart.RunWhenStart(false, path);
                }
            }
            catch (Exception ex)
            {
                // Fallback path, reached only when the current-user write threw.
                LogHelper.Info("开机启动设置currentuser注册表报错：" + ex.Message);
                try
                {
                    if (isStart)
                    {
                        system.RunWhenStart(true, path);
                    }
                    else
                    {
                        system.RunWhenStart(false, path);
                    }
                }
                catch (Exception ex2)
                {
                    LogHelper.Info("开机启动设置localmachine注册表报错：" + ex2.Message);
                }
            }
        }
        //开机自动注册复选框
        private void cbStartComputerAutoRegister_Checked(object sender, RoutedEventArgs e)
        {
            // Written as soon as the box is ticked; Init later checks the box only when the stored
            // value is exactly "1".
            OperateIniFile.WriteIniData("Setup", "isShowLogin", "1", Constant.iniFile);
        }

        private void cbStartComputerAutoRegister_Unchecked(object sender, RoutedEventArgs e)

        {
            OperateIniFile.WriteIniData("Setup", "isShowLogin", "0", Constant.iniFile);
        }

        //点击更新后关闭
        private void BtnUpdate_Click(object sender, RoutedEventArgs e)
        {
            // Starts the updater with false, then closes the settings window.
            UpdateHelper.StartUpdate(false);
            this.Close();
        }
        //设置窗口按钮点击事件
        //重置
        private void BtnReset_Click(object sender, RoutedEventArgs e)
        {
            // Clears only the dialog fields; currentEditCamId is left alone, so a following OK
            // still updates the camera being edited rather than adding one.
            this.TxtCameraName.Text = "";
            this.TxtIpAdress.Text = "";
            this.TxtIpPort.Text = "";
            this.TxtLoginName.Text = "";
            this.TxtLoginPw.Password = "";
        }

        //确定
        private void BtnSetOk_Click(object sender, RoutedEventArgs e)
        {
            
            //当勾选自动启动讲台时
            if (cbStartComputerStartSys.IsChecked == true)
            {
                // Start-with-Windows is applied only here on OK; Cancel and the close button leave
                // the registry unchanged, unlike the login flag, which is saved on toggle.
                SetAutoStart(true);//配置自动启动

            }
            else
            {
                SetAutoStart(false);//取消自动启动
            }
            this.Close();

            
        }

        //取消
        private void BtnSetCannel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// 超链接点击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // Opens the hyperlink's absolute URI with the system's default handler through
            // ProcessStartInfo.
            string url = (sender as System.Windows.Documents.Hyperlink).NavigateUri.AbsoluteUri;
            System.Diagnostics.Process.Start(new ProcessStartInfo(url));
        }
        /// <summary>
        /// Empty means the camera dialog is in add mode; otherwise it holds the ID of the camera
        /// being edited. BtnAddCamera_Click and UserEditClick set it, and BtnSaveOk_Click reads it.
        /// </summary>
        string currentEditCamId = "";
        //摄像头设置对话框-取消按钮-点击事件
        private void BtnSaveCancel_Click(object sender, RoutedEventArgs e)
        {
            // Hides the dialog and its overlay without touching the camera list.
            this.DialogSetCamera.Visibility = Visibility.Collapsed;
            this.mengban.Visibility= Visibility.Collapsed;
        }

        //摄像头设置对话框-关闭按钮-点击事件
        private void DialogSaveFileClose_Click(object sender, RoutedEventArgs e)
        {
            this.DialogSetCamera.Visibility = Visibility.Collapsed;
            mengban.Visibility = Visibility.Collapsed;
        }

        //点击+号按钮，添加网络摄像头
        private void BtnAddCamera_Click(object sender, RoutedEventArgs e)
        {
            // Clearing the ID switches BtnSaveOk_Click to add mode.
            currentEditCamId = "";
            SetCameraWinTitle.Text = "添加网络摄像头";
            DialogSetCamera.Visibility = Visibility.Visible;
            mengban.Visibility = Visibility.Visible;
            TxtCameraName.Text = "";
            TxtIpAdress.Text = "";
            TxtIpPort.Text = "";
            TxtLoginName.Text = "";
            TxtLoginPw.Password = "";
        }

        //摄像头信息确定按钮
        private void BtnSaveOk_Click(object sender, RoutedEventArgs e)
        {
            // Hides the dialog first, then either appends a new camera or edits the matching one
            // in place. After that the whole list is rewritten to XML and the view is rebound.
            DialogSetCamera.Visibility = Visibility.Collapsed;
            mengban.Visibility = Visibility.Collapsed;
            //添加
            if (currentEditCamId == "")
            {
                NetCameras cam = new NetCameras();
                cam.AdressName = this.TxtCameraName.Text.Trim();
                cam.IpAdress = this.TxtIpAdress.Text.Trim();
                cam.Port = this.TxtIpPort.Text.Trim();
                cam.LoginName = this.TxtLoginName.Text.Trim();
                cam.LoginPw = this.TxtLoginPw.Password.Trim();
                // New cameras get a GUID string, which cannot collide with the placeholder IDs "1"
                // to "3" that LoadXml creates.
                cam.ID = Guid.NewGuid().ToString();
                DataGridDataInit.Instance.NetCamerasList.Add(cam);
            }
            //更新
            else
            {
                NetCameras cam = DataGridDataInit.Instance.NetCamerasList.Find(p => p.ID == currentEditCamId);
                cam.AdressName = this.TxtCameraName.Text.Trim();
                cam.IpAdress = this.TxtIpAdress.Text.Trim();
                cam.Port = this.TxtIpPort.Text.Trim();
                cam.LoginName = this.TxtLoginName.Text.Trim();
                cam.LoginPw = this.TxtLoginPw.Password.Trim();
            }
            SaveXml();
            // After saving, resolves MicroLecturerServer from the Autofac locator and calls
            // ShowMicroLecturer with the same argument the delete handler uses.
            AutofacLocator.Current.Resolve<MicroLecturerServer>().ShowMicroLecturer(1125);
            // Nulling ItemsSource before reassigning the same list instance forces the view to
            // rebuild; assigning an identical reference alone would not change the property, so no
            // refresh would happen.
            NetCameraList.ItemsSource = null;
            NetCameraList.ItemsSource = DataGridDataInit.Instance.NetCamerasList;
            SetCameraWinTitle.Text = "添加网络摄像头";

        }

        /// <summary>
        /// The button's Tag holds a camera ID. When a camera matches, its values fill the dialog
        /// and it opens in edit mode; when none matches, the dialog stays hidden, but
        /// currentEditCamId still keeps the Tag value.
        /// </summary>
        private void UserEditClick(object sender, RoutedEventArgs e)
        {
            PanelButton btn = sender as PanelButton;
            if (btn is PanelButton)
            {
                currentEditCamId = "";
                string camId = btn.Tag.ToString();
                currentEditCamId = camId;
                NetCameras cam = DataGridDataInit.Instance.NetCamerasList.Find(p => p.ID == camId);
                if (cam != null)
                {
                    TxtCameraName.Text = cam.AdressName;
                    TxtIpAdress.Text = cam.IpAdress;
                    TxtIpPort.Text = cam.Port;
                    TxtLoginName.Text = cam.LoginName;
                    TxtLoginPw.Password = cam.LoginPw;
                    SetCameraWinTitle.Text = "编辑网络摄像头信息";
                    DialogSetCamera.Visibility = Visibility.Visible;
                    mengban.Visibility = Visibility.Visible;
                }

            }

        }
        /// <summary>
        /// Removes the camera whose ID equals the button Tag, rebinds, saves and notifies the
        /// server. The list may drop below three entries, and the next LoadXml pads it back to
        /// three.
        /// </summary>
        private void UserDeleteClick(object sender, RoutedEventArgs e)

        {
            PanelButton btn = sender as PanelButton;
            if (btn is PanelButton)
            {
                string camId = btn.Tag.ToString();
                NetCameras cam = DataGridDataInit.Instance.NetCamerasList.Find(p => p.ID == camId);
                DataGridDataInit.Instance.NetCamerasList.Remove(cam);
                NetCameraList.ItemsSource = null;
                NetCameraList.ItemsSource = DataGridDataInit.Instance.NetCamerasList;
                SaveXml();
                AutofacLocator.Current.Resolve<MicroLecturerServer>().ShowMicroLecturer(1125);
            }

        }
        /// <summary>
        /// 保存摄像头信息到xml
        /// </summary>
        private void SaveXml()
        {
            // Writes to %AppData%\ElleTia\NetCameras.xml, the same path LoadXml reads.
            string path = string.Format("{0}\\ElleTia\\{1}", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "NetCameras.xml");
            // Each camera, blank placeholders included, becomes a NetCamera element with six child
            // elements; LoadXml reads them back by element name, so the names must stay in step
            // with it.
            XElement root = new XElement("Root");
            foreach (NetCameras m_NetCamera in DataGridDataInit.Instance.NetCamerasList)
            {
                XElement item = new XElement("NetCamera");
                XElement id = new XElement("ID", m_NetCamera.ID);
                XElement adressName = new XElement("AdressName", m_NetCamera.AdressName);
                XElement ipAdress = new XElement("IpAdress", m_NetCamera.IpAdress);
                XElement port = new XElement("Port", m_NetCamera.Port);
                XElement loginName = new XElement("LoginName", m_NetCamera.LoginName);
                XElement loginPw = new XElement("LoginPw", m_NetCamera.LoginPw);
                item.Add(id);
                item.Add(adressName);
                item.Add(ipAdress);
                item.Add(port);
                item.Add(loginName);
                item.Add(loginPw);

                root.Add(item);
            }
            // Replaces the whole file with the current list.
            root.Save(path);
        }
        /// <summary>
        /// 读取摄像头信息到设置窗口页面
        /// </summary>
        private void LoadXml()
        {
            try
            {
                // Clearing first keeps repeated Init calls from stacking duplicate entries in the
                // shared list.
                DataGridDataInit.Instance.NetCamerasList.Clear();
                string path = string.Format("{0}\\ElleTia\\{1}", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "NetCameras.xml");
                if (File.Exists(path))
                {
                    XElement root = XElement.Load(path);
                    var cams = root.Elements("NetCamera");
                    foreach (var camera in cams)
                    {
                        // Element(...).Value throws when a child element is missing, so a
                        // malformed entry sends control to the catch below.
                        NetCameras cam = new NetCameras
                        {
                            ID = camera.Element("ID").Value,
                            AdressName = camera.Element("AdressName").Value,
                            IpAdress = camera.Element("IpAdress").Value,
                            Port = camera.Element("Port").Value,
                            LoginName = camera.Element("LoginName").Value,
                            LoginPw = camera.Element("LoginPw").Value
                        };
                        DataGridDataInit.Instance.NetCamerasList.Add(cam);
                    }
                    //读取后添加空框补齐3个
                    int remainder = 3 - cams.Count();
                    for (int i = 1; i <= remainder; i++)
                    {
                        NetCameras cam = new NetCameras
                        {
                            ID = (cams.Count() + i).ToString(),
                            AdressName = "",
                            IpAdress = "",
                            Port = "554",
                            LoginName = "",
                            LoginPw = ""
                        };
                        DataGridDataInit.Instance.NetCamerasList.Add(cam);
                    }
                }
                else
                {
                    // With no file, the list becomes three blank placeholders with IDs "1" to "3"
                    // and port "554".
                    for (int i = 1; i <= 3; i++)
                    {
                        NetCameras cam = new NetCameras
                        {
                            ID = i.ToString(),
                            AdressName = "",
                            IpAdress = "",
                            Port = "554",
                            LoginName = "",
                            LoginPw = ""
                        };
                        DataGridDataInit.Instance.NetCamerasList.Add(cam);
                    }
                }
            }
            catch
            {
                // Any failure while reading or parsing lands here and appends three blank
                // placeholders with IDs "1" to "3".
                for (int i = 1; i <= 3; i++)
                {
                    NetCameras cam = new NetCameras
                    {
                        ID = i.ToString(),
                        AdressName = "",
                        IpAdress = "",
                        Port = "554",
                        LoginName = "",
                        LoginPw = ""
                    };
                    DataGridDataInit.Instance.NetCamerasList.Add(cam);
                }

            }

        }



        /// <summary>
        /// Public refresh run on each show. It reloads the cameras, the login flag (read only when
        /// the ini file exists), the start-with-Windows state, the serial number and the version.
        /// Everything sits in one try with an empty catch, so a failure silently skips every later
        /// step.
        /// </summary>
        public void Init()
        {
            try
            {


                //版权信息更新年份
                CopyRightTxt.Text = "Copyright © 2004-" + DateTime.Now.Year.ToString() + "示例科技有限公司";
                isCheckClick = false;
                string ver = "";
                //加载摄像头信息
                LoadXml();
                // Rebinds through null so the view picks up the list LoadXml just refilled.
                NetCameraList.ItemsSource = null;
                NetCameraList.ItemsSource = DataGridDataInit.Instance.NetCamerasList;


                //是否显示登录框
                if (File.Exists(Constant.iniFile))
                {
                    cbStartComputerAutoRegister.IsChecked = OperateIniFile.ReadIniData("Setup", "isShowLogin", "", Constant.iniFile) == "1";
                }
                OpenStartHelper openStart = new OpenStartHelper();
                cbStartComputerStartSys.IsChecked = openStart.IsStart();
                //序列号的显示与隐藏
                if (Constant.hardwareNum != "")
                {
                    SN.Visibility = Visibility.Visible;
                    TxtSN.Text = Constant.hardwareNum;
                }
                else if (Constant.SeltaRaNum != "")
                {
                    SN.Visibility = Visibility.Visible;
                    TxtSN.Text = Constant.SeltaRaNum;
                }
                else
                {
                    SN.Visibility = Visibility.Hidden;
                }

                //显示版本号
                #region 显示当前版本号
                Constant.softwareNum = UpdateConfigInfo.GetShowVersion();
                // Only a version string of exactly 10 characters is formatted. Index 0 is dropped,
                // and dots follow indices 1 and 2. Example: "1234567890" becomes "2.3.4567890",
                // shown as "V2.3.4567890". Any other length leaves the label with no number.
                if (Constant.softwareNum?.Length == 10)
                {
                    char[] softwareVer = Constant.softwareNum.ToArray();
                    //获取主版本号
                    for (int i = 1; i < 10; ++i)
                    {
                        if (i == 1 || i == 2)
                        {
                            ver += softwareVer[i] + ".";
                        }
                        else
                        {
                            ver += softwareVer[i];
                        }
                    }

                }

                if (ver != "")
                {
                    ver = "V" + ver;
                }
                this.TxtVersion.Text = "版本号：" + ver;

                #endregion
            }
            catch
            {

            }
        }

        /// <summary>
        /// Reset to false by each Init.
        /// </summary>
        bool isCheckClick = false;
        private void baseStyleList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            try
            {
                int idx = (sender as ListBox).SelectedIndex;

            }
            catch
            {

            }
        }

        /// <summary>
        /// Checks the window's Visibility property, so Init runs only when the window turns
        /// visible, not when it hides.
        /// </summary>
        private void UcAbout_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.Visibility == Visibility.Visible)
            {
                Init();
            }
        }

        #region 系统快捷键

        /// <summary>
        /// HotKeySwitchDevice must be set before the row is built, because the row reads its
        /// HotKeyStr. AddHandler on the grid catches PreviewKeyDown and LostFocus routed up from
        /// the TextBoxes inside its cells.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            HotKeySwitchDevice = SetRestoreDefaultSwitchKey();

            LoadConflictHotKey();
            dgr_HotKeyView.AddHandler(UIElement.PreviewKeyDownEvent, new KeyEventHandler(TextBox_KeyDown));
            dgr_HotKeyView.AddHandler(LostFocusEvent, new RoutedEventHandler(TextBox_LostFocus));

            LstHotkey = new ObservableCollection<HotKeyModel>();
            // The single row uses Id 0; the key and focus handlers match it through the TextBox
            // Tag, and btn_SwitchInputDevice takes it with First().
            LstHotkey.Add(new HotKeyModel()
            {
                Id = 0,
                Name = "鼠标/粉笔/板擦切换",
                State = true,
                HotKeyValue = HotKeySwitchDevice,
                Key = HotKeySwitchDevice.HotKeyStr,
            });

            dgr_HotKeyView.ItemsSource = LstHotkey;
        }
        /// <summary>
        /// Builds nine reserved combinations with the same flag-and-key constructor; the list is
        /// rebuilt from scratch on each call.
        /// </summary>
        private void LoadConflictHotKey()
        {
            lstConflictHotKeyValues = new List<HotKeyValue>();
            lstConflictHotKeyValues.Add(new HotKeyValue(true, false, false, Key.A));
            lstConflictHotKeyValues.Add(new HotKeyValue(true, false, false, Key.F));
            lstConflictHotKeyValues.Add(new HotKeyValue(true, false, false, Key.C));
            lstConflictHotKeyValues.Add(new HotKeyValue(true, false, false, Key.V));
            lstConflictHotKeyValues.Add(new HotKeyValue(true, false, false, Key.T));

            lstConflictHotKeyValues.Add(new HotKeyValue(false, false, true, Key.C));
            lstConflictHotKeyValues.Add(new HotKeyValue(false, false, true, Key.S));

            lstConflictHotKeyValues.Add(new HotKeyValue(true, false, false, Key.X));
            lstConflictHotKeyValues.Add(new HotKeyValue(true, false, true, Key.X));
        }
        /// <summary>
        /// Builds an Alt+X default and reads the stored Keys string from the SwitchInputDevice
        /// section, with "" passed as the fallback. It returns a HotKeyValue of type
        /// SwitchInputDevice built from that default, carrying the stored string in KeyDb.
        /// </summary>
        public HotKeyValue SetRestoreDefaultSwitchKey()
        {
            HotKeyValue hotKeySwitchDevice = new HotKeyValue();
            hotKeySwitchDevice.IsNull = false;
            hotKeySwitchDevice.IsCtrl = false;
            hotKeySwitchDevice.IsShift = false;
            hotKeySwitchDevice.IsAlt = true;
            hotKeySwitchDevice.Key = Key.X;

            string db = OperateIniFile.ReadIniData("SwitchInputDevice", "Keys", "", Constant.iniFile);

            return new HotKeyValue(HotKeyType.SwitchInputDevice, hotKeySwitchDevice) { KeyDb = db };
        }

        /// <summary>
        /// When the row was left in a failed state (State false after a conflict or a failed
        /// update), leaving the box restores the text to the current HotKeyStr and clears the
        /// failure, so a rejected combination does not stay on screen.
        /// </summary>
        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox text = e.OriginalSource as TextBox;
            if (text == null)
                return;
            int id = Convert.ToInt32(text.Tag);
            HotKeyModel model = LstHotkey.FirstOrDefault(m => m.Id == id);
            if (model != null)
            {
                if (!model.State)
                {
                    model.Key = model.HotKeyValue.HotKeyStr;
                    model.State = true;
                }
            }

        }

        /// <summary>
        /// 保存热键值 到ini文件
        /// </summary>
        /// <param name="value"></param>
        public void SaveHotKeyValue(HotKeyValue value)
        {

        }
        /// <summary>
        /// Captures a combination for the row found by the TextBox Tag. Back or Delete clears the
        /// hotkey; other keys must be a single letter; the result is then checked and either
        /// applied, rejected, or ignored when it equals the current value.
        /// </summary>
        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            TextBox text = e.OriginalSource as TextBox;
            if (text == null)
                return;
            int id = Convert.ToInt32(text.Tag);
            HotKeyModel model = LstHotkey.FirstOrDefault(m => m.Id == id);
            if (model == null)
                return;

            if (e.Key == Key.Back || e.Key == Key.Delete)
            {
                Console.WriteLine("无效***************");
                model.HotKeyValue.IsNull = true;
                model.State = true;
                model.Key = model.HotKeyValue.HotKeyStr;
                SaveHotKeyValue(model.HotKeyValue);
                return;
            }

            KeyConverter c = new KeyConverter();
            Key ke = e.Key;
            // While Alt is held, WPF reports Key.System and puts the real key in SystemKey, so
            // Alt+X would otherwise never reach the letter check.
            if (e.Key == Key.System)
            {
                ke = e.SystemKey;
            }
            // KeyConverter turns a letter key into one character, e.g. "X". Digits ("D1"),
            // function keys and other keys give longer names and are ignored.
            if (!Regex.IsMatch(c.ConvertToString(ke), @"^[a-z,A-Z]$"))
            {
                Console.WriteLine("没有按字母键，不执行");
                return;
            }


            bool isCtrl = false;
            bool isShift = false;
            bool isAlt = false;
            if ((e.KeyboardDevice.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                isCtrl = true;
            }
            if ((e.KeyboardDevice.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
            {
                isShift = true;
            }
            if ((e.KeyboardDevice.Modifiers & ModifierKeys.Alt) == ModifierKeys.Alt)
            {
                isAlt = true;
            }

            // A bare letter is promoted to Ctrl+Alt: pressing Q alone gives Ctrl+Alt+Q.
            if (!isCtrl && !isAlt && !isShift)
            {
                isCtrl = true;
                isAlt = true;
            }

            HotKeyResult r = CheckHotKeyIsConflict(isCtrl, isShift, isAlt, ke, model.HotKeyValue);

            // Self (the combination already assigned) falls through every branch, so nothing
            // changes.
            if (r == HotKeyResult.Nomal)
            {
                model.HotKeyValue.IsCtrl = isCtrl;
                model.HotKeyValue.IsShift = isShift;
                model.HotKeyValue.IsAlt = isAlt;
                model.HotKeyValue.Key = ke;
                model.HotKeyValue.IsNull = false;

                model.State = true;
                model.Key = model.HotKeyValue.HotKeyStr;

                // An exception while saving or notifying marks the row failed and shows the
                // attempted combination; the focus handler later restores the display.
                try
                {
                    UpdateSystemHotKey(model.HotKeyValue);

                }
                catch (Exception ex)
                {
                    model.State = false;
                    model.Key = HotKeyValue.GetHotKeyStr(isCtrl, isShift, isAlt, ke);
                }

            }
            else if (r == HotKeyResult.Conflict)
            {
                // The stored HotKeyValue is left untouched; only the display shows the rejected
                // combination until focus leaves.
                model.State = false;
                model.Key = HotKeyValue.GetHotKeyStr(isCtrl, isShift, isAlt, ke);

            }

        }

        /// <summary>
        /// A cleared hotkey (IsNull) never matches; otherwise all three modifier flags and the key
        /// must be equal.
        /// </summary>
        private bool IsConflict(bool isCtrl, bool isShift, bool isAlt, Key key, HotKeyValue hotKey)
        {
            return !hotKey.IsNull && (hotKey.IsCtrl == isCtrl && hotKey.IsShift == isShift && hotKey.IsAlt == isAlt && hotKey.Key == key);
        }

        /// <summary>
        /// The current value is tested before the reserved list, so re-entering the assigned
        /// combination returns Self even if that combination is also listed as reserved.
        /// </summary>
        private HotKeyResult CheckHotKeyIsConflict(bool isCtrl, bool isShift, bool isAlt, Key key, HotKeyValue hotKey)
        {
            if (IsConflict(isCtrl, isShift, isAlt, key, hotKey))
                return HotKeyResult.Self;

            foreach (var item in lstConflictHotKeyValues)
            {
                if (IsConflict(isCtrl, isShift, isAlt, key, item))
                    return HotKeyResult.Conflict;
            }

            return HotKeyResult.Nomal;
        }
        /// <summary>
        /// 更新系统热键到ini文件;
        /// </summary>
        /// <param name="hotKey"></param>
        private void UpdateSystemHotKey(HotKeyValue hotKey)
        {
            // Stores the value's KeyDb string, not the individual flags, then passes the value to
            // Constant.UpdateHotKeyAction; exceptions from either call reach the caller.
            OperateIniFile.WriteIniData("SwitchInputDevice", "Keys", hotKey.KeyDb, Constant.iniFile);
            LogHelper.Info("更新插件");
            Constant.UpdateHotKeyAction(hotKey);

        }


        #endregion


        protected void SendNotification(string cmd, object t)
        {
        }



        /// <summary>
        /// Confirms through a dialog, acting only on an explicit true, then resets the first row to
        /// Alt+X with an empty KeyDb and updates its text. The ini file is written, and the action
        /// notified, only when the stored string differs from ""; if it is already empty, nothing
        /// is saved. First() needs Window_Loaded to have filled the collection.
        /// </summary>
        private void btn_SwitchInputDevice(object sender, RoutedEventArgs e)
        {
            bool? r = DialogHelper.ShowDialog("您确定要恢复默认热键吗？", "提示", true, true, "确定", "取消");
            if (r.HasValue && r.Value)
            {
                HotKeyModel model = lstHotkey.First();

                model.HotKeyValue.IsNull = false;
                model.HotKeyValue.IsCtrl = false;
                model.HotKeyValue.IsShift = false;
                model.HotKeyValue.IsAlt = true;
                model.HotKeyValue.Key = Key.X;
                model.HotKeyValue.KeyDb = "";
                model.Key = model.HotKeyValue.HotKeyStr;

                string db = OperateIniFile.ReadIniData("SwitchInputDevice", "Keys", "", Constant.iniFile);
                if (!db.Equals(model.HotKeyValue.KeyDb))
                    UpdateSystemHotKey(model.HotKeyValue);

            }
        }
    }



}
