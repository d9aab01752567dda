/*
 * A WPF user control that replays its "SbShow" storyboard whenever its CursorStatus dependency
 * property changes. The storyboard is looked up from the control's resources in the Loaded
 * handler, so a status change that arrives before Loaded finds no storyboard and plays nothing.
 */
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Media.Animation;
using SolreVia.Enum;

namespace SolreVia.UserControls
{
    /// <summary>
    /// BubbleControl.xaml 的交互逻辑
    /// </summary>
    public partial class BubbleControl
    {
        public BubbleControl()
        {
            InitializeComponent();
            // The storyboard lookup waits for the Loaded event; until then _sbShow is null and
            // ChangeCursorStatus does nothing.
            Loaded += OnLoaded;
        }

        #region Storyboard

        private Storyboard _sbShow;

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            _sbShow = Resources["SbShow"] as Storyboard;
        }

        #endregion


        #region Dp

        /// <summary>
        /// WPF calls the change callback only when the value actually changes, so setting the same
        /// status twice does not replay the animation.
        /// </summary>
        public static readonly DependencyProperty CursorStatusProperty =
            DependencyProperty.Register("CursorStatus", typeof(CursorStatus), typeof(BubbleControl),
                new PropertyMetadata(CursorStatus.Cursor,
                    new PropertyChangedCallback(CursorStatusPropertyChangedCallback)));

        public CursorStatus CursorStatus
        {
            get => (CursorStatus)GetValue(CursorStatusProperty);
            set => SetValue(CursorStatusProperty, value);
        }

        private static void CursorStatusPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is BubbleControl control))
            {
                return;
            }

            control.ChangeCursorStatus();
        }

        private void ChangeCursorStatus()
        {
            // Stopping first makes the animation start again from the beginning, even if an
            // earlier run is still playing.
            _sbShow?.Stop();
            _sbShow?.Begin(this);
        }

        #endregion
    }
}
