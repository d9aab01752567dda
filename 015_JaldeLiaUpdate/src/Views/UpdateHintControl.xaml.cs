/*
 * Code-behind for the update hint view; the constructor only loads its XAML content.
 */
using System.Windows.Controls;

namespace JaldeLia.Update.Views
{
    /// <summary>
    ///     UpdateHintControl.xaml 的交互逻辑
    /// </summary>
    public partial class UpdateHintControl : UserControl
    {
        public UpdateHintControl()
        {
            InitializeComponent();
        }
    }
}
