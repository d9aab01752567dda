/*
 * Test tab kinds, exam and assignment, held by SelectCourseKnowledge.
 */
namespace RalneNix.Enums
{
    public enum CourseTestTab
    {
        exam,
        assignment
    }
}
