using System;
using System.Collections.Concurrent;
using Autofac;
using Common.IM;
using Common.IM.Enums;
using Common.IM.TIMEntity.Message;
using Common.IM.TIMEntity.Message.Elem;
using Common.IM.TIMEnum;
using Common.Model.Login;
using Common.ServiceLocator;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MobileControl.Tests
{
    /// <summary>
    /// The whiteboard's container (its IM client, user u1) and a phone on the in-process IM cloud in group WS_u1,
    /// which keeps every mobile-control message the PC sends.
    /// </summary>
    public sealed class PhoneHost
    {
        public const string GroupId = "WS_u1";
        readonly IMClient _phone = new IMClient();
        readonly BlockingCollection<JObject> _received = new BlockingCollection<JObject>();

        static PhoneHost()
        {
            var builder = new ContainerBuilder();
            builder.RegisterInstance(new IMClient());
            builder.RegisterInstance(new LoginInfo { LoginJson = "{\"userInfo\":{\"imId\":\"u1\"}}" });
            AutofacLocator.Current = builder.Build();
        }

        public PhoneHost()
        {
            _phone.GroupJoin(GroupId).Wait();
            _phone.ReceiveMessage += msg =>
            {
                foreach (var elem in msg.Elems)
                {
                    var data = (elem as CustomElem)?.GetData();
                    var info = data?.Type == CustomDataType.MobileControlData ? JObject.Parse(data.Body) : null;
                    if (msg.ConvId == GroupId && info?.Value<int>("client") == (int)PlatformType.Windows)
                        _received.Add(info);
                }
            };
        }

        /// <summary>Sends a message from the iOS phone to the PC; returns its key (the IM message id).</summary>
        public string Send(string type, object body = null)
        {
            var elem = new CustomElem();
            elem.SetData(CustomDataType.MobileControlData, new
            {
                type,
                client = PlatformType.Phone_IOS,
                target = PlatformType.Pc_Client,
                body = body == null ? null : JsonConvert.SerializeObject(body)
            });
            var msg = new Message { ConvId = GroupId, ConvType = TIMConvType.Group, Elems = new Elem[] { elem } };
            _phone.SendMessage(msg).Wait();
            return msg.UniqueId.ToString();
        }

        /// <summary>The next message of this type the PC sent, and its body.</summary>
        public (JObject message, JObject body) Next(string type, int seconds = 5)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            while (_received.TryTake(out var info, end - DateTime.Now > TimeSpan.Zero ? end - DateTime.Now : TimeSpan.Zero))
            {
                if (info.Value<string>("type") == type)
                    return (info, info.Value<string>("body") is string b ? JObject.Parse(b) : null);
            }
            throw new TimeoutException("no " + type);
        }
    }
}
