using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SolreVia
{
    /// <summary>
    /// 测验/作业的白板：书写后把图片和笔迹（isf）交回页面；主界面的笔、橡皮、清除、鼠标按钮作用于它
    /// </summary>
    public partial class WiteBoardWin : Window
    {
        /// <summary>
        /// 上次的笔迹文件（有则载入）
        /// </summary>
        public string isfFileUrl;
        public Action<bool> M_Action_SetPenForWiteBoard;
        /// <summary>
        /// 图片路径、笔迹路径；取消时为空
        /// </summary>
        public Action<string, string> M_Action_ReturnValue;
        private bool _returned;

        public WiteBoardWin()
        {
            InitializeComponent();
        }

        public void SetPenStatus()
        {
            ink.DefaultDrawingAttributes = new DrawingAttributes { Width = Constant.pencilLine, Height = Constant.pencilLine, Color = Constant.pencilColor, StylusTip = StylusTip.Ellipse, FitToCurve = true };
            ink.EditingMode = InkCanvasEditingMode.Ink;
        }

        public void SetEraserStatus()
        {
            ink.EraserShape = new RectangleStylusShape(50, 65);
            ink.EditingMode = InkCanvasEditingMode.EraseByPoint;
        }

        public void ClearInk() => ink.Strokes.Clear();

        public void SetCursor() => ink.EditingMode = InkCanvasEditingMode.None;

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(isfFileUrl) && File.Exists(isfFileUrl))
            {
                using (var stream = File.OpenRead(isfFileUrl))
                {
                    ink.Strokes = new StrokeCollection(stream);
                }
            }
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            string dir = Path.Combine(Path.GetTempPath(), "WiteBoard");
            Directory.CreateDirectory(dir);
            string name = Guid.NewGuid().ToString("N");
            string isfPath = Path.Combine(dir, name + ".isf");
            using (var stream = File.Create(isfPath))
            {
                ink.Strokes.Save(stream);
            }
            var bitmap = new RenderTargetBitmap((int)ink.ActualWidth, (int)ink.ActualHeight, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(ink);
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            string picPath = Path.Combine(dir, name + ".png");
            using (var stream = File.Create(picPath))
            {
                encoder.Save(stream);
            }
            Return(picPath, isfPath);
            Close();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e) => Close();

        private void Window_Closed(object sender, EventArgs e)
        {
            Return("", "");
            M_Action_SetPenForWiteBoard?.Invoke(false);
            Constant.witeBoardWin = null;
        }

        private void Return(string picPath, string isfPath)
        {
            if (_returned)
                return;
            _returned = true;
            M_Action_ReturnValue?.Invoke(picPath, isfPath);
        }
    }
}
