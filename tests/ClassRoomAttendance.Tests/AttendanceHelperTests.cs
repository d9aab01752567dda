using System.Collections.Generic;
using System.Reflection;
using ClassRoomAttendance.Common;
using RalneNix.Models;
using Xunit;

namespace ClassRoomAttendance.Tests
{
    public class AttendanceHelperTests
    {
        static bool CheckStudentCount(params int[] personNums)
        {
            var classes = new List<ClassInfo>();
            foreach (var num in personNums) classes.Add(new ClassInfo { Id = "c" + classes.Count, PersonNum = num });
            var check = typeof(AttendanceHelper).GetMethod("CheckStudentCount", BindingFlags.NonPublic | BindingFlags.Static);
            return (bool)check.Invoke(null, new object[] { new SelectCourseClassInfo { ClassInfos = classes }, null });
        }

        [Fact]
        public void Attendance_opens_for_up_to_5000_students_of_the_chosen_classes()
        {
            Assert.True(CheckStudentCount(2000, 3000));
            Assert.Equal(5000, new SelectCourseClassInfo { ClassInfos = new List<ClassInfo> { new ClassInfo { PersonNum = 2000 }, new ClassInfo { PersonNum = 3000 } } }.GetStudentCount());
        }
    }
}
