/*
 * Window helpers: cap the maximized size at the work area, and show a modeless window with a Task
 * that completes when it closes.
 */
using System.Threading.Tasks;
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
            // Uses the primary monitor's work area at the time of the call; the cap is not updated
            // afterwards.
            window.MaxWidth = SystemParameters.WorkArea.Width;
            window.MaxHeight = SystemParameters.WorkArea.Height;
        }

        /// <summary>
        /// 以 owner 为父窗口显示（非模态），窗口关闭时任务完成
        /// </summary>
        public static Task ShowWindow(this Window window, Window owner)
        {
            var closed = new TaskCompletionSource<bool>();
            // Subscribed before Show, so a close that happens early still completes the task.
            window.Closed += (s, e) => closed.TrySetResult(true);
            window.Owner = owner;
            window.Show();
            return closed.Task;
        }
    }
}
