/*
 * Code-behind for a media element control; the constructor loads its XAML between starting and
 * stopping a Stopwatch, with no other logic.
 */
using System.Diagnostics;
using System.Windows.Controls;

namespace MicroLecturerLive.View.UserControls.LiveClassRoom
{
    /// <summary>
    /// FFmeMediaElement.xaml 的交互逻辑
    /// </summary>
    public partial class FFmeMediaElement : UserControl
    {
        public FFmeMediaElement()
        {
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            InitializeComponent();
            stopwatch.Stop();
        }
    }
}
