namespace SolreVia.Controls
{
    /// <summary>
    /// 白板元素类型：0文字，1图片，2视频（与第二屏 SelectItem/UpdateItemPosition 的 mediaType 一致）
    /// </summary>
    public enum ElementTypeInfo
    {
        Text = 0,
        Annexed = 1,
        Video = 2
    }
}
