/*
 * Code-behind for the download view; the constructor only loads its XAML content.
 */
using System.Windows.Controls;

namespace JaldeLia.Update.Views
{
    /// <summary>
    ///     DownloadControl.xaml 的交互逻辑
    /// </summary>
    public partial class DownloadControl : UserControl
    {
        public DownloadControl()
        {
            InitializeComponent();
        }
    }
}
