/*
 * Base for view models: SetProperty stores a value and raises PropertyChanged with the caller's
 * property name, but only when the value differs under EqualityComparer<T>.Default.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Log.Common;

namespace Mvvm.Common
{
    /// <summary>
    /// 视图模型基类
    /// </summary>
    public abstract class ViewModelBase : IViewModel, INotifyPropertyChanged
    {
        protected ILog _log;

        public event PropertyChangedEventHandler PropertyChanged;

        protected ViewModelBase()
        {
            // Runs inside the base constructor. Derived field initializers have already run at
            // this point, but no derived constructor body has, so overrides must not rely on state
            // those bodies set.
            Initialize();
        }

        /// <summary>
        /// 构造时调用，子类在此创建命令
        /// </summary>
        protected virtual void Initialize()
        {
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            // An equal value returns false and raises no event; for example, setting IsLoading to
            // true twice notifies only once.
            if (EqualityComparer<T>.Default.Equals(storage, value))
            {
                return false;
            }
            storage = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}
