using System.Windows;

namespace CourseDesign.Common.Window
{
    public static class WindowExtensions
    {
        /// <summary> 最大化时不遮住任务栏 </summary>
        public static void MaxCoverTaskbarNot(this System.Windows.Window window)
        {
            window.MaxWidth = SystemParameters.WorkArea.Width;
            window.MaxHeight = SystemParameters.WorkArea.Height;
        }
    }
}
