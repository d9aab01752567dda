/*
 * Mirror of the Win32 RAWINPUTHEADER: device type, size of the whole input, device handle and wParam.
 */
using System;
using System.Runtime.InteropServices;

namespace DoubleScreenHookCore
{
    [StructLayout(LayoutKind.Sequential)]
    internal struct RAWINPUTHEADER
    {
        [MarshalAs(UnmanagedType.U4)]
        public int dwType;

        [MarshalAs(UnmanagedType.U4)]
        public int dwSize;

        public IntPtr hDevice;

        public IntPtr wParam;
    }
}
