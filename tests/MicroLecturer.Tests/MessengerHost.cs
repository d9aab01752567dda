using System;
using System.IO;
using System.Linq;
using System.Threading;
using Autofac;
using Common.IM;
using Common.IM.IMApi;
using Common.Model.Login;
using Common.ServiceLocator;
using Common.ServiceWeb;
using CourseDesign.Model;
using CourseDesign.Model.Config;
using ImSDK;
using MicroLecturer.IServices;
using MicroLecturer.Services;
using MicroLecturer.ViewModel;
using MicroLecturer.ViewModel.UserControlViewModel;
using LoginInfo = Common.Model.Login.LoginInfo;

namespace MicroLecturer.Tests
{
    /// <summary>
    /// A cloud folder with the course group course1 (teacher t1, students s1, s2) and the messenger of t1, its container
    /// registered as 007's ConfigureIMBuilder does, signed in to the IM stand-in.
    /// </summary>
    public sealed class MessengerHost : IDisposable
    {
        class Config : CourseDesign.IService.IConfigService
        {
            public string GetFFmpegPath() => null;
            public AppSettingInfo GetConfig() => new AppSettingInfo { ServiceUrl = "http://127.0.0.1:9" };
        }

        public const uint AppId = 1400000001;

        public IContainer Container { get; }

        readonly System.Collections.Generic.List<IMBase> clients = new System.Collections.Generic.List<IMBase>();

        public MessengerHost()
        {
            TIMCloud.CloudDir = Path.Combine(Path.GetTempPath(), "imcloud-" + Guid.NewGuid().ToString("N"));
            TIMCloud.SetProfile("t1", "王老师", null);
            TIMCloud.SetProfile("s1", "学生一", null);
            TIMCloud.CreateGroup("course1", "语文", "一班", new[] { ("t1", 2, (string)null), ("s1", 0, null), ("s2", 0, null) });
            TIMCloud.CreateGroup("WS_t1", "手机控制", null, new[] { ("t1", 2, (string)null), ("s1", 0, null) });
            TIMCloud.CreateGroup("live1", "直播间", null, new[] { ("s1", 2, (string)null) });

            var builder = new ContainerBuilder();
            // BuilderHelper.ConfigureIMBuilder: Common.IM's *Service types, the IM connection and client, TIMServercs, view models.
            builder.RegisterAssemblyTypes(typeof(IMClient).Assembly).Where(t => t.Name.EndsWith("Service") && t.Namespace == "Common.IM.Service")
                .AsImplementedInterfaces().PropertiesAutowired().SingleInstance();
            builder.RegisterType<IMBase>().SingleInstance();
            builder.RegisterType<IMClient>().SingleInstance();
            builder.RegisterType<TIMServercs>().As<ITIMServercs>().SingleInstance();
            builder.RegisterType<AppModelBarViewModel>();
            builder.RegisterType<NotifyViewModel>();
            builder.RegisterType<MessageNotifyListViewModel>();
            builder.RegisterType<CourseListViewModel>();
            builder.RegisterType<MessageConvListViewModel>();
            builder.RegisterType<SysMessageListViewModel>();
            // UserGroupViewModel keeps MemberNodeVO items, which hold WPF images: Mono can't build it, so it is not injected here.
            builder.RegisterType<MainViewModel>().PropertiesAutowired((p, o) => p.Name != "GroupAllViewModel");
            // What the host program registers.
            builder.RegisterInstance(new Config()).As<CourseDesign.IService.IConfigService>();
            builder.RegisterInstance(new LoginInfo { Param = new Common.Model.Login.LoginResultParam { Token = "t", UserInfo = new Common.Model.Login.UserInfo { Id = "1", Name = "王老师", ImId = "t1" } } });
            builder.RegisterType<DefaultServiceClient>().As<AbstractServiceBase>();
            Container = builder.Build();
            AutofacLocator.Current = Container;
        }

        /// <summary>The messenger of t1, signed in, with its course and conversation lists read as after sign-in.</summary>
        public MainViewModel StartMessenger()
        {
            var tim = Container.Resolve<ITIMServercs>();
            Assert(tim.TimInit(AppId));
            Assert(tim.TimLoginAsync("t1", "sig-t1").Result.ErrCode == 0);
            var main = Container.Resolve<MainViewModel>();
            // LoginOK would read them next, but it also draws the head image (WPF, not on Mono): run its list step.
            var combine = typeof(MainViewModel).GetMethod("CombinConvList", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            Assert(((System.Threading.Tasks.Task<bool>)combine.Invoke(main, null)).Result);
            return main;
        }

        /// <summary>Another client on this machine, signed in as user.</summary>
        public IMClient Client(string user)
        {
            var imBase = new IMBase();
            clients.Add(imBase);
            var client = new IMClient(imBase);
            Assert(client.Login(user, "sig-" + user).Result);
            return client;
        }

        public static void WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++) Thread.Sleep(50);
            Assert(condition());
        }

        static void Assert(bool ok) => Xunit.Assert.True(ok);

        public void Dispose()
        {
            Container.Resolve<IMBase>().Dispose();
            clients.ForEach(c => c.Dispose());
            try { Directory.Delete(TIMCloud.CloudDir, true); } catch (IOException) { }
        }
    }
}
