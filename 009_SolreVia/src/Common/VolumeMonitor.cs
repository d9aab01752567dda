/*
 * Polls the peak meter of every added audio device on a WinForms timer and raises OnTick with the
 * peak scaled by ThresholdMaximum. Adding a device starts the timer, and removing the last device
 * or all devices stops it. GetDevices lists endpoints that can be chosen for monitoring.
 */
using System.Collections.Generic;
using System.Linq;
using NAudio.CoreAudioApi;

namespace SolreVia.Common
{
    /// <summary>
    /// 音量监视：按 UpdateInterval 读取所监视设备的峰值，经 OnTick 报告（0..ThresholdMaximum）
    /// </summary>
    public class VolumeMonitor
    {
        public delegate void UpdateDelegate(MMDevice device, int volume);

        public event UpdateDelegate OnTick;

        /// <summary>
        /// A WinForms timer ticks on the thread that started it, and that thread needs a running
        /// message loop.
        /// </summary>
        private readonly System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();

        public int ThresholdMaximum { get; set; } = 100;

        public int ThresholdMinimum { get; set; }

        public int UpdateInterval
        {
            get { return timer.Interval; }
            set { timer.Interval = value; }
        }

        public List<MMDevice> Devices { get; } = new List<MMDevice>();

        public VolumeMonitor()
        {
            timer.Tick += (s, e) =>
            {
                // ToList copies the list, so handlers can add or remove devices during a tick.
                foreach (var device in Devices.ToList())
                {
                    // MasterPeakValue runs from 0.0 to 1.0, so with the default of 100 a peak of
                    // 0.37 reports 37. ThresholdMinimum is not applied here.
                    int volume = (int)(device.AudioMeterInformation.MasterPeakValue * ThresholdMaximum);
                    OnTick?.Invoke(device, volume);
                }
            };
        }

        public List<MMDevice> GetDevices(DataFlow dataFlow, DeviceState state)
        {
            return new MMDeviceEnumerator().EnumerateAudioEndPoints(dataFlow, state).ToList();
        }

        public void Add(MMDevice device)
        {
            Devices.Add(device);
            timer.Start();
        }

        public void Remove(MMDevice device)
        {
            // Matching is by endpoint ID, so a different MMDevice object for the same endpoint is
            // removed as well.
            Devices.RemoveAll(d => d.ID == device.ID);
            if (Devices.Count == 0) timer.Stop();
        }

        public void RemoveAll()
        {
            Devices.Clear();
            timer.Stop();
        }
    }
}
