/*
 * Code-behind for a status window docked at the right edge of the primary screen that animates two
 * count labels when told the counts changed. The constructor registers a Messenger handler for the
 * number-change token, and closing the window unregisters it. Window_Loaded creates the shared
 * storyboard and positions the window. Each change message fades the labels in, holds them, then
 * fades them out, and scrolling the grid passes the scroll offset to the view model's command.
 */
using Common.CommonLibrary.Extensions;
using Common.CommonLibrary.FunctionControl;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using RalneNix.Models;
using RalneNix.ViewModels;

namespace RalneNix.Views
{
    /// <summary>
    /// QaStatusView.xaml 的交互逻辑
    /// </summary>
    public partial class QaStatusView : Window
    {
        private readonly FunctionEntityManager _manager;
        public QaStatusView(FunctionEntityManager manager)
        {
            _manager = manager;
            InitializeComponent();
            this.MaxCoverTaskbarNot();
            InitMessage();
            this.Closed += OnClosed;
        }

        private void OnClosed(object sender, EventArgs e)
        {
            Messenger.Default.Unregister(this);
        }

        /// <summary>
        /// The storyboard only exists from this point on, and the change handler calls Begin on it,
        /// so change messages are expected to arrive after the window has loaded.
        /// </summary>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            _sb = new Storyboard();

            SetWinPosition();
        }

        private void InitMessage()
        {
            Messenger.Default.Register<object>(this, MessengTokenOfQaUI.ShowQaStatusNumberChange, ShowQaStatusNumberChange, false);
        }

        public void ReceiveQaEventInfo(QaEventInfo info)
        {
            if (info.Key == "GetWindow")
            {
                info.GetWindow(this);
            }
        }

        private void btnClosePop_Click(object sender, RoutedEventArgs e)
        {
            StudentListPop.IsOpen = false;
        }

        /// <summary>
        /// Both fade helpers append to this one storyboard, so it is cleared before each phase to
        /// hold only that phase's animations.
        /// </summary>
        Storyboard _sb;
        /// <summary>
        /// The fade-in runs for 200 ms and the labels stay visible until 800 ms after it starts.
        /// The 200 ms fade-out then begins.
        /// </summary>
        private async void ShowQaStatusNumberChange(object obj)
        {
            if (_sb != null) _sb.Children.Clear();
            SetUiItemFadeInAnimation(this.DeleteNum);
            SetUiItemFadeInAnimation(this.AddNum);
            _sb.Begin();
            await System.Threading.Tasks.Task.Delay(800);
            if (_sb != null) _sb.Children.Clear();
            SetUiItemFadeOutAnimation(this.DeleteNum);
            SetUiItemFadeOutAnimation(this.AddNum);
            _sb.Begin();
        }

        /// <summary>
        /// Elements that are not TextBlocks get no animation. Opacity goes from 0 to 1 while
        /// Canvas.Top goes from 12 to 6, so the label rises 6 units as it appears.
        /// </summary>
        private void SetUiItemFadeInAnimation(UIElement uIElement)
        {
            if (!(uIElement is TextBlock))
            {
                return;
            }
            DoubleAnimation doubleAnimation = new DoubleAnimation
            {
                From = new double?(0.0),
                To = new double?(1.0),
                Duration = TimeSpan.FromMilliseconds(200.0)
            };
            _sb.Children.Add(doubleAnimation);
            Storyboard.SetTarget(doubleAnimation, uIElement);
            Storyboard.SetTargetProperty(doubleAnimation, new PropertyPath(UIElement.OpacityProperty));
            DoubleAnimation doubleAnimation2 = new DoubleAnimation
            {
                From = new double?(12.0),
                To = new double?(6.0),
                Duration = TimeSpan.FromMilliseconds(200.0)
            };
            _sb.Children.Add(doubleAnimation2);
            Storyboard.SetTarget(doubleAnimation2, uIElement);
            Storyboard.SetTargetProperty(doubleAnimation2, new PropertyPath(Canvas.TopProperty));
        }

        /// <summary>
        /// Reverse of the fade-in: opacity goes from 1 to 0 and Canvas.Top from 6 to 0, so the
        /// label rises another 6 units while it disappears.
        /// </summary>
        private void SetUiItemFadeOutAnimation(UIElement uIElement)
        {
            if (!(uIElement is TextBlock))
            {
                return;
            }
            DoubleAnimation doubleAnimation = new DoubleAnimation
            {
                From = new double?(1.0),
                To = new double?(0.0),
                Duration = TimeSpan.FromMilliseconds(200.0)
            };
            _sb.Children.Add(doubleAnimation);
            Storyboard.SetTarget(doubleAnimation, uIElement);
            Storyboard.SetTargetProperty(doubleAnimation, new PropertyPath(UIElement.OpacityProperty));
            DoubleAnimation doubleAnimation2 = new DoubleAnimation
            {
                From = new double?(6.0),
                To = new double?(0.0),
                Duration = TimeSpan.FromMilliseconds(200.0)
            };
            _sb.Children.Add(doubleAnimation2);
            Storyboard.SetTarget(doubleAnimation2, uIElement);
            Storyboard.SetTargetProperty(doubleAnimation2, new PropertyPath(Canvas.TopProperty));
        }

        private void DataGrid_ScrollChanged(object sender, System.Windows.Controls.ScrollChangedEventArgs e)
        {
            // Offsets below 1, meaning the top of the list, are ignored. Otherwise the offset is
            // truncated, so 3.7 is sent as 3. Nothing happens if the DataContext is not a
            // QaStatusViewModel or has no command.
            if (e.VerticalOffset >= 1)
            {
                QaStatusViewModel qaStatus = this.DataContext as QaStatusViewModel;
                qaStatus?.CommandMouseWheel?.Execute((int)e.VerticalOffset);
            }
        }

        private void SetWinPosition()
        {
            // The right edge sits flush with the screen and the window is centred vertically: a
            // 300 by 600 window on a 1920 by 1080 screen gets Left 1620 and Top 240.
            Left = SystemParameters.PrimaryScreenWidth - this.ActualWidth;
            Top = (SystemParameters.PrimaryScreenHeight - this.ActualHeight) / 2;
        }
    }
}
