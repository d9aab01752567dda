/*
 * Fills observable camera, microphone and speaker lists from the TRTC engine held by
 * TXTRTCHelper.Instance and picks a default entry in each. When a device type is missing or the
 * engine call throws, it swaps in a one-entry placeholder list and sets that type's IsNull flag.
 * The Search methods must run before the SetSelected methods, because those read the device
 * collections that the searches cache, and list keys are the engine's device indexes. A separate
 * playlist maps contiguous keys to file paths and drives background-music playback through the
 * same engine. Remote video views are created per user and stream type, kept in a shared
 * dictionary and removed by the same key.
 */
using Common.Log;
using ManageLiteAV;
using MicroLecturerLive.Common;
using MicroLecturerLive.IServices;
using MicroLecturerLive.ViewModel.DebugAllDevice;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using Common.CommonLibrary;
using System.Diagnostics;
using Common.ServiceLocator;
using System.Net.Sockets;
using System.Windows.Input;

namespace MicroLecturerLive.ViewModel.DebugAllDevice
{
    /// <summary>
    /// 用于抽象不同设备调试页面共有属性
    /// </summary>
    public class DeviceVModelBase : LiveViewModelBase
    {       
        /// <summary>
        /// The three IsNull flags start true, so every device counts as missing until a search
        /// fills its list; in this class only the Search and Set…Null methods change them.
        /// </summary>
        private bool _CameraIsNull = true;

        public bool CameraIsNull
        {
            get => _CameraIsNull;
            set => Set(ref _CameraIsNull, value);
        }

        private bool _AudiosIsNull = true;

        public bool AudiosIsNull
        {
            get => _AudiosIsNull;
            set => Set(ref _AudiosIsNull, value);
        }

        private bool _VoicesIsNull = true;

        public bool VoicesIsNull
        {
            get => _VoicesIsNull;
            set => Set(ref _VoicesIsNull, value);
        }


        /// <summary>
        /// 音乐暂停和播放
        /// </summary>
        private bool _PlayMusic = false;
        /// <summary>
        /// Gate for PlayMusicNext: a track change only reaches the engine while this is true, and
        /// InsertMusicPath turns it on.
        /// </summary>
        public bool PlayMusic
        {
            get => _PlayMusic;
            set => Set(ref _PlayMusic, value);
        }

        /// <summary>
        /// Keys are the camera's index in the engine's device collection, not a position in this
        /// list. A filtered camera leaves a gap: if index 1 is dropped the keys are 0 and 2.
        /// SetSelectedCamera passes the key straight back to the engine.
        /// </summary>
        private Dictionary<uint, string> cameras = new Dictionary<uint, string>();
        /// <summary>
        /// 摄像头列表
        /// </summary>
        public Dictionary<uint, string> Cameras
        {
            get => cameras;
            set => Set(ref cameras, value);
        }

        private KeyValuePair<uint, string> selectedCamera;
        /// <summary>
        /// 选中的摄像头
        /// </summary>
        public KeyValuePair<uint, string> SelectedCamera
        {
            get => selectedCamera;
            set => Set(ref selectedCamera, value);
        }

        private KeyValuePair<uint, string> selectedAudio;

        /// <summary>
        /// 选中的麦克风
        /// </summary>
        public KeyValuePair<uint, string> SelectedAudio
        {
            get => selectedAudio;
            set => Set(ref selectedAudio, value);
        }

        private KeyValuePair<uint, string> selectedVoices;
        /// <summary>
        /// 选中的扬声器
        /// </summary>
        public KeyValuePair<uint, string> SelectedVoice
        {
            get => selectedVoices;
            set => Set(ref selectedVoices, value);
        }

        /// <summary>
        /// Current track; PlayMusicNext matches it by path (Value) and uses the key only to detect
        /// the last track.
        /// </summary>
        private KeyValuePair<uint, string> selectedMusics;
        /// <summary>
        /// 选择音乐
        /// </summary>
        public KeyValuePair<uint, string> SelectedMusics
        {
            get => selectedMusics;
            set => Set(ref selectedMusics, value);
        }

