// Stand-in for the Tencent IM SDK wrapper (Common.IM): the client whose ReceiveMessage the parts subscribe to.
using System;
using Common.IM.TIMEntity.Message;

namespace Common.IM
{
    public partial class IMClient
    {
        public event Action<Message> ReceiveMessage;

        /// <summary>
        /// 收到一条消息（SDK回调）
        /// </summary>
        public void OnReceiveMessage(Message message)
        {
            ReceiveMessage?.Invoke(message);
        }
    }
}
