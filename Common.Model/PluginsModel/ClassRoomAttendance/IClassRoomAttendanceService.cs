/*
 * Contract for the classroom attendance plug-in: Open shows it over a given parent window.
 */
using System.Windows;

namespace Common.Model.PluginsModel.ClassRoomAttendance
{
    /// <summary>
    /// 课堂考勤插件（MEF导出）
    /// </summary>
    public interface IClassRoomAttendanceService
    {
        void Open(Window parentWindow);
    }
}
