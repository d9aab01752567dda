/*
 * Wraps the class attendance plugin imported from ClassRoomAttendance.dll in the program
 * directory; Open passes the parent window on to the plugin.
 */
using System;
using System.IO;
using System.Windows;
using Common.Model.PluginsModel.ClassRoomAttendance;
using SolreVia.Common.Plugin;

namespace SolreVia.Services.PluginService
{
    /// <summary>
    /// 课堂考勤插件：第一次打开时从程序目录的 ClassRoomAttendance.dll 导入
    /// </summary>
    public class ClassRoomAttendanceMefService
    {
        /// <summary>
        /// Service reads this Lazy value, so the plugin instance is produced the first time Service
        /// or Open is used.
        /// </summary>
        private readonly Lazy<IClassRoomAttendanceService> _service =
            MefImporter.Import<IClassRoomAttendanceService>(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ClassRoomAttendance.dll"));

        public IClassRoomAttendanceService Service => _service.Value;

        public void Open(Window parentWindow)
        {
            Service.Open(parentWindow);
        }
    }
}
