// Stand-in for ManageLiteAV (real-time audio/video SDK, a device and a renderer): the enums, parameter structs and callback interfaces its callers name.
using System;
using System.Collections.Generic;

namespace ManageLiteAV
{
    public enum TRTCAppScene { TRTCAppSceneVideoCall = 0, TRTCAppSceneLIVE = 1 }
    public enum TRTCRoleType { TRTCRoleAnchor = 20, TRTCRoleAudience = 21 }
    public enum TRTCBeautyStyle { TRTCBeautyStyleSmooth = 0, TRTCBeautyStyleNature = 1 }
    /// <summary>
    /// The SDK also has Debug, Info, Warn, Error and Fatal levels, numbered 1 to 5 between these
    /// two; only the two ends are declared here.
    /// </summary>
    public enum TRTCLogLevel { TRTCLogLevelVerbose = 0, TRTCLogLevelNone = 6 }
    public enum TRTCQosControlMode { TRTCQosControlModeClient = 0, TRTCQosControlModeServer = 1 }
    public enum TRTCVideoQosPreference { TRTCVideoQosPreferenceSmooth = 1, TRTCVideoQosPreferenceClear = 2 }
    public enum TRTCVideoResolution { TRTCVideoResolution_320_240 = 56, TRTCVideoResolution_640_360 = 108, TRTCVideoResolution_1280_720 = 112 }
    public enum TRTCVideoResolutionMode { TRTCVideoResolutionModeLandscape = 0, TRTCVideoResolutionModePortrait = 1 }
    public enum TRTCVideoFillMode { TRTCVideoFillMode_Fill = 0, TRTCVideoFillMode_Fit = 1 }
    public enum TRTCVideoRotation { TRTCVideoRotation0 = 0 }
    public enum TRTCVideoStreamType { TRTCVideoStreamTypeBig = 0, TRTCVideoStreamTypeSmall = 1, TRTCVideoStreamTypeSub = 2 }
    public enum TRTCQuality { TRTCQuality_Unknown = 0, TRTCQuality_Excellent, TRTCQuality_Good, TRTCQuality_Poor, TRTCQuality_Bad, TRTCQuality_Vbad, TRTCQuality_Down }
    public enum TRTCDeviceType { TRTCDeviceTypeUnknow = -1, TRTCDeviceTypeMic = 0, TRTCDeviceTypeSpeaker = 1, TRTCDeviceTypeCamera = 2 }
    public enum TRTCDeviceState { TRTCDeviceStateAdd = 0, TRTCDeviceStateRemove = 1, TRTCDeviceStateActive = 2 }
    public enum TXLiteAVError { ERR_NULL = 0, ERR_CAMERA_START_FAIL = -1301, ERR_MIC_OCCUPY = -1319, ERR_CAMERA_OCCUPY = -1316 }
    public enum TXLiteAVWarning { WARNING_CAMERA_DEVICE_EMPTY = 1111, WARNING_MICROPHONE_DEVICE_EMPTY = 1201, WARNING_SPEAKER_DEVICE_EMPTY = 1202 }
    public enum TXERenderMode { TXE_RENDER_MODE_ADAPT = 0, TXE_RENDER_MODE_FILLSCREEN = 1 }
    public enum TXEPlayType { PLAY_TYPE_LIVE_FLV = 1 }

    public struct TRTCParams
    {
        public uint sdkAppId; public uint roomId; public string userId; public string userSig;
        public string privateMapKey; public string businessInfo; public TRTCRoleType role;
    }
    public class TRTCVideoEncParam
    {
        public TRTCVideoResolution videoResolution; public TRTCVideoResolutionMode resMode; public uint videoFps; public uint videoBitrate;
    }
    public class TRTCNetworkQosParam { public TRTCVideoQosPreference preference; public TRTCQosControlMode controlMode; }
    public class TRTCQualityInfo { public string userId; public TRTCQuality quality; }
    public class TRTCVolumeInfo { public string userId; public uint volume; public int vad; }
    public struct TRTCScreenCaptureSourceInfo { public IntPtr sourceId; public string sourceName; }
    public struct TRTCScreenCaptureProperty { public bool enableHighLight; }
    public struct RECT { public int left; public int top; public int right; public int bottom; }
    public struct SIZE { public int cx; public int cy; }
    public struct TRTCStatistics { public uint rtt; }
    public struct TRTCSpeedTestResult { public string ip; public TRTCQuality quality; }

    public interface ITRTCLogCallback { void onLog(string log, TRTCLogLevel level, string module); }
    /// <summary>Engine events; the stand-in raises those that follow its own calls.</summary>
    public interface ITRTCCloudCallback
    {
        /// <summary>
        /// The SDK's callback interface declares many more events, among them onError, onWarning
        /// and the user and device events; this stub declares only these four.
        /// </summary>
        void onEnterRoom(int result);
        void onExitRoom(int reason);
        void onScreenCaptureStarted();
        void onScreenCaptureStoped(int reason);
    }
    public interface ITXLivePlayerListener { void onEventCallback(int eventId, Dictionary<string, string> paramsDic, IntPtr pUserData); }
}