        /// <summary>
        /// Speaker list keyed by engine device index, or a single key-0 placeholder while no
        /// speaker is found.
        /// </summary>
        private Dictionary<uint, string> voices = new Dictionary<uint, string>();
        public Dictionary<uint, string> Voices
        {
            get => voices;
            set => Set(ref voices, value);
        }

        /// <summary>
        /// Microphone list keyed by engine device index, or a single key-0 placeholder while no
        /// microphone is found.
        /// </summary>
        private Dictionary<uint, string> audios = new Dictionary<uint, string>();
        public Dictionary<uint, string> Audios
        {
            get => audios;
            set => Set(ref audios, value);
        }

        /// <summary>
        /// Playlist keyed 0, 1, 2 … in insertion order. PlayMusicNext treats the key Count - 1 as
        /// the last track, and this class only appends entries.
        /// </summary>
        private Dictionary<uint, string> musics = new Dictionary<uint, string>();
        /// <summary>
        /// 音乐列表
        /// </summary>
        public Dictionary<uint, string> Musics { get => musics; set => Set(ref musics, value); }

        /// <summary>
        /// Set only by SearchCamera, from the selection as it stood before the camera list was
        /// rebuilt.
        /// </summary>
        protected KeyValuePair<uint, string> oldCamera;//用于设置参数时，记录原来的摄像头设置

        /// <summary>
        /// Views added by AddCustomVideoView, keyed userId plus "_" plus the stream type's enum
        /// name; e.g. the big stream of user u1 is stored under "u1_TRTCVideoStreamTypeBig".
        /// RemoveCustomVideoView rebuilds the same key to find it.
        /// </summary>
        protected Dictionary<string, TXLiteAVVideoView> mVideoViews = new Dictionary<string, TXLiteAVVideoView>();

        /// <summary>
        /// 获取采集摄像头
        /// </summary>
        private ITRTCDeviceInfo mCameraDevice;
        /// <summary>
        /// 获取采集扬声器
        /// </summary>
        private ITRTCDeviceInfo mSpeakerDevice;
        /// <summary>
        /// 扬声器集合
        /// </summary>
        private ITRTCDeviceCollection mSpeakerDeviceList;
        /// <summary>
        /// 获取采集麦克风
        /// </summary>
        private ITRTCDeviceInfo mMicDevice;
        /// <summary>
        /// 麦克风集合
        /// </summary>
        private ITRTCDeviceCollection mMicDeviceList;
        /// <summary>
        /// 摄像头集合
        /// </summary>
        private ITRTCDeviceCollection mCameraDeviceList;

        /// <summary>
        /// Stored and raised for binding only; nothing in this class reads it or passes it to the
        /// engine.
        /// </summary>
        private uint audioVolumeValue;
        public uint AudioVolumeValue
        {
            get
            {
                return audioVolumeValue;
            }
            set
            {
                Set(ref audioVolumeValue, value);                
            }
        }
        public DeviceVModelBase()
        {
        }


        public void SetSelctedAudio(uint id)
        {
            // id is a key of Audios, which equals the engine index, so SearchAudios must have
            // filled mMicDeviceList first. The name goes to TXTRTCHelper.SelectMicStr and the
            // device ID goes to the engine.
            TXTRTCHelper.SelectMicStr = mMicDeviceList.getDeviceName(id);
            TXTRTCHelper.Instance.setCurrentMicDevice(mMicDeviceList.getDevicePID(id));

        }


        public void SetSelectVoice(uint id)
        {
            // id must be a key from Voices, used after SearchVoices has cached mSpeakerDeviceList.
            TXTRTCHelper.Instance.setCurrentSpeakerDevice(mSpeakerDeviceList.getDevicePID(id));
        }

        public void SetSelectedCamera(uint id)
        {
            // id must be a key from Cameras, used after SearchCamera; filtered cameras keep their
            // engine index as key, so the lookup stays aligned.
            TXTRTCHelper.Instance.setCurrentCameraDevice(mCameraDeviceList.getDevicePID(id));
        }

