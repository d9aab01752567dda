/*
 * Bits mark which optional PointerTouchInfo fields hold valid values.
 */
using System;

namespace DoubleScreenHookCore {
    [Flags]
    public enum TouchMask
    {
        None = 0,
        ContactArea = 0x00000001,
        Orientation = 0x00000002,
        Pressure = 0x00000004,
    }
}
