/*
 * Hosts a CefSharp browser that shows a quiz or assignment web page for the course node in
 * RalneNixHelper.curKnowledge, and serves as the native side of that page. The page calls a bound
 * "localJs" object. InitAction routes each call onto the UI thread and to a handler that opens a
 * file dialog, camera, whiteboard, OCR, ASR or recorder window. Results go back either through the
 * page's one-shot IJavascriptCallback (JsCallBack) or as events raised with
 * window.tordenexSdk.triggerEvent. The node's courseTestTab picks the quiz or assignment route and
 * which tab control sits in front. Static fields on Constant (winCourseTest, oCRWin, witeBoardWin,
 * IsGetCameraImage, IsCourseTestActivate) share state with the rest of the program, and
 * CameraImagePath and SetFileFromPhone accept images delivered from outside.
 */
using Autofac;
using CefSharp;
using Common.CommonLibrary.Extensions;
using Common.Model.Login;
using Common.Model.PluginsModel.MobileControl;
using Common.ServiceLocator;
using CommonLibrary.CefSharp;
using CommonLibrary.CefSharp.Handler;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RalneNix;
using RalneNix.Enums;
using RalneNix.Models;
using SolreVia.Common;
using SolreVia.CustomControls;
using SolreVia.Enum;
using SolreVia.Model;
using SolreVia.Server;
using SolreVia.Services;
using SolreVia.Services.PluginService;
using SolreVia.ViewModel;
using SolreVia.Views;
using static SolreVia.Common.ApplicationHelper;
using MobileFileUpload = SolreVia.Common.MobileFileUpload;

namespace SolreVia
{
    /// <summary>
    /// CourseTest.xaml 的交互逻辑
    /// </summary>
    public partial class CourseTest : Window, MobileFileUpload.IShowDownloadLoading
    {

        /// <summary>
        /// Raised with true when the page asks to open course design; it is invoked with ?. so
        /// leaving it unset is tolerated.
        /// </summary>
        public Action<bool> M_Action_OpenCourseDesign;
        /// <summary>
        /// Kept so GetCanUploadImage can query the same object that was registered with the browser
        /// in InitBrowser.
        /// </summary>
        private CallbackObjectForJs _boundObject;
        /// <summary>
        /// Invoked directly, with no null check, by GetTxtFromOCR and GetTxtFromASR when no user is
        /// logged in, so it must be assigned before the page requests OCR or ASR.
        /// </summary>
        public Action<NeedLoginModule> M_Action_UserLogin;
        public Action<bool> M_Action_OpenCourse;
        private string _webUrl;
        private IJavascriptCallback javascriptCallbackForPhoneLink;
        /// <summary>
        /// Set by GetFileFromCamera and answered later by the CameraImagePath setter when an image
        /// arrives; each camera request overwrites it, so only the latest request receives the
        /// image.
        /// </summary>
        private IJavascriptCallback javascriptCallbackForCamera;
        /// <summary>
        /// Stored before the login check so OpenOCRWin, which is public and may run after a login
        /// completes, can still answer the original page request.
        /// </summary>
        IJavascriptCallback javascriptCallbackForOCR;
        IJavascriptCallback javascriptCallbackForASR;
        /// <summary>
        /// Set from toPluginData in GetFileFromPhone and appended to the event name in
        /// SetFileFromPhone; for example, a toPluginData of "2" raises "setFileFromPhone2", while
        /// the initial empty value or a null options object gives plain "setFileFromPhone".
        /// </summary>
        string clickPosition = string.Empty;
        /// <summary>
        /// Passed to each new whiteboard window and invoked with true right after that window is
        /// shown.
        /// </summary>
        public Action<bool> M_Action_SetPenForWiteBoard;
        /// <summary>
        /// Registered with typeof(Window) as owner and a default of 30; the default must be boxed
        /// as double, because an int literal would fail the property type check.
        /// </summary>
        public static readonly DependencyProperty CaptionHeightProperty =
     DependencyProperty.Register("CaptionHeight", typeof(double), typeof(Window), new PropertyMetadata((double)30));

        /// <summary>
        /// InitBrowser reads RalneNixHelper.curKnowledge, so the node must be set before
        /// construction for the first URL to carry its query string.
        /// </summary>
        public CourseTest()
        {
            InitializeComponent();
            // 设置高宽不能大于屏幕宽度
            if (this.Width > SystemParameters.PrimaryScreenWidth)
            {
                // Width is clamped against the primary screen width, but height is clamped against
                // the work area height; for example, a 2000-wide window on a 1920 screen becomes
                // 1900.
                this.Width = SystemParameters.PrimaryScreenWidth - 20;
            }
            if (this.Height > SystemParameters.PrimaryScreenHeight)
            {
                this.Height = SystemParameters.WorkArea.Height - 20;
            }
            this.MaxCoverTaskbarNot();       
            InitBrowser();
            this.PreviewKeyDown += OnKeyDown;
        }

