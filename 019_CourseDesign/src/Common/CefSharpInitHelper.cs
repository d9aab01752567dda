/*
 * Sets up CefSharp for the whole process. InitResolver hooks assembly resolution so CefSharp
 * assemblies load from an architecture-specific folder. InitSettings then builds CefSettings and
 * calls Cef.Initialize. The resolver has to be installed before any method that references
 * CefSharp types is compiled. InitSettings is marked NoInlining so that its CefSharp references
 * are resolved only when it is actually called, after the hook exists.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using CefSharp;
using CefSharp.Wpf;

namespace CourseDesign.Common
{
    internal static class CefSharpInitHelper
    {
        public static void InitResolver()
        {
            // Must run before the first use of any CefSharp type, otherwise the default probing
            // fails to find those assemblies.
            AppDomain.CurrentDomain.AssemblyResolve += Resolver;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void InitSettings(int debugPort)
        {
            //设置LegacyJavascriptBindingEnabled为true以启用JavascriptObjectRepository
            CefSharpSettings.LegacyJavascriptBindingEnabled = true;

            //在HIGH DPI中获取清晰的文本
            Cef.EnableHighDPISupport();
            var settings = new CefSettings
            {
                Locale = "zh_CN"
            };

            settings.CefCommandLineArgs.Add("enable-media-stream", "1"); // getUserMedia Support

            //离屏渲染，浏览器渲染到一个内存图片中，而不是渲染到UI上
            settings.WindowlessRenderingEnabled = true;

            settings.IgnoreCertificateErrors = false;

            settings.PackLoadingDisabled = false;

            settings.MultiThreadedMessageLoop = true;

            // Remote debugging is switched on only for a positive port. Zero or a negative value
            // leaves the setting untouched.
            if (debugPort > 0)
                settings.RemoteDebuggingPort = debugPort;

            settings.LogSeverity = LogSeverity.Disable;
            // Every start gets a new empty cache folder named by a GUID in "N" format (32 hex
            // digits, no hyphens), so nothing cached is shared between runs.
            settings.CachePath = Path.Combine(Path.GetTempPath(),
                System.Guid.NewGuid()
                .ToString("N"));

            //调整页面的渲染速率由硬件负责，而不是CPU。
            settings.CefCommandLineArgs.Add("enable-begin-frame-scheduling", "1");

            settings.CefCommandLineArgs.Add("disable-gpu", "1");

            //忽略证书错误
            settings.CefCommandLineArgs.Add("--ignore-urlfetcher-cert-requests", "1");

            //设置访问跨域
            settings.CefCommandLineArgs.Add("--disable-web-security", "1");
            settings.CefCommandLineArgs.Add("touch-events", "enabled");

            //如果你有一个使用file://URL的本地文件，在她的脚本中需要访问任何其他file://URL，你需要启用allow-file-access-from-files标志:
            settings.CefCommandLineArgs.Add("allow-file-access-from-files", "enabled");

            //如果你有file://URL使用的本地文件，需要访问任何服务网络上的任何来源的URL，您将需要启用allow-universal-access-from-files标志:
            settings.CefCommandLineArgs.Add("allow-universal-access-from-files", "enabled");


            //解决chromium xss问题
            settings.CefCommandLineArgs.Add("--disable-features", "OutOfBlinkCors");

            //打包模块路径， 与release目录下名称与结构保持一直
            settings.BrowserSubprocessPath = Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, @"..\CefLib", Environment.Is64BitProcess ? "x64" : "x86", "CefSharp.BrowserSubprocess.exe");

            // Initialises CEF with these settings, no dependency check and no browser process
            // handler. This must happen once, before any ChromiumWebBrowser is created.
            Cef.Initialize(settings, false, null);
        }

        /// <summary>
        /// Will attempt to load missing assembly from either x86 or x64 subdir
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="args">Event Args</param>
        /// <returns>Assembly</returns>
        private static Assembly Resolver(object sender, ResolveEventArgs args)
        {
            // Only names starting with "CefSharp" are handled. For anything else the method
            // returns null and the runtime's normal failure applies.
            if (args.Name.StartsWith("CefSharp"))
            {
                // Keeps the simple name from the full display name. For example, "CefSharp.Core,
                // Version=..., Culture=neutral" becomes "CefSharp.Core.dll", looked up under
                // ApplicationBase\..\CefLib\x64 in a 64-bit process.
                var assemblyName = args.Name.Split(new[] { ',' }, 2)[0] + ".dll";
                var archSpecificPath = Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, @"..\CefLib", Environment.Is64BitProcess ? "x64" : "x86", assemblyName);

                // A missing file returns null, so the load fails rather than picking up another
                // copy.
                if (!File.Exists(archSpecificPath))
                {
                    return null;
                }
                return Assembly.LoadFile(archSpecificPath);
            }
            return null;
        }
    }
}
