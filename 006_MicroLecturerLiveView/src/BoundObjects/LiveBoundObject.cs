/*
 * Base JavaScript bridge for the embedded lecture pages. Each public method takes a JSON options
 * string and answers through an IJavascriptCallback. GetUserInfo returns the login data as an
 * object, and OpenWindow opens web links or native windows by type. CloseWindow closes the hosting
 * window and reports a success flag to CloseWindowCompleted, and Download saves base64 images
 * through a save dialog. Subclasses can override GetUserInfo and OpenNativeWindow.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;
using CefSharp;
using Common.CommonLibrary;
using CommonLibrary.CefSharp;
using Common.CommonLibrary.Extensions;
using Common.Log;
using Common.Model.Login;
using Microsoft.Win32;
using MicroLecturerLive.Models.LikeLiveUpload;
using Newtonsoft.Json;
using System.Diagnostics;
using CefSharp.Wpf;
using CommonLibrary.CefSharp.Model;
using MicroLecturerLive.ViewModel;
using Newtonsoft.Json.Linq;

namespace MicroLecturerLive.View.BoundObjects
{
    /// <summary>
    /// web页面js交互处理
    /// </summary>
    public class LiveBoundObject : AbstractBoundObject
    {
        /// <summary>
        /// Receives true only when CloseWindow's options contain "success": true; otherwise it gets
        /// false.
        /// </summary>
        public Action<bool> CloseWindowCompleted { get; set; }

        public LoginInfo LoginInfo { get; set; }

        /// <summary>
        ///获取用户信息
        /// </summary>
        /// <param name="options"></param>
        /// <param name="callback"></param>
        public virtual void GetUserInfo(string options, IJavascriptCallback callback)
        {
            // The stored login JSON is parsed first, so the page receives a JSON object rather
            // than a quoted string.
            callback.NotifySuccess(LoginInfo.LoginJson.JsonDeserializeObject<object>());
        }

        /// <summary>
        /// 打开一个网页
        /// </summary>
        /// <param name="options"></param>
        /// <param name="callback"></param>
        public void OpenWindow(string options, IJavascriptCallback callback)
        {
            // Options that do not deserialize into OpenWindowParam fail at once with a parameter
            // error.
            var param = options.JsonDeserializeObject<OpenWindowParam>();
            if (param == null)
            {
                callback.NotifyFail("打开失败，参数错误");
                return;
            }

            try
            {
                switch (param.Type)
                {
                    case OpenWindowType.WebUrl:
                        // Only absolute http or https URLs pass; a relative path or another scheme
                        // such as file: is rejected before anything is started.
                        if (!Uri.TryCreate(param.Url, UriKind.Absolute, out var uri) ||
                            (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
                        {
                            callback.NotifyFail("打开失败，参数错误");
                            return;
                        }

                        // The checked absolute URI goes to Process.Start, which hands it to the
                        // system's default handler for the URL.
                        Process.Start(uri.AbsoluteUri);
                        break;
                    case OpenWindowType.AppH5:
                        // Data is re-serialized and read back as OpenWindowData before it reaches
                        // the OpenNativeWindow hook.
                        OpenNativeWindow(((object)param.Data).JsonDeserializeObjectFromObject<OpenWindowData>(), param.Url);
                        break;
                    case OpenWindowType.Video:
                    // These types do nothing but still report success.
                    case OpenWindowType.Image:
                    case OpenWindowType.File:
                        break;
                    default:
                        // An unknown type throws here; the catch below logs it and reports
                        // failure.
                        throw new ArgumentOutOfRangeException();
                }

                callback.NotifySuccess(msg: "打开成功");
            }
            catch (Exception ex)
            {
                ComLogHelper.Error(ex);
                callback.NotifyFail("打开失败");
            }
        }


        /// <summary>
        /// Does nothing in this class; subclasses supply the native window.
        /// </summary>
        protected virtual void OpenNativeWindow(OpenWindowData data, string url)
        {
        }


        public void CloseWindow(string options, IJavascriptCallback callback)
        {
            // The window is closed first, on the browser control's UI thread, and only then are
            // the options read for the result flag.
            h5Control.Dispatcher.Invoke(() =>
            {
                GetWindow().Close();
                bool? success = false;
                // Empty options, or a missing "success" property, leave the flag as false or null;
                // either way the callback receives false.
                if (!options.IsNullOrEmpty())
                {
                    var jsonObj = JObject.Parse(options);
                    success = jsonObj.GetValue("success")?.ToObject<bool>();
                }

                CloseWindowCompleted?.Invoke(success == true);
            });
        }


        /// <summary>
        /// 下载文件
        /// </summary>
        /// <param name="options"></param>
        /// <param name="callback"></param>
        public void Download(string options, IJavascriptCallback callback)
        {
            // Reads type, file and fileName from the options; only the type "base64" is acted on,
            // and any other type does nothing.
            var jsonObj = JObject.Parse(options);
            var type = jsonObj.GetValue("type")?.ToString();
            var file = jsonObj.GetValue("file")?.ToString();
            var fileName = jsonObj.GetValue("fileName")?.ToString();

            if (type == "base64")
            {
                DownloadBase64Img(file, fileName);
            }
        }

        private void DownloadBase64Img(string base64Str, string fileName)
        {
            var file = h5Control.Dispatcher.Invoke(() =>
            {
                SaveFileDialog sfd = new SaveFileDialog
                {
                    FileName = fileName
                };
                // Builds the dialog filter from the name's extension, e.g. "photo.png" gives "png"
                // and the filter "png文件|*.png".
                var ext = Path.GetExtension(fileName)?.TrimStart('.');
                if (!ext.IsNullOrEmpty())
                {
                    sfd.Filter = ext + "文件|*." + ext;
                }

                // The dialog is owned by the hosting window; a cancelled dialog returns null and
                // nothing is written.
                if (sfd.ShowDialog(GetWindow()) != true)
                {
                    return null;
                }

                return sfd.FileName;
            });

            if (file.IsNullOrEmpty())
            {
                return;
            }

            try
            {
                // Any failure while decoding or saving is logged, and no error is sent to the
                // page.
                using (var img = ConvertFomBase64(base64Str))
                {
                    img.Save(file);
                }
            }
            catch (Exception ex)
            {
                ComLogHelper.Error(ex);
            }
        }


        private Image ConvertFomBase64(string base64Str)
        {
            // The image reads from its stream for as long as it lives, so the stream is left open.
            return Bitmap.FromStream(new MemoryStream(Convert.FromBase64String(GetValidBase64Str(base64Str))));
        }

        /// <summary>
        /// Strips a data-URL prefix if present, e.g. "data:image/png;base64,XYZ" becomes "XYZ"; a
        /// string without the prefix is returned unchanged. Singleline lets the payload span line
        /// breaks, and IgnoreCase accepts "DATA:IMAGE/".
        /// </summary>
        private string GetValidBase64Str(string str)
        {
            var pattern = @"^data:image/.*?;base64,(?<dataStr>.*)";
            var match = Regex.Match(str, pattern, RegexOptions.Singleline | RegexOptions.IgnoreCase);
            if (match.Success)
            {
                return match.Groups["dataStr"].Value;
            }

            return str;
        }
    }
}
