/*
 * A control with no logic of its own; its appearance comes from the default style keyed by its
 * type.
 */
using System.Windows;
using System.Windows.Controls;

namespace SolreVia.CustomControls {
    public class ResizeRotateChrome : Control {
        static ResizeRotateChrome() {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ResizeRotateChrome), new FrameworkPropertyMetadata(typeof(ResizeRotateChrome)));
        }

        public ResizeRotateChrome() {}
        
    }
}
