/*
 * Code-behind for the player control; the constructor only loads its XAML, so its behaviour comes
 * from markup and bindings.
 */
using MicroLecturerLive.ViewModel;
using System.Windows.Controls;
using System.Windows.Threading;

namespace MicroLecturerLive.View.UserControls.LiveClassRoom
{
    /// <summary>
    /// FFmePlayer.xaml 的交互逻辑
    /// </summary>
    public partial class FFmePlayer : UserControl
    {
        public FFmePlayer()
        {
            InitializeComponent();
        }
    }
}
