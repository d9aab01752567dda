/*
 * Expands and collapses the slide-out panels and the toolbar grid with one shared storyboard
 * `_sb`, and runs three one-shot countdown timers that auto-close popups, close the toolbar or
 * fade the drag thumb. Each `*Show` method picks its direction from the element's current desired
 * size: zero or less means expand, anything else means collapse. Every animation method clears
 * `_sb`, fills it with new `DoubleAnimation`s and calls `Begin`, so the most recent call decides
 * what plays. Each timer is created lazily, is guarded by its own lock object and is scheduled for
 * a single tick 1800 ms out. Its thread-pool callback posts the real work to the UI dispatcher.
 * Mouse enter and leave on the pen-style grid pause and restart the popup and toolbar countdowns.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using MicroLecturerLive.ViewModel;
using System.Threading;
using System.Windows.Media.Animation;
using SolreVia.Model;
using SolreVia.Enum;
using SolreVia.CustomControls;
using SolreVia.Common;

namespace SolreVia
{
    /// <summary>
    /// Interaction logic for DragWindow.xaml
    /// </summary>
    public partial class DragWindow : Window
    {
        #region ESLF 保持悬浮闭合效果
        /// <summary>
        /// Toggles a panel that grows leftward from a fixed right edge at `staticPoint.X`: width
        /// and `Canvas.Left` animate together, so the right edge does not move. Example: with X=500
        /// and showLength=200, Left goes 500→300 while Width goes 0→200, and the right edge stays
        /// at 500. `ToobarGrd` is widened and shifted alongside it.
        /// </summary>
        private void RightToLeftShow(DependencyObject uiElement, double showLength, Point staticPoint, double duration)
        {
            // Clearing the children stops animations left over from an earlier call from being
            // started again together with the new ones when `Begin` runs.
            if (_sb != null)
            {
                _sb.Children.Clear();
            }
            UIElement _move = uiElement as UIElement;
            //展开动画
            if (_move.DesiredSize.Width <= 0)
            {
                // The tag on `DragThumb` records which side expanded last: 1 here and 0 in
                // `LeftToRightShow`. `SetDragThumbOpacity` fades only when the tag reads "2", so
                // an expansion from either side blocks the fade.
                DragThumb.Tag = 1;

                DoubleAnimation wa = new DoubleAnimation()
                {
                    From = 0,
                    To = showLength,
                    Duration = TimeSpan.FromMilliseconds(duration)
                };
                DoubleAnimation wl = new DoubleAnimation()
                {
                    From = staticPoint.X,
                    To = staticPoint.X - showLength,
                    Duration = TimeSpan.FromMilliseconds(duration)
                };
                _sb.Children.Add(wa);
                _sb.Children.Add(wl);
                Storyboard.SetTarget(wa, uiElement);
                Storyboard.SetTarget(wl, uiElement);
                Storyboard.SetTargetProperty(wa, new PropertyPath(WidthProperty));
                Storyboard.SetTargetProperty(wl, new PropertyPath(Canvas.LeftProperty));

                // The toolbar widens from its current desired width to a fixed 312. Its Left moves
                // by a fixed 260 rather than by `showLength`, so the two elements share an anchor
                // point but not an offset.
                DoubleAnimation ta = new DoubleAnimation()
                {
                    #region

                    From = ToobarGrd.DesiredSize.Width,
                    To = 312,
                 
                    #endregion
                    Duration = TimeSpan.FromMilliseconds(duration)
                };
                DoubleAnimation tl = new DoubleAnimation()
                {
                    From = staticPoint.X,
                    To = staticPoint.X - 260,
                    Duration = TimeSpan.FromMilliseconds(duration)
                };
                _sb.Children.Add(ta);
                _sb.Children.Add(tl);
                Storyboard.SetTarget(ta, ToobarGrd);
                Storyboard.SetTarget(tl, ToobarGrd);
                Storyboard.SetTargetProperty(ta, new PropertyPath(WidthProperty));
                Storyboard.SetTargetProperty(tl, new PropertyPath(Canvas.LeftProperty));
                // All four animations start together and use the same `duration`, so the panel and
                // the toolbar finish moving at the same moment.
                _sb.Begin();
            }
            //闭合动画
            else
            {
                isCloseToobar = true;
                // The collapse starts from the element's actual current Left rather than from a
                // value computed from `staticPoint`. A panel caught partway through expanding
                // therefore slides back from where it really is.
                double leftV = Canvas.GetLeft(_move);
                // The panel's width and position animations use a fixed 200 ms here, whatever
                // `duration` was passed.
                DoubleAnimation wa = new DoubleAnimation()
                {
                    From = _move.DesiredSize.Width,
                    To = 0,
                    Duration = TimeSpan.FromMilliseconds(200)
                };
                DoubleAnimation wl = new DoubleAnimation()
                {
                    From = leftV,
                    To = staticPoint.X,
                    Duration = TimeSpan.FromMilliseconds(200)
                };
                _sb.Children.Add(wa);
                _sb.Children.Add(wl);
                Storyboard.SetTarget(wa, uiElement);
                Storyboard.SetTarget(wl, uiElement);
                Storyboard.SetTargetProperty(wa, new PropertyPath(WidthProperty));
                Storyboard.SetTargetProperty(wl, new PropertyPath(Canvas.LeftProperty));

                // The toolbar shrinks to 52 over `duration`, while its Left returns to
                // `staticPoint.X` over a fixed 200 ms. The two finish together only when
                // `duration` is 200.
                DoubleAnimation ta = new DoubleAnimation()
                {
                    From = ToobarGrd.DesiredSize.Width,
                    #region
                    To = 52,
                  
                    #endregion
                    Duration = TimeSpan.FromMilliseconds(duration)
                };
                DoubleAnimation tl = new DoubleAnimation()
                {
                    From = Canvas.GetLeft(ToobarGrd),
                    To = staticPoint.X,
                    Duration = TimeSpan.FromMilliseconds(200)
                };
                _sb.Children.Add(ta);
                _sb.Children.Add(tl);
                Storyboard.SetTarget(ta, ToobarGrd);
                Storyboard.SetTarget(tl, ToobarGrd);
                Storyboard.SetTargetProperty(ta, new PropertyPath(WidthProperty));
                Storyboard.SetTargetProperty(tl, new PropertyPath(Canvas.LeftProperty));
                _sb.Begin();
            }

        }
        /// <summary>
        /// Toggles a panel that grows rightward from its current left edge. Only widths are
        /// animated and `Canvas.Left` is never touched, so no anchor point is needed.
        /// </summary>
        private void LeftToRightShow(DependencyObject uiElement, double showLength, double duration)
        {
            if (_sb != null)
            {
                _sb.Children.Clear();
            }
            UIElement _move = uiElement as UIElement;
            //展开动画
            if (_move.DesiredSize.Width <= 0)
            {
                DragThumb.Tag = 0;

                DoubleAnimation wa = new DoubleAnimation()
                {
                    From = 0,
                    To = showLength,
                    Duration = TimeSpan.FromMilliseconds(duration)
                };

                // The toolbar expansion starts from a fixed 52 rather than from the current width.
                // That value is the width the collapse branches animate down to.
                DoubleAnimation ta = new DoubleAnimation()
                {
                    From = 52,
                    To = 312,
                    Duration = TimeSpan.FromMilliseconds(duration)
                };
                _sb.Children.Add(wa);
              
                _sb.Children.Add(ta);
                Storyboard.SetTarget(wa, uiElement);
               
                Storyboard.SetTarget(ta, ToobarGrd);
                Storyboard.SetTargetProperty(wa, new PropertyPath(WidthProperty));
                Storyboard.SetTargetProperty(ta, new PropertyPath(WidthProperty));
                _sb.Begin();
            }
            //闭合动画
            else
            {
                // The collapse shrinks the panel to zero width over a fixed 200 ms and the toolbar
                // to 52 over `duration`. Both targets are added to the same storyboard and started
                // by one `Begin`.
                isCloseToobar = true;
                double leftV = Canvas.GetLeft(_move);
                DoubleAnimation wa = new DoubleAnimation()
                {
                    From = _move.DesiredSize.Width,
                    To = 0,
                    Duration = TimeSpan.FromMilliseconds(200)
                };

                DoubleAnimation ta = new DoubleAnimation()
                {
                    From = ToobarGrd.DesiredSize.Width,
                    #region

                    To = 52,
                
                    #endregion
                    Duration = TimeSpan.FromMilliseconds(duration)
                };
                _sb.Children.Add(wa);
                Storyboard.SetTarget(wa, uiElement);
              
                Storyboard.SetTargetProperty(wa, new PropertyPath(WidthProperty));
                _sb.Children.Add(ta);
                Storyboard.SetTarget(ta, ToobarGrd);
                Storyboard.SetTargetProperty(ta, new PropertyPath(WidthProperty));
                _sb.Begin();
            }

        }
        /// <summary>
        /// Vertical counterpart of `RightToLeftShow`: the panel grows upward while its bottom edge
        /// stays at `staticPoint.Y`. Example: with Y=400 and showLength=150, Top goes 400→250 while
        /// Height goes 0→150. No toolbar animation runs and no thumb tag is set here.
        /// </summary>
        private void BottomToTopShow(DependencyObject uiElement, double showLength, Point staticPoint, double duration)
        {
            if (_sb != null)
            {
                _sb.Children.Clear();
            }
            UIElement _move = uiElement as UIElement;
            //展开动画
            if (_move.DesiredSize.Height <= 0)
            {
                DoubleAnimation ha = new DoubleAnimation()
                {
                    From = 0,
                    To = showLength,
                    Duration = TimeSpan.FromMilliseconds(duration)
                };
                DoubleAnimation ht = new DoubleAnimation()
                {
                    From = staticPoint.Y,
                    To = staticPoint.Y - showLength,
                    Duration = TimeSpan.FromMilliseconds(duration)
                };
                _sb.Children.Add(ha);
                _sb.Children.Add(ht);
                Storyboard.SetTarget(ha, uiElement);
                Storyboard.SetTarget(ht, uiElement);
                Storyboard.SetTargetProperty(ha, new PropertyPath(HeightProperty));
                Storyboard.SetTargetProperty(ht, new PropertyPath(Canvas.TopProperty));
                _sb.Begin();
            }
            //闭合动画
            else
            {
                // The collapse starts from the panel's actual current Top and returns it to
                // `staticPoint.Y` over a fixed 200 ms while the height shrinks to 0.
                double topV = Canvas.GetTop(_move);
                DoubleAnimation ha = new DoubleAnimation()
                {
                    From = _move.DesiredSize.Height,
                    To = 0,
                    Duration = TimeSpan.FromMilliseconds(200)
                };
                DoubleAnimation ht = new DoubleAnimation()
                {
                    From = topV,
                    To = staticPoint.Y,
                    Duration = TimeSpan.FromMilliseconds(200)
                };
                _sb.Children.Add(ha);
                _sb.Children.Add(ht);
                Storyboard.SetTarget(ha, uiElement);
                Storyboard.SetTarget(ht, uiElement);
                Storyboard.SetTargetProperty(ha, new PropertyPath(HeightProperty));
                Storyboard.SetTargetProperty(ht, new PropertyPath(Canvas.TopProperty));
                _sb.Begin();
            }
        }
        /// <summary>
        /// Toggles a panel that grows downward from its current top edge. Only Height is animated,
        /// so its Top stays where the layout put it.
        /// </summary>
        private void TopToBottomShow(DependencyObject uiElement, double showLength, double duration)
        {
            if (_sb != null)
            {
                _sb.Children.Clear();
            }
            UIElement _move = uiElement as UIElement;
            //展开动画
            if (_move.DesiredSize.Height <= 0)
            {
                DoubleAnimation ha = new DoubleAnimation()
                {
                    From = 0,
                    To = showLength,
                    Duration = TimeSpan.FromMilliseconds(duration)
                };
                _sb.Children.Add(ha);
                Storyboard.SetTarget(ha, uiElement);
                Storyboard.SetTargetProperty(ha, new PropertyPath(HeightProperty));
                _sb.Begin();
            }
            //闭合动画
            else
            {
                double topV = Canvas.GetTop(_move);
                // The collapse always takes 200 ms, regardless of the `duration` passed for
                // expansion.
                DoubleAnimation ha = new DoubleAnimation()
                {
                    From = _move.DesiredSize.Height,
                    To = 0,
                    Duration = TimeSpan.FromMilliseconds(200)
                };
                _sb.Children.Add(ha);
                Storyboard.SetTarget(ha, uiElement);
         
                Storyboard.SetTargetProperty(ha, new PropertyPath(HeightProperty));
                _sb.Begin();
            }
        }
        #endregion

        #region 工具栏折叠效果
        /// <summary>
        /// Arms or disarms the popup auto-close countdown, with `isEnableClose` recording whether
        /// it is armed. When true, the timer is created if needed and scheduled to fire once after
        /// 1800 ms; calling true again while armed restarts the countdown. When false, an armed
        /// timer is stopped; false while already disarmed does nothing. Exceptions are swallowed.
        /// </summary>
        private void OpenCloseFunction(bool isOpen)
        {
            //isOpen:true 开1.8秒后关闭工具栏 isOpen：false 不操作
            try
            {
                // The lock keeps `isEnableClose` and `timer` consistent between UI-thread callers
                // and `ClosePanel`, which runs from a timer tick and calls back into this method.
                lock (timerObject)
                {
                    if (isOpen != isEnableClose)
                    {
                        isEnableClose = isOpen;
                        if (isOpen)
                        {
                            CreateTimer();
                            // A due time of 1800 ms with a period of -1 (the same as
                            // `Timeout.Infinite`) gives a single tick with no repeat.
                            timer.Change(1800, -1);
                        }
                        else if (timer != null)
                        {
                            timer.Change(Timeout.Infinite, Timeout.Infinite);
                        }
                    }
                    else if (isOpen)
                    {
                        // Already armed: `Change` replaces the pending due time, so every new open
                        // request pushes the close back another 1800 ms from now.
                        CreateTimer();
                        timer.Change(1800, -1);
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
		/// 创建自动断开的定时器
		/// </summary>
		private void CreateTimer()
        {
            // At most one popup timer exists. It is created dormant, with infinite due time and
            // period, so creating it never triggers `ClosePanel` by itself; only `Change`
            // schedules it.
            try
            {
                //断开定时器已存在
                if (timer != null)
                {
                    return;
                }
                //回调函数包裹类
                TimerCallback time = new TimerCallback(KeepAliveTick);
                //创建定时器
                timer = new Timer(time, null, Timeout.Infinite, Timeout.Infinite);
            }
            catch
            {
            }
        }
        /// <summary>
		/// 计时到期后关闭面板
		/// </summary>
		/// <param name="state"></param>
		private void KeepAliveTick(object state)
        {
            // `System.Threading.Timer` callbacks run on a thread-pool thread, where the popups'
            // Visibility cannot be touched. `BeginInvoke` queues the close on the UI dispatcher
            // without blocking the timer thread.
            Dispatcher.BeginInvoke(new Action(ClosePanel));
        }
        /// <summary>
        /// Hides all five popups at once, then calls `OpenCloseFunction(false)` so that
        /// `isEnableClose` drops back to false and the next open request arms a fresh countdown.
        /// </summary>
        private void ClosePanel()
        {
            try
            {
                PopPenStyle.Visibility = Visibility.Hidden;
                PopPenStyle2.Visibility = Visibility.Hidden;
                PopLuKeTool.Visibility = Visibility.Hidden;
                Pop.Visibility = Visibility.Hidden;
                PopClear.Visibility = Visibility.Hidden;
                OpenCloseFunction(false);
            }
            catch (Exception)
            {
            }

        }
        /// <summary>
        /// Toggles the popups: when a countdown is already armed it closes them immediately;
        /// otherwise it arms the 1800 ms auto-close.
        /// </summary>
        private void OpenPanel()
        {
            try
            {
                if (isEnableClose)
                {
                    ClosePanel();
                }
                else
                {
                    OpenCloseFunction(true);
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion


        /// <summary>
        /// 创建自动断开的定时器
        /// </summary>
        private void CreateTimerToolBar()
        {
            // Same lazy, dormant, single-instance creation as `CreateTimer`, but for the toolbar
            // timer, which leads to `CloseToolBar`.
            try
            {
                //断开定时器已存在
                if (timerToolBar != null)
                {
                    return;
                }
                //回调函数包裹类
                TimerCallback time = new TimerCallback(KeepAliveTickToolBar);
                //创建定时器
                timerToolBar = new Timer(time, null, Timeout.Infinite, Timeout.Infinite);
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// 计时到期后关闭工具栏
        /// </summary>
        /// <param name="state"></param>
        private void KeepAliveTickToolBar(object state)
        {
            // Marshals the toolbar close onto the UI thread, for the same thread-pool reason as
            // the popup timer.
            Dispatcher.BeginInvoke(new Action(CloseToolBar));
        }

        /// <summary>
        /// Unlike `OpenCloseFunction`, this keeps no armed flag. Every true call (re)starts the
        /// 1800 ms one-shot, and every false call stops the timer if it exists. It has its own
        /// lock, so the toolbar countdown runs independently of the popup countdown.
        /// </summary>
        private void OpenCloseFunctionToolBar(bool isOpen)
        {
            //isOpen:true 开1.8秒后关闭工具栏 isOpen：false 不操作
            try
            {
                lock (timerObjectToolBar)
                {
                    if (isOpen)
                    {
                          CreateTimerToolBar();
                        timerToolBar.Change(1800, -1);
                    }
                    else if (timerToolBar != null)
                    {
                        timerToolBar.Change(Timeout.Infinite, Timeout.Infinite);
                    }
                }
            }
            catch (Exception)
            {
            }

        }
        /// <summary>
        /// 创建自动断开的定时器
        /// </summary>
        private void CreateTimerDragThumb()
        {
            try
            {
                //断开定时器已存在
                if (timerDragThumb != null)
                {
                    return;
                }
                //回调函数包裹类
                TimerCallback time = new TimerCallback(KeepAliveTickDragThumb);
                //创建定时器
                timerDragThumb = new Timer(time, null, Timeout.Infinite, Timeout.Infinite);
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// 计时到期后降低拖动按钮透明度
        /// </summary>
        /// <param name="state"></param>
        private void KeepAliveTickDragThumb(object state)
        {
            Dispatcher.BeginInvoke(new Action(SetDragThumbOpacity));
        }
        
        /// <summary>
        /// Same start/stop pattern for the drag-thumb fade timer. After 1800 ms without a stop,
        /// `SetDragThumbOpacity` runs on the UI thread.
        /// </summary>
        private void OpenCloseFunctionDragThumb(Boolean isOpen)
        {
            //isOpen:true 开1.8秒后降低透明度 isOpen：false 不操作
            try
            {
                lock (timerObjectDragThumb)
                {
                    if (isOpen)
                    {
                        CreateTimerDragThumb();

                        timerDragThumb.Change(1800, -1);
                    }
                    else if (timerDragThumb != null)
                    {
                        timerDragThumb.Change(Timeout.Infinite, Timeout.Infinite);
                    }
                }
            }
            catch (Exception)
            {
            }

        }
        /// <summary>
        /// Fades the drag thumb and the toolbar from their current opacity to 0.5 over 200 ms, but
        /// only when the thumb's tag reads "2". It reuses the shared `_sb`, so any expand or
        /// collapse animations still held in it are cleared first.
        /// </summary>
        private void SetDragThumbOpacity()
        {
            if (DragThumb.Tag.ToString() == "2")
            {
                if (_sb != null)
                {
                    _sb.Children.Clear();
                }
                DoubleAnimation da = new DoubleAnimation()
                {
                    From = DragThumb.Opacity,
                    To = 0.5,
                    Duration = TimeSpan.FromMilliseconds(200)
                };
                _sb.Children.Add(da);
                Storyboard.SetTarget(da, DragThumb);
                Storyboard.SetTargetProperty(da, new PropertyPath(OpacityProperty));

                DoubleAnimation dat = new DoubleAnimation()
                {
                    From = ToobarGrd.Opacity,
                    To = 0.5,
                    Duration = TimeSpan.FromMilliseconds(200)
                };
                _sb.Children.Add(dat);
                Storyboard.SetTarget(dat, ToobarGrd);
                Storyboard.SetTargetProperty(dat, new PropertyPath(OpacityProperty));

                _sb.Begin();
            }
        }

        /// <summary>
        /// While the pointer is over the pen-style grid, both the popup and toolbar countdowns are
        /// halted so nothing closes under the user. Leaving restarts both at a full 1800 ms.
        /// </summary>
        private void GrdPenStyle_OnMouseEnter(object sender, MouseEventArgs e)
        {
            OpenCloseFunction(false);
            OpenCloseFunctionToolBar(false);
        }

        private void GrdPenStyle_OnMouseLeave(object sender, MouseEventArgs e)
        {
            OpenCloseFunction(true);
            OpenCloseFunctionToolBar(true);
        }

        /// <summary>
        /// Shows or hides the separator lines according to `Constant.curStatus`. Cursor hides
        /// `line_mouse`; Pen hides `line_mouse` and `line_pen`; Eraser hides `line_pen` and
        /// `line_eraser`. `line_widthboard` stays visible in all three cases. Other statuses, and
        /// senders that are not a `PanelButton`, leave the lines as they are.
        /// </summary>
        private void ToobarButton_MouseMove(object sender, MouseEventArgs e)
        {
            if (sender is PanelButton)
            {
                if (Constant.curStatus == CursorStatus.Cursor)
                {
                    line_mouse.Visibility = Visibility.Hidden;
                    line_pen.Visibility = Visibility.Visible;
                    line_eraser.Visibility = Visibility.Visible;
                    line_widthboard.Visibility = Visibility.Visible;
                }
                if (Constant.curStatus == CursorStatus.Pen)
                {
                    line_mouse.Visibility = Visibility.Hidden;
                    line_pen.Visibility = Visibility.Hidden;
                    line_eraser.Visibility = Visibility.Visible;
                    line_widthboard.Visibility = Visibility.Visible;
                }
                if (Constant.curStatus == CursorStatus.Eraser)
                {
                    line_mouse.Visibility = Visibility.Visible;
                    line_pen.Visibility = Visibility.Hidden;
                    line_eraser.Visibility = Visibility.Hidden;
                    line_widthboard.Visibility = Visibility.Visible;
                }
            }
        }

        private void ToobarButton_MouseEnter(object sender, MouseEventArgs e)
        {



        }


    }
}
