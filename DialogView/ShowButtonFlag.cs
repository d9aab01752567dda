using System;

namespace DialogView
{
    /// <summary>
    /// 显示的按钮：左按钮显示第一段文字，右按钮显示第二段文字；单按钮（确定）即右按钮
    /// </summary>
    [Flags]
    public enum ShowButtonFlag
    {
        Left = 1,
        Right = 2,
        OK = Right,
        Ok = Right,
        BtnOk = Right,
        OnlyYes = Right,
        Confirm = Right,
        OnlyRight = Right,
        PositiveAndNegative = Left | Right
    }

    /// <summary>
    /// 点击的按钮（None：直接关闭了对话框）
    /// </summary>
    public enum ShowDialogResult
    {
        None,
        Left,
        Right,
        // 直播窗口用的名字：右按钮为肯定、左按钮为否定，直接关闭为中立
        Positive = Right,
        Negative = Left,
        Neutral = None
    }

    /// <summary>
    /// 气泡提示类型（同 ShowBubble 的 type：1成功，2错误）
    /// </summary>
    public enum BubbleTypeEnum
    {
        Sucess = 1,
        Cancle = 2
    }
}
