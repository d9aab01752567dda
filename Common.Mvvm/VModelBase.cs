using System.Windows;
using DialogView;
using GalaSoft.MvvmLight;

namespace Common.Mvvm
{
    /// <summary>
    /// 视图模型基类：构造时注册命令（RegisterEvent）并初始化（Initialize）
    /// </summary>
    public abstract class VModelBase : ViewModelBase
    {
        protected VModelBase()
        {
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
        /// 气泡提示（type：1成功，2错误，3限制），在界面线程显示，没有界面时不显示
        /// </summary>
        public void ShowBubble(string msg, int type = 1, int ms = 3000)
        {
            if (!ViewHelper.HasUi()) return;
            ViewHelper.Invoke(() => DialogHelper.ShowBubble(msg, type, ms));
        }
    }
}
