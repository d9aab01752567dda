using System.Windows.Controls.Primitives;

namespace SolreVia.CustomControls
{
    /// <summary>
    /// 扩展屏铺满时承载标题区域的弹出层
    /// </summary>
    public class PopupEx : Popup
    {
    }
}