        public double CaptionHeight
        {
            get => (double)GetValue(CaptionHeightProperty);
            set => SetValue(CaptionHeightProperty, value);
        }

        /// <summary>
        /// Sizes popLayer to the window and shifts it up by the window height; PART_MaxButton_Click
        /// and Window_SizeChanged repeat the same three assignments to keep it aligned after
        /// resizing.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Constant.IsCourseTestActivate = true;
            popLayer.Height = this.ActualHeight;
            popLayer.Width = this.ActualWidth;
            popLayer.VerticalOffset = -this.ActualHeight;
            popLayer.IsOpen = false;
        }
        /// <summary>
        /// Clears the shared reference to this window before it closes; PART_CloseButton_Click also
        /// clears it, so either way of closing leaves it null.
        /// </summary>
        private void NormalWindow_Closing(object sender, CancelEventArgs e)
        {
            Constant.winCourseTest = null;
            GC.Collect();
        }

        /// <summary>
        /// Rebuilds the URL and tab state from the current curKnowledge and reloads, leaving the
        /// browser handlers and the bound localJs object as they are.
        /// </summary>
        public void ReOpen()
        {
            // Fallback when no node is selected: the quiz route with no query string.
            _webUrl = Constant.H5Url + "/#/quiz";
            if (RalneNixHelper.curKnowledge != null)
            {
                // CourseTestTab.exam selects the quiz route, marks ceshiTag selected with ZIndex 0
                // and pushes zuoyeTag to 9999; any other tab value takes the assignment branch
                // with the roles swapped.
                if (RalneNixHelper.curKnowledge.courseTestTab == CourseTestTab.exam)
                {
                    ceshiTag.IsSelect = true;
                    Panel.SetZIndex(ceshiTag, 0);
                    zuoyeTag.IsSelect = false;
                    Panel.SetZIndex(zuoyeTag, 9999);
                    _webUrl = Constant.H5Url + "/#/quiz";
                    // chapterName has ">>" replaced by ","; for example, "Unit 1>>Lesson 2" is
                    // sent as "Unit 1,Lesson 2", while the title below keeps the original ">>"
                    // form.
                    _webUrl += "?id=" + RalneNixHelper.curKnowledge.id + "&version=" + RalneNixHelper.curKnowledge.version + "&chapter=" + RalneNixHelper.curKnowledge.chapter + "&chapterName=" + RalneNixHelper.curKnowledge.chapterName.Replace(">>", ",");

                }
                else
                {
                    ceshiTag.IsSelect = false;
                    Panel.SetZIndex(ceshiTag, 9999);
                    zuoyeTag.IsSelect = true;
                    Panel.SetZIndex(zuoyeTag, 0);
                    _webUrl = Constant.H5Url + "/#/assignment";
                    _webUrl += "?id=" + RalneNixHelper.curKnowledge.id + "&version=" + RalneNixHelper.curKnowledge.version + "&chapter=" + RalneNixHelper.curKnowledge.chapter + "&chapterName=" + RalneNixHelper.curKnowledge.chapterName.Replace(">>", ",");
                }
                WinTitle.Text = RalneNixHelper.curKnowledge.chapterName;
            }
            LoadUrl(_webUrl);
        }

        /// <summary>
        /// Loads _webUrl, waits 100 ms and loads it again; being async void, it returns to ReOpen
        /// after the first Load, and the second load happens later on the UI thread.
        /// </summary>
        private async void LoadUrl(string url)
        {
            browser.Load(_webUrl);
            await Task.Delay(100);
            browser.Load(_webUrl);
        }

