/*
 * Models a page's request to open a window, read from JSON of the form {type, url, data}. Type
 * chooses the way to open it. Data stays untyped and can be converted to OpenWindowData, whose Key
 * names the window and whose ids select its content.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace CommonLibrary.CefSharp.Model
{
    /// <summary>
    /// 页面请求打开窗口：{type, url, data}
    /// </summary>
    public class OpenWindowParam
    {
        /// <summary>
        /// EnumMember values take effect only when the serializer uses a string enum converter;
        /// otherwise the enum is read and written as its number.
        /// </summary>
        [JsonProperty("type")]
        public OpenWindowType Type { get; set; }

        [JsonProperty("url")]
        public string Url { get; set; }

        [JsonProperty("data")]
        public object Data { get; set; }
    }

    /// <summary>
    /// Values are: System, External and WebUrl 0; Native and AppH5 1; Video 2; Image 3; File 4;
    /// OpenEvaluate 5; ArrangeExam 6; OpenCourseCheckTest 7. Names that share a value cannot be
    /// told apart after parsing, and ToString returns one of them.
    /// </summary>
    public enum OpenWindowType
    {
        /// <summary>系统浏览器打开</summary>
        System,
        /// <summary>程序内窗口</summary>
        Native,
        /// <summary>外部（系统）浏览器打开</summary>
        External = System,
        /// <summary>视频、图片、文件（直播页面）</summary>
        Video = 2,
        Image,
        File,
        /// <summary>评课（直播评课，data.key 为 EvaluateLive）</summary>
        OpenEvaluate,
        /// <summary>布置作业、随堂测验：课程设计转发页面的 "assignment"/"exam"</summary>
        [EnumMember(Value = "assignment")]
        ArrangeExam,
        [EnumMember(Value = "exam")]
        OpenCourseCheckTest,
        /// <summary>直播页面的名称（WebUrl：系统浏览器，AppH5：程序内窗口）</summary>
        WebUrl = System,
        AppH5 = Native
    }

    /// <summary>
    /// 程序内窗口的参数：{key}
    /// </summary>
    public class OpenWindowData
    {
        [JsonProperty("key")]
        public OpenWindowDataKey Key { get; set; }

        [JsonProperty("liveId")]
        public string LiveId { get; set; }

        [JsonProperty("courseId")]
        public string CourseId { get; set; }

        [JsonProperty("chapterId")]
        public string ChapterId { get; set; }
    }

    /// <summary>
    /// 页面请求打开的内嵌窗口
    /// </summary>
    public enum OpenWindowDataKey
    {
        /// <summary>
        /// None is 0, the value Key keeps when the JSON has no key property.
        /// </summary>
        None,
        RoomClass,
        RoomVote,
        RoomQuestion,
        RoomBrainStorm,
        // 直播列表页面（直播教学 / 双师课堂）请求的窗口
        [Title("创建直播")]
        AddLive,
        [Title("创建课堂")]
        AddClass,
        [Title("编辑课堂")]
        EditClass,
        [Title("直播")]
        LiveH5BlankPage,
        [Title("编辑课程")]
        LiveH5EditCourse,
        [Title("直播记录")]
        LiveH5LiveHistory,
        /// <summary>
        /// This member and the ones after it carry no Title, so looking one up through
        /// GetAttribute&lt;TitleAttribute&gt; returns null.
        /// </summary>
        LiveFlvView,
        NewLiveView,
        ClassNewLiveView,
        ClassEnterLive,
        ClassAuditView,
        EvaluateLive,
        /// <summary>课程设计转发页面的进入直播（type 为 native）</summary>
        [EnumMember(Value = "live-enter")]
        LiveEnter,
    }
}
