/*
 * Lets a view model ask its window to close: Close raises CloseRequest, and nothing happens when
 * there is no subscriber.
 */
using System;

namespace Mvvm.Common
{
    /// <summary>
    /// 视图模型通过它关闭所绑定的窗口
    /// </summary>
    public class CloseModel
    {
        public event Action CloseRequest;

        public void Close()
        {
            CloseRequest?.Invoke();
        }
    }
}
