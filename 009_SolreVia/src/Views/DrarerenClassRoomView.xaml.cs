/*
 * Shows a web page in a CefSharp browser window sized to 90% of the primary screen, loading
 * whatever URL the view model publishes. InitDragModel registers a bound object under the name
 * "localJs", through which page script can close the window, report new-version support, or open
 * the attendance or assessment dialogs. When a close hint is requested and the page has reported
 * support, the first close is cancelled and the page's tordenexSubmitClick() is run instead. The
 * window only closes once the page calls CloseWindow. InitDragModel must run before the page uses
 * localJs.
 */
using CefSharp;
using System;
using System.ComponentModel;
using System.Windows;
using Common.CommonLibrary.Extensions;
using CommonLibrary.CefSharp.Handler;
using SolreVia.CefSharpHandler;
using SolreVia.Converter;
using SolreVia.ViewModel;


namespace SolreVia.Views
{
    /// <summary>
    /// DrarerenClassRoomView.xaml 的交互逻辑
    /// </summary>
    public partial class DrarerenClassRoomView : IChangeUrl
    {
        private DrarerenClassRoomBoundObject _boundObject;
        private bool _isClose;

        private DragWindowViewModel _dragModel;

        public DrarerenClassRoomView()
        {
            InitializeComponent();
            this.MaxCoverTaskbarNot();
            Closed += WindowClosed;

            Width = SystemParameters.PrimaryScreenWidth * 0.9;
            Height = SystemParameters.PrimaryScreenHeight * 0.9;
            Browser.LoadHandler = new CefWpfLoadHandler(Browser, LoadingControl, LoadErrorControl,
                LoadErrorControl.BtnRefresh);
            Browser.MenuHandler = new CefMenuHandler();
            Browser.DragHandler = new ForbidDragHandler();
            Browser.WpfKeyboardHandler = new CefSharp.Wpf.Experimental.WpfImeKeyboardHandler(Browser);
            new CefVirtualKeyboardHelper(Browser).Start();
            // 视图模型取得地址后交给浏览器
            DataContextChanged += (sender, e) =>
            {
                if (e.NewValue is DrarerenClassRoomViewModel model)
                    model.PropertyChanged += (o, args) => { if (args.PropertyName == nameof(model.Url)) ChangeUrl(model.Url); };
            };
        }

        public void InitDragModel(DragWindowViewModel dragModel, bool isCloseHint = false)
        {
            _dragModel = dragModel;

            _boundObject = new DrarerenClassRoomBoundObject(Browser, this, isCloseHint, _dragModel);
            // With isAsync true, CefSharp exposes the object's methods to script as calls that
            // return promises.
            Browser.JavascriptObjectRepository.Register("localJs", _boundObject, isAsync: true);
        }

        private void WindowClosed(object sender, EventArgs e)
        {
            _isClose = true;
            // The browser is disposed only if it finished initializing.
            if (Browser.IsBrowserInitialized)
                Browser.Dispose();
        }

        public bool IsH5SupportNewVersion()
        {
            // Returns false until InitDragModel has run and the page has called SupportNewVersion.
            return _boundObject?.IsSupportNewVersion == true;
        }

        public void ChangeUrl(string url)
        {
            // Load requests arriving after the window closed are ignored, since the browser may
            // already be disposed, and so are empty URLs.
            if (_isClose)
                return;
            if (string.IsNullOrEmpty(url))
                return;

            Browser.Load(url);
        }
    }

    internal class DrarerenClassRoomBoundObject
    {
        public bool IsSupportNewVersion { set; get; }

        private readonly IWebBrowser _browser;

        /// <summary>
        /// WebBrowser所在窗体
        /// </summary>
        private readonly Window _window;

        private readonly bool _isCloseHint;
        private bool _isCloseWindow;
        private bool _isBrowserLoad;
        private readonly DragWindowViewModel _dragModel;

        public DrarerenClassRoomBoundObject(IWebBrowser browser, Window window, bool isCloseHint,
            DragWindowViewModel dragModel)
        {
            _browser = browser;
            _window = window;
            _isCloseHint = isCloseHint;
            _dragModel = dragModel;
            _window.Closing += WindowOnClosing;
            _browser.FrameLoadEnd += BrowserOnFrameLoadEnd;
        }

        private void BrowserOnFrameLoadEnd(object sender, FrameLoadEndEventArgs e)
        {
            _isBrowserLoad = true;
            // FrameLoadEnd fires once per frame, so tordenexCode() runs after every frame finishes
            // loading.
            _browser.ExecuteScriptAsync("tordenexCode()");
        }

        private void WindowOnClosing(object sender, CancelEventArgs e)
        {
            if (!_isCloseHint)
                return;

            if (!IsSupportNewVersion)
                return;

            // Example: with a close hint, support reported, the page loaded and CloseWindow not
            // yet called, the close is cancelled and the submit script runs; after CloseWindow
            // sets the flag, the next close goes through.
            var isClose = _isBrowserLoad && !_isCloseWindow;

            if (isClose)
                _browser.ExecuteScriptAsync("tordenexSubmitClick()");

            e.Cancel = isClose;
        }

        public void CloseWindow()
        {
            _isCloseWindow = true;
            // Bound methods are called from a CEF thread, so the close is queued onto the window's
            // dispatcher.
            _window.Dispatcher.InvokeAsync(() => { _window.Close(); });
        }

        public void SupportNewVersion(string version)
        {
            // Any call sets the flag; the version string plays no part.
            IsSupportNewVersion = true;
        }

        public void OpenWindow(string key)
        {
            _window.Dispatcher.InvokeAsync(() =>
            {
                // Only "attendance" and "excitation" open a dialog; any other key does nothing.
                if (key == "attendance")
                {
                    _dragModel.ClassRoomAttendanceModel.Open(null);
                }
                else if (key == "excitation")
                {
                    _dragModel.ClassRoomAssessModel.Open(null);
                }
            });
        }
    }
}
