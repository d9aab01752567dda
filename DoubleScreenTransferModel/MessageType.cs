namespace DoubleScreenTransferModel
{
    /// <summary>
    /// One vocabulary for both ends of the pipe (Json.NET sends the number).
    /// </summary>
    public enum MessageType
    {
        // 白板 → 钩子
        /// <summary>开始切换点位（白板上的扩展屏画面的触摸转到扩展屏）</summary>
        StartChangePoint,
        StopChangePoint,
        /// <summary>用上次的开始信息恢复切换点位</summary>
        ResumeChangePoint,
        /// <summary>PPT控制栏区域变化（PptControlArea）</summary>
        PptChangeControlVisible,
        /// <summary>扩展屏进入画笔/橡皮</summary>
        TouchDown,
        /// <summary>扩展屏回到光标</summary>
        TouchUp,
        /// <summary>三指落在此窗口时移动其下的窗口</summary>
        IsNotSupportForwardMoveEvent,
        /// <summary>三指落在此窗口时不移动窗口</summary>
        IsNotSupportForwardMoveEventV2,
        AllowThreeFinger,
        StartDrag,
        StopDrag,
        DragAreaChanged,
        /// <summary>钩子程序退出</summary>
        Exit,

        // 钩子 → 白板
        /// <summary>四指或五指点击</summary>
        FourFingleDown,
        TwoFingleDown,
        TowFingleMove,
        TowFingleUp,
        /// <summary>三指滑动移动窗口（MoveWindowInfo）</summary>
        ThreeFingleUp,
        DragStart,
        DragEnd
    }
}
