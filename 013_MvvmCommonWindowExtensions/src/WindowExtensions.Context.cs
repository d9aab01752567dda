/*
 * Hands a window's lifecycle to a view model by testing which optional interfaces the model
 * implements: load notice, close veto, after-close notice, and a close request raised by the
 * model. The same window is returned so calls can be chained.
 */
using System.Windows;

// ReSharper disable once CheckNamespace
namespace Mvvm.Common.WindowExtensions
{
    public static partial class WindowExtensions
    {
        /// <summary>
        ///     注册窗体事件：把窗体的加载、关闭交给ViewModel
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="t"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        public static T RegisterContext<T>(this T t, IViewModel model) where T : Window
        {
            if (model is IModelLoaded loaded)
                t.Loaded += (sender, args) => loaded.Loaded();
            // Closing() returning false cancels the close; true lets the window close.
            if (model is IModelClosing closing)
                t.Closing += (sender, args) => args.Cancel = !closing.Closing();
            if (model is IModelCloseCompleted completed)
                t.Closed += (sender, args) => completed.CloseCompleted();
            if (model is IModelClose close)
                close.CloseModel.CloseRequest += () =>
                {
                    // The close request may come from any thread, and Close must run on the
                    // window's dispatcher thread, so an off-thread request waits on a blocking
                    // Invoke.
                    if (t.CheckAccess())
                        t.Close();
                    else
                        t.Dispatcher.Invoke(t.Close);
                };
            return t;
        }
    }
}
