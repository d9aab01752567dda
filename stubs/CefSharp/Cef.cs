// Stand-in for CefSharp (Chromium browser): start-up and settings; Initialize only records that it ran, no browser process starts.
using System.Collections.Generic;

namespace CefSharp
{
    public static class Cef
    {
        public static bool IsInitialized { get; private set; }

        /// <summary>
        /// Ignores the settings and the handler, and succeeds on every call; CefSharp throws if
        /// Initialize runs a second time in one process.
        /// </summary>
        public static bool Initialize(CefSettings settings, bool performDependencyCheck = true, IBrowserProcessHandler browserProcessHandler = null)
        {
            IsInitialized = true;
            return true;
        }

        /// <summary>
        /// Does nothing here; CefSharp's call makes the process DPI-aware.
        /// </summary>
        public static void EnableHighDPISupport()
        {
        }

        public static void Shutdown()
        {
            IsInitialized = false;
        }
    }

    public interface IBrowserProcessHandler
    {
    }

    public static class CefSharpSettings
    {
        public static bool LegacyJavascriptBindingEnabled { get; set; }
    }

    public class CefSettings
    {
        public Dictionary<string, string> CefCommandLineArgs { get; } = new Dictionary<string, string>();
        public string Locale { get; set; }
        public string CachePath { get; set; }
        public string BrowserSubprocessPath { get; set; }
        public bool WindowlessRenderingEnabled { get; set; }
        public bool IgnoreCertificateErrors { get; set; }
        public bool PackLoadingDisabled { get; set; }
        public bool MultiThreadedMessageLoop { get; set; } = true;
        public int RemoteDebuggingPort { get; set; }
        public LogSeverity LogSeverity { get; set; }
    }

    public enum LogSeverity
    {
        Default = 0,
        Verbose,
        Info,
        Warning,
        Error,
        Fatal,
        Disable = 99
    }
}

namespace CefSharp.Internals
{
    /// <summary>Keeps the objects bound for the page's JavaScript by name (a name binds once).</summary>
    public class JavascriptObjectRepository : IJavascriptObjectRepository
    {
        private readonly Dictionary<string, object> _objects = new Dictionary<string, object>();

        public void Register(string name, object objectToBind, bool isAsync = false, BindingOptions options = null)
        {
            lock (_objects)
            {
                _objects.Add(name, objectToBind);
            }
        }
    }
}
