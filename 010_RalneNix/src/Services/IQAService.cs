using System.Collections.Generic;
using System.Threading.Tasks;
using Common.Model.JsonBase;
using RalneNix.Models;
using RalneNix.ViewModels;

namespace RalneNix.Services
{
    /// <summary>
    /// 课堂问答接口
    /// </summary>
    public interface IQAService
    {
        Task<bool> Submit(QaQuestionItem item);

        Task<bool> GetQaTask(QaAnswerModel model);

        Task<QaTaskStatusInfo> GetQaTaskByTaskId(string classQATaskId);

        Task<string> GetQaTask();

        Task<string> GetHasEndQaTask();

        Task<QaTaskStatusInfo> PublishQaTask(QaTaskInfo qaTaskInfo);

        Task<bool> SynStart(QaTaskCourseInfo qaTaskCourseInfo);

        Task<bool> EndQaTaskByTaskId(string classQATaskId, bool isAutoEnd);

        Task<PageInfo<QaUserInfo>> GetQaUserList(string classQATaskId, bool isCommit, int pageNumber);

        Task<List<CourseInfo>> GetCourseList();

        Task<List<CourseChapterInfo>> GetCourseChapterList(string courseId);

        Task<List<ClassInfo>> GetClassList(string courseId);

        Task<int> GetClassStudentCount(string[] classIds);
    }
}
