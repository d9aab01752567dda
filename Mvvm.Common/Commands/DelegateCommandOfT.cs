/*
 * An ICommand that casts its parameter to T and passes it to an action. It is always executable,
 * and its CanExecuteChanged is wired to CommandManager.RequerySuggested.
 */
using System;
using System.Windows.Input;

namespace Mvvm.Common.Commands
{
    /// <summary>
    /// 带参数的委托命令：参数转成T后执行
    /// </summary>
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> _execute;

        public DelegateCommand(Action<T> execute)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            // A null parameter becomes default(T), for example 0 for int. A non-null value of
            // another type throws InvalidCastException; a boxed int is not converted to long.
            _execute(parameter == null ? default(T) : (T)parameter);
        }
    }
}
