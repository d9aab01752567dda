/*
 * Gathers the teacher's chosen course, version, chapter and classes into one object for the
 * embedded page. The chosen objects themselves are JsonIgnore, so the page sees only the ids and
 * names derived from them. A selection that is still null gives null ids and names.
 */
using System.Collections.Generic;
using RalneNix.Enums;

namespace RalneNix.Models
{
    /// <summary>
    /// 选择课程传给h5的参数
    /// </summary>
    public class SelectCourseClassInfo
    {
        /// <summary>
        /// 课程编号
        /// </summary>
        [Newtonsoft.Json.JsonProperty("courseId")]
        public string CourseId => SelectCourse?.Id;

        /// <summary>
        /// 课程名称
        /// </summary>
        [Newtonsoft.Json.JsonProperty("courseName")]
        public string CourseName => SelectCourse?.Name;

        /// <summary>
        /// 章节全称
        /// </summary>
        [Newtonsoft.Json.JsonProperty("chapterFullName")]
        public string ChapterFullName => SelectChapter?.GetFullName();

        /// <summary>
        /// 章节编号
        /// </summary>
        [Newtonsoft.Json.JsonProperty("chapterId")]
        public string ChapterId { get; set; }

        /// <summary>
        /// 班级信息
        /// </summary>
        [Newtonsoft.Json.JsonProperty("classInfos")]
        public List<ClassInfo>  ClassInfos { get; set; }


        /// <summary>
        /// 菜单栏下滑，传给课堂提问的对应课程信息;
        /// </summary>
        [Newtonsoft.Json.JsonProperty("courseChapterStr")]
        public string CourseChapterStr { get; set; }


        [Newtonsoft.Json.JsonProperty("isOpenCourse")]
        public bool IsOpenCourse { get; set; }
        /// <summary>
        /// courseVersion is the Id of SelectVersion, a CourseInfo, or null when no version is
        /// chosen.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("courseVersion")]
        public string CourseVersionId => SelectVersion?.Id;


        [Newtonsoft.Json.JsonIgnore]
        public CourseInfo SelectCourse { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public CourseInfo  SelectVersion { get; set; }
        /// <summary>
        /// ChapterFullName is built from SelectChapter by GetFullName, for example "Unit
        /// 1-&gt;Lesson 2"; ChapterId is set separately and is not derived from it.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public Chapter  SelectChapter { get; set; }
    }
}
