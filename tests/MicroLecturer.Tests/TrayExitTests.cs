/*
 * Executes the exit command of a NotifyViewModel built with a null argument while IMUseType is
 * Web. It checks that the command sends the string "exitapp" on MVVM Light's default messenger
 * under the UI logout token, caught by a temporary recipient.
 */
using GalaSoft.MvvmLight.Messaging;
using MicroLecturer.Model;
using MicroLecturer.Model.Common.Enum;
using MicroLecturer.ViewModel;
using Xunit;

namespace MicroLecturer.Tests
{
    public class TrayExitTests
    {
        [Fact]
        public void The_trays_exit_inside_the_whiteboard_closes_the_messenger_as_its_logout_does()
        {
            // RunMode(1): the messenger runs inside the whiteboard, whose own exit stays with the whiteboard.
            CommonDataHelper.IMUseType = IMUseType.Web;
            object sent = null;
            var recipient = new object();
            Messenger.Default.Register<object>(recipient, MessengTokenOfUI.TokenOfUI_Logout, o => sent = o);
            try
            {
                new NotifyViewModel(null).ExitApplicationCommand.Execute(null);
                Assert.Equal("exitapp", sent);
            }
            finally
            {
                // Unregistering in finally takes the recipient off the process-wide
                // Messenger.Default even when the assertion throws, so later tests never run this
                // handler.
                Messenger.Default.Unregister(recipient);
            }
        }
    }
}
