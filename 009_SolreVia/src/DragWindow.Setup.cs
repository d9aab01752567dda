/*
 * Manages the floating toolbar window drawn over an ink canvas. It switches the toolbar layout
 * between recording and idle, and places images sent by another application onto the design panel.
 * It also hooks login-exit and PPT controller events, and restores layout and ink state when the
 * window starts. Shared state lives in static Constant fields: the current and common .isf
 * annotation files, the cursor tool status, the PPT fullscreen flag and the thumb position. These
 * methods read and write those fields. Before another .isf file is loaded, the PPT handlers save
 * the strokes on screen to the file currently marked as loaded.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using SolreVia.Common;
using SolreVia.Common.PptControl;
using SolreVia.CustomControls;
using SolreVia.Enum;
using SolreVia.Model;
using SolreVia.Server;
using SolreVia.UserControls;
using SolreVia.ViewModel;
using MediaBrush = System.Windows.Media.Brush;
using Point = System.Windows.Point;
using Autofac;
using Common.Model.Login;
using Common.ServiceLocator;
using MicroLecturerLive.Models;
using NamedPipeWrapper;
using Common.IM.IMApi;

namespace SolreVia
{
    /// <summary>
    /// DragWindow.xaml 的交互逻辑
    /// </summary>
    public partial class DragWindow : Window
    {
        /// <summary>
        /// 开始或结束录制按钮状态
        /// </summary>
        /// <param name="isRecord"></param>
        public void UpdateRecordStatus(bool isRecord)
        {
            // Any exception here is caught and ignored. If one occurs part way, the visibility,
            // size and position changes made before it stay in place and nothing is logged.
            try
            {
                // The recording branch gives each drag panel an extra slot for its stop button.
                // Horizontal panels grow by 52 + 10 = 62 and vertical panels by 52 + 4 = 56.
                if (isRecord == true)
                {
                    // Global flag that tells other code a recording is running.
                    Constant.IsRecord = true;

                    //开始录制按钮状态
                    StopReCordButton1.Visibility = StopReCordButton2.Visibility = StopReCordButton3.Visibility = StopReCordButton4.Visibility = Visibility.Visible;
                    // Swaps the two line elements so the recording line shows and the idle line is
                    // hidden.
                    lineLuzhi.Visibility = Visibility.Visible;
                    lineNoLuzhi.Visibility = Visibility.Collapsed;

                    // A zero Duration makes the animation an instant jump. Because it is set
                    // through BeginAnimation, the animated value takes precedence over the local
                    // Width. Example: a width of 200 becomes 262.
                    DoubleAnimation da = new DoubleAnimation { From = this.GrdDragRight.Width, To = this.GrdDragRight.Width + 52 + 10, Duration = TimeSpan.FromMilliseconds(0) };
                    // A panel whose width is 100 or less is collapsed instead of widened.
                    // InitInterface sets every panel to 0, so a fresh panel stays hidden.
                    if (this.GrdDragRight.Width <= 100) { this.GrdDragRight.Visibility = Visibility.Collapsed; }
                    else this.GrdDragRight.BeginAnimation(WidthProperty, da);

                    //左边
                    DoubleAnimation db = new DoubleAnimation { From = this.GrdDragLeft.Width, To = this.GrdDragLeft.Width + 52 + 10, Duration = TimeSpan.FromMilliseconds(0) };
                    // The left panel's width gets the same 100 test and the same 62 px growth as
                    // the right panel.
                    if (this.GrdDragLeft.Width <= 100) { this.GrdDragLeft.Visibility = Visibility.Collapsed; }
                    else this.GrdDragLeft.BeginAnimation(WidthProperty, db);
                    // The left panel grows leftwards. Its Canvas.Left moves back by the same 62,
                    // so its right edge stays where it was. Example: left 300 and width 200 become
                    // left 238 and width 262. This move runs even when the panel was just
                    // collapsed.
                    DoubleAnimation db1 = new DoubleAnimation { From = Canvas.GetLeft(this.GrdDragLeft), To = Canvas.GetLeft(this.GrdDragLeft) - (52 + 10), Duration = TimeSpan.FromMilliseconds(0) };
                    if (this.GrdDragLeft.Width <= 100) this.GrdDragLeft.Visibility = Visibility.Collapsed;
                    this.GrdDragLeft.BeginAnimation(Canvas.LeftProperty, db1);
                    //底部
                    DoubleAnimation dc = new DoubleAnimation { From = this.GrdDragButton.Height, To = this.GrdDragButton.Height + 52 + 4, Duration = TimeSpan.FromMilliseconds(0) };
                    // The bottom panel's height grows by 56, but the collapse test reads its
                    // Width.
                    if (this.GrdDragButton.Width <= 100) { this.GrdDragButton.Visibility = Visibility.Collapsed; }
                    else this.GrdDragButton.BeginAnimation(HeightProperty, dc);
                    // The top panel's height also grows by 56, with the same Width-based collapse
                    // test.
                    DoubleAnimation dc1 = new DoubleAnimation { From = this.GrdDragTop.Height, To = this.GrdDragTop.Height + 52 + 4, Duration = TimeSpan.FromMilliseconds(0) };
                    if (this.GrdDragTop.Width <= 100) { this.GrdDragTop.Visibility = Visibility.Collapsed; }
                    else this.GrdDragTop.BeginAnimation(HeightProperty, dc1);

                    // Canvas.Top moves up by the same 56, so the top panel's bottom edge stays
                    // anchored. This runs even when the panel was collapsed.
                    DoubleAnimation dc2 = new DoubleAnimation { From = Canvas.GetTop(this.GrdDragTop), To = Canvas.GetTop(this.GrdDragTop) - (52 + 4), Duration = TimeSpan.FromMilliseconds(0) };
                    if (this.GrdDragTop.Width <= 100) { this.GrdDragTop.Visibility = Visibility.Collapsed; }
                    this.GrdDragTop.BeginAnimation(Canvas.TopProperty, dc2);

                    // The three record-mode buttons and the two edit buttons are disabled while
                    // recording is on.
                    ScreenRecordButton.IsEnable = CameraRecordButton.IsEnable =
                        MixRecordButton.IsEnable = VideoEditButton.IsEnable = CourseEditButton.IsEnable = false;
                }
                else
                {
                    // The idle branch reverses the recording branch. Each size shrinks and each
                    // position moves back by the same 62 or 56. Sizes only return to their
                    // starting values if start and stop calls are paired.
                    Constant.IsRecord = false;
                    //结束录制按钮状态
                    StopReCordButton1.Visibility = StopReCordButton2.Visibility = StopReCordButton3.Visibility = StopReCordButton4.Visibility = Visibility.Collapsed;
                    lineLuzhi.Visibility = Visibility.Collapsed;
                    lineNoLuzhi.Visibility = Visibility.Visible;
                    //右边
                    DoubleAnimation da = new DoubleAnimation { From = this.GrdDragRight.Width, To = this.GrdDragRight.Width - 52 - 10, Duration = TimeSpan.FromMilliseconds(0) };
                    // There is no width test here. Every panel is shrunk and moved back
                    // unconditionally, including panels the recording branch collapsed and never
                    // widened.
                    this.GrdDragRight.BeginAnimation(WidthProperty, da);
                    //左边
                    DoubleAnimation db = new DoubleAnimation { From = this.GrdDragLeft.Width, To = this.GrdDragLeft.Width - 52 - 10, Duration = TimeSpan.FromMilliseconds(0) };
                    this.GrdDragLeft.BeginAnimation(WidthProperty, db);
                    DoubleAnimation db1 = new DoubleAnimation { From = Canvas.GetLeft(this.GrdDragLeft), To = Canvas.GetLeft(this.GrdDragLeft) + 52 + 10, Duration = TimeSpan.FromMilliseconds(0) };
                    this.GrdDragLeft.BeginAnimation(Canvas.LeftProperty, db1);
                    //底部
                    DoubleAnimation dc = new DoubleAnimation { From = this.GrdDragButton.Height, To = this.GrdDragButton.Height - 52 - 4, Duration = TimeSpan.FromMilliseconds(0) };
                    this.GrdDragButton.BeginAnimation(HeightProperty, dc);
                    DoubleAnimation dc1 = new DoubleAnimation { From = this.GrdDragTop.Height, To = this.GrdDragTop.Height - 52 - 4, Duration = TimeSpan.FromMilliseconds(0) };
                    this.GrdDragTop.BeginAnimation(HeightProperty, dc1);
                    DoubleAnimation dc2 = new DoubleAnimation { From = Canvas.GetTop(this.GrdDragTop), To = Canvas.GetTop(this.GrdDragTop) + 52 + 4, Duration = TimeSpan.FromMilliseconds(0) };
                    this.GrdDragTop.BeginAnimation(Canvas.TopProperty, dc2);

                    // Clears the selection on the three record-mode buttons, then re-enables all
                    // five buttons.
                    ScreenRecordButton.IsSelect =
                        CameraRecordButton.IsSelect = MixRecordButton.IsSelect = false;
                    ScreenRecordButton.IsEnable =
                        CameraRecordButton.IsEnable =
                        MixRecordButton.IsEnable = VideoEditButton.IsEnable = CourseEditButton.IsEnable = true;
                }
            }
            catch { }
        }

        /// <summary>
        /// 处理Activex传过来的图片路径，将图片按缩放大小加入电子白板
        /// </summary>
        /// <param name="imgPath"></param>
        private void SetImageFromThirdApp(string imgPath)
        {
            // In camera-image mode, when the course test window exists, the path is handed to that
            // window. The method then returns without touching the whiteboard.
            if (Constant.IsGetCameraImage && Constant.winCourseTest != null)
            {
                Constant.winCourseTest.CameraImagePath = imgPath;
                return;
            }

            //获取图片真实宽度
            int realWidth = 0;
            //获取图片真实高度
            int realHeight = 0;

            // Position of the image's top-left corner on the panel, computed below.
            double left = 0;
            double top = 0;
            // A null or empty path does nothing at all.
            if (!String.IsNullOrEmpty(imgPath))
            {
                try
                {
                    // The image is opened only to read its pixel size. It is disposed at once,
                    // which releases the file before the panel loads the same path.
                    System.Drawing.Image image = System.Drawing.Image.FromFile(imgPath);
                    realWidth = image.Width;
                    realHeight = image.Height;
                    image.Dispose();

                    // Adjusts the two sizes by reference against Constant.imgMaxWidth and
                    // Constant.imgMaxHeight. The centring below uses the adjusted values.
                    global::Common.CommonLibrary.ImageConverter.CalcThumbnailSize(ref realWidth, ref realHeight, Constant.imgMaxWidth, Constant.imgMaxHeight);

                    // Centres the image on the full screen. Example: an 800x600 result on
                    // 1920x1080 gives left 560 and top 240. The 2d divisor keeps half pixels.
                    left = ((Constant.realFullScreenWidth - realWidth) / 2d);
                    top = ((Constant.realFullScreenHeight - realHeight) / 2d);
                }
                catch (Exception ex)
                {
                    // Any read or sizing failure is logged, and the image is not added.
                    LogHelper.Error("加载图片失败", ex);
                    return;
                }
                //将图片加载进canvasimge
                this.DesignPanel.CreateImge(imgPath, realWidth, realHeight, left, top);
                // After inserting the image, the tool switches to the mouse. Pencil and eraser are
                // deselected, mouse is selected, and curStatus becomes Cursor.
                this.DesignPanel.SetCursor();
                PencilButton.IsSelect = false;
                MouseButton.IsSelect = true;
                EraserButton.IsSelect = false;
                Constant.curStatus = CursorStatus.Cursor;
            }
        }

        /// <summary>
        /// IM注册退出登录
        /// </summary>
        private void RegisterExitLogin()
        {
            // Resolves the shared LoginInfo from the Autofac container. Assigning ExitLogined with
            // = replaces any handler set before, rather than adding to it.
            var loginInfo = AutofacLocator.Current.Resolve<LoginInfo>();

            loginInfo.ExitLogined = (isExitHint) =>
            {
                // Dispatcher.Invoke runs UserLogout synchronously on this window's UI thread,
                // whichever thread raises the callback.
                this.Dispatcher.Invoke(() =>
                {
                    UserLogout(isExitHint);
                });
            };
        }

        /// <summary>
        /// 与PPT控制器相关
        /// </summary>
        private void RegisterPptControl()
        {
            // Gives the helper a reference to this window, then subscribes to its two events.
            var pptControlHelper = AutofacLocator.Current.Resolve<PptControlHelper>();
            pptControlHelper.RegisterDragWindow(this);
            pptControlHelper.ReceivePptControlMsg += HelperOnReceivePptControlMsg;
            pptControlHelper.ReceivePluginMsg += HelperOnReceivePluginMsg;
            //解绑
            this.Closed += (sender, args) =>
            {
                // The Closed handler removes both subscriptions, so the helper no longer calls
                // these handlers on a closed window.
                pptControlHelper.ReceivePptControlMsg -= HelperOnReceivePptControlMsg;
                pptControlHelper.ReceivePluginMsg -= HelperOnReceivePluginMsg;
            };
        }

        /// <summary>
        /// 处理PPT插件发过来的消息
        /// </summary>
        /// <param name="helper"></param>
        private async void HelperOnReceivePluginMsg(PptControlHelper helper)
        {
            // Handles a page change reported by the PPT plugin. It saves the ink on screen, builds
            // the .isf paths from the presentation path and page number, and then creates or loads
            // those files.
            try
            {
                // A plugin message is taken to mean a slideshow is showing. The fullscreen flag
                // and the PPT tool button are set first.
                Constant.pptIsFullScreen = true;
                BtnPPTTool.Visibility = Visibility.Visible;
                //保存当前文件
                SaveIsfFile(Constant.currentLoadIsfFile);
                // Extended-screen ink exists only when Constant.exInk is set. Every
                // extended-screen step in these handlers is guarded by this test.
                if (Constant.exInk != null)
                {
                    //保存当前文件
                    SaveExtendIsfFile(Constant.extendCurrentLoadIsfFile);
                }
                //兼容问题：WPS会因为“确定”弹框晚几秒才显示，ppt不会有这个问题
                await Task.Delay(100);
                //获取页码UI
                var textBlockPageIndex = BtnPPTTool.Template.FindName("LabPageIndex", BtnPPTTool) as TextBlock;
                //翻页获取isf路径
                var fileNameNoExtension = helper.PptFilePath.Replace("/", "\\");
                // Each page has its own pair of files in the folder GetPPTIsfFilesFolder returns
                // for the presentation. Example: page 3 gives "3.isf" and "3_extend.isf".
                var pageIndexNow = helper.CurrentPage;
                var isfPath = Path.Combine(GetPPTIsfFilesFolder(fileNameNoExtension), pageIndexNow + ".isf");
                var isfExtendPath = Path.Combine(GetPPTIsfFilesFolder(fileNameNoExtension), pageIndexNow + "_extend.isf");
                var totalPageNow = helper.TotalPage;
                // Page 0 is displayed as 1, but the paths above were already built from 0, so its
                // strokes go to "0.isf".
                if (pageIndexNow == 0)
                {
                    pageIndexNow = 1;
                }
                // The label and pptNumStr hold the same "page/total" text. InitInterface later
                // restores the label from pptNumStr.
                textBlockPageIndex.Text = $"{pageIndexNow.ToString()}/{totalPageNow.ToString()}";
                Constant.pptNumStr = $"{pageIndexNow.ToString()}/{totalPageNow.ToString()}";

                System.Console.WriteLine("主屏翻页");
                // The canvas is only switched when the page's file differs from the loaded one.
                // Staying on the same page reloads nothing.
                if (isfPath != Constant.currentLoadIsfFile)
                {
                    // Leaving the common (non-slideshow) file clears the canvas first, so common
                    // strokes are not carried onto the page.
                    if (Constant.currentLoadIsfFile == Constant.commonIsfFile)
                    {
                        this.ink.Strokes.Clear();
                    }
                    // A page seen for the first time gets an empty file written first, so
                    // OpenIsfFile always has a file to load.
                    if (!System.IO.File.Exists(isfPath))
                    {
                        //初始化当前批注
                        this.ink.Strokes.Clear();
                        SaveIsfFile(isfPath);

                    }
                    //加载相应的ppt批注
                    OpenIsfFile(isfPath);
                }
                // This file now counts as the loaded file. The next save call writes to this page.
                Constant.currentLoadIsfFile = isfPath;


                System.Console.WriteLine("扩展屏翻页");
                // The extended screen repeats the same steps with its own ink, page file and
                // common file.
                if (Constant.exInk != null)
                {
                    if (isfExtendPath != Constant.extendCurrentLoadIsfFile)
                    {
                        if (Constant.extendCurrentLoadIsfFile == Constant.extendCommonIsfFile)
                        {
                            Constant.exInk.Strokes.Clear();
                        }
                        if (!System.IO.File.Exists(isfExtendPath))
                        {
                            //初始化当前批注
                            Constant.exInk.Strokes.Clear();
                            SaveExtendIsfFile(isfExtendPath);

                        }
                        //加载相应的ppt批注
                        OpenExtendIsfFile(isfExtendPath);
                    }
                    Constant.extendCurrentLoadIsfFile = isfExtendPath;
                }

            }
            catch (Exception ex)
            {
                LogHelper.Error("处理ppt插件消息失败", ex);
            }
        }

        /// <summary>
        /// 处理PPT控制器发过来的消息
        /// </summary>
        /// <param name="helper"></param>
        /// <param name="msg"></param>
        private async void HelperOnReceivePptControlMsg(PptControlHelper helper, string msg)
        {
            // Dispatches on the controller's message string. The early returns inside cases only
            // skip the current message.
            try
            {
                // Looked up before the switch because cases "0" and "2" rewrite the page label.
                var textBlockPageIndex = BtnPPTTool.Template.FindName("LabPageIndex", BtnPPTTool) as TextBlock;
                switch (msg)
                {
                    // Left button down switches to the eraser temporarily. This happens only when
                    // the design panel is closed and the ink canvas is in Ink mode.
                    case "btn1Downd":
                        {
                            //响应鼠标左键按下消息
                            //橡皮擦处理
                            if (Constant.IsDesignPanelOpen) return;
                            if (this.ink.EditingMode != InkCanvasEditingMode.Ink) return;
                            SetEraserStatus(50, 65, null);
                            break;
                        }
                    case "btn1Up":
                        {
                            //响应鼠标左键弹起消息
                            if (Constant.IsDesignPanelOpen) return;
                            if (this.ink.EditingMode != InkCanvasEditingMode.Ink) return;
                            //取消橡皮擦处理
                            var tmpCurStatus = Constant.preStatus;
                            switch (tmpCurStatus)
                            {
                                case CursorStatus.Pen:
                                    {
                                        SetPencil();
                                        break;
                                    }
                                case CursorStatus.Cursor:
                                    {
                                        SetCursorStatus();
                                        break;
                                    }
                            }

                            break;
                        }
                    // Right button down toggles the tool. Pen goes to cursor, while cursor and
                    // eraser go to pencil. ClearScreen ignores the press.
                    case "btn2Downd":
                        {
                            //响应鼠标右键按下消息
                            if (Constant.IsDesignPanelOpen) return;
                            if (this.ink.EditingMode != InkCanvasEditingMode.Ink) return;
                            var tmpCurStatus = Constant.curStatus;
                            if (tmpCurStatus == CursorStatus.ClearScreen) return;
                            switch (tmpCurStatus)
                            {
                                case CursorStatus.Pen:
                                    {
                                        SetCursorStatus();
                                        break;
                                    }
                                case CursorStatus.Cursor:
                                    {
                                        SetPencil();
                                        break;
                                    }
                                case CursorStatus.Eraser:
                                    {
                                        SetPencil();
                                        break;
                                    }
                            }
                            break;
                        }
                    // Forwards the controller's save confirmation to the design panel.
                    case "saveok":
                        {
                            //保存图片成功处理
                            DesignPanel.SaveOK();
                            break;
                        }
                    // Slideshow has ended but the presentation is still open. The page's ink is
                    // saved and the common annotation file is reloaded.
                    case "0":
                        {
                            Constant.pptIsFullScreen = false;
                            BtnPPTTool.Visibility = Visibility.Collapsed;
                            textBlockPageIndex.Text = "页码";
                            LogHelper.Info("非幻灯片播放模式状态,ppt没有关闭");
                            //加载常规的批注
                            if (Constant.currentLoadIsfFile != Constant.commonIsfFile)
                            {
                                //保存当前文件
                                SaveIsfFile(Constant.currentLoadIsfFile);
                                // Awaiting the delay frees the UI thread for 200 ms between save
                                // and open. Other messages can run in that gap.
                                await Task.Delay(200);
                                this.OpenIsfFile(Constant.commonIsfFile);
                                Constant.currentLoadIsfFile = Constant.commonIsfFile;
                            }
                            if (Constant.exInk != null && Constant.extendCurrentLoadIsfFile != Constant.extendCommonIsfFile)
                            {
                                //保存当前文件
                                SaveExtendIsfFile(Constant.extendCurrentLoadIsfFile);
                                await Task.Delay(200);
                                this.OpenExtendIsfFile(Constant.extendCommonIsfFile);
                                Constant.extendCurrentLoadIsfFile = Constant.extendCommonIsfFile;
                            }
                            break;
                        }
                    // Same as "0", but pptFileIds is also cleared and the label text differs.
                    case "2": //主动关闭播放宿主
                        {
                            Constant.pptIsFullScreen = false;
                            BtnPPTTool.Visibility = Visibility.Collapsed;
                            textBlockPageIndex.Text = "ppt页码";
                            LogHelper.Info("非幻灯片播放模式状态,ppt已经关闭");
                            Constant.pptFileIds.Clear();
                            //加载常规的批注
                            if (Constant.currentLoadIsfFile != Constant.commonIsfFile)
                            {
                                //保存当前文件
                                SaveIsfFile(Constant.currentLoadIsfFile);
                                await Task.Delay(200);
                                this.OpenIsfFile(Constant.commonIsfFile);
                                Constant.currentLoadIsfFile = Constant.commonIsfFile;
                            }

                            if (Constant.exInk != null && Constant.extendCurrentLoadIsfFile != Constant.extendCommonIsfFile)
                            {
                                //保存当前文件
                                SaveExtendIsfFile(Constant.extendCurrentLoadIsfFile);
                                await Task.Delay(200);
                                this.OpenExtendIsfFile(Constant.extendCommonIsfFile);
                                Constant.extendCurrentLoadIsfFile = Constant.extendCommonIsfFile;
                            }
                            break;
                        }
                    // Right button up is ignored.
                    case "btn2Up":
                        {

                            break;
                        }
                    default:
                        {
                            // pgup, pgdn and repeat fall through here with no action.
                            if (msg == "pgup" || msg == "pgdn" || msg == "repeat")
                            {

                            }
                            else
                            {
                                LogHelper.Info("幻灯片播放模式状态");
                                //设置显示状态
                                Constant.pptIsFullScreen = true;
                                BtnPPTTool.Visibility = Visibility.Visible;
                                // Any other message means a slideshow is playing. In the "a|b"
                                // form, the second part is stored in isPlayInMainScren. Messages
                                // that do not split into exactly two parts only set the fullscreen
                                // state.
                                var sArr = msg.Split('|');
                                if (sArr.Length == 2)
                                {
                                    isPlayInMainScren = sArr[1];
                                    System.Console.WriteLine("幻灯片窗口是否在主屏：" + isPlayInMainScren);
                                }

                            }

                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged at Info level with only the exception message.
                LogHelper.Info("处理PPT控制器发过来的消息时失败,原因:" + ex.Message);
            }
        }

        /// <summary>
        /// init界面内容
        /// </summary>
        private void InitInterface()
        {
            #region 设置按钮显示状态

            // -100 marks a thumb coordinate as unset. The left coordinate then defaults to 44.
            if (Constant.DragThumbLeft == -100)
            {
                Constant.DragThumbLeft = 44;
            }

            //任务栏的高度
            var taskbarHeight = SystemParameters.PrimaryScreenHeight - SystemParameters.WorkArea.Height;
            // Uses the window's own height rather than the screen height, so the default position
            // follows the screen the window is on.
            var winClientHeight = this.ActualHeight;
            //切换副屏主屏后位置显示错误，应以本窗体的实际高度为基准，而不能使用系统绝对尺寸。
            if (Constant.DragThumbTop == -100)
            {
                // The default top puts the thumb at the bottom, just above the taskbar. Example:
                // window 1080, thumb 50 and taskbar 40 give 990.
                Constant.DragThumbTop = winClientHeight - this.DragThumb.ActualHeight - taskbarHeight - 0;
            }
            Canvas.SetLeft(this.DragThumb, Constant.DragThumbLeft);
            Canvas.SetTop(this.DragThumb, Constant.DragThumbTop);
            // Settings button sits 45 px right of and below the thumb. The shortcut tip sits 8 px
            // above the thumb. The PPT tool button goes to the bottom-right corner, 20 px from the
            // right edge.
            Canvas.SetLeft(this.sysSetButton, Constant.DragThumbLeft + 45);
            Canvas.SetTop(this.sysSetButton, Constant.DragThumbTop + 45);
            LogHelper.Info($"浮动按钮位置：{Constant.DragThumbTop.ToString()},{Constant.DragThumbLeft.ToString()}");
            Canvas.SetLeft(this.TsShortcut, Constant.DragThumbLeft);
            Canvas.SetTop(this.TsShortcut, Constant.DragThumbTop - this.TsShortcut.ActualHeight - 8);
            Canvas.SetLeft(this.BtnPPTTool, SystemParameters.PrimaryScreenWidth - this.BtnPPTTool.ActualWidth - 20);
            Canvas.SetTop(this.BtnPPTTool, this.ActualHeight - this.BtnPPTTool.ActualHeight);

            // The toolbar grid starts folded to the thumb's 52x50 footprint, at the thumb's
            // position.
            Canvas.SetLeft(this.ToobarGrd, Constant.DragThumbLeft);
            Canvas.SetTop(this.ToobarGrd, Constant.DragThumbTop);
            this.ToobarGrd.Width = 52;
            this.ToobarGrd.Height = 50;
            DragThumb.IsSelect = false;
            DragThumb.Tag = 2;

            //判断如果是幻灯片状态，则显示出ppt工具按钮
            if (Constant.pptIsFullScreen == true)
            {
                // During a slideshow, the PPT button and its page text are restored from the saved
                // flag and pptNumStr.
                BtnPPTTool.Visibility = Visibility.Visible;
                var textBlockPageIndex = BtnPPTTool.Template.FindName("LabPageIndex", BtnPPTTool) as TextBlock;
                textBlockPageIndex.Text = Constant.pptNumStr;
            }
            // All four drag panels are reset to zero size and hidden. UpdateRecordStatus's 100 px
            // threshold keeps them collapsed until they are opened again.
            GrdDragButton.Height = 0;
            GrdDragTop.Height = 0;
            GrdDragRight.Width = 0;
            GrdDragLeft.Width = 0;

            GrdDragLeft.Visibility = System.Windows.Visibility.Collapsed;
            GrdDragButton.Visibility = System.Windows.Visibility.Collapsed;
            GrdDragTop.Visibility = System.Windows.Visibility.Collapsed;
            GrdDragRight.Visibility = System.Windows.Visibility.Collapsed;

            // Picks the direction in which the menu opens. If the thumb lies past the left or
            // right screen edge, the menu opens vertically, depending on which half of the canvas
            // height the thumb is in. Otherwise it opens horizontally toward the wider side.
            // Example: screen 1920 and thumb left 44 give leftToRight, with the right panel at
            // left 96.
            if (Constant.DragThumbLeft < 0 || SystemParameters.PrimaryScreenWidth - DragThumb.ActualWidth - Constant.DragThumbLeft < 0)
            {
                if (Constant.DragThumbTop < this.DragCanvas.ActualHeight / 2)
                {
                    Constant.moveDirection = MoveDirection.topToBotton;
                    //向下拉
                    Canvas.SetLeft(GrdDragButton, Constant.DragThumbLeft);
                    // The bottom panel starts 62 px below the thumb's top.
                    Canvas.SetTop(GrdDragButton, Constant.DragThumbTop + 62);

                }
                else
                {
                    Constant.moveDirection = MoveDirection.bottonToTop;

                    //向上拉
                    Canvas.SetLeft(GrdDragTop, Constant.DragThumbLeft);
                    // The top panel starts 2 px below the thumb's top. Its own height changes move
                    // it upward later.
                    Canvas.SetTop(GrdDragTop, Constant.DragThumbTop + 2);

                }
            }
            else if (Constant.DragThumbLeft < SystemParameters.PrimaryScreenWidth / 2)
            {
                Constant.moveDirection = MoveDirection.leftToRight;
                //像右拉
                Canvas.SetLeft(GrdDragRight, Constant.DragThumbLeft + 52);
                Canvas.SetTop(GrdDragRight, Constant.DragThumbTop);

            }
            else
            {
                Constant.moveDirection = MoveDirection.rightToLeft;
                //像左拉
                Canvas.SetLeft(GrdDragLeft, Constant.DragThumbLeft);
                Canvas.SetTop(GrdDragLeft, Constant.DragThumbTop);

            }
            #endregion



            #region 恢复笔和颜色设置

            // Restores the saved pen colour and line-width selection.
            SetPencilColorAndLineSelect();

            #endregion

            #region 设置当前按钮状态
            // Re-applies the saved tool. Any status other than these three gets no call.
            switch (Constant.curStatus)
            {
                case CursorStatus.Cursor:
                    SetCursorStatus();
                    break;
                case CursorStatus.Pen:
                    SetPencil();
                    break;
                case CursorStatus.Eraser:
                    SetEraserStatus(50, 65, null);
                    break;
            }
            #endregion
            // On the first run only, the common file is created and made current. Later runs
            // reopen whichever file was current, which can be a slideshow page file.
            if (string.IsNullOrEmpty(Constant.commonIsfFile))
            {
                //创建常规PPT批注ISF文件
                CreateCommonPPTIsfFile();
                //标记
                Constant.currentLoadIsfFile = Constant.commonIsfFile;
            }

            // Loads the strokes of the current file onto the canvas.
            OpenIsfFile(Constant.currentLoadIsfFile);

            #region 初始登录
            // The flag makes the delayed web login run only once per window instance.
            // DelayDealServer's callback marshals WebLogin onto the UI thread.
            if (!_isInitLogin)
            {
                _isInitLogin = true;
                delayDealServer.DelayDeal(10);
                delayDealServer.M_Action_Progress = (isok) =>
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        WebLogin(null);
                    });
                };
            }
            #endregion

            #region 热键提示
            // The shortcut tip is shown only when isShowHotKeyTip is set. A separate
            // DelayDealServer hides it after DelayDeal(6000), whether it was shown or not.
            if (isShowHotKeyTip)
            {
                this.TsShortcut.Visibility = Visibility.Visible;
            }
            DelayDealServer delayDealServer1 = new DelayDealServer();

            delayDealServer1.DelayDeal(6000);
            delayDealServer1.M_Action_Progress = (isok) =>
            {
                this.Dispatcher.Invoke(() =>
                {
                    this.TsShortcut.Visibility = Visibility.Collapsed;
                });
            };
            #endregion



            //创建扩展常规PPT批注ISF文件
            if (string.IsNullOrEmpty(Constant.extendCommonIsfFile))
            {
                // The extended-screen common file is created once, in the same way as the main
                // one, and marked current.
                CreateExtendCommonPPTIsfFile();
                Constant.extendCurrentLoadIsfFile = Constant.extendCommonIsfFile;
            }
        }

        /// <summary>
        /// 设计区域
        /// </summary>
        private void InitDesignPanel()
        {
            #region 初始化设计区域
            //设置路径存储图片
            if (!System.IO.Directory.Exists(Constant.designInkPath))
            {
                //ElleTia/MicroLecturer/WhitePanelInk/2016-10-28/133535
                string designInkPathTemp = "{0}\\ElleTia\\MicroLecturer\\WhitePanelInk\\{1}";

                // The folder is built from AppData and a yyyy-MM-dd date folder. It is built only
                // when the stored path does not exist, so an existing folder is reused.
                Constant.designInkPath = string.Format(designInkPathTemp,
                                    System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData),
                                    DateTime.Now.Date.ToString("yyyy-MM-dd").ToString());
                // Adds a time-of-day folder using the TimeSpan "hhmmss" format. Example: 14:05:09
                // gives "140509".
                Constant.designInkPath = System.IO.Path.Combine(Constant.designInkPath, DateTime.Now.TimeOfDay.ToString("hhmmss"));
                // CreateDirectory also creates any missing parent folders.
                System.IO.Directory.CreateDirectory(Constant.designInkPath);
            }
            // Points the panel at the folder and gives it the view model's question panel model
            // and a back reference to this window.
            this.DesignPanel.SetPath(Constant.designInkPath);
            this.DesignPanel._panelModel = _viewModel.ClassRoomQuestionPanelModel;
            this.DesignPanel.DragWindow = this;
            double windowWidth = SystemParameters.PrimaryScreenWidth;
            double windowHeight = SystemParameters.PrimaryScreenHeight;

            // The registration control covers the primary screen. Its inner grid is centred using
            // the grid's current ActualWidth and ActualHeight.
            this.ucUserRegOrg.Width = windowWidth;
            this.ucUserRegOrg.Height = windowHeight;
            ucUserRegOrg.SetGridPosition((windowWidth - ucUserRegOrg.grd.ActualWidth) / 2, (windowHeight - ucUserRegOrg.grd.ActualHeight) / 2);

            DesignPanel.Width = windowWidth;
            DesignPanel.Height = windowHeight;


            // The panel's inner grid matches the primary screen size, scaled by 1.
            DesignPanel.grd.Width = windowWidth * 1;
            DesignPanel.grd.Height = windowHeight * 1;

            // Offsets the panel's grid to position 10, 10.
            DesignPanel.SetGridPosition(10, 10);
            // Zero page values are treated as unset and raised to 1, so the total and the loaded
            // page index start at 1.
            if (Constant.DesigenPanelPageNum == 0)
            {
                Constant.DesigenPanelPageNum = 1;
            }
            if (Constant.DesigenPanelTotlePage == 0)
            {
                Constant.DesigenPanelTotlePage = 1;
            }
            // Sets the total page count, then loads the saved page index and that page's data with
            // false.
            DesignPanel.totalPage = Constant.DesigenPanelTotlePage;
            DesignPanel.LoadPageIndex(Constant.DesigenPanelPageNum);
            DesignPanel.LoadPageData(false);
            // If the design panel was open before, it is shown again.
            if (Constant.IsDesignPanelOpen)
            {
                ShowDesignPanel();
            }
            #endregion
        }
    }
}
