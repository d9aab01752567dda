// Stand-in for the Tencent IM SDK wrapper (Common.IM): the IM cloud can't be had, so the clients of this process
// form the cloud: a group exists once a client joined it, and a message sent to a group reaches every other client.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Common.IM.TIMEntity.Message;
using Common.IM.TIMEnum;

namespace Common.IM
{
    public partial class IMClient
    {
        private static readonly List<IMClient> Clients = new List<IMClient>();
        private static readonly HashSet<string> Groups = new HashSet<string>();
        private static long _uniqueId;

        public IMClient()
        {
            lock (Clients)
            {
                Clients.Add(this);
            }
        }

        public event Action<TIMNetworkStatus> NetworkStatusChanged;

        /// <summary>
        /// 网络状态变化（SDK回调）
        /// </summary>
        public void OnNetworkStatusChanged(TIMNetworkStatus status)
        {
            NetworkStatusChanged?.Invoke(status);
        }

        public Task<IMResult> GroupJoin(string groupId)
        {
            lock (Clients)
            {
                Groups.Add(groupId);
            }
            return Task.FromResult(new IMResult(true));
        }

        public Task<(IMResult, GroupInfoResult)> GetGroupInfo(string groupId)
        {
            bool exists;
            lock (Clients)
            {
                exists = Groups.Contains(groupId);
            }
            return Task.FromResult((new IMResult(true), new GroupInfoResult { Code = exists ? 0 : 10010 }));
        }

        /// <summary>
        /// 发送消息：分配UniqueId，群消息交给本进程其他的客户端
        /// </summary>
        public Task<IMResult> SendMessage(Message message)
        {
            message.UniqueId = (ulong)Interlocked.Increment(ref _uniqueId);
            List<IMClient> others;
            lock (Clients)
            {
                others = Clients.Where(m => m != this).ToList();
            }
            foreach (var client in others)
            {
                client.OnReceiveMessage(message);
            }
            return Task.FromResult(new IMResult(true));
        }
    }

    /// <summary>
    /// SDK调用结果
    /// </summary>
    public class IMResult
    {
        public IMResult(bool success, string errDesc = null)
        {
            Success = success;
            ErrDesc = errDesc;
        }

        public bool Success { get; }

        public string ErrDesc { get; }

        public static implicit operator bool(IMResult result) => result?.Success == true;
    }

    public class GroupInfoResult
    {
        public int Code { get; set; }
    }
}

namespace Common.IM.Extensions
{
    public static class CodeExtensions
    {
        /// <summary>
        /// 0为成功，否则message为错误码
        /// </summary>
        public static bool IsCodeSuccess(this int code, out string message)
        {
            message = code == 0 ? null : $"IM错误码：{code}";
            return code == 0;
        }
    }
}

namespace Common.IM.Model
{
    /// <summary>
    /// IM配置（sdkAppId、拉流域名），Sign为用户签名
    /// </summary>
    public class IMConfigInfo
    {
        public string Sign { get; set; }

        public int SdkAppId { get; set; }

        public string Domain { get; set; }
    }
}

namespace Common.IM.TIMEntity.Group
{
    /// <summary>
    /// 群资料：自定义字段与成员数
    /// </summary>
    public class GroupDetailInfo
    {
        public List<GroupCustomInfo> CustomInfos { get; set; }

        public int MemberNum { get; set; }
    }

    public class GroupCustomInfo
    {
        public string Key { get; set; }

        public string Value { get; set; }
    }
}

namespace Common.IM.TIMEntity.UserProfile
{
    public class UserProfile
    {
        public string Identifier { get; set; }

        public string FaceUrl { get; set; }

        public string NickName { get; set; }
    }
}
