/*
 * A group chat control whose code-behind only loads the XAML layout.
 */
using IMControl;
using IMControl.MsgElems;
using MicroLecturer.ViewModel.UserControlViewModel;
using System.Windows;
using System.Windows.Controls;

namespace MicroLecturer.Views.UserControls
{
    /// <summary>
    /// GroupTalkControl.xaml 的交互逻辑
    /// </summary>
    public partial class GroupTalkControl : UserControl
    {
        public GroupTalkControl()
        {
            InitializeComponent();
        }
    }
}
