/*
 * Tests MobileControlService end to end over IM, with a PhoneHost sending the phone's messages
 * into the control group and reading the PC's replies. Start gives the service no upload targets
 * and a ppt callback that records each command and returns _pptStatus. It also gives an exit
 * callback that counts its calls. Dispose stops the service after every test.
 */
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Common.Model.PluginsModel.MobileControl;
using Xunit;

namespace MobileControl.Tests
{
    public class MobileControlServiceTests : IDisposable
    {
        readonly PhoneHost _phone = new PhoneHost();
        readonly MobileControlService _service = new MobileControlService();
        readonly ConcurrentQueue<PptControlCmd> _pptCmds = new ConcurrentQueue<PptControlCmd>();
        /// <summary>
        /// Defaults to an open presentation of 10 pages on page 3, which the ppt test expects back
        /// as TotalCount and SelectPage.
        /// </summary>
        PptStatusChangeInfo _pptStatus = new PptStatusChangeInfo { IsOpen = true, TotalPage = 10, CurPage = 3 };
        int _exits;

        void Start()
        {
            _service.Start(new Lazy<IUploadTarget>[0], cmd =>
            {
                _pptCmds.Enqueue(cmd);
                return _pptStatus;
            }, () => _exits++);
        }

        public void Dispose() => _service.Stop();

        [Fact]
        public void Connect_registers_the_phone_and_answers_connection_and_ping()
        {
            Start();
            var key = _phone.Send("connection");
            var (reply, body) = _phone.Next("connection");
            // Skips connection messages whose imMsgId is not this request's key, so the reply
            // checked is the one to this send.
            while (reply.Value<string>("imMsgId") != key)
                (reply, body) = _phone.Next("connection");
            // Target and Status are compared as plain numbers from the reply JSON.
            Assert.Equal(3, reply.Value<int>("target"));
            Assert.Equal(0, body.Value<int>("Status"));

            key = _phone.Send("ping");
            Assert.Equal(key, _phone.Next("pong").message.Value<string>("imMsgId"));
        }

        [Fact]
        public void ExitPc_replies_then_exits()
        {
            Start();
            var key = _phone.Send("exitPC");
            var (reply, body) = _phone.Next("exitPC");
            Assert.Equal(key, reply.Value<string>("imMsgId"));
            Assert.Equal(0, body.Value<int>("Status"));
            // The exit callback may run after the reply is sent, so the test polls up to about a
            // second before requiring exactly one call.
            for (var i = 0; i < 100 && _exits == 0; i++) Task.Delay(10).Wait();
            Assert.Equal(1, _exits);
        }

        [Fact]
        public void Ppt_enter_and_page_run_the_command_and_report_the_status()
        {
            Start();
            _phone.Send("ppt", new { Cmd = PptControlCmd.EnterPpt });
            var body = _phone.Next("ppt").body;
            Assert.Equal(10, body.Value<int>("TotalCount"));
            Assert.Equal(3, body.Value<int>("SelectPage"));

            _phone.Send("ppt", new { Cmd = PptControlCmd.Next });
            _phone.Next("ppt");
            // ReportPptStatus pushes a ppt message on its own, without a phone request, here with
            // page 4.
            _service.ReportPptStatus(new PptStatusChangeInfo { IsOpen = true, TotalPage = 10, CurPage = 4 });
            Assert.Equal(4, _phone.Next("ppt").body.Value<int>("SelectPage"));
            Assert.Equal(new[] { PptControlCmd.EnterPpt, PptControlCmd.Next }, _pptCmds.ToArray());
        }

        [Fact]
        public void Ppt_play_without_an_open_presentation_fails()
        {
            // A default status means no open presentation, so Play is answered with Status 1 and a
            // message instead of a page report.
            _pptStatus = new PptStatusChangeInfo();
            Start();
            _phone.Send("ppt", new { Cmd = PptControlCmd.Play });
            var body = _phone.Next("ppt", 10).body;
            Assert.Equal(1, body.Value<int>("Status"));
            Assert.Equal("请先打开PPT", body.Value<string>("Message"));
        }
    }
}
