/*
 * Same numeric values as PointerFeedbackMode, for touch feedback settings.
 */
namespace DoubleScreenHookCore {
    public enum TouchFeedback {
        Default = 0x1,
        Indirect = 0x2,
        None = 0x3
    }
}