        /// <summary>
        /// Builds the starting URL the same way ReOpen does, then installs the browser handlers and
        /// the JS bridge before setting Address, so the first navigation already uses them.
        /// </summary>
        private void InitBrowser()
        {
            _webUrl = Constant.H5Url + "/#/quiz";
            if (RalneNixHelper.curKnowledge!=null)
            {
                if (RalneNixHelper.curKnowledge.courseTestTab == CourseTestTab.exam)
                {
                    ceshiTag.IsSelect = true;
                    Panel.SetZIndex(ceshiTag, 0);
                    zuoyeTag.IsSelect = false;
                    Panel.SetZIndex(zuoyeTag, 9999);
                    _webUrl = Constant.H5Url + "/#/quiz";
                    _webUrl += "?id=" + RalneNixHelper.curKnowledge.id + "&version=" + RalneNixHelper.curKnowledge.version + "&chapter=" + RalneNixHelper.curKnowledge.chapter + "&chapterName=" + RalneNixHelper.curKnowledge.chapterName.Replace(">>", ",");

                }
                else
                {
                    ceshiTag.IsSelect = false;
                    Panel.SetZIndex(ceshiTag, 9999);
                    zuoyeTag.IsSelect = true;
                    Panel.SetZIndex(zuoyeTag, 0);
                    _webUrl = Constant.H5Url + "/#/assignment";
                    _webUrl += "?id=" + RalneNixHelper.curKnowledge.id + "&version=" + RalneNixHelper.curKnowledge.version + "&chapter=" + RalneNixHelper.curKnowledge.chapter + "&chapterName=" + RalneNixHelper.curKnowledge.chapterName.Replace(">>", ",");
                }
                WinTitle.Text = RalneNixHelper.curKnowledge.chapterName;
            }
            // RefleshToken replaces this handler with a newly built instance of the same pair.
            browser.RequestHandler = new CefSharpHandler.CefRequestHandler(new CefSharpHandler.CefResourceRequestHandler());
            // Gives the load handler the loading overlay, the error panel and its refresh button,
            // so it can switch them as the page loads or fails.
            browser.LoadHandler = new CefWpfLoadHandler(browser, LoadingControl, LoadErrorControl, LoadErrorControl.BtnRefresh);
            browser.MenuHandler = new CefSharpHandler.CefMenuHandler();
            browser.DragHandler = new CefSharpHandler.ForbidDragHandler();
            // The IME keyboard handler lets the offscreen WPF browser accept composed input, such
            // as Chinese text, from input method editors.
            browser.WpfKeyboardHandler = new CefSharp.Wpf.Experimental.WpfImeKeyboardHandler(browser);
            // Taken from the Autofac container, so an IKeyboardHandler must be registered there
            // before this window is created.
            browser.KeyboardHandler = AutofacLocator.Current.Resolve<IKeyboardHandler>();
            new CefSharpHandler.CefVirtualKeyboardHelper(this.browser).Start();

            CallbackObjectForJs cbj = new CallbackObjectForJs();
            // The page sees this object as localJs; it is registered before Address is set, so it
            // is already in the repository when the page binds it.
            browser.JavascriptObjectRepository.Register("localJs", cbj, false, BindingOptions.DefaultBinder);
            _boundObject = cbj;
            browser.Address = _webUrl;
            // The handlers are assigned on the same instance that was registered, so page calls
            // reach the delegates set in InitAction.
            InitAction(cbj);
        }

        /// <summary>
        /// 刷新token
        /// </summary>
        public void RefleshToken()
        {
            // Swaps in a new request handler only; the current page is not reloaded, so only later
            // requests go through the new handler.
            browser.RequestHandler = new CefSharpHandler.CefRequestHandler(new CefSharpHandler.CefResourceRequestHandler());
        }
        /// <summary>
        /// Bridge calls arrive on CefSharp threads, so every handler uses Dispatcher.Invoke to run
        /// its work on the UI thread before touching WPF. Options arrive as JSON; where parsing
        /// yields null, the request is dropped and the page callback is never answered.
        /// </summary>
        private void InitAction(CallbackObjectForJs cbj)
        {
            cbj.M_Action_GetFile = new Action<string, IJavascriptCallback>((options, javascriptCallback) =>
            {
                this.Dispatcher.Invoke(() =>
                {
                    CourseTestOptions courseTestOptions = ServiceHelper.GetjsonModel<CourseTestOptions>(options);
                    if (courseTestOptions != null)
                    {
                        // pluginType 0 is phone, 1 camera, 2 whiteboard, 3 file dialog and 4
                        // audio; any other value falls through, and the page gets no answer.
                        switch (courseTestOptions.pluginType)
                        {
                            case 0:
                                GetFileFromPhone(courseTestOptions, javascriptCallback);
                                break;
                            case 1:
                                GetFileFromCamera(courseTestOptions, javascriptCallback);
                                break;
                            case 2:
                                GetFileFromWiteBoard(courseTestOptions, javascriptCallback);
                                break;
                            case 3:
                                GetFileFromFileDialog(courseTestOptions, javascriptCallback);
                                break;
                            case 4:
                                GetAudio(courseTestOptions, javascriptCallback);
                                break;
                        }
                    }
                });

            });
            cbj.M_Action_GetTxtFromOCR = new Action<string, IJavascriptCallback>((options, javascriptCallback) =>
            {
                this.Dispatcher.Invoke(() =>
                {
                    CourseTestOptions courseTestOptions = ServiceHelper.GetjsonModel<CourseTestOptions>(options);
                    if (courseTestOptions != null)
                    {
                        GetTxtFromOCR(courseTestOptions, javascriptCallback);
                    }
                });

            });
            cbj.M_Action_GetTxtFromASR = new Action<string, IJavascriptCallback>((options, javascriptCallback) =>
            {
                this.Dispatcher.Invoke(() =>
                {
                    CourseTestOptions courseTestOptions = ServiceHelper.GetjsonModel<CourseTestOptions>(options);
                    if (courseTestOptions != null)
                    {
                        GetTxtFromASR(courseTestOptions, javascriptCallback);
                    }
                });

            });

            // Options and callback are ignored; the request is only forwarded through
            // M_Action_OpenCourseDesign.
            cbj.M_Action_OpenCourseDesign = new Action<string, IJavascriptCallback>((options, javascriptCallback) =>
            {
                this.Dispatcher.Invoke(() =>
                {
                    OpenCourseDesign();
                });

            });

            cbj.M_Action_ConfirmSelect = new Action<string, IJavascriptCallback>((options, javascriptCallback) =>
            {
                this.Dispatcher.Invoke(() =>
                {
                    // The parsed selection becomes the new curKnowledge without a null check, and
                    // ConfirmSelect reads its chapterName right away.
                    SelectCourseKnowledge selectCourseKnowledge = ServiceHelper.GetjsonModel<SelectCourseKnowledge>(options);
                    ConfirmSelect(selectCourseKnowledge, javascriptCallback);
                });

            });

            cbj.M_Action_CannelSelect = new Action<string, IJavascriptCallback>((options, javascriptCallback) =>
            {
                this.Dispatcher.Invoke(() =>
                {
                    // CannelSelect runs only when the options JSON parses to a non-null object.
                    CourseTestOptions courseTestOptions = ServiceHelper.GetjsonModel<CourseTestOptions>(options);
                    if (courseTestOptions != null)
                    {
                        CannelSelect();
                    }
                });

            });
            cbj.M_Action_ShowCourseSelect = new Action<string, CefSharp.IJavascriptCallback>((options, javascriptCallback) =>
            {
                this.Dispatcher.Invoke(() =>
                {
                    ShowCourseSelect();

                });

            });
            cbj.M_Action_GetUserInfo = new Action<string, IJavascriptCallback>((options, javascriptCallback) =>
            {
                this.Dispatcher.Invoke(() =>
                {
                    GetUserInfo(javascriptCallback);

                });

            });

        }

