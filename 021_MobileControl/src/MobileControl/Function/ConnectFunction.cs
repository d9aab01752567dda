/*
 * Tracks which phone platforms are connected and keeps that set current. When the IM link comes
 * up, or StartConnect is called with a display name, a background loop sends connection offers to
 * each unconnected phone platform every three seconds for 30 rounds. Incoming Connection and Ping
 * messages add the sender to a shared dictionary and get a reply. A platform is removed when its
 * PlatformInfo raises PingTimeout, when a close message arrives, or when the IM link drops.
 * AddPlatform and RemovePlatform fire on each change to the set.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Common.CommonLibrary.Extensions;
using Common.IM.Enums;
using Common.IM.TIMEnum;
using Common.Log;
using MobileControl.Common;
using MobileControl.Enum;
using MobileControl.Extensions;
using MobileControl.Model;

namespace MobileControl.Function
{
    internal class ConnectFunction : AbstractFunction
    {
        /// <summary>
        /// Created lazily, so the read paths can check IsValueCreated and skip work when no
        /// platform has ever connected. It is keyed by platform, so each phone type holds at most
        /// one entry.
        /// </summary>
        private readonly Lazy<ConcurrentDictionary<PlatformType, PlatformInfo>> _dictPlatform =
            new Lazy<ConcurrentDictionary<PlatformType, PlatformInfo>>();

        /// <summary>
        /// Only one connect loop is meant to run, because StartConnect cancels the previous source
        /// before replacing it.
        /// </summary>
        private CancellationTokenSource _connectToken;
        private string _name;
        /// <summary>
        /// Sent as the Type of ConnectBodyInfo: 2 when the name is the computer name, 1 otherwise.
        /// It stays 0 until StartConnect(bool, string) is called.
        /// </summary>
        private int _nameType;

        public event Action<PlatformType> AddPlatform;

        public event Action<PlatformType> RemovePlatform;

        public ConnectFunction(IMMessageTransfer service) : base(service)
        {
            service.IMConnectStatusChanged += ImConnectStatusChanged;
        }

        private void ImConnectStatusChanged(TIMNetworkStatus status)
        {
            switch (status)
            {
                case TIMNetworkStatus.OnConnect:
                    ComLogHelper.Info("im重新连接成功,开始启动手机控制连接");
                    StartConnect();
                    break;
                // A disconnect stops the offer loop and removes every platform, raising
                // RemovePlatform for each one. Auth_Fail and OnReconnecting are ignored, and any
                // other value throws.
                case TIMNetworkStatus.DisConnect:
                    ComLogHelper.Info("im断开连接，移除当前所有已经连接的手机平台");
                    StopConnect();
                    ClearPlatformInfo();
                    break;
                case TIMNetworkStatus.Auth_Fail:
                    break;
                case TIMNetworkStatus.OnReconnecting:
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(status), status, null);
            }
        }

        protected override bool IsLogMessage(in FunctionContext context)
        {
            // Heartbeats and Connection messages whose Client is Pc_Client are left out of the
            // log, since the offer loop and pings would otherwise flood it every few seconds.
            if (context.Data.Type is MobileControlDataType.Ping or MobileControlDataType.Pong)
            {
                return false;
            }

            if (context.Data.Type == MobileControlDataType.Connection &&
                context.Data.Client == PlatformType.Pc_Client)
            {
                return false;
            }

            return base.IsLogMessage(context);
        }

        protected override bool Filter(in MobileControlDataType? type)
        {
            // Pong passes the filter, but HandelData has no case for it, so it ends there without
            // logging or a reply.
            return type is MobileControlDataType.Connection or MobileControlDataType.Ping or MobileControlDataType.Pong
                or MobileControlDataType.CloseConnection;
        }

        protected override async ValueTask HandelData(FunctionContext context)
        {
            // Value throws if the message carries no client.
            var client = context.Data.Client.Value;
            switch (context.Data.Type)
            {
                case MobileControlDataType.Connection:
                    await ReceiveConnectBodyInfo(client, context.Key);
                    break;
                case MobileControlDataType.Ping:
                    await ReceivePingMessage(client, context.Key);
                    break;
                case MobileControlDataType.CloseConnection:
                    ReceiveCloseConnectMessage(client);
                    break;
            }
        }

        public IEnumerable<PlatformType> GetPlatformTypes()
        {
            // Before any platform has connected this returns an empty array, without creating the
            // dictionary.
            return _dictPlatform.IsValueCreated ? _dictPlatform.Value.Keys : new PlatformType[0];
        }

        /// <summary>
        ///     开始建立连接
        /// </summary>
        private void StartConnect()
        {
            StopConnect();

            var connectToken = _connectToken = new CancellationTokenSource();
            // The loop runs as a background task. The token passed to StartNew only stops the task
            // from starting if it is already cancelled; the loop itself checks the same source
            // once per round.
            Task.Factory.StartNew(() => { return StartConnectTask(connectToken); }, connectToken.Token);
        }

        public void StartConnect(bool isComputerName, string name)
        {
            _name = name;
            _nameType = isComputerName ? 2 : 1;
            StartConnect();
        }

        /// <summary>
        ///     开始发送连接消息
        /// </summary>
        private async Task StartConnectTask(CancellationTokenSource connectToken)
        {
            // Nothing is sent when the dedicated group does not exist.
            var flag = await service.CheckGroupId();
            if (!flag)
            {
                ComLogHelper.Info("手机控制的专有群不存在，不执行授课端主动建立连接功能。");
                return;
            }

            ComLogHelper.Info("开始启动连接手机控制端");

            var platformTypes = new[]
            {
                PlatformType.Phone_Anzhi,
                PlatformType.Phone_IOS,
                PlatformType.Phone_Android
            };
            // 30 rounds with three-second pauses give about 90 seconds of offers. Platforms that
            // have answered are skipped in later rounds through HasPlatform.
            for (var j = 0; j < 30; j++)
            {
                // The delay is not tied to the token, so after StopConnect the loop can still wait
                // up to three seconds before it returns here.
                if (connectToken.IsCancellationRequested)
                {
                    return;
                }

                foreach (var t in platformTypes)
                {
                    if (!HasPlatform(t))
                    {
                        await SendConnectMessage(t);
                    }
                }

                await Task.Delay(1000 * 3)
                    .ConfigureAwait(false);
            }

            var str = string.Join(",", GetPlatformTypes().Select(m => m.ToString()));
            ComLogHelper.Info("连接手机控制端的操作已经完成，当前已经连接的控制端有：" + str);
        }

        private Task<bool> SendConnectMessage(PlatformType type)
        {
            // The offer carries no key, unlike SendConnectedMessage, which echoes the request key
            // with a success status.
            var bodyInfo = new ConnectBodyInfo { Name = _name, Type = _nameType };
            var cmdType = MobileControlDataType.Connection;
            return SendMessage(in cmdType, in type, bodyInfo);
        }

        private Task<bool> SendConnectedMessage(PlatformType type, string key)
        {
            var bodyInfo = StatusInfoExtensions.CreateSuccessStatusInfo<ConnectBodyInfo>();
            bodyInfo.Name = _name;
            bodyInfo.Type = _nameType;
            var cmdType = MobileControlDataType.Connection;
            return SendMessage(in cmdType, in type, bodyInfo, in key);
        }


        private bool HasPlatform(PlatformType platformType)
        {
            // Returns false without creating the dictionary when nothing has connected yet.
            return _dictPlatform.IsValueCreated && _dictPlatform.Value.TryGetValue(platformType, out _);
        }


        public void StopConnect()
        {
            _connectToken?.Cancel();

            _connectToken = null;
        }

        private Task ReceiveConnectBodyInfo(PlatformType type, string key)
        {
            // The platform is registered, and its ping refreshed, even when the key is empty; only
            // the reply is skipped.
            AddPlatformInfo(type);

            if (key.IsNullOrEmpty())
            {
                return Task.FromResult(false);
            }

            return SendConnectedMessage(type, key);
        }

        private bool AddPlatformInfo(PlatformType platformType)
        {
            var isAdd = false;
            // isAdd is set by the factory, which runs when the platform has no entry, so it marks
            // a new connection as opposed to a repeat message.
            var info = _dictPlatform.Value.GetOrAdd(platformType, type =>
            {
                isAdd = true;
                return CreatePlatformInfo(type);
            });

            // Called for new and existing entries alike on every Connection or Ping.
            info.SetPing();

            if (isAdd)
            {
                ComLogHelper.Info(string.Format("添加手机控制终端：{0}", platformType));
                AddPlatform?.Invoke(platformType);
            }

            return isAdd;
        }

        private PlatformInfo CreatePlatformInfo(PlatformType platformType)
        {
            var info = new PlatformInfo(platformType);
            // The handler is detached again in RemovePlatformInfo before the entry is disposed.
            info.PingTimeout += PlatformOnPingTimeout;
            return info;
        }

        private void ClearPlatformInfo()
        {
            if (!_dictPlatform.IsValueCreated)
            {
                return;
            }

            foreach (var platformType in _dictPlatform.Value.Keys)
            {
                RemovePlatformInfo(platformType);
            }
        }

        private void RemovePlatformInfo(PlatformType platformType)
        {
            // TryRemove succeeds once per entry. If a timeout, a close message and a disconnect
            // hit the same platform, it is disposed and announced only once.
            if (_dictPlatform.Value.TryRemove(platformType, out var info))
            {
                info.PingTimeout -= PlatformOnPingTimeout;
                info.Dispose();

                RemovePlatform?.Invoke(platformType);
            }
        }

        /// <summary>
        ///     心跳超时 断开连接
        /// </summary>
        /// <param name="platformType"></param>
        private void PlatformOnPingTimeout(PlatformType platformType)
        {
            ComLogHelper.Info(string.Format("手机终端{0}心跳超时，从已连接列表中移除", platformType));
            RemovePlatformInfo(platformType);
        }

        private async Task ReceivePingMessage(PlatformType type, string key)
        {
            // A ping from a platform with no entry registers it and gets a Pong. A connection
            // offer then follows, so the phone receives this PC's name and type.
            var addStatus = AddPlatformInfo(type);

            await SendPongMessage(type, key);

            if (addStatus)
            {
                await SendConnectMessage(type);
            }
        }

        private Task SendPongMessage(PlatformType type, string key)
        {
            var statusInfo = StatusInfoExtensions.CreateSuccessStatusInfo();
            var cmdType = MobileControlDataType.Pong;
            return SendMessage(in cmdType, in type, in statusInfo, in key);
        }

        public async Task SendCloseConnectMessage()
        {
            // Each platform is told to close and then removed. Reading Value here creates the
            // dictionary if nothing had connected.
            foreach (var platformType in _dictPlatform.Value.Keys)
            {
                var cmdType = MobileControlDataType.CloseConnection;
                await SendMessage(in cmdType, in platformType);
                RemovePlatformInfo(platformType);
            }
        }

        private void ReceiveCloseConnectMessage(PlatformType platformType)
        {
            ComLogHelper.Info(string.Format("收到{0}关闭连接请求", platformType));
            RemovePlatformInfo(platformType);
        }
    }
}
