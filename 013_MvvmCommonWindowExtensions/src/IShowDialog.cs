/*
 * Dialog service contract that the window extensions resolve, with a single-button variant and an
 * OK/Cancel variant.
 */
using System.Windows;

namespace Mvvm.Common.WindowExtensions
{
    public interface IShowDialog
    {
        bool ShowDialog(Window window, string message, string caption, string okButtonStr);

        bool? ShowDialogResult(Window window, string message, string caption, string okButtonStr,
            string cancelButtonStr);
    }
}
