/*
 * Code-behind for the live user panel holding the attendee list and chat box; the constructor only
 * loads its XAML, and the chat's send goes to its LiveIMChatUIViewModel.
 */
using IMControl;
using MicroLecturerLive.ViewModel;
using MicroLecturerLive.ViewModel.LiveUser;
using System.Windows;
using System.Windows.Controls;

namespace MicroLecturerLive.View.UserControls.LiveUser
{
    /// <summary>
    ///    直播用户窗口-用户列表，聊天框
    /// </summary>
    public partial class LiveUserControl: UserControl
    {
        public LiveUserControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 发送聊天文字，发出后清空输入框
        /// </summary>
        private async void Chat_OnSendClicked(object sender, RoutedEventArgs e)
        {
            var chat = (IMChatControl)sender;
            if (await ((LiveIMChatUIViewModel)chat.DataContext).SendText(chat.InputText))
                chat.ClearInput();
        }
    }
}
