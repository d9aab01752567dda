/*
 * Code-behind for the update error view; the constructor only loads its XAML content.
 */
using System.Windows.Controls;

namespace JaldeLia.Update.Views
{
    /// <summary>
    ///     UpdateErrorControl.xaml 的交互逻辑
    /// </summary>
    public partial class UpdateErrorControl : UserControl
    {
        public UpdateErrorControl()
        {
            InitializeComponent();
        }
    }
}
