/*
 * Shows and sends the chat of one IM group in the live room. SetCurrentConv picks the group and
 * clears its history. AddMessage accepts incoming messages for that group only and, while counting
 * is on, increments the unread count. SendText sends through the IMClient and appends the message
 * on success, and every change of the unread count goes out through UpdateUnReadcount.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Common.IM;
using Common.IM.TIMEntity.Message;
using Common.IM.TIMEntity.Message.Elem;
using Common.IM.TIMEnum;
using GalaSoft.MvvmLight;
using IMControl;

namespace MicroLecturerLive.ViewModel.LiveUser
{
    /// <summary>
    /// 直播间聊天：当前群的消息与发送；计数时累计未读数并回调 UpdateUnReadcount
    /// </summary>
    public class LiveIMChatUIViewModel : ViewModelBase
    {
        private readonly IMClient _imClient;
        /// <summary>
        /// True while the chat is hidden; set by SetIsCalcMessageCount.
        /// </summary>
        private bool _isCalcMessageCount;

        public LiveIMChatUIViewModel(IMClient imClient)
        {
            _imClient = imClient;
        }

        public string ConvId { get; private set; }

        public ObservableCollection<Message> Messages { get; } = new ObservableCollection<Message>();

        private int _unreadCount;
        public int UnreadCount { get => _unreadCount; private set => Set(ref _unreadCount, value); }

        private bool _isChecked;
        public bool IsChecked { get => _isChecked; set => Set(ref _isChecked, value); }

        public ICommand CheckedICommand { get; set; }

        private IMUIInputMsgType _inputMessageType;
        public IMUIInputMsgType InputMessageType { get => _inputMessageType; set => Set(ref _inputMessageType, value); }

        public Action<LiveIMChatUIViewModel, int> UpdateUnReadcount { get; set; }

        public void SetCurrentConv(string convId)
        {
            ConvId = convId;
            Messages.Clear();
            // Switching group resets the unread count, and the callback fires only if the count
            // was not already 0.
            SetUnreadCount(0);
        }

        public void AddMessage(Message message)
        {
            // Null messages and messages for other groups are dropped.
            if (message == null || message.ConvId != ConvId) return;
            // IM 回调线程收到：绑定的列表在界面线程修改
            Application.Current.Dispatcher.Invoke(() =>
            {
                Messages.Add(message);
                // For example, a count of 2 with counting on becomes 3, and UpdateUnReadcount
                // receives 3.
                if (_isCalcMessageCount) SetUnreadCount(UnreadCount + 1);
            });
        }

        /// <summary>
        /// 向当前群发送文字，发送成功后显示
        /// </summary>
        public async Task<bool> SendText(string text)
        {
            if (string.IsNullOrEmpty(text)) return false;
            var message = new Message
            {
                ConvId = ConvId,
                ConvType = TIMConvType.Group,
                Elems = new Elem[] { new TextElem { Content = text } },
            };
            // Nothing is shown if sending fails, and the sender and self flag are filled in only
            // after success.
            if (!await _imClient.SendMessage(message)) return false;
            message.Sender = _imClient.GetUserId();
            message.IsFromSelf = true;
            Messages.Add(message);
            return true;
        }

        /// <summary>
        /// 聊天未显示时计数，显示时清零
        /// </summary>
        public void SetIsCalcMessageCount(bool isCalc)
        {
            _isCalcMessageCount = isCalc;
            // Turning counting off (chat shown) clears the count.
            if (!isCalc) SetUnreadCount(0);
        }

        private void SetUnreadCount(int count)
        {
            // An unchanged count raises no callback.
            if (count == UnreadCount) return;
            UnreadCount = count;
            UpdateUnReadcount?.Invoke(this, count);
        }
    }
}