        /// <summary>
        /// 从本地文档获取
        /// </summary>
        /// <param name="options"></param>
        /// <param name="javascriptCallback"></param>
        private void GetFileFromFileDialog(CourseTestOptions options, IJavascriptCallback javascriptCallback)
        {
            // The dialog is modal to this window. With CheckFileExists and ValidateNames off, a
            // typed name is accepted even if no such file exists, and its path is returned
            // unchanged as the only result. Cancelling closes popLayer and leaves the page
            // callback unanswered.
            try
            {
                Microsoft.Win32.OpenFileDialog openFileDilog = new Microsoft.Win32.OpenFileDialog();
                openFileDilog.Title = "添加图片";
                // The filter has a single entry, so FilterIndex 1 (the index is 1-based) selects
                // it.
                openFileDilog.Filter = "Images (*.bmp;*.jpg;*.jpeg;*.gif;*.png;*.tiff)|*.bmp;*.jpg;*.jpeg;*.gif;*.png;*.tiff;";
                openFileDilog.FilterIndex = 1;
                openFileDilog.ValidateNames = false;
                openFileDilog.CheckFileExists = false;
                openFileDilog.CheckPathExists = true;
                if (openFileDilog.ShowDialog(this) != true)
                {
                    popLayer.IsOpen = false;
                    return;
                }
                string pathName = openFileDilog.FileName;
                CourseTestrReturnResult courseTestrReturnResult = new CourseTestrReturnResult
                {
                    picPath = pathName,
                };
                List<CourseTestrReturnResult> returnResults = new List<CourseTestrReturnResult>();
                returnResults.Add(courseTestrReturnResult);
                JsCallBack(javascriptCallback, returnResults, true);
            }
            catch (Exception e)
            {
                LogHelper.Info("获取文件出现错误：" + e.Message);
                // Failures answer the page with code 0, a null result and the exception message.
                JsCallBack(javascriptCallback, null, false, "获取文件出现错误:" + e.Message);
            }
        }

