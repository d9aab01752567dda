/*
 * Exposes a C# object to an H5 page under the name localJs, and finds the window that hosts the
 * control. Init stores the control, hooks its Loaded event (handled in the other part of this
 * class), registers the object and then navigates.
 */
using System.Windows;
using CefSharp;
using CommonLibrary.CefSharp.Controls;

namespace CommonLibrary.CefSharp
{
    /// <summary>
    /// 提供给H5页面调用的对象（页面中的名字为localJs）
    /// </summary>
    public abstract partial class AbstractBoundObject
    {
        protected H5Control h5Control;

        /// <summary>
        /// 注册到控件的浏览器，并打开url（为空时不打开）
        /// </summary>
        public void Init(H5Control control, string url)
        {
            h5Control = control;
            control.Loaded += ControlOnLoaded;
            // The object is registered before Address is set, so localJs is bound before the first
            // page loads. The boolean argument asks CefSharp to bind it asynchronously.
            control.Browser.JavascriptObjectRepository.Register("localJs", this, true, BindingOptions.DefaultBinder);
            if (!string.IsNullOrEmpty(url))
            {
                control.Browser.Address = url;
            }
        }

        /// <summary>
        /// 控件所在的窗口（在控件的线程上读取，页面的调用不在该线程）
        /// </summary>
        protected Window GetWindow()
        {
            // Invoke blocks the calling page thread until the UI thread has returned the window,
            // which is null while the control is not in one.
            return h5Control.Dispatcher.Invoke(() => Window.GetWindow(h5Control));
        }
    }
}
