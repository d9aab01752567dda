using System;

namespace SolreVia.Model
{
    public enum PanelType
    {
        ClassRoomAttendance,
        ClassRoomAssess,
        More,
        CourseDesign,  //授课
        [Obsolete("统一通过多屏控制处理")]
        DoubleScreenEx, //可扩展
        [Obsolete("统一通过多屏控制处理")]
        DoubleScreenCopy, //复制屏
        Live, //互动直播
        DoubleTeacher, //双师课堂
        ClassRoomQuestion, //课堂练习
        ClassAnswer, //扫码答题
        MultiControl, //多屏控制
        ClassRoomAttendanceTordenex, //点名
        MobileControl //手机投屏
    }
}
