public class CourseOpenParam
{
    /// <summary>
    /// 课程id
    /// </summary>
    public string courseId { get; set; }
    /// <summary>
    /// 章节id(主页面有)
    /// </summary>
    public string chapterId { get; set; }
    /// <summary>
    /// 章节名称
    /// </summary>
    public string chapterName { get; set; }
    /// <summary>
    /// 版本Id（沉浸课件有，主页面没有）
    /// </summary>
    public string versionId { get; set; }

}
