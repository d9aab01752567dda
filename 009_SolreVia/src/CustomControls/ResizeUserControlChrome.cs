/*
 * Control with no behaviour of its own, drawn entirely by a default style keyed to its type.
 */
using System.Windows;
using System.Windows.Controls;

namespace SolreVia.CustomControls
{
    public class ResizeUserControlChrome : Control
    {
        static ResizeUserControlChrome()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ResizeUserControlChrome), new FrameworkPropertyMetadata(typeof(ResizeUserControlChrome)));
        }
    }
}
