/*
 * Adds group membership, group data and single-user profile calls to IMClient, each delegating to
 * the shared IMBase. The same file adds CommResultInfo's implicit conversion to bool and a holder
 * for group lookups. It also adds an int extension that splits a code into success plus an error
 * message.
 */
using Common.IM.Model;
using Common.IM.TIMEntity.Group;
using Common.IM.TIMEntity.UserProfile;
using Common.IM.TIMEnum;
using System.Linq;
using System.Threading.Tasks;

namespace Common.IM
{
    /// <summary>
    /// 群操作与单个用户资料（直播间、手机控制用）
    /// </summary>
    public partial class IMClient
    {
        public Task<CommResultInfo> GroupJoin(string groupId) => imBase.GroupJoin(groupId);

        public Task<CommResultInfo> GroupQuit(string groupId) => imBase.GroupQuit(groupId);

        public Task<CommResultInfo> GroupModifyGroupCustomString(string groupId, string key, string value) =>
            imBase.GroupModifyGroupCustomString(groupId, key, value);

        /// <summary>群资料；Code 非 0 表示没有此群</summary>
        public async Task<(CommResultInfo, GroupInfoResult)> GetGroupInfo(string groupId)
        {
            var info = await imBase.GetGroupInfo(groupId);
            // The outer result is always SUCC. A missing group shows only as Code ErrNoGroup with
            // a null DetailInfo.
            return (new CommResultInfo { ErrCode = TIMErrCode.SUCC }, new GroupInfoResult { Code = info == null ? ImSDK.TIMSdk.ErrNoGroup : 0, DetailInfo = info });
        }

        public async Task<(bool ret, UserProfile json)> GetUserProfile(string id)
        {
            // Reuses the array overload. ret is false when no list or an empty list comes back,
            // and the profile is then null.
            var (ret, profiles) = await GetUserProfile(new[] { id });
            return (ret && profiles.Length > 0, profiles?.FirstOrDefault());
        }
    }
}

namespace Common.IM.Model
{
    public partial class CommResultInfo
    {
        /// <summary>成功（ErrCode 为 SUCC）</summary>
        public static implicit operator bool(CommResultInfo result) => result?.ErrCode == TIMErrCode.SUCC;
    }

    /// <summary>群资料查询结果</summary>
    public class GroupInfoResult
    {
        /// <summary>
        /// 0 when the group exists, otherwise ErrNoGroup.
        /// </summary>
        public int Code { get; set; }
        public GroupDetailInfo DetailInfo { get; set; }
    }
}

namespace Common.IM.Extensions
{
    public static class CodeExtensions
    {
        /// <summary>0 为成功，否则 message 为错误说明</summary>
        public static bool IsCodeSuccess(this int code, out string message)
        {
            // For example, 0 gives true and a null message; 7 gives false and "IM error 7".
            message = code == 0 ? null : "IM error " + code;
            return code == 0;
        }
    }
}
