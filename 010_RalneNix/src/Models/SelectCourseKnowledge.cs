/*
 * Bundles a chosen chapter with its test tab and the remote address, local path and MD5 of its
 * whiteboard and slide files. None of its properties carries a JSON attribute, so any serializer
 * sees the lower-case names exactly as written.
 */
using RalneNix.Enums;

namespace RalneNix.Models
{
    public class SelectCourseKnowledge
    {
        /// <summary>
        /// 测试类型
        /// </summary>
        public CourseTestTab  courseTestTab { get; set; }
        /// <summary>
        /// 章节编号
        /// </summary>
        public string id { get; set; }
        public string version { get; set; }
        public string chapter { get; set; }
        public string chapterName { get; set; }

        /// <summary>
        /// 课程名称
        /// </summary>
        public string courseName { get; set; }

        /// <summary>
        /// 章节全称
        /// </summary>
        public string chapterStr { get; set; }

        public string pptUrl { get; set; }

        public string witeboardFileUrl { get; set; }

        //主动写一个本地目录
        public string witeboardLocalDir { get; set; }

        public string witeboardLocalFile { get; set; }

        /// <summary>
        /// 白板的md5
        /// </summary>
        public string witeboardFileMd5 { get; set; }

        public string pptLocalFile { get; set; }
        public string pptFileMd5 { get; set; }

        /// <summary>
        /// PptFileName alone is PascalCase, so it serializes under that capitalized name.
        /// </summary>
        public string PptFileName { get; set; }

    }
}
