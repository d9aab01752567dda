/*
 * Object bound into the quiz/homework page. Each public method the page calls forwards its options
 * string and callback to the matching delegate field, which the hosting window assigns.
 * GetCanUploadImage runs the other way, asking the page through script.
 */
using System;
using System.Threading.Tasks;
using CefSharp;
using CefSharp.Wpf;

namespace SolreVia
{
    /// <summary>
    /// 测验/作业页面调用的对象（页面中的名字为localJs），每个调用交给窗口设置的处理
    /// </summary>
    public class CallbackObjectForJs
    {
        /// <summary>
        /// Each field is a plain delegate, so assigning replaces the previous handler; while one is
        /// null the matching page call does nothing and its callback is never answered.
        /// </summary>
        public Action<string, IJavascriptCallback> M_Action_GetFile;
        public Action<string, IJavascriptCallback> M_Action_GetTxtFromOCR;
        public Action<string, IJavascriptCallback> M_Action_GetTxtFromASR;
        public Action<string, IJavascriptCallback> M_Action_OpenCourseDesign;
        public Action<string, IJavascriptCallback> M_Action_ConfirmSelect;
        public Action<string, IJavascriptCallback> M_Action_CannelSelect;
        public Action<string, IJavascriptCallback> M_Action_ShowCourseSelect;
        public Action<string, IJavascriptCallback> M_Action_GetUserInfo;

        public void GetFile(string options, IJavascriptCallback callback) => M_Action_GetFile?.Invoke(options, callback);

        public void GetTxtFromOCR(string options, IJavascriptCallback callback) => M_Action_GetTxtFromOCR?.Invoke(options, callback);

        public void GetTxtFromASR(string options, IJavascriptCallback callback) => M_Action_GetTxtFromASR?.Invoke(options, callback);

        public void OpenCourseDesign(string options, IJavascriptCallback callback) => M_Action_OpenCourseDesign?.Invoke(options, callback);

        public void ConfirmSelect(string options, IJavascriptCallback callback) => M_Action_ConfirmSelect?.Invoke(options, callback);

        public void CannelSelect(string options, IJavascriptCallback callback) => M_Action_CannelSelect?.Invoke(options, callback);

        public void ShowCourseSelect(string options, IJavascriptCallback callback) => M_Action_ShowCourseSelect?.Invoke(options, callback);

        public void GetUserInfo(string options, IJavascriptCallback callback) => M_Action_GetUserInfo?.Invoke(options, callback);

        /// <summary>
        /// 页面是否在试题录入页（能接收图片）
        /// </summary>
        public async Task<bool> GetCanUploadImage(ChromiumWebBrowser browser)
        {
            // Calls window.tordenexSdk.triggerEvent with the argument getCanUploadImage in the
            // page's main frame.
            var response = await browser.EvaluateScriptAsync("window.tordenexSdk.triggerEvent", "getCanUploadImage");
            // Returns true only when the script ran and returned boolean true; an error, a
            // non-boolean or false all give false.
            return response.Success && response.Result is bool canUpload && canUpload;
        }
    }
}
