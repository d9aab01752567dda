/*
 * One connected phone platform: each SetPing restarts its heartbeat timer, and PingTimeout fires
 * when no Connection or Ping arrived within PingTimeoutMilliseconds.
 */
using System;
using System.Threading;
using Common.IM.Enums;

namespace MobileControl.Model
{
    internal class PlatformInfo : IDisposable
    {
        public static int PingTimeoutMilliseconds = 30 * 1000;

        private readonly PlatformType _platformType;
        private readonly Timer _timer;

        public event Action<PlatformType> PingTimeout;

        public PlatformInfo(PlatformType platformType)
        {
            _platformType = platformType;
            _timer = new Timer(_ => PingTimeout?.Invoke(_platformType));
        }

        public void SetPing()
        {
            _timer.Change(PingTimeoutMilliseconds, Timeout.Infinite);
        }

        public void Dispose()
        {
            _timer.Dispose();
        }
    }
}
