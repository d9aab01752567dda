/*
 * Code-behind for the unzip view; the constructor only loads its XAML content.
 */
using System.Windows.Controls;

namespace JaldeLia.Update.Views
{
    /// <summary>
    ///     UnzipControl.xaml 的交互逻辑
    /// </summary>
    public partial class UnzipControl : UserControl
    {
        public UnzipControl()
        {
            InitializeComponent();
        }
    }
}
