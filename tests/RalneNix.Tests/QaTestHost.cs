using System;
using System.Collections.Generic;
using Autofac;
using ClassQaServer;
using Common.Model.Login;
using Common.ServiceLocator;
using Common.ServiceWeb;
using LoginResultParam = CourseDesign.Model.LoginResultParam;
using CourseDesign.Model.Config;
using RalneNix.Services;

namespace RalneNix.Tests
{
    /// <summary>
    /// The loopback question server with class c1 (students s1, s2), and the program's container as the host builds it for one user.
    /// </summary>
    public sealed class QaTestHost : IDisposable
    {
        class Config : MicroLecturerLive.IServices.IConfigService
        {
            public string Url;
            public AppSettingInfo GetConfig() => new AppSettingInfo { ServiceUrl = Url };
            public string GetFFmpegPath() => null;
        }

        public QaServer Server { get; } = new QaServer(new Dictionary<string, string[]> { { "c1", new[] { "s1", "s2" } } });

        /// <summary>The service as the user named token calls it.</summary>
        public IQAService Service(string token)
        {
            var client = new DefaultServiceClient(new Config { Url = Server.Address }, new LoginInfo { Param = new LoginResultParam { Token = token } });
            var type = typeof(IQAService).Assembly.GetType("RalneNix.Services.QAService");
            return (IQAService)Activator.CreateInstance(type, client);
        }

        /// <summary>Sets AutofacLocator.Current: the user's service and a clock that is serverOffset ahead of this machine.</summary>
        public SystemTimeService UseContainer(string token, TimeSpan serverOffset)
        {
            var clock = new SystemTimeService();
            clock.SetSystemDateTime(DateTime.Now + serverOffset);
            var builder = new ContainerBuilder();
            builder.RegisterInstance(Service(token)).As<IQAService>();
            builder.RegisterInstance(clock);
            AutofacLocator.Current = builder.Build();
            return clock;
        }

        public void Dispose() => Server.Dispose();
    }
}
