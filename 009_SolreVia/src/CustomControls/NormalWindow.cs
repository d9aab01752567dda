using System.Windows;

namespace SolreVia.CustomControls
{
    /// <summary>
    /// 普通窗口的基类（个人云盘等）。其标题栏样式不在源码中，这里沿用系统窗口的标题栏与最小化/最大化/关闭按钮
    /// </summary>
    public class NormalWindow : Window
    {
    }
}
