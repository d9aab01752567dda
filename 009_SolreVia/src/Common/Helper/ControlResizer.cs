/*
 * Lets an element be resized by dragging its edges. On mouse-down inside the border band it
 * records the edge and captures the mouse. Each move while captured raises Resize with the change
 * since the last move, and mouse-up releases capture. Moving without capture only sets the resize
 * cursor; the subscriber applies the size.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace SolreVia.Common.Helper
{
    /// <summary>
    /// 拖动控件边缘缩放：在边框宽度内按下并拖动时报告方向与变化量（角上 cornerSize 以内两向同时缩放）
    /// </summary>
    public class ControlResizer
    {
        private readonly FrameworkElement element;
        private readonly Thickness border;
        private readonly int cornerSize;
        private readonly object sender;
        /// <summary>
        /// Edge of the current drag: true for left/top, false for right/bottom, null for no change
        /// on that axis.
        /// </summary>
        private bool? left, top;
        private Point last;

        public event EventHandler<ControlResizeEventArgs> Resize;

        public ControlResizer(FrameworkElement element, Thickness border, int cornerSize, object sender)
        {
            this.element = element;
            this.border = border;
            this.cornerSize = cornerSize;
            this.sender = sender ?? element;
            element.PreviewMouseLeftButtonDown += OnDown;
            element.PreviewMouseMove += OnMove;
            element.PreviewMouseLeftButtonUp += (s, e) => { if (element.IsMouseCaptured) element.ReleaseMouseCapture(); };
        }

        private void Edges(Point p, out bool? l, out bool? t)
        {
            double w = element.ActualWidth, h = element.ActualHeight;
            // Example with width 100 and left and right borders 5: X 3 gives true, X 97 gives
            // false, X 50 gives null.
            l = p.X <= border.Left ? true : p.X >= w - border.Right ? false : (bool?)null;
            t = p.Y <= border.Top ? true : p.Y >= h - border.Bottom ? false : (bool?)null;
            // On a side edge near a corner the other axis is set too: with cornerSize 10 and
            // height 200, the left edge at Y 4 gives top true and at Y 195 gives top false.
            if (l.HasValue && !t.HasValue && (p.Y <= cornerSize || p.Y >= h - cornerSize)) t = p.Y <= cornerSize;
            else if (t.HasValue && !l.HasValue && (p.X <= cornerSize || p.X >= w - cornerSize)) l = p.X <= cornerSize;
        }

        private void OnDown(object s, MouseButtonEventArgs e)
        {
            Edges(e.GetPosition(element), out left, out top);
            // Presses away from every edge are left to the element.
            if (!left.HasValue && !top.HasValue) return;
            // Positions are taken relative to the window root, so the moving element doesn't shift
            // the reference point.
            last = e.GetPosition(null);
            element.CaptureMouse();
            e.Handled = true;
        }

        private void OnMove(object s, MouseEventArgs e)
        {
            if (!element.IsMouseCaptured)
            {
                Edges(e.GetPosition(element), out bool? l, out bool? t);
                element.Cursor = l.HasValue && t.HasValue ? (l == t ? Cursors.SizeNWSE : Cursors.SizeNESW)
                    : l.HasValue ? Cursors.SizeWE : t.HasValue ? Cursors.SizeNS : null;
                return;
            }
            var p = e.GetPosition(null);
            double dx = p.X - last.X, dy = p.Y - last.Y;
            last = p;
            // For the left or top edge the sign flips, so dragging the left edge left by 10 gives
            // HorizontalChange +10, a growth.
            Resize?.Invoke(sender, new ControlResizeEventArgs
            {
                LeftDirection = left,
                TopDirection = top,
                HorizontalChange = left == true ? -dx : dx,
                VerticalChange = top == true ? -dy : dy
            });
        }
    }

    public class ControlResizeEventArgs : EventArgs
    {
        /// <summary>true 左边，false 右边，null 水平不变</summary>
        public bool? LeftDirection { get; set; }

        /// <summary>true 上边，false 下边，null 垂直不变</summary>
        public bool? TopDirection { get; set; }

        public double HorizontalChange { get; set; }

        public double VerticalChange { get; set; }
    }
}
