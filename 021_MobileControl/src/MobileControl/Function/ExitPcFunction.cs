/*
 * Handles a phone's request to quit the desktop application. It replies to the sender with a
 * success status carrying the request key, and only after that send completes does it raise
 * ExitPc.
 */
using System;
using System.Threading.Tasks;
using Common.IM.Enums;
using Common.Log;
using MobileControl.Common;
using MobileControl.Enum;
using MobileControl.Extensions;
using MobileControl.Model;

namespace MobileControl.Function
{
    internal class ExitPcFunction : AbstractFunction
    {
        public ExitPcFunction(IMMessageTransfer service) : base(service)
        {
        }

        public event Action ExitPc;

        protected override bool Filter(in MobileControlDataType? type)
        {
            return type == MobileControlDataType.ExitPc;
        }

        protected override async ValueTask HandelData(FunctionContext context)
        {
            ComLogHelper.Info(string.Format("收到{0}端发送来的退出授课端的消息", context.Data.Client));
            var statusInfo = StatusInfoExtensions.CreateSuccessStatusInfo();
            var cmdType = MobileControlDataType.ExitPc;
            // The reply is awaited before ExitPc is raised, so the phone gets its answer before
            // any exit handling runs.
            await SendMessage(in cmdType, context.Data.Client.Value, in statusInfo, context.Key);
            ExitPc?.Invoke();
        }
    }
}
