namespace DoubleScreenHookCore.Model
{
    /// <summary>
    /// 启动参数
    /// </summary>
    public class ConfigInfo
    {
        /// <summary>
        /// 启动本程序的白板进程ID（argv[0]）
        /// </summary>
        public int ParentProcessId { get; set; }
    }
}
