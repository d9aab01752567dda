/*
 * Code-behind for the countdown curtain view; construction only loads its markup and adds no
 * logic.
 */
using System.Windows.Controls;

namespace MicroLecturerLive.View.UserControls.LiveCurtain
{
    /// <summary>
    /// LiveStateCountDown.xaml 的交互逻辑
    /// </summary>
    public partial class LiveStateCountDown : UserControl
    {
        public LiveStateCountDown()
        {
            InitializeComponent();
        }
    }
}
