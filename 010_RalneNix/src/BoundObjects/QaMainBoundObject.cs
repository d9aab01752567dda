/*
 * Page object for the main question page. Native-window requests go to the OpenWindow action, the
 * page reads the shared course and class selection, and a chosen page number goes to PageChange.
 */
using System;
using System.Windows;
using CefSharp;
using Common.CommonLibrary.Extensions;
using CommonLibrary.CefSharp;
using CommonLibrary.CefSharp.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RalneNix.Models;

namespace RalneNix.BoundObjects
{
    public class QaMainBoundObject : QaBoundObject
    {
        /// <summary>
        /// 打开内嵌窗口
        /// </summary>
        public Action<OpenWindowData,string> OpenWindow { get; set; }

        public Action<int> PageChange { get; set; }

        protected override void OpenNativeWindow(OpenWindowData data, string url)
        {
            base.OpenNativeWindow(data,url);
            OpenWindow?.Invoke(data, url);
        }

        public void GetSelectedCourseAndClassInfo(string options, IJavascriptCallback callback)
        {
            callback.NotifySuccess(RalneNixHelper.SelectCourseClassInfo);
        }

        public void ChosenPerson(string options, IJavascriptCallback callback)
        {
            // int.Parse throws on text that is not a whole number, so "3" raises PageChange(3) but
            // an empty string fails.
            var index = int.Parse(options);
            PageChange?.Invoke(index);
        }
    }
}
