/*
 * Passes each incoming IM message through a fixed pipeline: the subclass Filter on its type,
 * optional logging, a check that it targets the PC client, then the subclass HandelData. The
 * constructor attaches the handler to the transfer's ReceiveData event, and Dispose detaches it.
 */
using System;
using System.Threading.Tasks;
using Common.IM.Enums;
using Common.Log;
using MobileControl.Common;
using MobileControl.Enum;
using MobileControl.Model;
using StatusInfo = MobileControl.Model.StatusInfo;

namespace MobileControl.Function
{
    internal abstract class AbstractFunction : IDisposable
    {
        protected readonly IMMessageTransfer service;

        protected abstract bool Filter(in MobileControlDataType? type);

        protected abstract ValueTask HandelData(FunctionContext context);

        protected AbstractFunction(IMMessageTransfer service)
        {
            this.service = service;

            // The instance keeps receiving messages from here until Dispose is called.
            service.ReceiveData += ReceiveData;
        }

        private ValueTask ReceiveData(FunctionContext context)
        {
            // Messages of other types get a completed ValueTask back and are not logged.
            if (!Filter(context.Data.Type))
            {
                return default;
            }

            // Logging runs before the target check, so messages addressed to other platforms are
            // still logged.
            if (IsLogMessage(context))
            {
                LogMessage(context.DataStr);
            }

            //只处理授课端的消息
            if (context.Data?.Target != PlatformType.Pc_Client)
            {
                return default;
            }

            return HandelData(context);
        }

        private void LogMessage(string str)
        {
            ComLogHelper.Info(str);
        }

        protected virtual bool IsLogMessage(in FunctionContext context)
        {
            return true;
        }

        public virtual void Dispose()
        {
            service.ReceiveData -= ReceiveData;
        }

        protected Task<bool> SendMessage(in MobileControlDataType type, in PlatformType platformType,
            in StatusInfo body = null, in string key = null)
        {
            return service.SendMessage(type, platformType, body, key);
        }
    }
}
