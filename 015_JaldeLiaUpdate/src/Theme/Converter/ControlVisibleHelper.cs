using System.Windows;

namespace JaldeLia.Update.Theme.Converter
{
    public class ControlVisibleHelper
    {
        public static void SetCloseVisibility(DependencyObject element, Visibility value)
        {
            element.SetValue(CloseVisibilityProperty, value);
        }

        public static Visibility GetCloseVisibility(DependencyObject element)
        {
            return (Visibility)element.GetValue(CloseVisibilityProperty);
        }


        // Using a DependencyProperty as the backing store for CloseVisibility.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty CloseVisibilityProperty =
            DependencyProperty.RegisterAttached("CloseVisibility", typeof(Visibility), typeof(ControlVisibleHelper), new PropertyMetadata(Visibility.Visible));
    }
}
