/*
 * Part of the main handwriting window, covering four jobs. It connects the design panel's callback
 * delegates to window actions. It saves and loads ink strokes as ISF files in a fixed subfolder of
 * the roaming application-data directory. It handles keyboard, wheel, mouse and stylus input on
 * the floating toolbar, and it shuts the program down. Callbacks from the design panel run their
 * control work through the window's Dispatcher. Shared state lives in static Constant fields:
 * current and previous cursor status, thumb position, opening direction, record flag and file
 * paths. These methods both read and write those fields, so the toolbar layout and the selected
 * tool buttons follow whatever was stored there last.
 */
using Autofac;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using RalneNix;
using SolreVia.Common;
using SolreVia.CustomControls;
using SolreVia.Enum;
using Point = System.Windows.Point;
using SystemParameters = System.Windows.SystemParameters;

namespace SolreVia
{
    /// <summary>
    /// 应用主界面（手写板窗口）
    /// </summary>
    public partial class DragWindow
    {
        #region 处理设计面板的回调

        /// <summary>
        /// 注册教学设计面板的回调函数
        /// </summary>
        private void InitDesignPanelActionProgress()
        {

            // Pressing the stylus barrel button switches to the eraser. The work goes through
            // Dispatcher.Invoke because WPF controls may only be touched on the thread that owns
            // them. The numbers 50 and 65 are passed to SetEraserStatus unchanged.
            DesignPanel.M_Action_StylusButtonDown = (isOpen) =>//手写板底部按钮按下时的回调
              {
                  Dispatcher.Invoke(() =>
                  {
                      SetEraserStatus(50, 65, null);
                  });
              };

            // On release with isOpen true, the tool that was active before the press is restored
            // from Constant.preStatus. If isOpen is false, or the stored status is neither Pen nor
            // Cursor, the eraser stays active.
            DesignPanel.M_Action_StylusButtonUp = (isOpen) =>//手写板底部按钮弹起时的回调
              {
                  Dispatcher.Invoke(() =>
                  {
                      if (isOpen)
                      {
                          switch (Constant.preStatus)
                          {
                              case CursorStatus.Pen:
                                  SetPencil();
                                  break;
                              case CursorStatus.Cursor:
                                  SetCursorStatus();
                                  break;
                          }
                      }
                  });
              };

            // Only the closing notification (isOpen false) does anything. An open notification is
            // ignored here, and HideDesignPanel runs on the dispatcher.
            DesignPanel.M_Action_Progress = (isOpen) =>//关闭设计面板的回调
              {
                  if (!isOpen)
                  {
                      Dispatcher.Invoke(new Action(HideDesignPanel));
                  }
              };
            // Forwards the panel's topmost request to SetWindowsLayer on the UI thread.
            DesignPanel.M_Action_SetWindowsLayer = (isTop) =>//设置窗体是否是置顶模式回调
              {
                  Dispatcher.Invoke(() =>
                  {
                      SetWindowsLayer(isTop);
                  });
              };

            // While a screenshot is taken, the whole DragCanvas that holds the toolbar is
            // collapsed and then made visible again. Any other message value is ignored.
            DesignPanel.M_Action_CropImage = (msg) =>//截图时隐藏或显示工具条的回调
              {
                  Dispatcher.Invoke(() =>
                  {
                      switch (msg)
                      {
                          case ActionMessage.HidenToolbar:
                              DragCanvas.Visibility = Visibility.Collapsed;
                              break;
                          case ActionMessage.ShowToolbar:
                              DragCanvas.Visibility = Visibility.Visible;
                              break;
                      }
                  });
              };
            // With isOk true, the main eraser button is marked selected and the main pencil and
            // mouse buttons unselected. The ink editing mode is not changed, and the numbered
            // button copies are left alone. With isOk false, the tool in Constant.curStatus is
            // reapplied; the button-up callback uses preStatus instead.
            DesignPanel.M_Action_Eraser = (isOk) =>//设置橡皮状态的回调
              {
                  Dispatcher.Invoke(() =>
                  {
                      if (isOk)
                      {
                          EraserButton.IsSelect = true;
                          PencilButton.IsSelect = false;
                          MouseButton.IsSelect = false;
                      }
                      else
                      {
                          switch (Constant.curStatus)
                          {
                              case CursorStatus.Pen:
                                  SetPencil();
                                  break;
                              case CursorStatus.Cursor:
                                  SetCursorStatus();
                                  break;
                          }
                      }
                  });
              };
            // The isOk argument is ignored. The pen-style and course popups are hidden in every
            // case.
            DesignPanel.M_Action_ClosePanel = (isOk) =>//关闭toolbar panel的回调
              {
                  Dispatcher.Invoke(() =>
                  {
                      CloseCustomPanel();
                      CloseCoursePanel();
                  });
              };
            // Constant.isStartSetScreenEx is raised before the display mode is switched, so the
            // flag is already set when the resulting screen change is seen. This runs without the
            // dispatcher because it touches no control.
            DesignPanel.M_Action_SetExtendScreen = (isOk) =>//只有一个屏幕（复制模式）时切换为扩展模式；切换引起的屏幕变化不重建主窗口
              {
                  Constant.isStartSetScreenEx = true;
                  SolreVia.Common.DoubleScreen.ScreenModelHelper.SetDisplayExtentModel();
              };
            // The button name is stored in Constant.ClickBtnName before branching, even for the
            // plain-login branch. "OpenCourseButton" leads to course selection and
            // "OpenCourseTestButton" to the course-test login. Any other value, null included
            // (null compares unequal to both strings), leads to WebLogin.
            DesignPanel.M_Action_OpenUserLogin = (isOk, clickBtn) =>//打开登录的回调
              {
                  Dispatcher.Invoke(() =>
                  {
                      Constant.ClickBtnName = clickBtn;
                      if (clickBtn == "OpenCourseButton")
                      {
                          SelectCourseForWiteBoard();
                      }
                      else if (clickBtn == "OpenCourseTestButton")
                      {
                          LoginAndOpenCourseTestWin();
                      }
                      else
                      {
                          WebLogin(null);
                      }
                  });
              };
        }

