// Stand-in for HelixToolkit.Wpf.SharpDX (DirectX renderer): the effects manager bound to a graphics adapter and the
// screen-duplication viewport with its model; they keep their settings and render nothing.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://helix-toolkit.org/wpf/SharpDX", "HelixToolkit.Wpf.SharpDX")]

namespace HelixToolkit.Wpf.SharpDX
{
    public interface IEffectsManager
    {
        int AdapterIndex { get; }
    }

    public class DefaultEffectsManager : IEffectsManager
    {
        /// <summary>
        /// The adapter index is only stored; no Direct3D device is made for it, unlike Helix's
        /// DefaultEffectsManager.
        /// </summary>
        public DefaultEffectsManager(int adapterIndex)
        {
            AdapterIndex = adapterIndex;
        }

        public int AdapterIndex { get; }
    }

    [ContentProperty("Items")]
    public class ScreenDuplicationViewport3DX : Control
    {
        public static readonly DependencyProperty EffectsManagerProperty = DependencyProperty.Register("EffectsManager", typeof(IEffectsManager), typeof(ScreenDuplicationViewport3DX));
        public static readonly DependencyProperty DisplayIndexProperty = DependencyProperty.Register("DisplayIndex", typeof(int), typeof(ScreenDuplicationViewport3DX));

        public IEffectsManager EffectsManager
        {
            get { return (IEffectsManager)GetValue(EffectsManagerProperty); }
            set { SetValue(EffectsManagerProperty, value); }
        }

        public int DisplayIndex
        {
            get { return (int)GetValue(DisplayIndexProperty); }
            set { SetValue(DisplayIndexProperty, value); }
        }

        public List<ScreenDuplicationModel> Items { get; } = new List<ScreenDuplicationModel>();
    }

    public class ScreenDuplicationModel : FrameworkElement
    {
        public static readonly DependencyProperty IsRenderingProperty = DependencyProperty.Register("IsRendering", typeof(bool), typeof(ScreenDuplicationModel), new PropertyMetadata(true));

        public bool IsRendering
        {
            get { return (bool)GetValue(IsRenderingProperty); }
            set { SetValue(IsRenderingProperty, value); }
        }
    }
}
