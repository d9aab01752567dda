/*
 * Multi-screen modes: single, copy, extension and extension with thumbnail.
 */
namespace SolreVia.Enum
{
    /// <summary>
    /// 多屏类型
    /// </summary>
    public enum MultiControlType
    {
        Single,
        Copy,
        Extension,
        ExtensionThumb
    }
}
