/*
 * Binds the viewer playback panel to LiveClassRoomVModel. It passes the media element and the
 * Windows Forms player's native window handle to the view model. It then registers LoadingChnaged
 * so the player can hide the WPF video layer while loading.
 */
using MicroLecturerLive.ViewModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace MicroLecturerLive.View.UserControls.LiveClassRoom
{
    /// <summary>
    /// UserPullPalyControl.xaml 的交互逻辑
    /// </summary>
    public partial class UserPullPalyControl : UserControl
    {
        public UserPullPalyControl()
        {
            InitializeComponent();

            this.DataContextChanged += UserPullPalyControl_DataContextChanged;
        }

        private void UserPullPalyControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.DataContext is LiveClassRoomVModel model)
            {
                model.User_FFmeMediaElement = MediaControl.ffme_Media;
                // The player is given the raw window handle of the hosted Windows Forms control to
                // render into, not a WPF element.
                model.UserPlayer.TXLivePlayer = winfrom_palyer.Handle;
                model.UserPlayer.LoadingChange = LoadingChnaged;
            }
        }

        private void LoadingChnaged(bool obj)
        {
            // Dispatcher.Invoke runs the change on the control's UI thread, so the player may
            // raise this callback from any thread.
            Dispatcher.Invoke(() =>
            {
                // True means loading: videoPlayer is collapsed while loading and shown again once
                // loading ends.
                if (obj)
                {
                    videoPlayer.Visibility = Visibility.Collapsed;
                }
                else
                {
                    videoPlayer.Visibility = Visibility.Visible;
                }
            });
        }

        private void Winfrom_palyer_MouseDoubleClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
        }
    }
}
