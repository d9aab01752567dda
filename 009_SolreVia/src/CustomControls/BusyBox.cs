/*
 * A UserControl with a bindable IsActive flag, false by default; the static constructor sets its
 * default style key to BusyBox, so its look comes from a style keyed by that type.
 */
using System.Windows;
using System.Windows.Controls;

namespace SolreVia.CustomControls
{
    public class BusyBox : UserControl
    {
        public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register("IsActive", typeof(bool), typeof(BusyBox), new PropertyMetadata(false));

        static BusyBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(BusyBox), new FrameworkPropertyMetadata(typeof(BusyBox)));
        }

        public bool IsActive
        {
            get { return (bool)GetValue(IsActiveProperty); }
            set { SetValue(IsActiveProperty, value); }
        }
    }
}
