/*
 * Server-side categories for cloud disk files; video and audio share the value 2.
 */
namespace SolreVia.Enum
{
    /// <summary>
    /// 云盘文件在服务端的分类（CloudDiskFile.resourceType）：课件：1；音视频：2；笔记：3；其它：4
    /// </summary>
    public enum ResourceType
    {
        courseware = 1,
        video = 2,
        audio = 2,
        courseAndVideo = 3,
        picture = 4
    }
}
