/*
 * Indeterminate progress bar, 120 by 6, used as a loading indicator; the host shows or hides it.
 */
using System.Windows.Controls;

namespace CommonLibrary.CustomControls.Loading
{
    /// <summary>
    /// 加载中遮罩：显示、隐藏由宿主设置 Visibility，前景色随背景切换
    /// </summary>
    public class LoadingControl : UserControl
    {
        public LoadingControl()
        {
            Content = new ProgressBar { IsIndeterminate = true, Width = 120, Height = 6 };
        }
    }
}
