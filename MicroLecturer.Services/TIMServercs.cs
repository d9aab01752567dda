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

        public UserProfile CurrentUser { get; private set; }

        public bool TimInit(uint sdkAppId) => IMManager.Init(sdkAppId);

        public async Task<CommResultInfo> TimLoginAsync(string uid, string sign)
        {
            var result = await IMBase.Login(uid, sign);
            if (result.ErrCode == TIMErrCode.SUCC)
            {
                CurrentUser = (await IMBase.GetUserProfile(new[] { uid }))?.FirstOrDefault();
            }
            return result;
        }
    }
}
