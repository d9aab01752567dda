/*
 * Mirrors the main ink canvas onto a second presentation window on an extended display, and
 * handles the canvas's pointer, stylus, selection and toolbar events. ShowSecondScreen creates or
 * updates the shared window held in Constant.wSecondPreScreen, in either a "next screen" mode or a
 * "same content" mode chosen by two toggle buttons. Live strokes are copied while they are drawn
 * and replaced with a full clone once they are collected or erased. Media items are synced either
 * by saving the page XML and reloading it after a short delay, or by forwarding single item
 * operations when Constant.IsShowSameContent is set. The file also covers course opening with
 * unsaved-content prompts, removal of canvas children and the download loading indicator.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using SolreVia.Common.MobileFileUpload;
using RalneNix;
using SolreVia.Common;
using SolreVia.CustomControls;
using SolreVia.Enum;
using SolreVia.Model;
using SolreVia.Server;
using Brush = System.Windows.Media.Brush;
using ColorConverter = System.Windows.Media.ColorConverter;
using Color = System.Windows.Media.Color;
using Clipboard = System.Windows.Clipboard;
using Screen = System.Windows.Forms.Screen;

namespace SolreVia.UserControls
{
    /// <summary>
    /// 分屏操作面板
    /// </summary>
    public partial class DesigenPanelControl : UserControl, IShowDownloadLoading
    {
        #region 点亮

        /// <summary>
        /// 显示第二屏备课屏
        /// </summary>
        private void ShowSecondScreen()
        {
            // Any exception here, including a failed window creation or page load, is swallowed,
            // so the second screen simply stays as it was.
            try
            {
                // Nothing happens on a single monitor; the second window is only created or
                // updated when at least two screens are attached.
                if (Screen.AllScreens.Length > 1)
                {
                    if (Constant.wSecondPreScreen != null)
                    {
                        // With an existing window, the "next screen" toggle takes priority over
                        // the "same content" mode below.
                        if (ShowSecondNextScreenButton.IsSelect)
                        {
                            //播放下一屏
                            Constant.wSecondPreScreen.CurrentPageNum = _curPage - 1;
                            // The page is set to one less than the current page, and 0 is treated
                            // as a special case. With _curPage of 1 the value is 0, so it is reset
                            // to 1 and the current strokes are copied. With _curPage of 3 the
                            // value is 2, and that page is loaded instead.
                            if (Constant.wSecondPreScreen.CurrentPageNum == 0)
                            {
                                Constant.wSecondPreScreen.CurrentPageNum = _curPage;
                                //打开白板批注窗体时，复制当前批注内容
                                Constant.wSecondPreScreen.ink.Strokes.Clear();
                                // Cloning gives the second canvas its own stroke objects, so later
                                // edits on one canvas do not change the other.
                                Constant.wSecondPreScreen.ink.Strokes.Add(this.ink.Strokes.Clone());
                                SetTwoScreenSameContent();
                            }
                            else
                            {
                                // This loads the page held in CurrentPageNum, which is one less
                                // than the current page here.
                                Constant.wSecondPreScreen.LoadPageData();
                            }
                        }
                        else
                        {
                            //应用当前页
                            Constant.wSecondPreScreen.CurrentPageNum = _curPage;
                            Constant.wSecondPreScreen.ink.Strokes.Clear();
                            Constant.wSecondPreScreen.ink.Strokes.Add(this.ink.Strokes.Clone());
                            // The strokes are copied directly. Media items are synced through the
                            // saved page XML, and that step only runs while the same-content
                            // button is selected.
                            SetTwoInkSameXmlData();
                        }
                    }
                    else
                    {
                        // With no window yet, one is created only if one of the two modes is
                        // selected. If neither is selected, nothing is shown.
                        if (ShowSecondNextScreenButton.IsSelect)
                        {
                            Constant.wSecondPreScreen = new SecondPreScreen();
                            // When the second window closes, both mode buttons and the shared
                            // same-content flag are reset on the UI thread, and screenimg.Tag goes
                            // back to 0. This keeps the toolbar state in line with the closed
                            // window.
                            Constant.wSecondPreScreen.M_Action_CloseWin = isClose =>
                            {
                                Dispatcher.Invoke(new Action(() =>
                                {
                                    try
                                    {
                                        ShowSecondNextScreenButton.IsSelect = false;
                                        ShowSecondSameScreenButton.IsSelect = false;
                                        Constant.IsShowSameContent = false;
                                        screenimg.Tag = 0;
                                    }
                                    catch { }
                                }));
                            };
                            // The window goes on whichever of the first two screens is not
                            // primary.
                            if (Screen.AllScreens[0].Primary)
                            {
                                // The left edge is nudged one scaled unit toward the origin. With
                                // ExtendScreenDpi of 1, a secondary screen at Left 1920 gives
                                // 1919, and one at -1920 gives -1919. Top is multiplied by the
                                // same factor.
                                if (Screen.AllScreens[1].Bounds.Left > 0)
                                {
                                    Constant.wSecondPreScreen.Left = Screen.AllScreens[1].Bounds.Left - 1 * Constant.ExtendScreenDpi;
                                }
                                else
                                {
                                    Constant.wSecondPreScreen.Left = Screen.AllScreens[1].Bounds.Left + 1 * Constant.ExtendScreenDpi;
                                }
                                Constant.wSecondPreScreen.Top = Screen.AllScreens[1].Bounds.Top * Constant.ExtendScreenDpi;
                            }
                            else
                            {
                                // This mirrors the branch above with the indices swapped, for when
                                // screen 0 is the secondary display.
                                if (Screen.AllScreens[0].Bounds.Left > 0)
                                {
                                    Constant.wSecondPreScreen.Left = Screen.AllScreens[0].Bounds.Left - 1 * Constant.ExtendScreenDpi;
                                }
                                else
                                {
                                    Constant.wSecondPreScreen.Left = Screen.AllScreens[0].Bounds.Left + 1 * Constant.ExtendScreenDpi;
                                }

                                Constant.wSecondPreScreen.Top = Screen.AllScreens[0].Bounds.Top * Constant.ExtendScreenDpi;
                            }

                            // The window is shown before its page and strokes are set, so the
                            // loading below runs on a window that is already visible.
                            Constant.wSecondPreScreen.Show();

                            Constant.wSecondPreScreen.CurrentPageNum = _curPage - 1;
                            if (Constant.wSecondPreScreen.CurrentPageNum == 0)
                            {
                                Constant.wSecondPreScreen.CurrentPageNum = _curPage;
                                //打开白板批注窗体时，复制当前批注内容
                                Constant.wSecondPreScreen.ink.Strokes.Clear();
                                Constant.wSecondPreScreen.ink.Strokes.Add(this.ink.Strokes.Clone());
                                SetTwoScreenSameContent();
                            }
                            else
                            {
                                Constant.wSecondPreScreen.LoadPageData();
                            }
                        }
                        else if (ShowSecondSameScreenButton.IsSelect)
                        {
                            // Same-content mode builds the window with the same close callback as
                            // the next-screen branch.
                            Constant.wSecondPreScreen = new SecondPreScreen();
                            Constant.wSecondPreScreen.M_Action_CloseWin = isClose =>
                            {
                                Dispatcher.Invoke(new Action(() =>
                                {
                                    try
                                    {
                                        ShowSecondNextScreenButton.IsSelect = false;
                                        ShowSecondSameScreenButton.IsSelect = false;
                                        Constant.IsShowSameContent = false;
                                        screenimg.Tag = 0;
                                    }
                                    catch { }
                                }));
                            };
                            // Unlike next-screen mode, this placement uses the raw screen bounds
                            // with no ExtendScreenDpi adjustment.
                            if (Screen.AllScreens[0].Primary)
                            {
                                Constant.wSecondPreScreen.Left = Screen.AllScreens[1].Bounds.Left;
                                Constant.wSecondPreScreen.Top = Screen.AllScreens[1].Bounds.Top;
                            }
                            else
                            {
                                Constant.wSecondPreScreen.Left = Screen.AllScreens[0].Bounds.Left;
                                Constant.wSecondPreScreen.Top = Screen.AllScreens[0].Bounds.Top;
                            }
                            Constant.wSecondPreScreen.Show();
                            //应用当前页
                            Constant.wSecondPreScreen.CurrentPageNum = _curPage;
                            Constant.wSecondPreScreen.ink.Strokes.Clear();
                            Constant.wSecondPreScreen.ink.Strokes.Add(this.ink.Strokes.Clone());
                            SetTwoInkSameXmlData();
                        }
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// 设置第二屏幕与当前编辑屏幕的内容一致
        /// </summary>
        private void SetTwoScreenSameContent()
        {
            // The server object is created lazily and reused by both sync helpers.
            if (designPanelServer == null)
            {
                designPanelServer = new DesigenPanelServer();
            }
            // The callback below is assigned on every call, replacing the previous one. When it
            // fires, it switches to the UI thread and reloads the XML for whatever _curPage is at
            // that moment.
            designPanelServer.DelayDeal(40);
            designPanelServer.M_Action_DelayDeal = value =>
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    Constant.wSecondPreScreen.CurrentPageNum = _curPage;
                    Constant.wSecondPreScreen.LoadPageXmlData();
                }));
            };
        }

        /// <summary>
        /// 设置第二屏的Xml数据与第一屏的Xml数据一样（一屏执行笔迹，一屏执行多媒体）
        /// </summary>
        private void SetTwoInkSameXmlData()
        {
            // This only runs in same-content mode with an open second window; otherwise the call
            // does nothing.
            if (Constant.wSecondPreScreen != null && ShowSecondSameScreenButton.IsSelect)
            {
                // The current page is saved first, for example page 3 to 3.xml under _path. This
                // way the file is already written before the second screen reloads XML for that
                // page number after the 40 ms delay.
                string xmlPath = System.IO.Path.Combine(_path, _curPage + ".xml");
                SaveXmlFile(xmlPath);
                if (designPanelServer == null)
                {
                    designPanelServer = new DesigenPanelServer();
                }
                designPanelServer.DelayDeal(40);
                designPanelServer.M_Action_DelayDeal = value =>
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        Constant.wSecondPreScreen.CurrentPageNum = _curPage;
                        Constant.wSecondPreScreen.LoadPageXmlData();
                    }));
                };
            }
        }

        /// <summary>
        /// 应用批注数据到第二屏
        /// </summary>
        private void InkCanvaseItemAction()
        {
            #region 推送图片、音频与视频

            // These assignments replace any earlier handlers on the canvas, so this method only
            // needs to run once per canvas. Item add and rotate resync the whole page XML, while
            // the other events forward a single operation.
            ink.M_ItemAdd = isAdd =>
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    SetTwoInkSameXmlData();//T468378,在批注中添加视频后，与外屏不同步显示
                }));
            };

            ink.M_ImgItemRotate = isAdd =>
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    SetTwoInkSameXmlData();
                }));
            };

            // Play, click, move, resize and progress events are only forwarded when
            // Constant.IsShowSameContent is true. They are not gated on the button state.
            ink.M_VideoItemPlay=(itemId,isPlay)=>
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    if (Constant.wSecondPreScreen != null && Constant.IsShowSameContent)
                    {
                        Constant.wSecondPreScreen.VideoItemPlay(itemId, isPlay);
                    }
                }));
            };
            #endregion

            #region 点击媒体资源

            ink.M_ItemClick = (itemId, mediaType) =>
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    if (Constant.wSecondPreScreen != null && Constant.IsShowSameContent)
                    {
                        Constant.wSecondPreScreen.SelectItem(itemId, mediaType);
                    }
                }));
            };

            #endregion

            #region 移动媒体资源

            ink.M_ItemMove = (itemId, mediaType, left, top) =>
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    if (Constant.wSecondPreScreen != null && Constant.IsShowSameContent)
                    {
                        Constant.wSecondPreScreen.UpdateItemPosition(itemId, mediaType, left, top);
                    }
                }));
            };

            #endregion


            #region 缩放媒体资源


            ink.M_ItemReSize = (itemId, mediaType, width, height) =>
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    if (Constant.wSecondPreScreen != null && Constant.IsShowSameContent)
                    {
                        Constant.wSecondPreScreen.UpdateItemSize(itemId, mediaType, width, height);
                    }
                }));
            };

            #endregion

            #region 更新文字内容


            // This handler, unlike the others, calls the second screen directly without
            // marshalling through the dispatcher.
            ink.M_TextItemUpdate = (itemId, textContent, foreground, fontSize, fontFamily) =>
            {
                if (Constant.wSecondPreScreen != null && Constant.IsShowSameContent)
                {
                    Constant.wSecondPreScreen.TextItemUpdate(itemId, textContent, foreground, fontSize, fontFamily);
                }
            };

            #endregion

            #region 操作框
            // This places an operation panel just to the right of the first selected item. The
            // left edge is the item's left plus its actual width, plus a 4-unit gap, plus the
            // canvas's own offset. For example, an item at 100 with width 200 on a canvas at 0
            // gives 304.
            ink.M_ItemSelect = (isItemSelect, mediaType) =>
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    try
                    {
                        if (isItemSelect)
                        {
                            double left = 0;
                            double top = 0;
                            // Canvas.GetLeft and GetTop return NaN when no position has been set,
                            // so NaN is treated as 0.
                            double leftMargin = Canvas.GetLeft(ink);
                            if (double.IsNaN(leftMargin)) leftMargin = 0;
                            double topMargin = Canvas.GetTop(ink);
                            if (double.IsNaN(topMargin)) topMargin = 0;
                            // mediaType 0 reads SelectedTextItems, 1 reads SelectedItems and 2
                            // reads SelectedVideoItems. Any other value positions nothing. If the
                            // matching selection is empty, indexing it throws, the catch swallows
                            // the exception, and no panel is shown.
                            switch (mediaType)
                            {
                                case 0:
                                    left = InkCanvas.GetLeft(ink.SelectedTextItems.ToArray()[0]) +
                                           ink.SelectedTextItems.ToArray()[0].ActualWidth + 4 + leftMargin;
                                    top = InkCanvas.GetTop(ink.SelectedTextItems.ToArray()[0]) + topMargin;
                                    Canvas.SetLeft(TxtOpt, left);
                                    Canvas.SetTop(TxtOpt, top);
                                    TxtOpt.Visibility = System.Windows.Visibility.Visible;
                                    break;
                                case 1:
                                    left = InkCanvas.GetLeft(ink.SelectedItems.ToArray()[0]) +
                                           ink.SelectedItems.ToArray()[0].ActualWidth + 4 + leftMargin;
                                    top = InkCanvas.GetTop(ink.SelectedItems.ToArray()[0]) + topMargin;
                                    Canvas.SetLeft(BrdInkPanel, left);
                                    Canvas.SetTop(BrdInkPanel, top);

                                    // btnLightSet is moved to the same spot but kept collapsed.
                                    Canvas.SetLeft(btnLightSet, left);
                                    Canvas.SetTop(btnLightSet, top);
                                    btnLightSet.Visibility = Visibility.Collapsed;
                                    BrdInkPanel.Visibility = System.Windows.Visibility.Visible;
                                    break;
                                case 2:
                                    left = InkCanvas.GetLeft(ink.SelectedVideoItems.ToArray()[0]) +
                                           ink.SelectedVideoItems.ToArray()[0].ActualWidth + 4 + leftMargin;
                                    top = InkCanvas.GetTop(ink.SelectedVideoItems.ToArray()[0]) + topMargin;
                                    Canvas.SetLeft(MediaOpt, left);
                                    Canvas.SetTop(MediaOpt, top);
                                    MediaOpt.Visibility = System.Windows.Visibility.Visible;
                                    break;
                            }
                        }
                        else
                        {
                            // Deselecting hides all four panels, whatever the media type.
                            TxtOpt.Visibility = System.Windows.Visibility.Collapsed;
                            MediaOpt.Visibility = System.Windows.Visibility.Collapsed;
                            BrdInkPanel.Visibility = System.Windows.Visibility.Collapsed;
                            btnLightSet.Visibility = Visibility.Collapsed;
                        }
                    }
                    catch { }
                }));
            };
            #endregion

            #region 更新播放进度数据

            ink.M_VideoItemPlayUpdatePosition = (itemId, position) =>
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    if (Constant.wSecondPreScreen != null && Constant.IsShowSameContent)
                    {
                        Constant.wSecondPreScreen.VideoItemPlayUpdatePosition(itemId, position);
                    }
                }));
            };

            #endregion
        }
        #endregion

        #region 笔画点亮
        private void ink_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Pressing the mouse closes any open panel through the parent callback. It also
            // captures the current drawing attributes, which the stylus path uses later.
            M_Action_ClosePanel(true);
            drawAttr = ink.DefaultDrawingAttributes;
        }

        private void ink_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // Stylus-generated mouse events carry a StylusDevice and are skipped here, so pen
            // input is mirrored only by the stylus handlers and does not produce duplicate
            // strokes.
            if (Constant.wSecondPreScreen != null && ShowSecondSameScreenButton.IsSelect && ink.EditingMode == InkCanvasEditingMode.Ink && e.LeftButton == MouseButtonState.Pressed && e.StylusDevice == null)
            {
                endPoint = e.GetPosition(ink);
                // The first move creates a one-point stroke and adds that same instance to the
                // second canvas. Later moves append points to it, so the copy grows live as the
                // user draws.
                if (CopyStroke == null)
                {
                    StylusPointCollection points = new StylusPointCollection();
                    points.Add(new StylusPoint(endPoint.X, endPoint.Y));
                    CopyStroke = new Stroke(points, ink.DefaultDrawingAttributes);
                    Constant.wSecondPreScreen.ink.Strokes.Add(CopyStroke);
                }
                else
                {
                    CopyStroke.StylusPoints.Add(new StylusPoint(endPoint.X, endPoint.Y));
                }
            }
        }

        private void ink_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Clearing the reference makes the next move start a new mirrored stroke instead of
            // extending the finished one.
            if (CopyStroke == null) return;
            CopyStroke = null;
        }

        /// <summary>
        /// 备选
        /// </summary>

        private void ink_PreviewStylusDown(object sender, StylusDownEventArgs e)
        {
            drawAttr = ink.DefaultDrawingAttributes;
        }

        private void ink_PreviewStylusMove(object sender, StylusEventArgs e)
        {
            if (Constant.wSecondPreScreen != null && ShowSecondSameScreenButton.IsSelect && ink.EditingMode == InkCanvasEditingMode.Ink)
            {
                endPoint = e.GetPosition(ink);
                if (CopyStroke == null)
                {
                    StylusPointCollection points = new StylusPointCollection();
                    points.Add(new StylusPoint(endPoint.X, endPoint.Y));
                    // The stylus path uses drawAttr, which was captured at stylus down, whereas
                    // the mouse path reads ink.DefaultDrawingAttributes directly.
                    CopyStroke = new Stroke(points, drawAttr);
                    Constant.wSecondPreScreen.ink.Strokes.Add(CopyStroke);
                }
                else
                {
                    CopyStroke.StylusPoints.Add(new StylusPoint(endPoint.X, endPoint.Y));
                }
            }
        }

        private void ink_PreviewStylusUp(object sender, StylusEventArgs e)
        {
            if (CopyStroke == null) return;
            endPoint = new Point(0, 0);
            CopyStroke = null;
        }


        /// <summary>
        /// Once a stroke is collected, the whole stroke collection on the second canvas is replaced
        /// with a clone. This also replaces the live copy built during the move events.
        /// </summary>
        private void ink_StrokeCollected(object sender, InkCanvasStrokeCollectedEventArgs e)
        {
            if (Constant.wSecondPreScreen != null && ShowSecondSameScreenButton.IsSelect)
            {
                Constant.wSecondPreScreen.ink.Strokes.Clear();
                Constant.wSecondPreScreen.ink.Strokes.Add(this.ink.Strokes.Clone());
            }
        }

        /// <summary>
        /// Erasing fires before the strokes are removed, so this clone still holds them.
        /// StrokeErased below resyncs after the removal.
        /// </summary>
        private void ink_StrokeErasing(object sender, InkCanvasStrokeErasingEventArgs e)
        {
            if (Constant.wSecondPreScreen != null && ShowSecondSameScreenButton.IsSelect)
            {
                Constant.wSecondPreScreen.ink.Strokes.Clear();
                Constant.wSecondPreScreen.ink.Strokes.Add(this.ink.Strokes.Clone());
            }
        }

        private void ink_StrokeErased(object sender, RoutedEventArgs e)
        {
            if (Constant.wSecondPreScreen != null && ShowSecondSameScreenButton.IsSelect)
            {
                Constant.wSecondPreScreen.ink.Strokes.Clear();
                Constant.wSecondPreScreen.ink.Strokes.Add(this.ink.Strokes.Clone());
            }
        }
        #endregion

        #region 笔按钮按下，松开

        /// <summary>
        /// 笔按下
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ink_StylusButtonDown(object sender, StylusButtonEventArgs e)
        {
            // The pressure of the first stylus point is kept for the button-up handler, which
            // treats 0 as input from a device without pressure.
            if (e.GetStylusPoints(ink) .Count > 0)
            {
                stylusPressure= e.GetStylusPoints(ink)[0].PressureFactor;
            }
            // The button-down callback fires only if no StylusDown set the flag first. In either
            // case the flag is then cleared for the next press.
            if (!isStylusDown)
            {
                M_Action_StylusButtonDown(true);
            }
            isStylusDown = false;
        }

        private void ink_StylusButtonUp(object sender, StylusButtonEventArgs e)
        {
            // If no StylusUp came first, the callback receives true. If StylusUp did come first
            // and no pressure was recorded, it receives false, which is the path for devices
            // without pressure. In any other case nothing is raised.
            if (!isStylusUp)
            {
                M_Action_StylusButtonUp(true);
            }
            else if(stylusPressure==0.0f)//鼠标等无压感设备进入点亮屏擦除逻辑
            {
                M_Action_StylusButtonUp(false);
            }
          
           
            // The pressure and the flag are both reset, so each button press is judged on its own.
            stylusPressure = 0.0f;
            isStylusUp = false;
        }

        private void ink_StylusDown(object sender, StylusDownEventArgs e)
        {
            // This flag is set here and read and cleared by the button handler above.
            isStylusDown = true;
        }

        private void ink_StylusUp(object sender, StylusEventArgs e)
        {
            // This flag is consumed and cleared by ink_StylusButtonUp.
            isStylusUp = true;
        }
        #endregion

        #region 文本框验证
        /// <summary>
        /// 文本框特殊符合验证
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TxtBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox box = sender as TextBox;
            string boxText = box.Text.Trim();
            // Surrounding spaces are trimmed, and an all-whitespace or empty box is left alone.
            // This also stops the handler from acting again when it clears the box itself.
            if (boxText != "")
            {
                for (int i = 0; i < boxText.Length; i++)
                {
                    char[] chars = boxText.ToCharArray();
                    // Each character is compared against a fixed set of ten character codes. On
                    // the first match the dialog is shown, the whole text is cleared, focus goes
                    // back to the box and the scan stops.
                    if (chars[i] == (char)92 || chars[i] == (char)47 || chars[i] == (char)58 || chars[i] == (char)42
                        || chars[i] == (char)63 || chars[i] == (char)34 || chars[i] == (char)60 || chars[i] == (char)62
                        || chars[i] == (char)124 || chars[i] == (char)46)
                    {
                        DialogHelper.ShowDialog("特殊字符不能输入！", "提示", true, false, "确定", "取消");
                        box.Text = "";
                        box.Focus();
                        return;
                    }
                }
            }
        }
        #endregion

        #region 移除Item

        /// <summary>
        /// 移除，防止释放掉rendertarget
        /// </summary>
        public void RemoveItem()
        {
            try
            {
                // The loop runs from the end so that removing a child does not shift the indices
                // still to be visited. Any exception ends the loop silently and leaves the
                // remaining children in place.
                for (int i = ink.Children.Count - 1; i >= 0; i--)
                {
                    #region 销毁视频播放

                    UIElement element = ink.Children[i];
                    // Video children have their MediaElement stopped, detached from its source and
                    // closed before the item removes itself. Other children are removed from the
                    // canvas directly.
                    if (element is VideoItem videoItem)
                    {
                        //停止播放
                        MediaElement mediaElement = videoItem.Content as MediaElement;
                        mediaElement.Stop();
                        mediaElement.Source = null;
                        mediaElement.Close();

                        //资源回收
                        videoItem.Remove();
                    }

                    #endregion

                    #region 清除元素

                    else
                    {
                        ink.Children.Remove(element);
                    }

                    #endregion
                }
            }
            catch { }
        }

        #endregion

        #region 打开课件
        /// <summary>
        /// 打开课
        /// </summary>
        private void Btn_OpenCourse_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                //登录用户擦除模式下，点击三种模式都可以打开目录
                if (Constant.LoginParam?.UserInfo.IdEntityList.Contains(2) == true)
                {
                    if (RalneNixHelper.curKnowledge != null)
                    {
                        bool isHasContent = false;
                        //未打开过笔记，还是个空笔记，不做弹窗，否则弹窗
                        if (string.IsNullOrEmpty(RalneNixHelper.curKnowledge.witeboardFileUrl))
                        {
                            // A note without a cloud file counts as having content if the canvas
                            // is non-empty or there is more than one page. In that case the page
                            // is saved before the prompt.
                            if (IsInkCanvasHasContent() || totalPage >1)
                            {
                                //保存
                                SavePage();

                                isHasContent = true;
                            }
                            else
                            {
                                isHasContent = false;
                            }

                        }
                        else
                        {
                            //保存
                            SavePage();
                            //判断笔记内容与云端版本比较
                            isHasContent = IsContenChange();
                        }

                        if (isHasContent)
                        {
                            //询问“保存并打开新的笔记还是直接打开新的笔记”
                            bool? result = DialogHelper.ShowDialog("板书笔记未保存，是否要打开新的目录？", "提示", true, true, "保存并打开目录", "不保存并打开目录");
                            // Choosing the first button saves and uploads, choosing the second
                            // opens the directory without saving, and dismissing the dialog (null)
                            // does nothing.
                            if (result == true)
                            {
                                //先保存再打开！
                                SaveAndUpload(true);
                            }
                            else if (result == false)
                            {
                                //直接打开新的目录！
                                M_Action_OpenUserLogin?.Invoke(true, "OpenCourseButton");
                            }
                        }
                        else
                        {
                            //当前的没有内容，选择了一份新的笔记课件，直接打开新的
                            M_Action_OpenUserLogin?.Invoke(true, "OpenCourseButton");
                        }
                    }
                    else
                    {
                        //自己创建的无目录笔记，需要询问
                        IsInkCanvasHasContent();
                        // The code reads Constant.IsBoardHasContent rather than the return value
                        // of the call above, so that call has to stay before this check.
                        if (Constant.IsBoardHasContent || totalPage>1)
                        {
                            #region 上传

                            //询问“保存并打开新的笔记还是直接打开新的笔记”
                            bool? result = DialogHelper.ShowDialog("板书笔记未保存，是否要打开新的目录？", "提示", true, true,
                                "保存并打开目录", "不保存并打开目录");
                            if (result == true)
                            {
                                // In this branch the page is saved only after the user chooses to
                                // save, and then a dialog for upload or local save is shown.
                                SavePage();
                                ShowUploadAndLocalSaveDialog(true, true);
                            }
                            else if (result == false)
                            {
                                //直接打开新的目录！
                                M_Action_OpenUserLogin?.Invoke(true, "OpenCourseButton");
                            }

                            #endregion
                        }
                        else
                        {
                            //当前的没有内容，选择了一份新的笔记课件，直接打开新的
                            M_Action_OpenUserLogin?.Invoke(true, "OpenCourseButton");
                        }
                    }
                }
                else
                {
                    //老师未登录，只有一个观看模式，不用擦除校验
                    M_Action_OpenUserLogin?.Invoke(true, "OpenCourseButton");
                }
            }
            catch (Exception exception)
            {
                LogHelper.Error(exception);
            }
        }
        #endregion

        #region 课后测

        private void btnCourseTest_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // This uses the same login callback as course opening, with a different button
                // tag.
                M_Action_OpenUserLogin.Invoke(true, "OpenCourseTestButton");
            }
            catch { }
        }
        #endregion

        #region 课堂问答

        private void btnCourseQA_Click(object sender, RoutedEventArgs e)
        {
            if (_panelModel != null)
            {
                // Nothing happens if no panel model has been set.
                _panelModel.Open(null);
            }
        }
        #endregion

        #region IShowDownloadLoading
        private void UpdateDownloadLoadingForeground(BackgroundColorType colorType)
        {
            // Black backgrounds get a black indicator foreground, and every other background type
            // gets white.
            var color = colorType == BackgroundColorType.Black
                ? Brushes.Black
                : Brushes.White;
            DownloadLoading.Foreground = color;
        }

        public void ShowDownloadLoading()
        {
            // InvokeAsync queues the change on the indicator's dispatcher, so this can be called
            // from any thread and returns without waiting.
            this.DownloadLoading.Dispatcher.InvokeAsync(() =>
            {
                this.DownloadLoading.Visibility = Visibility.Visible;
            });
        }
        public void HideDownloadLoading()
        {
            this.DownloadLoading.Dispatcher.InvokeAsync(() =>
            {
                // Hidden keeps the indicator's layout space, unlike Collapsed.
                this.DownloadLoading.Visibility = Visibility.Hidden;
            });
        }
        #endregion
    }
}
