/*
 * Application class for the WPF client; its constructor performs no setup.
 */
using System.Windows;

namespace MicroLecturerLive.View
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public App()
        {

        }
    }
}
