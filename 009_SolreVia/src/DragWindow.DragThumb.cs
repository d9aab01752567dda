/*
 * Runs login-gated commands (OCR, ASR, course selection), loads or creates whiteboard pages after
 * a course is chosen, registers multi-finger touch, and drives the floating drag thumb that
 * carries the toolbar. The thumb handlers keep Constant.DragThumbLeft/Top and
 * Constant.moveDirection current. DragDelta clamps movement and picks the side the toolbar grids
 * open on. OpenToolBar and CloseToolBar read that shared direction once delayDealServer reports
 * back, and then reveal the matching grid. Course selection first ensures a login and lecturer
 * status, then updates the course title and may call DowndLoadPPTAndBoardContent, which always
 * ends by showing the design panel.
 */
using CefSharp;
using NAudio.Wave;
using Newtonsoft.Json;
using System;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using SolreVia.Common;
using SolreVia.Common.DoubleScreen;
using SolreVia.Common.MultiTouch;
using SolreVia.CustomControls;
using SolreVia.Enum;
using SolreVia.Server;
using SolreVia.ViewModel;
using RalneNix;
using RalneNix.Models;
using Window = System.Windows.Window;
using SolreVia.UserControls;
using Common.Model.Login;
using MicroLecturerLive.View;

namespace SolreVia
{
    /// <summary>
    /// DragWindow.xaml 的交互逻辑
    /// </summary>
    public partial class DragWindow : Window
    {
        /// <summary>
        /// ocr登录操作
        /// </summary>
        private void LoginAndOpenOCRASR(NeedLoginModule module)
        {
            //登录操作
            WebLogin(new System.Action<WebCatUser, LoginResultParam>((user, param) =>
            {
                // This runs when WebLogin invokes its callback. The module decides which window
                // opens on Constant.winCourseTest. Any other module value, or a null window, opens
                // nothing.
                switch (module)
                {
                    case NeedLoginModule.ocr:
                        Constant.winCourseTest?.OpenOCRWin();
                        break;
                    case NeedLoginModule.asr:
                        Constant.winCourseTest?.OpenASRWin();
                        break;
                }
            }));

        }

        /// <summary>
        /// 选择课程到白板
        /// </summary>
        private void SelectCourseForWiteBoard()
        {
            // With no stored login, the user logs in first and the callback's LoginResultParam is
            // checked. Otherwise the saved Constant.LoginParam is used. Either way, the course
            // window is reached directly only for a lecturer.
            if (Constant.Login_UserList.Count == 0)
            {
                WebLogin(new System.Action<WebCatUser, LoginResultParam>((user, param) =>
                {
                    if (CheckIsLecturer(param?.UserInfo))
                    {
                        OpenCourseSelectWinForWhiteBoard();
                    }
                    else
                    {
                        // A non-lecturer goes through the apply-lecturer window, which receives
                        // the course-window opener as its continuation.
                        OpenApplyLecturerWindow(param, () =>
                        {
                            OpenCourseSelectWinForWhiteBoard();
                        });
                    }
                }));
            }
            else
            {
                if (CheckIsLecturer(Constant.LoginParam.UserInfo))
                {
                    OpenCourseSelectWinForWhiteBoard();
                }
                else
                {
                    OpenApplyLecturerWindow(Constant.LoginParam, () =>
                    {
                        OpenCourseSelectWinForWhiteBoard();
                    });
                }
            }
        }

        /// <summary>
        /// 选择课程
        /// </summary>
        private void SelectCourseForCourseTest()
        {
            // Uses the same login and lecturer gate as SelectCourseForWiteBoard. The final step
            // opens the course dialog on Constant.winCourseTest, which does nothing if that window
            // is null.
            if (Constant.Login_UserList.Count == 0)
            {
                WebLogin(new System.Action<WebCatUser, LoginResultParam>((user, param) =>
                {
                    if (CheckIsLecturer(param?.UserInfo))
                    {
                        Constant.winCourseTest?.OpenCourseSelectDialog();
                    }
                    else
                    {
                        OpenApplyLecturerWindow(param, () =>
                        {
                            Constant.winCourseTest?.OpenCourseSelectDialog();
                        });
                    }
                }));
            }
            else
            {
                if (CheckIsLecturer(Constant.LoginParam.UserInfo))
                {
                    Constant.winCourseTest?.OpenCourseSelectDialog();
                }
                else
                {
                    OpenApplyLecturerWindow(Constant.LoginParam, () =>
                    {
                        Constant.winCourseTest?.OpenCourseSelectDialog();
                    });
                }

            }
        }

