// Stand-in for the Tencent IM SDK client: init, login/logout, send to a group or an account, receive (the
// login's inbox in TIMCloud is read every 100 ms), profiles, groups and their members. Messages are JSON
// objects {ConvId, ConvType, Sender, ServerTime, SenderProfile, Elems:[{Type, ...}]}; the SDK fills the
// sender fields and, for a group, hands a copy to every other member. Joining, quitting and changing a group's
// custom field send every member a group tip (Type "Group", TipType, OpUserInfo, GroupChangeInfos).
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Threading;

namespace ImSDK
{
    public class TIMSdk : IDisposable
    {
        public const int Succ = 0, ErrNotInit = 6013, ErrNotLogin = 6014, ErrSig = 70001, ErrNoGroup = 10010, ErrNotMember = 10007;
        public const int ConvC2C = 1, ConvGroup = 2;

        Timer poll;
        uint sdkAppId;

        /// <summary>Received message (JSON).</summary>
        public event Action<string> RecvNewMsg;
        /// <summary>0 connected, 1 disconnected.</summary>
        public event Action<int> NetworkStatusChanged;
        /// <summary>Conversation changed: (2 = update, conversation id).</summary>
        public event Action<int, string> ConvEvent;
        public event Action KickedOffline;

        public string LoginUser { get; private set; }

        public int Init(uint appId)
        {
            sdkAppId = appId;
            return appId == 0 ? ErrNotInit : Succ;
        }

        public int Login(string identifier, string userSig)
        {
            if (sdkAppId == 0) return ErrNotInit;
            // Any non-empty signature is accepted, whereas the real SDK has the server check
            // UserSig and fails when it is invalid or expired.
            if (string.IsNullOrEmpty(identifier) || string.IsNullOrEmpty(userSig)) return ErrSig;
            LoginUser = identifier;
            TIMCloud.SetOnline(identifier, true);
            poll?.Dispose();
            poll = new Timer(Poll, identifier, 0, 100);
            NetworkStatusChanged?.Invoke(0);
            return Succ;
        }

        public int Logout()
        {
            if (LoginUser == null) return ErrNotLogin;
            poll?.Dispose();
            poll = null;
            TIMCloud.SetOnline(LoginUser, false);
            LoginUser = null;
            NetworkStatusChanged?.Invoke(1);
            return Succ;
        }

        int polling;
        void Poll(object identifier)
        {
            if (Interlocked.Exchange(ref polling, 1) == 1) return;
            try
            {
                foreach (var msg in TIMCloud.Take((string)identifier))
                {
                    RecvNewMsg?.Invoke(msg.ToString());
                    ConvEvent?.Invoke(2, (string)msg["ConvId"]);
                }
            }
            catch (Exception) { }
            finally { polling = 0; }
        }

