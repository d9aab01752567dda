/*
 * Implements the dialog service with the standard WPF MessageBox, owned by the window that is
 * passed in.
 */
using System.Windows;

namespace Mvvm.Common.WindowExtensions
{
    // 默认服务
    public class DefaultShowDialog : IShowDialog
    {
        public bool ShowDialog(Window window, string message, string caption, string okButtonStr)
        {
            return MessageBox.Show(window, message, caption, MessageBoxButton.OK) == MessageBoxResult.OK;
        }

        public bool? ShowDialogResult(Window window, string message, string caption, string okButtonStr, string cancelButtonStr)
        {
            MessageBoxResult r = MessageBox.Show(window, message, caption,
                MessageBoxButton.OKCancel, MessageBoxImage.Question, MessageBoxResult.OK);

            // Maps OK to true and Cancel to false; any other result becomes null, which fits the
            // nullable return type in IShowDialog.
            switch (r)
            {
                case MessageBoxResult.OK:
                    return true;
                case MessageBoxResult.Cancel:
                    return false;
                default:
                    return null;
            }
        }
    }
}
