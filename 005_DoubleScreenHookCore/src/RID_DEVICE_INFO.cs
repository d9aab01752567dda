/*
 * Explicit-layout mirror of the Win32 RID_DEVICE_INFO that exposes only the HID variant at offset
 * 8. Per Win32, cbSize is set before querying the device.
 */
using System.Runtime.InteropServices;

namespace DoubleScreenHookCore
{
    [StructLayout(LayoutKind.Explicit)]
    public struct RID_DEVICE_INFO
    {
        [FieldOffset(0)]
        public uint cbSize;

        [FieldOffset(4)]
        public int dwType;

        [FieldOffset(8)]
        public RID_DEVICE_INFO_HID hid;
    }

    public struct RID_DEVICE_INFO_HID
    {
        public uint dwVendorId;
        public uint dwProductId;
        public uint dwVersionNumber;
        public ushort usUsagePage;
        public ushort usUsage;
    }
}
