/*
 * An empty grid window; the constructor only loads its XAML, with no data or behaviour attached.
 */
using MicroLecturerLive.Models.Live;
using System.Windows;
using Common.Log;
namespace MicroLecturerLive.View.Views
{
    /// <summary>
    /// LiveNotJoinUserView.xaml 的交互逻辑
    /// </summary>
    public partial class LiveNotJoinUserView : Window
    {
        public LiveNotJoinUserView()
        {
          
            InitializeComponent();
        }
    }
}
