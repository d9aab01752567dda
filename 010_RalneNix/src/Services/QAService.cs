/*
 * Wraps the classroom-question web API behind IQAService, turning each call into a request on the
 * injected AbstractServiceBase and unwrapping its JSON envelope. Teachers go through course,
 * chapter and class lists, publish a task, start it with SynStart, page through joiners and end
 * the task. Students look for a running task, load its questions and submit answers. Success is
 * judged by casting the envelope's Status to int and comparing it with 200, and most readers
 * return the envelope's Result unchanged. The service keeps no state of its own beyond the client.
 */
using Common.CommonLibrary;
using Common.CommonLibrary.Extensions;
using Common.Model.JsonBase;
using Common.ServiceWeb;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using RalneNix.Models;
using RalneNix.ViewModels;

namespace RalneNix.Services
{
    class QAService : IQAService
    {
        private readonly AbstractServiceBase _serviceClient;

        public QAService(AbstractServiceBase serviceClient)
        {
            _serviceClient = serviceClient;
        }

        /// <summary>
        /// 提交答案
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public async Task<bool> Submit(QaQuestionItem item)
        {
            // A null item returns false before any request is made, so ErrMsg and IsSubmitSuc stay
            // untouched.
            if (item == null)
                return false;

            //根据答案情况传值
            string url = "classqa/submit-answer";

            // The anonymous object fixes the JSON member names: TaskId comes from the item, and
            // answers is ListCheck as gathered by CopyResult.
            var sendObj = new
            {
                item.TaskId,
                Option = 4,//设置默认选项的个数
                answers =  item.ListCheck

            };

            //提交json数据
            string sendJson = sendObj.JsonSerializeObject();
            var response = await _serviceClient.PostJson<JsonResponseBase>(url, sendJson);
            // On failure the server message is copied onto the item so the caller can show it; on
            // success ErrMsg keeps whatever value it had before.
            if ((int)response.Status != 200)
            {
                item.IsSubmitSuc = false;
                item.ErrMsg = response.Message;
            }
            else
            {
                item.IsSubmitSuc = true;
            }

            return ((int)response.Status == 200);
        }

        /// <summary>
        /// 获取课堂提问
        /// </summary>
        /// <returns></returns>
        public async Task<bool> GetQaTask(QaAnswerModel model)
        {
            const string url = "classqa/joiners/in-answer-classqa-tasks";
            var response = await _serviceClient.Get<JsonResponseResultBase<List<QaQuestionItem>>>(url);
            // Items are inserted whenever Result is present, even if Status is not 200; the
            // returned flag reflects Status alone.
            if (response != null && response.Result != null && model!=null)
            {
                foreach (var item in response.Result)
                {
                    model.InsertItem(item);
                }
            }
            return (int)response.Status == 200;
        }


        /// <summary>
        /// 获取特定的任务
        /// </summary>
        /// <param name="classQATaskId"></param>
        /// <returns></returns>
        public async Task<QaTaskStatusInfo> GetQaTaskByTaskId(string classQATaskId)
        {
            string url = "classqa/in-answer-classqa/" + classQATaskId;
            var response = await _serviceClient.Get<JsonResponseResultBase<QaTaskStatusInfo>>(url);
            return response?.Result;
        }

        /// <summary>
        /// 判断是否在课堂提问中
        /// </summary>
        /// <returns></returns>
        public async Task<string> GetQaTask()
        {
            const string url = "classqa/in-answer-classqa-id";
            var response = await _serviceClient.Get<JsonResponseResultBase<string>>(url);
            // When a running id exists, its task is fetched to check the clock: id "abc" with
            // SurplusTime 0 yields an empty string. If that lookup returns null, the lifted
            // comparison null <= 0 is false, so the id is still returned.
            if (!string.IsNullOrEmpty(response?.Result))
            {   //表明存在,判断时间上是否还在进行中,如果已经过了时间，返回空值
                var item = await GetQaTaskByTaskId(response?.Result);
                if (item?.SurplusTime <= 0)
                {
                    return "";
                }
            }
            return response?.Result;

        }

        /// <summary>
        /// 判断是否存在已经结束的课堂提问
        /// </summary>
        /// <returns></returns>
        public async Task<string> GetHasEndQaTask()
        {
            const string url = "classqa/in-end-classqa-id";
            var response = await _serviceClient.Get<JsonResponseResultBase<string>>(url);
            return response?.Result;
        }

