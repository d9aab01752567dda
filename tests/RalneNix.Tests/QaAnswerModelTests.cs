/*
 * Builds question items from the JSON the server sends and hands them to QaAnswerModel, then
 * checks the model's type, countdown, selection and submission. Tests that depend on time first
 * call QaTestHost.UseContainer, which registers s1's service and a clock shifted from this
 * machine's. The model takes both from AutofacLocator.Current. Whether a question counts as over
 * therefore depends on that clock and not on local time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common.CommonLibrary.Extensions;
using Newtonsoft.Json;
using RalneNix.Enums;
using RalneNix.Models;
using RalneNix.ViewModels;
using Xunit;

namespace RalneNix.Tests
{
    /// <summary>
    /// The student's answer model as the IM handler drives it once a command is parsed: START_ANSWER inserts the question,
    /// END_ANSWER ends the current one (SubmitDeal(true)). InsertItem(string) itself names RalneNixHelper, whose static
    /// fields are WPF types, so Mono can't compile it; the commands are handed in as the items it parses.
    /// </summary>
    public class QaAnswerModelTests
    {
        /// <summary>
        /// Gives milliseconds since the Unix epoch in UTC; for example, one second past the epoch
        /// gives 1000.
        /// </summary>
        static long EpochMs(DateTime time) => (long)(time.ToUniversalTime() - new DateTime(1970, 1, 1)).TotalMilliseconds;

        /// <summary>
        /// The anonymous object uses the server's camelCase field names and goes through
        /// JsonDeserializeObject, so the item passes through the same JSON mapping as a real
        /// message.
        /// </summary>
        static QaQuestionItem Question(string taskId, int questionType, string[] options, DateTime endTime) =>
            JsonConvert.SerializeObject(new { id = taskId, classQATaskId = taskId, creatUserName = "王", questionType, answerOptions = options, endTime = EpochMs(endTime) })
                .JsonDeserializeObject<QaQuestionItem>();

        [Fact]
        public async Task Start_counts_down_on_server_time_and_end_submits_the_chosen_options()
        {
            using (var host = new QaTestHost())
            {
                var serverNow = DateTime.Now.AddHours(2);
                // The server clock is set two hours ahead of this machine, so an end time 95
                // seconds after serverNow leaves 95 seconds on that clock.
                host.UseContainer("s1", TimeSpan.FromHours(2));
                var taskId = (await host.Service("teacher").PublishQaTask(new QaTaskInfo
                {
                    ExpiredTime = 3, QuestionType = QuestionType.MultiSelect, ClassIds = new List<string> { "c1" }, AnswerOptions = CommonHelper.GetAnserOptionByCount(4)
                })).TaskId;
                var model = new QaAnswerModel();

                // questionType 1 with four options maps to multi-choice with four answers, and the
                // question is shown expanded.
                Assert.True(model.InsertItem(Question(taskId, 1, new[] { "A", "B", "C", "D" }, serverNow.AddSeconds(95))));
                Assert.Equal((QaType.QaMulti, QaCountType.QaCountFour, QaShowType.QaExpand), (model.Qatype, model.Qacounttype, model.Qashowtype));
                // The tip is built from creatUserName.
                Assert.Equal("由王老师发起", model.Qatipsuser);
                // The remaining time is shown as mm:ss: 95 seconds gives "01:35", or "01:34" if a
                // second passes before the check.
                Assert.Contains(model.Timetip, new[] { "01:35", "01:34" });

                // The options are chosen out of order, and SubmitDeal(true) takes the path used
                // when the teacher ends the question.
                model.CheckDeal("C", true);
                model.CheckDeal("A", true);
                model.SubmitDeal(true);
                // The submission runs asynchronously, so the test polls every 100 ms for up to 5
                // seconds until the model hides the question.
                for (int i = 0; i < 50 && model.Qashowtype != QaShowType.QaHide; i++) await Task.Delay(100);

                var answered = Assert.Single(model.ListQaBack);
                // GetResult lists the options sorted, each followed by a space: C and then A gives
                // "A C ".
                Assert.Equal((true, QaSubmitType.QaSubAutoTeacher, "A C "), (answered.IsSubmitSuc, answered.Qasubtype, answered.GetResult()));
                Assert.Equal("1", (await host.Service("teacher").GetQaTaskByTaskId(taskId)).SubmittedNum);
            }
        }

        [Fact]
        public void A_question_already_over_on_server_time_is_not_shown_nor_the_same_task_twice()
        {
            using (var host = new QaTestHost())
            {
                // Sets the server clock ten minutes behind this machine.
                host.UseContainer("s1", TimeSpan.FromMinutes(-10));
                var model = new QaAnswerModel();
                // Ends 5 minutes ago on this machine, but the server clock is 10 minutes behind: still running.
                Assert.True(model.InsertItem(Question("t1", 2, new[] { "对", "错" }, DateTime.Now.AddMinutes(-5))));
                // A second question with the same task id is refused, and ListQa keeps a single
                // entry.
                Assert.False(model.InsertItem(Question("t1", 2, new[] { "对", "错" }, DateTime.Now.AddMinutes(-5))));
                Assert.Single(model.ListQa);
                Assert.Equal(QaType.QaRightCheck, model.Qatype);

                // With the clock ten minutes ahead, an end time five minutes ahead locally already
                // lies five minutes in the past on the server, so the question is refused and
                // never listed.
                host.UseContainer("s1", TimeSpan.FromMinutes(10));
                var late = new QaAnswerModel();
                Assert.False(late.InsertItem(Question("t2", 0, new[] { "A", "B" }, DateTime.Now.AddMinutes(5))));
                Assert.Null(late.ListQa.FirstOrDefault());
            }
        }

        [Fact]
        public async Task Ended_by_the_teacher_with_nothing_chosen_submits_nothing()
        {
            using (var host = new QaTestHost())
            {
                host.UseContainer("s1", TimeSpan.Zero);
                var model = new QaAnswerModel();
                model.InsertItem(Question("t1", 0, new[] { "A", "B" }, DateTime.Now.AddMinutes(1)));
                // The question is ended with no option chosen.
                model.SubmitDeal(true);
                for (int i = 0; i < 50 && model.Qashowtype != QaShowType.QaHide; i++) await Task.Delay(100);

                var item = Assert.Single(model.ListQaBack);
                // Nothing is chosen, so the answer is marked QaSubNotTeacher and is not sent
                // successfully.
                Assert.Equal((QaSubmitType.QaSubNotTeacher, false), (item.Qasubtype, item.IsSubmitSuc));
            }
        }

        [Fact]
        public void Single_choice_and_judge_keep_one_option_multi_choice_keeps_them_sorted()
        {
            // No host is needed here, because CheckDeal works only on ListCheck.
            var model = new QaAnswerModel { Qatype = QaType.QaSingle };
            model.CheckDeal("B", true);
            model.CheckDeal("A", true);
            // In single-choice mode a new check replaces the old one: B and then A leaves only A.
            Assert.Equal(new[] { "A" }, model.ListCheck);

            // ListCheck carries over when the type changes, so it still holds A here.
            model.Qatype = QaType.QaMulti;
            model.CheckDeal("C", true);
            model.CheckDeal("B", true);
            model.CheckDeal("A", false);
            // Adding C and B and unchecking A leaves the options sorted as B, C.
            Assert.Equal(new[] { "B", "C" }, model.ListCheck);
        }
    }
}
