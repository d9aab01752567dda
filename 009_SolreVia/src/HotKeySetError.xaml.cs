/*
 * Dialog shown on a hotkey conflict: the set button invokes M_Action_ShowSysSetWin with true and
 * then closes, while the close button only closes.
 */
using System;
using System.Windows;

namespace SolreVia
{
    /// <summary>
    /// 快捷键冲突提示：去设置时打开设置窗口
    /// </summary>
    public partial class HotKeySetError : Window
    {
        public Action<bool> M_Action_ShowSysSetWin;

        public HotKeySetError()
        {
            InitializeComponent();
        }

        private void BtnSet_Click(object sender, RoutedEventArgs e)
        {
            // If no handler is assigned, nothing is invoked and the dialog still closes.
            M_Action_ShowSysSetWin?.Invoke(true);
            Close();
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e) => Close();
    }
}
