/*
 * Code-behind for the live video upload window; it only loads its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace MicroLecturerLive.View.Views
{
    /// <summary>
    /// UploadLiveVideoView.xaml 的交互逻辑
    /// </summary>
    public partial class UploadLiveVideoView : Window
    {
        public UploadLiveVideoView()
        {
            InitializeComponent();
        }
    }
}
