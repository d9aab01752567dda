// Stand-in for ManageLiteAV's cloud engine, device lists and live player (a device and a renderer, not rebuilt):
// keeps the state its callers set, lists no devices and the desktop as its one capture source, raises the room and
// screen-capture events that follow its calls (the room's once the call has returned), answers success (0) and sends
// or shows nothing.
using System;
using System.Collections.Generic;
using System.Threading;

namespace ManageLiteAV
{
    public interface ITRTCDeviceInfo { string getDeviceName(); string getDevicePID(); }
    public interface ITRTCDeviceCollection { uint getCount(); string getDeviceName(uint index); string getDevicePID(uint index); }

    class Device : ITRTCDeviceInfo
    {
        public string getDeviceName() => "";
        public string getDevicePID() => "";
    }

    class DeviceCollection : ITRTCDeviceCollection
    {
        public uint getCount() => 0;
        // no device at any index: an empty name and id, as for the current device
        public string getDeviceName(uint index) => "";
        public string getDevicePID(uint index) => "";
    }

    public interface ITRTCScreenCaptureSourceList { uint getCount(); TRTCScreenCaptureSourceInfo getSourceInfo(uint index); void release(); }

    /// <summary>The capture sources: the desktop only.</summary>
    class ScreenCaptureSourceList : ITRTCScreenCaptureSourceList
    {
        public uint getCount() => 1;
        /// <summary>
        /// Any index gives the same entry, with only sourceName set; TRTC also fills the source id,
        /// type, thumbnail and icon, and lists windows as well as screens.
        /// </summary>
        public TRTCScreenCaptureSourceInfo getSourceInfo(uint index) => new TRTCScreenCaptureSourceInfo { sourceName = "Desktop" };
        public void release() { }
    }

    public class TRTCCloud
    {
        readonly List<ITRTCCloudCallback> _callbacks = new List<ITRTCCloudCallback>();
        public TRTCParams? Room { get; private set; }
        public bool LocalAudio { get; private set; }
        public bool LocalPreview { get; private set; }
        public bool ScreenCapture { get; private set; }
        public string BGM { get; private set; }

        /// <summary>
        /// A fixed text, not a TRTC version number.
        /// </summary>
        public string getSDKVersion() => "stand-in";
        public void addCallback(ITRTCCloudCallback callback) { lock (_callbacks) _callbacks.Add(callback); }
        public void removeCallback(ITRTCCloudCallback callback) { lock (_callbacks) _callbacks.Remove(callback); }
        public void setLogCallback(ITRTCLogCallback callback) { }
        public void setLogLevel(TRTCLogLevel level) { }
        public void setConsoleEnabled(bool enabled) { }
        public string callExperimentalAPI(string json) => "";

        public void enterRoom(ref TRTCParams param, TRTCAppScene scene)
        {
            Room = param;
            // Reports 0, whereas TRTC passes a positive number on success (the time taken to
            // enter, in milliseconds) and a negative error code on failure.
            RaiseLater(c => c.onEnterRoom(0));
        }

        public void exitRoom()
        {
            Room = null;
            LocalAudio = LocalPreview = ScreenCapture = false;
            RaiseLater(c => c.onExitRoom(0));
        }

        /// <summary>Raises after the call has returned: on the caller's (UI) thread where it has one, else on the pool.</summary>
        void RaiseLater(Action<ITRTCCloudCallback> call)
        {
            var context = SynchronizationContext.Current;
            if (context != null) context.Post(_ => Raise(call), null);
            else ThreadPool.QueueUserWorkItem(_ => Raise(call));
        }

        void Raise(Action<ITRTCCloudCallback> call)
        {
            ITRTCCloudCallback[] callbacks;
            lock (_callbacks) callbacks = _callbacks.ToArray();
            foreach (var c in callbacks) call(c);
        }

        public void setVideoEncoderParam(ref TRTCVideoEncParam param) { }
        public void setVideoEncoderMirror(bool mirror) { }
        public void setNetworkQosParam(ref TRTCNetworkQosParam param) { }
        public int enableSmallVideoStream(bool enable, ref TRTCVideoEncParam smallParam) => 0;
        public int setPriorRemoteVideoStreamType(TRTCVideoStreamType type) => 0;
        public void setLocalViewFillMode(TRTCVideoFillMode mode) { }
        public void setLocalViewMirror(bool mirror) { }
        public void setLocalViewRotation(TRTCVideoRotation rotation) { }
        public void setBeautyStyle(TRTCBeautyStyle style, uint beauty, uint white, uint ruddiness) { }
        public void enableAudioVolumeEvaluation(uint interval) { }

        public void startLocalAudio() => LocalAudio = true;
        public void stopLocalAudio() => LocalAudio = false;
        public void muteLocalAudio(bool mute) { }
        public void muteLocalVideo(bool mute) { }
        public void startLocalPreview(IntPtr rendHwnd) => LocalPreview = true;
        public void stopLocalPreview() => LocalPreview = false;
        public void startRemoteView(string userId, IntPtr rendHwnd) { }
        public void stopRemoteView(string userId) { }
        public void startRemoteSubStreamView(string userId, IntPtr rendHwnd) { }
        public void stopRemoteSubStreamView(string userId) { }
        public void stopAllRemoteView() { }

        public void selectScreenCaptureTarget(ref TRTCScreenCaptureSourceInfo source, ref RECT captureRect, ref TRTCScreenCaptureProperty property) { }
        public ITRTCScreenCaptureSourceList getScreenCaptureSources(ref SIZE thumbSize, ref SIZE iconSize) => new ScreenCaptureSourceList();

        public void startScreenCapture(IntPtr rendHwnd, TRTCVideoStreamType type, TRTCVideoEncParam param)
        {
            ScreenCapture = true;
            Raise(c => c.onScreenCaptureStarted());
        }

        public void stopScreenCapture()
        {
            if (!ScreenCapture) return;
            ScreenCapture = false;
            Raise(c => c.onScreenCaptureStoped(0));
        }
        public void startSystemAudioLoopback(string path) { }
        public void stopSystemAudioLoopback() { }
        public void playBGM(string path) => BGM = path;
        public void stopBGM() => BGM = null;

        public ITRTCDeviceCollection getCameraDevicesList() => new DeviceCollection();
        public ITRTCDeviceCollection getMicDevicesList() => new DeviceCollection();
        public ITRTCDeviceCollection getSpeakerDevicesList() => new DeviceCollection();
        public ITRTCDeviceInfo getCurrentCameraDevice() => new Device();
        public ITRTCDeviceInfo getCurrentMicDevice() => new Device();
        public ITRTCDeviceInfo getCurrentSpeakerDevice() => new Device();
        public int setCurrentCameraDevice(string deviceId) => 0;
        public int setCurrentMicDevice(string deviceId) => 0;
        public int setCurrentSpeakerDevice(string deviceId) => 0;
        public int startMicDeviceTest(uint interval) => 0;
        public int stopMicDeviceTest() => 0;
    }

    /// <summary>Live stream player: keeps whether it plays; shows nothing.</summary>
    public class TXLivePlayer
    {
        bool _playing;
        /// <summary>
        /// The listener is dropped, so no play events ever reach it, unlike the LiteAV player,
        /// which reports start, progress and errors to its listener.
        /// </summary>
        public void setListener(ITXLivePlayerListener listener, IntPtr userData) { }
        public void setRenderFrame(IntPtr hwnd) { }
        public void setRenderMode(TXERenderMode mode) { }
        public int startPlay(string url, TXEPlayType type) { _playing = true; return 0; }
        public void stopPlay() => _playing = false;
        public bool isPlaying() => _playing;
    }
}
