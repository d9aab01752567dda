/*
 * Code-behind for the version-check view; the constructor only loads its XAML content.
 */
using System.Windows.Controls;

namespace JaldeLia.Update.Views
{
    /// <summary>
    ///     CheckVersionControl.xaml 的交互逻辑
    /// </summary>
    public partial class CheckVersionControl : UserControl
    {
        public CheckVersionControl()
        {
            InitializeComponent();
        }
    }
}
