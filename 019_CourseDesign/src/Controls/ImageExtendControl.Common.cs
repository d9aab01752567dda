namespace CourseDesign.Controls
{
    /// <summary>
    /// 用来解决gif闪烁问题：Common.CustomControls.ImageExtendControl，以本命名空间供XAML使用
    /// （XAML生成的代码在CourseDesign命名空间内，Common会被解析为CourseDesign.Common）
    /// </summary>
    public class ImageExtendControl : global::Common.CustomControls.ImageExtendControl
    {
    }
}
