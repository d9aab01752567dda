/*
 * A conversation list control whose code-behind only loads its XAML layout.
 */
namespace MicroLecturer.Views.UserControls
{
    using MicroLecturer.ViewModel.UserControlViewModel;
    using System.Windows.Controls;

    public partial class MessageConvList : UserControl
    {
        public MessageConvList()
        {
            InitializeComponent();
        }

    }
}
