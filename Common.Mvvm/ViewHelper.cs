/*
 * Probes for and uses the UI thread. HasApplication is a separate method, so a missing WPF
 * assembly shows up as an exception inside HasUi's try, and HasUi then reports no UI.
 */
using System;
using System.Windows;

namespace Common.Mvvm
{
    /// <summary>
    /// 界面线程：WPF的类型只在这里用到，没有界面（如无WPF的环境）时不会加载
    /// </summary>
    static class ViewHelper
    {
        public static bool HasUi()
        {
            try
            {
                return HasApplication();
            }
            catch (Exception)
            {
                return false;
            }
        }

        static bool HasApplication() => Application.Current != null;

        /// <summary>
        /// Callers check HasUi first; the call blocks until the action has run.
        /// </summary>
        public static void Invoke(Action action) => Application.Current.Dispatcher.Invoke(action);
    }
}
