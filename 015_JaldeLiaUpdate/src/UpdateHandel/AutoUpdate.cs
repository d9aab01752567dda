/*
 * Silent update path: it checks for an update and brings up the update view only when the package
 * is already downloaded. Otherwise it downloads the package without showing the update view and
 * exits.
 */
using JaldeLia.Update.Model;
using JaldeLia.Update.ViewModels;
using System;

namespace JaldeLia.Update.UpdateHandel
{
    /// <summary>
    /// 自动升级
    /// </summary>
    public class AutoUpdate : AbstractUpdate
    {
        public AutoUpdate(UpdateViewModel updateModel) : base(updateModel)
        {
        }

        /// <summary>
        /// This method is async void, so the caller cannot await it. It returns at the first await,
        /// and the rest continues on the captured context.
        /// </summary>
        public async override void StartCheckUpdate()
        {
            var updateResult = await GetUpdateResult();
            if (updateResult != UpdateStatus.Success)
            {
                ShutDown();
                return;
            }

            if (GetDownloadFileInfo().IsDownload)
            {
                _updateModel.ChangeUpdateStep(UpdateStep.ShowUpdateHint);
                ShowUpdateView();
            }
            else
            {
                await _updateModel.DownloadFileOnly();
                ShutDown();
            }
        }
    }
}
