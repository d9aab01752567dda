using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using DoubleScreenTransferModel;

namespace SolreVia.Views
{
    /// <summary>
    /// 三指移动窗口的动画：在原窗口位置显示其截图，向左或向右滑出屏幕后关闭
    /// </summary>
    public class MoveWindowAnimationView : Window
    {
        public MoveWindowAnimationView(MoveWindowInfo info)
        {
            WindowStyle = WindowStyle.None;
            AllowsTransparency = true;
            Background = Brushes.Transparent;
            ShowInTaskbar = false;
            Topmost = true;
            Left = info.WindowArea.Left;
            Top = info.WindowArea.Top;
            Width = info.WindowArea.Width;
            Height = info.WindowArea.Height;
            if (info.WindowImageData != null)
            {
                var image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = new MemoryStream(info.WindowImageData);
                image.EndInit();
                Content = new Image { Source = image, Stretch = Stretch.Fill };
            }
            Loaded += (s, e) =>
            {
                var to = info.IsRight ? SystemParameters.VirtualScreenLeft + SystemParameters.VirtualScreenWidth : SystemParameters.VirtualScreenLeft - Width;
                var animation = new DoubleAnimation(Left, to, TimeSpan.FromMilliseconds(300));
                animation.Completed += (o, a) => Close();
                BeginAnimation(LeftProperty, animation);
            };
        }
    }
}
