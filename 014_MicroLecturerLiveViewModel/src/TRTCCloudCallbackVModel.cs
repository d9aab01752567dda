/*
 * Receives every TRTC engine event and log line for an instance that has been registered through
 * addCallback and setLogCallback. Each event is turned into a virtual hook, a bubble message or a
 * log entry; many events have empty handlers. Subclasses override the hooks for device changes,
 * users entering or leaving, video, audio and screen-share availability, and network quality.
 * MixStreamVideoMeta is the shared list of per-user stream sizes and types used for mixing:
 * onEnterRoom and onFirstVideoFrame keep it current and call UpdateMixTranCodeInfo after changes.
 * Exiting the room ends with Uninit, which stops capture and rendering and unregisters this
 * instance, so no further events arrive.
 */
using DialogView;
using FluentScheduler;
using ManageLiteAV;
using MicroLecturerLive.Models.Live;
using MicroLecturerLive.ViewModel.DebugAllDevice;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Common.Log;

namespace MicroLecturerLive.ViewModel
{
    /// <summary>
    /// 回调类
    /// </summary>
    public class TRTCCloudCallbackVModel : DeviceVModelBase , ITRTCLogCallback,
        ITRTCCloudCallback
    {
        public TRTCCloudCallbackVModel()
        {
            // The list is created here, so the callbacks below can add to it without a null check.
            MixStreamVideoMeta = new List<UserVideoMetaModel>();
        }

        /// <summary>
        /// 拼流视频信息
        /// </summary>
        protected List<UserVideoMetaModel> MixStreamVideoMeta { get; set; }

        /// <summary>
        /// 退出房间
        /// </summary>
        protected virtual void OnExitRoom()
        { }

        /// <summary>
        /// 切换设备
        /// </summary>
        protected virtual void CameraChange()
        {
        }
        /// <summary>
        /// 切换设备
        /// </summary>
        protected virtual void AudioChange()
        {
        }
        /// <summary>
        /// 切换设备
        /// </summary>
        protected virtual void VoiceChange()
        {
        }

        /// <summary>
        /// 网络质量
        /// </summary>
        protected virtual void NetworkQualityChange(int value)
        { }

        /// <summary>
        /// 视频变动
        /// </summary>
        protected virtual void VideoAvailableChange(string userid, bool available) { }
        /// <summary>
        /// 共享视频
        /// </summary>
        protected virtual void SubStreamAvailableChange(string userid, bool available
            , bool local = false) { }
        /// <summary>
        /// 用户进入房间
        /// </summary>
        /// <param name="userId">用户Id</param>
        /// <param name="isEnter">是否进入 否则离开</param>
        protected virtual void UserEnterRoom(string userId, bool isEnter)
        {

        }
        /// <summary>
        /// 音频变化
        /// </summary>
        /// <param name="userId"></param>
        protected virtual void UserAudioAvailable(string userId, bool available)
        {
            //监听远端麦克风是否开启
        }

        /// <summary>
        /// 画面状态变更回调
        /// </summary>
        protected virtual void VideoStatusChangeCommand(bool isStart)
        {
        }

        /// <summary>
        /// 停止共享屏幕的回调
        /// </summary>
        /// <param name="reason"></param>
        protected virtual void StopScreenCaptureEvent(int reason)
        {

        }

        /// <summary>
        /// 音量大小回调
        /// </summary>
        private protected Action<IEnumerable<TRTCVolumeInfo>> VolumeFunc { get; set; }
        /// <summary>
        /// 更新拼图信息
        /// </summary>
        protected virtual void UpdateMixTranCodeInfo()
        {

        }
        /// <summary>
        /// The callbacks with empty bodies accept engine events that this class does not act on.
        /// </summary>
        public void onAudioEffectFinished(int effectId, int code)
        {

        }

        public void onCameraDidReady()
        {

        }

        public void onConnectionLost()
        {
            // Connection loss and recovery only show messages. Room state and mixing entries are
            // left as they are.
            ShowBubble("网络异常，请检测网络！");
        }

        public void onConnectionRecovery()
        {
            ShowBubble("网络恢复，重进房成功");
            Console.WriteLine("网络恢复，重进房成功");
        }

        public void onConnectOtherRoom(string userId, TXLiteAVError errCode, string errMsg)
        {
        }

        /// <summary>
        /// 设备状态变化的回调
        /// </summary>
        /// <param name="deviceId">设备ID</param>
        /// <param name="type">设备类型</param>
        /// <param name="state">设备状态</param>
        public void onDeviceChange(string deviceId, TRTCDeviceType type, TRTCDeviceState state)
        {
            // Only microphone, camera and speaker changes reach a hook. The state argument is not
            // used, and any other device type is only logged.
            ComLogHelper.Info("设备变更");
            switch (type)
            {
                //麦克风
                case TRTCDeviceType.TRTCDeviceTypeMic:
                    AudioChange();
                    break;
                //摄像头
                case TRTCDeviceType.TRTCDeviceTypeCamera:
                    CameraChange();
                    break;
                //扬声器
                case TRTCDeviceType.TRTCDeviceTypeSpeaker:
                    VoiceChange();
                    break;
            }
        }

        public void onDisconnectOtherRoom(TXLiteAVError errCode, string errMsg)
        {
        }

        /// <summary>
        /// 进入房间
        /// </summary>
        /// <param name="result"></param>
        public void onEnterRoom(int result)
        {
            // This result code gets a separate message. Any other negative result is logged as a
            // generic failure. In both cases IsEnterRoom stays unchanged and no mixing entry is
            // added.
            if (result == -100013)
            {
                ComLogHelper.Error("服务不可用。请检查：套餐包剩余分钟数是否大于0，是否欠费");
                return;
            }
            if (result < 0)
            {
                ComLogHelper.Error($"进入房间失败{result}");
                return;
            }
            //拼图参数
            if (IsPresenter)
            {
                // Only the presenter adds its own big-stream entry at entry time, recording
                // whether it has audio and camera devices. Other users get entries later from
                // onFirstVideoFrame.
                var vm = new UserVideoMetaModel
                {
                    streamType = TRTCVideoStreamType.TRTCVideoStreamTypeBig,
                    userId = GetIMUserId(),
                    Audio = !AudiosIsNull,
                    IsOpenCamera = !CameraIsNull,
                };
                MixStreamVideoMeta.Add(vm);
                UpdateMixTranCodeInfo();
            }
            // Set only after a non-negative result, so failed entries never mark the room as
            // entered.
            IsEnterRoom = true;
        }

        /// <summary>
        /// 错误回调通知
        /// </summary>
        /// <param name="errCode"></param>
        /// <param name="errMsg"></param>
        /// <param name="arg"></param>
        public void onError(TXLiteAVError errCode, string errMsg, IntPtr arg)
        {
            // The checks are independent. Camera occupied or failed to start shows a bubble and
            // reports the picture as stopped through VideoStatusChangeCommand(false). Microphone
            // occupied shows its own bubble. Every error code, including these, is printed.
            if (errCode == TXLiteAVError.ERR_CAMERA_OCCUPY ||
                errCode ==  TXLiteAVError.ERR_CAMERA_START_FAIL)
            {
                ShowBubble("摄像头被占用,请关闭/选择其他摄像头!",BubbleTypeEnum.Cancle);
                VideoStatusChangeCommand(false);
            }
            if (errCode == TXLiteAVError.ERR_MIC_OCCUPY)
            {
                ShowBubble("麦克风被占用,请关闭/选择其他摄麦克风!", BubbleTypeEnum.Cancle);
            }
            Console.WriteLine(errMsg);
        }

        /// <summary>
        /// 退出房间
        /// </summary>
        /// <param name="reason"></param>
        public void onExitRoom(int reason)
        {
            // The order matters: the local user is reported as leaving while IsEnterRoom is
            // already false, then Uninit tears down the engine, and the OnExitRoom hook runs last,
            // after cleanup.
            ComLogHelper.Info($"退出房间{reason}");
            IsEnterRoom = false;
            //删除自己
            UserEnterRoom(GetIMUserId(), false);
            Uninit();
            OnExitRoom();
        }

        public void onFirstAudioFrame(string userId)
        {
        }

        /// <summary>
        /// 远端视频回调
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="streamType"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        public void onFirstVideoFrame(string userId, TRTCVideoStreamType streamType, int width, int height)
        {
            // 其中userId  等于 null==true 时，表示首个本地的视频画面已经渲染
            // 其中userId !=null==true 时，表示首个指定远程用户的视频画面已经被渲染   
            if (string.IsNullOrEmpty(userId))
            {
                //保证为自己的id
                userId = GetIMUserId();
            }
            // The loop makes at most one change. It either updates an entry that matches both user
            // and stream type, or retypes a non-sub entry of the same user that receives a non-sub
            // frame. Example: with a stored "u1" Small entry, a Big frame for "u1" changes it to
            // Big without touching its size. A Sub frame for "u1" matches neither branch and gets
            // its own entry below.
            bool isHave = false;
            //处理拼流信息
            foreach (UserVideoMetaModel um in MixStreamVideoMeta)
            {
                // This comparison throws if an entry has a null userId.
                if (um.userId.Equals(userId) && um.streamType == streamType)
                {
                    um.width = width;
                    um.height = height;
                    um.IsOpenCamera = true;
                    isHave = true;
                    break;
                }
                //兼容不同设备切换，如A进入 先上传音频 再上传视频 所以需要处理
                if(um.userId.Equals(userId) && (streamType != TRTCVideoStreamType.TRTCVideoStreamTypeSub)
                    && (um.streamType != TRTCVideoStreamType.TRTCVideoStreamTypeSub))
                {
                    um.streamType = streamType;
                    isHave = true;
                    break;
                }
            }
            if (!isHave)
            {
                // A frame of the local user's own big stream never creates an entry; that entry
                // comes only from onEnterRoom. Any other unmatched frame adds an entry and
                // refreshes the mixing layout.
                if (!(streamType == TRTCVideoStreamType.TRTCVideoStreamTypeBig && userId == GetIMUserId()))
                {
                    UserVideoMetaModel vm = new UserVideoMetaModel();
                    vm.streamType = streamType;
                    vm.userId = userId;
                    vm.width = width;
                    vm.height = height;
                    MixStreamVideoMeta.Add(vm);
                    UpdateMixTranCodeInfo();
                    return;
                }
            }
            // A matched or retyped entry triggers a mixing update only for remote users. An update
            // to the local user's own size does not trigger one.
            if (userId != GetIMUserId())
            {
                UpdateMixTranCodeInfo();
            }
        }

        /// <summary>
        /// 日志回调
        /// </summary>
        /// <param name="log"></param>
        /// <param name="level"></param>
        /// <param name="module"></param>
        public void onLog(string log, TRTCLogLevel level, string module)
        {
            // Every SDK log line is written to the console with a fixed prefix, whatever its level
            // or module.
            Console.WriteLine("##TRTC：" + log);
        }

        public void onMicDidReady()
        {
        }

        public void onMissCustomCmdMsg(string userId, int cmdId, int errCode, int missed)
        {
        }

        /// <summary>
        /// 网络质量
        /// </summary>
        /// <param name="localQuality"></param>
        /// <param name="remoteQuality"></param>
        /// <param name="remoteQualityCount"></param>
        public void onNetworkQuality(TRTCQualityInfo localQuality, TRTCQualityInfo[] remoteQuality, uint remoteQualityCount)
        {
            // Only the local quality is used, and the remote array is ignored. The UI work runs
            // synchronously on the WPF dispatcher and is skipped when there is no application or
            // dispatcher.
            if (localQuality.userId != null)
            {
                Application.Current?.Dispatcher?.Invoke(() =>
                {
                    switch (localQuality.quality)
                    {
                        case TRTCQuality.TRTCQuality_Excellent:
                            // Excellent and Good report 95 and 75 at once and reset the bad-report
                            // counter.
                            VbadNumber = 0;
                            NetworkQualityChange(95);
                            break;
                        case TRTCQuality.TRTCQuality_Good:
                            VbadNumber = 0;
                            NetworkQualityChange(75);
                            break;
                        case TRTCQuality.TRTCQuality_Poor:
                        case TRTCQuality.TRTCQuality_Bad:
                        case TRTCQuality.TRTCQuality_Vbad:
                        case TRTCQuality.TRTCQuality_Down:
                            //差连续大于10次
                            if (localQuality.quality == TRTCQuality.TRTCQuality_Poor)
                            {
                                NetworkSignalValue = 26;
                            }
                            else
                                NetworkSignalValue = 1;
                            VbadNumber += 1;
                            if (VbadNumber >= 10)
                            {
                                NetworkQualityChange(NetworkSignalValue);
                                VbadNumber = 0;
                            }
                            break;
                        default:
                            break;
                    }
                });
            }
        }

        //网络状态
        private int VbadNumber;
        /// <summary>
        /// Both fields are read and written only inside the dispatcher callback above.
        /// </summary>
        private int NetworkSignalValue;



        public void onPlayBGMBegin(TXLiteAVError errCode)
        {
        }

        public void onPlayBGMComplete(TXLiteAVError errCode)
        {
            //播放下一曲
            PlayMusicNext(-1);
        }

        public void onPlayBGMProgress(uint progressMS, uint durationMS)
        {
        }

        public void onRecvCustomCmdMsg(string userId, int cmdID, uint seq, byte[] msg, uint msgSize)
        {
        }

        public void onRecvSEIMsg(string userId, byte[] message, uint msgSize)
        {
        }

        public void onRemoteUserEnterRoom(string userId)
        {
            // Remote entry and exit are passed to UserEnterRoom with true or false. The leave
            // reason is not used.
            ComLogHelper.Info("有用户加入房间");
            //userId返回的是默认的userId
            UserEnterRoom(userId, true);
        }

        public void onRemoteUserLeaveRoom(string userId, int reason)
        {
            ComLogHelper.Info("有用户离开房间");
            UserEnterRoom(userId, false);
        }

        public void onScreenCaptureCovered()
        {
        }

        public void onScreenCapturePaused(int reason)
        {
            ComLogHelper.Info("当屏幕分享暂停时，回调通知");
        }

        public void onScreenCaptureResumed(int reason)
        {
            ComLogHelper.Info("当屏幕分享恢复时，回调通知");
        }

        public void onScreenCaptureStarted()
        {
            ComLogHelper.Info("当屏幕分享开始时，回调通知");
        }

        public void onScreenCaptureStoped(int reason)
        {
            ComLogHelper.Info("结束分享");
            // Only the stop event reaches a hook, with the SDK's reason code. Start, pause and
            // resume are only logged.
            StopScreenCaptureEvent(reason);
        }

        public void onSendFirstLocalAudioFrame()
        {
            ComLogHelper.Info("首帧本地音频数据已经被送出");
        }

        /// <summary>
        /// 首帧本地视频数据已经被送出
        /// </summary>
        /// <param name="streamType"></param>
        public void onSendFirstLocalVideoFrame(TRTCVideoStreamType streamType)
        {
            //:摄像头等视频数据
            ComLogHelper.Info("首帧本地视频数据已经被送出");
        }

        public void onSetMixTranscodingConfig(int errCode, string errMsg)
        {
            ComLogHelper.Info("设置云端的混流转码参数的回调");
        }

        public void onSpeedTest(TRTCSpeedTestResult currentResult, uint finishedCount, uint totalCount)
        {
        }

        public void onStartPublishCDNStream(int errCode, string errMsg)
        {
        }

        public void onStartPublishing(int errCode, string errMsg)
        {
        }

        public void onStatistics(TRTCStatistics statis)
        {
        }

        public void onStopPublishCDNStream(int errCode, string errMsg)
        {
        }

        public void onStopPublishing(int errCode, string errMsg)
        {
        }

        public void onSwitchRole(TXLiteAVError errCode, string errMsg)
        {
        }

        public void onTestMicVolume(uint volume)
        {
            // The microphone-test level is stored in the inherited AudioVolumeValue, where
            // bindings can show it.
            AudioVolumeValue = volume;
        }

        public void onTestSpeakerVolume(uint volume)
        {
        }

        public void onTryToReconnect()
        {
            ShowBubble("尝试重进房", BubbleTypeEnum.Cancle);
        }

        /// <summary>
        /// 有用户的音频可播放的回调
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="available"></param>
        public void onUserAudioAvailable(string userId, bool available)
        {
            ComLogHelper.Info($"用户音频变更,是开启{available.ToString()}");
            UserAudioAvailable(userId, available);
        }

        public void onUserEnter(string userId)
        {

        }

        public void onUserExit(string userId, int reason)
        {
        }

        /// <summary>
        /// 用户是否屏幕分享
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="available"></param>
        public void onUserSubStreamAvailable(string userId, bool available)
        {
            ComLogHelper.Info($"远端用户屏幕分享,是否渲染{available.ToString()}");
            SubStreamAvailableChange(userId, available);
        }

        /// <summary>
        /// 有用户的视频可播放的回调
        /// 用户是否正在播放高清大画面视频
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="available"></param>
        public void onUserVideoAvailable(string userId, bool available)
        {
            ComLogHelper.Info($"远端用户画面变更,是否渲染{available.ToString()}");
            //通知用户 修改界面
            VideoAvailableChange(userId, available);
        }

        /// <summary>
        /// 用户是否说话
        /// </summary>
        /// <param name="userVolumes"></param>
        /// <param name="userVolumesCount"></param>
        /// <param name="totalVolume"></param>
        public void onUserVoiceVolume(TRTCVolumeInfo[] userVolumes, uint userVolumesCount, uint totalVolume)
        {
            // Empty volume reports are dropped. Otherwise, the whole array goes to VolumeFunc when
            // a subclass has set it.
            if (userVolumesCount > 0)
            {
                //用户是否说话
                VolumeFunc?.Invoke(userVolumes);
            }
        }

        /// <summary>
        /// 警告通知
        /// </summary>
        /// <param name="warningCode"></param>
        /// <param name="warningMsg"></param>
        /// <param name="arg"></param>
        public void onWarning(TXLiteAVWarning warningCode, string warningMsg, IntPtr arg)
        {
            // Every warning is logged at error level. The three empty-device warnings also rerun
            // the matching inherited device search.
            ComLogHelper.Error(GetType(), string.Format("TRTC>>>warningCode : {0}, warningMsg : {1}", warningCode, warningMsg));
            if (warningCode == ManageLiteAV.TXLiteAVWarning.WARNING_MICROPHONE_DEVICE_EMPTY)
            {
                SearchAudios();
                ComLogHelper.Info(GetType(), "Warning: 未检出到麦克风，请检查本地电脑设备。");
            }
            else if (warningCode == ManageLiteAV.TXLiteAVWarning.WARNING_CAMERA_DEVICE_EMPTY)
            {
                SearchCamera();
                ComLogHelper.Info(GetType(), "Warning: 未检出到摄像头，请检查本地电脑设备。");
            }
            else if (warningCode == ManageLiteAV.TXLiteAVWarning.WARNING_SPEAKER_DEVICE_EMPTY)
            {
                SearchVoices();
                ComLogHelper.Info(GetType(), "Warning: 未检出到扬声器，请检查本地电脑设备。");
            }
        }

        public void Uninit()
        {
            ComLogHelper.Info("退房后执行的清理操作");
            // Rendering and preview stop before the video views are detached from the engine and
            // engine registrations are cleared.
            TXTRTCHelper.Instance.stopAllRemoteView();
            TXTRTCHelper.Instance.stopLocalPreview();
            foreach (var item in mVideoViews)
            {
                if (item.Value != null)
                {
                    item.Value.RemoveEngine(TXTRTCHelper.Instance);
                }
            }
            TXLiteAVVideoView.RemoveAllRegEngine();
            // Audio capture is stopped, and then both local streams are muted.
            TXTRTCHelper.Instance.stopLocalAudio();
            TXTRTCHelper.Instance.muteLocalAudio(true);
            TXTRTCHelper.Instance.muteLocalVideo(true);
            // Removing the callbacks last means this instance receives no further engine events or
            // log lines until it registers again.
            TXTRTCHelper.Instance.removeCallback(this);
            TXTRTCHelper.Instance.setLogCallback(null);
        }

        public void onSwitchRoom(TXLiteAVError errCode, string errMsg)
        {
        }

        public void onAudioDeviceCaptureVolumeChanged(uint volume, bool muted)
        {
        }

        public void onAudioDevicePlayoutVolumeChanged(uint volume, bool muted)
        {
        }
    }
}
