namespace SolreVia.CustomControls
{
    /// <summary>
    /// 用来解决gif闪烁问题：Common.CustomControls.ImageExtendControl（此处原来的文件已移到Common.CustomControls），
    /// 以本命名空间供XAML使用（XAML生成的代码在SolreVia命名空间内，Common会被解析为SolreVia.Common）
    /// </summary>
    public class ImageExtendControl : global::Common.CustomControls.ImageExtendControl
    {
    }
}
