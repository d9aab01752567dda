/*
 * Two-way dialog outcome: OK is 0 and Cancel is 1.
 */
namespace RalneNix.Enums
{
    /// <summary>
    /// 回调结果
    /// </summary>
    public enum QaDialogResult
    {
        OK,
        Cancel
    }
}