        #endregion

        #region 手写板内容保存与加载

        /// <summary>
        /// Writes the main canvas strokes over the path held in Constant.currentLoadIsfFile. The
        /// file is recreated on every call.
        /// </summary>
        public void SaveCurrentIInk()
        {
            SaveIsfFile(Constant.currentLoadIsfFile);
        }

        /// <summary>
        /// Returns the ink folder for one presentation and creates any folders that are missing.
        /// Each new pptFile key is given a fresh GUID folder name in Constant.pptFileIds, and later
        /// calls with the same key reuse that name. So, while the dictionary lives, a given key
        /// keeps pointing to the same folder. A GUID is generated on every call, but it is only
        /// kept when the key is new.
        /// </summary>
        private string GetPPTIsfFilesFolder(string pptFile)
        {
            var yana = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            var yanafileFolder = string.Format(@"{0}\YNSoft\MicroLecturer\SolreVia\PPTInkDir", yana);
            if (!Directory.Exists(yanafileFolder)) Directory.CreateDirectory(yanafileFolder);

            var url = Guid.NewGuid().ToString();

            if (Constant.pptFileIds.ContainsKey(pptFile))
            {
                url = Constant.pptFileIds[pptFile];
            }
            else
            {
                Constant.pptFileIds.Add(pptFile, url);
            }

            var FilePath = Path.Combine(yanafileFolder, url);
            if (!Directory.Exists(FilePath)) Directory.CreateDirectory(FilePath);

            return FilePath;
        }

