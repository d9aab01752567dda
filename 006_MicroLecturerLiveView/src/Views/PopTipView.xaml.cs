/*
 * Only loads its XAML; LiveView supplies the data context and owner and shows it modally.
 */
using System.Windows;

namespace MicroLecturerLive.View.Views
{
    /// <summary>
    /// PopTipView.xaml 的交互逻辑
    /// </summary>
    public partial class PopTipView : Window
    {
        public PopTipView()
        {
            InitializeComponent();
        }
    }

    
}
