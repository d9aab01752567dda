using System;

namespace Common.ServiceWeb
{
    /// <summary>
    /// 服务器时间：本机时间加上与服务器时间的差
    /// </summary>
    public class SystemTimeService
    {
        private TimeSpan _offset = TimeSpan.Zero;

        public DateTime GetSystemDateTime()
        {
            return DateTime.Now + _offset;
        }

        /// <summary>
        /// 记下服务器的当前时间
        /// </summary>
        public void SetSystemDateTime(DateTime serverNow)
        {
            _offset = serverNow - DateTime.Now;
        }
    }
}