        public int SendMessage(string convId, int convType, string messageJson)
        {
            if (LoginUser == null) return ErrNotLogin;
            var msg = JObject.Parse(messageJson);
            msg["Sender"] = LoginUser;
            msg["ServerTime"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            msg["SenderProfile"] = TIMCloud.GetProfile(LoginUser);
            msg["IsFromSelf"] = false;
            msg["ConvType"] = convType;
            if (convType == ConvGroup)
            {
                var group = TIMCloud.GetGroup(convId);
                if (group == null) return ErrNoGroup;
                var members = group["Members"].Select(m => (string)m["Identifier"]).ToList();
                if (!members.Contains(LoginUser)) return ErrNotMember;
                msg["ConvId"] = convId;
                foreach (var member in members.Where(m => m != LoginUser)) TIMCloud.Deliver(member, msg);
            }
            else
            {
                msg["ConvId"] = LoginUser;
                TIMCloud.Deliver(convId, msg);
            }
            return Succ;
        }

        public string GetUserProfileList(string[] identifiers)
        {
            return new JArray(identifiers.Select(TIMCloud.GetProfile)).ToString();
        }

        public string GetJoinedGroupList()
        {
            return new JArray(TIMCloud.GetGroups().Where(g => g["Members"].Any(m => (string)m["Identifier"] == LoginUser))).ToString();
        }

        /// <summary>Group info JSON, or null when there is no such group.</summary>
        public string GetGroupInfo(string groupId)
        {
            var group = TIMCloud.GetGroup(groupId);
            if (group == null) return null;
            group["MemberNum"] = group["Members"].Count();
            return group.ToString();
        }

        /// <summary>Member list JSON [{Identifier, MemberRole, NameCard}], or null when there is no such group.</summary>
        public string GetGroupMemberList(string groupId)
        {
            return TIMCloud.GetGroup(groupId)?["Members"].ToString();
        }

        public int JoinGroup(string groupId) => ChangeMember(groupId, true);

        public int QuitGroup(string groupId) => ChangeMember(groupId, false);

        int ChangeMember(string groupId, bool join)
        {
            if (LoginUser == null) return ErrNotLogin;
            var group = TIMCloud.GetGroup(groupId);
            if (group == null) return ErrNoGroup;
            var members = (JArray)group["Members"];
            var me = members.FirstOrDefault(m => (string)m["Identifier"] == LoginUser);
            // Joining takes effect at once with role 0, with none of the join option or approval
            // checks that the real service applies to a group.
            if (join && me == null) members.Add(me = new JObject { ["Identifier"] = LoginUser, ["MemberRole"] = 0 });
            else if (!join && me != null) me.Remove();
            else return join ? Succ : ErrNotMember;
            TIMCloud.SaveGroup(group);
            var changed = TIMCloud.GetProfile(LoginUser);
            changed["Role"] = me["MemberRole"];
            SendTips(group, new JObject
            {
                ["TipType"] = join ? "Join" : "Quit", ["MemberNum"] = members.Count, ["ChangedUserInfos"] = new JArray(changed),
            });
            return Succ;
        }

        public int ModifyGroupCustom(string groupId, string key, string value)
        {
            // Neither login nor membership nor role is checked here, while the real SDK refuses
            // group calls made before login.
            var group = TIMCloud.GetGroup(groupId);
            if (group == null) return ErrNoGroup;
            group["CustomInfos"][key] = value;
            TIMCloud.SaveGroup(group);
            SendTips(group, new JObject
            {
                ["TipType"] = "ModifyGroupInfo", ["GroupChangeInfos"] = new JArray(new JObject { ["Flag"] = "Custom", ["Key"] = key, ["Value"] = value }),
            });
            return Succ;
        }

        /// <summary>Group tip (the operator in OpUserInfo) to every member of the group as it now stands.</summary>
        void SendTips(JObject group, JObject tip)
        {
            tip["Type"] = "Group";
            tip["GroupId"] = group["GroupId"];
            tip["OpUserInfo"] = LoginUser == null ? null : TIMCloud.GetProfile(LoginUser);
            var tips = new JObject
            {
                ["ConvId"] = group["GroupId"], ["ConvType"] = ConvGroup, ["Sender"] = LoginUser, ["ServerTime"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                ["Elems"] = new JArray(tip),
            };
            foreach (var m in group["Members"]) TIMCloud.Deliver((string)m["Identifier"], tips);
        }

        public void Dispose()
        {
            if (LoginUser != null) Logout();
        }
    }

    /// <summary>Stand-in for the IM cloud's REST server: answers the REST commands the client sends.</summary>
    public static class TIMRest
    {
        /// <summary>openim/querystate: {"To_Account":[ids]} gives {"ErrorCode":0,"QueryResult":[{"To_Account","Status"}]}.</summary>
        public static string Request(string command, string body, string sdkAppId, string identifier, string userSig)
        {
            // Any non-empty sdkAppId, identifier and userSig pass here; the real REST API verifies
            // the signature and requires the app administrator's account as identifier.
            if (string.IsNullOrEmpty(sdkAppId) || string.IsNullOrEmpty(identifier) || string.IsNullOrEmpty(userSig))
                return new JObject { ["ErrorCode"] = TIMSdk.ErrSig, ["ErrorInfo"] = "sdkappid, identifier and usersig are required" }.ToString();
            if (command != "openim/querystate")
                return new JObject { ["ErrorCode"] = 90001, ["ErrorInfo"] = "unknown command " + command }.ToString();
            var ids = JObject.Parse(body)["To_Account"].Select(t => (string)t);
            // Status is only Online or Offline here; the real querystate can also report
            // PushOnline.
            return new JObject
            {
                ["ErrorCode"] = 0,
                ["QueryResult"] = new JArray(ids.Select(id => new JObject { ["To_Account"] = id, ["Status"] = TIMCloud.IsOnline(id) ? "Online" : "Offline" })),
            }.ToString();
        }
    }
}
