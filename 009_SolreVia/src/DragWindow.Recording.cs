/*
 * Handles the recording, course, whiteboard, navigation and login buttons of the floating toolbar.
 * The recording buttons refuse to start while `Constant.IsRecord` is set and briefly show a tip
 * instead. Otherwise they close the whiteboard and hand a `WINDOWAPI_*` event code to
 * `_microLecturerServer`. Popups are placed on the canvas relative to `DragThumb`'s Left and Top,
 * with thresholds deciding which side they appear on. Opening and closing the whiteboard swaps two
 * saved pen settings held in `Constant`, one for screen annotation and one for the board.
 * `WebLogin` either answers at once from an existing login or keeps a single login window open and
 * queues callbacks until it reports success.
 */
using CefSharp;
using CefSharp.Wpf;
using Common.CommonLibrary;
using Common.IM;
using Common.Model.Enum;
using Common.Model.Login;
using Common.ServiceLocator;
using MicroLecturerLive.IServices;
using MicroLecturerLive.ViewModel;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using SolreVia.Common;
using SolreVia.Common.DoubleScreen;
using SolreVia.CustomControls;
using SolreVia.Enum;
using SolreVia.Model;
using SolreVia.Server;
using SolreVia.UserControls;
using RalneNix;
using Common.Log;
using System.Windows.Threading;
using SolreVia.ViewModel;

namespace SolreVia
{
    /// <summary>
    /// DragWindow.xaml 的交互逻辑
    /// </summary>
    public partial class DragWindow : Window
    {
        #region 录课相关        

