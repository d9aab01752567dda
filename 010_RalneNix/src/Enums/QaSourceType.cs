/*
 * Question trigger source; PublishQaTask sends it as its integer value, 0 to 3.
 */
namespace RalneNix.Enums
{
    /// <summary>
    /// 课堂提问的触发来源
    /// </summary>
    public enum QaSourceType
    {
        MoreModel,
        WiteBoard,
        Live,
        DoubleTeach,
        TORDENEX,
        Train = Live,
        Course = TORDENEX
    }
}
