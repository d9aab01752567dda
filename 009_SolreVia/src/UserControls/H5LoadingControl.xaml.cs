/*
 * Keeps the inner Img element's visibility in step with the control: a handler hooked up in the
 * constructor copies this control's Visibility to Img whenever IsVisibleChanged fires.
 */
using System.Windows;
using System.Windows.Controls;


namespace SolreVia.UserControls
{
    /// <summary>
    /// H5LoadingControl.xaml 的交互逻辑
    /// </summary>
    public partial class H5LoadingControl : UserControl
    {
        public H5LoadingControl()
        {
            InitializeComponent();
            this.IsVisibleChanged += LoadIsVisibleChanged;
        }
        private void LoadIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Img.Visibility = this.Visibility;
        }

    }
}
