/*
 * Reply bodies: the PC's name on a connection, and the PPT status in the phone's field names.
 */
namespace MobileControl.Model
{
    internal class ConnectBodyInfo : StatusInfo
    {
        public string Name { get; set; }

        /// <summary>
        /// 1：用户名，2：计算机名
        /// </summary>
        public int Type { get; set; }
    }

    internal class PptStatusInfo : StatusInfo
    {
        public int TotalCount { get; set; }

        public int SelectPage { get; set; }

        public bool IsPlay { get; set; }

        public bool IsOpen { get; set; }
    }
}
