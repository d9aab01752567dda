/*
 * Loads this control's XAML-defined layout and adds no behaviour of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace MicroLecturerLive.View.UserControls.ImagePath
{
    /// <summary>
    /// DefaultRelayControl.xaml 的交互逻辑
    /// </summary>
    public partial class DefaultRelayControl : UserControl
    {
        public DefaultRelayControl()
        {
            InitializeComponent();
        }
    }
}
