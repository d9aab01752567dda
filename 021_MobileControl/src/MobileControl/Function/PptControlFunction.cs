/*
 * Turns PptControl messages from phones into presentation commands and sends slide status back.
 * Commands run through the PptControl delegate, which returns the resulting status. For Play and
 * Stop, when that first result does not show the wanted state, the code polls the cached status
 * for up to two seconds. ReportStatus updates that cache and pushes each change to the platform
 * that last entered the presentation or turned a page, until ExitPpt clears it.
 */
using System;
using System.Threading.Tasks;
using Common.IM.Enums;
using Common.Model.PluginsModel.MobileControl;
using MobileControl.Common;
using MobileControl.Enum;
using MobileControl.Extensions;
using MobileControl.Model;

namespace MobileControl.Function
{
    internal class PptControlFunction : AbstractFunction
    {
        /// <summary>
        /// Must be set before Play, Stop or EnterPpt arrive, because those paths invoke it
        /// directly; only paging checks it for null.
        /// </summary>
        public Func<PptControlCmd, PptStatusChangeInfo> PptControl;

        /// <summary>
        /// Latest known status. It is written by EnterPpt and ReportStatus, and read by CheckStatus
        /// polling and page replies.
        /// </summary>
        private PptStatusChangeInfo _pptStatusInfo;
        /// <summary>
        /// The platform that receives status pushes; while it is null, ReportStatus only updates
        /// the cache.
        /// </summary>
        private PlatformType? _playPlatformType;

        public PptControlFunction(IMMessageTransfer service) : base(service)
        {
        }

        protected override bool Filter(in MobileControlDataType? type)
        {
            return type == MobileControlDataType.PptControl;
        }

        protected override async ValueTask HandelData(FunctionContext context)
        {
            var pptCmdInfo = context.Data.GetBody<PptCmdInfo>();
            await ReceivePptControlCmdMessage(pptCmdInfo, context.Data.Client.Value, context.Key);
        }

        private async ValueTask ReceivePptControlCmdMessage(PptCmdInfo cmdInfo, PlatformType platformType, string key)
        {
            switch (cmdInfo.Cmd)
            {
                case PptControlCmd.Play:
                    // ReceiveStartPlay and ReceiveStopPlay are async void, so this switch returns
                    // before their replies are sent.
                    ReceiveStartPlay(platformType, key);
                    break;
                case PptControlCmd.Stop:
                    ReceiveStopPlay(platformType, key);
                    break;
                case PptControlCmd.Pre:
                case PptControlCmd.Next:
                    await ReceivePage(cmdInfo.Cmd, platformType, key);
                    break;
                case PptControlCmd.EnterPpt:
                    await ReceiveEnterPpt(platformType, key);
                    break;
                case PptControlCmd.ExitPpt:
                    ReceiveExitPpt();
                    break;
            }
        }

        private async Task ReceivePage(PptControlCmd cmd, PlatformType platformType, string key)
        {
            _playPlatformType = platformType;

            // The reply is sent before the command runs, so it carries the status from before the
            // page turn; the new page reaches the phone only through ReportStatus.
            await SendSuccessMessage(platformType, _pptStatusInfo, key);

            PptControl?.Invoke(cmd);
        }

        private async void ReceiveStopPlay(PlatformType platformType, string key)
        {
            var resultStatus = PptControl(PptControlCmd.Stop);

            // Stop counts as done when the presentation is either no longer playing or no longer
            // open.
            Func<PptStatusChangeInfo, bool> checkFunc = status => !status.IsPlay || !status.IsOpen;
            var result = checkFunc(resultStatus);
            if (!result)
            {
                (result, resultStatus) = await CheckStatus(checkFunc);
            }

            if (result)
            {
                await SendSuccessMessage(platformType, resultStatus, key);
            }
            else
            {
                await SendErrorMessage(platformType, "结束PPT失败", key);
            }
        }

        private void ReceiveExitPpt()
        {
            _playPlatformType = null;
        }

        private async Task ReceiveEnterPpt(PlatformType platformType, string key)
        {
            _playPlatformType = platformType;

            var info = PptControl(PptControlCmd.EnterPpt);
            _pptStatusInfo = info;
            await SendSuccessMessage(platformType, info, key)
                .ConfigureAwait(false);
        }

        private async void ReceiveStartPlay(PlatformType platformType, string key)
        {
            var info = PptControl(PptControlCmd.Play);

            if (!info.IsPlay)
            {
                // Only the status is kept. On timeout it is the last cached value, and its IsOpen
                // flag picks the error text below.
                info = (await CheckStatus(tempStatusInfo => tempStatusInfo.IsPlay)).Item2;
            }

            if (info.IsPlay)
            {
                await SendSuccessMessage(platformType, info, key);
            }
            else
            {
                var message = info.IsOpen ? "播放PPT失败" : "请先打开PPT";
                await SendErrorMessage(platformType, message, key);
            }
        }

        private async Task<(bool Suc, PptStatusChangeInfo Info)> CheckStatus(
            Func<PptStatusChangeInfo, bool> checkFunc)
        {
            // 100 polls at 20 ms each give about two seconds. Only _pptStatusInfo is reread, so
            // success depends on ReportStatus updating it during that time.
            for (var i = 0; i < 100; i++)
            {
                await Task.Delay(20);
                var info = _pptStatusInfo;
                if (checkFunc(info))
                {
                    return (true, info);
                }
            }

            return (false, _pptStatusInfo);
        }

        private Task SendErrorMessage(in PlatformType platformType, in string message, in string key)
        {
            var statusInfo = StatusInfoExtensions.CreateErrorStatusInfo(message);
            return SendMessage(in platformType, statusInfo, in key);
        }

        private Task SendSuccessMessage(in PlatformType platformType, in PptStatusChangeInfo statusInfo,
            in string key = null)
        {
            // Maps TotalPage and CurPage onto the phone-facing TotalCount and SelectPage fields.
            var statusInfo2 = StatusInfoExtensions.CreateSuccessStatusInfo<PptStatusInfo>();
            statusInfo2.TotalCount = statusInfo.TotalPage;
            statusInfo2.SelectPage = statusInfo.CurPage;
            statusInfo2.IsPlay = statusInfo.IsPlay;
            statusInfo2.IsOpen = statusInfo.IsOpen;
            return SendMessage(platformType, statusInfo2, key);
        }

        /// <param name="info">最新状态信息</param>
        public void ReportStatus(in PptStatusChangeInfo info)
        {
            // Repeated identical reports are dropped, so the phone gets one push per change.
            if (_pptStatusInfo.Equals(info))
            {
                return;
            }
            _pptStatusInfo = info;

            if (!_playPlatformType.HasValue)
            {
                return;
            }

            var type = _playPlatformType.Value;
            // Not awaited, so the push runs in the background and its result is ignored.
            SendSuccessMessage(in type, info);
        }


        private Task SendMessage(in PlatformType platformType, in StatusInfo body = null, in string key = null)
        {
            var cmdType = MobileControlDataType.PptControl;
            return SendMessage(in cmdType, in platformType, body, in key);
        }
    }
}
