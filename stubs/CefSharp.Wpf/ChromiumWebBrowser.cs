// Stand-in for CefSharp (Chromium browser): the WPF browser control; it keeps its address, handlers and bound objects, renders nothing
// and never initialises a browser, so no load event is raised.
using System;
using System.Windows;
using System.Windows.Controls;
using CefSharp.Enums;
using CefSharp.Internals;

namespace CefSharp.Wpf
{
    public class ChromiumWebBrowser : Control, IWebBrowser
    {
        public static readonly DependencyProperty AddressProperty =
            DependencyProperty.Register(nameof(Address), typeof(string), typeof(ChromiumWebBrowser));

        public string Address
        {
            get => (string)GetValue(AddressProperty);
            set => SetValue(AddressProperty, value);
        }

        /// <summary>
        /// Stays false here, because no browser is ever created; in CefSharp it turns true once the
        /// underlying browser exists.
        /// </summary>
        public bool IsBrowserInitialized => false;

        public IJavascriptObjectRepository JavascriptObjectRepository { get; } = new JavascriptObjectRepository();

        public IRequestHandler RequestHandler { get; set; }
        public IContextMenuHandler MenuHandler { get; set; }
        public IDialogHandler DialogHandler { get; set; }
        public IDragHandler DragHandler { get; set; }
        public IKeyboardHandler KeyboardHandler { get; set; }
        public ILoadHandler LoadHandler { get; set; }
        public IWpfKeyboardHandler WpfKeyboardHandler { get; set; }

        public event EventHandler<FrameLoadStartEventArgs> FrameLoadStart;
        public event EventHandler<FrameLoadEndEventArgs> FrameLoadEnd;
        public event EventHandler<LoadErrorEventArgs> LoadError;
        public event EventHandler<LoadingStateChangedEventArgs> LoadingStateChanged;
        public event DependencyPropertyChangedEventHandler IsBrowserInitializedChanged;
        public event EventHandler<VirtualKeyboardRequestedEventArgs> VirtualKeyboardRequested;

        /// <summary>
        /// Only stores the address here; in CefSharp, setting the address also navigates the
        /// browser to it.
        /// </summary>
        public void Load(string url)
        {
            Address = url;
        }

        public void Reload()
        {
        }

        /// <summary>The underlying browser: none exists here.</summary>
        public IBrowser GetBrowser() => null;

        public IBrowserHost GetBrowserHost() => null;

        /// <summary>
        /// Releases nothing here; CefSharp's Dispose closes the browser and frees what it holds.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public interface IWpfKeyboardHandler
    {
    }

    public class VirtualKeyboardRequestedEventArgs : EventArgs
    {
        public VirtualKeyboardRequestedEventArgs(TextInputMode inputMode) => TextInputMode = inputMode;
        public TextInputMode TextInputMode { get; }
    }
}

namespace CefSharp.Wpf.Experimental
{
    public class WpfImeKeyboardHandler : IWpfKeyboardHandler
    {
        public WpfImeKeyboardHandler(ChromiumWebBrowser owner)
        {
        }
    }
}