        /// <summary>
        /// Closes the other panels first. A click on an already selected button stops recording;
        /// otherwise the button's name chooses how `PopLuKeTool` is placed around `DragThumb`. In
        /// every branch a second click while the popup is visible hides it again.
        /// </summary>
        private void RecordButton_Click(object sender, RoutedEventArgs e)
        {
            CloseCustomPanel();
            CloseSysSetPanel();
            CloseBtnClear();
            PanelButton pb = e.Source as PanelButton;
            if (pb.IsSelect)
            {
                StopRecord();
                return;
            }
            string name = pb.Name;
            if (name == "UseModelButton")
            {
                if (PopLuKeTool.Visibility == Visibility.Hidden)
                {
                    double x = Canvas.GetLeft(DragThumb);
                    double y = Canvas.GetTop(DragThumb);
                    // When the thumb's Top exceeds 113, the popup goes above it (Top = y − popup
                    // height − 4) and `PolygonUpCourse` is shown. Otherwise it goes below (Top = y
                    // + thumb height + 4) and `PolygonDownCourse` is shown.
                    if (y > 113)
                    {
                        PolygonUpCourse.Visibility = Visibility.Visible;
                        PolygonDownCourse.Visibility = Visibility.Hidden;
                        PolygonLeftCourse.Visibility = Visibility.Hidden;
                        PolygonRightCourse.Visibility = Visibility.Hidden;
                        // Simplifies to x + T + 4.5w + 4 − P/2, which puts the popup's centre 4.5
                        // button widths (plus 4) to the right of the thumb's right edge. Example:
                        // x=100, w=40, T=50, P=200 gives Left=234, so the centre sits at 334.
                        PopLuKeTool.SetValue(Canvas.LeftProperty, x + UseModelButton.ActualWidth * 5 + DragThumb.ActualWidth - UseModelButton.ActualWidth / 2 - PopLuKeTool.ActualWidth / 2 + 4);
                        PopLuKeTool.SetValue(Canvas.TopProperty, y - PopLuKeTool.ActualHeight - 4);
                    }
                    else
                    {
                        PolygonUpCourse.Visibility = Visibility.Hidden;
                        PolygonDownCourse.Visibility = Visibility.Visible;
                        PolygonLeftCourse.Visibility = Visibility.Hidden;
                        PolygonRightCourse.Visibility = Visibility.Hidden;
                        PopLuKeTool.SetValue(Canvas.LeftProperty, x + UseModelButton.ActualWidth * 5 + DragThumb.ActualWidth - UseModelButton.ActualWidth / 2 - PopLuKeTool.ActualWidth / 2 + 4);
                        PopLuKeTool.SetValue(Canvas.TopProperty, y + DragThumb.ActualHeight + 4);
                    }
                    PopLuKeTool.Visibility = Visibility.Visible;
                    // Opening the popup starts the shared 1800 ms auto-close countdown, which
                    // `ClosePanel` acts on.
                    OpenCloseFunction(true);
                }
                else
                {
                    PopLuKeTool.Visibility = Visibility.Hidden;
                }
            }
            else if (name == "UseModelButton2")
            {
                if (PopLuKeTool.Visibility == Visibility.Hidden)
                {
                    double x = Canvas.GetLeft(DragThumb);
                    double y = Canvas.GetTop(DragThumb);
                    if (y > 113)
                    {
                        PolygonUpCourse.Visibility = Visibility.Visible;
                        PolygonDownCourse.Visibility = Visibility.Hidden;
                        PolygonLeftCourse.Visibility = Visibility.Hidden;
                        PolygonRightCourse.Visibility = Visibility.Hidden;
                        // Mirror of the first branch: the popup's centre sits at x − 4.5w − 4, to
                        // the left of the thumb. Example: x=600, w=40, P=200 gives Left=316, so
                        // the centre sits at 416. The widths come from `UseModelButton`, not from
                        // the clicked button.
                        PopLuKeTool.SetValue(Canvas.LeftProperty, x - UseModelButton.ActualWidth * 5 + UseModelButton.ActualWidth / 2 - PopLuKeTool.ActualWidth / 2 - 4);
                        PopLuKeTool.SetValue(Canvas.TopProperty, y - PopLuKeTool.ActualHeight - 4);
                    }
                    else
                    {
                        PolygonUpCourse.Visibility = Visibility.Hidden;
                        PolygonDownCourse.Visibility = Visibility.Visible;
                        PolygonLeftCourse.Visibility = Visibility.Hidden;
                        PolygonRightCourse.Visibility = Visibility.Hidden;
                        PopLuKeTool.SetValue(Canvas.LeftProperty, x - UseModelButton.ActualWidth * 5 + UseModelButton.ActualWidth / 2 - PopLuKeTool.ActualWidth / 2 - 4);
                        PopLuKeTool.SetValue(Canvas.TopProperty, y + DragThumb.ActualHeight + 4);
                    }
                    PopLuKeTool.Visibility = Visibility.Visible;
                    OpenCloseFunction(true);
                }
                else
                {
                    PopLuKeTool.Visibility = Visibility.Hidden;
                }
            }
            else if (name == "UseModelButton3")
            {
                if (PopLuKeTool.Visibility == Visibility.Hidden)
                {
                    double x = Canvas.GetLeft(DragThumb);
                    double y = Canvas.GetTop(DragThumb);
                    // Vertical layouts choose the side instead: a thumb Left under 100 puts the
                    // popup to the right of the thumb with `PolygonLeftCourse` shown, and
                    // otherwise to its left with `PolygonRightCourse` shown.
                    if (x < 100)
                    {
                        PolygonUpCourse.Visibility = Visibility.Hidden;
                        PolygonDownCourse.Visibility = Visibility.Hidden;
                        PolygonLeftCourse.Visibility = Visibility.Visible;
                        PolygonRightCourse.Visibility = Visibility.Hidden;
                        PopLuKeTool.SetValue(Canvas.LeftProperty, x + DragThumb.ActualWidth + 5);
                        // Simplifies to y + H + 4.5h − P/2 − 20, which centres the popup 4.5
                        // button heights below the thumb's bottom edge, raised by 20.
                        PopLuKeTool.SetValue(Canvas.TopProperty, y + UseModelButton.ActualHeight * 5 + DragThumb.ActualHeight - UseModelButton.ActualHeight / 2 - PopLuKeTool.ActualHeight / 2 - 20);
                    }
                    else
                    {
                        PolygonUpCourse.Visibility = Visibility.Hidden;
                        PolygonDownCourse.Visibility = Visibility.Hidden;
                        PolygonLeftCourse.Visibility = Visibility.Hidden;
                        PolygonRightCourse.Visibility = Visibility.Visible;
                        PopLuKeTool.SetValue(Canvas.LeftProperty, x - PopLuKeTool.ActualWidth - 5);
                        PopLuKeTool.SetValue(Canvas.TopProperty, y + UseModelButton.ActualHeight * 5 + DragThumb.ActualHeight - UseModelButton.ActualHeight / 2 - PopLuKeTool.ActualHeight / 2 - 20);
                    }
                    PopLuKeTool.Visibility = Visibility.Visible;
                    OpenCloseFunction(true);
                }
                else
                {
                    PopLuKeTool.Visibility = Visibility.Hidden;
                }
            }
            else if (name == "UseModelButton4")
            {
                if (PopLuKeTool.Visibility == Visibility.Hidden)
                {
                    double x = Canvas.GetLeft(DragThumb);
                    double y = Canvas.GetTop(DragThumb);
                    if (x < 100)
                    {
                        PolygonUpCourse.Visibility = Visibility.Hidden;
                        PolygonDownCourse.Visibility = Visibility.Hidden;
                        PolygonLeftCourse.Visibility = Visibility.Visible;
                        PolygonRightCourse.Visibility = Visibility.Hidden;
                        PopLuKeTool.SetValue(Canvas.LeftProperty, x + DragThumb.ActualWidth + 4);
                        // Centres the popup at y − 4.5h + 20, above the thumb. This is the
                        // vertical counterpart of the `UseModelButton2` placement, with a 4-pixel
                        // horizontal gap where `UseModelButton3` uses 5.
                        PopLuKeTool.SetValue(Canvas.TopProperty, y - UseModelButton.ActualHeight * 5 + UseModelButton.ActualHeight / 2 - PopLuKeTool.ActualHeight / 2 + 20);
                    }
                    else
                    {
                        PolygonUpCourse.Visibility = Visibility.Hidden;
                        PolygonDownCourse.Visibility = Visibility.Hidden;
                        PolygonLeftCourse.Visibility = Visibility.Hidden;
                        PolygonRightCourse.Visibility = Visibility.Visible;
                        PopLuKeTool.SetValue(Canvas.LeftProperty, x - PopLuKeTool.ActualWidth - 4);
                        PopLuKeTool.SetValue(Canvas.TopProperty, y - UseModelButton.ActualHeight * 5 + UseModelButton.ActualHeight / 2 - PopLuKeTool.ActualHeight / 2 + 20);
                    }
                    PopLuKeTool.Visibility = Visibility.Visible;
                    OpenCloseFunction(true);
                }
                else
                {
                    PopLuKeTool.Visibility = Visibility.Hidden;
                }
            }


        }

