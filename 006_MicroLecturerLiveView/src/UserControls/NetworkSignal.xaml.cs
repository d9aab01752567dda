/*
 * Turns an integer signal value into a four-bar meter. NetworkSignalValue is a dependency property
 * whose change callback forwards each new value to DrawRectangle, which colors the bars singa1 to
 * singa4 green or gray by threshold. The bars fill from singa1 upward, so a stronger signal lights
 * more of them.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MicroLecturerLive.View.UserControls
{
    /// <summary>
    /// NetworkSignal.xaml 的交互逻辑
    /// </summary>
    public partial class NetworkSignal : UserControl
    {
        public NetworkSignal()
        {
            InitializeComponent();
        }
        /// <summary>
        /// 传入信号值(0-100)
        /// </summary>
        public int NetworkSignalValue
        {
            get { return (int)GetValue(NetworkSignalValueProperty); }
            set { SetValue(NetworkSignalValueProperty, value); }
        }
        /// <summary>
        /// 定义一个传入数据的属性
        /// </summary>
        public static readonly DependencyProperty NetworkSignalValueProperty =
               DependencyProperty.Register("NetworkSignalValue",
               typeof(int), typeof(NetworkSignal),
               new PropertyMetadata(SignalValueChange)
        );
        /// <summary>
        /// Static change callback registered with the dependency property; it gets the control
        /// instance from d and redraws it.
        /// </summary>
        private static void SignalValueChange(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue == e.OldValue)
            {
                return;
            }
            var wifi = d as NetworkSignal;
            wifi.SetNetworkSignalValue(e.NewValue);
        }
        private void SetNetworkSignalValue(object newValue)
        {
            if (newValue == null)
            {
                return;
            }
            DrawRectangle((int)newValue);
        }
        /// <summary>
        /// 90 and up lights four bars, 75 to 89 three, 51 to 74 two, 26 to 50 one, and anything
        /// lower, including negatives, none. Values above 100 still light four. Example: 60 lights
        /// singa1 and singa2 and grays singa3 and singa4. New brushes are created on every redraw.
        /// </summary>
        private void DrawRectangle(int wif)
        {
            if (90 <= wif)
            {
                singa4.Fill = new SolidColorBrush(Colors.LawnGreen);
                singa3.Fill = new SolidColorBrush(Colors.LawnGreen);
                singa2.Fill = new SolidColorBrush(Colors.LawnGreen);
                singa1.Fill = new SolidColorBrush(Colors.LawnGreen);
            }
            else if (75 <= wif && wif < 90)
            {
                singa4.Fill = new SolidColorBrush(Colors.Gray);
                singa3.Fill = new SolidColorBrush(Colors.LawnGreen);
                singa2.Fill = new SolidColorBrush(Colors.LawnGreen);
                singa1.Fill = new SolidColorBrush(Colors.LawnGreen);
            }
            else if (51 <= wif && wif < 75)
            {
                singa4.Fill = new SolidColorBrush(Colors.Gray);
                singa3.Fill = new SolidColorBrush(Colors.Gray);
                singa2.Fill = new SolidColorBrush(Colors.LawnGreen);
                singa1.Fill = new SolidColorBrush(Colors.LawnGreen);
            }
            else if (26 <= wif && wif < 51)
            {
                singa4.Fill = new SolidColorBrush(Colors.Gray);
                singa3.Fill = new SolidColorBrush(Colors.Gray);
                singa2.Fill = new SolidColorBrush(Colors.Gray);
                singa1.Fill = new SolidColorBrush(Colors.LawnGreen);
            }
            else
            {
                singa4.Fill = new SolidColorBrush(Colors.Gray);
                singa3.Fill = new SolidColorBrush(Colors.Gray);
                singa2.Fill = new SolidColorBrush(Colors.Gray);
                singa1.Fill = new SolidColorBrush(Colors.Gray);
            }
        }
    }
}
