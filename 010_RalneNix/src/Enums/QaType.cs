/*
 * Question kinds numbered 0 to 2; QaQuestionItem casts them directly into QuestionType.
 */
using System.ComponentModel;

namespace RalneNix.Enums
{
    /* * 有三种类型
       * 单选，
       * 多选，
       * 判断
    */

    public enum QaType
    {
        [Description("单选")]
        QaSingle,

        [Description("多选")]
        QaMulti,

        [Description("判断")]
        QaRightCheck

    }

}
