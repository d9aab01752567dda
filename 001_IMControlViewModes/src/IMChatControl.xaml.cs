using Common.IM.TIMEntity.Message;
using IMControl.ViewModes;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace IMControl
{
    /// <summary>聊天输入的限制</summary>
    public enum IMUIInputMsgType { Normal, Forbid, UnSpecifiedForbid, NoAllow }

    /// <summary>
    /// 聊天控件：消息列表与输入框；图片和文件经 ImageSendProcess 选择或拖入
    /// </summary>
    public partial class IMChatControl : UserControl
    {
        readonly ImageSendProcess imageSendProcess;
        ObservableCollection<Message> viewItemSource;
        IMUIInputMsgType inputMessageType;

        /// <summary>点击发送</summary>
        public event RoutedEventHandler OnSendClicked;

        /// <summary>选择或拖入的非图片文件，逐个发送</summary>
        public event Action<string> OnSendFile;

        public IMChatControl()
        {
            InitializeComponent();
            imageSendProcess = new ImageSendProcess(inputBox, imageButton, fileButton, file => OnSendFile?.Invoke(file));
            Unloaded += (s, e) => imageSendProcess.Dispose();
        }

        public ObservableCollection<Message> ViewItemSource
        {
            get => viewItemSource;
            set
            {
                viewItemSource = value;
                messageList.ItemsSource = value;
            }
        }

        public IMUIInputMsgType InputMessageType
        {
            get => inputMessageType;
            set
            {
                inputMessageType = value;
                inputPanel.IsEnabled = value == IMUIInputMsgType.Normal;
            }
        }

        /// <summary>输入框中的文字</summary>
        public string InputText => new TextRange(inputBox.Document.ContentStart, inputBox.Document.ContentEnd).Text.Trim();

        private void SendButton_Click(object sender, RoutedEventArgs e)
        {
            OnSendClicked?.Invoke(this, e);
        }
    }
}
