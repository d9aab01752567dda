/*
 * A playback window whose only content is an FFME MediaElement. Its title binds to the
 * DataContext's Title. When a PlayerViewModel with a non-empty Url becomes the DataContext, the
 * video is opened and played; closing the window closes the media.
 */
using System;
using System.Windows;
using System.Windows.Data;
using MicroLecturer.Player.ViewModel;
using Unosquare.FFME;

namespace MicroLecturer.Player
{
    /// <summary>
    /// 回放窗口：DataContext 为 PlayerViewModel 时打开并播放其视频，关闭时停止
    /// </summary>
    public class PlayerWindow : Window
    {
        private readonly MediaElement _media = new MediaElement();

        public PlayerWindow()
        {
            Width = 960;
            Height = 600;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Content = _media;
            // The binding has no explicit source, so it follows whatever DataContext the window
            // gets.
            SetBinding(TitleProperty, new Binding(nameof(PlayerViewModel.Title)));
            DataContextChanged += async (s, e) =>
            {
                // Any other DataContext, or an empty Url, leaves the element idle. Url must be
                // absolute, since new Uri throws on relative text.
                if (e.NewValue is PlayerViewModel vm && !string.IsNullOrEmpty(vm.Url))
                {
                    await _media.Open(new Uri(vm.Url));
                    await _media.Play();
                }
            };
            Closed += async (s, e) => await _media.Close();
        }
    }
}
