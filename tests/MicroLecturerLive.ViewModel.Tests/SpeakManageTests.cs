using System;
using System.Collections.Concurrent;
using System.Linq;
using Common.IM;
using Common.IM.Enums;
using Common.IM.IMApi;
using Common.IM.TIMEntity.Message.Elem;
using Common.Model.Login;
using MicroLecturerLive.Models.Enums;
using MicroLecturerLive.Models.Live;
using MicroLecturerLive.ViewModel.LiveUser;
using Xunit;

namespace MicroLecturerLive.ViewModel.Tests
{
    /// <summary>
    /// The presenter's speak-management actions as the live room sends them over the IM group (the IM SDK stand-in's cloud),
    /// and the hand-raise switch kept in the group's custom fields. (The receiving side runs through LiveViewModel and
    /// LiveUserItem, whose WPF fields Mono can't load.)
    /// </summary>
    public class SpeakManageTests
    {
        readonly string _groupId = "live" + Guid.NewGuid().ToString("N");
        // each test's own users: the stand-in hands a user's messages to whichever client of that user polls first
        readonly string _teacherId = "t" + Guid.NewGuid().ToString("N"), _studentId = "s" + Guid.NewGuid().ToString("N");
        readonly LiveUserControlModel _presenter;
        readonly BlockingCollection<(string from, LiveDataInfo data)> _studentReceived = new BlockingCollection<(string, LiveDataInfo)>();

        static SpeakManageTests()
        {
            ImSDK.TIMCloud.CloudDir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "imcloud-" + Guid.NewGuid().ToString("N"));
            IMManager.Init(1400000001);
        }

        public SpeakManageTests()
        {
            ImSDK.TIMCloud.SetProfile(_teacherId, "老师", null);
            ImSDK.TIMCloud.SetProfile(_studentId, "学生", null);
            ImSDK.TIMCloud.CreateGroup(_groupId, "直播", null, new[] { (_teacherId, 2, (string)null), (_studentId, 0, (string)null) });
            var teacher = new IMClient(new IMBase());
            teacher.Login(_teacherId, "sig").Wait();
            _presenter = new LiveUserControlModel(null, teacher, new LoginInfo { LoginJson = "{\"userInfo\":{\"imId\":\"" + _teacherId + "\"}}" }, null, new LiveIMChatUIViewModel())
            {
                LiveInfo = new LiveInfo { Id = "L1", GroupId = _groupId }
            };
            var student = new IMClient(new IMBase());
            student.Login(_studentId, "sig").Wait();
            student.ReceiveMessage += msg =>
            {
                foreach (var elem in msg.Elems.OfType<CustomElem>())
                {
                    var data = elem.GetData();
                    if (msg.ConvId == _groupId && data?.Type == CustomDataType.LiveData)
                        _studentReceived.Add((msg.Sender, data.GetBody<LiveDataInfo>()));
                }
            };
        }

        LiveDataInfo Next()
        {
            Assert.True(_studentReceived.TryTake(out var received, TimeSpan.FromSeconds(5)), "nothing reached the student");
            Assert.Equal(_teacherId, received.data.FromId);
            return received.data;
        }

        [Fact]
        public void Invite_and_cancel_reach_the_invited_student_under_the_actions_the_room_handles()
        {
            _presenter.InviteSpeak(_studentId).Wait();
            _presenter.CancelInviteSpeak(_studentId).Wait();

            var invite = Next();
            Assert.Equal((LiveActionType.InviteSpeak, _studentId), (invite.Action, invite.ToId));
            var cancel = Next();
            Assert.Equal((LiveActionType.CancelInviteSpeak, _studentId), (cancel.Action, cancel.ToId));
        }

        [Fact]
        public void Hand_raise_switch_is_kept_in_the_group_and_read_back_as_the_room_reads_it()
        {
            string Read()
            {
                var (_, info) = new IMClient(new IMBase()).GetGroupInfo(_groupId).Result;
                return info.DetailInfo.CustomInfos?.FirstOrDefault(m => m.Key == "HandReqStatus")?.Value;
            }

            _presenter.SetAllowApplySpeakStatus(false).Wait();
            var forbidden = Read();
            _presenter.SetAllowApplySpeakStatus(true).Wait();
            var allowed = Read();

            Assert.NotNull(forbidden);
            Assert.NotEqual(forbidden, allowed);
        }
    }
}
