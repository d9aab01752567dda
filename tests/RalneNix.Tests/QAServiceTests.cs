/*
 * Runs the question service against the loopback question server from QaTestHost, whose class c1
 * holds students s1 and s2. Each test builds services for named tokens and calls them as those
 * users. The teacher publishes a task, students or a partner teacher act on it, and the teacher
 * reads the counts back or ends it. The last two tests cover a submit after the task has ended and
 * a submit to a server that has stopped.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using RalneNix.Enums;
using RalneNix.Models;
using Xunit;

namespace RalneNix.Tests
{
    public class QAServiceTests
    {
        [Fact]
        public async Task Teacher_publishes_student_answers_teacher_ends_and_reads_the_results()
        {
            // The host owns the server, and disposing it stops the server, so every call has to
            // happen inside the using.
            using (var host = new QaTestHost())
            {
                var teacher = host.Service("teacher");
                var student = host.Service("s1");
                // Before anything is published the teacher has no current task; the check accepts
                // either null or an empty string.
                Assert.True(string.IsNullOrEmpty(await teacher.GetQaTask()));

                var published = await teacher.PublishQaTask(new QaTaskInfo
                {
                    CourseId = "v1", ChapterId = "ch1", ExpiredTime = 3, QuestionType = QuestionType.MultiSelect,
                    Source = QaSourceType.WiteBoard, ClassIds = new List<string> { "c1" }, AnswerOptions = CommonHelper.GetAnserOptionByCount(4)
                });
                // The count comes back as a string: c1 has two students and neither has answered
                // yet, so it is "2".
                Assert.Equal("2", published.NotSubmittedNum);
                // An ExpiredTime of 3 gives at most 180 seconds left, so the server counts it in
                // minutes; the lower bound of 170 allows for the time the calls take.
                Assert.InRange(published.SurplusTime, 170, 180);
                Assert.Equal(published.TaskId, await teacher.GetQaTask());

                // Submit reports its result twice: it returns it and it also sets IsSubmitSuc on
                // this same item.
                var item = new QaQuestionItem(QaType.QaMulti, QaCountType.QaCountFour) { TaskId = published.TaskId, ListCheck = new List<string> { "A", "C" } };
                Assert.True(await student.Submit(item));
                Assert.True(item.IsSubmitSuc);

                var status = await teacher.GetQaTaskByTaskId(published.TaskId);
                // After s1 answers, one student has submitted and one has not.
                Assert.Equal(("1", "1"), (status.SubmittedNum, status.NotSubmittedNum));
                var notSubmitted = await teacher.GetQaUserList(published.TaskId, false, 0);
                // With false, GetQaUserList lists the students who have not submitted, and that
                // list holds only s2.
                Assert.Equal("s2", Assert.Single(notSubmitted.Content).JoinerName);

                Assert.True(await teacher.EndQaTaskByTaskId(published.TaskId, false));
                // Once the task has ended there is no current task, and GetHasEndQaTask returns
                // its id instead.
                Assert.Null(await teacher.GetQaTask());
                Assert.Equal(published.TaskId, await teacher.GetHasEndQaTask());
            }
        }

        [Fact]
        public async Task Sync_start_adds_the_partner_teachers_classes_to_the_task_and_counts_their_students()
        {
            using (var host = new QaTestHost())
            {
                var teacher = host.Service("teacher");
                Assert.Equal(2, await teacher.GetClassStudentCount(new[] { "c1" }));
                var published = await teacher.PublishQaTask(new QaTaskInfo
                {
                    ExpiredTime = 3, QuestionType = QuestionType.Judge, ClassIds = new List<string>(), AnswerOptions = new List<string> { "对", "错" }
                });
                // A task published with no classes has nobody who could answer, so the count is
                // "0".
                Assert.Equal("0", published.NotSubmittedNum);

                var partner = host.Service("partner");
                // The partner joins the teacher's task by its ClassQATaskId and adds class c1,
                // which raises the teacher's count to c1's two students.
                Assert.True(await partner.SynStart(new QaTaskCourseInfo { ClassQATaskId = published.TaskId, CourseId = "v1", ClassIds = new List<string> { "c1" } }));
                Assert.Equal("2", (await teacher.GetQaTaskByTaskId(published.TaskId)).NotSubmittedNum);
                // A task id the server does not know makes SynStart return false.
                Assert.False(await partner.SynStart(new QaTaskCourseInfo { ClassQATaskId = "none", ClassIds = new List<string> { "c1" } }));
            }
        }

        [Fact]
        public async Task A_late_answer_is_refused_with_the_server_message()
        {
            using (var host = new QaTestHost())
            {
                var teacher = host.Service("teacher");
                var published = await teacher.PublishQaTask(new QaTaskInfo
                {
                    ExpiredTime = 1, QuestionType = QuestionType.Judge, ClassIds = new List<string> { "c1" }, AnswerOptions = new List<string> { "对", "错" }
                });
                // The task is ended before anyone answers, so the submit below arrives late.
                await teacher.EndQaTaskByTaskId(published.TaskId, true);

                var item = new QaQuestionItem(QaType.QaRightCheck, QaCountType.QaCountTwo) { TaskId = published.TaskId, ListCheck = new List<string> { "对" } };
                Assert.False(await host.Service("s2").Submit(item));
                Assert.False(item.IsSubmitSuc);
                // The refusal text from the server is copied into ErrMsg on the item.
                Assert.Equal("答题已结束", item.ErrMsg);
            }
        }

        [Fact]
        public async Task Unreachable_server_reports_a_failed_submit()
        {
            var host = new QaTestHost();
            var student = host.Service("s1");
            // The service was built while the server was still running, so it keeps the address,
            // but nothing is listening there any more.
            host.Dispose();

            var item = new QaQuestionItem(QaType.QaSingle, QaCountType.QaCountTwo) { TaskId = "t", ListCheck = new List<string> { "A" } };
            // An unreachable server gives false and a non-empty ErrMsg; the call does not throw.
            Assert.False(await student.Submit(item));
            Assert.False(string.IsNullOrEmpty(item.ErrMsg));
        }
    }
}
