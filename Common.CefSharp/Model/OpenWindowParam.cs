using Newtonsoft.Json;

namespace CommonLibrary.CefSharp.Model
{
    /// <summary>
    /// 页面请求打开窗口：{type, url, data}
    /// </summary>
    public class OpenWindowParam
    {
        [JsonProperty("type")]
        public OpenWindowType Type { get; set; }

        [JsonProperty("url")]
        public string Url { get; set; }

        [JsonProperty("data")]
        public object Data { get; set; }
    }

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
        public string Key { get; set; }
    }
}
