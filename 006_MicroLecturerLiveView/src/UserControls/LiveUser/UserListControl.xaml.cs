/*
 * Code-behind for the user list control; its constructor does nothing but load the XAML layout.
 */
using System.Windows.Controls;

namespace MicroLecturerLive.View.UserControls.LiveUser
{
    /// <summary>
    /// UserListControl.xaml 的交互逻辑
    /// </summary>
    public partial class UserListControl : UserControl
    {
        public UserListControl()
        {
            InitializeComponent();
        }
    }
}
