namespace RalneNix.Enums
{
    /// <summary>
    /// 问题类型（接口中的0/1/2，与QaType的值相同）
    /// </summary>
    public enum QuestionType
    {
        SingleSelect = 0,
        MultiSelect = 1,
        Judge = 2,

        /// <summary>
        /// 选择题（创建问答界面，发布时按多选）
        /// </summary>
        Select = SingleSelect
    }
}
