/*
 * A message notification list in which clicking a row's button selects that conversation in the
 * view model and broadcasts its ConvId to other parts of the app.
 */
namespace MicroLecturer.Views.UserControls
{
    using Common.CustomControls;
    using GalaSoft.MvvmLight.Messaging;
    using MicroLecturer.Model;
    using MicroLecturer.Model.Notify;
    using MicroLecturer.ViewModel.UserControlViewModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    public partial class MessageNotifyListControl : UserControl
    {
		public MessageNotifyListControl() {
            this.InitializeComponent();
		}

        private void ListViewItemButton_Click(object sender, RoutedEventArgs e)
        {
            // The button inherits the row's item as its DataContext, which gives the conversation
            // that was clicked.
            NotifyConvItemVo dataContext = (sender as Button).DataContext as NotifyConvItemVo;
            MessageNotifyListViewModel viewModel = base.DataContext as MessageNotifyListViewModel;
            // If the control's DataContext is not a MessageNotifyListViewModel, the click changes
            // nothing and no message is sent.
            if (viewModel != null)
            {
                viewModel.SelectedConvVO = dataContext;
                // The selection is stored first, so a receiver of NotifyConvSelected that reads
                // SelectedConvVO sees the new conversation.
                Messenger.Default.Send<string>(dataContext.ConvId, MessengTokenOfUI.NotifyConvSelected);
            }
        }

        private void convlist_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void convlist_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }
    }
}
