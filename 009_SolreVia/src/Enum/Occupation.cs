/*
 * User roles and lookup outcomes share one enum, numbered from zero in declared order.
 */
namespace SolreVia.Enum
{
    /// <summary>
    /// 职业
    /// </summary>
    public enum Occupation
    {
        Teacher,
        Student,
        Parent,
        NoFind,
        OK,
        Old,
        Wrong,
        Extremely,
        Else,
        GeneralUser,
        QuestionPanel
    };
}
