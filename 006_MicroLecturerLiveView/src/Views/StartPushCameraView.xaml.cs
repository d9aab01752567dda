/*
 * Code-behind for the camera-start window. Once a StartPushCameraViewVModel becomes the
 * DataContext, it gives that view model the grid element, so the model can act on it directly.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Common.Mvvm;
using MicroLecturerLive.ViewModel;

namespace MicroLecturerLive.View.Views
{
    /// <summary>
    /// StartPushCameraView.xaml 的交互逻辑
    /// </summary>
    public partial class StartPushCameraView : Window
    {
        public StartPushCameraView()
        {
            InitializeComponent();
            this.DataContextChanged += CountDownAction_DataContextChanged;
        }

        private void CountDownAction_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            StartPushCameraViewVModel dc = this.DataContext as StartPushCameraViewVModel;
            if (dc != null)
            {
                // Runs on every DataContext change; a context of another type leaves UIElementView
                // untouched.
                dc.UIElementView = grid;
            }
        }
    }
}
