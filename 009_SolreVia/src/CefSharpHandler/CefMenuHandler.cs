using CommonLibrary.CefSharp.Handler;

namespace SolreVia.CefSharpHandler
{
    /// <summary>
    /// 去掉页面的右键菜单（白板代码用的名字，做法在 Common.CefSharp 的 ClearMenuHandler）
    /// </summary>
    public class CefMenuHandler : ClearMenuHandler
    {
    }
}
