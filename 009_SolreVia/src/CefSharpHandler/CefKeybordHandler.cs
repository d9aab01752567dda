/*
 * Handles browser keyboard shortcuts. OnPreKeyEvent acts only on key-up events whose code is a
 * defined Keys value: Ctrl+F5 reloads ignoring the cache, F5 reloads normally, and F12 opens
 * developer tools. Both methods return false, so every key still reaches the page.
 */
using CefSharp;
using System;
using System.Windows.Forms;

namespace SolreVia.CefSharpHandler
{
    public class CefKeybordHandler : IKeyboardHandler
    {
        public bool OnPreKeyEvent(IWebBrowser chromiumWebBrowser, IBrowser browser, KeyType type,
            int windowsKeyCode, int nativeKeyCode, CefEventFlags modifiers, bool isSystemKey,
            ref bool isKeyboardShortcut)
        {
            if (type == KeyType.KeyUp && System.Enum.IsDefined(typeof(Keys), windowsKeyCode))
            {
                var key = (Keys)windowsKeyCode;
                switch (key)
                {
                    // This guarded case must stay above the plain F5 case, because the switch
                    // takes the first case that matches.
                    case Keys.F5 when (modifiers & CefEventFlags.ControlDown) == CefEventFlags.ControlDown:
                        //强制刷新，忽略缓存
                        browser.Reload(true);
                        break;
                    case Keys.F5:
                        browser.Reload();
                        break;
                    case Keys.F12:
                        browser.ShowDevTools();
                        break;
                }
            }

            // Returning false leaves the event unhandled, even after reloading or opening dev
            // tools.
            return false;
        }

        public bool OnKeyEvent(IWebBrowser chromiumWebBrowser, IBrowser browser, KeyType type, int windowsKeyCode, int nativeKeyCode, CefEventFlags modifiers, bool isSystemKey)
        {
            return false;
        }
    }
}
