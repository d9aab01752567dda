/*
 * Values match the Win32 POINTER_FEEDBACK_MODE: default, indirect or no feedback.
 */
namespace DoubleScreenHookCore
{
    public enum PointerFeedbackMode
    {
        Default = 0x1,
        Indirect = 0x2,
        None = 0x3
    }
}
