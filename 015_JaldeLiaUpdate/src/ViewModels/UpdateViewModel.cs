/*
 * Drives one update run through its stages: fetching the update info from the server, showing the
 * hint, starting the unzip helper, closing the listed running programs, downloading the package
 * with progress, unzipping it, recording the new version and relaunching the configured programs.
 * The UpdateStep property selects the stage shown in the window. GetUpdateResult must succeed
 * first, since it stores the update info that download, unzip and version change read. Failures
 * are reported through UploadError and end in the Error step. Closing is vetoed during unzipping
 * unless the model itself asked to close, and every completed close calls ShutDown.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using CourseDesign.Common.Json;
using Log.Common;
using Mvvm.Common;
using Mvvm.Common.Commands;
using UnzipModel;
using JaldeLia.Update.Common;
using JaldeLia.Update.Model;
using JaldeLia.Update.Service.IService;
using JaldeLia.Update.Unzip;

namespace JaldeLia.Update.ViewModels
{
    public class UpdateViewModel : ViewModelBase, IModelClose, IModelLoaded, IModelClosing, IModelCloseCompleted
    {
        private readonly IConfigService _configService;

        private readonly ILog _log;

        private readonly UnzipClient _unzipClient;
        /// <summary>
        /// Read once in the constructor; StartMainProgram reads the config from the service again
        /// instead.
        /// </summary>
        private readonly UpdateConfigInfo _updateConfigInfo;
        private readonly UploadError _uploadError;
        private string _curVersion;

        private int _downloadPercent;
        private string _fileSizeStr;
        private bool _isMustUpdate;
        private string _newVersion;

        private string _unzipFileName;
        private int _unzipPercent;
        /// <summary>
        /// Set only by a successful GetUpdateResult and null until then.
        /// </summary>
        private UpdateFileInfo _updateFileInfo;
        private string _updateHint;
        private Model.UpdateStep _updateStep;

        private string _tordenexWebsite;
        /// <summary>
        /// Set when CloseModel raises CloseRequest, which lets Closing allow a close even during
        /// the UnZipFile step.
        /// </summary>
        private bool _isCloseRequested;

        public CloseModel CloseModel { get; } = new CloseModel();

        public UpdateViewModel(UploadError uploadError, IConfigService configService, ILog log
            , UnzipClient unzipClient
        )
        {
            _uploadError = uploadError;
            _log = log;
            _configService = configService;
            _unzipClient = unzipClient;
            // The config is loaded once here, and the error uploader is initialised from it before
            // any upload can happen.
            _updateConfigInfo = configService.Get();
            _uploadError.InitUrl(_updateConfigInfo);
            CloseModel.CloseRequest += () => _isCloseRequested = true;
        }

        /// <summary>
        ///     是否强制更新
        /// </summary>
        public bool IsMustUpdate
        {
            get => _isMustUpdate;
            set => SetProperty(ref _isMustUpdate, value);
        }

        /// <summary>
        ///     升级版本大小
        /// </summary>
        public string FileSizeStr
        {
            get => _fileSizeStr;
            set => SetProperty(ref _fileSizeStr, value);
        }

        /// <summary>
        ///     更新提示
        /// </summary>
        public string UpdateHint
        {
            get => _updateHint;
            set => SetProperty(ref _updateHint, value);
        }

        /// <summary>
        ///     官网网址
        /// </summary>
        public string TordenexWebsite
        {
            get => _tordenexWebsite;
            set => SetProperty(ref _tordenexWebsite, value);
        }

        /// <summary>
        ///     最新版本
        /// </summary>
        public string NewVersion
        {
            get => _newVersion;
            set => SetProperty(ref _newVersion, value);
        }

        /// <summary>
        ///     当前版本
        /// </summary>
        public string CurVersion
        {
            get => _curVersion;
            set => SetProperty(ref _curVersion, value);
        }

        /// <summary>
        ///     解压的文件名
        /// </summary>
        public string UnzipFileName
        {
            get => _unzipFileName;
            set => SetProperty(ref _unzipFileName, value);
        }

        /// <summary>
        ///     解压的百分比
        /// </summary>
        public int UnzipPercent
        {
            get => _unzipPercent;
            set => SetProperty(ref _unzipPercent, value);
        }

        /// <summary>
        ///     下载的百分比
        /// </summary>
        public int DownloadPercent
        {
            get => _downloadPercent;
            set => SetProperty(ref _downloadPercent, value);
        }

        /// <summary>
        ///     动作阶段
        /// </summary>
        public UpdateStep UpdateStep
        {
            get => _updateStep;
            set => SetProperty(ref _updateStep, value);
        }

        public ICommand UpdateCommand { get; set; }

        public ICommand JumpWebsiteCommand { get; set; }

        public ICommand NotUpdateCommand { get; set; }

        /// <summary>
        /// If the user closes at the hint step of a mandatory update, the configured programs are
        /// closed before ShutDown runs.
        /// </summary>
        public async void CloseCompleted()
        {
            if (UpdateStep == UpdateStep.ShowUpdateHint && IsMustUpdate)
            {
                await CloseMainProgram();
            }

            ShutDown();
        }

        public bool Closing()
        {
            return UpdateStep != UpdateStep.UnZipFile || _isCloseRequested; // 自己要求的关闭（安装完成）不拦截
        }

        public void Loaded()
        {
            TordenexWebsite = _updateConfigInfo.TordenexWebsite;
            CurVersion = _updateConfigInfo.ShowVersion.GetVersionShow();
        }

        protected override void Initialize()
        {
            base.Initialize();
            UpdateCommand = new DelegateCommand(StartUpdate, false);
            JumpWebsiteCommand = new DelegateCommand(JumpWebsite, false);
            NotUpdateCommand = new DelegateCommand(CancelUpdate, false);
        }

        private void JumpWebsite()
        {
            try
            {
                // Process.Start opens the address with the shell's default handler; any failure is
                // only logged.
                Process.Start(TordenexWebsite);
            }
            catch (Exception e)
            {
                _log.Error(e);
            }
        }

        #region 方法

        /// <summary>
        ///     更改步骤
        /// </summary>
        /// <param name="updateStep"></param>
        public void ChangeUpdateStep(UpdateStep updateStep)
        {
            // Entering ShowUpdateHint copies the fetched update info into the bound properties
            // before the step changes, so the hint view shows filled values.
            if (updateStep == UpdateStep.ShowUpdateHint)
            {
                LoadUpdateResult();
            }

            UpdateStep = updateStep;
        }
        private async Task<bool> StartUnzip()
        {
            try
            {
                // Both a false result and an exception are reported and yield false, so
                // StartUpdate only has to check the boolean.
                bool isStart = await _unzipClient.Start();
                if (!isStart)
                {
                    await _uploadError.Upload("启动解压程序失败");
                }
                return isStart;
            }
            catch (Exception e)
            {
                await _uploadError.Upload("启动解压程序失败", e);
                return false;
            }
        }

        /// <summary>
        ///     开始更新
        /// </summary>
        public async void StartUpdate()
        {
            // The unzip helper is started before programs are closed, because CloseMainProgram may
            // fall back to killing processes through it.
            var isStartUnzip= await StartUnzip();
            if (!isStartUnzip)
            {
                ChangeUpdateStep(UpdateStep.Error);
                return;
            }
            var isCloseMainProgram = await CloseMainProgram();
            if (!isCloseMainProgram)
            {
                ChangeUpdateStep(UpdateStep.Error);
                return;
            }

            // A package already recorded as downloaded goes straight to unzipping; otherwise it is
            // downloaded first.
            var downloadFileInfo = GetDownloadFileInfo();

            if (downloadFileInfo.IsDownload) await UnzipFile(downloadFileInfo.FilePath);
            else await DownloadFile();
        }


        /// <summary>
        ///     取消更新
        /// </summary>
        public void CancelUpdate()
        {
            CloseModel.Close();
        }

        /// <summary>
        ///     启动主讲中心
        /// </summary>
        public async Task StartMainProgram()
        {
            //启动所有配置过的程序
            string[] startPrograms = _configService.Get().StartPrograms;
            // A null or empty list means there is nothing to relaunch.
            if (startPrograms == null || startPrograms.Length <= 0)
            {
                return;
            }

            foreach (string startProgram in startPrograms)
            {
                // Each entry is combined with the main program directory and normalised, e.g.
                // "bin\a.exe" becomes the full path of a.exe inside that directory's bin folder.
                string runName = Path.Combine(UpdateHelper.GetMainRunDir(), startProgram);
                runName = Path.GetFullPath(runName);
                // Programs are started through the unzip helper; a failure is uploaded and the
                // loop goes on with the next entry.
                UnZipReceiveInfo  result=await _unzipClient.StartProgram(runName);
                if (!result.IsSuccess)
                {
                    await _uploadError.Upload("启动主程序失败："+runName+","+result.ErrorMsg);
                }
            }
        }

        //关闭主讲程序
        private async Task<bool> CloseMainProgram()
        {
            // Escalates in stages and rechecks which listed programs still run after each one:
            // asking the blackboard tool to exit, waiting, killing locally, then killing through
            // the unzip helper. It returns false, and uploads the remaining names, only if some
            // programs outlast every stage.
            var closePrograms = _updateConfigInfo.ClosePrograms;
            var runExeNames = UpdateHelper.GetRunningPrograms(closePrograms).ToArray();

            //关闭所有正在运行的主讲程序
            if (!runExeNames.Any())
            {
                return true;
            }

            //程序通讯, 让板书工具自己退出

            try
            {
                // A failed request is only logged; the process checks below still run.
                await new BlackboardConnectClient().Close();
            }
            catch (Exception e)
            {
                _log.Error(@"通过进程通讯关闭板书工具失败", e);
            }

            //等待退出
            await Task.Delay(500);
            // After the 500 ms wait, only the names still running at the previous check are
            // checked again.
            runExeNames = UpdateHelper.GetRunningPrograms(runExeNames).ToArray();

            //关闭所有正在运行的主讲程序
            if (!runExeNames.Any())
            {
                return true;
            }

            //主动关闭进程 
            runExeNames = UpdateHelper.KillProgram(runExeNames).ToArray();
            //关闭所有正在运行的主讲程序
            if (!runExeNames.Any())
            {
                return true;
            }

            // Last resort for processes the local kill could not end.
            var result= await  UpdateHelper.KillProgramFormUnzip(_unzipClient, runExeNames);
            //关闭所有正在运行的主讲程序
            runExeNames = result.ToArray();
            if (!runExeNames.Any())
            {
                return true;
            } 
            // E.g. if a.exe and b.exe are still running, the message ends with "a.exe,b.exe".
            await _uploadError.Upload("关闭进程失败，"+ String.Join(",",runExeNames));
            return false;
        }

        /// <summary>
        ///     获取下载文件信息
        /// </summary>
        /// <returns></returns>
        public DownloadFileInfo GetDownloadFileInfo()
        {
           // Looks up stored download info for the current update; its IsDownload flag tells
           // StartUpdate whether the package is already present.
           return  _configService.GetDownloadFileInfo(_updateFileInfo);
        }

        /// <summary>
        ///     关闭系统
        /// </summary>
        public void ShutDown()
        {
            UpdateHelper.ShutDown();
        }
        /// <summary>
        ///     更新下载进度
        /// </summary>
        /// <param name="percent"></param>
        private void UpdateDownloadPercent(int percent)
        {
            DownloadPercent = percent;
        }

        /// <summary>
        ///     下载文件
        /// </summary>
        /// <returns></returns>
        private async  Task DownloadFile()
        {
            // Switches the view to the download stage before the transfer so the progress bar is
            // visible while it runs.
            ChangeUpdateStep(UpdateStep.DownloadFile);
            var result = await DownloadFileOnly();
            var isTrue = result.Item1;
            var downloadFileInfo = result.Item2;
            if (isTrue)
            {
                await UnzipFile(downloadFileInfo.FilePath);
            }
            else
            {
                ChangeUpdateStep(UpdateStep.Error);
            }

        }

        /// <summary>
        /// 下载文件
        /// </summary>
        /// <returns></returns>
        public async Task<(bool, DownloadFileInfo)> DownloadFileOnly()
        {
            // The download directory is emptied first, so older files are removed before the new
            // package is written.
            _configService.ClearDownloadDir();
            var downloadFileInfo = _configService.CreateDownloadFileInfo(_updateFileInfo);
            var filePath = downloadFileInfo.FilePath;
           // The URL is built from the attachment id; the expected file size and the progress
           // callback go to the helper, which returns success plus an error remark.
           var   result = await UpdateHelper.DownloadUpdateFile(_updateConfigInfo.GetDownloadFileUrl( _updateFileInfo.AttachmentId)
                , filePath, _updateFileInfo.FileSize,UpdateDownloadPercent);
        var isTrue = result.Item1;
        var remark = result.Item2;
        if (!isTrue)
        {
            await _uploadError.Upload(remark);
        }
        else
        {
            // Download info is saved only on success, which lets a later run reuse the package
            // through GetDownloadFileInfo.
            _configService.SaveDownloadFileInfo(downloadFileInfo);
        }
            return (isTrue, downloadFileInfo);
        }

        /// <summary>
        ///     解压文件
        /// </summary>
        /// <param name="downloadFilePath"></param>
        /// <returns></returns>
        private async Task UnzipFile(string downloadFilePath)
        {
            // Entering UnZipFile also makes Closing refuse user closes until the model closes
            // itself.
            ChangeUpdateStep(UpdateStep.UnZipFile);
            var result = await UpdateHelper.UnzipFile(_unzipClient, downloadFilePath, UpdateUnzipPercent);
            var isTrue = result.Item1;
            var remark = result.Item2;
            if (!isTrue)
            {
                await _uploadError.Upload(remark);
                // The download directory is cleared after a failed unzip, so the package is not
                // kept.
                _configService.ClearDownloadDir();
                ChangeUpdateStep(UpdateStep.Error);
                return;
            }

            // The new version code is recorded only after a successful unzip; if recording fails,
            // the package is kept and the step becomes Error.
            var result1 = await _configService.ChangeVersion(_updateFileInfo.NewesProVersionCode);
            isTrue = result1.Item1;
            remark = result1.Item2;
            if (!isTrue)
            {
                await _uploadError.Upload(remark);
                ChangeUpdateStep(UpdateStep.Error);
                return;
            }
            // Success path: clear the package, relaunch the configured programs, then close
            // through CloseModel so that Closing lets the close pass despite the UnZipFile step.
            _configService.ClearDownloadDir();
            await StartMainProgram();
            CloseModel.Close();
        }

        /// <summary>
        ///     更新解压的进度
        /// </summary>
        /// <param name="percent"></param>
        /// <param name="fileName"></param>
        private void UpdateUnzipPercent(int percent, string fileName)
        {
            UnzipPercent = percent;
            UnzipFileName = fileName;
        }

        /// <summary>
        ///     获取更新的结果
        /// </summary>
        /// <returns></returns>
        public async Task<UpdateStatus> GetUpdateResult()
        {
            // Errors in fetching or parsing are uploaded with the URL and yield Error.
            var url=_updateConfigInfo.GetUpdateInfoUrl();
         
            try
            {
                var resultJson = await url.QueryStrGetWebService();
                _log.Info(  "获取更新信息:\r\n" +resultJson);
                var resultModel = resultJson.JsonFromString<ResponseBase<UpdateFileInfo>>();
                // Status 0 with a result stores it and returns Success, and status 2 returns
                // NoRefresh. Status 0 without a result, any other status or a null response falls
                // through to Error.
                switch (resultModel?.Status)
                {
                    case 0:
                        if (resultModel.Result != null)
                        {
                            _updateFileInfo=resultModel.Result;
                            return UpdateStatus.Success;
                        }
                        break;
                    case 2:
                        return UpdateStatus.NoRefresh;
                }
            }
            catch (Exception ex)
            {
               await _uploadError.Upload(url,ex);
            }
            return UpdateStatus.Error;
        }
        /// <summary>
        ///     赋值
        /// </summary>
        private void LoadUpdateResult()
        {
            // Fills the hint fields from the stored update info; the version code and file size go
            // through the display formatting extensions.
            NewVersion = (_updateFileInfo?.NewesProVersionCode).GetVersionShow();
            UpdateHint = _updateFileInfo?.ChangeNote;
            FileSizeStr = (_updateFileInfo?.FileSize).GetByteSizeStr();
            IsMustUpdate = _updateFileInfo.GetIsMustUpdate();
        }

        #endregion
    }
}
