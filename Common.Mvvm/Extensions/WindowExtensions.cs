/*
 * Binds a window to its view model: sets DataContext, then attaches handlers for whichever
 * optional interfaces the view model implements.
 */
using System.Windows;
using Common.Mvvm.Model;

namespace Common.Mvvm.Extensions
{
    public static class WindowExtensions
    {
        /// <summary>
        /// 设置DataContext，并在窗口加载、关闭前、关闭后调用视图模型的LoadedAsync、IsCancelCloseView、CloseCompleted；
        /// 视图模型的CloseModel关闭此窗口
        /// </summary>
        public static void RegisterDataContext(this Window window, object viewModel)
        {
            window.DataContext = viewModel;
            // Only a DefaultCloseModel receives the window's Close; other IViewCloseModel
            // implementations get nothing here.
            if (viewModel is IViewClose viewClose && viewClose.CloseModel is DefaultCloseModel closeModel)
            {
                closeModel.CloseAction = window.Close;
            }
            if (viewModel is IViewLoaded viewLoaded)
            {
                window.Loaded += (sender, args) => viewLoaded.LoadedAsync();
            }
            if (viewModel is IViewClosing viewClosing)
            {
                // The polarity is the reverse of Mvvm.Common.WindowExtensions: here true cancels
                // the close.
                window.Closing += (sender, args) => args.Cancel = viewClosing.IsCancelCloseView();
            }
            if (viewModel is IViewCloseCompleted closeCompleted)
            {
                window.Closed += (sender, args) => closeCompleted.CloseCompleted();
            }
        }
    }
}
