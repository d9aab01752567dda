/*
 * Shows a video tile's two resize buttons only while the mouse is over the tile. Each new
 * DataContext that is a RelayItemViewModel is cached and hides both buttons. The enter and leave
 * handlers then show or hide btn_max and btn_minMax together, and do nothing while the model
 * reports IsMaxDisplay.
 */
using ManageLiteAV;
using Microsoft.Win32;
using MicroLecturerLive.ViewModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace MicroLecturerLive.View.UserControls.LiveClassRoom
{
    /// <summary>
    /// RelayItemControl.xaml 的交互逻辑
    /// </summary>
    public partial class RelayItemControl : UserControl
    {
        /// <summary>
        /// Stays null until a RelayItemViewModel arrives as DataContext, so the mouse handlers do
        /// nothing before then.
        /// </summary>
        private RelayItemViewModel itemModel;
        
        public RelayItemControl()
        {
            InitializeComponent();
            
            this.MouseEnter += RelayItemControl_MouseEnter;
            this.MouseLeave += RelayItemControl_MouseLeave;
            this.DataContextChanged += RelayItemControl_DataContextChanged;
        }

        private void RelayItemControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if(this.DataContext is RelayItemViewModel model)
            {
                itemModel = model;
                
                // Both buttons start hidden for every newly bound model, even if the mouse is
                // already over the tile.
                btn_max.Visibility = Visibility.Collapsed;
                btn_minMax.Visibility = Visibility.Collapsed;
            }
        }

        private void RelayItemControl_MouseLeave(object sender, MouseEventArgs e)
        {
            // While the tile is shown maximised the buttons are left in whatever state they
            // already have.
            if (itemModel != null && itemModel.IsMaxDisplay == false)
            {
                btn_minMax.Visibility = Visibility.Collapsed;
                btn_max.Visibility = Visibility.Collapsed;
            }
        }

        private void RelayItemControl_MouseEnter(object sender, MouseEventArgs e)
        {
            if (itemModel != null && itemModel.IsMaxDisplay == false)
            {
                btn_minMax.Visibility = Visibility.Visible;
                btn_max.Visibility = Visibility.Visible;
            }
        }
    }
}
