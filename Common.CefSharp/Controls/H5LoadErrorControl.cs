/*
 * Builds in code a centered failure message with a refresh button beneath it. BtnRefresh is public
 * so that a load handler such as CefWpfLoadHandler can hook its Click to reload the page.
 */
using System.Windows;
using System.Windows.Controls;

namespace CommonLibrary.CefSharp.Controls
{
    /// <summary>
    /// 页面加载失败时显示的提示，带刷新按钮
    /// </summary>
    public class H5LoadErrorControl : UserControl
    {
        public Button BtnRefresh { get; } = new Button { Content = "刷新", HorizontalAlignment = HorizontalAlignment.Center, Padding = new Thickness(16, 4, 16, 4) };

        public H5LoadErrorControl()
        {
            var panel = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            panel.Children.Add(new TextBlock { Text = "页面加载失败，请检查网络后刷新", HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 0, 0, 12) });
            panel.Children.Add(BtnRefresh);
            Content = panel;
        }
    }
}
