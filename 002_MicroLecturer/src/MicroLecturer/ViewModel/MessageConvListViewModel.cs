/*
 * Keeps the conversation list, most recent activity first, with per-entry and total unread counts.
 * Entries are created on demand by AddConversation, either from a loaded conversation list or from
 * the first message of an unknown conversation, and they leave only on a delete event. Every list
 * change goes through DispatcherHelper.Invoke. Selecting an entry zeroes its count and broadcasts
 * the selection on the default Messenger.
 */
using Common.IM.Model;
using Common.IM.TIMEntity.Message;
using Common.IM.TIMEntity.Message.Elem;
using Common.IM.TIMEnum;
using Common.Mvvm;
using GalaSoft.MvvmLight.Messaging;
using MicroLecturer.Model;
using MicroLecturer.Model.Base;
using MicroLecturer.Model.Enums;
using MicroLecturer.ViewModel.BaseData;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace MicroLecturer.ViewModel
{
    /// <summary>
    /// 会话列表：最近有消息的会话在前，未选中的会话计未读数
    /// </summary>
    public class MessageConvListViewModel : VModelBase
    {
        ConversationItemVo selectedConvVO;
        bool isOnline;

        public ObservableCollection<ConversationItemVo> Conversations { get; } = new ObservableCollection<ConversationItemVo>();

        /// <summary>选中的会话；选中时清除未读，并通知成员列表</summary>
        public ConversationItemVo SelectedConvVO
        {
            get { return selectedConvVO; }
            set
            {
                // Set's result is ignored, so the messenger send below also happens when the same
                // item is selected again or the selection is cleared with null.
                Set("SelectedConvVO", ref selectedConvVO, value);
                if (value != null)
                {
                    value.UnReadCount = 0;
                    RaisePropertyChanged("UnReadTotalCount");
                }
                Messenger.Default.Send(value, TIMMessengerToken.ConversationSelectChanged);
            }
        }

        /// <summary>
        /// Computed on read, with no notification of its own, so every place that changes an
        /// UnReadCount raises this name itself.
        /// </summary>
        public int UnReadTotalCount => Conversations.Sum(c => c.UnReadCount);

        public bool IsOnline { get => isOnline; set => Set(ref isOnline, value); }

        public ConversationItemVo GetConversation(string convId) => Conversations.FirstOrDefault(c => c.ID == convId);

        public void ConvChangedById(string convId)
        {
            var conv = GetConversation(convId);
            if (conv != null)
            {
                SelectedConvVO = conv;
            }
        }

        public void SetMessage(Message msg)
        {
            DispatcherHelper.Invoke(() =>
            {
                // The sender's nickname is only a fallback name for a conversation seen for the
                // first time; an existing entry keeps its name.
                var conv = AddConversation(new ConvInfo { Id = msg.ConvId, ConvType = msg.ConvType }, msg.SenderProfile?.NickName);
                var elem = msg.Elems?.FirstOrDefault();
                // Only the first element is previewed: text shows its content, images and files a
                // fixed marker, and anything else, or no element, an empty string.
                conv.LastMessage = elem is TextElem text ? text.Content : elem is ImageElem ? "[图片]" : elem is FileElem ? "[文件]" : "";
                conv.LastTime = msg.ServerTime;
                // A message for the selected conversation adds no unread count but still moves
                // that entry to the top. For example, an unselected entry at index 2 becomes first
                // and its count goes up by one.
                if (conv != selectedConvVO)
                {
                    conv.UnReadCount++;
                }
                int index = Conversations.IndexOf(conv);
                if (index > 0)
                {
                    Conversations.Move(index, 0);
                }
                RaisePropertyChanged("UnReadTotalCount");
            });
        }

        /// <summary>载入会话（课程群等）</summary>
        public Task ReadLocalChat(List<ConvInfo> convList)
        {
            // Entries get no default name, so their name is the registered name or else the id.
            // Ids already present are skipped, and a null list does nothing.
            DispatcherHelper.Invoke(() => convList?.ForEach(c => AddConversation(c, null)));
            return Task.CompletedTask;
        }

        ConversationItemVo AddConversation(ConvInfo convInfo, string defaultName)
        {
            var conv = GetConversation(convInfo.Id);
            if (conv == null)
            {
                conv = new ConversationItemVo
                {
                    ID = convInfo.Id,
                    Type = convInfo.ConvType,
                    JsonItem = convInfo,
                    Name = CommonDataHelper.GetNameTarget(convInfo.Id)?.Name ?? defaultName ?? convInfo.Id,
                };
                Conversations.Add(conv);
            }
            return conv;
        }

        /// <summary>会话变更：删除的会话移出列表</summary>
        public void IMConvCallback(TIMConvEvent evt, ConvInfo conv)
        {
            if (evt == TIMConvEvent.Del)
            {
                DispatcherHelper.Invoke(() =>
                {
                    var item = GetConversation(conv.Id);
                    if (item != null) Conversations.Remove(item);
                });
            }
        }

        public void SetOnlineStatus(UserNetStatus status)
        {
            IsOnline = status == UserNetStatus.Online;
        }

        public void UnregisterMessenger()
        {
            Messenger.Default.Unregister(this);
        }
    }

    /// <summary>系统通知会话列表</summary>
    public class SysMessageListViewModel : VModelBase
    {
        public void UnregisterMessenger()
        {
            Messenger.Default.Unregister(this);
        }
    }
}
