/*
 * Code-behind for the curtain view shown after stopping; the constructor only loads its XAML.
 */
using System.Windows.Controls;

namespace MicroLecturerLive.View.UserControls.LiveCurtain
{
    /// <summary>
    /// LiveStateViewStop.xaml 的交互逻辑
    /// </summary>
    public partial class LiveStateViewStop : UserControl
    {
        public LiveStateViewStop()
        {
            InitializeComponent();
        }
    }
}
