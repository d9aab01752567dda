/*
 * Handles the floating toolbar's pen, eraser, clear-ink and stop-recording buttons. Each tool has
 * four button copies (suffixes none, 2, 3 and 4). A click toggles a shared style popup, placed
 * around DragThumb's canvas position: the first two copies put it above or below the thumb, the
 * last two to its left or right. SetPencil and SetEraserStatus give all four copies the same
 * selected state. They then apply the tool to the design panel if Constant.IsDesignPanelOpen, else
 * to Constant.witeBoardWin if it exists, else to this window's ink canvas. BtnClear_Click clears
 * strokes through the same routing, then restores the tool saved in Constant.preStatus.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Drawing;
using System.Windows.Ink;
using System.Windows.Media.Effects;
using Point = System.Windows.Point;
using Matrix = System.Windows.Media.Matrix;
using Size = System.Windows.Size;
using Pen = System.Windows.Media.Pen;
using Brush = System.Windows.Media.Brush;
using SolreVia.Common;
using SolreVia.CustomControls;
using SolreVia.Enum;
using SolreVia.UserControls;
using Newtonsoft.Json;
using CefSharp;
using CefSharp.Wpf;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;

namespace SolreVia
{
    /// <summary>
    /// DragWindow.xaml 的交互逻辑
    /// </summary>
    public partial class DragWindow : Window
    {
        /// <summary>
        /// Closes the course, settings and clear panels, then uses the clicked button's Name to
        /// pick a popup and a placement. Clicking again while the popup is visible hides it. A Name
        /// that matches no case opens nothing, but the pen is still selected at the end.
        /// </summary>
        private void PencilButton_Click(object sender, RoutedEventArgs e)
        {
            CloseCoursePanel();
            CloseSysSetPanel();
            CloseBtnClear();
            var name = (sender as Button).Name;
            switch (name)
            {
                case "PencilButton":
                    if (PopPenStyle.Visibility == Visibility.Hidden)
                    {
                        var left = Canvas.GetLeft(DragThumb);
                        var top = Canvas.GetTop(DragThumb);
                        // A thumb lower than 113 on the canvas leaves room for the popup above it;
                        // otherwise the popup opens below.
                        if (top > 113)
                        {
                            // Only one of the two pointer polygons is shown, matching whether the
                            // popup sits above or below the thumb.
                            PolygonUpPen.Visibility = Visibility.Visible;
                            PolygonDownPen.Visibility = Visibility.Hidden;
                            // Centres the popup on a point 2.5 thumb widths right of the thumb's
                            // left edge. With left 500, thumb width 40 and popup width 200: 500 +
                            // 120 - 20 - 100 = 500, so the popup spans 500 to 700, centred at 600.
                            // Because the popup is Hidden, not Collapsed, WPF still lays it out,
                            // so ActualWidth and ActualHeight hold real sizes before it is shown.
                            var leftVal = left + DragThumb.ActualWidth * 3 - DragThumb.ActualWidth / 2 - PopPenStyle.ActualWidth / 2;
                            // Lifts the popup by its own height plus a 4-unit gap, so its bottom
                            // edge sits just above the thumb.
                            var topVal = top - PopPenStyle.ActualHeight - 4;
                            Canvas.SetLeft(PopPenStyle, leftVal);
                            Canvas.SetTop(PopPenStyle, topVal);
                        }
                        else
                        {
                            PolygonUpPen.Visibility = Visibility.Hidden;
                            PolygonDownPen.Visibility = Visibility.Visible;
                            var leftVal1 = left + DragThumb.ActualWidth * 3 - DragThumb.ActualWidth / 2 - PopPenStyle.ActualWidth / 2;
                            var topVal1 = top + DragThumb.ActualHeight + 4;
                            Canvas.SetLeft(PopPenStyle, leftVal1);
                            Canvas.SetTop(PopPenStyle, topVal1);
                        }
                        // Made visible only after positioning; SetPencilColorAndLineSelect then
                        // marks the stored width and colour in the popup.
                        PopPenStyle.Visibility = Visibility.Visible;
                        SetPencilColorAndLineSelect();
                        OpenCloseFunction(true);
                    }
                    else
                    {
                        PopPenStyle.Visibility = Visibility.Hidden;
                    }
                    break;
                case "PencilButton2":
                    if (PopPenStyle.Visibility == Visibility.Hidden)
                    {
                        var left = Canvas.GetLeft(DragThumb);
                        var top = Canvas.GetTop(DragThumb);
                        if (top > 113)
                        {
                            PolygonUpPen.Visibility = Visibility.Visible;
                            PolygonDownPen.Visibility = Visibility.Hidden;
                            // Same placement, but the centre is 1.5 thumb widths left of the
                            // thumb. With left 500, thumb width 40 and popup width 200: 500 - 80 +
                            // 20 - 100 = 340, so the centre is 440.
                            var leftVal = left - DragThumb.ActualWidth * 2 + DragThumb.ActualWidth / 2 - PopPenStyle.ActualWidth / 2;
                            var topVal = top - PopPenStyle.ActualHeight - 4;
                            Canvas.SetLeft(PopPenStyle, leftVal);
                            Canvas.SetTop(PopPenStyle, topVal);
                        }
                        else
                        {
                            PolygonUpPen.Visibility = Visibility.Hidden;
                            PolygonDownPen.Visibility = Visibility.Visible;
                            var leftVal1 = left - DragThumb.ActualWidth * 2 + DragThumb.ActualWidth / 2 - PopPenStyle.ActualWidth / 2;
                            var topVal1 = top + DragThumb.ActualHeight + 4;
                            Canvas.SetLeft(PopPenStyle, leftVal1);
                            Canvas.SetTop(PopPenStyle, topVal1);
                        }
                        PopPenStyle.Visibility = Visibility.Visible;
                        SetPencilColorAndLineSelect();
                        OpenCloseFunction(true);
                    }
                    else
                    {
                        PopPenStyle.Visibility = Visibility.Hidden;
                    }
                    break;
                case "PencilButton3":
                    if (PopPenStyle2.Visibility == Visibility.Hidden)
                    {
                        // These copies use PopPenStyle2 and choose the side by horizontal
                        // position, not by height.
                        var leftVal = Canvas.GetLeft(DragThumb);
                        var topVal = Canvas.GetTop(DragThumb);
                        // Near the left edge (left under 100), the popup opens 72 units to the
                        // right. Otherwise it opens 120 units to the left. These offsets are fixed
                        // and ignore the popup's size.
                        if (leftVal < 100)
                        {
                            PolygonLeftPen.Visibility = Visibility.Visible;
                            PolygonRightPen.Visibility = Visibility.Hidden;
                            Canvas.SetLeft(PopPenStyle2, leftVal + 72);
                            Canvas.SetTop(PopPenStyle2, topVal + 40);
                        }
                        else
                        {
                            PolygonLeftPen.Visibility = Visibility.Hidden;
                            PolygonRightPen.Visibility = Visibility.Visible;
                            Canvas.SetLeft(PopPenStyle2, leftVal - 120);
                            Canvas.SetTop(PopPenStyle2, topVal + 40);
                        }
                        PopPenStyle2.Visibility = Visibility.Visible;
                        SetPencilColorAndLineSelect();
                        OpenCloseFunction(true);
                    }
                    else
                    {
                        PopPenStyle2.Visibility = Visibility.Hidden;
                    }
                    break;
                case "PencilButton4":
                    if (PopPenStyle2.Visibility == Visibility.Hidden)
                    {
                        var leftVal = Canvas.GetLeft(DragThumb);
                        var topVal = Canvas.GetTop(DragThumb);
                        if (leftVal < 100)
                        {
                            PolygonLeftPen.Visibility = Visibility.Visible;
                            PolygonRightPen.Visibility = Visibility.Hidden;
                            Canvas.SetLeft(PopPenStyle2, leftVal + 72);
                            // Same left or right choice as PencilButton3, but the popup's top is
                            // 200 units above the thumb's top instead of 40 below.
                            Canvas.SetTop(PopPenStyle2, topVal - 200);
                        }
                        else
                        {
                            PolygonLeftPen.Visibility = Visibility.Hidden;
                            PolygonRightPen.Visibility = Visibility.Visible;
                            Canvas.SetLeft(PopPenStyle2, leftVal - 120);
                            Canvas.SetTop(PopPenStyle2, topVal - 200);
                        }
                        PopPenStyle2.Visibility = Visibility.Visible;
                        SetPencilColorAndLineSelect();
                        OpenCloseFunction(true);
                    }
                    else
                    {
                        PopPenStyle2.Visibility = Visibility.Hidden;
                    }
                    break;
            }
            // Runs on every click, including one that only closed the popup, so pressing any
            // pencil button selects the pen.
            SetPencil();
        }
        /// <summary>
        /// 画笔样式
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void penline1_Click(object sender, RoutedEventArgs e)
        {
            // Each width handler sets the enum before SetPencilColorAndLineSelect, so the
            // highlight follows the new choice. The numeric width set next is what SetPencil
            // passes on. The steps are Thin 1, Thin2 2, Medium 3, Thick 5 and Thick2 6; no step
            // uses 4.
            Constant.pencilLineType = PencilLineType.Thin;
            SetPencilColorAndLineSelect();
            Constant.pencilLine = 1;
            SetPencil();
        }

        private void penline2_Click(object sender, RoutedEventArgs e)
        {
            Constant.pencilLineType = PencilLineType.Thin2;
            SetPencilColorAndLineSelect();
            Constant.pencilLine = 2;
            SetPencil();
        }

        private void penline3_Click(object sender, RoutedEventArgs e)
        {
            Constant.pencilLineType = PencilLineType.Medium;
            SetPencilColorAndLineSelect();
            Constant.pencilLine = 3;
            SetPencil();
        }

        private void penline4_Click(object sender, RoutedEventArgs e)
        {
            Constant.pencilLineType = PencilLineType.Thick;
            SetPencilColorAndLineSelect();
            Constant.pencilLine = 5;
            SetPencil();
        }
        
        private void penline5_Click(object sender, RoutedEventArgs e)
        {
            Constant.pencilLineType = PencilLineType.Thick2;
            SetPencilColorAndLineSelect();
            Constant.pencilLine = 6;
            SetPencil();
        }


        /// <summary>
        /// 画笔颜色
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void pencolorBlack_Click(object sender, RoutedEventArgs e)
        {
            // Each colour handler keeps Constant.pencilColorType and Constant.pencilColor in step:
            // the enum drives the highlight, and the Color goes to the drawing attributes in
            // SetPencil.
            Constant.pencilColorType = PencilColorType.Black;
            SetPencilColorAndLineSelect();
            Constant.pencilColor = Colors.Black;
            SetPencil();
        }

        private void pencolorWhite_Click(object sender, RoutedEventArgs e)
        {
            Constant.pencilColorType = PencilColorType.White;
            SetPencilColorAndLineSelect();
            Constant.pencilColor = Colors.White;
            SetPencil();
        }

        private void pencolorRed_Click(object sender, RoutedEventArgs e)
        {
            Constant.pencilColorType = PencilColorType.Red;
            SetPencilColorAndLineSelect();
            Constant.pencilColor = Colors.Red;
            SetPencil();
        }

        private void pencolorGreen_Click(object sender, RoutedEventArgs e)
        {
            Constant.pencilColorType = PencilColorType.Green;
            SetPencilColorAndLineSelect();
            Constant.pencilColor = Colors.Green;
            SetPencil();
        }

        private void pencolorBlue_Click(object sender, RoutedEventArgs e)
        {
            Constant.pencilColorType = PencilColorType.Blue;
            SetPencilColorAndLineSelect();
            Constant.pencilColor = Colors.Blue;
            SetPencil();
        }
        /// <summary>
        /// 设置为笔
        /// </summary>
        public void SetPencil()
        {
            //操作快捷菜单
            Constant.curStatus = CursorStatus.Pen;
            // All four copies of each tool button are set together, so whichever toolbar layout is
            // visible shows the same state. Unlike SetEraserStatus, this method does not save the
            // old status in Constant.preStatus.
            MouseButton.IsSelect = false;
            MouseButton2.IsSelect = false;
            MouseButton3.IsSelect = false;
            MouseButton4.IsSelect = false;

            EraserButton.IsSelect = false;
            EraserButton2.IsSelect = false;
            EraserButton3.IsSelect = false;
            EraserButton4.IsSelect = false;

            PencilButton.IsSelect = true;
            PencilButton2.IsSelect = true;
            PencilButton3.IsSelect = true;
            PencilButton4.IsSelect = true;

            //如果属性设置面板打开
            if (Constant.IsDesignPanelOpen)
            {
                // With the design panel open, the width and colour are passed explicitly. The
                // whiteboard window, if present, is also switched. The early return leaves this
                // window's ink canvas untouched.
                DesignPanel.SetPenStatus(Constant.pencilLine, Constant.pencilColor);

                //设置主画板画板状态
                if (Constant.witeBoardWin != null)
                {
                    Constant.witeBoardWin.SetPenStatus();
                }

                return;
            }
            else
            {
                //设置主画板画板状态
                if (Constant.witeBoardWin != null)
                {
                    // With a whiteboard window open, only it is switched to the pen, and the local
                    // screen canvas keeps its old mode.
                    Constant.witeBoardWin.SetPenStatus();
                    return;
                }

                //设置当前屏幕状态

                ink.UseCustomCursor = false;
                ink.UpdateLayout();

                Constant.curScreenInkStatus = CursorStatus.Pen;

                // InkCanvas uses its Cursor property only while UseCustomCursor is true, so both
                // branches set it. The stock pen cursor is the fallback when no custom pen cursor
                // is loaded.
                if (Constant.penCursor != null)
                {
                    ink.UseCustomCursor = true;
                    ink.Cursor = Constant.penCursor;
                }
                else
                {
                    ink.UseCustomCursor = true;
                    ink.Cursor = Cursors.Pen;
                }


                // WPF does not hit-test a null background, so the canvas gets a brush to catch
                // input over its whole area. The 0.01 opacity keeps whatever lies behind the
                // window visible.
                if (ink.Background == null)
                {
                    ink.Background = new SolidColorBrush(Colors.White);
                }

                // Colour and opacity are set on the brush itself, so an existing background brush
                // is recoloured instead of replaced.
                ink.Background.SetValue(SolidColorBrush.ColorProperty, Colors.White);
                ink.Background.SetValue(Brush.OpacityProperty, 0.01);
                ink.EditingMode = InkCanvasEditingMode.Ink;
                // A new DrawingAttributes object is built on each call from the current width and
                // colour. Its width and height are equal, so the elliptical tip is round.
                // FitToCurve smooths strokes into curves. The same object is stored in
                // Constant.curDrawAttr so other code can read the active pen.
                DrawingAttributes daaa = new DrawingAttributes();
                daaa.Width = Constant.pencilLine;
                daaa.Height = Constant.pencilLine;
                daaa.Color = Constant.pencilColor;
                daaa.StylusTip = StylusTip.Ellipse;
                daaa.FitToCurve = true;

                ink.DefaultDrawingAttributes = daaa;
                Constant.curDrawAttr = daaa;
            }
        }
        #region   擦除设置

        /// <summary>
        /// Mirrors PencilButton_Click, but toggles the single PopClear popup and ends by selecting
        /// the eraser. The panels it closes first differ from those the pen handler closes.
        /// </summary>
        private void EraserButton_Click(object sender, RoutedEventArgs e)
        {
            CloseCustomPanel();
            CloseCoursePanel();
            CloseSysSetPanel();
            var name = (sender as Button).Name;
            switch (name)
            {
                case "EraserButton":
                    if (PopClear.Visibility == Visibility.Hidden)
                    {
                        var left = Canvas.GetLeft(DragThumb);
                        var top = Canvas.GetTop(DragThumb);
                        // Same 113 threshold as the pen popup. The gap is 10 units instead of 4.
                        if (top > 113)
                        {
                            PolygonUpClear.Visibility = Visibility.Visible;
                            PolygonDownClear.Visibility = Visibility.Hidden;
                            // Centres the popup 3.5 thumb widths right of the thumb's left edge.
                            // With left 500, thumb width 40 and popup width 160: 500 + 160 - 20 -
                            // 80 = 560, so the centre is 640.
                            var leftVal = left + DragThumb.ActualWidth * 4 - DragThumb.ActualWidth / 2 - PopClear.ActualWidth / 2;
                            var topVal = top - PopClear.ActualHeight - 10;
                            Canvas.SetLeft(PopClear, leftVal);
                            Canvas.SetTop(PopClear, topVal);
                        }
                        else
                        {
                            PolygonUpClear.Visibility = Visibility.Hidden;
                            PolygonDownClear.Visibility = Visibility.Visible;
                            var leftVal = left + DragThumb.ActualWidth * 4 - DragThumb.ActualWidth / 2 - PopClear.ActualWidth / 2;
                            var topVal = top + DragThumb.ActualHeight + 10;
                            Canvas.SetLeft(PopClear, leftVal);
                            Canvas.SetTop(PopClear, topVal);
                        }
                        PopClear.Visibility = Visibility.Visible;
                        OpenCloseFunction(true);
                    }
                    else
                    {
                        PopClear.Visibility = Visibility.Hidden;
                    }
                    break;
                case "EraserButton2":
                    if (PopClear.Visibility == Visibility.Hidden)
                    {
                        var left = Canvas.GetLeft(DragThumb);
                        var top = Canvas.GetTop(DragThumb);
                        if (top > 113)
                        {
                            PolygonUpClear.Visibility = Visibility.Visible;
                            PolygonDownClear.Visibility = Visibility.Hidden;
                            // Centre is 2.5 thumb widths left of the thumb. With left 500, thumb
                            // width 40 and popup width 160: 500 - 120 + 20 - 80 = 320, so the
                            // centre is 400.
                            var leftVal = left - DragThumb.ActualWidth * 3 + DragThumb.ActualWidth / 2 - PopClear.ActualWidth / 2;
                            var topVal = top - PopClear.ActualHeight - 10;
                            Canvas.SetLeft(PopClear, leftVal);
                            Canvas.SetTop(PopClear, topVal);
                        }
                        else
                        {
                            PolygonUpClear.Visibility = Visibility.Hidden;
                            PolygonDownClear.Visibility = Visibility.Visible;
                            var leftVal = left - DragThumb.ActualWidth * 3 + DragThumb.ActualWidth / 2 - PopClear.ActualWidth / 2;
                            var topVal = top + DragThumb.ActualHeight + 10;
                            Canvas.SetLeft(PopClear, leftVal);
                            Canvas.SetTop(PopClear, topVal);
                        }
                        PopClear.Visibility = Visibility.Visible;
                        OpenCloseFunction(true);
                    }
                    else
                    {
                        PopClear.Visibility = Visibility.Hidden;
                    }
                    break;
                case "EraserButton3":
                    if (PopClear.Visibility == Visibility.Hidden)
                    {
                        var left = Canvas.GetLeft(DragThumb);
                        var top = Canvas.GetTop(DragThumb);
                        // Side placements hide both pointer polygons. Near the left edge, offsets
                        // come from BtnClear's size. With a 40 by 40 BtnClear and left 50, the
                        // popup goes to left 98 and to top plus 112.
                        if (left < 100)
                        {
                            PolygonUpClear.Visibility = Visibility.Hidden;
                            PolygonDownClear.Visibility = Visibility.Hidden;
                            Canvas.SetLeft(PopClear, left + BtnClear.ActualWidth + 8);
                            Canvas.SetTop(PopClear, top + BtnClear.ActualHeight * 3 - 8);
                        }
                        else
                        {
                            PolygonUpClear.Visibility = Visibility.Hidden;
                            PolygonDownClear.Visibility = Visibility.Hidden;
                            Canvas.SetLeft(PopClear, left - BtnClear.ActualWidth - 12);
                            // The right-side placement uses a fixed vertical offset of 182 units
                            // below the thumb's top, not one based on BtnClear's height.
                            Canvas.SetTop(PopClear, top + 186 - 4);
                        }
                        PopClear.Visibility = Visibility.Visible;
                        OpenCloseFunction(true);
                    }
                    else
                    {
                        PopClear.Visibility = Visibility.Hidden;
                    }
                    break;
                case "EraserButton4":
                    if (PopClear.Visibility == Visibility.Hidden)
                    {
                        var left = Canvas.GetLeft(DragThumb);
                        var top = Canvas.GetTop(DragThumb);
                        if (left < 100)
                        {
                            PolygonUpClear.Visibility = Visibility.Hidden;
                            PolygonDownClear.Visibility = Visibility.Hidden;
                            Canvas.SetLeft(PopClear, left + BtnClear.ActualWidth + 10);
                            // Both sides of the fourth variant raise the popup 188 units above the
                            // thumb's top. They differ only in which side of BtnClear it goes.
                            Canvas.SetTop(PopClear, top - 180 - 8);
                        }
                        else
                        {
                            PolygonUpClear.Visibility = Visibility.Hidden;
                            PolygonDownClear.Visibility = Visibility.Hidden;
                            Canvas.SetLeft(PopClear, left - BtnClear.ActualWidth - 10);
                            Canvas.SetTop(PopClear, top - 180 - 8);
                        }
                        PopClear.Visibility = Visibility.Visible;
                        OpenCloseFunction(true);
                    }
                    else
                    {
                        PopClear.Visibility = Visibility.Hidden;
                    }
                    break;
            }
            // Uses the default 50 by 65 eraser with no explicit cursor, so Constant.eraserCur or
            // the stock cursor applies.
            SetEraserStatus();
        }

        /// <summary>
        /// The width and height set the eraser rectangle, and cursor overrides the stored eraser
        /// cursor. Both affect only this window's own ink canvas, because the design panel and
        /// whiteboard calls take no arguments.
        /// </summary>
        private void SetEraserStatus(int width = 50, int height = 65, Cursor cursor = null)
        {
            // The previous tool is saved only when entering eraser mode. Repeated eraser clicks
            // therefore keep the earlier tool: after Pen then two eraser clicks, preStatus is
            // still Pen. BtnClear_Click depends on this to restore that tool.
            if (Constant.curStatus != CursorStatus.Eraser)
            {
                Constant.preStatus = Constant.curStatus;
            }

            Constant.curStatus = CursorStatus.Eraser;
            MouseButton.IsSelect = false;
            MouseButton2.IsSelect = false;
            MouseButton3.IsSelect = false;
            MouseButton4.IsSelect = false;

            EraserButton.IsSelect = true;
            EraserButton2.IsSelect = true;
            EraserButton3.IsSelect = true;
            EraserButton4.IsSelect = true;

            PencilButton.IsSelect = false;
            PencilButton2.IsSelect = false;
            PencilButton3.IsSelect = false;
            PencilButton4.IsSelect = false;

            //如果属性设置面板打开
            if (Constant.IsDesignPanelOpen)
            {
                // With the design panel open, only the panel is switched. The early return skips
                // the whiteboard and the local canvas.
                DesignPanel.SetEraser();
                return;
            }

            //设置主画板橡皮状态
            if (Constant.witeBoardWin != null)
            {
                Constant.witeBoardWin.SetEraserStatus();
                return;
            }

            //设置当前屏幕为橡皮状态
            {
                // The local canvas gets the same barely visible, hit-testable background as in pen
                // mode, so erasing still receives input over the whole area.
                Constant.curScreenInkStatus = CursorStatus.Eraser;
                if (ink.Background == null)
                {
                    ink.Background = new SolidColorBrush(Colors.White);
                }
                ink.Background.SetValue(SolidColorBrush.ColorProperty, Colors.White);
                ink.Background.SetValue(Brush.OpacityProperty, 0.01);
                // EraseByPoint removes only the parts of strokes that the eraser shape passes
                // over, splitting strokes where needed, rather than deleting whole strokes.
                ink.EditingMode = InkCanvasEditingMode.EraseByPoint;
                ink.UseCustomCursor = false;
                ink.UpdateLayout();
                // The last argument is the rotation, so the rectangle stays axis-aligned with the
                // given width and height.
                RectangleStylusShape size = new RectangleStylusShape(width, height, 0);
                ink.EraserShape = size;
                // Cursor priority is the explicit argument, then Constant.eraserCur. Without
                // either, UseCustomCursor is turned off and InkCanvas shows its default eraser
                // cursor.
                if (cursor == null)
                {
                    if (Constant.eraserCur != null)
                    {
                        ink.UseCustomCursor = true;
                        ink.Cursor = Constant.eraserCur;
                    }
                    else
                    {
                        ink.UseCustomCursor = false;
                    }
                }
                else
                {
                    ink.UseCustomCursor = true;
                    ink.Cursor = cursor;
                }
            }
        }


        #endregion

        #region   清除设置

        /// <summary>
        /// The mirror window's strokes are cleared only when it exists and its toggle in the design
        /// panel is selected. This happens on top of the normal clearing below.
        /// </summary>
        private void BtnClear_Click(object sender, RoutedEventArgs e)
        {
            //清除第二屏镜像内容面板中的笔迹
            if (Constant.wSecondPreScreen != null && DesignPanel.ShowSecondSameScreenButton.IsSelect)
            {
                Constant.wSecondPreScreen.ink.Strokes.Clear();
            }

            ///如果属性设置面板打开
            if (Constant.IsDesignPanelOpen)
            {
                DesignPanel.ClearInk();
            }
            ///如果属性设置面板关闭
            else
            {
                //设置主画板画板状态
                if (Constant.witeBoardWin != null)
                {
                    Constant.witeBoardWin.ClearInk();
                }
                else
                {
                    ClearScreen();
                }
            }

            // After clearing, the tool saved before the eraser is restored. Only Pen and Cursor
            // are handled; any other saved value leaves the current mode as it is. The clear popup
            // is closed last either way.
            switch (Constant.preStatus)
            {
                case CursorStatus.Pen:
                    SetPencil();
                    break;
                case CursorStatus.Cursor:
                    SetCursorStatus();
                    break;
            }
            CloseBtnClear();
        }

        /// <summary>
        /// 清除屏幕
        /// </summary>
        private void ClearScreen()
        {
            // A failure while clearing strokes is logged with its message instead of escaping to
            // the click handler, so the rest of BtnClear_Click still runs.
            try
            {
                ink.Strokes.Clear();
            }
            catch (Exception e)
            {
                LogHelper.Info("清屏出现错误：" + e.Message);
            }
        }
        #endregion
        #region 录屏
        /// <summary>
        /// 关闭录屏功能
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void StopReCordButton_Click(object sender, RoutedEventArgs e)
        {
            // Delegates to StopRecord; the sender and event arguments are not used.
            StopRecord();
        }
        #endregion
    }
}
