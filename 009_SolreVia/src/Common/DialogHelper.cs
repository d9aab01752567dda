/*
 * Wraps MessageBox for confirm prompts that return true only on OK.
 */
using System.Windows;

namespace SolreVia.Common
{
    public static class DialogHelper
    {
        /// <summary>
        /// 提示框：只有确定时返回 true；有取消按钮时，取消返回 false
        /// </summary>
        public static bool? ShowDialog(string message, string title = "提示", bool isShowOk = true, bool isShowCancel = false, string okText = "确定", string cancelText = "取消", Window window = null)
        {
            var button = isShowCancel ? MessageBoxButton.OKCancel : MessageBoxButton.OK;
            // With a window given, the box is owned by it and stays above it.
            var result = window == null ? MessageBox.Show(message, title, button) : MessageBox.Show(window, message, title, button);
            // The result is never null: OK gives true, any other result false.
            return result == MessageBoxResult.OK;
        }
    }
}
