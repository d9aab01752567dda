/*
 * Code-behind for the live video control; construction only loads the XAML, so behaviour comes
 * from markup and bindings.
 */
using MicroLecturerLive.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace MicroLecturerLive.View.UserControls.LiveCurtain
{
    /// <summary>
    /// LiveVideoControl.xaml 的交互逻辑
    /// </summary>
    public partial class LiveVideoControl : UserControl
    {
        public LiveVideoControl()
        {
            InitializeComponent();
        }
    }
}
