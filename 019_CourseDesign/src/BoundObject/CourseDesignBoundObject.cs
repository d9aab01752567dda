/*
 * Exposes methods to the course authoring page that each take a JSON options string and a
 * JavaScript callback. Upload and download work is forwarded to a TransferFactory, and outline
 * archives go to the catalog tree service. File dialogs and window changes are queued onto
 * _window's dispatcher, since WPF objects belong to their UI thread. Progress flows the other way:
 * the factory's Notify event is pushed to the page through _browser. Pause, cancel, retry, open
 * and delete calls identify a transfer only by the "id" field that GetId reads from options.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using CefSharp;
using CourseDesign.Common.Json;
using CourseDesign.IService;
using CourseDesign.Model;
using CourseDesign.Model.Transfer;
using CourseDesign.Service.Transfer;
using CourseDesign.ViewModel;
using Log.Common;
using Microsoft.Win32;
using Mvvm.Common;

namespace CourseDesign.BoundObject
{
    public class CourseDesignBoundObject : AbstractBoundObject
    {
        private readonly IConfigService _configService;
        private CourseDesignViewModel viewModel;
        private readonly IFileExtensionService _fileService;
        private readonly TransferFactory _transferFactory;
        /// <summary>
        /// Lets only one GetFileList run at a time, so overlapping page requests do not interleave
        /// their listings.
        /// </summary>
        private SemaphoreSlim _slmiLock = new SemaphoreSlim(1, 1);
        private readonly ICourseCatalogTreeService _catalogTreeService;

        public CourseDesignBoundObject(LoginInfo loginInfo, IConfigService configService,
            IRequestHandler requestHandler, ILog log, CourseDesignViewModel viewModel,
            IFileExtensionService fileService, TransferFactory transferFactory,
            ICourseCatalogTreeService catalogTreeService)
            : base(loginInfo, requestHandler, log)
        {
            _configService = configService;
            this.viewModel = viewModel;
            _fileService = fileService;
            _transferFactory = transferFactory;
            _catalogTreeService = catalogTreeService;
            // Every Notify the factory raises is forwarded to the page for as long as the factory
            // holds this handler.
            _transferFactory.Notify += ViewModelOnNotify;
        }

        /// <summary>
        /// The page opened is the configured H5Url followed by the course hash route.
        /// </summary>
        protected override string Url => $"{_configService.GetConfig().H5Url}/#/course";

        protected override IViewModel GetModel()
        {
            return viewModel;
        }

        public void PauseUploadFile(string options, IJavascriptCallback callback)
        {
            var id = GetId(options);
            _transferFactory.PauseUploadFile(id);
        }


        public void CancelUploadFile(string options, IJavascriptCallback callback)
        {
            var id = GetId(options);
            _transferFactory.CancelUploadFile(id);
        }
        public void ReUploadFile(string options, IJavascriptCallback callback)
        {
            var id = GetId(options);
            _transferFactory.ReUploadFile(id);
        }

        public void UploadFile(string options, IJavascriptCallback callback)
        {
            // InvokeAsync returns at once, so the page's call is not held while the user picks a
            // file on the UI thread.
            _window.Dispatcher.InvokeAsync(() =>
            {
                var info = options.JsonFromString<UploadFileInfo>();
                var ofd = new OpenFileDialog { Multiselect = false, Filter = _fileService.GetFilter(info.FormatList) };
                var result = ofd.ShowDialog(_window);
                // A closed or cancelled dialog ends here without calling back.
                if (result != true) return;
                // The first delegate lets the factory check the chosen file against info.MaxSize
                // and report a rejection with its code. The second reports a failed upload.
                _transferFactory.StartUpload(TransferSource.Teacher, null, info, ofd.FileName,
                    async () =>
                        await _transferFactory.CheckFileValid(ofd.FileName, info.MaxSize,
                            (obj, code, msg) => callback.NotifyFail(obj, msg, code)), () =>
                    {
                        callback.NotifyFail(null, "上传失败");
                    });
            });
        }


        public void OpenFile(string options, IJavascriptCallback callback)
        {
            var id = GetId(options);
            if (!_transferFactory.OpenDownloadFile(id))
            {
                callback.NotifyFail(null, "打开失败");
            }
        }

        public void DeleteFile(string options, IJavascriptCallback callback)
        {
            var id = GetId(options);
            _transferFactory.DeleteDownloadFile(id);
        }

        public async void DownloadFile(string options, IJavascriptCallback callback)
        {
            await _window.Dispatcher.InvokeAsync(async () =>
            {
                var info = options.JsonFromString<TransferFileInfo>();
                // The filter comes from the extension without its dot, e.g. "report.pdf" gives
                // ".pdf" and then "pdf". The suggested name keeps the original file name.
                var ofd = new SaveFileDialog { Filter = _fileService.GetFilter(Path.GetExtension(info.FileName).TrimStart('.')), FileName = info.FileName };
                var result = ofd.ShowDialog(_window);
                if (result != true) return;
                // The download is awaited inside the dispatcher lambda, and the outer await waits
                // only for that lambda to be queued and started.
                await _transferFactory.StartDownload(
                        TransferSource.Teacher, info, ofd.FileName);
            });
        }

        public void ReDownloadFile(string options, IJavascriptCallback callback)
        {
            var id = GetId(options);
            // A false result means the factory could not find what it needs to restart this id,
            // and the page is told so.
            if (!_transferFactory.ReDownloadFile(id))
            {
                callback.NotifyFail(null, "下载失败，查找当前文件缓存失败");
            }
        }

        public void CancelDownloadFile(string options, IJavascriptCallback callback)
        {
            var id = GetId(options);
            _transferFactory.CancelDownloadFile(id);
            // Success is reported straight after the factory call, without any result from it.
            callback.NotifySuccess();
        }

        protected override async void SelfOpenWindow(OpenWindowData data)
        {
            switch (data.Key)
            {
                case OpenWindowDataKey.CourseDesign:
                    // The chosen course id is stored in _loginInfo.Key before the window grows.
                    // Keys other than these two change nothing.
                    _loginInfo.Key = data.CourseId;
                    SetWindowState(WindowState.Maximized);
                    break;
                case OpenWindowDataKey.CourseList:
                    SetWindowState(WindowState.Normal);
                    // Returning to the course list empties the factory's transfers after the
                    // restore has been queued.
                    await _transferFactory.Clear();
                    break;
            }
        }

        private void SetWindowState(WindowState state)
        {
            // SystemIdle queues the change behind all other dispatcher work, and BeginInvoke
            // returns without waiting for it.
            _window.Dispatcher.BeginInvoke(new Action(() =>
            {
                _window.WindowState = state;
            }), DispatcherPriority.SystemIdle);
        }


        public async void GetFileList(string options, IJavascriptCallback callback)
        {
            try
            {
                // A second call waits here until the first has sent all of its files. The finally
                // block frees the slot even after an error, which is only logged.
                await _slmiLock.WaitAsync();
                // Each file the factory produces is sent to the page as its own success
                // notification.
                await _transferFactory.GetAndTransferFiles(info => callback.NotifySuccess(info));
            }
            catch (Exception e)
            {
                _log.Error(e);
            }
            finally
            {
                _slmiLock.Release();
            }
        }

        private void ViewModelOnNotify(TransferFactory factory, NotifyArgs args)
        {
            _browser.NotifySuccess(args.FileInfo);
        }

        private string GetId(string options)
        {
            // Null or empty options give a null id. Otherwise options must be a JSON object:
            // {"id":"42"} yields "42", and an object without "id" yields null.
            if (string.IsNullOrEmpty(options))
                return null;
            var jobject = Newtonsoft.Json.Linq.JObject.Parse(options);
            var id = jobject?.GetValue("id")?.ToObject<string>();
            return id;
        }

        public void ExportCourse(string options, IJavascriptCallback callback)
        {
            var treeInfo = options.JsonFromString<CatalogTreeInfo>();
            // Both the file name and the content must be present before any dialog is shown.
            // Otherwise the page is told at once and the options are logged.
            if (string.IsNullOrEmpty(treeInfo?.FileName) || string.IsNullOrEmpty(treeInfo?.Content))
            {
                callback.NotifyFail(null, "导出失败");
                _log.Info($"导出失败,参数：{options}");
                return;
            }
            _window.Dispatcher.InvokeAsync(async () =>
            {
                var sfd = new SaveFileDialog();
                sfd.Filter = ".zip|*.zip";
                // The suggested name drops the original extension, e.g. "Outline.json" becomes
                // "Outline", and the .zip filter supplies the new one.
                sfd.FileName = Path.GetFileNameWithoutExtension(treeInfo.FileName);
                var result = sfd.ShowDialog(_window);
                if (result != true) return;
                // The chosen path travels to the service inside treeInfo rather than as a separate
                // argument.
                treeInfo.ZipFileName = sfd.FileName;
                if (_catalogTreeService.Export(treeInfo))
                {
                    callback.NotifySuccess(null, "导出成功");
                }
                else
                {
                    callback.NotifyFail(null, "导出失败");
                }
            });
        }

        public void ImportCourse(string options, IJavascriptCallback callback)
        {
            var jobject = Newtonsoft.Json.Linq.JObject.Parse(options);
            var fileExtList = jobject.GetValue("fileExt")?.ToObject<string[]>();
            // A missing or empty fileExt array fails before any dialog opens.
            if (fileExtList == null || !fileExtList.Any())
            {
                callback.NotifyFail(null, "导入失败");
                _log.Info($"导入失败,参数：{options}");
                return;
            }
            // The lambda contains no await, so the dialog and the import run to completion before
            // Invoke returns.
            _window.Dispatcher.Invoke(async () =>
            {
                var ofd = new OpenFileDialog();
                ofd.Multiselect = false;
                // Extensions are expected with their leading dot, e.g. [".zip", ".json"] gives
                // "*.zip;*.json" as both the label text and the pattern.
                var filterContent = string.Join(";", fileExtList.Select(filter => $"*{filter}"));
                ofd.Filter = $"课程目录文件({filterContent})|{filterContent}";
                var result = ofd.ShowDialog(_window);
                if (result != true) return;
                CatalogTreeInfo info = null;
                // On success, Import fills info with the loaded outline, and info is then returned
                // to the page.
                var flag = _catalogTreeService.Import(ofd.FileName, out info);
                if (flag)
                {
                    callback.NotifySuccess(info, "导入成功");
                }
                else
                {
                    callback.NotifyFail(null, "导入失败");
                }
            });
        }

    }
}
