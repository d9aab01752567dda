/*
 * A window shown when the login expires. Closing it in any way tells the other windows they may
 * close again, and the relogin button hides it and asks for logout.
 */
namespace MicroLecturer.Views
{
    using GalaSoft.MvvmLight.CommandWpf; 
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// LoginWarn.xaml 的交互逻辑
    /// </summary>
    internal partial class LoginWarn : Window
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public LoginWarn()
        {
            InitializeComponent(); 
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // The message below is sent even if a Closing handler sets e.Cancel.
            base.OnClosing(e);
            //窗体关闭时发送其他窗体可以继续关闭
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(default(object), Model.MessengTokenOfUI.AllApplicationCloseEnabled); 
        }

        private void btnexit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnRelogin_Click(object sender, RoutedEventArgs e)
        {
            // Hide is used instead of Close, so OnClosing does not run and
            // AllApplicationCloseEnabled is not sent.
            this.Hide();
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<object>("重新登录", Model.MessengTokenOfUI.LoginOut); 
        }
    }
}
