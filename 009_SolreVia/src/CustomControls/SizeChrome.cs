/*
 * Control with no logic of its own, drawn solely by a default style keyed to its type.
 */
using System.Windows;
using System.Windows.Controls;

namespace SolreVia.CustomControls
{
    public class SizeChrome : Control
    {
        static SizeChrome()
        {

            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(SizeChrome), new FrameworkPropertyMetadata(typeof(SizeChrome)));
        }
    }
}
