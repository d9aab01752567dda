/*
 * Calls WindowCloseCompleted after the window hosting the H5Control closes. On the control's first
 * Loaded the window is looked up and its Closed event is hooked, and each handler unsubscribes
 * itself so it runs once.
 */
using System;
using System.Windows;

namespace CommonLibrary.CefSharp
{
    public abstract partial class AbstractBoundObject
    {
        /// <summary>
        /// 控件所在的窗口关闭后调用
        /// </summary>
        protected virtual void WindowCloseCompleted()
        {
        }

        private void ControlOnLoaded(object sender, RoutedEventArgs e)
        {
            h5Control.Loaded -= ControlOnLoaded;
            var window = GetWindow();
            if (window != null)
            {
                window.Closed += WindowOnClosed;
            }
        }

        private void WindowOnClosed(object sender, EventArgs e)
        {
            ((Window)sender).Closed -= WindowOnClosed;
            WindowCloseCompleted();
        }
    }
}
