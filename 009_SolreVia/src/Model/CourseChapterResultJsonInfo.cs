/*
 * Describes the server reply for one course chapter: CourseChapterInfoResultJson is the envelope
 * with code, msg and ok, and its result is a ChapterInfo holding the paths and MD5 values of that
 * chapter's files.
 */
using System;

namespace SolreVia.Model
{
    public class CourseChapterInfoResultJson
    {
        /// <summary>
        /// 返回的信息
        /// </summary>
        public int code { get; set; }
        /// <summary>
        /// 返回的提示信息
        /// </summary>
        public String msg { get; set; }
        /// <summary>
        /// 返回的信息
        /// </summary>
        public ChapterInfo result { get; set; }

        /// <summary>
        /// 返回的提示信息
        /// </summary>
        public bool ok { get; set; }
    }

    /// <summary>
    /// Each file has its own path field, and only the courseware PPT and the archive carry an MD5,
    /// so the note files have no checksum here to compare against.
    /// </summary>
    public class ChapterInfo
    {
        public String id { get; set; }

        /// <summary>
        /// 课件Ppt地址
        /// </summary>
        public String courseWarePptPath { get; set; }

        /// <summary>
        /// 备课笔记ppt地址
        /// </summary>
        public String notePptPath { get; set; }

        /// <summary>
        /// 备课笔记pdf地址
        /// </summary>
        public String notePdfPath { get; set; }

        /// <summary>
        /// 压缩文件地址
        /// </summary>
        public String zipOrRarPath { get; set; }

        /// <summary>
        /// 备课笔记地址
        /// </summary>
        public String noteContentPath { get; set; }

        /// <summary>
        /// 课件ppt的MD5
        /// </summary>
        public String courseWarePptMd5 { get; set; }

        /// <summary>
        /// 压缩文件md5
        /// </summary>
        public String zipMd5 { get; set; }

        /// <summary>
        /// 课件文件的名称
        /// </summary>
        public String fileName { get; set; }
    }
}
