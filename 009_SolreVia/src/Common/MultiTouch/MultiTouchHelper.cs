/*
 * Turns multi-finger touch messages from ExScreenMessageTransfer into actions on registered ink
 * windows, and does so only on Windows 10. Windows register through AddTwoFingerCheck, which
 * stores their callbacks in a list that every message handler scans. A four-finger press toggles
 * all valid windows between cursor and pen. A two-finger down, move and up sequence acts as an
 * eraser in the one window that contains the fingers, with that window held in _curTouchInfo from
 * down until up. A three-finger lift opens a move animation in the window under the finger. Cached
 * screen rectangles are cleared on down and on three-finger messages, then reused while the
 * fingers move.
 */
using DoubleScreenTransferModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using SolreVia.Common.DoubleScreen;
using SolreVia.Enum;
using SolreVia.Views;

namespace SolreVia.Common.MultiTouch
{
    public class MultiTouchHelper
    {
        /// <summary>
        /// Created on first GetInstance call, so the message subscription happens only once.
        /// </summary>
        private static MultiTouchHelper _instance;
        /// <summary>
        /// Status of the window when the two-finger down was accepted; TwoFingerStatusChanged
        /// restores from it on finger up.
        /// </summary>
        private CursorStatus _priviouStatus;
        /// <summary>
        /// Window currently targeted by a two-finger gesture; null when no gesture is active.
        /// </summary>
        private MultiTouchInfo _curTouchInfo;
        public static MultiTouchHelper GetInstance()
        {
            return _instance ?? (_instance = new MultiTouchHelper());
        }

        private readonly List<MultiTouchInfo> _list = new List<MultiTouchInfo>();
        private MultiTouchHelper()
        {
            if (!ProcessHelper.GetIsWin10())
                return;
            // Without Windows 10 nothing subscribes, so every handler below stays idle and the
            // list stays empty.
            ExScreenMessageTransfer.GetInstance().ReceiveMessage += OnReceiveMessage;
        }

        private void OnReceiveMessage(MessageInfo info)
        {
            switch (info.Type)
            {
                case MessageType.FourFingleDown:
                    ReceiveFourFingerMessage();
                    break;
                case MessageType.TwoFingleDown:
                case MessageType.TowFingleMove:
                case MessageType.TowFingleUp:
                    ReceiveTwoFingerDownMessage(info);
                    break;
                case MessageType.ThreeFingleUp:
                    MoveWindowAnimation(info);
                    break;
            }
        }

        public void MoveWindowAnimation(MessageInfo info)
        {
            // Only the first window that contains the finger point shows the animation; the break
            // stops the scan there.
            foreach (var touchInfo in _list)
            {
                // Clears the cached rectangle so the window's current screen position is read, in
                // case it moved.
                touchInfo.WindowRect = null;
                if (GetPointInWindow(touchInfo, info.MoveWindowInfo.FingerPoint))
                {
                    touchInfo.View.Dispatcher.Invoke(() =>
                    {
                        var moveWindowAnimationView = new MoveWindowAnimationView(info.MoveWindowInfo);
                        moveWindowAnimationView.Show();
                    });
                    break;
                }
            }
        }

        private void ReceiveTwoFingerDownMessage(MessageInfo info)
        {
            switch (info.Type)
            {
                case MessageType.TwoFingleDown:
                    CalcCurInk(info.TwoFingerPoints);
                    if (_curTouchInfo == null)
                        break;
                    // The current target is copied to a local because finger up sets _curTouchInfo
                    // to null before the queued action runs; the lambda must keep its own
                    // reference.
                    var touchInfo = _curTouchInfo;
                    touchInfo.View.Dispatcher.BeginInvoke(new Action(() => TwoFingerStatusChanged(touchInfo, MessageType.TwoFingleDown, null)));
                    break;
                case MessageType.TowFingleMove:
                    if (_curTouchInfo == null)
                        break;
                    touchInfo = _curTouchInfo;
                    var points = GetCalcViewPoint(touchInfo, info.TwoFingerPoints);
                    // GetCalcViewPoint is lazy, so the points and any rectangle lookup are
                    // computed on the dispatcher thread when ToArray runs.
                    touchInfo.View.Dispatcher.BeginInvoke(new Action(() => TwoFingerStatusChanged(touchInfo, MessageType.TowFingleMove, points.ToArray())));
                    break;
                case MessageType.TowFingleUp:
                    if (_curTouchInfo == null) break;
                    touchInfo = _curTouchInfo;
                    touchInfo.View.Dispatcher.BeginInvoke(new Action(() => TwoFingerStatusChanged(touchInfo, MessageType.TowFingleUp, null)));
                    _curTouchInfo = null;
                    break;
            }
        }