        /// <summary>
        /// 插入音乐路径
        /// </summary>
        /// <param name="path"></param>
        public void InsertMusicPath(string path)
        {
            // A null path or playlist does nothing. A path already present is just reselected, so
            // the list holds no duplicates.
            if (Musics != null&& path!=null)
            {
                bool isContain = false;
                foreach (var m in Musics)
                {
                    if (m.Value == path)
                    {
                        isContain = true;
                        SelectedMusics = m;
                        break;
                    }
                }
                if (!isContain)
                {
                    // The new key is the current count: with two songs (keys 0 and 1) the new one
                    // gets key 2.
                    Musics.Add((uint)Musics.Count(), path);
                    SelectedMusics = Musics.LastOrDefault();
                }
                // Enables playback for later PlayMusicNext calls without starting a track here,
                // even when the path was a duplicate.
                PlayMusic = true;
            }

        }
        /// <summary>
        /// 播放下一首
        /// </summary>
        public void PlayMusicNext(int index = -1)
        {
            if (Musics != null)
            {
                // Stays empty when no track is found, which skips the engine call below.
                string playMusicPath = "";
                if (index == -1)
                {

                    var sw = false;
                    // Finds the selected track by path, then selects the entry that follows it.
                    // With keys 0, 1, 2: a selection of 1 moves to 2. A selection of 2 equals
                    // Count - 1, so it wraps to key 0 and the loop ends with no later entry. If
                    // the selected path is not in the list, sw stays false and nothing plays.
                    foreach (var m in Musics)
                    {
                        if (m.Value == this.SelectedMusics.Value)
                        {
                            sw = true;
                            if (this.SelectedMusics.Key == (Musics.Count - 1) && sw)
                            {
                                SelectedMusics = Musics.FirstOrDefault();
                            }
                            continue;
                        }
                        else if (sw)
                        {
                            SelectedMusics = m;
                            break;
                        }
                    }
                    if (sw)
                    {
                        playMusicPath = SelectedMusics.Value;

                    }

                }
                else if (index != -1)
                {
                    // An explicit index is looked up by key; an unknown index leaves the path
                    // empty and the selection unchanged.
                    foreach (var item in Musics)
                    {
                        if (item.Key == index)
                        {
                            SelectedMusics = item;
                            playMusicPath = item.Value;
                            break;
                        }
                    }
                }

                // Plays only while PlayMusic is true; the running background track is stopped
                // before the chosen path is started.
                if (TXTRTCHelper.Instance != null && playMusicPath != "" && PlayMusic)
                {

                    TXTRTCHelper.Instance.stopBGM();
                    TXTRTCHelper.Instance.playBGM(playMusicPath);
                }



            }

        }
        /// <summary>
        /// 搜索摄像头
        /// </summary>
        protected void SearchCamera()
        {
            ComLogHelper.Info(GetType(), "开始搜索摄像头设备");
            // The old dictionary is emptied in place before the engine is queried. Every exit ends
            // with either the rebuilt list or the placeholder from SetCameraNull.
            Cameras.Clear();
            Dictionary<uint, string> curcameras = new Dictionary<uint, string>();


            try
            {
                mCameraDevice = TXTRTCHelper.Instance.getCurrentCameraDevice();
                mCameraDeviceList = TXTRTCHelper.Instance.getCameraDevicesList();               
            }
            catch (Exception)
            {
                // An engine exception counts as having no camera: the preview is stopped and the
                // placeholder list is shown.
                SetCameraNull();
                return;
            }
            if (mCameraDeviceList.getCount() > 0)
            {
                for (uint i = 0; i < mCameraDeviceList.getCount(); i++)
                {
                    // Screen-capture drivers are skipped, but index i is still used as the key, so
                    // keys stay aligned with the engine list.
                    if (!CheckInvalidCamera(mCameraDeviceList.getDeviceName(i)))
                    {
                        curcameras.Add(i, mCameraDeviceList.getDeviceName(i));
                    }

                }
            }
            // If every camera was filtered out, e.g. only a screen-capture driver is installed,
            // the result is the same as having none.
            if (curcameras.Count <= 0)
            {
                SetCameraNull();
                return;
            }
            oldCamera = SelectedCamera;
            Cameras = curcameras;
            // The engine may report no current camera while the old selection is empty or a
            // placeholder containing 无; then the first camera is taken. If the engine's current
            // camera was filtered out, so no entry has its name, the first camera is also taken.
            // If the engine reports none while a real camera was selected, that camera stays
            // selected when it is still listed.
            // Otherwise the entry whose name equals the engine's current camera is selected.
            if (string.IsNullOrEmpty(mCameraDevice.getDeviceName()) && mCameraDeviceList.getCount() > 0
                && (string.IsNullOrEmpty(SelectedCamera.Value) || SelectedCamera.Value.Contains("无")))
            {
                SelectedCamera = curcameras.First();
            }
            else if (string.IsNullOrEmpty(mCameraDevice.getDeviceName()))
            {
                var prevCamera = Cameras.FirstOrDefault(C => C.Value.Equals(SelectedCamera.Value));
                SelectedCamera = string.IsNullOrEmpty(prevCamera.Value) ? curcameras.First() : prevCamera;
            }
            else if (!string.IsNullOrEmpty(mCameraDevice.getDeviceName())
                && string.IsNullOrEmpty(Cameras.FirstOrDefault(C => C.Value.Equals(mCameraDevice.getDeviceName())).Value))
            {
                SelectedCamera = curcameras.First();
            }
            else
            {
                SelectedCamera = Cameras.FirstOrDefault(M => M.Value.Equals(mCameraDevice.getDeviceName()));
            }

            // Reached only with at least one usable camera in the list.
            CameraIsNull = false;

        }

