/*
 * DefaultCloseModel holds the close action that RegisterDataContext assigns; Close does nothing
 * until it is set.
 */
using System;

namespace Common.Mvvm.Model
{
    public interface IViewCloseModel
    {
        void Close();
    }

    /// <summary>
    /// 关闭窗口：RegisterDataContext把窗口的关闭交给它
    /// </summary>
    public class DefaultCloseModel : IViewCloseModel
    {
        /// <summary>
        /// Overwritten on each registration, so the last window registered is the one closed.
        /// </summary>
        public Action CloseAction { get; set; }

        public void Close()
        {
            CloseAction?.Invoke();
        }
    }

    /// <summary>
    /// 视图模型发给窗口的自定义事件
    /// </summary>
    public class CustomEventInfo
    {
        public string Key { get; set; }
    }
}
