// The video view is the engine's renderer: a plain element that only records which user's stream it shows (nothing is drawn here).
using System.Collections.Generic;
using System.Windows;
using ManageLiteAV;

namespace MicroLecturerLive.ViewModel
{
    /// <summary>
    /// 用户视频画面：向引擎登记的用户与流类型
    /// </summary>
    public class TXLiteAVVideoView : FrameworkElement
    {
        private static readonly List<TXLiteAVVideoView> RegViews = new List<TXLiteAVVideoView>();

        public string UserId { get; private set; }
        public TRTCVideoStreamType StreamType { get; private set; }
        public bool IsLocal { get; private set; }
        public TRTCVideoFillMode RenderMode { get; private set; }

        public void RegEngine(string userId, TRTCVideoStreamType type, TRTCCloud engine, bool local = false)
        {
            UserId = userId;
            StreamType = type;
            IsLocal = local;
            lock (RegViews) RegViews.Add(this);
        }

        public void SetRenderMode(TRTCVideoFillMode mode) => RenderMode = mode;

        public void RemoveEngine(TRTCCloud engine)
        {
            lock (RegViews) RegViews.Remove(this);
        }

        public static void RemoveAllRegEngine()
        {
            lock (RegViews) RegViews.Clear();
        }
    }
}
