// Stand-in for LibUsbDotNet's device notifier: no USB driver here, so no device ever arrives or leaves.
using System;

namespace LibUsbDotNet.DeviceNotify
{
    public static class DeviceNotifier
    {
        public static IDeviceNotifier OpenDeviceNotifier()
        {
            return new NoDeviceNotifier();
        }

        private class NoDeviceNotifier : IDeviceNotifier
        {
            public bool Enabled { get; set; } = true;

            /// <summary>
            /// Subscribing does nothing, so this event is never raised, while LibUsbDotNet's
            /// notifier reports arrivals and removals.
            /// </summary>
            public event EventHandler<DeviceNotifyEventArgs> OnDeviceNotify { add { } remove { } }
        }
    }

    public interface IDeviceNotifier
    {
        bool Enabled { get; set; }

        event EventHandler<DeviceNotifyEventArgs> OnDeviceNotify;
    }

    public enum EventType
    {
        DeviceArrival,
        DeviceRemoveComplete
    }

    public class UsbDeviceNotifyInfo
    {
        public int IdVendor { get; set; }

        public int IdProduct { get; set; }
    }

    public class DeviceNotifyEventArgs : EventArgs
    {
        public EventType EventType { get; set; }

        public UsbDeviceNotifyInfo Device { get; set; }
    }
}