        /// <summary>
        /// 打开课程选择页面 已登录
        /// </summary>
        private void OpenCourseSelectWin()
        {
            // The selection callback is moved onto the window's dispatcher before touching
            // DesignPanel controls, because WPF elements may only be changed on their owning
            // thread.
            RalneNixHelper.OpenCourseClassSelectForLogin(this, (selectCourseClassInfo) =>
             {
                 this.Dispatcher.Invoke(() =>
                 {
                     DesignPanel.CourseNameTitle.Visibility = System.Windows.Visibility.Visible;
                     DesignPanel.txtKnowledgeName.ToolTip = selectCourseClassInfo.CourseChapterStr;
                     // Titles longer than 20 characters show their first 20 followed by "...". For
                     // example, a 26-character title shows 20 characters plus the ellipsis, while
                     // the tooltip keeps the full text.
                     if (selectCourseClassInfo.CourseChapterStr.Length > 20)
                     {
                         DesignPanel.txtKnowledgeName.Text = selectCourseClassInfo.CourseChapterStr.Substring(0,20)+"...";
                     }
                     else
                     {
                         DesignPanel.txtKnowledgeName.Text = selectCourseClassInfo.CourseChapterStr;
                     }
                        
                     //如果开启了课堂,就下载并依次显示白板,课件。
                     if (selectCourseClassInfo.IsOpenCourse)
                     {
                         // This call is not awaited, so the download continues after this callback
                         // returns and shows the panel when it finishes.
                         DowndLoadPPTAndBoardContent();
                     }
                 });
             });
        }

        /// <summary>
        /// 打开课程选择页面 白板
        /// </summary>
        private void OpenCourseSelectWinForWhiteBoard()
        {
            // Handles the title the same way as OpenCourseSelectWin, but opens the whiteboard-mode
            // selection dialog.
            RalneNixHelper.OpenCourseClassSelectForWhiteBoard(this, (selectCourseClassInfo) =>
            {
                this.Dispatcher.Invoke(() =>
                {
                    DesignPanel.CourseNameTitle.Visibility = System.Windows.Visibility.Visible;
                    DesignPanel.txtKnowledgeName.ToolTip = selectCourseClassInfo.CourseChapterStr;
                    if (selectCourseClassInfo.CourseChapterStr.Length > 20)
                    {
                        DesignPanel.txtKnowledgeName.Text = selectCourseClassInfo.CourseChapterStr.Substring(0, 20) + "...";
                    }
                    else
                    {
                        DesignPanel.txtKnowledgeName.Text = selectCourseClassInfo.CourseChapterStr;
                    }

                    //下载班级的白板笔记。依次显示白板。
                    if (selectCourseClassInfo.IsOpenCourse)
                    {
                        DowndLoadPPTAndBoardContent();
                    }
                });
            });
        }

