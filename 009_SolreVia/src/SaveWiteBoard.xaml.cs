/*
 * Toggles between the save-to-cloud and save-to-local panels. Each button selects itself and shows
 * its own panel, and it deselects the other button and hides the other panel. After either click,
 * exactly one panel is visible.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace SolreVia
{
    /// <summary>
    /// 电子白板存储窗口
    /// </summary>
    public partial class SaveWiteBoard : Window
    {
        public SaveWiteBoard()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Hidden rather than Collapsed keeps the other panel's layout space reserved.
        /// </summary>
        private void BtnUploadToCloud_Click(object sender, RoutedEventArgs e)
        {
            this.BtnUploadToCloud.IsSelect = true;
            this.PanelSaveToClound.Visibility = Visibility.Visible;
            this.BtnUploadToLocal.IsSelect = false;
            this.PanelSaveToLocal.Visibility = Visibility.Hidden;
        }

        private void BtnUploadToLocal_Click(object sender, RoutedEventArgs e)
        {
            this.BtnUploadToCloud.IsSelect = false;
            this.PanelSaveToClound.Visibility = Visibility.Hidden;
            this.BtnUploadToLocal.IsSelect = true;
            this.PanelSaveToLocal.Visibility = Visibility.Visible;
        }
    }
}
