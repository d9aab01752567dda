using System.Runtime.InteropServices;

namespace SolreVia.Common
{
    /// <summary>
    /// 阻止系统睡眠（串口翻页笔打开时）
    /// </summary>
    public static class SystemSleep
    {
        private const uint ES_CONTINUOUS = 0x80000000;
        private const uint ES_SYSTEM_REQUIRED = 0x00000001;
        private const uint ES_DISPLAY_REQUIRED = 0x00000002;

        [DllImport("kernel32.dll")]
        private static extern uint SetThreadExecutionState(uint esFlags);

        /// <summary>
        /// 在当前线程上阻止系统睡眠，includeDisplay：同时保持屏幕常亮
        /// </summary>
        public static void PreventForCurrentThread(bool includeDisplay)
        {
            // ES_CONTINUOUS keeps the request active until this thread calls again without it or
            // exits. Without includeDisplay, only the system stays awake, not the screen.
            SetThreadExecutionState(ES_CONTINUOUS | ES_SYSTEM_REQUIRED | (includeDisplay ? ES_DISPLAY_REQUIRED : 0));
        }
    }
}
