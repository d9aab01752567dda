/*
 * Reads and updates a course chapter's board-note material on the server. The two check methods
 * both make one GET for the chapter document and inspect what comes back. UpdateChapterLink sends
 * a separate PUT.
 */
using System.Threading.Tasks;
using SolreVia.Common;
using SolreVia.Model;
using SolreVia.Services.IServices;

namespace SolreVia.Services
{
    /// <summary>
    /// 白板与课程目录的接口：课节的课件和板书笔记
    /// </summary>
    public class WhiteBoardService : IWhiteBoardService
    {
        /// <summary>
        /// 课节在服务端有资料即仍在课程中
        /// </summary>
        public async Task<bool> CheckChapterExists(string courseId, string chapterId)
        {
            // This is true whenever the document reply parses to a non-null result. Only chapterId
            // takes part in the lookup.
            return await GetChapterInfo(chapterId) != null;
        }

        /// <summary>
        /// 课节已关联板书笔记（有板书压缩包）
        /// </summary>
        public async Task<bool> CheckChapterLink(string chapterId)
        {
            // A failed request, a missing result and an empty zip/rar path all count as not
            // linked.
            return !string.IsNullOrEmpty((await GetChapterInfo(chapterId))?.zipOrRarPath);
        }

        public async Task<bool> UpdateChapterLink(CourseChapterSourceInfo info)
        {
            // The chapter source info is serialized to JSON and sent with the current access
            // token.
            var result = await WebRequestHelper.PutJsonWebServiceAsync(Constant.RedirectUrl, "client/course/other?access_token=" + ServiceHelper.GetToken(), SerializeHelper.JsonSerialize(info));
            // A missing or unparseable reply returns false, and so does an ok flag that is not
            // true.
            return ServiceHelper.GetjsonModel<UserLogPostResult>(result)?.ok == true;
        }

        public async Task<ChapterInfo> GetChapterInfo(string chapterId)
        {
            var json = await WebRequestHelper.GetWebService($"{Constant.RedirectUrl}/comms/tordenex/zbktHardware/{chapterId}/document?access_token={ServiceHelper.GetToken()}");
            // Returns null when the reply cannot be parsed into the result wrapper.
            return ServiceHelper.GetjsonModel<CourseChapterInfoResultJson>(json)?.result;
        }
    }
}