        /// <summary>
        /// 发布课堂提问
        /// </summary>
        /// <returns></returns>
        public async Task<QaTaskStatusInfo> PublishQaTask(QaTaskInfo qaTaskInfo)
        {
            if (qaTaskInfo == null)
                return null;

            // Only the listed fields are serialized, so LiveInfoId is never sent; QuestionType and
            // Source are cast to int so they go out as numbers. Member names come from this
            // anonymous object, not from the JsonProperty attributes on QaTaskInfo.
            const string url = "classqa/release";
            //先把对象转成json字符串
            string str = new { qaTaskInfo.CourseId, qaTaskInfo.ChapterId, qaTaskInfo.GroupId, qaTaskInfo.ExpiredTime, QuestionType = (int)qaTaskInfo.QuestionType, Source = (int)qaTaskInfo.Source, qaTaskInfo.ClassIds, qaTaskInfo.AnswerOptions }.JsonSerializeObject();
            var response = await _serviceClient.PostJson<JsonResponseResultBase<QaTaskStatusInfo>>(url, str);
            return response.Result;
        }


        /// <summary>
        /// 同步开始课堂提问
        /// </summary>
        /// <returns></returns>
        public async Task<bool> SynStart(QaTaskCourseInfo qaTaskCourseInfo)
        {
            if (qaTaskCourseInfo == null)
                return false;
            // As in PublishQaTask, only the four named fields are posted, under this anonymous
            // object's member names.
            const string url = "classqa/syn-start";
            //先把对象转成json字符串
            string str = new { qaTaskCourseInfo.ClassQATaskId, qaTaskCourseInfo.CourseId, qaTaskCourseInfo.ChapterId, qaTaskCourseInfo.ClassIds }.JsonSerializeObject();
            var response = await _serviceClient.PostJson<JsonResponseBase>(url, str);
            return ((int)response.Status == 200);
        }


        public async Task<bool> EndQaTaskByTaskId(string classQATaskId,bool isAutoEnd)
        {
            // isAutoEnd is handed to Get as data, while the task id goes in the path.
            var data = new Hashtable
            {
                {"isAutoEnd", isAutoEnd}
            };
            string url = "classqa/end/" + classQATaskId;
            var response = await _serviceClient.Get<JsonResponseBase>(url, data);
            return ((int)response.Status == 200);
        }

        public async Task<PageInfo<QaUserInfo>> GetQaUserList(string classQATaskId, bool isCommit, int pageNumber)
        {
            const string pageSize = "20"; //每次请求20条
            // Example: task "t1", isCommit true and page 2 give classqa/joiners/t1/True/2/20,
            // since a bool interpolates as True or False.
            string url = $"classqa/joiners/{classQATaskId}/{isCommit}/{pageNumber}/{pageSize}";
            var response = await _serviceClient.Get<JsonResponseResultBase<PageInfo<QaUserInfo>>>(url);
            return response.Result;
        }

        /// <summary>
        /// 获取课程列表
        /// </summary>
        /// <returns></returns>
        public async Task<List<CourseInfo>> GetCourseList()
        {
            const string url = "client/course/list";
            var response = await _serviceClient.Get<JsonResponseResultBase<List<CourseInfo>>>(url);
            return response?.Result;
        }
        /// <summary>
        /// 获取章节
        /// </summary>
        /// <returns></returns>
        public async Task<List<CourseChapterInfo>> GetCourseChapterList(string courseId)
        {
            // The course id goes to Get as data here, whereas GetClassList puts it in the path.
            var data = new Hashtable
            {
                {"courseId", courseId}
            };
            const string url = "client/course/chapter";

            var response = await _serviceClient.Get<JsonResponseResultBase<List<CourseChapterInfo>>>(url, data);
            return response?.Result;
        }

        /// <summary>
        /// 获取班级列表
        /// </summary>
        /// <returns></returns>
        public async Task<List<ClassInfo>> GetClassList(string courseId)
        {
            string url = $"person/adminclass/teacher/classes/{courseId}";

            var response = await _serviceClient.Get<JsonResponseResultBase<List<ClassInfo>>>(url);
            return response?.Result;
        }


        public async Task<int> GetClassStudentCount(string[] classIds)
        {
            // The id array itself is the posted body, and Result is read as the student count.
            string str = classIds.JsonSerializeObject();
            const string url = "classqa/syn-start";

            var response = await _serviceClient.PostJson<JsonResponseResultBase<int>>(url, str);
            return response.Result;
        }
    }
}