        /// <summary>
        /// While a recording runs, the click only shows a tip in `TsContent` and `TsClose` and
        /// hides it after the 1800 ms delay.
        /// </summary>
        private void ScreenRecordButton_Click(object sender, RoutedEventArgs e)
        {
            if (Constant.IsRecord)
            {
                TsContent.Content = "正在录制中，若要重新录制，请先停止当前录制";
                TsClose.Visibility = Visibility.Visible;
                DelayDealServer delayDear = new DelayDealServer();
                delayDear.DelayDeal(1800);
                delayDear.M_Action_Progress = new Action<bool>((currentValue) =>
                {
                    // `Dispatcher.Invoke` runs the hide on the UI thread, whichever thread
                    // `DelayDealServer` raises its progress action on.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        TsClose.Visibility = Visibility.Hidden;
                    }));

                });
                return;
            }

            // A click on the selected button stops recording. Otherwise the record type is noted,
            // the course popup is closed and an open whiteboard is hidden directly. That direct
            // path skips the pen swap and ink reload that `HideDesignPanel` performs.
            if ((e.Source as PanelButton).IsSelect)
            {
                StopRecord();
            }
            else
            {
                recordType = SolreVia.Enum.RecordType.ScreenRecord;
                CloseCoursePanel();
                //屏幕录制关闭画板
                if (Constant.IsDesignPanelOpen)
                {
                    DesignPanel.Visibility = Visibility.Hidden;
                    SetCursorStatus();
                    Constant.IsDesignPanelOpen = false;
                    RalneNixHelper.IsWhiteBordOpen = false;
                    RalneNixHelper.SetQaMainViewOwer(false);
                }
                // Asks `_microLecturerServer` to show screen recording, identified by the
                // `WINDOWAPI_RECORDSCR` code and the "RECORDSCR" tag.
                _microLecturerServer.Show((int)InteractionEvents.WINDOWAPI_RECORDSCR, "RECORDSCR");
            }
        }

        /// <summary>
        /// Same flow as screen recording, but the tip stays up for 2800 ms and the request uses
        /// `WINDOWAPI_RECORD_CAM` with the "RECORDCAM" tag.
        /// </summary>
        private void CameraRecordButton_Click(object sender, RoutedEventArgs e)
        {
            if (Constant.IsRecord)
            {
                TsContent.Content = "正在录制中，若要重新录制，请先停止当前录制";
                TsClose.Visibility = Visibility.Visible;
                DelayDealServer delayDear = new DelayDealServer();
                delayDear.DelayDeal(2800);
                delayDear.M_Action_Progress = new Action<bool>((currentValue) =>
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        TsClose.Visibility = Visibility.Hidden;
                    }));

                });
                return;
            }
            if ((e.Source as PanelButton).IsSelect)
            {
                StopRecord();
            }
            else
            {
                recordType = SolreVia.Enum.RecordType.CameraRecord;
                CloseCoursePanel();
                //摄像机录制关闭画板
                if (Constant.IsDesignPanelOpen)
                {
                    DesignPanel.Visibility = Visibility.Hidden;
                    SetCursorStatus();
                    Constant.IsDesignPanelOpen = false;
                    RalneNixHelper.IsWhiteBordOpen = false;
                    RalneNixHelper.SetQaMainViewOwer(false);
                }
                _microLecturerServer.Show((int)InteractionEvents.WINDOWAPI_RECORD_CAM, "RECORDCAM");
            }
        }

        /// <summary>
        /// Same flow again, with a 2800 ms tip and the `WINDOWAPI_RECORD` code with the "RECORD"
        /// tag for combined recording.
        /// </summary>
        private void MixRecordButton_Click(object sender, RoutedEventArgs e)
        {
            if (Constant.IsRecord)
            {
                TsContent.Content = "正在录制中，若要重新录制，请先停止当前录制";
                TsClose.Visibility = Visibility.Visible;
                DelayDealServer delayDear = new DelayDealServer();
                delayDear.DelayDeal(2800);
                delayDear.M_Action_Progress = new Action<bool>((currentValue) =>
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        TsClose.Visibility = Visibility.Hidden;
                    }));

                });
                return;
            }
            if ((e.Source as PanelButton).IsSelect)
            {
                StopRecord();
            }
            else
            {
                recordType = SolreVia.Enum.RecordType.MixRecord;
                CloseCoursePanel();
                //混合录制关闭画板
                if (Constant.IsDesignPanelOpen)
                {
                    DesignPanel.Visibility = Visibility.Hidden;
                    SetCursorStatus();
                    Constant.IsDesignPanelOpen = false;
                    RalneNixHelper.IsWhiteBordOpen = false;
                    RalneNixHelper.SetQaMainViewOwer(false);
                }
                _microLecturerServer.Show((int)InteractionEvents.WINDOWAPI_RECORD, "RECORD");
            }
        }

        /// <summary>
        /// There is no selected-state check here. While recording, the click only shows the tip;
        /// otherwise it closes the course popup and the whiteboard and requests `WINDOWAPI_EDIT`.
        /// </summary>
        private void VideoEditButton_Click(object sender, RoutedEventArgs e)
        {
            if (Constant.IsRecord)
            {
                TsContent.Content = "正在录制中，请先停止当前录制";
                TsClose.Visibility = Visibility.Visible;
                DelayDealServer delayDear = new DelayDealServer();
                delayDear.DelayDeal(2800);
                delayDear.M_Action_Progress = new Action<bool>((currentValue) =>
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        TsClose.Visibility = Visibility.Hidden;
                    }));

                });
            }
            else
            {
                CloseCoursePanel();
                //视频编辑关闭画板
                if (Constant.IsDesignPanelOpen)
                {
                    DesignPanel.Visibility = Visibility.Hidden;
                    SetCursorStatus();
                    Constant.IsDesignPanelOpen = false;
                    RalneNixHelper.IsWhiteBordOpen = false;
                    RalneNixHelper.SetQaMainViewOwer(false);
                }
                _microLecturerServer.Show((int)InteractionEvents.WINDOWAPI_EDIT, "EDIT");
            }
        }

        /// <summary>
        /// 打开课程设计页
        /// </summary>
        private void OpenCourseDesign()
        {
            // Opens course design through the view model's command with a null parameter.
            _viewModel.CourseDesignModel.Open(null);
        }
        #endregion

        #region 登录相关


        /// <summary>
        /// 检测是否是讲师
        /// </summary>
        /// <param name="userInfo"></param>
        /// <returns></returns>
        public bool CheckIsLecturer(UserInfo userInfo)
        {
            if(userInfo == null)
            {
                return false;
            }
            // The null-conditional combined with `== true` turns a missing `IdEntityList` into
            // false, so the result is true only when the list exists and contains the Lecturer id.
            return userInfo.IdEntityList?.Contains((int)IdEntityEnum.Lecturer) == true;
        }
        /// <summary>
        /// 打开申请讲师窗口
        /// </summary>
        /// <param name="param"></param>
        /// <param name="applyCompleted"></param>
        public void OpenApplyLecturerWindow(LoginResultParam param,Action applyCompleted)
        {
            // Posted to the dispatcher so that login code running off the UI thread can call it.
            // Only one `ApplyLecturerView` is kept in `Constant`. The `ApplySuccess` handler is
            // attached only when the view is first created, so later calls reuse the first call's
            // `param` and `applyCompleted`.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (Constant.applyLecturerView == null)
                {
                    Constant.applyLecturerView = new ApplyLecturerView();
                    Constant.applyLecturerView.ApplySuccess += new ApplySuccessHandel(() =>
                    {
                        SetUserLecturer(param);
                        applyCompleted.Invoke();
                    });
                    Constant.applyLecturerView.Owner = this;
                    Constant.applyLecturerView.Show();
                    Constant.applyLecturerView.Activate();
                }
                else
                {
                    Constant.applyLecturerView.Show();
                    Constant.applyLecturerView.WindowState = WindowState.Normal;
                    Constant.applyLecturerView.Activate();
                }
            }));
        }

        /// <summary>
        /// 设置用户为讲师
        /// </summary>
        /// <param name="param"></param>
        private void SetUserLecturer(LoginResultParam param)
        {
            // Marks the user as a lecturer in memory, creating the id list if it is missing. It
            // then writes the Teacher occupation and the user's name to the "UserLogin" section of
            // the ini file.
            if (param.UserInfo.IdEntityList == null)
            {
                param.UserInfo.IdEntityList = new List<int>();
            }
            param.UserInfo.IdEntityList.Add((int)IdEntityEnum.Lecturer);
            SolreVia.Enum.Occupation Occupation = SolreVia.Enum.Occupation.Teacher;
            OperateIniFile.WriteIniData("UserLogin", "UserOccupationType", Occupation.ToString(), Constant.iniFile);
            if (param.UserInfo != null)
            {
                OperateIniFile.WriteIniData("UserLogin", "UserName", param.UserInfo.Name.ToString(), Constant.iniFile);
            }
        }


        #endregion
        #region 本地课程相关按钮
        /// <summary>
        /// 启动本地课程上传
        /// </summary>
        /// <param name="commonStr"></param>
        private void SetupResourcesUpload(string commonStr)
        {
            // The upload tool's path comes from the configuration service. The tool is launched
            // with `commonStr` only if that file exists; otherwise a notice dialog is shown.
            var configService = AutofacLocator.Current.Resolve<IConfigService>();
            var filePath = configService.GetResourcesUploadFilePath();
            if (File.Exists(filePath))
            {


                mControlServer.SetupResourcesUpload(filePath, commonStr);

            }
            else
            {
                DialogHelper.ShowDialog("未检测到关联的课件上传工具，无法启动", "提示", true, false, "确定", "取消", this);
            }
        }
        #endregion
        #region 录课相关方法        
        /// <summary>
        /// Sends `WINDOWAPI_SHOW`, then deselects all three recording buttons and re-enables those
        /// three plus the video-edit and course-edit buttons.
        /// </summary>
        private void StopRecord()
        {
            _microLecturerServer.ShowMicroLecturer((int)InteractionEvents.WINDOWAPI_SHOW);

            ScreenRecordButton.IsSelect = CameraRecordButton.IsSelect = MixRecordButton.IsSelect = false;

            ScreenRecordButton.IsEnable = CameraRecordButton.IsEnable = MixRecordButton.IsEnable = VideoEditButton.IsEnable = CourseEditButton.IsEnable = true;

        }
        #endregion

        #region   个人设置

        /// <summary>
        /// Closes every other panel, then toggles the whiteboard according to
        /// `Constant.IsDesignPanelOpen`.
        /// </summary>
        private void WhitePanelButton_Click(object sender, RoutedEventArgs e)
        {
            CloseCustomPanel();
            CloseCoursePanel();
            CloseSysSetPanel();
            CloseBtnClear();
            if (Constant.IsDesignPanelOpen)
            {
                HideDesignPanel();
            }
            else
            {
                ShowDesignPanel();
            }
        }

        /// <summary>
        /// 隐藏设计区
        /// </summary>
        private void HideDesignPanel()
        {
            //保存当前的画笔数据
            Constant.bordPencilColor = Constant.pencilColor;
            Constant.bordPencilColorType = Constant.pencilColorType;
            Constant.bordPencilLine = Constant.pencilLine;
            Constant.bordPencilLineType = Constant.pencilLineType;

            //恢复屏幕录制的画笔
            Constant.pencilColor = Constant.screenPencilColor;
            Constant.pencilColorType = Constant.screenPencilColorType;
            Constant.pencilLine = Constant.screenPencilLine;
            Constant.pencilLineType = Constant.screenPencilLineType;

            // Refreshes the pen colour and line selection so the toolbar shows the restored screen
            // pen. The board pen is saved before the screen pen is loaded, because loading first
            // would overwrite the values being saved.
            SetPencilColorAndLineSelect();

            //重新打开批注笔迹文件，保证关闭板书后一直在批注笔迹页显示
            OpenIsfFile(Constant.currentLoadIsfFile);
            // The annotation ink is reopened before the panel is hidden. The OCR monitor is then
            // stopped and the open flags are cleared.
            DesignPanel.Visibility = Visibility.Hidden;
            DesignPanel.StopMonitor();
            Constant.IsDesignPanelOpen = false;
            RalneNixHelper.IsWhiteBordOpen = false;
            RalneNixHelper.SetQaMainViewOwer(false);
            //如当前状态是批注或橡皮状态，关闭画板后仍保持此状态
            if (Constant.curStatus == CursorStatus.Cursor || Constant.curStatus == CursorStatus.Eraser)
            {
                SetCursorStatus();
            }
            //画笔状态时恢复为设置的画笔
            if (Constant.curStatus == CursorStatus.Pen)
            {
                SetPencil();
            }

            // Lets three-finger gestures through again; `ShowDesignPanel` turns them off.
            ExScreenMessageTransfer.GetInstance().SendAllowThreeFinger(true);
        }

        /// <summary>
        /// 显示设计区
        /// </summary>
        public void ShowDesignPanel()
        {
            // Mirror of `HideDesignPanel`: the current pen is saved as the screen pen, then the
            // board pen is loaded. Each mode therefore keeps its own pen across toggles. Any
            // exception is swallowed.
            try
            {
                //在打开板书之前保存的是屏幕录制的画笔
                Constant.screenPencilColor = Constant.pencilColor;
                Constant.screenPencilColorType = Constant.pencilColorType;
                Constant.screenPencilLine = Constant.pencilLine;
                Constant.screenPencilLineType = Constant.pencilLineType;

                //恢复为板书保存的画笔
                Constant.pencilColor = Constant.bordPencilColor;
                Constant.pencilColorType = Constant.bordPencilColorType;
                Constant.pencilLine = Constant.bordPencilLine;
                Constant.pencilLineType = Constant.bordPencilLineType;
                SetPencilColorAndLineSelect();

                // The annotation canvas is made inert, with no background, no editing and no
                // custom cursor. Its strokes are saved and then cleared, and `HideDesignPanel`
                // reopens `Constant.currentLoadIsfFile` later.
                ink.Background = null;
                ink.EditingMode = InkCanvasEditingMode.None;
                ink.UseCustomCursor = false;
                ink.UpdateLayout();

                //保存当前批注信息后清空笔迹
                SaveCurrentIInk();
                ink.Strokes.Clear();


                // Sizes the board and its grid to the window's current actual size, places the
                // grid at the origin and resets the maximise button's tag to 0.
                DesignPanel.Width = this.ActualWidth;
                DesignPanel.Height = this.ActualHeight;
                DesignPanel.grd.Width = this.ActualWidth * 1;
                DesignPanel.grd.Height = this.ActualHeight * 1;

                DesignPanel.SetGridPosition(0, 0);

                DesignPanel.BtnMax.Tag = 0;
                DesignPanel.penCursor = Constant.penCursor;
                DesignPanel.Visibility = Visibility.Visible;

                // Carries the toolbar's current tool onto the board. Any other status leaves the
                // board's own default.
                switch (Constant.curStatus)
                {
                    case CursorStatus.Pen:
                        DesignPanel.SetPenStatus(Constant.pencilLine, Constant.pencilColor);
                        break;
                    case CursorStatus.Cursor:
                        DesignPanel.SetCursor();
                        break;
                    case CursorStatus.Eraser:
                        DesignPanel.SetEraser();
                        break;
                    default:
                        break;
                }
                // The open flags are set only after the board is configured, and the QA main view
                // is told to use this window as its owner.
                Constant.IsDesignPanelOpen = true;
                RalneNixHelper.IsWhiteBordOpen = true;
                RalneNixHelper.SetQaMainViewOwer(true, this);
                //不执行文字识别时，不设置识别区域，因为此功能会刷新已设置的状态
                if (DesignPanel.DialogAudioOCR.Visibility == Visibility.Visible)
                {
                    DesignPanel.BeginMonitor();
                }

                // Turns off three-finger gestures while the board is shown.
                ExScreenMessageTransfer.GetInstance().SendAllowThreeFinger(false);
            }
            catch
            {
            }

        }
        #endregion
        #region 导航条

        /// <summary>
        /// 摄像机
        /// </summary>
        private void CameraButton_Click(object sender, RoutedEventArgs e)
        {
            // Closes an open whiteboard directly, without the pen swap. The camera request is sent
            // only when the camera button is not already selected; clicking a selected camera
            // button does nothing more.
            try
            {
                if (Constant.IsDesignPanelOpen)
                {
                    DesignPanel.Visibility = Visibility.Hidden;
                    SetCursorStatus();
                    Constant.IsDesignPanelOpen = false;
                    RalneNixHelper.IsWhiteBordOpen = false;
                    RalneNixHelper.SetQaMainViewOwer(false);
                }
                if (!CameraButton.IsSelect)
                {
                    //调整到微直播进程操作
                    _microLecturerServer.Show((int)InteractionEvents.WINDOWAPI_CAMERA, "camera");
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// 系统设置
        /// </summary>
        private void sysSetButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CloseCustomPanel();
                CloseCoursePanel();
                CloseBtnClear();
                // Toggles the settings popup `Pop`. When opening, it is placed next to `DragThumb`
                // according to the toolbar's move direction and the thumb's height on screen.
                if (Pop.Visibility == Visibility.Hidden)
                {
                    double x = Canvas.GetLeft(DragThumb);
                    double y = Canvas.GetTop(DragThumb);

                    if (Constant.moveDirection == MoveDirection.leftToRight)
                    {

                        // For left-to-right layout with a thumb Top under 274: if the right drag
                        // area has width, Pop goes below the thumb, aligned to its left edge.
                        // Otherwise it sits to the right of the thumb at the same Top. At 274 or
                        // more it goes above instead.
                        if (y < 274)
                        {
                            if (GrdDragRight.ActualWidth > 0)
                            {
                                Pop.SetValue(Canvas.LeftProperty, x);
                                Pop.SetValue(Canvas.TopProperty, y + DragThumb.ActualHeight + 4);
                            }
                            else
                            {
                                Pop.SetValue(Canvas.LeftProperty, x + DragThumb.ActualWidth + 4);
                                Pop.SetValue(Canvas.TopProperty, y);
                            }
                        }
                        else
                        {
                            if (GrdDragRight.ActualWidth > 0)
                            {
                                Pop.SetValue(Canvas.LeftProperty, x);
                                Pop.SetValue(Canvas.TopProperty, y - Pop.ActualHeight - 4);
                            }
                            else
                            {
                                Pop.SetValue(Canvas.LeftProperty, x + DragThumb.ActualWidth + 4);
                                Pop.SetValue(Canvas.TopProperty, y);
                            }
                        }
                    }
                    else
                    {

                        if (y < 274)
                        {
                            if (GrdDragLeft.ActualWidth > 0)
                            {
                                // Right-aligns Pop with the thumb. Example: x=800, Pop width 300,
                                // thumb width 50 gives Left=550, so Pop's right edge is 850,
                                // matching the thumb's right edge.
                                Pop.SetValue(Canvas.LeftProperty, x - (Pop.ActualWidth - DragThumb.ActualWidth));
                                Pop.SetValue(Canvas.TopProperty, y + DragThumb.ActualHeight + 4);
                            }
                            else
                            {
                                Pop.SetValue(Canvas.LeftProperty, x - Pop.ActualWidth - 4);
                                Pop.SetValue(Canvas.TopProperty, y);
                            }
                        }
                        else
                        {
                            if (GrdDragLeft.ActualWidth > 0)
                            {
                                Pop.SetValue(Canvas.LeftProperty, x - (Pop.ActualWidth - DragThumb.ActualWidth));
                                Pop.SetValue(Canvas.TopProperty, y - Pop.ActualHeight - 4);
                            }
                            else
                            {
                                Pop.SetValue(Canvas.LeftProperty, x - Pop.ActualWidth - 4);
                                Pop.SetValue(Canvas.TopProperty, y);
                            }
                        }
                    }

                    Pop.Visibility = Visibility.Visible;
                    // Opening the settings popup also starts the shared 1800 ms auto-close
                    // countdown.
                    OpenCloseFunction(true);
                }
                else
                {
                    Pop.Visibility = Visibility.Hidden;
                }
            }
            catch
            {
            }

        }

        /// <summary>
        /// 登录
        /// </summary>
        private void LoginButton_Click(object sender, RoutedEventArgs e)
        {
            CloseSysSetPanel();
            CloseCustomPanel();
            CloseCoursePanel();
            CloseBtnClear();
            // Logs out only when both login buttons are selected. In every other case the pending
            // button name is cleared and the web login is shown.
            if (!LoginButton.IsSelect || !UserLoginButton.IsSelect)
            {
                Constant.ClickBtnName = "";
                WebLogin();
            }
            else
            {
                UserLogout(true);
            }
        }

        /// <summary>
        /// 桌面设置
        /// </summary>
        private void winSetButton_Click(object sender, RoutedEventArgs e)
        {
            CloseSysSetPanel();
            CloseCustomPanel();
            CloseCoursePanel();
            CloseBtnClear();
            // Each click creates a new, modeless settings window centred on this one.
            SysSet fs = new SysSet();
            fs.Owner = this;
            fs.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            fs.Show();
        }
        /// <summary>
        /// A multicast delegate that collects every caller's callback while the login window is
        /// open. It is cleared on success or when the window closes.
        /// </summary>
        private Action<WebCatUser, LoginResultParam> _loginCallback;

        /// <summary>
        /// 网页登录
        /// </summary>
        /// <param name="loginCallback">登录回调，需要在回调中写入LoginParam</param>
        public void WebLogin(Action<WebCatUser, LoginResultParam> loginCallback = null)
        {
            // Already logged in: the callback runs immediately with the first entry of
            // `Constant.Login_UserList` and no window is shown.
            if (Constant.LoginParam != null)
            {
                var _user = Constant.Login_UserList[0];
                loginCallback?.Invoke(_user, Constant.LoginParam);
                return;
            }
            // Combining with a null callback leaves the list unchanged, so calls without a
            // callback just show the window.
            _loginCallback += loginCallback;
            if (_login == null)
            {
                _login = new CefSharpLogin();
                _login.Owner = this;
                // Closing the window drops both the window and any pending callbacks, so the next
                // call builds a new window.
                _login.Closed += (sender, args) =>
                {
                    _login = null;
                    _loginCallback = null;
                };
                _login.LoginSuccess += async param =>
                {
                    // Copying and clearing the field before the await means each queued callback
                    // runs at most once. Callbacks added while `InitUserInfo` is pending stay in
                    // the field for a later success.
                    var callbacks = _loginCallback;
                    _loginCallback = null;
                    UserLoginServer userLoginServer = new UserLoginServer();
                    var _user = await userLoginServer.InitUserInfo(param);
                    DealLogin(_user);
                    // Callbacks receive the user from `InitUserInfo` and `Constant.LoginParam` as
                    // it stands after `DealLogin`.
                    callbacks?.Invoke(_user, Constant.LoginParam);
                };
                
            }
            // Shown, restored from minimised and activated on every call, so a repeat call brings
            // the existing login window to the front.
            _login.ShowWindow();
            _login.WindowState = WindowState.Normal;
            _login.Activate();
        }

        #endregion
    }
}
