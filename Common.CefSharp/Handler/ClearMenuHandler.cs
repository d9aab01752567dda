/*
 * Empties the page's context menu before it is shown, so right-clicking in the browser opens no
 * menu.
 */
using CefSharp;

namespace CommonLibrary.CefSharp.Handler
{
    /// <summary>
    /// 去掉页面的右键菜单
    /// </summary>
    public class ClearMenuHandler : IContextMenuHandler
    {
        public void OnBeforeContextMenu(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model)
        {
            model.Clear();
        }
    }
}
