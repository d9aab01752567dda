namespace SolreVia.Enum
{
    /// <summary>
    /// 发给微课宝的按钮命令
    /// </summary>
    public enum MicroLecturerButtonType
    {
        BPMinitButton
    }
}
