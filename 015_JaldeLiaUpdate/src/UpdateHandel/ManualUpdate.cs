/*
 * User-initiated update path: it shows the update view at once and runs the update check. It keeps
 * the checking state visible for at least two seconds, then switches the view to the step that
 * matches the result.
 */
using JaldeLia.Update.Model;
using JaldeLia.Update.ViewModels;
using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace JaldeLia.Update.UpdateHandel
{
    /// <summary>
    /// 手动升级
    /// </summary>
    public class ManualUpdate : AbstractUpdate
    {
        public ManualUpdate(UpdateViewModel updateModel) : base(updateModel)
        {
        }

        public async override void StartCheckUpdate()
        {

            ShowUpdateView();

            //至少等待2000毫秒
            Stopwatch stop = new Stopwatch();
            stop.Start();

            var status = await GetUpdateResult();

            stop.Stop();
            // Pads the wait to 2000 ms in total: a check taking 500 ms adds a 1500 ms delay, and
            // one taking 2500 ms adds none.
            double dif = 2000 - stop.Elapsed.TotalMilliseconds;
            if (dif > 0)
            {
                await Task.Delay((int)dif);
            }

            switch (status)
            {
                case UpdateStatus.Success:
                    _updateModel.ChangeUpdateStep(UpdateStep.ShowUpdateHint);
                    break;
                case UpdateStatus.NoRefresh:
                    _updateModel.ChangeUpdateStep(UpdateStep.NoRefresh);
                    break;
                // Any other status, including failures, shows the error step.
                default:
                    _updateModel.ChangeUpdateStep(UpdateStep.Error);
                    break;
            }
        }
    }
}
