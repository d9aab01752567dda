/*
 * Option counts from two to eight, where each value equals its count. QaQuestionItem adds that
 * many letters, so QaCountFive yields A to E.
 */
using System.ComponentModel;

namespace RalneNix.Enums
{
    /// <summary>
    /// 选项个数
    /// </summary>
    public enum QaCountType
    {
        [Description("2")]
        QaCountTwo = 2,       //2
        [Description("3")]
        QaCountThree = 3,       //3
        [Description("4")]
        QaCountFour = 4,       //4
        [Description("5")]
        QaCountFive = 5,       //5
        [Description("6")]
        QaCountSix = 6,       //6
        [Description("7")]
        QaCountSeven = 7,       //7
        [Description("8")]
        QaCountEight = 8,       //8
    }
}
