/*
 * A ContentControl with a bindable IsStartResize flag, false by default, whose default style is
 * keyed by its own type.
 */
using System.Windows;
using System.Windows.Controls;

namespace SolreVia.CustomControls
{
    public class ContentControlEx : ContentControl
    {

        /// <summary>
        /// The field is named IsIsStartResizeProperty but registers IsStartResize, the name that
        /// matches the wrapper below and that XAML uses.
        /// </summary>
        public static readonly DependencyProperty IsIsStartResizeProperty = DependencyProperty.Register("IsStartResize", typeof(bool), typeof(ContentControlEx), new PropertyMetadata(false));
        static ContentControlEx()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ContentControlEx), new FrameworkPropertyMetadata(typeof(ContentControlEx)));
        }

        public bool IsStartResize
        {
            get { return (bool)GetValue(IsIsStartResizeProperty); }
            set { SetValue(IsIsStartResizeProperty, value); }
        }
    }
}