        private async Task DowndLoadPPTAndBoardContent()
        {
            //下载对应的白板截图.下载对应的PPT文件.下载完成后依次显示白板。
            CourseServer courseServer = new CourseServer();
            // Downloads the board content and slides for RalneNixHelper.curKnowledge. The boolean
            // result picks between loading the downloaded pages and starting a blank board.
            Task<bool> downTask = courseServer.DowndLoadPPTAndBoardContent(RalneNixHelper.curKnowledge);
            bool isDownloadBoard = await downTask;
            // The result is applied on the UI thread because DesignPanel is changed here.
            this.Dispatcher.Invoke(() =>
            {
                // On success the panel takes its folder and page total from Constant.designInkPath
                // and Constant.DesigenPanelTotlePage, opens page 1, and then loads that page's
                // data.
                if (isDownloadBoard)
                {
                    //加载白板临时图片,并显示临时图片
                    DesignPanel.SetPath(Constant.designInkPath);
                    DesignPanel.totalPage = Constant.DesigenPanelTotlePage;
                    DesignPanel.LoadPageIndex(1);
                    DesignPanel.LoadPageData(false);
                }
                else
                {
                    //清除现有的白板场景,设置路径,置为空白白板.
                    DateTime time = DateTime.Now;
                    // Builds a new folder under the roaming application-data directory, one per
                    // day and inside it one per time of day. TimeSpan format "hhmmss" has no
                    // separators, so 09:05:03 becomes 090503.
                    Constant.designInkPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"ElleTia\MicroLecturer\WhitePanelInk", time.Date.ToString("yyyy-MM-dd"), time.TimeOfDay.ToString("hhmmss"));
                    DesignPanel.SetPath(Constant.designInkPath);
                    // Directory.CreateDirectory does nothing if the folder already exists.
                    Directory.CreateDirectory(Constant.designInkPath);
                    // Resets both the panel and the shared page total to a single page, then page
                    // 1 is opened and cleared.
                    DesignPanel.totalPage = Constant.DesigenPanelTotlePage = 1;
                    DesignPanel.LoadPageIndex(1);
                    DesignPanel.ClearAll();
                }
                ShowDesignPanel();
            });
        }

        /// <summary>
        /// 注册手指触控
        /// </summary>
        private void RegisterFingerTouch()
        {
            //注册一个手指进来后的回调
            MultiTouchHelper.GetInstance().AddTwoFingerCheck(this, BrInk, () =>
            {
                // The helper receives getters rather than values, so each read sees the previous
                // and current status as they are when the helper calls it.
                return Constant.preStatus;
            }, () =>
            {
                return Constant.curStatus;
            }, SetPencil, SetCursorStatus, (status) =>
            {
                _viewModel.BubbleModel.Show(status);
            }, () =>
            {
                // Visibility is read through Dispatcher.Invoke so this check also works when
                // called from a non-UI thread. A collapsed ink layer returns false.
                return this.Dispatcher.Invoke(() =>
                {
                    if (ink.Visibility == Visibility.Collapsed)
                    {
                        return false;
                    }
                    return true;
                });
            }, () =>
            {
                // Returns the design panel's ink canvas while Constant.IsDesignPanelOpen is set,
                // and the main window's ink canvas otherwise. Both canvases are also passed
                // directly as the last two arguments.
                if (Constant.IsDesignPanelOpen)
                {
                    return DesignPanel.ink;
                }
                else
                {
                    return ink;
                }
            }, DesignPanel.ink, ink);
            //告诉另一个屏幕，当前屏的账号不支持移动窗体 === 把这个值置为true
            ExScreenMessageTransfer.GetInstance().SendNotSupportMoveWindow(this, true);
            ExScreenMessageTransfer.GetInstance().SendAllowThreeFinger(true); //告诉另一个屏幕白板支持三指操作

        }

        //////////////////////////白板小工具栏事件开始
        /// <summary>
        /// 关闭白板上的所有自定义面板
        /// </summary>
        public void CloseMorePannel()
        {
            CloseCustomPanel();
            CloseCoursePanel();
            CloseSysSetPanel();
            CloseBtnClear();
        }


