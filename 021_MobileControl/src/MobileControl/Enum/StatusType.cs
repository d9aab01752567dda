namespace MobileControl.Enum
{
    /// <summary>
    /// 状态类型
    /// </summary>
    internal enum StatusType
    {
        /// <summary>
        /// 成功
        /// </summary>
        Success,
        /// <summary>
        /// 失败
        /// </summary>
        Error,
    }
}
