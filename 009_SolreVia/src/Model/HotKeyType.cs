namespace SolreVia.Model
{
    /// <summary>
    /// 热键类型
    /// </summary>
    public enum HotKeyType
    {
        SwitchInputDevice = 0
    }
}
