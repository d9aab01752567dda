/*
 * WPF control whose whole content is one ChromiumWebBrowser, created with the control and exposed
 * as Browser for handlers and bound objects.
 */
using System.Windows.Controls;
using CefSharp.Wpf;

namespace CommonLibrary.CefSharp.Controls
{
    /// <summary>
    /// 显示H5页面的控件
    /// </summary>
    public class H5Control : UserControl
    {
        public ChromiumWebBrowser Browser { get; } = new ChromiumWebBrowser();

        public H5Control()
        {
            Content = Browser;
        }
    }
}
