/*
 * Sequential mirror of the Win32 RAWINPUT for HID devices: the header is followed by RAWHID's
 * report size and report count.
 */
using System.Runtime.InteropServices;

namespace DoubleScreenHookCore
{
    /// <summary>
    ///     Contains information about the raw input from a device.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct RAWINPUT
    {
        public RAWINPUTHEADER header;
        public RAWHID hid;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct RAWHID
    {
        /// <summary>
        /// In the native buffer the report bytes follow these two counts.
        /// </summary>
        [MarshalAs(UnmanagedType.U4)]
        public int dwSizHid;

        [MarshalAs(UnmanagedType.U4)]
        public int dwCount;
    }
}
