/*
 * Page bridge for the live or dual-teacher list: it keeps which list is shown, reloads the page,
 * and routes native window requests to its own OpenWindow event.
 */
using System;
using CefSharp;
using CommonLibrary.CefSharp.Model;

namespace MicroLecturerLive.View.BoundObjects
{
    /// <summary>
    /// 直播/双师课堂列表页的桥：页面要打开的原生窗口交给列表窗口（OpenWindow）
    /// </summary>
    public class LiveListBoundObject : LiveBoundObject
    {
        /// <summary>列表是直播（true）还是双师课堂</summary>
        public bool IsLive { get; private set; }

        /// <summary>
        /// Hides the inherited member of the same name; OpenNativeWindow raises this event, and
        /// nothing happens when there is no subscriber.
        /// </summary>
        public new event Action<OpenWindowData, string> OpenWindow;

        public void SetIsLive(bool isLive)
        {
            IsLive = isLive;
        }

        public void Reload()
        {
            // Does nothing when no h5Control is attached.
            h5Control?.Browser.Reload();
        }

        protected override void OpenNativeWindow(OpenWindowData data, string url)
        {
            OpenWindow?.Invoke(data, url);
        }
    }
}
