/*
 * Touch flags for PointerTouchInfo; only the empty value is defined.
 */
using System;

namespace DoubleScreenHookCore {
    [Flags]
    public enum TouchFlags
    {
        NONE = 0x00000000
    }
}
