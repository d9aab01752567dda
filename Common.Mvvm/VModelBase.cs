/*
 * Base view model over MvvmLight's ViewModelBase. The constructor calls the two virtual hooks in
 * order, bubbles are shown on the UI thread through ViewHelper, and a RaisePropertyChanged wrapper
 * checks for change before raising.
 */
using System;
using System.Linq.Expressions;
using System.Windows;
using DialogView;
using GalaSoft.MvvmLight;

namespace Common.Mvvm
{
    /// <summary>
    /// 视图模型基类：构造时注册命令（RegisterEvent）并初始化（Initialize）
    /// </summary>
    public abstract partial class VModelBase : ViewModelBase
    {
        protected VModelBase()
        {
            // These virtual calls run from the base constructor, before the derived constructor
            // body, so fields the derived constructor assigns are still unset inside the hooks.
            RegisterEvent();
            Initialize();
        }

        protected virtual void RegisterEvent()
        {
        }

        protected virtual void Initialize()
        {
        }

        /// <summary>
        /// 释放（视图模型不再使用时由其自身调用）
        /// </summary>
        protected virtual void Dispose()
        {
        }

        /// <summary>
        /// 气泡提示（type：1成功，2错误，3限制），在界面线程显示，没有界面时不显示
        /// </summary>
        public void ShowBubble(string msg, int type = 1, int ms = 3000)
        {
            if (!ViewHelper.HasUi()) return;
            ViewHelper.Invoke(() => DialogHelper.ShowBubble(msg, type, ms));
        }

        public void ShowBubble(string msg, BubbleTypeEnum type, int ms = 3000)
        {
            // Passes the enum's underlying int to the int overload.
            ShowBubble(msg, (int)type, ms);
        }

        /// <summary>
        /// 值有变化时通知属性变化
        /// </summary>
        protected void RaisePropertyChanged<T>(Expression<Func<T>> propertyExpression, T oldValue, T newValue)
        {
            // The final false is MvvmLight's broadcast flag, so no PropertyChangedMessage is sent;
            // equal values raise nothing.
            if (!Equals(oldValue, newValue)) RaisePropertyChanged(propertyExpression, oldValue, newValue, false);
        }
    }
}
