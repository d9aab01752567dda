/*
 * Drives the last stage of uploading a live recording. It hands the local video file to the upload
 * helper process through UploadMessageTransfer and listens to the status messages that come back.
 * When the helper reports success, it reports the file to the server through ILiveService and then
 * forwards the result through ReceiveParam. If that server call fails, the helper's notify data is
 * saved per live id, so a later StartUpload skips the file transfer and retries only the server
 * call. Once the server accepts the file, the local recording is deleted.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Autofac;
using CommonLibrary.CefSharp;
using Common.Log;
using Newtonsoft.Json.Linq;
using System.Net.Sockets;
using Common.CommonLibrary.Extensions;
using MicroLecturerLive.Common;
using MicroLecturerLive.IServices;
using Common.ServiceLocator;
using MicroLecturerLive.Models.LikeLiveUpload;
using LikeLiveFileUpload.Model;
using Common.Model.Login;

namespace MicroLecturerLive.ViewModel.Upload
{
    public class UploadLiveVideo
    {
        private readonly UploadMessageTransfer _transfer;
        private readonly ILiveService _liveService;
        private readonly LoginInfo _loginInfo;

        /// <summary>
        /// Raised for progress and failure messages, after a successful server call, and with a
        /// rewritten Fail status when the server call fails; the UploadOption is the parsed
        /// callback data.
        /// </summary>
        public event Action<LikeLiveTransferParam, UploadOption> ReceiveParam;

        public UploadLiveVideo(UploadMessageTransfer transfer, ILiveService liveService, LoginInfo loginInfo)
        {
            _transfer = transfer;
            _liveService = liveService;
            _loginInfo = loginInfo;
            // Subscribing here means every status message from the helper reaches this instance
            // for as long as the transfer lives.
            _transfer.ReceiveParam += TransferOnReceiveParam;
        }

        /// <summary>
        /// 开始上传
        /// </summary>
        /// <param name="liveId"></param>
        /// <param name="subject"></param>
        /// <param name="uploadKey"></param>
        /// <param name="isLive"></param>
        /// <returns></returns>
        public Task<bool> StartUpload(string liveId, string subject, string uploadKey, bool isLive)
        {
            // Runs on the thread pool. True only means the work was handed off or the saved result
            // was resubmitted; the upload's real outcome arrives later through ReceiveParam.
            return Task.Run(() =>
            {
                var success = FFmpegRecordHelper.TryGetLiveVideoUploadRequestData(liveId, out string notifyStr);
                if (success != true)
                {
                    return false;
                }

                // A non-empty saved notify string means the file was already uploaded but the
                // server call failed before. It is replayed with null options, so
                // UploadFileCompleted parses the options from the string.
                if (!notifyStr.IsNullOrEmpty())
                {
                    ComLogHelper.Info($"直播{subject}上传文件已经完成，直接调用接口就可以了");
                    var param2 = CreateParam(null, liveId, subject, uploadKey, isLive, notifyStr);
                    UploadFileCompleted(param2, null);
                    return true;
                }

                // The FFmpeg path is passed as a delegate, so the config service is resolved only
                // if the helper calls it.
                if (!FFmpegRecordHelper.TryGetLiveVideoPath(liveId, out string filePath, GetFFmpegFilePath))
                {
                    ComLogHelper.Info($"通过直播获取文件路径失败，liveId：{liveId} subject:{subject}");
                    return false;
                }

                if (!File.Exists(filePath))
                {
                    ComLogHelper.Info("找不到直播合成的mp4文件路径，上传失败:" + filePath);
                    return false;
                }



                var param = CreateParam(filePath, liveId, subject, uploadKey, isLive, null);
                // SendMessage is async void, so this returns true before the pipe is even started.
                _transfer.SendMessage(param.JsonSerializeObject());
                return true;
            });
        }

        /// <summary>
        /// 创建消息对象
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="liveId"></param>
        /// <param name="subject"></param>
        /// <param name="uploadKey"></param>
        /// <param name="isLive"></param>
        /// <returns></returns>
        private LikeLiveTransferParam CreateParam(string filePath, string liveId, string subject, string uploadKey, bool isLive, string notifyStr)
        {
            var businessParam = new LiveBusinessParam { LiveId = liveId, Subject = subject };
            // Business is serialised to JSON and then embedded in Options, which is serialised
            // again, so the helper receives a JSON string inside a JSON string;
            // UploadFileCompleted parses Business back out of the callback.
            var option = new UploadOption { Business = businessParam.JsonSerializeObject(), UserIdentity = 2 };
            var param = new LikeLiveTransferParam
            {
                FilePath = filePath,
                Options = option.JsonSerializeObject(),
                Key = uploadKey,
                ParamType = isLive
                    ? LiveLiveTransferParamType.UploadLiveFile
                    : LiveLiveTransferParamType.UploadDoubleClassFile,
                NotifyStr = notifyStr
            };
            return param;
        }

        private void TransferOnReceiveParam(LikeLiveTransferParam param)
        {
            // Messages of any other transfer type are ignored; only the two upload types built by
            // CreateParam go on.
            switch (param.ParamType)
            {
                case LiveLiveTransferParamType.UploadLiveFile:
                case LiveLiveTransferParamType.UploadDoubleClassFile:
                    break;

                default:
                    return;
            }

            var info = param.NotifyStr.JsonDeserializeObject<CallbackInfo<UploadOption>>();

            // Success is not forwarded yet, because the server must first accept the upload;
            // UploadFileCompleted raises ReceiveParam or the failure notice afterwards. Progress
            // and failure messages go straight to subscribers.
            if (info.Data.Status == TransferStatus.Success)
            {
                UploadFileCompleted(param, info.Data);
                return;
            }

            ReceiveParam?.Invoke(param, info.Data);
        }

        /// <summary>
        /// 文件上传完成
        /// </summary>
        private async void UploadFileCompleted(LikeLiveTransferParam param, UploadOption options)
        {
            // Null options mean the call came from the saved-data path in StartUpload.
            if (options == null)
            {
                var info = param.NotifyStr.JsonDeserializeObject<CallbackInfo<UploadOption>>();
                options = info.Data;
            }

            var data = options.Business?.ToString().JsonDeserializeObject<LiveBusinessParam>();
            // Without business data there is no live id, so the method returns without raising any
            // event.
            if (data == null)
            {
                return;
            }

            var p = new LiveVideoUploadInfo
            {
                LiveId = data.LiveId,
                ConvertFilePath = options.ConvertFilePath,
                Duration = options.Duration,
                FileSize = options.FileSize,
                UploadUserId = _loginInfo.GetId()
            };

            if (await Upload(param, p))
            {
                ReceiveParam?.Invoke(param, options);
            }
            else
            {
                NoticeFailStatus(param);
            }
        }

        private void NoticeFailStatus(LikeLiveTransferParam param)
        {
            // Parsing into a JObject lets only the status field be overwritten with the
            // description text of Fail, keeping every other field of the helper's data. The
            // rewritten string is then parsed again into UploadOption for subscribers.
            var info = param.NotifyStr.JsonDeserializeObject<CallbackInfo<JObject>>();
            info.Data["status"] = TransferStatus.Fail.GetDescription( );
            param.NotifyStr = info.JsonSerializeObject();
            ReceiveParam?.Invoke(param, param.NotifyStr.JsonDeserializeObject<CallbackInfo<UploadOption>>().Data);
        }

        private async Task<bool> Upload(LikeLiveTransferParam param, LiveVideoUploadInfo info)
        {
            var success = await _liveService.UploadLiveVideo(info);
            ComLogHelper.Info($"上传直播视频接口调用结果：{success}");
            if (success)
            {
                // The local recording is removed only after the server has accepted it.
                FFmpegRecordHelper.DeleteLiveVideoFile(info.LiveId, true);
            }
            else
            {
                // The unchanged notify string is saved so the next StartUpload for this live id
                // replays the server call. This happens before NoticeFailStatus rewrites the
                // status, so the saved copy keeps the helper's original data.
                FFmpegRecordHelper.SaveLiveVideoUploadRequestData(info.LiveId, param.NotifyStr);
            }
            return success;
        }

        private string GetFFmpegFilePath()
        {
            return AutofacLocator.Current.Resolve<IConfigService>().GetFFmpegPath();
        }


    }
}
