/*
 * Page object for the results page: it forwards native-window requests to OpenWindow and pushes
 * task events into the page through triggerEvent.
 */
using System;
using System.Windows;
using CefSharp;
using Common.CommonLibrary.Extensions;
using CommonLibrary.CefSharp.Model;

namespace RalneNix.BoundObjects
{
    public class QaResultBoundObject : QaBoundObject
    {
        /// <summary>
        /// 打开内嵌窗口
        /// </summary>
        public Action<OpenWindowData, string> OpenWindow { get; set; }

        protected override void OpenNativeWindow(OpenWindowData data, string url)
        {
            base.OpenNativeWindow(data, url);

            OpenWindow?.Invoke(data, url);
        }


        //获取正确答案， 需要触发h5的方法，然后执行h5方法中我们传进去的方法
        public void GetResult(string qaTaskId)
        {
            h5Control.Dispatcher.Invoke((() =>
            {
                // The script runs on the control's dispatcher and only once the browser has
                // loaded; before that the event is dropped, not queued.
                if (h5Control.Browser.IsLoaded)
                {
                    h5Control.Browser.ExecuteScriptSingleParam("classqaStatisticsCompleted", qaTaskId);
                }
            }));
        }


        public void SetAnswerCompleted(string qaTaskId)
        {
            h5Control.Dispatcher.Invoke((() =>
            {
                if (h5Control.Browser.IsLoaded)
                {
                    // Same pattern as GetResult, sending classqaSetAnswerCompleted with the task
                    // id.
                    h5Control.Browser.ExecuteScriptSingleParam("classqaSetAnswerCompleted", qaTaskId);
                }
            }));
        }

    }
}
