namespace Common.Model.Login
{
    /// <summary>
    /// 有 IM 账号的对象
    /// </summary>
    public interface IGetIMId
    {
        string GetIMId();
    }
}
