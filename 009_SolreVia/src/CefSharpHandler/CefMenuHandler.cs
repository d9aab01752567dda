using CefSharp;

namespace SolreVia.CefSharpHandler
{
    /// <summary>
    /// 去掉页面的右键菜单
    /// </summary>
    public class CefMenuHandler : IContextMenuHandler
    {
        public void OnBeforeContextMenu(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model)
        {
            model.Clear();
        }
    }
}
