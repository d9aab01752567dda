using System.Threading.Tasks;
using Common.CommonLibrary.Extensions;
using CommonLibrary.CefSharp.Model;
using CourseDesign.Common.Json;
using JaldeLia.Update.Common;
using SolreVia.Server;
using Xunit;

namespace MelteLio.Tests
{
    /// <summary>
    /// The whiteboard joined to the programs around it: the updater's close request, course design's forwarded
    /// quiz/homework requests and live entry.
    /// (The phone-control plug-in's MEF import can't run under Mono: the catalog scan loads its WPF-typed fields.)
    /// </summary>
    public class WhiteboardJoinTests
    {
        [Fact]
        public async Task The_updater_closes_the_whiteboard_over_its_pipe()
        {
            var closed = new TaskCompletionSource<bool>();
            new UpdateConnectServer { Closed = () => closed.TrySetResult(true) }.StartTask();

            for (var i = 0; i < 50 && !closed.Task.IsCompleted; i++)
            {
                await new BlackboardConnectClient().Close();
                await Task.WhenAny(closed.Task, Task.Delay(100));
            }

            Assert.True(closed.Task.IsCompleted);
        }

        [Theory]
        [InlineData("exam", OpenWindowType.OpenCourseCheckTest)]
        [InlineData("assignment", OpenWindowType.ArrangeExam)]
        public void Course_design_forwards_the_pages_quiz_and_homework_requests_as_the_whiteboard_reads_them(string type, OpenWindowType expected)
        {
            var page = "{\"type\":\"" + type + "\",\"data\":{\"courseId\":\"c1\",\"chapterId\":\"ch1\",\"chapterName\":\"第一章\"}}";
            // 019's OpenWindow reads the page's request and forwards it (OpenCourseTest); DragWindow.DealCourseDesignSendMessage reads it
            var forwarded = page.JsonFromString<CourseDesign.BoundObject.AbstractBoundObject.OpenWindowParam>().JsonToString();

            var read = forwarded.JsonDeserializeObject<OpenWindowParam>();
            var course = read.Data.JsonDeserializeObjectFromObject<CourseOpenParam>();

            Assert.Equal(expected, read.Type);
            Assert.Equal(("c1", "ch1", "第一章"), (course.courseId, course.chapterId, course.chapterName));
        }

        [Fact]
        public void Course_design_forwards_the_pages_live_entry_to_the_whiteboards_live_branch()
        {
            var page = "{\"type\":\"native\",\"data\":{\"key\":\"live-enter\",\"liveId\":\"l1\",\"courseId\":\"c1\",\"chapterId\":\"ch1\"}}";
            // 019's OpenWindow forwards the live entry; DragWindow.DealCourseDesignSendMessage opens the live for this type and key
            var forwarded = page.JsonFromString<CourseDesign.BoundObject.AbstractBoundObject.OpenWindowParam>().JsonToString();

            var read = forwarded.JsonDeserializeObject<OpenWindowParam>();
            var data = read.Data.JsonDeserializeObjectFromObject<OpenWindowData>();

            Assert.Equal((OpenWindowType.Native, OpenWindowDataKey.LiveEnter), (read.Type, data.Key));
            Assert.Equal(("l1", "c1", "ch1"), (data.LiveId, data.CourseId, data.ChapterId));
        }
    }
}
