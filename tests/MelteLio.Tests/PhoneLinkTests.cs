/*
 * Runs the whiteboard's phone-link path end to end. After PhoneHost is created, the test rebuilds
 * the container, keeping the IMClient and LoginInfo that AutofacLocator.Current already holds and
 * adding PptControlHelper. It sets the plug-in into MobileControlMefService by reflection, then
 * sends connection and closeConnection messages and watches Constant.phoneLinkStatus.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using Autofac;
using Common.IM;
using Common.Model.Login;
using Common.Model.PluginsModel.MobileControl;
using Common.ServiceLocator;
using MobileControl.Tests;
using SolreVia;
using SolreVia.Common.PptControl;
using SolreVia.Services.PluginService;
using Xunit;

namespace MelteLio.Tests
{
    /// <summary>
    /// A phone connecting and closing on the IM stand-in reaches the whiteboard's phone-link state through the
    /// plug-in's PhoneLinkChanged. The plug-in is built directly in place of the MEF import, which Mono can't scan.
    /// </summary>
    public class PhoneLinkTests
    {
        [Fact]
        public void The_phones_connecting_and_closing_set_the_phone_link_status()
        {
            var phone = new PhoneHost();
            var builder = new ContainerBuilder();
            // The same IMClient and LoginInfo instances are carried into the new container, so the
            // plug-in talks over the connection PhoneHost uses.
            builder.RegisterInstance(AutofacLocator.Current.Resolve<IMClient>());
            builder.RegisterInstance(AutofacLocator.Current.Resolve<LoginInfo>());
            builder.RegisterType<PptControlHelper>().SingleInstance();
            AutofacLocator.Current = builder.Build();
            var plugin = new MobileControl.MobileControlService();
            var whiteboard = new MobileControlMefService();
            // Sets the private _service field to a Lazy that returns this plug-in, so Start uses
            // it.
            typeof(MobileControlMefService).GetField("_service", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(whiteboard, new Lazy<IMobileControlService>(() => plugin));
            try
            {
                whiteboard.Start();
                var key = phone.Send("connection");
                // Reads connection messages until the one whose imMsgId matches the key Send
                // returned, so the status is checked only after this connection has been handled.
                while (phone.Next("connection").message.Value<string>("imMsgId") != key) { }
                Assert.True(Constant.phoneLinkStatus.status);
                Assert.Equal("Phone_IOS", Constant.phoneLinkStatus.name);

                phone.Send("closeConnection");
                // Polls for up to 100 × 10 ms until the status goes back to false.
                for (var i = 0; i < 100 && Constant.phoneLinkStatus.status; i++) Task.Delay(10).Wait();
                Assert.False(Constant.phoneLinkStatus.status);
            }
            finally
            {
                // Stops the plug-in even when an assertion fails.
                plugin.Stop();
            }
        }
    }
}
