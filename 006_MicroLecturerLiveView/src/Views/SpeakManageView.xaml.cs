/*
 * Code-behind for the speaker management window. It loads its XAML and answers event messages from
 * its parent: a "GetWindow" message hands this window back through the message's callback.
 */
using MicroLecturerLive.ViewModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MicroLecturerLive.View.Views
{
    /// <summary>
    /// SpeakManageView.xaml 的交互逻辑
    /// </summary>
    public partial class SpeakManageView : Window
    {
        public SpeakManageView()
        {
            InitializeComponent();
            
        }
        /// <summary>
        /// 接收父窗体的event消息
        /// </summary>
        /// <param name="info"></param>
        public void ReceiveLiveEventInfo(LiveEventInfo info)
        {
            // Keys other than "GetWindow" are ignored.
            switch (info.Key)
            {
                case "GetWindow":
                    info.GetWindow(this);//获取当前窗体
                    break;
            }
        }
    }
}
