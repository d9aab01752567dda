/*
 * Loads this control's XAML-defined layout and has no code behind it.
 */
using System.Windows;
using System.Windows.Controls;

namespace MicroLecturerLive.View.UserControls.ImagePath
{
    /// <summary>
    /// LiveStopControl.xaml 的交互逻辑
    /// </summary>
    public partial class LiveStopControl : UserControl
    {
        public LiveStopControl()
        {
            InitializeComponent();
        }
    }
}