        /// <summary>
        /// 从手机扫描获取 
        /// </summary>
        /// <param name="options"></param>
        /// <param name="javascriptCallback"></param>
        private async void GetFileFromPhone(CourseTestOptions options, IJavascriptCallback javascriptCallback)
        {
            // Files do not come back through this callback. The page is answered at once with code
            // 0, an empty msg and a null result, and the files arrive later through
            // SetFileFromPhone as a triggerEvent. Topmost is cleared so the connection status
            // window can appear above this one.
            clickPosition = options?.toPluginData;
            Topmost = false;
            Constant.IsGetCameraImage = true;
            SetPhoneLinkStatus(Constant.phoneLinkStatus);
            AutofacLocator.Current.Resolve<MobileControlMefService>().ShowMobileControlConnectStatus(this, MobileControlStatusFrom.CourseTestWin);
            CourseTestCallbackJson courseTestCallback = new CourseTestCallbackJson();
            courseTestCallback.code = 0;
            courseTestCallback.msg = "";
            courseTestCallback.result = null;
            try
            {
                string jsonModel = SerializeHelper.JsonSerialize<CourseTestCallbackJson>(courseTestCallback);
                // Disposing releases the callback after its single call, so it cannot be used
                // again.
                using (javascriptCallback)
                {
                    await javascriptCallback.ExecuteAsync(jsonModel);
                }
            }
            catch (Exception e)
            {
                LogHelper.Info("处理js回调出现错误：" + e.Message);
            }
        }
        public void SetPhoneLinkStatus(PhoneLinkStatus phoneLinkStatus)
        {
        }
        /// <summary>
        /// When the OCR window is open, only the first file is passed to it. Otherwise every path
        /// becomes a result, and the page gets a code-1 envelope through the setFileFromPhone event
        /// suffixed with clickPosition. With the OCR window open, an empty list throws on files[0],
        /// and the empty catch drops it.
        /// </summary>
        public void SetFileFromPhone(List<string> files)
        {
            try
            {
                if (Constant.oCRWin != null)
                {
                    Constant.oCRWin.CameraImagePath = files[0];
                }
                else
                {
                    List<CourseTestrReturnResult> returnResults = new List<CourseTestrReturnResult>();
                    foreach (string fileName in files)
                    {
                        CourseTestrReturnResult courseTestrReturnResult = new CourseTestrReturnResult
                        {
                            picPath = fileName,
                        };
                        returnResults.Add(courseTestrReturnResult);
                    }
                    string jsonModel = SerializeHelper.JsonSerialize<CourseTestCallbackJson>
                        (new CourseTestCallbackJson
                        {
                            code = 1,
                            msg = "获取文件成功",
                            result = returnResults.ToArray()
                        });
                    // ExecuteScriptAsync with a function name and arguments calls that function,
                    // passing the event name and the JSON string as serialized arguments.
                    browser.ExecuteScriptAsync("window.tordenexSdk.triggerEvent", "setFileFromPhone"+clickPosition, jsonModel);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Set-only entry point for captured images. An open OCR window takes the path first.
        /// Otherwise a null or empty path is ignored, and a real one answers the stored camera
        /// callback only if a camera request has stored one.
        /// </summary>
        public string CameraImagePath
        {
            set
            {
                if (Constant.oCRWin != null)
                {
                    Constant.oCRWin.CameraImagePath = value;
                }
                else
                {
                    if (!string.IsNullOrEmpty(value))
                    {
                        CourseTestrReturnResult courseTestrReturnResult = new CourseTestrReturnResult
                        {
                            picPath = value,
                        };
                        List<CourseTestrReturnResult> returnResults = new List<CourseTestrReturnResult>();
                        returnResults.Add(courseTestrReturnResult);
                        if (javascriptCallbackForCamera !=null)
                        {
                            JsCallBack(javascriptCallbackForCamera, returnResults, true);
                        }
                    }
                }


            }
        }
        /// <summary>
        /// 从拍照获取
        /// </summary>
        /// <param name="options"></param>
        /// <param name="javascriptCallback"></param>
        private void GetFileFromCamera(CourseTestOptions options, IJavascriptCallback javascriptCallback)
        {
            // Stores the callback for the CameraImagePath setter and clears Topmost before showing
            // the camera; the image is answered later, not here.
            Topmost = false;
            javascriptCallbackForCamera = javascriptCallback;
            Constant.IsGetCameraImage = true;
            AutofacLocator.Current.Resolve<MicroLecturerServer>().Show(9, "CoursrTestCamera");
        }

        /// <summary>
        /// 从白板截图获取
        /// </summary>
        /// <param name="options"></param>
        /// <param name="javascriptCallback"></param>
        private void GetFileFromWiteBoard(CourseTestOptions options, IJavascriptCallback javascriptCallback)
        {
            // Raises openModal on the page first, and every path that returns a picture closes it
            // again in the return action. The window is kept in Constant.witeBoardWin and receives
            // toPluginData as its isf file URL, so options must not be null here.
            SetModal(true);
            Constant.witeBoardWin = new WiteBoardWin();
            Constant.witeBoardWin.isfFileUrl = options.toPluginData;
            Constant.witeBoardWin.M_Action_SetPenForWiteBoard = M_Action_SetPenForWiteBoard;
            Constant.witeBoardWin.Owner = this;
            Constant.witeBoardWin.Show();
            M_Action_SetPenForWiteBoard?.Invoke(true);
            // Assigned after Show, so the window must not report a value before this line runs. An
            // empty picPath returns nothing to the page; otherwise both the image path and the isf
            // file go back in one result.
            Constant.witeBoardWin.M_Action_ReturnValue = (picPath, isfFile) =>
            {
                this.Dispatcher.Invoke(() =>
                {
                    try
                    {
                        SetModal(false);
                        if (!string.IsNullOrEmpty(picPath))
                        {
                            CourseTestrReturnResult courseTestrReturnResult = new CourseTestrReturnResult
                            {
                                picPath = picPath,
                                isfPath = isfFile
                            };
                            List<CourseTestrReturnResult> returnResults = new List<CourseTestrReturnResult>();
                            returnResults.Add(courseTestrReturnResult);
                            JsCallBack(javascriptCallback, returnResults, true);
                        }
                    }
                    catch
                    {

                    }

                });

            };

        }

        /// <summary>
        /// 图片OCR文字识别
        /// </summary>
        /// <param name="options"></param>
        /// <param name="javascriptCallback"></param>
        private void GetTxtFromOCR(CourseTestOptions options, IJavascriptCallback javascriptCallback)
        {
            // Only stores the callback and requests a login when no user is present; in that case
            // the OCR window opens only when something later calls OpenOCRWin.
            javascriptCallbackForOCR = javascriptCallback;
            //没有账号登录了， 就先登录
            if (Constant.Login_UserList.Count == 0)
            {
                M_Action_UserLogin(NeedLoginModule.ocr);
            }
            else
            {
                OpenOCRWin();
            }
        }
        /// <summary>
        /// Publishing the window in Constant.oCRWin makes CameraImagePath and SetFileFromPhone send
        /// images to OCR instead of the page while it is set. The recognised text is answered
        /// through the stored javascriptCallbackForOCR, not through a parameter.
        /// </summary>
        public void OpenOCRWin()
        {
            SetModal(true);
            Constant.oCRWin = new OCRWin();
            Constant.oCRWin.Owner = this;
            Constant.oCRWin.Show();
            Constant.oCRWin.M_Action_ReturnValue = (TxtContent) =>
              {
                  this.Dispatcher.Invoke(() =>
                  {
                      try
                      {
                          SetModal(false);
                          if (!string.IsNullOrEmpty(TxtContent))
                          {
                              CourseTestrReturnResult courseTestrReturnResult = new CourseTestrReturnResult
                              {
                                  TxtContent = TxtContent
                              };
                              List<CourseTestrReturnResult> returnResults = new List<CourseTestrReturnResult>();
                              returnResults.Add(courseTestrReturnResult);
                              JsCallBack(javascriptCallbackForOCR, returnResults, true);
                          }
                      }
                      catch
                      {

                      }
                  });
              };
        }

        /// <summary>
        /// 拍照ASR文字识别
        /// </summary>
        /// <param name="options"></param>
        /// <param name="javascriptCallback"></param>
        private void GetTxtFromASR(CourseTestOptions options, IJavascriptCallback javascriptCallback)
        {
            // Same login-first flow as OCR, with the callback kept in javascriptCallbackForASR for
            // OpenASRWin.
            javascriptCallbackForASR = javascriptCallback;
            //没有账号登录了， 就先登录
            if (Constant.Login_UserList.Count == 0)
            {
                M_Action_UserLogin(NeedLoginModule.asr);
            }
            else
            {
                OpenASRWin();
            }

        }

        /// <summary>
        /// Unlike OCR, the ASR window is held only in a local variable, so images are not
        /// redirected to it.
        /// </summary>
        public void OpenASRWin()
        {
            SetModal(true);
            ASRWin aSRWin = new ASRWin
            {
                Owner = this
            };
            aSRWin.Show();
            aSRWin.M_Action_ReturnValue = (TxtContent) =>
              {
                  this.Dispatcher.Invoke(() =>
                  {
                      try
                      {
                          SetModal(false);
                          if (!string.IsNullOrEmpty(TxtContent))
                          {
                              CourseTestrReturnResult courseTestrReturnResult = new CourseTestrReturnResult
                              {
                                  TxtContent = TxtContent
                              };
                              List<CourseTestrReturnResult> returnResults = new List<CourseTestrReturnResult>();
                              returnResults.Add(courseTestrReturnResult);
                              JsCallBack(javascriptCallbackForASR, returnResults, true);
                          }
                      }
                      catch
                      {

                      }
                  });
              };
        }
        /// <summary>
        /// 获取录音
        /// </summary>
        /// <param name="options"></param>
        /// <param name="javascriptCallback"></param>
        private void GetAudio(CourseTestOptions options, IJavascriptCallback javascriptCallback)
        {
            // The recorded file path is returned in TxtContent, the same field OCR and ASR use for
            // text.
            SetModal(true);
            AudioRecordWin aSRWin = new AudioRecordWin
            {
                Owner = this
            };
            aSRWin.Show();
            aSRWin.M_Action_ReturnValue = (audioFile) =>
            {
                this.Dispatcher.Invoke(() =>
                {
                    try
                    {
                        SetModal(false);
                        if (!string.IsNullOrEmpty(audioFile))
                        {
                            CourseTestrReturnResult courseTestrReturnResult = new CourseTestrReturnResult
                            {
                                TxtContent = audioFile,
                            };
                            List<CourseTestrReturnResult> returnResults = new List<CourseTestrReturnResult>();
                            returnResults.Add(courseTestrReturnResult);
                            JsCallBack(javascriptCallback, returnResults, true);
                        }
                    }
                    catch
                    {

                    }
                });
            };
        }

        /// <summary>
        /// 获取用户信息
        /// </summary>
        /// <param name="javascriptCallback"></param>
        private void GetUserInfo(IJavascriptCallback javascriptCallback)
        {
            // Answers through NotifySuccess with the stored login JSON parsed into a plain object,
            // rather than the code/msg/result envelope JsCallBack builds.
            LoginInfo loginInfo = AutofacLocator.Current.Resolve<LoginInfo>();
            javascriptCallback.NotifySuccess(loginInfo.LoginJson.JsonDeserializeObject<object>());
        }

        /// <summary>
        /// 确认课程节点选择
        /// </summary>
        private void ConfirmSelect(SelectCourseKnowledge options, IJavascriptCallback javascriptCallback)
        {
            // Replaces the shared node and the title only; the page is not reloaded and the tab
            // stays as it is.
            RalneNixHelper.curKnowledge = options;
            String titleName = options.chapterName;
            WinTitle.Text = titleName;

        }
        private void CannelSelect()
        {

        }

        private void OpenCourseDesign()
        {
            M_Action_OpenCourseDesign?.Invoke(true);
        }

        private void ShowCourseSelect()
        {
            M_Action_OpenCourse?.Invoke(true);
        }





        /// <summary>
        /// Builds the response envelope: on success, code 1 with a fixed message and the results as
        /// an array (so returnResults must be non-null); on failure, code 0 with msg and a null
        /// result. The async lambda runs on the thread pool, so the UI thread does not wait. The
        /// returned task is discarded, so errors surface only through the log inside. The callback
        /// is disposed after use, so each one can be answered once.
        /// </summary>
        private void JsCallBack(IJavascriptCallback javascriptCallback, List<CourseTestrReturnResult> returnResults, bool isSuccess, string msg = "")
        {
            _ = Task.Factory.StartNew(async () =>
             {
                 CourseTestCallbackJson courseTestCallback = new CourseTestCallbackJson();
                 if (isSuccess)
                 {
                     courseTestCallback.code = 1;
                     courseTestCallback.msg = "获取文件成功";
                     courseTestCallback.result = returnResults.ToArray();
                 }
                 else
                 {
                     courseTestCallback.code = 0;
                     courseTestCallback.msg = msg;
                     courseTestCallback.result = null;
                 }
                 try
                 {
                     string jsonModel = SerializeHelper.JsonSerialize<CourseTestCallbackJson>(courseTestCallback);
                     using (javascriptCallback)
                     {
                         await javascriptCallback.ExecuteAsync(jsonModel);
                     }
                 }
                 catch (Exception e)
                 {
                     LogHelper.Info("处理js回调出现错误：" + e.Message);
                 }
             });

        }

        private string GetThumbImg(string sourceImgPath)
        {
            // For example, source C:\img\a.png becomes UploadPEFilesDir\small_a.png, cut to 140 by
            // 80; sources with the same file name in different folders write to the same thumbnail
            // path.
            string thumbPath = Path.Combine(Constant.UploadPEFilesDir, ("small_" + Path.GetFileName(sourceImgPath)));
            ApplicationHelper.MakeThumbnail(sourceImgPath, thumbPath, 140, 80, "Cut");
            return thumbPath;
        }
        #region UI交互
        //右上角按钮
        private void PART_CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Shared state is cleared before Close, so it is reset even if a Closing handler
            // cancels.
            Constant.winCourseTest = null;
            Constant.IsGetCameraImage = false;
            this.Close();
            GC.Collect();
        }
        private void PART_MaxButton_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = this.WindowState == System.Windows.WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
            // Tag flips by its text: "1" becomes 0, and anything else becomes 1; Tag must be
            // non-null for ToString to succeed.
            PART_MaxButton.Tag = PART_MaxButton.Tag.ToString() == "1" ? 0 : 1;
            // ActualHeight may still hold the pre-toggle size until the next layout pass;
            // Window_SizeChanged realigns popLayer once the new size is known.
            popLayer.Height = this.ActualHeight;
            popLayer.Width = this.ActualWidth;
            popLayer.VerticalOffset = -this.ActualHeight;
        }
        private void PART_MinButton_Click(object sender, RoutedEventArgs e)
        {
            // Minimizing marks the window inactive; Window_Activated sets the flag again when the
            // window is restored and focused.
            Constant.IsCourseTestActivate = false;
            this.WindowState = System.Windows.WindowState.Minimized;
        }

        private void Btn_OpenCourse_Click(object sender, RoutedEventArgs e)
        {
            M_Action_OpenCourse?.Invoke(true);
        }

        /// <summary>
        /// 打开课程节点选择窗体
        /// </summary>
        public void OpenCourseSelectDialog()
        {
            try
            {
                // Asks the page to open its course node dialog; script errors are swallowed so a
                // page that is not ready does not crash the window.
                browser.ExecuteScriptAsync("window.tordenexSdk.triggerEvent", "openCourseNodeDialog");
            }
            catch
            {
            }


        }



        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {

            popLayer.Height = this.ActualHeight;
            popLayer.Width = this.ActualWidth;
            popLayer.VerticalOffset = -this.ActualHeight;
        }

        /// <summary>
        /// 设置模态
        /// true为开启模态
        /// false为关闭模态
        /// </summary>
        /// <param name="isSHow"></param>
        private void SetModal(bool isSHow)
        {
            try
            {
                if (isSHow)
                {
                    browser.ExecuteScriptAsync("window.tordenexSdk.triggerEvent", "openModal");
                }
                else
                {
                    browser.ExecuteScriptAsync("window.tordenexSdk.triggerEvent", "closeModal");
                }
            }
            catch
            {
            }


        }

        /// <summary>
        /// 随堂测试
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ceshiTag_Click(object sender, RoutedEventArgs e)
        {
            // Writing the tab back into curKnowledge makes ReOpen and InitBrowser reopen on the
            // same tab. This loads once, unlike LoadUrl's double load.
            if (RalneNixHelper.curKnowledge != null)
            {
                RalneNixHelper.curKnowledge.courseTestTab = CourseTestTab.exam;
            }
           
            ceshiTag.IsSelect = true;
            Panel.SetZIndex(ceshiTag, 0);
            zuoyeTag.IsSelect = false;
            Panel.SetZIndex(zuoyeTag, 9999);
            _webUrl = Constant.H5Url + "/#/quiz";
            if (RalneNixHelper.curKnowledge != null)
            {
                _webUrl += "?id=" + RalneNixHelper.curKnowledge.id + "&version=" + RalneNixHelper.curKnowledge.version + "&chapter=" + RalneNixHelper.curKnowledge.chapter + "&chapterName=" + RalneNixHelper.curKnowledge.chapterName.Replace(">>", ",");
            }
            browser.Load(_webUrl);
        }
        /// <summary>
        /// 课程作业
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void zuoyeTag_Click(object sender, RoutedEventArgs e)
        {
            // Mirror of ceshiTag_Click for the assignment route, with the ZIndex values swapped.
            if (RalneNixHelper.curKnowledge != null)
            {
                RalneNixHelper.curKnowledge.courseTestTab = CourseTestTab.assignment;
            }
          
            ceshiTag.IsSelect = false;
            Panel.SetZIndex(ceshiTag, 9999);
            zuoyeTag.IsSelect = true;
            Panel.SetZIndex(zuoyeTag, 0);
            _webUrl = Constant.H5Url + "/#/assignment";
            if (RalneNixHelper.curKnowledge != null)
            {
                _webUrl += "?id=" + RalneNixHelper.curKnowledge.id + "&version=" + RalneNixHelper.curKnowledge.version + "&chapter=" + RalneNixHelper.curKnowledge.chapter + "&chapterName=" + RalneNixHelper.curKnowledge.chapterName.Replace(">>", ",");
            }
            browser.Load(_webUrl);
        }

        #endregion

        /// <summary>
        /// Runs after the window is gone and clears the active flag, which Window_Activated may
        /// have left set.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            try
            {
                Constant.IsCourseTestActivate = false;
            }
            catch
            {

            }

        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            var key = e.Key;
        }

