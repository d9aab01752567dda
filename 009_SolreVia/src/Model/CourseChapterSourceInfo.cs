namespace SolreVia.Model
{
    public class CourseChapterSourceInfo
    {
        /// <summary>
        /// A cousrse Chapter unique char nums. 
        /// </summary>
        public string chapterId { get; set; }

        /// <summary>
        /// 课程资源名称
        /// </summary>
        public string fileName { get; set; }

        /// <summary>
        /// 服务器对应文件存储路径
        /// </summary>
        public string filePath { get; set; }

        /// <summary>
        /// 资源大小
        /// </summary>
        public string fileSize { get; set; }

        /// <summary>
        /// 本地服务需要额外配置pdfPath
        /// pdf路径
        /// </summary>
        public string pdfPath { get; set; }

        /// <summary>
        /// 本地服务需要额外配置zipPath
        /// </summary>
        public string zipOrRarPath { get; set; }

        /// <summary>
        /// 本地服务需要额外zipMd5
        /// </summary>
        public string zipMd5 { get; set; }

    }

}
