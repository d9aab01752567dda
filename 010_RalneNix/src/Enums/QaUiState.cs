namespace RalneNix.Enums
{
    /// <summary>
    /// 问答界面的处理：重置选项、定位窗口、关闭窗口
    /// </summary>
    public enum QaUiState
    {
        QaUiResetAll,
        QaUiResetSingle,
        QaUiResetMulti,
        QaUiResetRightCheck,
        QaUiViewPos,
        QaUiViewClose
    }
}
