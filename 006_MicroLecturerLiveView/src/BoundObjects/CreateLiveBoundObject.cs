/*
 * JavaScript-callable upload controls for the create-live page, built on LikeLiveFileUploadHelper.
 * UploadFile lets the user pick one mp4 file and sends it to the host under a fresh GUID key.
 * Progress messages from the host reach the page only while their key matches the current one.
 * Cancelling also replaces the key, so late progress from a cancelled upload is dropped. After the
 * window closes, the object unsubscribes and ignores everything.
 */
using System;
using System.Threading.Tasks;
using CefSharp;
using CommonLibrary.CefSharp;
using Common.CommonLibrary.Extensions;
using Common.Log;
using Microsoft.Win32;
using MicroLecturerLive.Models.LikeLiveUpload;
using LikeLiveFileUpload.Model;
using MicroLecturerLive.View.Upload;
using Newtonsoft.Json;

namespace MicroLecturerLive.View.BoundObjects
{
    public class CreateLiveBoundObject : LiveBoundObject
    {
        private readonly LikeLiveFileUploadHelper _uploadHelper = null;

        /// <summary>
        /// Set once the window has closed; progress messages are discarded from then on.
        /// </summary>
        private bool _isWindowClosed = false;


        public CreateLiveBoundObject(LikeLiveFileUploadHelper uploadHelper)
        {
            _uploadHelper = uploadHelper;
            _uploadHelper.ReceiveParam += UploadHelperOnReceiveParam;
        }

        protected override void WindowCloseCompleted()
        {
            base.WindowCloseCompleted();

            // Unsubscribing stops the helper from calling back into this object after the window
            // has closed.
            _uploadHelper.ReceiveParam -= UploadHelperOnReceiveParam;
            _isWindowClosed = true;
        }

        private void UploadHelperOnReceiveParam(LikeLiveTransferParam param)
        {
            if (_isWindowClosed)
            {
                return;
            }

            // Only UploadFile progress for the current non-empty key gets through; every other
            // message is dropped here.
            if (param.ParamType != LiveLiveTransferParamType.UploadLikeLiveFile)
            {
                return;
            }

            if (string.IsNullOrEmpty(param.Key))
            {
                return;
            }

            if (param.Key != _uploadKey)
            {
                return;
            }

            // Raises the page's updateFileProgress event with the host's notify string, run on the
            // browser control's dispatcher.
            h5Control.Dispatcher.Invoke(() =>
            {
                h5Control.Browser.ExecuteScriptAsync("window.tordenexSdk.triggerEvent", "updateFileProgress",
                    param.NotifyStr);
            });
        }


        public void PauseUploadFile(string options, IJavascriptCallback callback)
        {
        }


        /// <summary>
        /// Sends the stop request with the current key, then replaces the key, so any later
        /// progress for the cancelled upload fails the key check.
        /// </summary>
        public async void CancelUploadFile(string options, IJavascriptCallback callback)
        {
            var param = new LikeLiveTransferParam()
            {
                Options = options,
                Key = _uploadKey,
                ParamType = LiveLiveTransferParamType.CancelUploadFile
            };

            _uploadHelper.SendMessage(param, callback);

            RefreshUploadKey();


            // The callback is given to the helper and is also told of success here after a 5 ms
            // delay.
            await Task.Delay(5);
            callback.NotifySuccess();
        }


        /// <summary>
        /// Restarts using whatever key is current; it sends the message and leaves the key
        /// unchanged.
        /// </summary>
        public void ReUploadFile(string options, IJavascriptCallback callback)
        {
            var param = new LikeLiveTransferParam()
            {
                Options = options,
                Key = _uploadKey,
                ParamType = LiveLiveTransferParamType.ReUploadFile
            };

            _uploadHelper.SendMessage(param, callback);
        }


        private string _uploadKey;

        /// <summary>
        /// Each call replaces the key with a new GUID string, so only the most recent upload or
        /// cancel is recognised.
        /// </summary>
        private string RefreshUploadKey()
        {
            _uploadKey = Guid.NewGuid().ToString();
            return _uploadKey;
        }

        /// <summary>
        /// The key is replaced before the dialog opens, so progress from any earlier upload stops
        /// being forwarded even if the user then cancels the dialog.
        /// </summary>
        public void UploadFile(string options, IJavascriptCallback callback)
        {
            //生成上传key
            var key = RefreshUploadKey();

            //打开文件选择窗体
            var file = h5Control.Dispatcher.Invoke(() =>
            {
                // Runs on the browser control's UI thread and blocks this call until the user
                // closes the dialog; only a single .mp4 file can be chosen.
                OpenFileDialog op = new OpenFileDialog
                {
                    Multiselect = false,
                    Filter = "mp4文件|*.mp4"
                };


                // ShowDialog returns a nullable bool; anything but true, such as a cancelled
                // dialog, yields a null path.
                if (op.ShowDialog(GetWindow()) != true)
                {
                    return null;
                }

                return op.FileName;
            });

            // With no file chosen the method returns without sending anything or invoking the
            // callback.
            if (file.IsNullOrEmpty())
            {
                return;
            }

            //发送文件上传信息到宿主环境
            var param = new LikeLiveTransferParam()
            {
                FilePath = file,
                Options = options,
                Key = key,
                ParamType = LiveLiveTransferParamType.UploadLikeLiveFile
            };

            // The helper stores the callback under a new sequence number and sends the serialized
            // param to the host.
            _uploadHelper.SendMessage(param, callback);
        }
    }
}
