/*
 * Mirror of the Win32 RAWINPUTDEVICELIST: a device handle and its type code.
 */
using System;
using System.Runtime.InteropServices;

namespace DoubleScreenHookCore
{
    [StructLayout(LayoutKind.Sequential)]
    internal struct RAWINPUTDEVICELIST
    {
        public IntPtr hDevice;

        [MarshalAs(UnmanagedType.U4)] public int dwType;
    }
}
