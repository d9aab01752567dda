/*
 * Extends InkCanvas so that three bindable properties drive its editing mode, cursor, background
 * and drawing attributes: a cursor status, a pen colour and a pen line type. Each property's
 * change callback calls a Change method, which does nothing in design mode or before the control
 * is loaded; the Loaded handler then applies the current Status once. Status selects pen, eraser,
 * plain mouse or clear-screen handling. Clear screen wipes the strokes and sets Status back to the
 * remembered earlier value, which runs the callback chain again.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using Mvvm.Common.WindowExtensions;
using SolreVia.CustomControls;

using SolreVia.Enum;
using SolreVia.Extensions;
using Cursors = System.Windows.Input.Cursors;
using Point = System.Windows.Point;

namespace SolreVia.UserControls
{
    public class InkCanvasEx : InkCanvas
    {
        public InkCanvasEx()
        {
            this.Loaded += InkLoaded;
        }

        /// <summary>
        /// Last Status seen that was either the enum's default value or Cursor;
        /// SetClearScreenStatus restores it, falling back to the default value when nothing was
        /// recorded.
        /// </summary>
        private CursorStatus? _preStatus;

        #region 成员属性

        public static readonly DependencyProperty LineTypeProperty =
            DependencyProperty.Register(
                "LineType",
                typeof(PencilLineType),
                typeof(InkCanvasEx),
                new PropertyMetadata(default(PencilLineType), LineTypePropertyChangedCallback));

        public static readonly DependencyProperty ColorTypeProperty =
            DependencyProperty.Register(
                "ColorType",
                typeof(PencilColorType),
                typeof(InkCanvasEx),
                new PropertyMetadata(PencilColorType.Red, ColorTypePropertyChangedCallback));


        /// <summary>
        /// Defaults to Pen, and WPF raises no change callback for a default value, so InkLoaded is
        /// what applies the initial pen setup.
        /// </summary>
        public static readonly DependencyProperty StatusProperty =
            DependencyProperty.Register(
                "Status",
                typeof(CursorStatus),
                typeof(InkCanvasEx),
                new PropertyMetadata(CursorStatus.Pen, StatusPropertyChangedCallback));


        #endregion


        /// <summary>
        /// 光标状态
        /// </summary>
        public CursorStatus Status
        {
            get { return (CursorStatus)GetValue(StatusProperty); }
            set { SetValue(StatusProperty, value); }
        }

        /// <summary>
        /// 笔的颜色
        /// </summary>
        public PencilColorType ColorType
        {
            get { return (PencilColorType)GetValue(ColorTypeProperty); }
            set { SetValue(ColorTypeProperty, value); }
        }

        /// <summary>
        /// 笔的类型
        /// </summary>
        public PencilLineType LineType
        {
            get { return (PencilLineType)GetValue(LineTypeProperty); }
            set { SetValue(LineTypeProperty, value); }
        }

        /// <summary>
        /// 笔
        /// </summary>
        public void ChangeLineType()
        {
            if (this.GetIsInDesignMode())
            {
                return;
            }

            // Changes made before loading are not applied here; InkLoaded applies the state from
            // the current property values once the control is loaded.
            if (!IsLoaded)
            {
                return;
            }

            SetPenStatus();
        }

        /// <summary>
        /// 笔
        /// </summary>
        public void ChangeColorType()
        {
            if (this.GetIsInDesignMode())
            {
                return;
            }

            if (!IsLoaded)
            {
                return;
            }

            SetPenStatus();
        }


        /// <summary>
        /// 状态改变
        /// </summary>
        public void ChangeCursorStatus()
        {
            if (this.GetIsInDesignMode())
            {
                return;
            }
            if (!this.IsLoaded)
            {
                return;
            }
            // Recording happens before the switch, so entering Cursor or the default value updates
            // the mode that clear screen later returns to.
            SetPreStatus();
            switch (Status)
            {
                case CursorStatus.Pen:
                    SetPenStatus();
                    break;
                case CursorStatus.Eraser:
                    SetEraserStatus();
                    break;
                case CursorStatus.ClearScreen:
                    SetClearScreenStatus();
                    break;
                case CursorStatus.Cursor:
                    SetMouseStatus();
                    break;
                default:
                    break;
            }

        }

        private void SetPreStatus()
        {
            if (Status == default(CursorStatus) || Status == CursorStatus.Cursor)
            {
                _preStatus = Status;
            }
        }

        /// <summary>
        /// 状态改变的回调
        /// </summary>
        private static void StatusPropertyChangedCallback(
            DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            var canvasEx = d as InkCanvasEx;
            if (canvasEx == null)
            {
                return;
            }

            canvasEx.ChangeCursorStatus();
        }

        /// <summary>
        /// 笔颜色改变的回调
        /// </summary>
        private static void ColorTypePropertyChangedCallback(
            DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            var canvasEx = d as InkCanvasEx;
            if (canvasEx == null)
            {
                return;
            }

            canvasEx.ChangeColorType();
        }

        /// <summary>
        /// 笔类型改变的回调
        /// </summary>
        private static void LineTypePropertyChangedCallback(
            DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            var canvasEx = d as InkCanvasEx;
            if (canvasEx == null)
            {
                return;
            }

            canvasEx.ChangeLineType();
        }

        /// <summary>
        ///  窗口初始化
        /// </summary>
        private void InkLoaded(object sender, RoutedEventArgs e)
        {
            if (this.GetIsInDesignMode())
            {
                return;
            }

            ChangeCursorStatus();
        }

        /// <summary>
        /// 设置为笔状态
        /// </summary>
        private void SetPenStatus()
        {
            // InkCanvas only shows the Cursor property when UseCustomCursor is true; if no pen
            // cursor was loaded, the system Pen cursor is used.
            UseCustomCursor = true;
            this.Cursor = Constant.penCursor ?? System.Windows.Input.Cursors.Pen;

            ShowBackground();
            // Below, the numeric value of LineType sets both tip width and height, so a member
            // whose value is 4 gives a 4 by 4 ellipse tip, and FitToCurve smooths the strokes.
            EditingMode = InkCanvasEditingMode.Ink;
            //脱墨层细节展示（脱墨层画笔属性）
            DefaultDrawingAttributes = new DrawingAttributes
            {
                Width = (int)LineType,
                Height = (int)LineType,
                Color = ColorType.GetColor(),
                StylusTip = StylusTip.Ellipse,
                FitToCurve = true
            };
        }

        /// <summary>
        ///  设置为鼠标状态
        /// </summary>
        private void SetMouseStatus()
        {
            // A null background is not hit-testable in WPF, so in mouse mode input over empty
            // areas reaches whatever lies beneath the canvas, while EditingMode None stops inking.
            TransparentBackground();
            this.Cursor = Cursors.Arrow;
            EditingMode = InkCanvasEditingMode.None;
            UseCustomCursor = false;
        }

        private void SetEraserStatus()
        {
            ShowBackground();
            EditingMode = InkCanvasEditingMode.EraseByPoint;
            
            // The standard InkCanvas eraser cursor is used unless a custom eraser cursor is
            // available, in which case that one replaces it.
            UseCustomCursor = false;

            // Erases with a 50 by 65 rectangle, unrotated.
            RectangleStylusShape r = new RectangleStylusShape(50, 65, 0);
            EraserShape = r;
            if (Constant.eraserCur != null)
            {
                UseCustomCursor = true;
                this.Cursor = Constant.eraserCur;
            }
           
        }



        /// <summary>
        /// 设置为清屏状态
        /// </summary>
        private void SetClearScreenStatus()
        {
            // Setting Status re-enters StatusPropertyChangedCallback, which applies the restored
            // mode at once; if nothing was recorded, GetValueOrDefault yields the enum's default
            // value.
            Strokes.Clear();
            Status = _preStatus.GetValueOrDefault();
        }

        /// <summary>
        /// 背景设置
        /// </summary>
        private void ShowBackground()
        {
            // A background that is already present, whether set here earlier or by the host, is
            // kept as it is.
            if (this.Background != null)
            {
                return;
            }

            //使用新方法解决触控笔热区空白问题
            Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);
            // An opacity just above zero keeps the brush hit-testable across the whole canvas
            // while leaving it almost invisible.
            Background.SetValue(System.Windows.Media.Brush.OpacityProperty, 0.01);
        }

        /// <summary>
        /// 透明背景
        /// </summary>
        private void TransparentBackground()
        {
            // Removing the brush undoes ShowBackground, so the next switch to pen or eraser
            // creates a fresh one.
            Background = null;
        }
    }
}
