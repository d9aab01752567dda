/*
 * Defines the payload for choosing a course chapter and its unit themes. CourseKnowledgeOptions
 * names the course, volume and chapter and lists Playload unit themes, each holding Children
 * knowledge points. The tree stops at two levels because Children.children is a string, not a
 * list. OpenCourseTestParam pairs a type string with CourseOpenParam data.
 */
using System;
using System.Collections.Generic;

namespace SolreVia.Model
{
    /// <summary>
    /// 选择章节更新
    /// </summary>
    public class CourseKnowledgeOptions
    {
        /// <summary>
        /// 课程
        /// </summary>
        public String course { get; set; }
        /// <summary>
        /// 册数
        /// </summary>
        public String version { get; set; }
        /// <summary>
        /// 章节
        /// </summary>
        public String chapter { get; set; }
        /// <summary>
        /// 是否选中单元主题
        /// </summary>
        public bool isChecked { get; set; }
        /// <summary>
        /// 场景
        /// </summary>
        public string scene {get;set;}
        /// <summary>
        /// 单元主题要显示的具体数据
        /// </summary>
        public List<Playload> playload { get; set; }

    }



    /// <summary>
    /// 单元主题
    /// </summary>
    public class Playload
    {
        /// <summary>
        /// parentId links a unit theme to its parent by id, while the nested children list already
        /// holds its knowledge points, so walking down the tree needs no lookup by id.
        /// </summary>
        public String id { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        public String name { get; set; }
        /// <summary>
        /// 其他名称
        /// </summary>
        public String otherName { get; set; }
        /// <summary>
        /// 父id
        /// </summary>
        public String parentId { get; set; }
        /// <summary>
        /// 子集
        /// </summary>
        public List<Children> children { get; set; }

    }
    /// <summary>
    /// 知识点
    /// </summary>
    public class Children
    {
        /// <summary>
        /// Leaf of the tree: children here is a plain string, so a JSON array in that slot cannot
        /// be read into it, and deeper levels can only arrive as text.
        /// </summary>
        public String id { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        public String name { get; set; }
        /// <summary>
        /// 其他名称
        /// </summary>
        public String otherName { get; set; }
        /// <summary>
        /// 父id
        /// </summary>
        public String parentId { get; set; }
        /// <summary>
        /// 子集
        /// </summary>
        public String children { get; set; }

    }

    /// <summary>
    /// 实例对象
    /// </summary>
    public class OpenCourseTestParam
    {
        public string type { get; set; }
        public CourseOpenParam data { get; set; }
    }
}
