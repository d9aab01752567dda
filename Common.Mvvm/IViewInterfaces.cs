/*
 * Optional view-model capabilities that RegisterDataContext finds by type test; a view model
 * implements only the ones it needs.
 */
using System;
namespace Common.Mvvm.Model
{
    /// <summary>视图模型标记</summary>
    public interface IViewModel
    {
    }

    /// <summary>窗口加载完成时调用</summary>
    public interface IViewLoaded
    {
        /// <summary>
        /// Called from the Loaded handler without being awaited; it returns void.
        /// </summary>
        void LoadedAsync();
    }

    /// <summary>视图模型关闭自己的窗口</summary>
    public interface IViewClose
    {
        IViewCloseModel CloseModel { get; set; }
    }

    /// <summary>窗口关闭前询问是否取消关闭</summary>
    public interface IViewClosing
    {
        /// <summary>
        /// Return true to keep the window open.
        /// </summary>
        bool IsCancelCloseView();
    }

    /// <summary>窗口关闭后调用</summary>
    public interface IViewCloseCompleted
    {
        void CloseCompleted();
    }

    /// <summary>视图模型向窗口发自定义事件（窗口设置 CustomEvent）</summary>
    public interface ICustomEvent<T> where T : CustomEventInfo
    {
        Action<T> CustomEvent { get; set; }
    }
}
