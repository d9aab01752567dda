/*
 * Business-facing IM client over one shared IMBase that is passed in and never disposed here. Its
 * events are pass-throughs that add and remove handlers directly on IMBase, so subscribing here
 * equals subscribing there. Results are reduced to bool, or to tuples that pair a success flag or
 * CommResultInfo with the returned data.
 */
using Common.IM.IMApi;
using Common.IM.TIMEntity.Group;
using Common.IM.TIMEntity.Message;
using Common.IM.TIMEntity.Message.Elem;
using Common.IM.TIMEntity.UserProfile;
using Common.IM.TIMEnum;
using System;
using System.Threading.Tasks;

namespace Common.IM
{
    /// <summary>
    /// 业务使用的 IM 客户端：共用一个 IMBase 连接，结果以 bool/元组返回
    /// </summary>
    public partial class IMClient
    {
        readonly IMBase imBase;

        /// <summary>
        /// The caller keeps ownership of imBase; several clients may share it.
        /// </summary>
        public IMClient(IMBase imBase)
        {
            this.imBase = imBase;
        }

        /// <summary>
        /// Handlers live on IMBase, so a handler added here can also be removed directly on IMBase
        /// with the same delegate.
        /// </summary>
        public event Action<Message> ReceiveMessage { add => imBase.ReceiveMessage += value; remove => imBase.ReceiveMessage -= value; }
        public event Action<TIMNetworkStatus> NetworkStatusChanged { add => imBase.NetworkStatusChanged += value; remove => imBase.NetworkStatusChanged -= value; }
        public event Action<GroupTipsElem> GroupTipsEvent { add => imBase.GroupTipsEvent += value; remove => imBase.GroupTipsEvent -= value; }
        public event Action OtherPlaceLogin { add => imBase.OtherPlaceLogin += value; remove => imBase.OtherPlaceLogin -= value; }

        public bool IsLogin => imBase.IsLogin;

        public string GetUserId() => imBase.UserId;

        /// <summary>
        /// True only for ErrCode SUCC; the SDK code and description are dropped.
        /// </summary>
        public async Task<bool> Login(string uid, string sign) => (await imBase.Login(uid, sign)).ErrCode == TIMErrCode.SUCC;

        public async Task<bool> Logout() => (await imBase.Logout()).ErrCode == TIMErrCode.SUCC;

        public async Task<bool> SendMessage(Message message) => (await imBase.SendMessage(message)).ErrCode == TIMErrCode.SUCC;

        public async Task<(Model.CommResultInfo ret, GroupMemberInfo[] json)> GroupGetMemberInfoList(string groupId)
        {
            var members = await imBase.GroupGetMemberInfoList(groupId);
            // A null list (no such group) is reported as ErrCode -1 with the group id in ErrDesc;
            // otherwise the result is SUCC with the members.
            return (members != null ? new Model.CommResultInfo { ErrCode = TIMErrCode.SUCC } : new Model.CommResultInfo { ErrCode = (TIMErrCode)(-1), ErrDesc = "no member list of " + groupId }, members);
        }

        public async Task<(bool ret, UserProfile[] json)> GetUserProfile(string[] ids)
        {
            var profiles = await imBase.GetUserProfile(ids);
            // ret only says that a list came back; an empty array still gives true.
            return (profiles != null, profiles);
        }
    }
}
