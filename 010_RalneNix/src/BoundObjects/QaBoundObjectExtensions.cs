/*
 * Calls the page's window.tordenexSdk.triggerEvent with an event name and the parameter serialized
 * to JSON, echoing that JSON to the console.
 */
using System;
using System.Windows;
using CefSharp;
using Common.CommonLibrary.Extensions;

namespace RalneNix.BoundObjects
{
    public static class QaBoundObjectExtensions
    {
        /// <summary>
        /// 执行js脚本
        /// </summary>
        public static void ExecuteScriptSingleParam(this IWebBrowser browser, string method,object param)
        {
            string tempstr = param.JsonSerializeObject();
            Console.WriteLine(tempstr);
            browser.ExecuteScriptAsync("window.tordenexSdk.triggerEvent",method,tempstr);
        }
    }
}
