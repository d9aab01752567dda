/*
 * Bridges the IM client and the mobile-control handlers for one logged-in user's group. StartCheck
 * works out the group id, subscribes to IM message and network events, and starts a long-running
 * loop. The IM callback only filters and enqueues group messages. The loop dequeues them, extracts
 * mobile-control custom elements and awaits each ReceiveData handler in turn. StopCheck removes
 * the subscriptions and cancels the loop, and SendMessage and CheckGroupId rely on the group id
 * that StartCheck sets.
 */
using Common.Log;
using Common.Model.Login;
using Common.IM;
using Common.IM.Enums;
using Common.IM.Extensions;
using Common.IM.TIMEntity.Message;
using Common.IM.TIMEntity.Message.Elem;
using Common.IM.TIMEnum;
using Common.ServiceLocator;
using MobileControl.Extensions;
using MobileControl.Enum;
using MobileControl.Model;
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace MobileControl.Common
{
    internal class IMMessageTransfer
    {
        private readonly IMClient _imClient;
        private readonly LoginInfo _loginInfo;

        /// <summary>
        /// Hands messages from the IM callback thread to the receive loop; it is never cleared, so
        /// messages still queued when StopCheck runs are handled after the next StartCheck.
        /// </summary>
        private readonly ConcurrentQueue<Message> _queue = new ConcurrentQueue<Message>();

        private string _groupId;
        /// <summary>
        /// Replaced on every StartReceive; cancelling it ends only the loop that was given this
        /// instance.
        /// </summary>
        private CancellationTokenSource _receiveToken;

        /// <summary>
        /// IM 连接状态变化通知委托
        /// </summary>
        public Action<TIMNetworkStatus> IMConnectStatusChanged;

        /// <summary>
        /// IM 接收到移动端控制数据通知委托
        /// </summary>
        public Func<FunctionContext, ValueTask> ReceiveData;

        public IMMessageTransfer()
        {
            // Both dependencies come from the Autofac locator, so they must be registered before
            // this object is built.
            _imClient = AutofacLocator.Current.Resolve<IMClient>();
            _loginInfo = AutofacLocator.Current.Resolve<LoginInfo>();
        }

        /// <summary>
        /// 开始检测
        /// </summary>
        public void StartCheck()
        {
            // 获取群id
            _groupId = GetGroupId();

            // 注册 IM 收到消息通知
            _imClient.ReceiveMessage -= ImClientOnReceiveMessage;
            // Removing first keeps a single subscription when StartCheck is called repeatedly, so
            // a message is not queued twice.
            _imClient.ReceiveMessage += ImClientOnReceiveMessage;

            // 注册 IM 网络状态变化通知
            _imClient.NetworkStatusChanged -= ImClientOnNetworkStatusChanged;
            _imClient.NetworkStatusChanged += ImClientOnNetworkStatusChanged;

            // 开始接收
            StartReceive();
        }

        /// <summary>
        /// 获取群 id
        /// </summary>
        private string GetGroupId()
        {
            // For example, an IM id of abc gives the group id WS_abc.
            return $"WS_{_loginInfo.GetIMId()}";
        }

        /// <summary>
        /// IM 网络状态变化事件通知
        /// </summary>
        private void ImClientOnNetworkStatusChanged(TIMNetworkStatus status)
        {
            // 已登录才处理
            if (_loginInfo.IsLogin == false)
                return;

            IMConnectStatusChanged?.Invoke(status);
        }

        /// <summary>
        /// 停止检测
        /// </summary>
        public void StopCheck()
        {
            _imClient.ReceiveMessage -= ImClientOnReceiveMessage;

            _imClient.NetworkStatusChanged -= ImClientOnNetworkStatusChanged;

            // 停止接收
            StopReceive();
        }

        /// <summary>
        /// 此处是回调，在接收到消息后放入消息队列
        /// </summary>
        private void ImClientOnReceiveMessage(Message msg)
        {
            // 只接收指定群的消息
            if (msg.ConvType != TIMConvType.Group)
                return;

            // Only the group computed in StartCheck passes; any other conversation id is dropped.
            if (msg.ConvId != _groupId)
                return;

            _queue.Enqueue(msg);
        }

        /// <summary>
        /// 检查群 id
        /// </summary>
        public async Task<bool> CheckGroupId()
        {
            var (r, rr) = await _imClient.GetGroupInfo(_groupId);

            // True only when the request itself succeeded and the returned code counts as success;
            // the out value is discarded.
            return r && rr.Code.IsCodeSuccess(out var _);
        }

        /// <summary>
        /// 开始接收线程
        /// </summary>
        private void StartReceive()
        {
            // 先停止
            StopReceive();

            var receiveToken = _receiveToken = new CancellationTokenSource();
            Task.Factory.StartNew(() =>
            {
                return StartReceiveTask(receiveToken);
            }, receiveToken.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }

        /// <summary>
        /// 接收任务
        /// </summary>
        private async Task StartReceiveTask(CancellationTokenSource receiveToken)
        {
            while (true)
            {
                if (receiveToken.IsCancellationRequested)
                    return;

                // While idle the loop polls every 10 ms, and messages are handled strictly one at
                // a time in arrival order.
                if (_queue.TryDequeue(out var msg) == false)
                {
                    await Task.Delay(10)
                    .ConfigureAwait(false);
                    continue;
                }

                try
                {
                    await ReceiveMessage(msg);
                }
                catch (Exception ex)
                {
                    // A failure in parsing or in any handler is logged and the rest of that
                    // message is skipped, while the loop keeps running.
                    ComLogHelper.Error(ex);
                    continue;
                }
            }
        }

        /// <summary>
        /// 接收消息处理
        /// </summary>
        private async ValueTask ReceiveMessage(Message msg)
        {
            foreach (var elem in msg.Elems)
            {
                // Each custom element with mobile-control data and a non-null Client becomes one
                // handler call, so one message can trigger several calls that all share its
                // UniqueId as key.
                if (elem.Type != TIMElemType.Custom)
                    continue;

                var customData = (elem as CustomElem)?.GetData();
                if (customData?.Type != CustomDataType.MobileControlData)
                    continue;

                var info = customData.GetBody<MobileControlDataInfo>();
                if (info?.Client == null)
                    continue;

                await ReceiveMobileControlData(info, msg.UniqueId.ToString(), customData.Body);
            }
        }

        /// <summary>
        /// 收到移动端数据通知
        /// </summary>
        private async ValueTask ReceiveMobileControlData(MobileControlDataInfo info, string key, string dataStr)
        {
            if (ReceiveData == null)
                return;

            var context = new FunctionContext
            {
                Data = info,
                Key = key,
                DataStr = dataStr
            };

            // Handlers are awaited one after another in subscription order; if one throws, later
            // handlers do not run for this element.
            foreach (var delegateItem in ReceiveData.GetInvocationList())
            {
                //调用方法并带参数
                await ((Func<FunctionContext, ValueTask>)delegateItem)
                    .Invoke(context);
            }
        }

        /// <summary>
        /// 停止线程
        /// </summary>
        private void StopReceive()
        {
            // Cancel only requests a stop; the loop notices it on its next check, after any
            // message in progress finishes.
            _receiveToken?.Cancel();
            _receiveToken = null;
        }

        #region 发送

        /// <summary>
        /// 发送消息
        /// </summary>
        public Task<bool> SendMessage(MobileControlDataType type, PlatformType platformType, StatusInfo body = null, string key = null)
        {
            // Targets the group chosen in StartCheck, so StartCheck must have run first.
            return _imClient.SendMessage(_groupId, type, platformType, body, key);
        }

        #endregion

    }
}
