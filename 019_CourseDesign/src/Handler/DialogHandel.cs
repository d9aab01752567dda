/*
 * Takes over the browser's file chooser only when the first accept filter is the marker
 * ".attachment"; in every other case it returns false, leaving CefSharp to handle the dialog
 * itself. When it takes over, the marker is removed and the remaining extensions become the filter
 * of a single-file Open dialog, shown modally on the window's dispatcher. The chosen path is
 * passed to the callback, or the request is cancelled. Returning true tells CefSharp the dialog
 * was handled.
 */
using CefSharp;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Microsoft.Win32;

namespace CourseDesign.Handler
{
    /// <summary>
    /// cefsharp选择文件窗口
    /// </summary>
    public class DialogHandel : IDialogHandler
    {
        private readonly Window _window;

        public DialogHandel(Window window)
        {
            _window = window;
        }

        public bool OnFileDialog(IWebBrowser chromiumWebBrowser, IBrowser browser, CefFileDialogMode mode,
            CefFileDialogFlags flags, string title, string defaultFilePath, List<string> acceptFilters,
            int selectedAcceptFilter, IFileDialogCallback callback)
        {
            if (acceptFilters == null || !acceptFilters.Any())
            {
                return false;
            }
            if (acceptFilters[0] != ".attachment")
            {
                return false;
            }

            // Removes the marker from the caller's list itself. For example, [".attachment",
            // ".pdf", ".doc"] becomes the filter 自定义文件(*.pdf;*.doc)|*.pdf;*.doc.
            acceptFilters.RemoveAt(0);
            var filter = $"自定义文件({string.Join(";", acceptFilters.Select(s => $"*{s}"))})|{string.Join(";", acceptFilters.Select(s => $"*{s}"))}";
            string filename = null;
            // Blocks until the dialog closes, so filename is set before the callback below runs.
            _window.Dispatcher.Invoke(() =>
            {
                OpenFileDialog openFile = new OpenFileDialog() {Filter = filter};
                if (openFile.ShowDialog(_window) ?? false)
                {
                    filename = openFile.FileName;
                }
            });
            if (!string.IsNullOrEmpty(filename))
            {
                callback.Continue(selectedAcceptFilter, new List<string>() { filename });
            }
            else
            {
                callback.Cancel();
            }

            return true;
        }
    }
}
