/*
 * Managed mirrors of Win32 pointer-input flags, enumerations and structures, laid out to match
 * their native counterparts for marshalling.
 */
using System;
using System.Runtime.InteropServices;

namespace DoubleScreenHookCore
{
    #region Pointers Flags & Masks
    /// <summary>
    /// Bit values match the Win32 POINTER_FLAG constants and can be combined.
    /// </summary>
    [Flags]
    public enum PointerFlags
    {
        None = 0x00000000,
        New = 0x00000001,
        InRange = 0x00000002,
        InContact = 0x00000004,
        FirstButton = 0x00000010,
        SecondButton = 0x00000020,
        THIRDBUTTON = 0x00000040,
        FOURTHBUTTON = 0x00000080,
        FIFTHBUTTON = 0x00000100,
        Primary = 0x00002000,
        CONFIDENCE = 0x00004000,
        CANCELED = 0x00008000,
        Down = 0x00010000,
        Update = 0x00020000,
        Up = 0x00040000,
        WHEEL = 0x00080000,
        HWHEEL = 0x00100000,
        CAPTURECHANGED = 0x00200000
    }
    #endregion

    #region Other Enumerators
    /// <summary>
    /// Values match the Win32 POINTER_INPUT_TYPE enumeration.
    /// </summary>
    public enum PointerInputType
    {
        Pointer = 1,
        Touch = 2,
        Pen = 3,
        Mouse = 4,
        Touchpad = 5
    }

    /// <summary>
    /// Bits mark which optional pen fields hold valid data, as in the Win32 PEN_MASK constants.
    /// </summary>
    [Flags]
    public enum PenMask : uint
    {
        None = 0,
        Pressure = 0x00000001,
        Rotation = 0x00000002,
        TiltX = 0x00000004,
        TiltY = 0x00000008,
    }

    [Flags]
    public enum PenFlags : uint
    {
        None = 0x0000,
        Barrel = 0x0001,
        Inverted = 0x0002,
        Eraser = 0x0004
    }

    /// <summary>
    /// Bit values match the Win32 MK_ key-state flags for mouse and pointer messages.
    /// </summary>
    [Flags]
    public enum VirtualKeyStates
    {
        NONE = 0,
        LBUTTON = 0x01,
        RBUTTON = 0x02,
        SHIFT = 0x04,
        CTRL = 0x08,
        MBUTTON = 0x10,
        XBUTTON1 = 0x20,
        XBUTTON2 = 0x40
    }
    #endregion

    #region Structures
    /// <summary>
    /// TouchInfo and PenInfo overlap at the same offset right after InputType, forming a union.
    /// Only the member matching InputType is meaningful.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct PointerTypeInfo
    {
        [FieldOffset(0)]
        public PointerInputType InputType;
        [FieldOffset(sizeof(ulong))]
        public PointerTouchInfo TouchInfo;
        [FieldOffset(sizeof(ulong))]
        public PointerPenInfo PenInfo;
    }

    /// <summary>
    /// Field order follows the native POINTER_TOUCH_INFO, so fields must not be reordered.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct PointerTouchInfo
    {
        [MarshalAs(UnmanagedType.Struct)]
        public PointerInfo PointerInfo;
        public TouchFlags TouchFlags;
        public TouchMask TouchMask;
        [MarshalAs(UnmanagedType.Struct)]
        public Rect ContactArea;
        [MarshalAs(UnmanagedType.Struct)]
        public Rect ContactAreaRaw;
        public uint Orientation;
        public uint Pressure;
    }

    /// <summary>
    /// Two 32-bit integers in sequence, the same layout as the Win32 POINT.
    /// </summary>
    public struct Point
    {
        public int X;
        public int Y;
    } 
    #endregion
}