        /// <summary>
        /// The active flag is kept in step with focus; Window_Deactivated clears it again.
        /// </summary>
        private void Window_Activated(object sender, EventArgs e)
        {
            Constant.IsCourseTestActivate = true;
            Console.WriteLine("测验作业激活");
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            Constant.IsCourseTestActivate = false;
            Console.WriteLine("测验作业失效");
        }

        private void Grid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        /// <summary>
        /// Delegates to the bound object with this browser; _boundObject is set in InitBrowser from
        /// the constructor, so it is non-null once the window exists.
        /// </summary>
        public Task<bool> GetCanUploadImage()
        {
            return _boundObject.GetCanUploadImage(browser);
        }

        /// <summary>
        /// InvokeAsync lets upload code call this from any thread without waiting for the overlay
        /// to change; HideDownloadLoading works the same way.
        /// </summary>
        public void ShowDownloadLoading()
        {
            DownloadLoading.Dispatcher.InvokeAsync(() =>
            {
                DownloadLoading.Visibility = Visibility.Visible;
            });
        }

        public void HideDownloadLoading()
        {
            DownloadLoading.Dispatcher.InvokeAsync(() =>
            {
                DownloadLoading.Visibility = Visibility.Collapsed;
            });
        }

        /// <summary>
        /// Raises the help event on the page; script errors are swallowed as in the other
        /// triggerEvent calls.
        /// </summary>
        private void helpButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                browser.ExecuteScriptAsync("window.tordenexSdk.triggerEvent", "openAssignmentAndQuizHelp");
            }
            catch
            {
            }
        }
    }
}
