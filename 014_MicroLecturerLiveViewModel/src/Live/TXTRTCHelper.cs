/*
 * Holds the single TRTC engine instance the app shares, plus the selected microphone name.
 */
using ManageLiteAV;

namespace MicroLecturerLive.ViewModel
{
    /// <summary>
    /// 直播引擎：全程一个实例；SelectMicStr 为选中的麦克风名称
    /// </summary>
    public static class TXTRTCHelper
    {
        public static TRTCCloud Instance { get; } = new TRTCCloud();

        public static string SelectMicStr { get; set; }
    }
}
