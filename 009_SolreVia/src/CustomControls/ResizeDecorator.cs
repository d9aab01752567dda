/*
 * Shows a resize-only adorner for the ContentControl in its DataContext, driven by ShowDecorator.
 * Turning ShowDecorator on creates the adorner once and makes it visible, and turning it off only
 * hides it. Unloading removes the adorner, so a later load builds a new one.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace SolreVia.CustomControls
{
    /// <summary>
    /// 视频、文字的拉伸框：与 ResizeRotateDecorator 相同，但只用 ResizeAdorner（不旋转）
    /// </summary>
    public class ResizeDecorator : Control
    {
        private Adorner adorner;

        public static readonly DependencyProperty ShowDecoratorProperty = DependencyProperty.Register(
            "ShowDecorator", typeof(bool), typeof(ResizeDecorator), new FrameworkPropertyMetadata(false, ShowDecoratorProperty_Changed));

        public bool ShowDecorator
        {
            get { return (bool)GetValue(ShowDecoratorProperty); }
            set { SetValue(ShowDecoratorProperty, value); }
        }

        public ResizeDecorator()
        {
            Unloaded += ResizeDecorator_Unloaded;
        }

        private void ShowAdorner()
        {
            // The adorner is created lazily because an adorner layer may not be found yet. If none
            // is found, nothing shows, and the next change to true tries again.
            if (adorner == null)
            {
                AdornerLayer layer = AdornerLayer.GetAdornerLayer(this);
                if (layer != null)
                {
                    // If DataContext is not a ContentControl, null is passed.
                    adorner = new ResizeAdorner(DataContext as ContentControl);
                    layer.Add(adorner);
                }
            }
            if (adorner != null)
            {
                adorner.Visibility = ShowDecorator ? Visibility.Visible : Visibility.Hidden;
            }
        }

        private void ResizeDecorator_Unloaded(object sender, RoutedEventArgs e)
        {
            if (adorner != null)
            {
                AdornerLayer.GetAdornerLayer(this)?.Remove(adorner);
                adorner = null;
            }
        }

        private static void ShowDecoratorProperty_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ResizeDecorator decorator = (ResizeDecorator)d;
            if ((bool)e.NewValue)
            {
                decorator.ShowAdorner();
            }
            else if (decorator.adorner != null)
            {
                decorator.adorner.Visibility = Visibility.Hidden;
            }
        }
    }
}
