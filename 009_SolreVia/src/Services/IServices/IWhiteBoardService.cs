using System.Threading.Tasks;
using SolreVia.Model;

namespace SolreVia.Services.IServices
{
    public interface IWhiteBoardService
    {
        /// <summary>
        /// 课件是否在课程中
        /// </summary>
        /// <param name="courseId"></param>
        /// <param name="chapterId"></param>
        /// <returns></returns>
        Task<bool> CheckChapterExists(string courseId, string chapterId);

        /// <summary>
        /// 检查课件是否被关联
        /// </summary>
        /// <param name="chapterId"></param>
        /// <returns></returns>
        Task<bool> CheckChapterLink(string chapterId);

        Task<bool> UpdateChapterLink(CourseChapterSourceInfo info);

        Task<ChapterInfo> GetChapterInfo(string chapterId);
    }
}
