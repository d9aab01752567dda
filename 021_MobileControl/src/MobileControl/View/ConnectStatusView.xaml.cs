/*
 * The plug-in's connection status window: lists the phones connected now and follows the
 * service's PhoneLinkChanged until it is closed.
 */
using System.Windows;

namespace MobileControl.View
{
    internal partial class ConnectStatusView : Window
    {
        public ConnectStatusView(MobileControlService service, string[] phones)
        {
            InitializeComponent();
            ListPhones.ItemsSource = phones;
            service.PhoneLinkChanged += ServiceOnPhoneLinkChanged;
            Closed += (sender, args) => service.PhoneLinkChanged -= ServiceOnPhoneLinkChanged;
        }

        /// <summary>
        /// Raised on the IM or heartbeat thread, so the list is set on the window's own.
        /// </summary>
        private void ServiceOnPhoneLinkChanged(string[] phones)
        {
            Dispatcher.InvokeAsync(() => ListPhones.ItemsSource = phones);
        }
    }
}
