namespace SolreVia.Model
{
    /// <summary>
    /// 扩展屏模式
    /// </summary>
    public enum ExScreenShowMode
    {
        None,
        //最小
        Min,

        //铺满
        Fill,

        //全隐
        Hide
    }
}
