/*
 * Makes a window topmost and, unless configured otherwise, keeps re-asserting that state on a
 * timer. SetTopMost sets the flag and lets the caller configure a TopMostOption. It then starts
 * the timer right away, or once the window has loaded. The same option instance is read on every
 * tick, so calling Cancel later stops the timer, and closing the window stops it too.
 */
using System;
using System.Windows;
using System.Windows.Threading;

// ReSharper disable once CheckNamespace
namespace Mvvm.Common.WindowExtensions
{
    public static class TopMostExtensions
    {
        /// <summary>
        ///     窗口置顶，如果不加入该方法默认不会置顶
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="t"></param>
        /// <param name="optionAction"></param>
        /// <returns></returns>
        public static T SetTopMost<T>(this T t, Action<TopMostOption> optionAction = null) where T : Window
        {
            t.Topmost = true;
            TopMostOption option = new TopMostOption();
            optionAction?.Invoke(option);
            // With IsAlways set to false, only the Topmost flag is set and no timer is started.
            if (option.IsAlways == false)
                return t;

            if (t.IsLoaded)
                SetWindowTopMost(t, option);
            else
                t.Loaded += (sender, args) => SetWindowTopMost(t, option);
            return t;
        }

        private static void SetWindowTopMost(Window window, TopMostOption option)
        {
            // If Cancel was called before the window loaded, no timer is created.
            if (option.IsCancel)
                return;

            bool isClose = false;
            // The closed flag lets the tick handler stop the timer once the window has closed;
            // otherwise the timer would keep firing.
            window.Closed += (sender, args) => { isClose = true; };

            DispatcherTimer timer = new DispatcherTimer();
            timer.Tick += (sender, args) =>
            {
                if (isClose || option.IsCancel)
                {
                    timer.Stop();
                    return;
                }
                if (window.WindowState == WindowState.Minimized)
                    return;
                //让窗体置顶。
                window.Topmost = false;
                // Setting the flag to false first makes this assignment a real change, so WPF
                // reapplies the topmost placement; assigning true while it is already true would
                // change nothing.
                window.Topmost = true;

            };
            // The default interval is one second, so a covered window is raised again within about
            // a second.
            timer.Interval = option.CheckTopInterval;
            timer.Start();
        }

    }

    public class TopMostOption
    {
        internal bool IsCancel { get; private set; }

        public void Cancel()
        {
            IsCancel = true;
        }

        /// <summary>
        ///     每次置顶指定的时间间隔
        /// </summary>
        public TimeSpan CheckTopInterval { get; set; } = TimeSpan.FromSeconds(1);

        /// <summary>
        ///     是否一直保持置顶
        /// </summary>
        public bool IsAlways { get; set; } = true;
    }
}
