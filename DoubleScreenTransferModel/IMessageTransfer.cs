using System;
using System.Threading.Tasks;

namespace DoubleScreenTransferModel
{
    /// <summary>
    /// 双屏消息传输（白板与双屏钩子程序之间）
    /// </summary>
    public interface IMessageTransfer
    {
        /// <summary>
        /// 接收另一端传来的消息
        /// </summary>
        event Action<MessageInfo> ReceiveMessage;

        /// <summary>
        /// 发送消息到另一端
        /// </summary>
        Task SendMessage(MessageInfo info);
    }
}
