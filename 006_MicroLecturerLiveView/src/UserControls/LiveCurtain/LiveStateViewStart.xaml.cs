/*
 * Code-behind for the curtain view shown at start; the constructor only loads its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace MicroLecturerLive.View.UserControls.LiveCurtain
{
    /// <summary>
    /// LiveStateViewStart.xaml 的交互逻辑
    /// </summary>
    public partial class LiveStateViewStart : UserControl
    {
        public LiveStateViewStart()
        {
            InitializeComponent();
        }
    }
}
