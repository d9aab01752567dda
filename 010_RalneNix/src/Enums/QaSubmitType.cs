/*
 * Outcomes of a student's submission, numbered 0 to 5, covering success, timeout, teacher-ended
 * and empty-choice cases. Each value holds its message text in Description.
 */
using System.ComponentModel;

namespace RalneNix.Enums
{
    /// <summary>
    /// 提交类型
    /// </summary>
    public enum QaSubmitType
    {
        [Description("提交成功")]
        QaSubSuc = 0,
        [Description("答题时间结束，自动提交")]
        QaSubAuto = 1,

        [Description("答题时间结束，不能再作答")]
        QaSubNotTimeOut = 2,

        [Description("老师手动结束答题，已为您自动提交")]
        QaSubAutoTeacher = 3,

        [Description("老师手动结束答题，不能再作答")]
        QaSubNotTeacher = 4,

        [Description("请选择作答选项后再提交")]
        QaSubNotCheck = 5,

    }
}