        /// <summary>
        /// 搜索扬声器
        /// </summary>
        protected void SearchVoices()
        {
            ComLogHelper.Info(GetType(), "开始搜索扬声器设备");
            // Emptied in place first; every exit ends with either the rebuilt list or the
            // SetVoicesNull placeholder.
            Voices.Clear();
            Dictionary<uint, string> curVoices = new Dictionary<uint, string>();


            try
            {
                mSpeakerDevice = TXTRTCHelper.Instance.getCurrentSpeakerDevice();
                mSpeakerDeviceList = TXTRTCHelper.Instance.getSpeakerDevicesList();
                // An empty speaker collection is handled like a failure, before any list is built.
                if (mSpeakerDeviceList.getCount() <= 0)
                {
                    SetVoicesNull();
                    return;
                }

            }
            catch (Exception ex)
            {
                ComLogHelper.Error(GetType(), "检测扬声器设备异常！", ex);
                SetVoicesNull();
                return;
            }
            // Keys are engine indexes. The entry whose name equals the engine's current speaker is
            // selected, and with two devices of the same name the later one wins.
            for (uint i = 0; i < mSpeakerDeviceList.getCount(); i++)
            {
                curVoices.Add(i, mSpeakerDeviceList.getDeviceName(i));
                if (mSpeakerDevice.getDeviceName().Equals(mSpeakerDeviceList.getDeviceName(i)))
                {
                    SelectedVoice = curVoices.SingleOrDefault(M => M.Key.Equals(i));
                }
            }
            // Falls back to the first speaker when the selection has no name or is not an entry
            // of the new list.
            if ((string.IsNullOrEmpty(SelectedVoice.Value) || !curVoices.Contains(SelectedVoice)) && mSpeakerDeviceList.getCount() > 0)
            {
                SelectedVoice = curVoices.First();
            }
            if (mSpeakerDeviceList.getCount() <= 0)
            {
                SetVoicesNull();
            }
            Voices = curVoices;
            VoicesIsNull = false;
        }

