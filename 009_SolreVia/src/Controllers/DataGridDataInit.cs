/*
 * One shared instance holds the network camera list. The property has no setter, so callers change
 * the list's contents, never the list itself.
 */
using System.Collections.Generic;

namespace SolreVia.Controllers
{
    /// <summary>
    /// 设置窗口表格的数据（网络摄像头列表，SysSet 读写 NetCameras.xml）
    /// </summary>
    public class DataGridDataInit
    {
        public static DataGridDataInit Instance { get; } = new DataGridDataInit();

        public List<NetCameras> NetCamerasList { get; } = new List<NetCameras>();
    }
}