        private void DragThumb_OnMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                System.Console.WriteLine("左键按下");
                // The position is recorded first because the same shared values drive the grid
                // placement below and OpenToolBar on release.
                Constant.DragThumbLeft = Canvas.GetLeft(DragThumb);
                Constant.DragThumbTop = Canvas.GetTop(DragThumb);
                // The toolbar opens vertically when the thumb lies past the left or right screen
                // edge. Otherwise it opens horizontally toward the screen centre.
                if (Constant.DragThumbLeft < 0 || SystemParameters.PrimaryScreenWidth - DragThumb.ActualWidth - Constant.DragThumbLeft < 0) //上下边到屏幕的边了
                {
                    // In the upper half of the drag canvas the grid opens downward, 62 px below
                    // the thumb's top. In the lower half it opens upward.
                    if (Constant.DragThumbTop < DragCanvas.ActualHeight / 2)
                    {
                        Constant.moveDirection = MoveDirection.topToBotton;
                        Canvas.SetLeft(GrdDragButton, Constant.DragThumbLeft);
                        Canvas.SetTop(GrdDragButton, Constant.DragThumbTop + 62);
                    }
                    else
                    {
                        Constant.moveDirection = MoveDirection.bottonToTop;
                        if (this.GrdDragTop.DesiredSize.Height > 0)
                        {
                            // Places the grid so its bottom sits 2 px below the thumb's top. For
                            // example, thumb top 800 and grid height 300 give 502. An unmeasured
                            // grid (height 0) is placed at the thumb's top plus 2.
                            Canvas.SetTop(GrdDragTop, Constant.DragThumbTop + 2 - GrdDragTop.DesiredSize.Height);
                        }
                        else
                        {
                            Canvas.SetTop(GrdDragTop, Constant.DragThumbTop + 2);
                        }

                        Canvas.SetLeft(GrdDragTop, Constant.DragThumbLeft);
                    }

                }
                else if (Constant.DragThumbLeft < System.Windows.SystemParameters.PrimaryScreenWidth / 2) //中线左边
                {
                    // Left of the midline the grid opens rightward. For example, on a 1920-wide
                    // screen a thumb at 500 puts GrdDragRight at 552.
                    Constant.moveDirection = MoveDirection.leftToRight;
                    Canvas.SetLeft(GrdDragRight, Constant.DragThumbLeft + 52);
                    Canvas.SetTop(GrdDragRight, Constant.DragThumbTop);
                }
                else //中线右边
                {
                    Constant.moveDirection = MoveDirection.rightToLeft;
                    if (this.GrdDragLeft.DesiredSize.Width > 0)
                    {
                        // Right of the midline the grid's right edge meets the thumb's left edge.
                        // For example, a thumb at 1500 with a 400-wide grid gives 1100.
                        Canvas.SetLeft(GrdDragLeft, Constant.DragThumbLeft - GrdDragLeft.DesiredSize.Width);
                    }
                    else
                    {
                        Canvas.SetLeft(GrdDragLeft, Constant.DragThumbLeft);
                    }
                    Canvas.SetTop(GrdDragLeft, Constant.DragThumbTop);
                }

            }
            catch
            {

            }

        }

        private void DragThumb_OnMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                System.Console.WriteLine("左键放开");
                // Re-reads the position and opens the toolbar in whichever direction the last
                // press or drag chose.
                Constant.DragThumbLeft = Canvas.GetLeft(DragThumb);
                Constant.DragThumbTop = Canvas.GetTop(DragThumb);
                OpenToolBar();
            }
            catch
            {

            }
        }


        private void DragThumb_PreviewMouseRightButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // A right-button release acts like a click on sysSetButton. The handler is called
            // directly with a null sender and null args.
            sysSetButton_Click(null, null);

        }

        private void DragThumb_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            System.Console.WriteLine("开始移动");
            try
            {
                // Records the start position before CloseToolBar, whose delayed callback reads
                // these shared values.
                Constant.DragThumbLeft = Canvas.GetLeft(DragThumb);
                Constant.DragThumbTop = Canvas.GetTop(DragThumb);
                CloseToolBar();
            }
            catch
            {
            }
        }

        private void DragThumb_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            try
            {
                System.Console.WriteLine("移动停止");
                // Stores the final position so the next press or release starts from where the
                // drag ended.
                Constant.DragThumbLeft = Canvas.GetLeft(DragThumb);
                Constant.DragThumbTop = Canvas.GetTop(DragThumb);
            }
            catch
            {
            }
        }

        private void DragThumb_OnDragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            try
            {
                // Clamps the new left to the range 0 to (screen width − thumb width). For example,
                // a 60-wide thumb at 1880 on a 1920 screen with a +50 change gives 1930, which is
                // clamped to 1860.
                double moveX = Canvas.GetLeft(DragThumb) + e.HorizontalChange;
                if (moveX < 0)
                {
                    moveX = 0;
                }
                else if (moveX + DragThumb.ActualWidth > SystemParameters.PrimaryScreenWidth)
                {
                    moveX = SystemParameters.PrimaryScreenWidth - DragThumb.ActualWidth;
                }
                Canvas.SetLeft(DragThumb, moveX);
                // Vertical bounds use the drag canvas's set Height, not the screen height.
                double moveY = Canvas.GetTop(DragThumb) + e.VerticalChange;
                if (moveY < 0)
                {
                    moveY = 0;
                }
                else if (moveY + DragThumb.ActualHeight > DragCanvas.Height)
                {
                    moveY = DragCanvas.Height - DragThumb.ActualHeight;
                }
                Canvas.SetTop(DragThumb, moveY);
                // The settings button follows the thumb at a fixed offset of 45 px on both axes.
                Canvas.SetLeft(sysSetButton, moveX + 45);
                Canvas.SetTop(sysSetButton, moveY + 45);

                Constant.DragThumbLeft = moveX;
                Constant.DragThumbTop = moveY;
                // All four toolbar grids stay hidden while dragging; only their positions are
                // updated below.
                this.GrdDragLeft.Visibility = Visibility.Hidden;
                this.GrdDragButton.Visibility = Visibility.Hidden;
                this.GrdDragTop.Visibility = Visibility.Hidden;
                GrdDragRight.Visibility = Visibility.Hidden;
                // Repeats the mouse-down side selection on every move, so moveDirection and the
                // grid positions stay current.
                if (Constant.DragThumbLeft < 0 || SystemParameters.PrimaryScreenWidth - DragThumb.ActualWidth - Constant.DragThumbLeft < 0)
                {//上下边到屏幕的边了
                    if (Constant.DragThumbTop < DragCanvas.ActualHeight / 2)
                    {
                        Constant.moveDirection = MoveDirection.topToBotton;
                        Canvas.SetLeft(GrdDragButton, Constant.DragThumbLeft);
                        Canvas.SetTop(GrdDragButton, Constant.DragThumbTop + 62);
                    }
                    else
                    {
                        Constant.moveDirection = MoveDirection.bottonToTop;
                        Canvas.SetLeft(GrdDragTop, Constant.DragThumbLeft);
                        double toBoundY = 0;
                        if (this.GrdDragTop.DesiredSize.Height > 0)
                        {
                            toBoundY = Constant.DragThumbTop + 2 - this.GrdDragTop.DesiredSize.Height;
                        }
                        else
                        {
                            toBoundY = Constant.DragThumbTop + 2;
                        }

                        // A zero-length animation sets Canvas.Top. With the default HoldEnd fill
                        // it keeps To, and an animated value outranks a local SetTop, so this
                        // positions the grid even if an earlier animation still holds the
                        // property.
                        DoubleAnimation animationTop = new DoubleAnimation()
                        {
                            From = Canvas.GetTop(this.GrdDragTop),
                            To = toBoundY,
                            Duration = TimeSpan.FromMilliseconds(0)
                        };
                        GrdDragTop.BeginAnimation(Canvas.TopProperty, animationTop);

                    }

                }
                else if (Constant.DragThumbLeft < System.Windows.SystemParameters.PrimaryScreenWidth / 2)
                {
                    Constant.moveDirection = MoveDirection.leftToRight;
                    Canvas.SetLeft(GrdDragRight, Constant.DragThumbLeft + 52);
                    Canvas.SetTop(GrdDragRight, Constant.DragThumbTop);
                    // ToobarGrd is moved to the thumb's left edge by a zero-length animation and
                    // aligned with its top.
                    double x = 0;
                    x = Constant.DragThumbLeft;
                    DoubleAnimation animation = new DoubleAnimation()
                    {
                        From = Canvas.GetLeft(ToobarGrd),
                        To = x,
                        Duration = TimeSpan.FromMilliseconds(0)
                    };
                    ToobarGrd.BeginAnimation(Canvas.LeftProperty, animation);
                    Canvas.SetTop(ToobarGrd, Constant.DragThumbTop);
                }
                else
                {
                    Constant.moveDirection = MoveDirection.rightToLeft;
                    double toBoundX = 0;
                    if (this.GrdDragLeft.DesiredSize.Width > 0)
                    {
                        toBoundX = Constant.DragThumbLeft - this.GrdDragLeft.DesiredSize.Width;
                    }
                    else
                    {
                        toBoundX = Constant.DragThumbLeft;
                    }
                    // GrdDragLeft is positioned the same way as on mouse down, but through a held
                    // zero-length animation.
                    DoubleAnimation animationLeft = new DoubleAnimation()
                    {
                        From = Canvas.GetLeft(GrdDragLeft),
                        To = toBoundX,
                        Duration = TimeSpan.FromMilliseconds(0)
                    };
                    GrdDragLeft.BeginAnimation(Canvas.LeftProperty, animationLeft);
                    Canvas.SetTop(GrdDragLeft, Constant.DragThumbTop);

                    // ToobarGrd is placed so its right edge sits 52 px past the thumb's left. For
                    // example, a thumb at 1500 with a 400-wide toolbar gives 1152. A toolbar 52 px
                    // wide or narrower stays at the thumb's left.
                    double x = 0;
                    if (this.ToobarGrd.DesiredSize.Width > 52)
                    {
                        x = Constant.DragThumbLeft - this.ToobarGrd.DesiredSize.Width + 52;
                    }
                    else
                    {
                        x = Constant.DragThumbLeft;
                    }

                    DoubleAnimation animation = new DoubleAnimation()
                    {
                        From = Canvas.GetLeft(ToobarGrd),
                        To = x,
                        Duration = TimeSpan.FromMilliseconds(0)
                    };

                    ToobarGrd.BeginAnimation(Canvas.LeftProperty, animation);
                    Canvas.SetTop(ToobarGrd, Constant.DragThumbTop);
                }

            }
            catch
            {

            }

        }

        #region ProgressBar拖动
        private void BtnPPTTool_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            // Left is clamped to the primary screen as for the drag thumb.
            double moveX = Canvas.GetLeft(BtnPPTTool) + e.HorizontalChange;
            if (moveX < 0)
            {
                moveX = 0;
            }
            else if (moveX + BtnPPTTool.ActualWidth > SystemParameters.PrimaryScreenWidth)
            {
                moveX = SystemParameters.PrimaryScreenWidth - BtnPPTTool.ActualWidth;
            }
            Canvas.SetLeft(BtnPPTTool, moveX);
            double moveY = Canvas.GetTop(BtnPPTTool) + e.VerticalChange;
            if (moveY < 0)
            {
                moveY = 0;
            }
            else if (moveY + BtnPPTTool.ActualHeight > DragCanvas.Height)
            {
                moveY = DragCanvas.Height - BtnPPTTool.ActualHeight;
            }
            // Top is set so the tool sits at the bottom of the drag canvas, so only the horizontal
            // move takes effect.
            Canvas.SetTop(BtnPPTTool, DragCanvas.Height - BtnPPTTool.ActualHeight);
        }
        #endregion


        /// <summary>
        /// 关闭工具栏
        /// </summary>
        private void CloseToolBar()
        {
            try
            {
                // Closes the same four panels as CloseMorePannel.
                CloseCustomPanel();
                CloseCoursePanel();
                CloseSysSetPanel();
                CloseBtnClear();

                // Layout is updated so sizes such as ActualWidth are current when the delayed
                // callback checks them.
                DragCanvas.UpdateLayout();
                delayDealServer.DelayDeal(20);
                // The callback runs on the UI thread and acts only when DelayDeal reports isOK.
                delayDealServer.M_Action_Progress = (isOK) =>
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        if (isOK)
                        {
                            // Shows the grid for the current moveDirection, animating it only if
                            // it already has a size. Horizontal grids get width 322 while
                            // Constant.IsRecord is set and 260 otherwise; vertical ones get 358 or
                            // 302. Each Show call also receives 200.
                            switch (Constant.moveDirection)
                            {
                                case MoveDirection.leftToRight:
                                    {
                                        GrdDragRight.Visibility = Visibility.Visible;
                                        if (this.GrdDragRight.ActualWidth > 0)
                                        {
                                            double doubleWidth = Constant.IsRecord ? 322 : 260;
                                            LeftToRightShow(GrdDragRight, doubleWidth, 200);
                                        }
                                        break;
                                    }
                                case MoveDirection.rightToLeft:
                                    {
                                        // The anchor point is the thumb's top-left. The upward
                                        // case shifts it 2 px down, matching the placement on
                                        // mouse down.
                                        Point p = new Point(Constant.DragThumbLeft, Constant.DragThumbTop);
                                        GrdDragLeft.Visibility = Visibility.Visible;
                                        if (this.GrdDragLeft.ActualWidth > 0)
                                        {
                                            double doubleWidth = Constant.IsRecord ? 322 : 260;
                                            RightToLeftShow(GrdDragLeft, doubleWidth, p, 200);
                                        }
                                    };
                                    break;
                                case MoveDirection.bottonToTop:
                                    {
                                        Point p = new Point(Constant.DragThumbLeft, Constant.DragThumbTop + 2);
                                        GrdDragTop.Visibility = Visibility.Visible;
                                        if (this.GrdDragTop.ActualHeight > 0)
                                        {
                                            double doubleWidth = Constant.IsRecord ? 358 : 302;
                                            BottomToTopShow(GrdDragTop, doubleWidth, p, 200);
                                        }
                                    }
                                    break;
                                case MoveDirection.topToBotton:
                                    GrdDragButton.Visibility = Visibility.Visible;
                                    if (GrdDragButton.ActualHeight > 0)
                                    {
                                        double doubleWidth = Constant.IsRecord ? 358 : 302;
                                        TopToBottomShow(GrdDragButton, doubleWidth, 200);
                                    }
                                    break;

                            }
                        }
                    });
                };
                OpenCloseFunction(false);
            }
            catch
            {

            }
        }
        /// <summary>
        /// 打开工具栏
        /// </summary>
        private void OpenToolBar()
        {
            try
            {
                // Follows the same delayed, dispatcher-bound flow as CloseToolBar, except that the
                // matching grid is always animated without a size check.
                DragCanvas.UpdateLayout();
                delayDealServer.DelayDeal(20);
                delayDealServer.M_Action_Progress = (isOK) =>
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        if (isOK)
                        {
                            switch (Constant.moveDirection)
                            {
                                case MoveDirection.leftToRight:
                                    {
                                        GrdDragRight.Visibility = Visibility.Visible;
                                        // DragThumb.Tag records the open side: 0 for rightward and
                                        // 1 for leftward, while _sb_Completed sets 2. The vertical
                                        // cases leave Tag unchanged.
                                        DragThumb.Tag = 0;
                                        double doubleWidth = Constant.IsRecord ? 322 : 260;
                                        LeftToRightShow(GrdDragRight, doubleWidth, 200);
                                        break;
                                    }
                                case MoveDirection.rightToLeft:
                                    {

                                        Point p = new Point(Constant.DragThumbLeft, Constant.DragThumbTop);
                                        GrdDragLeft.Visibility = Visibility.Visible;
                                        DragThumb.Tag = 1;
                                        double doubleWidth = Constant.IsRecord ? 322 : 260;
                                        RightToLeftShow(GrdDragLeft, doubleWidth, p, 200);
                                    }
                                    break;
                                case MoveDirection.bottonToTop:
                                    {
                                        Point p = new Point(Constant.DragThumbLeft, Constant.DragThumbTop + 2);
                                        GrdDragTop.Visibility = Visibility.Visible;
                                        double doubleWidth = Constant.IsRecord ? 358 : 302;
                                        BottomToTopShow(GrdDragTop, doubleWidth, p, 200);
                                    }
                                    break;
                                case MoveDirection.topToBotton:
                                    GrdDragButton.Visibility = Visibility.Visible;
                                    {
                                        double doubleWidth = Constant.IsRecord ? 358 : 302;
                                        TopToBottomShow(GrdDragButton, doubleWidth, 200);
                                        break;
                                    }
                            }
                        }
                    });
                };
            }
            catch
            {

            }
        }

        private void _sb_Completed(object sender, EventArgs e)
        {
            // When isCloseToobar is set, Tag becomes 2, and OpenCloseFunctionDragThumb(true) runs
            // only if isThumpMouseLeave is also set.
            if (isCloseToobar)
            {
                DragThumb.Tag = 2;
                if (isThumpMouseLeave)
                {
                    OpenCloseFunctionDragThumb(true);
                }
            }
            // The flag is always cleared, so a later completion takes the branch above only if
            // isCloseToobar is set again.
            isCloseToobar = false;
        }

        ////////////////////////白板小工具栏事件结束

    }
}
