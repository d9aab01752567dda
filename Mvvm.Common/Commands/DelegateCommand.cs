/*
 * An ICommand that runs a parameterless action, gated by an optional predicate; with no predicate,
 * CanExecute is always true. CanExecuteChanged handlers are forwarded to WPF's
 * CommandManager.RequerySuggested, so the UI re-queries CanExecute by itself. When
 * isAutomaticRequeryDisabled is true, handlers are silently dropped and this event never fires.
 */
using System;
using System.Windows.Input;

namespace Mvvm.Common.Commands
{
    /// <summary>
    /// 委托命令
    /// </summary>
    public class DelegateCommand : ICommand
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;
        private readonly bool _isAutomaticRequeryDisabled;

        public DelegateCommand(Action execute, bool isAutomaticRequeryDisabled = false)
            : this(execute, null, isAutomaticRequeryDisabled)
        {
        }

        public DelegateCommand(Action execute, Func<bool> canExecute, bool isAutomaticRequeryDisabled = false)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
            _isAutomaticRequeryDisabled = isAutomaticRequeryDisabled;
        }

        public event EventHandler CanExecuteChanged
        {
            add
            {
                if (!_isAutomaticRequeryDisabled)
                {
                    CommandManager.RequerySuggested += value;
                }
            }
            remove
            {
                if (!_isAutomaticRequeryDisabled)
                {
                    CommandManager.RequerySuggested -= value;
                }
            }
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute();
        }

        /// <summary>
        /// The command parameter is ignored, and Execute does not consult CanExecute, so a direct
        /// call bypasses the predicate.
        /// </summary>
        public void Execute(object parameter)
        {
            _execute();
        }
    }
}
