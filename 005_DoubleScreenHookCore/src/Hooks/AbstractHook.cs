/*
 * Base for hooks that listen to an IMessageTransfer: the constructor subscribes NoticeMessage to
 * ReceiveMessage, and SendMessage passes messages back through the same transfer.
 */
using System.Threading.Tasks;
using DoubleScreenTransferModel;

namespace DoubleScreenHookCore.Hooks
{
    /// <summary>
    /// 钩子基类：接收白板传来的消息，并可向白板发送消息
    /// </summary>
    public abstract class AbstractHook
    {
        private readonly IMessageTransfer _transfer;

        protected AbstractHook(IMessageTransfer transfer)
        {
            _transfer = transfer;
            _transfer.ReceiveMessage += NoticeMessage;
        }

        public abstract void NoticeMessage(MessageInfo info);

        public Task SendMessage(MessageInfo info)
        {
            return _transfer.SendMessage(info);
        }
    }
}
