namespace JaldeLia.Update.Model
{
    public enum UpdateType
    {
        /// <summary>
        /// 自动更新
        /// </summary>
        Auto,

        /// <summary>
        /// 手动更新
        /// </summary>
        Manual,
    }
}
