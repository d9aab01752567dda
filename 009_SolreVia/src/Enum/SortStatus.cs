namespace SolreVia.Enum
{
    /// <summary>
    /// 排序状态
    /// </summary>
    public enum SortStatus
    {
        Asc,
        Desc
    }
}
