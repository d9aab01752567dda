/*
 * Device-check window whose view model does the work: on load it receives the preview grid, and on
 * close it is told to shut down.
 */
using DialogView;
using MicroLecturerLive.IServices;
using MicroLecturerLive.Models.Live;
using MicroLecturerLive.View.Views;
using System;
using System.Windows;
using System.Windows.Controls;
using Common.Log;
using System.Windows.Media.Animation;
using System.Windows.Interop;
using MicroLecturerLive.ViewModel;

namespace MicroLecturerLive.View.Views
{
    /// <summary>
    /// DebugAllDeviceView.xaml 的交互逻辑
    /// </summary>
    public partial class DebugAllDeviceView : Window
    {
        public DebugAllDeviceView()
        {
            InitializeComponent();
            this.Loaded += DebugAllDeviceView_Loaded;
            Closed += DebugAllDeviceView_Closed;
        }

        private void DebugAllDeviceView_Closed(object sender, EventArgs e)
        {
            // Nothing happens if the DataContext is not a DebugAllDeviceVModel, so the model is
            // only told to close when it was set as the DataContext.
            var vm = this.DataContext as DebugAllDeviceVModel;
            vm?.CloseWindow();
        }
        /// <summary>
        /// 窗口初始化后，model获取到ui元素
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DebugAllDeviceView_Loaded(object sender, RoutedEventArgs e)
        {
            // The DataContext must be set before Loaded fires; otherwise the preview grid is never
            // handed over and spokesman1 stays unset.
            var vm = this.DataContext as DebugAllDeviceVModel;
            if (vm != null)
            {
                vm.spokesman1 = this.grd_Preivew;
                
            }
            
           
        }

        /// <summary>
        /// 点击登陆侧的按钮示例
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            
        }
    }
}
