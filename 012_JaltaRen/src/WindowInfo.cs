/*
 * A field-only record of one enumerated window: its handle, title, class name and visibility.
 */
using System;

namespace JaltaRen
{
    /// <summary>
    /// 枚举到的窗口
    /// </summary>
    public class WindowInfo
    {
        public IntPtr hWnd;
        public string szWindowName;
        public string szClassName;
        public bool isVisible;
    }
}
