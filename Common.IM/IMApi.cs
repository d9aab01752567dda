/*
 * Wraps one native IM SDK instance as a connection. The constructor forwards SDK callbacks to
 * events, translating status codes and wrapping conversation ids. Request methods run the blocking
 * SDK call on a thread pool task. SDK JSON results are deserialized into entity types, and integer
 * result codes become CommResultInfo through Result. IMManager.Init must set SdkAppId before
 * Login, because Login initializes the SDK with that id. Each incoming message is marked
 * IsFromSelf by comparing its sender with the logged-in user. It is then raised whole, and once
 * more for each group tips element it contains.
 */
using Common.IM.Model;
using Common.IM.TIMEntity.Group;
using Common.IM.TIMEntity.Message;
using Common.IM.TIMEntity.Message.Elem;
using Common.IM.TIMEntity.UserProfile;
using Common.IM.TIMEnum;
using ImSDK;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Common.IM.IMApi
{
    /// <summary>
    /// 一个 IM 连接：登录、收发消息、资料、群组（SDK 结果转为 TIMEntity）
    /// </summary>
    public class IMBase : IDisposable
    {
        readonly TIMSdk sdk = new TIMSdk();

        public event Action<Message> ReceiveMessage;
        public event Action<TIMNetworkStatus> NetworkStatusChanged;
        public event Action<TIMConvEvent, ConvInfo> ConvEvent;
        public event Action<GroupTipsElem> GroupTipsEvent;
        public event Action OtherPlaceLogin;

        public IMBase()
        {
            sdk.RecvNewMsg += OnRecvNewMsg;
            // SDK status 0 means connected; any other value is reported as DisConnect.
            sdk.NetworkStatusChanged += status => NetworkStatusChanged?.Invoke(status == 0 ? TIMNetworkStatus.OnConnect : TIMNetworkStatus.DisConnect);
            // The SDK event kind is discarded: every conversation event is reported as Update,
            // with only Id set on the ConvInfo.
            sdk.ConvEvent += (evt, id) => ConvEvent?.Invoke(TIMConvEvent.Update, new ConvInfo { Id = id });
            sdk.KickedOffline += () => OtherPlaceLogin?.Invoke();
        }

        void OnRecvNewMsg(string json)
        {
            var msg = JsonConvert.DeserializeObject<Message>(json);
            // UserId is null when nobody is logged in, so IsFromSelf is then true only for a
            // message with no Sender.
            msg.IsFromSelf = msg.Sender == UserId;
            ReceiveMessage?.Invoke(msg);
            // Tips are raised after the whole message, so ReceiveMessage subscribers see the same
            // GroupTipsElem objects inside Elems as well.
            foreach (var tips in msg.Elems.OfType<GroupTipsElem>())
            {
                GroupTipsEvent?.Invoke(tips);
            }
        }

        public bool IsLogin => sdk.LoginUser != null;

        public string UserId => sdk.LoginUser;

        /// <summary>
        /// ErrCode is the raw SDK code cast to TIMErrCode. ErrDesc is empty on success and
        /// otherwise reads, for example, "IM error 42" for code 42.
        /// </summary>
        static CommResultInfo Result(int code) => new CommResultInfo { ErrCode = (TIMErrCode)code, ErrDesc = code == TIMSdk.Succ ? "" : "IM error " + code };

        public Task<CommResultInfo> Login(string uid, string sign)
        {
            // Init runs on the caller's thread with the process-wide SdkAppId. If it fails, its
            // code is returned and the SDK login is never attempted.
            var code = sdk.Init(IMManager.SdkAppId);
            return Task.Run(() => Result(code == TIMSdk.Succ ? sdk.Login(uid, sign) : code));
        }

        public Task<CommResultInfo> Logout() => Task.Run(() => Result(sdk.Logout()));

        public Task<CommResultInfo> SendMessage(Message message)
        {
            // Any ConvType other than Group is sent as a one-to-one conversation. The whole
            // Message, elements included, is serialized as the payload.
            var convType = message.ConvType == TIMConvType.Group ? TIMSdk.ConvGroup : TIMSdk.ConvC2C;
            return Task.Run(() => Result(sdk.SendMessage(message.ConvId, convType, JsonConvert.SerializeObject(message))));
        }

        public Task<UserProfile[]> GetUserProfile(string[] ids) =>
            Task.Run(() => JsonConvert.DeserializeObject<UserProfile[]>(sdk.GetUserProfileList(ids)));

        /// <summary>群成员；没有此群时为 null</summary>
        public Task<GroupMemberInfo[]> GroupGetMemberInfoList(string groupId) =>
            Task.Run(() => sdk.GetGroupMemberList(groupId) is string json ? JsonConvert.DeserializeObject<GroupMemberInfo[]>(json) : null);

        /// <summary>群资料；没有此群时为 null</summary>
        public Task<GroupDetailInfo> GetGroupInfo(string groupId) =>
            Task.Run(() => sdk.GetGroupInfo(groupId) is string json ? JsonConvert.DeserializeObject<GroupDetailInfo>(json) : null);

        /// <summary>已加入的群</summary>
        public Task<GroupDetailInfo[]> GetJoinedGroupList() =>
            Task.Run(() => JsonConvert.DeserializeObject<GroupDetailInfo[]>(sdk.GetJoinedGroupList()));

        public Task<CommResultInfo> GroupJoin(string groupId) => Task.Run(() => Result(sdk.JoinGroup(groupId)));

        public Task<CommResultInfo> GroupQuit(string groupId) => Task.Run(() => Result(sdk.QuitGroup(groupId)));

        public Task<CommResultInfo> GroupModifyGroupCustomString(string groupId, string key, string value) =>
            Task.Run(() => Result(sdk.ModifyGroupCustom(groupId, key, value)));

        public void Dispose() => sdk.Dispose();
    }
}

namespace Common.IM
{
    /// <summary>IM SDK 初始化（进程内一次）</summary>
    public static class IMManager
    {
        /// <summary>
        /// Set only by Init and 0 until then; Login passes it to the SDK unchanged.
        /// </summary>
        public static uint SdkAppId { get; private set; }

        public static bool Init(uint sdkAppId)
        {
            SdkAppId = sdkAppId;
            // Returns false for 0 but still stores it, so a later Login initializes the SDK with
            // 0.
            return sdkAppId != 0;
        }
    }
}
