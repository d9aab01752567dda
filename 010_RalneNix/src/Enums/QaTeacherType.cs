/*
 * Two teacher kinds, LiveHost as 0 and LivePlayer as 1.
 */
namespace RalneNix.Enums
{
    /// <summary>
    /// 老师的类型
    /// </summary>
    public enum QaTeacherType
    {
        LiveHost,
        LivePlayer
    }
}
