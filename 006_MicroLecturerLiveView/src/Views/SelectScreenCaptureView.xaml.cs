/*
 * Code-behind for the screen-capture selection window; it only loads the layout defined in XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace MicroLecturerLive.View.Views
{
    /// <summary>
    /// SelectScreenCaptureView.xaml 的交互逻辑
    /// </summary>
    public partial class SelectScreenCaptureView : Window
    {
        public SelectScreenCaptureView()
        {
            InitializeComponent();
        }
    }
}
