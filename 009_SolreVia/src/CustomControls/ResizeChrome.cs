/*
 * A control with no logic of its own; its look comes from the default style keyed to its type.
 */
using System.Windows;
using System.Windows.Controls;

namespace SolreVia.CustomControls {
    public class ResizeChrome : Control {
        static ResizeChrome() {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ResizeChrome), new FrameworkPropertyMetadata(typeof(ResizeChrome)));
        }
        public ResizeChrome() {

        }
    }
}