        /// <summary>
        /// 搜索麦克风
        /// </summary>
        protected void SearchAudios()
        {
            ComLogHelper.Info(GetType(), "开始搜索麦克风设备");
            // Without an engine instance the method returns before clearing, so the previous list
            // and flag stay as they were.
            if (TXTRTCHelper.Instance == null)
            {
                return;
            }
            try
            {
                Audios.Clear();

                Dictionary<uint, string> curAudios = new Dictionary<uint, string>();


                // Unlike the speaker search, the selection here follows the previous
                // SelectedAudio, not the engine's current microphone.
                mMicDevice = TXTRTCHelper.Instance.getCurrentMicDevice();
                mMicDeviceList = TXTRTCHelper.Instance.getMicDevicesList();
                if (mMicDeviceList == null || mMicDeviceList.getCount() <= 0)
                {
                    SetAudioNull();
                    return;
                }
                // An existing selection is re-pointed at the new entry with the same name, unless
                // it contains the placeholder text 无. With previous selection "Mic B" and devices
                // A, B, the entry with key 1 is selected.
                for (uint i = 0; i < mMicDeviceList.getCount(); i++)
                {
                    curAudios.Add(i, mMicDeviceList.getDeviceName(i));
                    if (!string.IsNullOrEmpty(selectedAudio.Value) &&
                        selectedAudio.Value.Equals(mMicDeviceList.getDeviceName(i))
                        && !selectedAudio.Value.Contains("无"))
                    {
                        SelectedAudio = curAudios.SingleOrDefault(M => M.Key.Equals(i));
                    }
                }
                // With no prior selection, or one not in the new list, the first device is chosen.
                if ((string.IsNullOrEmpty(selectedAudio.Value) || !curAudios.Contains(selectedAudio)) && mMicDeviceList.getCount() > 0)
                {
                    SelectedAudio = curAudios.First();
                }

                // A placeholder left by SetAudioNull is also replaced by the first real device.
                if (SelectedAudio.Value.Contains("无麦克风"))
                {
                    SelectedAudio = curAudios.First();
                }


                if (mMicDeviceList.getCount() <= 0)
                {
                    SetAudioNull();
                }
                Audios = curAudios;
                AudiosIsNull = false;

            }
            catch (Exception ex)
            {
                // Any engine error, including one from a device name lookup, ends in the
                // placeholder list and is logged at Info level.
                ComLogHelper.Info(GetType(), $"【SearchMicrophones】获取设备列表报错。{ex}");
                SetAudioNull();
            }
        }

        /// <summary>
        /// 添加自定义VideoView
        /// </summary>
        /// <param name="grd"></param>
        /// <param name="userId"></param>
        protected void AddCustomVideoView(Grid grd, string userId, TRTCVideoStreamType streamType = TRTCVideoStreamType.TRTCVideoStreamTypeBig, bool local = false)
        {
            // Runs through the dispatcher because it adds a control to grd, and Invoke blocks the
            // caller until that is done. With no Application or Dispatcher, nothing happens.
            Application.Current?.Dispatcher?.Invoke(() =>
            {
                try
                {
                    // A view already tracked for the same user and stream type is kept as is.
                    string key = $"{userId}_{streamType}";
                    if (mVideoViews.ContainsKey(key))
                    {
                        return;
                    }
                    if (streamType == TRTCVideoStreamType.TRTCVideoStreamTypeSub)
                    {
                        // The engine is asked for the user's sub or main stream without a window
                        // handle. Rendering is left to the TXLiteAVVideoView registered with the
                        // engine below.
                        TXTRTCHelper.Instance.startRemoteSubStreamView(userId, IntPtr.Zero);
                    }
                    else
                    {
                        TXTRTCHelper.Instance.startRemoteView(userId, IntPtr.Zero);
                    }

                    TXLiteAVVideoView customVideoView = new TXLiteAVVideoView();
                    customVideoView.RegEngine(userId, streamType, TXTRTCHelper.Instance, local);




                    customVideoView.SetRenderMode(TRTCVideoFillMode.TRTCVideoFillMode_Fill);
                    customVideoView.VerticalAlignment = VerticalAlignment.Stretch;
                    customVideoView.HorizontalAlignment = HorizontalAlignment.Stretch;
                    grd.Children.Add(customVideoView);
                    mVideoViews.Add(key, customVideoView);
                }
                catch (Exception ex)
                {
                    ComLogHelper.Error(GetType(), "添加视频视图异常！", ex);
                }
            });

        }

