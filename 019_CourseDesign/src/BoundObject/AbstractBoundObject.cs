/*
 * Base class for objects that page JavaScript inside a CefSharp WPF browser calls into.
 * InitBrowser ties one window to one browser: it points the browser at the subclass's Url,
 * installs handlers, registers this instance as "localJs" and makes the subclass's view model the
 * window's data context. Each method exposed to script takes a JSON options string and a
 * JavaScript callback, and answers through NotifySuccess or NotifyFail. OpenWindow reads a request
 * type from the options and does one of three things: it opens an http or https address outside
 * the app, forwards the request to another top-level window through LinkHelper, or passes it to
 * SelfOpenWindow. GetCache and SetCache store key/value strings through CourseDesignCache.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using CefSharp;
using CefSharp.Wpf;
using CefSharp.Wpf.Experimental;
using CourseDesign.Common;
using CourseDesign.Common.Json;
using CourseDesign.Handler;
using CommonLibrary.CefSharp.Handler;
using CourseDesign.Model;
using Log.Common;
using Mvvm.Common;
using Mvvm.Common.WindowExtensions;
using Newtonsoft.Json;

namespace CourseDesign.BoundObject
{
    /// <summary>
    /// Subclasses supply Url and GetModel. InitBrowser must run before any script-facing method,
    /// because _window and _browser are only assigned there.
    /// </summary>
    public abstract class AbstractBoundObject
    {
        protected readonly LoginInfo _loginInfo;
        private readonly IRequestHandler _requestHandler;
        protected readonly ILog _log;

        /// <summary>
        /// Both stay null until InitBrowser assigns them, and are not reassigned afterwards.
        /// </summary>
        protected ChromiumWebBrowser _browser;
        protected System.Windows.Window _window;

        protected abstract string Url { get; }

        protected AbstractBoundObject(LoginInfo loginInfo, IRequestHandler requestHandler, ILog log)
        {
            _loginInfo = loginInfo;
            _requestHandler = requestHandler;
            _log = log;
        }

        public void InitBrowser(System.Windows.Window window, ChromiumWebBrowser browser)
        {
            _window = window;
            _browser = browser;
            _browser.Address = Url;
            _browser.RequestHandler = _requestHandler;
            _browser.MenuHandler = new ClearMenuHandler();
            _browser.DialogHandler = new DialogHandel(window);
            _browser.DragHandler = new ForbidDragHandler();
            _browser.WpfKeyboardHandler = new WpfImeKeyboardHandler(browser);
            new CefVirtualKeyboardHelper(_browser).Start();
            // Script reaches the public methods of this instance under the name "localJs". With
            // the async flag set, results reach the page only through the IJavascriptCallback
            // argument each method receives.
            _browser.JavascriptObjectRepository.Register("localJs", this, true, BindingOptions.DefaultBinder);

            // Closing the window disposes the browser.
            window.Closed += WindowOnClosed;

            // GetModel runs once per InitBrowser call. The same instance is used as DataContext
            // and passed to RegisterContext.
            var viewModel = GetModel();
            window.DataContext = viewModel;
            window.RegisterContext(viewModel);
        }

        private void WindowOnClosed(object sender, EventArgs e)
        {
            // If the window closes before the underlying browser has been created, Dispose is not
            // called.
            if (_browser.IsBrowserInitialized)
            {
                _browser.Dispose();
            }
        }

        protected abstract IViewModel GetModel();

        public virtual void CloseWindow(string options, IJavascriptCallback callback)
        {
            // Script calls arrive off the UI thread, so Close is marshalled to the window's
            // dispatcher. Invoke waits until the window has closed.
            _window.Dispatcher.Invoke(() =>
                                      {
                                          _window.Close();
                                      });
        }

        public virtual void OpenWindow(string options, IJavascriptCallback callback)
        {
            var param = options.JsonFromString<OpenWindowParam>();
            // When the options cannot be turned into an OpenWindowParam, the failure is reported
            // and nothing is opened.
            if (param == null)
            {
                callback.NotifyFail(msg: "打开失败，参数错误");

                return;
            }

            try
            {
                // The "type" string is matched against the Description attributes of
                // OpenWindowType. For example, {"type":"exam", ...} selects Exam, and an
                // unrecognised string ends in the catch block below.
                switch (param.Type)
                {
                    case OpenWindowType.Browser:
                        Uri browserUri;
                        if (!Uri.TryCreate(param.Url, UriKind.Absolute, out browserUri) ||
                            (browserUri.Scheme != Uri.UriSchemeHttp && browserUri.Scheme != Uri.UriSchemeHttps))
                            throw new ArgumentException("url");
                        Process.Start(param.Url);
                        break;
                    case OpenWindowType.Native:
                        // Data is an untyped object, so it is reserialised into OpenWindowData. In
                        // the private overload, only the LiveEnter key sends anything.
                        OpenWindow(param, param.Data.JsonFromObject<OpenWindowData>(), param.Url);
                        break;
                    case OpenWindowType.Self:
                        SelfOpenWindow(param.Data.JsonFromObject<OpenWindowData>());
                        break;
                    case OpenWindowType.Assignment:
                    case OpenWindowType.Exam:
                        // Assignment and Exam both forward the whole request, serialised back to
                        // JSON.
                        OpenCourseTest(param);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
                // Success is reported whenever the chosen branch does not throw. This includes the
                // case where LinkHelper finds no target window, because that case returns
                // silently.
                callback.NotifySuccess(msg: "打开成功");
            }
            catch (Exception e)
            {
                _log.Error(e);
                callback.NotifyFail(msg: "打开失败");
            }
        }

        /// <summary>
        /// Does nothing by default. Requests of type "self" have an effect only in subclasses that
        /// override this.
        /// </summary>
        protected virtual void SelfOpenWindow(OpenWindowData data)
        {
        }

        public virtual void GetUserInfo(string options, IJavascriptCallback callback)
        {
            callback.NotifySuccess(_loginInfo.LoginObject);
        }

        public virtual void GetCache(string options, IJavascriptCallback callback)
        {
            // Only Key is taken from the options. The reply is the stored entry, or an entry with
            // just that Key when nothing is stored.
            var courseDesignCacheInfo = options.JsonFromString<CourseDesignCacheInfo>();

            courseDesignCacheInfo = new CourseDesignCache().GetCache(courseDesignCacheInfo.Key);

            callback.NotifySuccess(courseDesignCacheInfo);
        }

        public virtual void SetCache(string options, IJavascriptCallback callback)
        {
            try
            {
                var courseDesignCacheInfo = options.JsonFromString<CourseDesignCacheInfo>();
                // Any entry already stored under the same key is replaced.
                new CourseDesignCache().SetCache(courseDesignCacheInfo);
                callback.NotifySuccess(msg: "设置成功");
            }
            catch (Exception e)
            {
                _log.Error(e);
                callback.NotifyFail(msg: "设置失败");
            }
        }

        private void OpenCourseTest(OpenWindowParam param)
        {
            LinkHelper.SendMessage(param.JsonToString());
        }

        private void OpenWindow(OpenWindowParam param, OpenWindowData data, string url)
        {
            if (data.Key == OpenWindowDataKey.LiveEnter)
            {
                LinkHelper.SendMessage(param.JsonToString());
            }
        }

        /// <summary>
        /// The Description strings are the values used in JSON, for example "live-enter" for
        /// LiveEnter.
        /// </summary>
        public enum OpenWindowDataKey
        {
            [Description("courseDesign")]
            CourseDesign,
            [Description("course")]
            CourseList,
            [Description("live-enter")]
            LiveEnter,
        }

        public enum OpenWindowType
        {
            [Description("browser")]
            Browser,
            [Description("native")]
            Native,
            [Description("self")]
            Self,
            [Description("assignment")]
            Assignment,
            [Description("exam")]
            Exam,
        }

        /// <summary>
        /// Options passed to OpenWindow. Data is kept as a plain object because its shape depends
        /// on Type.
        /// </summary>
        public class OpenWindowParam
        {
            [JsonProperty("type"), JsonConverter(typeof(Model.Converter.EnumDescriptionConverter))]
            public OpenWindowType Type { get; set; }

            [JsonProperty("url")]
            public string Url { get; set; }

            [JsonProperty("data")]
            public object Data { get; set; }
        }

        public class OpenWindowData
        {
            [JsonProperty("key"), JsonConverter(typeof(Model.Converter.EnumDescriptionConverter))]
            public OpenWindowDataKey Key { get; set; }

            [JsonProperty("courseId")]
            public string CourseId { get; set; }

            [JsonProperty("liveId")]
            public string LiveId { get; set; }
        }

        public class OpenCourseTestData
        {
            [JsonProperty("courseId")]
            public string CourseId { get; set; }

            [JsonProperty("chapterId")]
            public string ChapterId { get; set; }

            [JsonProperty("chapterName")]
            public string ChapterName { get; set; }
        }
    }
}
