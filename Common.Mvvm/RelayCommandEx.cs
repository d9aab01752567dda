/*
 * A non-generic name for MvvmLight's RelayCommand<object>, with no CanExecute predicate, so it can
 * always execute.
 */
using System;
using GalaSoft.MvvmLight.Command;

namespace Common.Mvvm.Model
{
    /// <summary>
    /// 带参数（object）的命令
    /// </summary>
    public class RelayCommandEx : RelayCommand<object>
    {
        public RelayCommandEx(Action<object> execute) : base(execute)
        {
        }
    }
}
