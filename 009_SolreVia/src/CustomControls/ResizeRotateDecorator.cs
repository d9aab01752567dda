/*
 * Manages a ResizeRotateAdorner for the ContentControl in its DataContext, driven by
 * ShowDecorator. The first true value creates the adorner on the nearest adorner layer, and later
 * changes only toggle its visibility, so the adorner and its chrome are reused. Unloading removes
 * the adorner from the layer and drops the reference, so the next true value builds a new one.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace SolreVia.CustomControls {
    public class ResizeRotateDecorator : Control {
        /// <summary>
        /// Created on first show, and null again after unload.
        /// </summary>
        private Adorner adorner;

        public static readonly DependencyProperty ShowDecoratorProperty = DependencyProperty.Register(
                                                "ShowDecorator", typeof(bool), typeof(ResizeRotateDecorator),
                                         new FrameworkPropertyMetadata(false, ShowDecoratorProperty_Changed));

        public bool ShowDecorator {
            get { return (bool)GetValue(ShowDecoratorProperty); }
            set { SetValue(ShowDecoratorProperty, value); }
        }

        public ResizeRotateDecorator() {
            this.Unloaded += ResizeRotateDecorator_Unloaded;
        }

        private void HideAdorner() {
            if (adorner != null) {
                adorner.Visibility = Visibility.Hidden;
            }
        }

        private void ShowAdorner() {
            if (adorner == null) {
                // Without an adorner layer above this control nothing is created; a later change
                // to true tries again.
                AdornerLayer layer = AdornerLayer.GetAdornerLayer(this);
                if (layer != null) {
                    // DataContext must be the decorated ContentControl, since an Adorner cannot be
                    // built for a null element.
                    ContentControl content = this.DataContext as ContentControl;
                    Panel parent = content.Parent as Panel;

                    adorner = new ResizeRotateAdorner(content);
                    layer.Add(adorner);

                    if (ShowDecorator) {
                        adorner.Visibility = Visibility.Visible;
                    } else {
                        adorner.Visibility = Visibility.Hidden;
                    }
                }
            } else {
                adorner.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Removing the adorner here keeps a detached decorator from leaving a stale adorner on the
        /// layer.
        /// </summary>
        private void ResizeRotateDecorator_Unloaded(object sender, RoutedEventArgs e) {
            if (adorner != null) {
                AdornerLayer layer = AdornerLayer.GetAdornerLayer(this);
                if (layer != null) {
                    layer.Remove(adorner);
                }
                adorner = null;
            }
        }

        private static void ShowDecoratorProperty_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            ResizeRotateDecorator decorator = (ResizeRotateDecorator)d;
            if ((bool)e.NewValue == true) {
                decorator.ShowAdorner();
            } else {
                decorator.HideAdorner();
            }

        }
    }
}
