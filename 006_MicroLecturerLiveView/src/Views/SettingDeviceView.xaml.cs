/*
 * Code-behind for the device settings window; it only loads the window defined in XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace MicroLecturerLive.View.Views
{
    /// <summary>
    /// SettingDeviceView.xaml 的交互逻辑
    /// </summary>
    public partial class SettingDeviceView : Window
    {
        public SettingDeviceView()
        {
            InitializeComponent();
        }

    }
}
