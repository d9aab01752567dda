/*
 * Document and media categories for files, with other as a catch-all member.
 */
namespace SolreVia.Enum
{
    /// <summary>
    /// 文件类型
    /// </summary>
    public enum FileType
    {
        ppt,
        word,
        excel,
        video,
        img,
        music,
        pdf,
        txt,
        rar,
        other,
        weikexunfei
    }
}
