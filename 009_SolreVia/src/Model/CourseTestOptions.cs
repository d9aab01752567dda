/*
 * Plain data shapes for a course-test exchange: options carry an int plugin type and a string
 * payload, and the callback reply holds a code, a message and an array of path and text entries.
 */
namespace SolreVia.Model
{
    public class CourseTestOptions
    {
        public int pluginType { get; set; }
        public string toPluginData { get; set; }
    }

    public class CourseTestCallbackJson
    {
        public int code { get; set; }
        public string msg { get; set; }
        public CourseTestrReturnResult[] result { get; set; }
    }

    public class CourseTestrReturnResult
    {
        public string picPath { get; set; }//图片路径
        public string isfPath { get; set; }//手写板轨迹文件路径
        public string audioPath { get; set; }//音频路径
        public string TxtContent { get; set; }//文本内容
    }
}
