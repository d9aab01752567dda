using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace SolreVia.UserControls
{
    /// <summary>
    /// 图片框选控件：显示图片，在其上拖出保留（识别）区域，确认、取消按钮跟随选区
    /// </summary>
    public class ImgCropControl : UserControl
    {
        private readonly Image _image = new Image { Stretch = Stretch.Fill };
        private BitmapSource _source;

        public string PicPath { get; private set; }

        public CroppingAdorner CroppingAdorner { get; private set; }

        public ImgCropControl()
        {
            Content = _image;
        }

        public void SetImage(string picPath)
        {
            PicPath = picPath;
            _source = new BitmapImage(new Uri(picPath));
            _image.Source = _source;
            if (CroppingAdorner == null)
            {
                AdornerLayer layer = AdornerLayer.GetAdornerLayer(_image);
                if (layer != null)
                {
                    CroppingAdorner = new CroppingAdorner(_image);
                    layer.Add(CroppingAdorner);
                }
            }
        }

        /// <summary>
        /// 设置选区（控件坐标），Rect.Empty 为无选区
        /// </summary>
        public void UpdateRectangle(Rect rect)
        {
            CroppingAdorner?.SetRect(rect);
        }

        public void UpdateRectangle(double x, double y, double width, double height)
        {
            UpdateRectangle(new Rect(x, y, width, height));
        }

        /// <summary>
        /// 选区（控件坐标）
        /// </summary>
        public Rect GetCropRect()
        {
            return CroppingAdorner == null || CroppingAdorner.Rect.IsEmpty ? new Rect() : CroppingAdorner.Rect;
        }

        /// <summary>
        /// 选区换算到图片像素坐标
        /// </summary>
        public Rect GetPicRect()
        {
            Rect rect = GetCropRect();
            if (_source == null || ActualWidth <= 0 || ActualHeight <= 0)
            {
                return rect;
            }
            double sx = _source.PixelWidth / ActualWidth, sy = _source.PixelHeight / ActualHeight;
            return new Rect(rect.X * sx, rect.Y * sy, rect.Width * sx, rect.Height * sy);
        }

        public void ReSet()
        {
            CroppingAdorner?.Clear();
        }
    }

    /// <summary>
    /// 框选层：鼠标拖出矩形，附加的按钮排在矩形右下方
    /// </summary>
    public class CroppingAdorner : Adorner
    {
        private readonly VisualCollection _visuals;
        private readonly Canvas _canvas = new Canvas { Background = Brushes.Transparent };
        private readonly Rectangle _rectangle = new Rectangle { Stroke = Brushes.White, StrokeThickness = 2, Visibility = Visibility.Collapsed };
        private readonly List<UIElement> _controls = new List<UIElement>();
        private Point _start;

        public UIElement _btnOk;
        public UIElement _btnCannel;

        public Rect Rect { get; private set; } = Rect.Empty;

        public CroppingAdorner(UIElement adornedElement) : base(adornedElement)
        {
            _canvas.Children.Add(_rectangle);
            _visuals = new VisualCollection(this) { _canvas };
            _canvas.MouseLeftButtonDown += (s, e) => { _start = e.GetPosition(_canvas); _canvas.CaptureMouse(); };
            _canvas.MouseMove += (s, e) =>
            {
                if (_canvas.IsMouseCaptured)
                {
                    SetRect(new Rect(_start, e.GetPosition(_canvas)));
                }
            };
            _canvas.MouseLeftButtonUp += (s, e) => _canvas.ReleaseMouseCapture();
        }

        /// <summary>
        /// 加入按钮：名为btnOk、btnCannel的分别记为确认、取消
        /// </summary>
        public void AddControl(UIElement control)
        {
            if ((control as FrameworkElement)?.Name == "btnOk")
            {
                _btnOk = control;
            }
            else if ((control as FrameworkElement)?.Name == "btnCannel")
            {
                _btnCannel = control;
            }
            _controls.Add(control);
            _canvas.Children.Add(control);
            SetRect(Rect);
        }

        public void SetRect(Rect rect)
        {
            Rect = rect;
            bool show = !rect.IsEmpty && rect.Width > 0 && rect.Height > 0;
            _rectangle.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
            double left = show ? rect.Right : 0;
            for (int i = _controls.Count - 1; i >= 0; i--)
            {
                var control = _controls[i] as FrameworkElement;
                _controls[i].Visibility = show ? Visibility.Visible : Visibility.Collapsed;
                if (show && control != null)
                {
                    left -= double.IsNaN(control.Width) ? 40 : control.Width;
                    Canvas.SetLeft(control, left);
                    Canvas.SetTop(control, rect.Bottom + 4);
                }
            }
            if (show)
            {
                Canvas.SetLeft(_rectangle, rect.X);
                Canvas.SetTop(_rectangle, rect.Y);
                _rectangle.Width = rect.Width;
                _rectangle.Height = rect.Height;
            }
        }

        public void Clear()
        {
            foreach (var control in _controls)
            {
                _canvas.Children.Remove(control);
            }
            _controls.Clear();
            _btnOk = _btnCannel = null;
            SetRect(Rect.Empty);
        }

        protected override int VisualChildrenCount => _visuals.Count;

        protected override Visual GetVisualChild(int index) => _visuals[index];

        protected override Size ArrangeOverride(Size finalSize)
        {
            _canvas.Arrange(new Rect(finalSize));
            return finalSize;
        }
    }
}
