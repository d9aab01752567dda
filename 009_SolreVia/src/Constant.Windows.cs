namespace SolreVia
{
    public static partial class Constant
    {
        /// <summary>
        /// 已打开的窗口（打开时记下，关闭时清空）
        /// </summary>
        public static ApplyLecturerView applyLecturerView;
    }
}
