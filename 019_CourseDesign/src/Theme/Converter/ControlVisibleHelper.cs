/*
 * Declares three attached Visibility properties named CloseVisibility, MaxVisibility and
 * MinVisibility, each defaulting to Visible, that XAML can set on any element and styles or
 * templates can read. Each property has the static Get/Set pair that WPF requires, with method
 * names matching the registered names, so the XAML parser can find them. The accessors read and
 * write the element's own property store, so each element keeps its own values.
 */
using System.Windows;

namespace CourseDesign.Theme.Converter
{
    public class ControlVisibleHelper
    {
        /// <summary>
        /// The string name, the Visibility type and the owner type here must match the accessor
        /// names below, or XAML cannot set the property.
        /// </summary>
        public static readonly DependencyProperty CloseVisibilityProperty = DependencyProperty.RegisterAttached(
            "CloseVisibility", typeof(Visibility), typeof(ControlVisibleHelper), new PropertyMetadata(Visibility.Visible));

        public static readonly DependencyProperty MaxVisibilityProperty = DependencyProperty.RegisterAttached(
            "MaxVisibility", typeof(Visibility), typeof(ControlVisibleHelper), new PropertyMetadata(Visibility.Visible));

        public static readonly DependencyProperty MinVisibilityProperty = DependencyProperty.RegisterAttached(
            "MinVisibility", typeof(Visibility), typeof(ControlVisibleHelper), new PropertyMetadata(Visibility.Visible));

        /// <summary>
        /// Any element can be passed, not only windows; a null element throws when SetValue is
        /// called.
        /// </summary>
        public static void SetCloseVisibility( DependencyObject element, Visibility value)
        {
            element.SetValue(CloseVisibilityProperty, value);
        }

        public static Visibility GetCloseVisibility(DependencyObject element)
        {
            return (Visibility)element.GetValue(CloseVisibilityProperty);
        }

        public static void SetMaxVisibility(DependencyObject element, Visibility value)
        {
            element.SetValue(MaxVisibilityProperty, value);
        }

        public static Visibility GetMaxVisibility(DependencyObject element)
        {
            return (Visibility)element.GetValue(MaxVisibilityProperty);
        }

        public static void SetMinVisibility(DependencyObject element, Visibility value)
        {
            element.SetValue(MinVisibilityProperty, value);
        }

        public static Visibility GetMinVisibility(DependencyObject element)
        {
            return (Visibility)element.GetValue(MinVisibilityProperty);
        }
    }
}