        /// <summary>
        /// Converts screen pixel touch points to window-relative coordinates scaled by the startup
        /// DPI, using the rectangle cached at two-finger down. For example, a touch at (500, 300)
        /// in a window whose left-top is (400, 200) becomes (100, 100) before scaling.
        /// </summary>
        private IEnumerable<Point> GetCalcViewPoint(MultiTouchInfo touchInfo, System.Drawing.Point[] points)
        {
            var rect = GetWindowRect(touchInfo);
            var left = rect.Left;
            var top = rect.Top;
            var dpi = DoubleScreenHelper.GetStartupMainDpi();
            foreach (var point in points)
            {
                var x = point.X - left;
                var y = point.Y - top;
                var tx = DoubleScreenHelper.CalcByDpiReserve(dpi, x);
                var ty = DoubleScreenHelper.CalcByDpiReserve(dpi, y);
                yield return new Point(tx, ty);
            }
        }


        /// <summary>
        /// Picks the first registered window that contains every touch point and is in Pen status.
        /// If none matches, _curTouchInfo keeps its value, which is null between gestures, so move
        /// and up are ignored.
        /// </summary>
        private bool CalcCurInk(System.Drawing.Point[] points)
        {
            foreach (var touchInfo in _list)
            {
                // Clears the cached rectangle so a fresh position is read at the start of each
                // gesture; later move messages reuse it.
                touchInfo.WindowRect = null;
                var isInWindow = GetPointInWindow(touchInfo, points);
                if (isInWindow == false || touchInfo.GetStatus() != CursorStatus.Pen)
                    continue;
                _priviouStatus = touchInfo.GetStatus();
                _curTouchInfo = touchInfo;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Edges are strict, so a point exactly on the window border counts as outside. An empty
        /// point list returns true.
        /// </summary>
        private bool GetPointInWindow(MultiTouchInfo touchInfo, params System.Drawing.Point[] points)
        {
            var rect = GetWindowRect(touchInfo);
            foreach (var point in points)
            {
                if (point.X <= rect.Left || point.X >= rect.Right) return false;
                if (point.Y <= rect.Top || point.Y >= rect.Bottom) return false;
            }
            return true;
        }

        private NativeMethods.Rect GetWindowRect(MultiTouchInfo touchInfo)
        {
            if (touchInfo.WindowRect == null)
            {
                var rect = new NativeMethods.Rect();
                // WindowInteropHelper needs the window's thread, so the handle is fetched through
                // Dispatcher.Invoke even when called from the message thread.
                NativeMethods.GetWindowRect(touchInfo.View.Dispatcher.Invoke(() => new WindowInteropHelper(touchInfo.View).Handle), ref rect);
                touchInfo.WindowRect = rect;
            }
            return touchInfo.WindowRect.Value;
        }

        /// <summary>
        /// 四指触摸处理
        /// </summary>
        private void ReceiveFourFingerMessage()
        {
            // The first ink-valid window decides the new mode, and the same mode is then applied
            // to every valid window. An Eraser status is first mapped to that window's previous
            // status.
            CursorStatus? current = null;
            foreach (var touchInfo in _list)
            {
                if (touchInfo.GetInkValid() == false)
                    continue;
                if (current == null)
                {
                    current = touchInfo.GetStatus();
                    if (current == CursorStatus.Eraser)
                        current = touchInfo.GetPreviousStatus();
                }
                if (current == null)
                    continue;
                switch (current.Value)
                {
                    case CursorStatus.Cursor:
                        touchInfo.View.Dispatcher.Invoke(touchInfo.SetPencil);
                        touchInfo.SetBubble(CursorStatus.Pen);
                        break;
                    case CursorStatus.Pen:
                    case CursorStatus.Eraser:
                        touchInfo.View.Dispatcher.Invoke(touchInfo.SetCursor);
                        touchInfo.SetBubble(CursorStatus.Cursor);
                        break;
                }
            }
        }

        /// <summary>
        /// Each call adds a new entry, so registering the same window twice puts it in the list
        /// twice; Remove drops every entry for the view.
        /// </summary>
        public void AddTwoFingerCheck(Window view, Border brTouchEraser, Func<CursorStatus> getPreviousStatus,
            Func<CursorStatus> getStatus, Action setPencil, Action setCursor, Action<CursorStatus> setBubble, Func<bool> getInkValid, Func<InkCanvas> getInk, params InkCanvas[] inks)
        {
            if (!ProcessHelper.GetIsWin10())
                return;
            var info = new MultiTouchInfo()
            {
                BrTouchEraser = brTouchEraser,
                SetBubble = setBubble,
                GetInk = getInk,
                GetInkValid = getInkValid,
                GetStatus = getStatus,
                GetPreviousStatus = getPreviousStatus,
                SetCursor = setCursor,
                SetPencil = setPencil,
                View = view
            };
            _list.Add(info);
        }

        private void TwoFingerStatusChanged(MultiTouchInfo touchInfo, MessageType type, Point[] rects)
        {
            switch (type)
            {
                case MessageType.TwoFingleDown:
                    // The bubble shows the eraser while the pen is kept as the underlying tool.
                    // Setting the ink canvas's editing mode to None stops the canvas from drawing
                    // or erasing on its own while the border follows the fingers.
                    touchInfo.SetBubble(CursorStatus.Eraser);
                    touchInfo.SetPencil();
                    touchInfo.BrTouchEraser.Visibility = Visibility.Visible;
                    var ink = touchInfo.GetInk();
                    ink.EditingMode = InkCanvasEditingMode.None;
                    ink.Cursor = null;
                    break;
                case MessageType.TowFingleMove:
                    // Erasing happens only while the window reports Pen status, so a mode change
                    // during the gesture stops erasing.
                    if (touchInfo.GetStatus() != CursorStatus.Pen)
                        break;
                    if (UpdateEraserRect(rects, touchInfo.BrTouchEraser, out var rect))
                    {
                        var tinfo = touchInfo.GetInk();
                        tinfo.Strokes.Erase(rect);
                    }
                    break;
                case MessageType.TowFingleUp:
                    touchInfo.BrTouchEraser.Visibility = Visibility.Collapsed;
                    // An Eraser status recorded at down is resolved to the window's previous
                    // status, so the window returns to pen or cursor and never stays in eraser.
                    var preStatus = _priviouStatus == CursorStatus.Eraser ? touchInfo.GetPreviousStatus() : _priviouStatus;
                    switch (preStatus)
                    {
                        case CursorStatus.Pen:
                            touchInfo.SetPencil();
                            touchInfo.SetBubble(CursorStatus.Pen);
                            break;
                        case CursorStatus.Eraser:
                        case CursorStatus.Cursor:
                            touchInfo.SetCursor();
                            touchInfo.SetBubble(CursorStatus.Cursor);
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// Fits the eraser border to the fingers and returns a rectangle to erase only when its
        /// size or position changed. Width is reset when it leaves 80% to 120% of the current
        /// width, and each axis moves only when the shift exceeds 10 units. For example, with a
        /// current width of 100, a new width of 110 keeps the old size.
        /// </summary>
        private bool UpdateEraserRect(Point[] rects, Border brTouchEraser, out Rect rect)
        {
            bool isNeedErase = false;
            var size = GetEraserSize(rects);
            var brTurActualWidth = brTouchEraser.ActualWidth;
            var brTurActualHeight = brTouchEraser.ActualHeight;
            if (double.IsNaN(brTurActualWidth) || double.IsNaN(brTurActualHeight) || size.Width < brTurActualWidth * 0.8 || size.Width > brTurActualWidth * 1.2)
            {
                // Both width and height come from the new size, so the aspect ratio set by
                // GetEraserSize is kept.
                brTouchEraser.Width = brTurActualWidth = size.Width;
                brTouchEraser.Height = brTurActualHeight = size.Height;
                SetIsNeedErase(ref isNeedErase);
            }
            var averageX = rects.Select(m => m.X).Average();
            var averageY = rects.Select(m => m.Y).Average();
            var x = averageX - size.Width / 2.0;
            var y = averageY - size.Height / 2.0;
            // Canvas.GetLeft and Canvas.GetTop return NaN before a position is set, and Compare
            // treats NaN as a change so the first move always places the border.
            var oldX = Canvas.GetLeft(brTouchEraser);
            var oldY = Canvas.GetTop(brTouchEraser);
            if (Compare(ref oldX, x))
            {
                Canvas.SetLeft(brTouchEraser, oldX);
                SetIsNeedErase(ref isNeedErase);
            }
            if (Compare(ref oldY, y))
            {
                Canvas.SetTop(brTouchEraser, oldY);
                SetIsNeedErase(ref isNeedErase);
            }
            // When only the size changed, oldX and oldY still hold the previous position, so the
            // erased rectangle is the old position with the new size.
            rect = isNeedErase ? new Rect(new Point(oldX, oldY), new Size(brTurActualWidth, brTurActualHeight)) : new Rect();
            return isNeedErase;
        }


        /// <summary>
        /// Only sets the flag to true and never clears it, so one change anywhere marks the move
        /// for erasing.
        /// </summary>
        private static void SetIsNeedErase(ref bool isNeedErase)
        {
            if (isNeedErase)
                return;
            isNeedErase = true;
        }

        /// <summary>
        /// Returns true and writes compare into src when src is NaN or differs by more than 10
        /// units; otherwise src is left as it was.
        /// </summary>
        private static bool Compare(ref double src, double compare)
        {
            var res = double.IsNaN(src) || Math.Abs(src - compare) > 10;
            if (res)
                src = compare;
            return res;
        }

        /// <summary>
        /// Builds an eraser size with a 42:60 aspect ratio from the spread of the touch points,
        /// plus a 40-unit margin. For example, points (0, 0) and (100, 20) give width 140 and
        /// height 100; 140/42 ≈ 3.33 exceeds 100/60 ≈ 1.67, so the result is 140 by 200. With fewer
        /// than two points the size is 42 by 60.
        /// </summary>
        private Size GetEraserSize(Point[] rects)
        {
            if (rects.Length < 2)
                return new Size(42, 60);
            var minX = rects.Min(m => m.X);
            var maxX = rects.Max(m => m.X);
            var minY = rects.Min(m => m.Y);
            var maxY = rects.Max(m => m.Y);
            var width = Math.Max(maxX - minX, 42) + 40;
            var height = Math.Max(maxY - minY, 60) + 40;
            var widthNum = width / 42;
            var heightNum = height / 60;
            if (widthNum <= 1 && heightNum <= 1)
                return new Size(42, 60);
            if (widthNum > heightNum)
                return new Size(width, widthNum * 60);
            return new Size(heightNum * 42, height);
        }
        public void Remove(Window view)
        {
            if (!ProcessHelper.GetIsWin10())
                return;
            _list.RemoveAll(m => m.View == view);
        }
    }

    /// <summary>
    /// Holds the callbacks and controls that MultiTouchHelper needs for one registered window, plus
    /// a cached screen rectangle.
    /// </summary>
    public record MultiTouchInfo
    {
        /// <summary>
        /// 窗口
        /// </summary>
        public Window View { get; set; }
        public Func<InkCanvas> GetInk { get; set; }
        public Action<CursorStatus> SetBubble { get; set; }
        public Action SetPencil { get; set;}
        public Action SetCursor { get; set; }
        public Func<CursorStatus> GetStatus { get; set; }
        public Func<CursorStatus> GetPreviousStatus { get; set; }
        public Func<bool> GetInkValid { get; set; }
        public Border BrTouchEraser { get; set; }
        /// <summary>
        /// Screen rectangle from GetWindowRect, cached while a gesture runs; setting it to null
        /// forces a fresh lookup.
        /// </summary>
        public NativeMethods.Rect? WindowRect { get; set; }
    }
}
