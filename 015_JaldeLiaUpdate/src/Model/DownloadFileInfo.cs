/*
 * Record of a downloaded update package: its version, server file id and local zip path, plus
 * whether that download can be used.
 */
using System;

namespace JaldeLia.Update.Model
{
    public class DownloadFileInfo
    {
        public string Version { get; set; }
        public string FilePath { get; set; }
        public string FileId { get; set; }

        /// <summary>
        /// 是否已下载，如果为false则表示未下载，也就是忽略以上属性
        /// </summary>
        public bool IsDownload { get; set; }
    }
}
