/*
 * Publishes the attendance feature to the host through MEF as IClassRoomAttendanceService; Open
 * hands off to AttendanceHelper.Open, which reuses the open window or starts course and class
 * selection.
 */
using System.ComponentModel.Composition;
using System.Windows;
using ClassRoomAttendance.Common;
using Common.Model.PluginsModel.ClassRoomAttendance;

namespace ClassRoomAttendance.Service
{
    /// <summary>
    /// 班级考勤服务
    /// </summary>
    [Export(typeof(IClassRoomAttendanceService))]
    public class ClassRoomAttendanceService :  IClassRoomAttendanceService
    {
        public void Open(Window parentWindow)
        {
            AttendanceHelper.Open(parentWindow);
        }
    }
}
