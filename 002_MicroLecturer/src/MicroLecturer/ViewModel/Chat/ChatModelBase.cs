/*
 * Base for chat view models: holds the IM client and the selected conversation, and collects
 * incoming messages that belong to that conversation into ViewItemSource.
 */
using Common.IM;
using Common.IM.Model;
using Common.IM.TIMEntity.Message;
using Common.Mvvm;
using System.Collections.ObjectModel;

namespace MicroLecturer.ViewModel.Chat
{
    /// <summary>
    /// 聊天视图模型基类：IM 连接、当前会话和会话中的消息
    /// </summary>
    public abstract class ChatModelBase : VModelBase
    {
        protected ConvInfo currentConvInfo;

        protected ChatModelBase(IMClient imClient)
        {
            IMConnection = imClient;
        }

        protected IMClient IMConnection { get; }

        /// <summary>选中的会话</summary>
        public ConvInfo SelectedConvInfo
        {
            get { return currentConvInfo; }
            set { Set("SelectedConvInfo", ref currentConvInfo, value); }
        }

        /// <summary>会话中的消息</summary>
        public ObservableCollection<Message> ViewItemSource { get; } = new ObservableCollection<Message>();

        /// <summary>收到消息：属于选中会话的消息加入列表</summary>
        public virtual void SetMessage(Message msg)
        {
            // Matches on conversation id only; changing the selection does not clear earlier
            // messages. The add is not dispatched, so the caller decides which thread it runs on.
            if (msg.ConvId == currentConvInfo?.Id)
            {
                ViewItemSource.Add(msg);
            }
        }
    }
}
