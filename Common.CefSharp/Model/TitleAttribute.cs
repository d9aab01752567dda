/*
 * Attaches a display title to an enum field, which can be read back through
 * CommonExtensions.GetAttribute<TitleAttribute>.
 */
using System;

namespace CommonLibrary.CefSharp.Model
{
    /// <summary>
    /// 页面请求打开的窗口的标题
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class TitleAttribute : Attribute
    {
        public TitleAttribute(string title)
        {
            Title = title;
        }

        public string Title { get; }
    }
}
