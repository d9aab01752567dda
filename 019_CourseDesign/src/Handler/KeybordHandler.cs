/*
 * Watches key releases before the page handles them. F5 reloads, Ctrl+F5 reloads while ignoring
 * the cache, and F12 opens the developer tools. OnPreKeyEvent returns false on every path, so no
 * key is marked as consumed and the page still receives it.
 */
using CefSharp;
using System;
using System.Windows.Forms;

namespace CourseDesign.Handler
{
    /// <summary>
    /// 快捷键设置 
    /// f5 刷新
    /// ctrl+f5强制刷新
    /// f12 调用浏览器开发工具
    /// </summary>
    public class KeybordHandler : IKeyboardHandler
    {
        public bool OnPreKeyEvent(IWebBrowser chromiumWebBrowser, IBrowser browser, KeyType type, int windowsKeyCode, int nativeKeyCode, CefEventFlags modifiers, bool isSystemKey, ref bool isKeyboardShortcut)
        {
            // Acts on key release only, so a held key triggers one reload rather than repeating.
            if (type == KeyType.KeyUp)
            {
                // Codes with no member in the WinForms Keys enum are skipped instead of being
                // cast.
                if (Enum.IsDefined(typeof(Keys), windowsKeyCode))
                {
                    Keys key = (Keys)windowsKeyCode;
                    switch (key) {
                        case Keys.F5:
                            // Only ControlDown is tested, so Ctrl+Shift+F5 also forces a reload
                            // that ignores the cache.
                            if ((modifiers & CefEventFlags.ControlDown) == CefEventFlags.ControlDown)
                            {
                                //ctrl+f5强制刷新
                                browser.Reload(true);
                            }
                            else
                            {
                                //f5刷新
                                browser.Reload();
                            }
                            break;
                        case Keys.F12:
                            //f12打开开发人员调试工具
                            browser.ShowDevTools();
                            break;
                    }
                }
            }


            return false;

        }

        /// <summary>
        /// Post-dispatch key events are left entirely to the page.
        /// </summary>
        public bool OnKeyEvent(IWebBrowser chromiumWebBrowser, IBrowser browser, KeyType type, int windowsKeyCode, int nativeKeyCode, CefEventFlags modifiers, bool isSystemKey)
        {
            return false;
        }
    }
 }
