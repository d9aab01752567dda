/*
 * A group member panel whose close button hides the control instead of removing it.
 */
using GalaSoft.MvvmLight.Messaging;
using MicroLecturer.Model;
using MicroLecturer.ViewModel.UserControlViewModel;
using System.Windows;
using System.Windows.Controls;

namespace MicroLecturer.Views.UserControls
{
    /// <summary>
    /// GroupMembersControl.xaml 的交互逻辑
    /// </summary>
    public partial class GroupMembersControl : UserControl
    {
        public GroupMembersControl()
        {
            InitializeComponent();
        }

        private void WMbtClose_Click(object sender, RoutedEventArgs e)
        {
            // Collapsed takes no layout space but keeps the control and its DataContext, so
            // setting Visible again brings the panel back.
            this.Visibility = Visibility.Collapsed;
        }
    }
}
