/*
 * Code-behind for the new-version view; the constructor only loads its XAML content.
 */
using System.Windows.Controls;

namespace JaldeLia.Update.Views
{
    /// <summary>
    ///     NewVersionControl.xaml 的交互逻辑
    /// </summary>
    public partial class NewVersionControl : UserControl
    {
        public NewVersionControl()
        {
            InitializeComponent();
        }
    }
}
