/*
 * Code-behind for the live user panel holding the attendee list and chat box; the constructor only
 * loads its XAML.
 */
using IMControl;
using MicroLecturerLive.ViewModel;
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
    }
}
