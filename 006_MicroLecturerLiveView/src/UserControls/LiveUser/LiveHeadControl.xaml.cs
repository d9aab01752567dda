/*
 * Code-behind for the live user header control; it only loads its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace MicroLecturerLive.View.UserControls.LiveUser
{
    /// <summary>
    /// LiveHeadControl.xaml 的交互逻辑
    /// </summary>
    public partial class LiveHeadControl : UserControl
    {
        public LiveHeadControl()
        {
            InitializeComponent();
        }
    }
}