        /// <summary>
        /// 移除视频视图
        /// </summary>
        /// <param name="grd"></param>
        /// <param name="userId"></param>
        /// <param name="streamType"></param>
        protected void RemoveCustomVideoView(Grid grd, string userId, TRTCVideoStreamType streamType = TRTCVideoStreamType.TRTCVideoStreamTypeBig)
        {
            // Not sent through the dispatcher, so it must be called on the UI thread because it
            // changes grd.Children. Keys that were never added do nothing.
            TXLiteAVVideoView customVideoView = null;
            string key = $"{userId}_{streamType}";
            if (mVideoViews.TryGetValue(key, out customVideoView))
            {
                // The engine stream is stopped only for a named user; the view is still
                // unregistered and removed.
                if (!string.IsNullOrEmpty(userId))
                {
                    if (streamType == TRTCVideoStreamType.TRTCVideoStreamTypeSub)
                    {
                        TXTRTCHelper.Instance.stopRemoteSubStreamView(userId);
                    }
                    else
                    {
                        TXTRTCHelper.Instance.stopRemoteView(userId);
                    }
                }

                // The view is detached from the engine before it leaves the dictionary and the
                // grid.
                customVideoView.RemoveEngine(TXTRTCHelper.Instance);
                mVideoViews.Remove(key);
                grd.Children.Remove(customVideoView);
            }
        }

        /// <summary>
        /// 扬声器设备置空
        /// </summary>
        public void SetVoicesNull()
        {
            // Builds a fresh one-entry list with key 0 instead of clearing the bound one, sets
            // VoicesIsNull and selects the placeholder.
            Dictionary<uint, string> curVoices = new Dictionary<uint, string>();
            curVoices.Add(0, "无扬声器");
            Voices = curVoices;
            VoicesIsNull = true;
            SelectedVoice = curVoices.First();

        }

        /// <summary>
        /// 摄像头设备置空
        /// </summary>
        public void SetCameraNull()
        {
            // Stops the local camera preview before showing the placeholder and needs
            // TXTRTCHelper.Instance to be set. SearchCamera treats a selection containing 无 as
            // this placeholder.
            TXTRTCHelper.Instance.stopLocalPreview();
            Dictionary<uint, string> curcameras = new Dictionary<uint, string>();

            CameraIsNull = true;
            curcameras.Add(0, "无摄像头");
            Cameras = curcameras;
            SelectedCamera = Cameras.First();
        }

        /// <summary>
        /// 麦克风设备置空
        /// </summary>
        public void SetAudioNull()
        {
            // Same pattern for microphones; SearchAudios replaces a selection holding this
            // placeholder text on its next run.
            Dictionary<uint, string> curAudios = new Dictionary<uint, string>();
            AudiosIsNull = true;
            curAudios.Add(0, "无麦克风");

            Audios = curAudios;
            SelectedAudio = curAudios.FirstOrDefault();
        }

        /// <summary>
        /// 踢掉伪摄像头（V校、芒果云）
        /// </summary>
        /// <param name="camera"></param>
        /// <returns></returns>
        public bool CheckInvalidCamera(string camera)
        {
            // With a debugger attached nothing is filtered, so screen-capture drivers appear as
            // cameras while debugging.
            if (Debugger.IsAttached)
            {
                return false;
            }
            // ToLower makes the match case-insensitive, and a name containing either
            // screen-capture driver string is rejected. A null name throws NullReferenceException
            // here.
            if (camera.ToLower().ToString().Contains("screen-capture-recorder"))
            {
                return true;
            }
            if (camera.ToLower().ToString().Contains("uscreencapture"))
            {
                return true;
            }
            return false;
        }

        public void SetAECStatus(bool isOpen)
        {
            // Sends a JSON command through the engine's experimental API, with enable 1 to turn
            // echo cancellation on and 0 to turn it off.
            string paramLocal = "{\"api\":\"enableAudioAEC\",\"params\":{\"enable\":1}}";
            if (isOpen)
            {
                TXTRTCHelper.Instance.callExperimentalAPI(paramLocal);
            }
            else
            {
                paramLocal = "{\"api\":\"enableAudioAEC\",\"params\":{\"enable\":0}}";
                TXTRTCHelper.Instance.callExperimentalAPI(paramLocal);
            }

        }
    }
}
