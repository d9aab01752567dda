/*
 * Wraps an injected IMBase connection behind ITIMServercs. Initialisation goes to the static
 * IMManager, login goes to the connection, and CurrentUser fetches the logged-in user's profile
 * lazily. The profile is cached and refetched only when the connection's UserId differs from the
 * cached Identifier, so a login done elsewhere on the same IMBase is picked up on the next read.
 */
using Common.IM;
using Common.IM.IMApi;
using Common.IM.Model;
using Common.IM.TIMEntity.UserProfile;
using Common.IM.TIMEnum;
using System.Linq;
using System.Threading.Tasks;

namespace MicroLecturer.IServices
{
    /// <summary>聊呗的 IM 服务：初始化、登录、当前用户</summary>
    public interface ITIMServercs
    {
        IMBase IMBase { get; }
        UserProfile CurrentUser { get; }
        bool TimInit(uint sdkAppId);
        Task<CommResultInfo> TimLoginAsync(string uid, string sign);
    }
}

namespace MicroLecturer.Services
{
    public class TIMServercs : IServices.ITIMServercs
    {
        public TIMServercs(IMBase imBase)
        {
            IMBase = imBase;
        }

        public IMBase IMBase { get; }

        private UserProfile _currentUser;

        /// <summary>
        /// 连接上登录用户的资料：程序多经 IMClient.Login 登录同一连接（不经 TimLoginAsync），所以按连接的登录用户读取
        /// </summary>
        public UserProfile CurrentUser
        {
            get
            {
                // While not logged in, the last cached profile, possibly null, is returned
                // unchanged.
                if (IMBase.IsLogin && _currentUser?.Identifier != IMBase.UserId)
                {
                    // Result blocks the calling thread until the request finishes. A null or empty
                    // result leaves _currentUser null, so the next read fetches again.
                    _currentUser = IMBase.GetUserProfile(new[] { IMBase.UserId }).Result?.FirstOrDefault();
                }
                return _currentUser;
            }
        }

        public bool TimInit(uint sdkAppId) => IMManager.Init(sdkAppId);

        public Task<CommResultInfo> TimLoginAsync(string uid, string sign) => IMBase.Login(uid, sign);
    }
}
