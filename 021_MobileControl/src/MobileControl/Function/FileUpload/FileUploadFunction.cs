/*
 * Drives the upload exchange with remote clients. A StartUpload message picks the window that
 * should receive files. Each File message downloads the announced file into a local folder while
 * reporting to that window. EndUpload, or the window closing, releases the window. Every handled
 * message gets a status reply through SendMessage. Clients are tracked by platform type in a
 * shared list of UploadingTarget records guarded by _lock, each binding one window to the
 * platforms sending to it. SetUploadTargets and GetStatusView must both be supplied before the
 * first StartUpload arrives, because target selection reads both.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Common.CommonLibrary.Extensions;
using Common.IM.Enums;
using Common.Log;
using Common.Model.PluginsModel.MobileControl;
using Common.ServiceWeb;
using MobileControl.Common;
using MobileControl.Enum;
using MobileControl.Extensions;
using MobileControl.Model;

namespace MobileControl.Function.FileUpload
{
    internal class FileUploadFunction : AbstractFunction
    {
        public FileUploadFunction(IMMessageTransfer service) : base(service)
        {
        }

        /// <summary>
        /// 上传目标
        /// </summary>
        private Lazy<IUploadTarget>[] _uploadTargets;

        /// <summary>
        /// 获取当前状态窗口
        /// </summary>
        /// <returns></returns>
        public Func<(System.Windows.Window statusView, MobileControlStatusFrom from)> GetStatusView;

        /// <summary>
        /// Guards _uploadingTargets; the lookups return a copy taken inside the lock, so callers
        /// can loop over the result while ClearTarget removes entries.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// Holds at most one record per window, because AddTarget reuses an existing record for the
        /// same target, and each platform sits in at most one record, because AddTarget first
        /// clears any other binding.
        /// </summary>
        private readonly List<UploadingTarget> _uploadingTargets = new List<UploadingTarget>();

        protected override bool Filter(in MobileControlDataType? type)
        {
            // True only for the four upload message types.
            return type is
                MobileControlDataType.StartUpload
                or MobileControlDataType.EndUpload
                or MobileControlDataType.File
                or MobileControlDataType.CancelUpload;
        }

        protected override ValueTask HandelData(FunctionContext context)
        {
            // Client is assumed to be set on every upload message; its value identifies the sender
            // and is the key for all bindings below.
            PlatformType platformType = context.Data.Client!.Value;
            // Any other type maps to an already completed task, so no reply is sent for it.
            var task = context.Data.Type switch
            {
                MobileControlDataType.StartUpload => ReceiveStartUpload(platformType, context),
                MobileControlDataType.EndUpload => ReceiveEndUpload(platformType, context),
                MobileControlDataType.File => ReceiveFile(platformType, context),
                _ => Task.FromResult(false)
            };
            return new ValueTask(task);
        }

        /// <summary>
        /// 获取当前传入的目标上传信息
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        private IEnumerable<UploadingTarget> GetUploadingTarget(PlatformType type)
        {
            lock (_lock)
            {
                // ToList inside the lock gives a snapshot, so a later Add or Remove cannot break
                // the caller's enumeration.
                return _uploadingTargets.Where(m => m.PlatformTypes.Contains(type)).ToList();
            }
        }

        /// <summary>
        /// 获取目标是否存在
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        private UploadingTarget GetUploadingTarget(IUploadTarget target)
        {
            lock (_lock)
            {
                // Matches the window object by reference, so each window has at most one record.
                return _uploadingTargets.FirstOrDefault(m => m.Target == target);
            }
        }

        /// <summary>
        /// 接收文件
        /// </summary>
        /// <param name="platformType"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        private Task ReceiveFile(PlatformType platformType, FunctionContext context)
        {
            // Only the first record bound to this platform receives the file; under AddTarget's
            // rules there is at most one.
            UploadingTarget target = GetUploadingTarget(platformType).FirstOrDefault();
            bool isValid = target != null;
            if (target != null)
            {
                FileUploadInfo info = context.Data.GetBody<FileUploadInfo>();
                // DownloadFile is async void, so this returns as soon as the download starts; the
                // reply below means the file was accepted, not that it has arrived.
                DownloadFile(info, target.Target);
            }
            else
            {
                ComLogHelper.Info("接收到文件信息，但是当前不是上传中状态，所以取消这条文件信息");
            }
            // Without a binding, the client gets an error status asking it to open the whiteboard
            // or the quiz.
            StatusInfo statusInfo = isValid ? StatusInfoExtensions.CreateSuccessStatusInfo() : StatusInfoExtensions.CreateErrorStatusInfo("请打开白板或者测验作业");
            return SendMessage(MobileControlDataType.File, platformType, statusInfo, context.Key);
        }

        /// <summary>
        /// 结束上传
        /// </summary>
        /// <param name="platformType"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        private Task ReceiveEndUpload(PlatformType platformType, FunctionContext context)
        {
            // Drops this platform from every record; a window is told EndUpload only when its last
            // platform leaves.
            ClearTarget(platformType);
            var statusInfo = StatusInfoExtensions.CreateSuccessStatusInfo();
            return SendMessage(MobileControlDataType.EndUpload, platformType, statusInfo, context.Key);
        }

        /// <summary>
        /// 接收开始上传消息
        /// </summary>
        /// <param name="platformType"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        private async Task ReceiveStartUpload(PlatformType platformType, FunctionContext context)
        {
            StatusInfo result = null;
            // Target selection may create lazy targets and query the UI thread, so it is awaited
            // before any binding changes.
            var (target, errorMessage) = await GetCurrentTarget();
            if (target is null)
            {
                result = StatusInfoExtensions.CreateErrorStatusInfo(errorMessage);
            }
            else
            {
                FileUploadInfo fileInfo = context.Data.GetBody<FileUploadInfo>();
                string message = null;
                // The window decides whether it accepts this file type, and fills message with the
                // reason when it refuses.
                if (!target.GetCanUpload(fileInfo.FileType, out message))
                {
                    result = StatusInfoExtensions.CreateErrorStatusInfo(message);
                }
                else
                {
                    result = StatusInfoExtensions.CreateSuccessStatusInfo();
                    // The platform is bound before the reply is sent, so File messages that follow
                    // the reply already find their target.
                    AddTarget(platformType, target);
                    target.StartUpload();
                }
            }
            await SendMessage(MobileControlDataType.StartUpload, platformType, result, context.Key);
        }

        /// <summary>
        /// 获取当前的状态
        /// </summary>
        /// <returns></returns>
        private async ValueTask<(IUploadTarget target,string errorMessage)> GetCurrentTarget()
        {
            // Supplies the currently shown status window, which may be null, and where it was
            // opened from.
            var result = GetStatusView.Invoke();
            var statusView = result.statusView;
            var from = result.from;

            List<(IUploadTarget target, bool isActive, string errorMessage)> openTargets = new List<(IUploadTarget target, bool isActive, string errorMessage)>();
            // IsActive is read on the window's own dispatcher, because WPF objects may be touched
            // only on their thread; a missing window counts as inactive.
            bool isStatusActive = statusView != null && statusView.Dispatcher.Invoke(() =>
            {
                return statusView.IsActive;
            });
            // Targets are asked in array order, and the first one that reports it can open decides
            // alone: it is returned if active, otherwise its error message is returned. Example:
            // with A closed, B open but unable and active, and C able and inactive, C's message is
            // returned, and B is never chosen.
            foreach (Lazy<IUploadTarget> target in _uploadTargets)
            {
                (bool isActive, bool isCanOpen, string errorMessage, bool isOpen)= await target.Value.GetIsValid(isStatusActive,from);
                if (!isCanOpen)
                {

                    // Targets that cannot open but are already open are kept as fallbacks for
                    // after the loop.
                    if (isOpen)
                    {
                        openTargets.Add((target.Value,isActive,errorMessage));
                    }
                    continue;
                }
                if (isActive)
                {
                    return (target.Value, null);
                }
                else
                {
                    return (null, errorMessage);
                }
            }
            // Reached only when no target could open; if none is open either, the client is told
            // to open the whiteboard first.
            if (!openTargets.Any())
            {
                return (null, "请先打开微讲师授课端-白板");
            }
            // FirstOrDefault on a value tuple yields a default tuple with a null target, hence the
            // check on the target field.
            var isActiveTargets = openTargets.FirstOrDefault(m => m.isActive);
            if (isActiveTargets.target!=null)
            {
                return (isActiveTargets.target, null);
            }
            // No open target is active, so the error message of the first one in array order is
            // returned.
            var openFirst = openTargets.First();

            return (null,openFirst.errorMessage);
        }

        /// <summary>
        /// 绑定终端类型到对应的上传窗口
        /// </summary>
        /// <param name="platformType"></param>
        /// <param name="target"></param>
        private void AddTarget(PlatformType platformType, IUploadTarget target)
        {
            // Keeps a platform bound to one window: rebinding to the same window does nothing, and
            // rebinding elsewhere releases the old window first.
            UploadingTarget uploadingTarget = GetUploadingTarget(platformType).FirstOrDefault();
            if (uploadingTarget != null)
            {
                if (uploadingTarget.Target == target)
                {
                    return;
                }
                ClearTarget(platformType);
            }
            uploadingTarget = GetUploadingTarget(target);
            if (uploadingTarget == null)
            {
                uploadingTarget = new UploadingTarget(target);
                // Subscribed once, when the record is created, and removed in ClearTarget when its
                // last platform leaves, so one close runs CancelUpload once.
                target.ReceiveClosed += TargetOnReceiveClosed;
                lock (_lock)
                {
                    _uploadingTargets.Add(uploadingTarget);
                }
            }
            uploadingTarget.AddPlatform(platformType);
        }

        /// <summary>
        /// When a window closes, every platform bound to it is released and told the upload was
        /// cancelled.
        /// </summary>
        private void TargetOnReceiveClosed(IUploadTarget target)
        {
            CancelUpload(target);
        }

        /// <summary>
        /// 下载文件
        /// </summary>
        /// <param name="info"></param>
        /// <param name="target"></param>
        private async void DownloadFile(FileUploadInfo info, IUploadTarget target)
        {
            // A file without a type is treated as an image, which also selects the image URL form
            // below.
            FileUploadType fileType = info.FileType ?? FileUploadType.Image;
            string filePath = GetFileDownloadPath(info.FileName);
            // The window learns of the file before the download starts; progress and completion
            // are keyed by the same local path.
            target.AddFileStart(filePath, fileType);
            bool isSuccess = await WebRequestHelper.DownloadFile(GetDownloadUrl(info.FileUrl,fileType), filePath, (downloadSize) =>
            {
                // Progress is reported only when the sender gave a total size.
                if (!info.FileSize.HasValue)
                {
                    return;
                }
                int progress = GetDownloadProgress(downloadSize, info.FileSize.Value);
                target.AddFileProgress(filePath, progress);
            }).ConfigureAwait(false);
            // Because of ConfigureAwait(false), this call may run off the UI thread.
            target.AddFileCompleted(filePath, isSuccess, fileType);
            if (!isSuccess)
            {
                ComLogHelper.Info($"下载文件失败，路径：{info.FileUrl}");
            }
        }

        /// <summary>
        /// 获取传输进度
        /// </summary>
        /// <param name="curSize"></param>
        /// <param name="totalSize"></param>
        /// <returns></returns>
        private static int GetDownloadProgress(long curSize, long totalSize)
        {
            // An empty file counts as complete, which also avoids dividing by zero.
            if (totalSize == 0)
            {
                return 100;
            }
            if (curSize >= totalSize)
            {
                return 100;
            }
            // Gives an integer percent rounded down: 512 of 2048 bytes gives 51200 / 2048 = 25.
            // Multiplying before dividing keeps the precision, and the long arithmetic holds the
            // product for large files.
            return (int)(curSize * 100 / totalSize);
        }

        /// <summary>
        /// 取消上传
        /// </summary>
        /// <param name="target"></param>
        public void CancelUpload(IUploadTarget target)
        {
            // The record's platform list is a copy, so ClearTarget can remove entries while this
            // loop runs.
            var uploadingTarget = GetUploadingTarget(target);
            foreach (PlatformType platformType in uploadingTarget.PlatformTypes)
            {
                // Each platform is released before its message goes out; the last removal ends the
                // upload on the window.
                ClearTarget(uploadingTarget, platformType);
                StatusInfo statusInfo = StatusInfoExtensions.CreateSuccessStatusInfo();
                // No key is passed, because this message is not a reply to an incoming one.
                SendMessage(MobileControlDataType.CancelUpload, platformType, statusInfo);
            }
        }

        /// <summary>
        /// 清除传入的终端类型
        /// </summary>
        /// <param name="platformType"></param>
        private void ClearTarget(PlatformType platformType)
        {
            // Iterates a snapshot, so removing records inside the loop is allowed.
            foreach (var uploadingTarget in GetUploadingTarget(platformType))
            {
                ClearTarget(uploadingTarget, platformType);
            }
        }

        /// <summary>
        /// 清除传入的终端类型
        /// </summary>
        /// <param name="uploadingTarget"></param>
        /// <param name="platformType"></param>
        private void ClearTarget(UploadingTarget uploadingTarget, PlatformType platformType)
        {
            // While other platforms are still bound, the window's upload stays open.
            int count = uploadingTarget.RemovePlatform(platformType);
            if (count > 0)
            {
                return;
            }
            // Unsubscribes first, then unlists, then calls EndUpload, so a close raised after this
            // point no longer reaches CancelUpload for this record.
            uploadingTarget.Target.ReceiveClosed -= TargetOnReceiveClosed;
            lock (_lock)
            {
                _uploadingTargets.Remove(uploadingTarget);
            }
            uploadingTarget.Target.EndUpload();
        }

        /// <summary>
        /// 设置上传目标
        /// </summary>
        /// <param name="targets"></param>
        public void SetUploadTargets(Lazy<IUploadTarget>[] targets)
        {
            // Lazy entries let GetCurrentTarget create a target only when it is first asked, and
            // the array order sets its priority.
            _uploadTargets = targets;
        }

        /// <summary>
        /// 获取文件下载的路径
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        private string GetFileDownloadPath(string fileName)
        {
            // All received files go to one folder under the user's roaming application data.
            string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ElleTia\\MicroLecturer\\ReceiveMobileFile");
            // A fresh GUID name keeps files that share a name from colliding; only the sender's
            // extension is kept.
            string name = $"{Guid.NewGuid():N}{GetExtension(fileName)}";
            return Path.Combine(dir, name);
        }

        private string GetExtension(string fileName)
        {
            // For example, photo.png gives .png, while an empty name or plain photo gives .temp.
            string defaultExtension = ".temp";
            if (fileName.IsNullOrEmpty())
            {
                return defaultExtension;
            }
            string extension = Path.GetExtension(fileName);
            if (extension.IsNullOrEmpty())
            {
                return defaultExtension;
            }
            return extension;
        }

        /// <summary>
        /// 获取下载的url
        /// </summary>
        /// <param name="url"></param>
        /// <param name="uploadType"></param>
        private string GetDownloadUrl(string url, FileUploadType uploadType)
        {
            if (uploadType==FileUploadType.Image)
            {
                // For images, any existing query string is dropped and a fixed image-processing
                // query is appended, so a/b.jpg?t=1 becomes a/b.jpg plus that query; other types
                // use the URL as sent.
                int index = url.IndexOf('?');
                string baseUrl = index >= 0 ? url.Substring(0, index) : url;
                return baseUrl + "?x-oss-process=image/auto-orient,1";
            }
            return url;
        }
    }
}
