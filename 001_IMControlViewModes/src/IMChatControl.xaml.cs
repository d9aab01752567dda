/*
 * Code-behind of a chat control that shows a bound message collection and an input box, and leaves
 * the actual sending to its host through events. After OnSendClicked the host reads InputText and
 * calls ClearInput. Choosing pictures and files is delegated to an ImageSendProcess, and the
 * non-image files it yields come out of OnSendFile.
 */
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

        /// <summary>点击发送</summary>
        public event RoutedEventHandler OnSendClicked;

        /// <summary>选择或拖入的非图片文件，逐个发送</summary>
        public event Action<string> OnSendFile;

        public IMChatControl()
        {
            InitializeComponent();
            // The lambda reads OnSendFile at call time, so handlers attached after construction
            // still receive files.
            imageSendProcess = new ImageSendProcess(inputBox, imageButton, fileButton, file => OnSendFile?.Invoke(file));
            Unloaded += (s, e) => imageSendProcess.Dispose();
        }

        public static readonly DependencyProperty ViewItemSourceProperty = DependencyProperty.Register(
            "ViewItemSource", typeof(ObservableCollection<Message>), typeof(IMChatControl),
            new PropertyMetadata(null, (d, e) => ((IMChatControl)d).messageList.ItemsSource = (ObservableCollection<Message>)e.NewValue));

        /// <summary>显示的消息</summary>
        public ObservableCollection<Message> ViewItemSource
        {
            get => (ObservableCollection<Message>)GetValue(ViewItemSourceProperty);
            set => SetValue(ViewItemSourceProperty, value);
        }

        public static readonly DependencyProperty InputMessageTypeProperty = DependencyProperty.Register(
            "InputMessageType", typeof(IMUIInputMsgType), typeof(IMChatControl),
            new PropertyMetadata(IMUIInputMsgType.Normal, (d, e) => ((IMChatControl)d).inputPanel.IsEnabled = (IMUIInputMsgType)e.NewValue == IMUIInputMsgType.Normal));

        /// <summary>输入限制：非 Normal 时不能输入</summary>
        public IMUIInputMsgType InputMessageType
        {
            get => (IMUIInputMsgType)GetValue(InputMessageTypeProperty);
            set => SetValue(InputMessageTypeProperty, value);
        }

        /// <summary>输入框中的文字</summary>
        public string InputText => new TextRange(inputBox.Document.ContentStart, inputBox.Document.ContentEnd).Text.Trim();

        /// <summary>清空输入框</summary>
        public void ClearInput() => inputBox.Document.Blocks.Clear();

        private void SendButton_Click(object sender, RoutedEventArgs e)
        {
            OnSendClicked?.Invoke(this, e);
        }
    }
}
