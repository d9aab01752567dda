/*
 * Runs an action on the WPF UI thread when an Application exists, and otherwise inline on the
 * caller's thread.
 */
using System;
using System.Windows;

namespace Common.Mvvm
{
    /// <summary>
    /// 在界面线程执行；没有界面（如无WPF的环境）时直接执行
    /// </summary>
    public static class DispatcherHelper
    {
        public static void Invoke(Action action)
        {
            // Blocks until the dispatcher has run the action.
            if (ViewHelper.HasUi()) ViewHelper.Invoke(action); else action();
        }

        public static void InvokeAsync(Action action)
        {
            // Queues without waiting when there is a UI; with none, it runs before returning.
            if (ViewHelper.HasUi()) BeginInvoke(action); else action();
        }

        static void BeginInvoke(Action action) => Application.Current.Dispatcher.InvokeAsync(action);
    }
}
