/*
 * Code-behind for the running live classroom control; it only loads its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace MicroLecturerLive.View.UserControls
{
    /// <summary>
    /// LiveClassRoomRunning.xaml 的交互逻辑
    /// </summary>
    public partial class LiveClassRoomRunning : UserControl
    {
        public LiveClassRoomRunning()
        {
            InitializeComponent();
        }
    }
}
