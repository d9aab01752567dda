namespace Common.Model.Enum
{
    /// <summary>
    /// 用户身份（UserInfo.IdEntityList 中的值）
    /// </summary>
    public enum IdEntityEnum
    {
        Lecturer = 2
    }
}
