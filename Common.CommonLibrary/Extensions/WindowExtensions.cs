using System.Windows;

namespace Common.CommonLibrary.Extensions
{
    public static class WindowExtensions
    {
        /// <summary>
        /// 最大化时不遮住任务栏
        /// </summary>
        public static void MaxCoverTaskbarNot(this Window window)
        {
            window.MaxWidth = SystemParameters.WorkArea.Width;
            window.MaxHeight = SystemParameters.WorkArea.Height;
        }
    }
}
