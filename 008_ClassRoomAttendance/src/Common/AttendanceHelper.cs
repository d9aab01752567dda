/*
 * Opens the single classroom attendance window after the user picks courses and classes, and
 * refuses selections above 5000 students. Open reuses an existing window. Otherwise it shows the
 * RalneNix selection view with CheckStudentCount as validator and OpenAction as completion
 * handler. OpenAction shows the selection view again whenever the limit is exceeded. Modify reuses
 * the same selection view so the attendance window can change its current selection.
 */
using System;
using System.Linq;
using System.Windows;
using ClassRoomAttendance.Views;
using DialogView;
using RalneNix;
using RalneNix.Models;

namespace ClassRoomAttendance.Common
{
    static class AttendanceHelper
    {
        /// <summary>
        /// Holds at most one attendance window; the Closed handler attached at creation sets it
        /// back to null.
        /// </summary>
        private static Window attendanceView;

        /// <summary>
        /// 打开
        /// </summary>
        public static void Open(Window parentWindow)
        {
            // With a window already present the null selection is harmless, because
            // OpenAttendanceView only uses it when creating a window.
            if (attendanceView != null)
            {
                OpenAttendanceView(null);
                return;
            }

            RalneNixHelper.OpenSelectCourseAndClassView(parentWindow, null, false, CheckStudentCount, OpenAction);
        }

        public static void Modify(Window parentWindow, SelectCourseClassInfo selectInfo, Action<SelectCourseClassInfo, Window> modifyCompleted)
        {
            RalneNixHelper.OpenSelectCourseAndClassView(parentWindow, selectInfo, true, CheckStudentCount, modifyCompleted);
        }

        private static void OpenAttendanceView(SelectCourseClassInfo selectInfo)
        {
            if (attendanceView == null)
            {
                attendanceView = new ClassRoomAttendanceView(selectInfo);
                attendanceView.Closed += (sender, args) => attendanceView = null;
            }

            if (attendanceView.WindowState == WindowState.Minimized)
            {
                attendanceView.WindowState = WindowState.Normal;
            }

            attendanceView.Show();
            attendanceView.Activate();
        }

        /// <summary>
        /// 打开方式
        /// </summary>
        private static void OpenAction(SelectCourseClassInfo selectInfo, Window parenWindow)
        {
            // The check is repeated here without an owner window; on failure the selection view is
            // shown again with the same handlers, so the user loops until a valid choice or
            // cancel.
            if (CheckStudentCount(selectInfo, null))
            {
                OpenAttendanceView(selectInfo);
                return;
            }

            RalneNixHelper.OpenSelectCourseAndClassView(parenWindow, selectInfo, true, CheckStudentCount, OpenAction);
        }

        private static bool CheckStudentCount(SelectCourseClassInfo selectInfo, Window parenWindow)
        {
            // Example: classes of 3000 and 2500 students sum to 5500 > 5000, so the dialog shows
            // and false is returned; exactly 5000 is allowed.
            bool flag = selectInfo.GetStudentCount() > 5000;
            if (flag)
            {
                DialogHelper.ShowDialog("您所选学生考勤人数已超过上限5000人，无法继续考勤。", ShowButtonFlag.Right, "重新选择", "确定", parenWindow, "提示");
            }
            return !flag;
        }
    
        /// <summary>
        /// Sums PersonNum over ClassInfos; an empty list gives 0.
        /// </summary>
        public static int GetStudentCount(this SelectCourseClassInfo selectInfo)
        {
            return selectInfo.ClassInfos.Sum(m => m.PersonNum);
        }
      }
}