        /// <summary>
        /// Points Constant.commonIsfFile at Common.isf in the application-data folder, then writes
        /// the current main canvas strokes to it at once. Any earlier content of that file is
        /// replaced.
        /// </summary>
        private void CreateCommonPPTIsfFile()
        {
            var yana = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            var yanafileFolder = string.Format(@"{0}\YNSoft\MicroLecturer\SolreVia\", yana);
            if (!Directory.Exists(yanafileFolder)) Directory.CreateDirectory(yanafileFolder);

            Constant.commonIsfFile = Path.Combine(yanafileFolder, "Common.isf");

            SaveIsfFile(Constant.commonIsfFile);
        }

        /// <summary>
        /// Works like CreateCommonPPTIsfFile but for the extended-screen canvas in Constant.exInk.
        /// The path is assigned even when exInk is null; in that case SaveExtendIsfFile returns
        /// without creating the file.
        /// </summary>
        private void CreateExtendCommonPPTIsfFile()
        {
            var yana = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            var yanafileFolder = string.Format(@"{0}\YNSoft\MicroLecturer\SolreVia\", yana);
            if (!Directory.Exists(yanafileFolder)) Directory.CreateDirectory(yanafileFolder);

            Constant.extendCommonIsfFile = Path.Combine(yanafileFolder, "ExtendCommon.isf");

            SaveExtendIsfFile(Constant.extendCommonIsfFile);

        }

        /// <summary>
        /// Replaces the main canvas strokes with strokes read from an ISF file. The strokes are
        /// cleared before the file is opened. So a missing file (FileMode.Open throws) or
        /// unreadable data leaves the canvas empty rather than unchanged, and the exception reaches
        /// the caller.
        /// </summary>
        private void OpenIsfFile(string fileName)
        {
            FileStream stream = null;
            ink.Strokes.Clear();

            // The stream is opened outside the try. If the constructor throws, there is no stream
            // to close; once it exists, the finally block closes it whether parsing succeeds or
            // fails.
            stream = new FileStream(fileName, FileMode.Open);
            try
            {
                // A new StrokeCollection is assigned rather than strokes being added, so the
                // canvas holds only the file's content.
                ink.Strokes = new StrokeCollection(stream);
            }
            finally
            {
                if (stream != null) stream.Close();
            }
        }

        /// <summary>
        /// Extended-screen counterpart of OpenIsfFile. When Constant.exInk is null, it returns
        /// before clearing anything or opening the file.
        /// </summary>
        private void OpenExtendIsfFile(string fileName)
        {
            if (Constant.exInk == null) return;

            FileStream stream = null;
            Constant.exInk.Strokes.Clear();
            stream = new FileStream(fileName, FileMode.Open);
            try
            {
                Constant.exInk.Strokes = new StrokeCollection(stream);
            }
            finally
            {
                if (stream != null) stream.Close();
            }
        }

        /// <summary>
        /// FileMode.Create truncates an existing file or creates a new one, so the file afterwards
        /// holds only the current strokes. The containing directory must already exist, otherwise
        /// File.Open throws to the caller.
        /// </summary>
        public void SaveIsfFile(string fileName)
        {
            FileStream stream = null;
            stream = File.Open(fileName, FileMode.Create);
            try
            {
                // Writes the strokes in ISF, the format that OpenIsfFile reads back through the
                // StrokeCollection stream constructor.
                ink.Strokes.Save(stream);
            }
            finally
            {
                if (stream != null) stream.Close();
            }
        }

        /// <summary>
        /// When there is no extended canvas, nothing is written and any earlier file is left as it
        /// was.
        /// </summary>
        public void SaveExtendIsfFile(string fileName)
        {
            if (Constant.exInk == null) return;

            FileStream stream = null;
            stream = File.Open(fileName, FileMode.Create);
            try
            {
                Constant.exInk.Strokes.Save(stream);
            }
            finally
            {
                if (stream != null) stream.Close();
            }
        }

        #endregion

        #region 程序交互

        /// <summary>
        /// 设置拖动条位置
        /// </summary>
        public void SetDragThumb()
        {
            // Copies the stored coordinates onto the thumb's canvas position.
            // Constant.DragThumbLeft and DragThumbTop must be set before this is called.
            Canvas.SetLeft(DragThumb, Constant.DragThumbLeft);
            Canvas.SetTop(DragThumb, Constant.DragThumbTop);
        }

        /// <summary>
        /// 根据录制状态和展开方向设置弹出工具条
        /// </summary>
        private async void InitButtionStyle()
        {
            // The recording status is fetched and stored in Constant.IsRecord first, because the
            // popup size below depends on it. While recording, the horizontal toolbars open to 322
            // instead of 260 and the vertical ones to 358 instead of 302.
            bool statue = await _microLecturerServer.InitStatus();
            Constant.IsRecord = statue;
            UpdateRecordStatus(statue);

            // Only the grid for the current Constant.moveDirection is shown and animated, with 200
            // passed as the last argument. A direction outside the four cases shows nothing.
            switch (Constant.moveDirection)
            {
                case MoveDirection.leftToRight:
                    GrdDragRight.Visibility = Visibility.Visible;
                    double left = 260;
                    if (Constant.IsRecord)
                    {
                        left = 322;
                    }
                    LeftToRightShow(GrdDragRight, left, 200);
                    break;
                case MoveDirection.rightToLeft:
                    // The left-opening grid is anchored 6 px right of the thumb. For example, a
                    // thumb at (1800, 300) gives an anchor of (1806, 300); the upward grid below
                    // is anchored 2 px under the thumb top instead.
                    Point point = new Point(Constant.DragThumbLeft + 6, Constant.DragThumbTop);
                    GrdDragLeft.Visibility = Visibility.Visible;
                    double left2 = 260;
                    if (Constant.IsRecord)
                    {
                        left2 = 322;
                    }
                    RightToLeftShow(GrdDragLeft, left2, point, 200);
                    break;
                case MoveDirection.bottonToTop:
                    Point point2 = new Point(Constant.DragThumbLeft, Constant.DragThumbTop + 2);
                    GrdDragTop.Visibility = Visibility.Visible;
                    double height = 302;
                    if (Constant.IsRecord)
                    {
                        height = 358;
                    }
                    BottomToTopShow(GrdDragTop, height, point2, 200);
                    break;
                case MoveDirection.topToBotton:
                    GrdDragButton.Visibility = Visibility.Visible;
                    double height2 = 302;
                    if (Constant.IsRecord)
                    {
                        height2 = 358;
                    }
                    TopToBottomShow(GrdDragButton, height2, 200);
                    break;
            }
        }

        /// <summary>
        /// A status of 1 deselects both camera buttons, and any other value (0 or negative
        /// included) selects them. The toolbar button and the design panel's capture button are
        /// kept in step.
        /// </summary>
        public void SetCameraBtnStatus(int status)
        {
            CameraButton.IsSelect = status == 1 ? false : true;
            DesignPanel.cameraChaptureButton.IsSelect = status == 1 ? false : true;
        }

        /// <summary>
        /// 根据图形板连接状态设置工具条位置
        /// </summary>
        /// <param name="checkIsLink">检查图形板连接</param>
        public void SetInterfaceByGraphicstabletCheck(bool checkIsLink)
        {

            // hardwareIsLink is updated on every call. The toolbar is repositioned only when a
            // tablet is connected; false just stores the flag. Any exception is swallowed, so a
            // failure part-way leaves whatever direction and positions were already set.
            try
            {
                hardwareIsLink = checkIsLink;
                if (checkIsLink == true)//图形板已连接
                {
                    // Within 44 px of either screen edge the toolbar opens vertically; the
                    // right-edge distance subtracts the thumb's own width. It opens downward in
                    // the upper half of the canvas and upward in the lower half. Elsewhere it
                    // opens rightward on the left half of the primary screen and leftward
                    // otherwise. Example: screen width 1920, thumb width 40, left 1850 gives 1920
                    // - 40 - 1850 = 30 < 44, so a vertical layout is chosen.
                    if (Constant.DragThumbLeft < 44 || SystemParameters.PrimaryScreenWidth - DragThumb.ActualWidth - Constant.DragThumbLeft < 44)
                    {
                        if (Constant.DragThumbTop < (DragCanvas.ActualHeight / 2))
                        {
                            Constant.moveDirection = MoveDirection.topToBotton;
                            Canvas.SetLeft(GrdDragButton, Constant.DragThumbLeft);
                            // The downward grid sits 62 px below the thumb top. The other
                            // placements are offset by 2 px down, 60 px right and 6 px right
                            // respectively.
                            Canvas.SetTop(GrdDragButton, Constant.DragThumbTop + 62);
                        }
                        else
                        {
                            Constant.moveDirection = MoveDirection.bottonToTop;
                            Canvas.SetLeft(GrdDragTop, Constant.DragThumbLeft);
                            Canvas.SetTop(GrdDragTop, Constant.DragThumbTop + 2);
                        }
                    }
                    else if (Constant.DragThumbLeft < SystemParameters.PrimaryScreenWidth / 2)
                    {
                        Constant.moveDirection = MoveDirection.leftToRight;
                        Canvas.SetLeft(GrdDragRight, Constant.DragThumbLeft + 60);
                        Canvas.SetTop(GrdDragRight, Constant.DragThumbTop);
                    }
                    else
                    {
                        Constant.moveDirection = MoveDirection.rightToLeft;
                        Canvas.SetLeft(GrdDragLeft, Constant.DragThumbLeft + 6);
                        Canvas.SetTop(GrdDragLeft, Constant.DragThumbTop);
                    }

                    // A grid is animated open only while its ActualWidth or ActualHeight is 0,
                    // that is, while it has no laid-out size yet. A toolbar that is already open
                    // is moved but not animated again. The sizes used here (490 horizontal, 414
                    // vertical) are larger than the ones InitButtionStyle passes.
                    switch (Constant.moveDirection)
                    {
                        case MoveDirection.leftToRight:
                            if (GrdDragRight.ActualWidth == 0)
                            {
                                GrdDragRight.Visibility = Visibility.Visible;
                                double height = 490;
                                LeftToRightShow(GrdDragRight, height, 200);
                            }
                            break;
                        case MoveDirection.rightToLeft:
                            Point point = new Point(Constant.DragThumbLeft + 6, Constant.DragThumbTop);
                            if (GrdDragLeft.ActualWidth == 0)
                            {
                                GrdDragLeft.Visibility = Visibility.Visible;
                                double height2 = 490;
                                RightToLeftShow(GrdDragLeft, height2, point, 200);
                            }
                            break;
                        case MoveDirection.bottonToTop:
                            Point point2 = new Point(Constant.DragThumbLeft, Constant.DragThumbTop + 2);
                            if (GrdDragTop.ActualHeight == 0)
                            {
                                GrdDragTop.Visibility = Visibility.Visible;
                                double height3 = 414;
                                BottomToTopShow(GrdDragTop, height3, point2, 200);
                            }
                            break;
                        case MoveDirection.topToBotton:
                            if (GrdDragButton.ActualHeight == 0)
                            {
                                GrdDragButton.Visibility = Visibility.Visible;
                                double height4 = 414;
                                TopToBottomShow(GrdDragButton, height4, 200);
                            }
                            break;

                        default:
                            break;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 关闭程序
        /// </summary>
        public async void CloseWindow()
        {
            try
            {
                // Shutdown runs in this order: close the function entities resolved from the
                // container, clear course data, unhook the pen hotkey event and hide the window.
                // Then cloud-disk tasks are stopped and its window closed, followed by a short
                // wait, closing the recorder, clearing the login keys, disabling the USB notifier
                // and removing hotkeys. An exception anywhere jumps to the catch, which logs it
                // and kills the process. So the process ends either way, but the steps after the
                // failing one are skipped.
                global::Common.ServiceLocator.AutofacLocator.Current.Resolve<global::Common.CommonLibrary.FunctionControl.FunctionEntityManager>().CloseAll();
                RalneNixHelper.ClearCourseClassData();
                PenShotKeyHelper.Instance.StatusChanged -= InstanceOnStatusChanged;
                Visibility = Visibility.Collapsed;

                if (Constant.myDiskServer != null)
                    Constant.myDiskServer.StopAllDoingTaskItemAndClose();

                if (Constant.winMyCloudDisk != null)
                {
                    Constant.winMyCloudDisk.Close();
                    Constant.winMyCloudDisk = null;
                }
                // Awaiting frees the UI thread for about 100 ms, during which the queued hide and
                // window-close work can be processed before teardown continues.
                await Task.Delay(100);
                CloseMicroLecturer();

                // These values are overwritten with empty strings rather than deleted, in the ini
                // file named by Constant.iniFile.
                OperateIniFile.WriteIniData("UserLogin", "Uid", "", Constant.iniFile);//在writeIni文档上清除无用数据，准备下次使用
                OperateIniFile.WriteIniData("UserLogin", "HeadImagePath", "", Constant.iniFile);//在writeIni文档上清除无用数据，准备下次使用
                OperateIniFile.WriteIniData("UserLogin", "UserOccupationType", "", Constant.iniFile);//在writeIni文档上清除无用数据，准备下次使用
                OperateIniFile.WriteIniData("UserLogin", "UserName", "", Constant.iniFile);//在writeIni文档上清除无用数据，准备下次使用

                Constant.UsbDeviceNotifier.Enabled = false;
                RemoveHotKey();
                // Kill ends the process at once without the normal WPF shutdown sequence. Anything
                // that must be saved has to be written before this point.
                Process.GetCurrentProcess().Kill();
            }
            catch (Exception ex)
            {
                LogHelper.Info("关闭出现异常：" + ex);
                Process.GetCurrentProcess().Kill();
            }
        }

        /// <summary>
        /// 设置主窗口是否置顶
        /// </summary>
        /// <param name="isTop">True为置顶，False为非置顶</param>
        private void SetWindowsLayer(bool isTop)
        {
            this.Topmost = isTop;
        }

        /// <summary>
        /// 键盘按键处理，向上、向下按键切换PPT
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DragWindow_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                // Key.Next and Key.Prior are the WPF names for PageDown and PageUp. So PageDown,
                // Right, Down, Space and Enter turn to the next page, while PageUp, Left and Up
                // turn to the previous one.
                if (e.Key == Key.Next || e.Key == Key.Right || e.Key == Key.Down || e.Key == Key.Space || e.Key == Key.Return)
                {
                    LogHelper.Info("按了下一页");
                    setMessengeToControlPPT(PPTControlAction.down);
                }
                else if (e.Key == Key.Prior || e.Key == Key.Left || e.Key == Key.Up)
                {
                    LogHelper.Info("按了上一页");
                    setMessengeToControlPPT(PPTControlAction.up);
                }
                else if (e.Key == Key.Delete || e.Key == Key.Back)
                {
                    // Delete and Backspace act only while the design panel is open. Each selection
                    // is copied with ToList first, so removing items does not disturb the
                    // collection being looped over. Text items still in edit mode are skipped.
                    if (Constant.IsDesignPanelOpen)
                    {
                        foreach (DesignerItem item in DesignPanel.ink.SelectedItems.ToList())
                            DesignPanel.ink.Children.Remove(item);

                        foreach (VideoItem item in DesignPanel.ink.SelectedVideoItems.ToList())
                            item.Remove();

                        foreach (TextItem item in DesignPanel.ink.SelectedTextItems.ToList())
                            if (!item.IsEdit)
                                DesignPanel.ink.Children.Remove(item);
                    }
                }
                else if (e.Key == Key.Escape)
                {
                    // Escape sends the stop action to the presentation.
                    setMessengeToControlPPT(PPTControlAction.stop);
                }
                else if (e.KeyStates == Keyboard.GetKeyStates(Key.F4) && Keyboard.Modifiers == ModifierKeys.Alt)
                {
                    // Alt+F4 arrives as a system key event. Marking it handled stops the default
                    // keyboard close of the window.
                    e.Handled = true;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 鼠标滚轮事件处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DragWindow_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Wheel events are counted and only every third one turns a page. The counter is
            // incremented first, so events one and two are ignored, the third acts on its own
            // Delta, and the counter then resets to 0. The direction of earlier events is not
            // tracked. For example, down, down, up turns one page back, because a positive Delta
            // means the previous page.
            mouseWheelTime++;
            if (mouseWheelTime > 2)
            {
                if (e.Delta > 0)
                {
                    setMessengeToControlPPT(PPTControlAction.up);
                }
                else
                {
                    setMessengeToControlPPT(PPTControlAction.down);
                }
                mouseWheelTime = 0;
            }
        }

        /// <summary>
        /// 保存应用当前的状态信息
        /// </summary>
        private void SaveAppStatus()
        {
            try
            {
                // The ini path is built here as SolreVia.ini in the roaming application-data
                // folder, separately from Constant.iniFile. Enum values are stored as integers and
                // other values through ToString. An exception from any write is swallowed, and the
                // keys after it are not written.
                string iniFilePath = string.Format(@"{0}\YNSoft\MicroLecturer\SolreVia\{1}", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SolreVia.ini");

                OperateIniFile.WriteIniData("AppStatus", "curStatus", Convert.ToInt32(Constant.curStatus).ToString(), iniFilePath);//App最后状态
                OperateIniFile.WriteIniData("AppStatus", "pencilColorType", Convert.ToInt32(Constant.pencilColorType).ToString(), iniFilePath);//颜料类型
                OperateIniFile.WriteIniData("AppStatus", "pencilColor", Constant.pencilColor.ToString(), iniFilePath);//颜料类型
                OperateIniFile.WriteIniData("AppStatus", "pencilLineType", Convert.ToInt32(Constant.pencilLineType).ToString(), iniFilePath);//线条类型
                OperateIniFile.WriteIniData("AppStatus", "pencilLine", Constant.pencilLine.ToString(), iniFilePath);//铅笔线粗细
                OperateIniFile.WriteIniData("AppStatus", "currentLoadIsfFile", Constant.currentLoadIsfFile.ToString(), iniFilePath);//当前加载手写内容
                OperateIniFile.WriteIniData("AppStatus", "DragThumbLeft", Constant.DragThumbLeft.ToString(), iniFilePath);//拖动条位置信息
                OperateIniFile.WriteIniData("AppStatus", "DragThumbTop", Constant.DragThumbTop.ToString(), iniFilePath);//拖动条位置信息
                OperateIniFile.WriteIniData("AppStatus", "IsDesignPanelOpen", Constant.IsDesignPanelOpen.ToString(), iniFilePath);//教学设计面板数据
                OperateIniFile.WriteIniData("AppStatus", "designInkPath", Constant.designInkPath.ToString(), iniFilePath);//教学设计面板数据
                OperateIniFile.WriteIniData("AppStatus", "DesigenPanelPageNum", Constant.DesigenPanelPageNum.ToString(), iniFilePath);//教学设计面板数据
                OperateIniFile.WriteIniData("AppStatus", "DesigenPanelTotlePage", Constant.DesigenPanelTotlePage.ToString(), iniFilePath);//教学设计面板数据
                OperateIniFile.WriteIniData("AppStatus", "DesigenPanelGridWith", Constant.DesigenPanelGridWith.ToString(), iniFilePath);//教学设计面板数据
                OperateIniFile.WriteIniData("AppStatus", "DesigenPanelGridHeight", Constant.DesigenPanelGridHeight.ToString(), iniFilePath);//教学设计面板数据
                OperateIniFile.WriteIniData("AppStatus", "DesigenPanelGridLeft", Constant.DesigenPanelGridLeft.ToString(), iniFilePath);//教学设计面板数据
                OperateIniFile.WriteIniData("AppStatus", "DesigenPanelGridTop", Constant.DesigenPanelGridTop.ToString(), iniFilePath);//教学设计面板数据
                OperateIniFile.WriteIniData("AppStatus", "designPanelCurStatus", Convert.ToInt32(Constant.designPanelCurStatus).ToString(), iniFilePath);//教学设计面板状态数据
            }
            catch
            {
            }
        }

        /// <summary>
        /// 触笔在拖动条上离开的时候执行
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Thump_StylusLeave(object sender, StylusEventArgs e)
        {
            // Stylus leave has the same effect as mouse leave: the leave flag is set and true is
            // passed to the three OpenCloseFunction methods. Mouse enter passes false.
            isThumpMouseLeave = true;
            OpenCloseFunction(true);
            OpenCloseFunctionToolBar(true);
            OpenCloseFunctionDragThumb(true);
        }

        /// <summary>
        /// 鼠标在拖动条上离开的时候执行
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Thump_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            isThumpMouseLeave = true;
            OpenCloseFunction(true);
            OpenCloseFunctionToolBar(true);
            OpenCloseFunctionDragThumb(true);
        }

        /// <summary>
        /// 鼠标在拖动条上进入的时候执行
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Thump_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // The leave flag is cleared first. Then zero-duration animations in the shared
            // storyboard _sb snap the thumb to full opacity and the toolbar grid to 0.8. The
            // storyboard's children are cleared so earlier animations do not pile up. _sb must
            // already exist, because the null check guards only the Clear call and the Add calls
            // below use it directly.
            isThumpMouseLeave = false;
            if (_sb != null) _sb.Children.Clear();
            DoubleAnimation thumbAnimation = new DoubleAnimation
            {
                From = DragThumb.Opacity,
                To = 1,
                Duration = TimeSpan.FromMilliseconds(0)
            };
            _sb.Children.Add(thumbAnimation);
            Storyboard.SetTarget(thumbAnimation, DragThumb);
            Storyboard.SetTargetProperty(thumbAnimation,
                                         new PropertyPath(System.Windows.FrameworkElement.OpacityProperty));

            DoubleAnimation ToobarGrdAnimation = new DoubleAnimation
            {
                From = ToobarGrd.Opacity,
                To = 0.8,
                Duration = TimeSpan.FromMilliseconds(0)
            };
            _sb.Children.Add(ToobarGrdAnimation);
            Storyboard.SetTarget(ToobarGrdAnimation, ToobarGrd);
            Storyboard.SetTargetProperty(ToobarGrdAnimation,
                                         new PropertyPath(System.Windows.FrameworkElement.OpacityProperty));
            // Both animations start together. With the default FillBehavior they hold their end
            // values until another animation replaces them.
            _sb.Begin();

            OpenCloseFunction(false);
            OpenCloseFunctionToolBar(false);
            OpenCloseFunctionDragThumb(false);
        }

        /// <summary>
        /// A press anywhere on the ink canvas closes all four popups. Being a Preview handler, it
        /// runs in the tunnelling phase, before the canvas handles the press.
        /// </summary>
        private void ink_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            CloseCustomPanel();
            CloseCoursePanel();
            CloseSysSetPanel();
            CloseBtnClear();
        }

        /// <summary>
        /// 关闭批注工具条
        /// </summary>
        private void CloseCustomPanel()
        {
            // Hidden, unlike Collapsed, keeps the popups' layout space reserved while they are
            // invisible.
            PopPenStyle.Visibility = Visibility.Hidden;
            PopPenStyle2.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// 关闭课程工具工具条
        /// </summary>
        private void CloseCoursePanel()
        {
            PopLuKeTool.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// 关闭系统设置工具工具条
        /// </summary>
        private void CloseSysSetPanel()
        {
            Pop.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// 关闭清除面板
        /// </summary>
        private void CloseBtnClear()
        {
            PopClear.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// 点击鼠标指针按钮的处理代码
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MouseButton_Click(object sender, RoutedEventArgs e)
        {
            // The same four popups as on a canvas press are closed first, then the cursor tool is
            // applied.
            CloseCustomPanel();
            CloseCoursePanel();
            CloseSysSetPanel();
            CloseBtnClear();

            SetCursorStatus();
        }

        /// <summary>
        /// 设置鼠标为光标状态
        /// </summary>
        private void SetCursorStatus()
        {
            try
            {
                // Both the current status and the screen ink status are set to Cursor. All four
                // copies each of the mouse, eraser and pencil buttons are updated, so every
                // toolbar orientation shows the same tool. The cursor is then applied by the
                // design panel if it is open, otherwise by the whiteboard window if one exists,
                // otherwise by the main ink canvas. Any exception is swallowed.
                Constant.curStatus = CursorStatus.Cursor;//处理当前状态为鼠标状态
                Constant.curScreenInkStatus = CursorStatus.Cursor;
                MouseButton.IsSelect = true;//鼠标按钮处理为选择状态
                MouseButton2.IsSelect = true;
                MouseButton3.IsSelect = true;
                MouseButton4.IsSelect = true;
                EraserButton.IsSelect = false;//橡皮按钮取消选择状态
                EraserButton2.IsSelect = false;
                EraserButton3.IsSelect = false;
                EraserButton4.IsSelect = false;
                PencilButton.IsSelect = false;
                PencilButton2.IsSelect = false;
                PencilButton3.IsSelect = false;
                PencilButton4.IsSelect = false;

                if (Constant.IsDesignPanelOpen)
                {
                    DesignPanel.SetCursor();
                }
                else if (Constant.witeBoardWin != null)
                {
                    Constant.witeBoardWin.SetCursor();
                }
                else
                {
                    // A null background leaves the canvas area not hit-testable, and EditingMode
                    // None stops inking. Together they leave the canvas inert, so the arrow cursor
                    // can be used on what lies beneath it.
                    ink.Background = null;
                    ink.EditingMode = InkCanvasEditingMode.None;
                    ink.UseCustomCursor = false;
                    ink.UpdateLayout();
                    ink.Cursor = System.Windows.Input.Cursors.Arrow;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// 设置画笔颜色与线宽按钮的选中状态
        /// </summary>
        private void SetPencilColorAndLineSelect()
        {
            // Selects exactly one colour button in each of the two button sets (plain and _1) from
            // Constant.pencilColorType. A value outside the five listed colours leaves both sets
            // as they were.
            switch (Constant.pencilColorType)
            {
                case PencilColorType.Black:
                    pencolorBlack.IsSelect = true;
                    pencolorWhite.IsSelect = false;
                    pencolorRed.IsSelect = false;
                    pencolorGreen.IsSelect = false;
                    pencolorBlue.IsSelect = false;

                    pencolorBlack_1.IsSelect = true;
                    pencolorWhite_1.IsSelect = false;
                    pencolorRed_1.IsSelect = false;
                    pencolorGreen_1.IsSelect = false;
                    pencolorBlue_1.IsSelect = false;
                    break;
                case PencilColorType.Blue:
                    pencolorBlack.IsSelect = false;
                    pencolorWhite.IsSelect = false;
                    pencolorRed.IsSelect = false;
                    pencolorGreen.IsSelect = false;
                    pencolorBlue.IsSelect = true;

                    pencolorBlack_1.IsSelect = false;
                    pencolorWhite_1.IsSelect = false;
                    pencolorRed_1.IsSelect = false;
                    pencolorGreen_1.IsSelect = false;
                    pencolorBlue_1.IsSelect = true;

                    break;
                case PencilColorType.Green:
                    pencolorBlack.IsSelect = false;
                    pencolorWhite.IsSelect = false;
                    pencolorRed.IsSelect = false;
                    pencolorGreen.IsSelect = true;
                    pencolorBlue.IsSelect = false;

                    pencolorBlack_1.IsSelect = false;
                    pencolorWhite_1.IsSelect = false;
                    pencolorRed_1.IsSelect = false;
                    pencolorGreen_1.IsSelect = true;
                    pencolorBlue_1.IsSelect = false;

                    break;
                case PencilColorType.Red:
                    pencolorBlack.IsSelect = false;
                    pencolorWhite.IsSelect = false;
                    pencolorRed.IsSelect = true;
                    pencolorGreen.IsSelect = false;
                    pencolorBlue.IsSelect = false;

                    pencolorBlack_1.IsSelect = false;
                    pencolorWhite_1.IsSelect = false;
                    pencolorRed_1.IsSelect = true;
                    pencolorGreen_1.IsSelect = false;
                    pencolorBlue_1.IsSelect = false;
                    break;
                case PencilColorType.White:
                    pencolorBlack.IsSelect = false;
                    pencolorWhite.IsSelect = true;
                    pencolorRed.IsSelect = false;
                    pencolorGreen.IsSelect = false;
                    pencolorBlue.IsSelect = false;

                    pencolorBlack_1.IsSelect = false;
                    pencolorWhite_1.IsSelect = true;
                    pencolorRed_1.IsSelect = false;
                    pencolorGreen_1.IsSelect = false;
                    pencolorBlue_1.IsSelect = false;
                    break;
                default:
                    break;
            }

            // Line width follows the same pattern over five widths. For example, Medium selects
            // penline3 and penline3_1 and clears the other eight, while an unlisted value leaves
            // all ten buttons unchanged.
            switch (Constant.pencilLineType)
            {
                case PencilLineType.Thin:
                    penline1.IsSelect = true;
                    penline2.IsSelect = false;
                    penline3.IsSelect = false;
                    penline4.IsSelect = false;
                    penline5.IsSelect = false;

                    penline1_1.IsSelect = true;
                    penline2_1.IsSelect = false;
                    penline3_1.IsSelect = false;
                    penline4_1.IsSelect = false;
                    penline5_1.IsSelect = false;
                    break;
                case PencilLineType.Thin2:
                    penline1.IsSelect = false;
                    penline2.IsSelect = true;
                    penline3.IsSelect = false;
                    penline4.IsSelect = false;
                    penline5.IsSelect = false;

                    penline1_1.IsSelect = false;
                    penline2_1.IsSelect = true;
                    penline3_1.IsSelect = false;
                    penline4_1.IsSelect = false;
                    penline5_1.IsSelect = false;
                    break;
                case PencilLineType.Medium:
                    penline1.IsSelect = false;
                    penline2.IsSelect = false;
                    penline3.IsSelect = true;
                    penline4.IsSelect = false;
                    penline5.IsSelect = false;

                    penline1_1.IsSelect = false;
                    penline2_1.IsSelect = false;
                    penline3_1.IsSelect = true;
                    penline4_1.IsSelect = false;
                    penline5_1.IsSelect = false;
                    break;
                case PencilLineType.Thick:
                    penline1.IsSelect = false;
                    penline2.IsSelect = false;
                    penline3.IsSelect = false;
                    penline4.IsSelect = true;
                    penline5.IsSelect = false;

                    penline1_1.IsSelect = false;
                    penline2_1.IsSelect = false;
                    penline3_1.IsSelect = false;
                    penline4_1.IsSelect = true;
                    penline5_1.IsSelect = false;
                    break;
                case PencilLineType.Thick2:
                    penline1.IsSelect = false;
                    penline2.IsSelect = false;
                    penline3.IsSelect = false;
                    penline4.IsSelect = false;
                    penline5.IsSelect = true;

                    penline1_1.IsSelect = false;
                    penline2_1.IsSelect = false;
                    penline3_1.IsSelect = false;
                    penline4_1.IsSelect = false;
                    penline5_1.IsSelect = true;
                    break;
            }
        }

        #endregion
    }
}
