/*
 * Parameter holders that IMixTranCodeBuilder callers fill for a mixed stream: the output stream
 * id, encoding settings, the layout template with the users to include, and per-picture placement
 * for preset layouts. They hold values only; nothing here validates ranges or units.
 */
using System.Collections.Generic;
using ManageLiteAV;

namespace MicroLecturerLive.Models
{
    /// <summary>
    /// 混流输出参数
    /// </summary>
    public class MixOutputParams
    {
        public string StreamId { get; set; }
    }

    /// <summary>
    /// 混流编码参数
    /// </summary>
    public class MixEncodeParams
    {
        public int AudioSampleRate { get; set; }
        public int AudioBitrate { get; set; }
        public int AudioChannels { get; set; }
        public int VideoWidth { get; set; }
        public int VideoHeight { get; set; }
        public int VideoBitrate { get; set; }
        public int VideoFramerate { get; set; }
        public int VideoGop { get; set; }
        public int BackgroundImageId { get; set; }
        public int BackgroundColor { get; set; }
    }

    /// <summary>
    /// 混流布局参数（Template：布局模板）
    /// </summary>
    public class MixLayoutParams
    {
        public int Template { get; set; }
        public List<string> MixVideoUids { get; set; }
        /// <summary>
        /// Nullable, so null leaves the placeholder mode unset; REMOTE_USER_ID_AUTO is the enum's
        /// only value, 0.
        /// </summary>
        public LayoutPlaceHolder? PlaceHolderMode { get; set; }
        public string MainVideoUserId { get; set; }
    }

    /// <summary>
    /// 混流占位：按进房用户自动填
    /// </summary>
    public enum LayoutPlaceHolder { REMOTE_USER_ID_AUTO }

    /// <summary>
    /// 混流中一个画面的位置与内容（StreamType：0主流，1辅流）
    /// </summary>
    public class PresetLayoutConfigModel
    {
        public string UserId { get; set; }
        public int StreamType { get; set; }
        public int ImageWidth { get; set; }
        public int ImageHeight { get; set; }
        /// <summary>
        /// LocationX, LocationY, ImageWidth and ImageHeight give the picture's rectangle as plain
        /// ints, with no unit fixed here.
        /// </summary>
        public int LocationX { get; set; }
        public int LocationY { get; set; }
        public int ZOrder { get; set; }
        public int RenderMode { get; set; }
        public int MixInputType { get; set; }
        public int PlaceImageId { get; set; }
    }

    /// <summary>
    /// 选中的屏幕分享源
    /// </summary>
    public class ScreenCaptureInfo
    {
        /// <summary>
        /// Holds the SDK capture-source record for the chosen source.
        /// </summary>
        public TRTCScreenCaptureSourceInfo SourseInfo { get; set; }
    }
}
