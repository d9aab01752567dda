/*
 * Display modes numbered from 1: expand, collapse, hide, embedded and pop-up, each labeled by its
 * Description.
 */
using System.ComponentModel;

namespace RalneNix.Enums
{
    /// <summary>
    /// 页面显示类型
    /// </summary>
    public enum QaShowType
    {
        [Description("展开")]
        QaExpand = 1,

        [Description("收缩")]
        QaCollap = 2,

        [Description("隐藏")]
        QaHide = 3,

        [Description("嵌入显示")]
        QaInner = 4,

        [Description("弹出显示")]
        QaPop = 5,

        [Description("主窗口最小化")]
        MainFormMin = 6,

        [Description("主窗口遮挡")]
        MainFormMask = 7,

        // 直播窗口用的旧名：最小化 / 可见
        kVisiblePartner = MainFormMin,
        kVisibleScene = MainFormMask

    }
}
