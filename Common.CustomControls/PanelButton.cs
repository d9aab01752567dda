using System.Windows.Controls;

namespace Common.CustomControls
{
    /// <summary>
    /// 面板按钮
    /// </summary>
    public class PanelButton : Button
    {
    }
}
