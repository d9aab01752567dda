// Stand-in for LibUsbDotNet: no USB driver here, so the device list is empty.
using System.Collections.Generic;

namespace LibUsbDotNet
{
    public abstract class UsbDevice
    {
        public static List<UsbRegistry> AllDevices { get; } = new List<UsbRegistry>();
    }

    public class UsbRegistry
    {
        public int Vid { get; set; }

        public int Pid { get; set; }
    }
}
