/*
 * Code-behind for the timed curtain view; the constructor only loads its XAML and holds no state.
 */
using System.Windows.Controls;

namespace MicroLecturerLive.View.UserControls.LiveCurtain
{
    /// <summary>
    /// LiveStateViewTime.xaml 的交互逻辑
    /// </summary>
    public partial class LiveStateViewTime : UserControl
    {
        public LiveStateViewTime()
        {
            InitializeComponent();
        }
    }
}
