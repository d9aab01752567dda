namespace SolreVia.Enum
{
    public enum HotKeyResult
    {
        //自身
        Self,
        //冲突
        Conflict,
        //正常
        Nomal
    }
}
