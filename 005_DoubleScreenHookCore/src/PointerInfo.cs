/*
 * Sequential mirrors of the Win32 POINTER_INFO and POINTER_PEN_INFO, as GetPointerFrameTouchInfo fills
 * them and InjectTouchInput reads them.
 */
using System;
using System.Runtime.InteropServices;

namespace DoubleScreenHookCore
{
    /// <summary>
    /// Field order and types mirror POINTER_INFO exactly; reordering or resizing any field shifts
    /// every later field as the native side reads it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct PointerInfo
    {
        public PointerInputType PointerType;
        public int PointerID;
        public int FrameID;
        public PointerFlags PointerFlags;
        public IntPtr SourceDevice;
        public IntPtr WindowTarget;
        /// <summary>
        /// The pixel locations are screen pixels; the Himetric pair gives the same position in
        /// HIMETRIC units.
        /// </summary>
        [MarshalAs(UnmanagedType.Struct)]
        public Point PtPixelLocation;
        [MarshalAs(UnmanagedType.Struct)]
        public Point PtHimetricLocation;
        [MarshalAs(UnmanagedType.Struct)]
        public Point PtPixelLocationRaw;
        [MarshalAs(UnmanagedType.Struct)]
        public Point PtHimetricLocationRaw;
        public uint Time;
        public uint HistoryCount;
        public int InputData;
        public VirtualKeyStates KeyStates;
        public ulong PerformanceCount;
        public int ButtonChangeType;
    }

    /// <summary>
    /// POINTER_PEN_INFO begins with a whole POINTER_INFO, so this struct has to keep that field
    /// first.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct PointerPenInfo
    {
        [MarshalAs(UnmanagedType.Struct)]
        public PointerInfo PointerInfo;
        public PenFlags PenFlags;
        /// <summary>
        /// PenMask marks which of Pressure, Rotation, TiltX and TiltY carry valid values.
        /// </summary>
        public PenMask PenMask;
        public uint Pressure;
        public uint Rotation;
        public int TiltX;
        public int TiltY;
    }
}
