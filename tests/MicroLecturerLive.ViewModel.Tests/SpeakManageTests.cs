/*
 * Tests drive a LiveUserControlModel that acts for a signed-in teacher, and watch a second client
 * signed in as a student in the same IM group. The static constructor gives the class a fresh
 * cloud folder and initialises IMManager once. Each instance makes its own users and group and
 * wires the student's callbacks into three blocking queues. Tests take from these queues with
 * timeouts, so a message that never arrives fails the test instead of hanging it.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using Common.CommonLibrary.FunctionControl;
using Common.IM;
using Common.IM.Enums;
using Common.IM.IMApi;
using Common.IM.TIMEntity.Message.Elem;
using Common.IM.TIMEnum;
using Common.Model.Login;
using MicroLecturerLive.Models.Enums;
using MicroLecturerLive.Models.Live;
using MicroLecturerLive.ViewModel.LiveUser;
using Xunit;

namespace MicroLecturerLive.ViewModel.Tests
{
    /// <summary>
    /// The presenter's speak-management actions as the live room sends them over the IM group (the IM SDK stand-in's cloud),
    /// the hand-raise switch kept in the group's custom fields and the group tips members get, the room's IM sign-in and
    /// its chat's sending.
    /// (The receiving side runs through LiveViewModel and LiveUserItem, whose WPF fields Mono can't load.)
    /// </summary>
    public class SpeakManageTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own group and never
        /// sees traffic from another test's group.
        /// </summary>
        readonly string _groupId = "live" + Guid.NewGuid().ToString("N");
        // each test's own users: the stand-in hands a user's messages to whichever client of that user polls first
        readonly string _teacherId = "t" + Guid.NewGuid().ToString("N"), _studentId = "s" + Guid.NewGuid().ToString("N");
        readonly IMClient _teacher;
        readonly LiveUserControlModel _presenter;
        /// <summary>
        /// The IM callbacks run on their own threads; these queues hand each item to the test,
        /// which blocks in TryTake until an item arrives or the timeout passes.
        /// </summary>
        readonly BlockingCollection<(string from, LiveDataInfo data)> _studentReceived = new BlockingCollection<(string, LiveDataInfo)>();
        readonly BlockingCollection<GroupTipsElem> _studentTips = new BlockingCollection<GroupTipsElem>();
        readonly BlockingCollection<(string from, string text)> _studentTexts = new BlockingCollection<(string, string)>();

        static SpeakManageTests()
        {
            // The static constructor runs before the first instance exists, so the cloud folder is
            // set before any profile, group or client is created.
            ImSDK.TIMCloud.CloudDir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "imcloud-" + Guid.NewGuid().ToString("N"));
            IMManager.Init(1400000001);
        }

        public SpeakManageTests()
        {
            ImSDK.TIMCloud.SetProfile(_teacherId, "老师", null);
            ImSDK.TIMCloud.SetProfile(_studentId, "学生", null);
            ImSDK.TIMCloud.CreateGroup(_groupId, "直播", null, new[] { (_teacherId, 2, (string)null), (_studentId, 0, (string)null) });
            _teacher = new IMClient(new IMBase());
            _teacher.Login(_teacherId, "sig").Wait();
            // The imId in LoginJson is the teacher's id; Next expects every received LiveDataInfo
            // to carry that id as FromId.
            _presenter = new LiveUserControlModel(null, _teacher, new LoginInfo { LoginJson = "{\"userInfo\":{\"imId\":\"" + _teacherId + "\"}}" }, null, new LiveIMChatUIViewModel(_teacher))
            {
                LiveInfo = new LiveInfo { Id = "L1", GroupId = _groupId }
            };
            var student = new IMClient(new IMBase());
            student.Login(_studentId, "sig").Wait();
            student.GroupTipsEvent += _studentTips.Add;
            // Only messages in this test's group count; text elements and LiveData custom elements
            // go to separate queues, and one message can feed both.
            student.ReceiveMessage += msg =>
            {
                foreach (var text in msg.Elems.OfType<TextElem>())
                    if (msg.ConvId == _groupId) _studentTexts.Add((msg.Sender, text.Content));
                foreach (var elem in msg.Elems.OfType<CustomElem>())
                {
                    // Data that can't be read comes back null and is skipped by the
                    // null-conditional Type check, as is any custom data of another type.
                    var data = elem.GetData();
                    if (msg.ConvId == _groupId && data?.Type == CustomDataType.LiveData)
                        _studentReceived.Add((msg.Sender, data.GetBody<LiveDataInfo>()));
                }
            };
        }

        /// <summary>
        /// Takes the oldest received LiveDataInfo and fails if none arrives within 5 seconds, so
        /// calls return items in the order the student got them.
        /// </summary>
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

            // The queue is first-in first-out, and both sends were awaited in turn, so the invite
            // must come out before the cancel.
            var invite = Next();
            Assert.Equal((LiveActionType.InviteSpeak, _studentId), (invite.Action, invite.ToId));
            var cancel = Next();
            Assert.Equal((LiveActionType.CancelInviteSpeak, _studentId), (cancel.Action, cancel.ToId));
        }

        [Fact]
        public void Hand_raise_switch_is_kept_in_the_group_and_read_back_as_the_room_reads_it()
        {
            // Each read uses a new client that fetches the group info again. The result is null
            // when the group has no custom infos or no HandReqStatus entry.
            string Read()
            {
                var (_, info) = new IMClient(new IMBase()).GetGroupInfo(_groupId).Result;
                return info.DetailInfo.CustomInfos?.FirstOrDefault(m => m.Key == "HandReqStatus")?.Value;
            }

            _presenter.SetAllowApplySpeakStatus(false).Wait();
            var forbidden = Read();
            _presenter.SetAllowApplySpeakStatus(true).Wait();
            var allowed = Read();

            // The stored strings are not pinned: the test only requires that forbidding gives a
            // value and that allowing gives a different one.
            Assert.NotNull(forbidden);
            Assert.NotEqual(forbidden, allowed);
        }

        [Fact]
        public async Task Chat_text_goes_to_the_live_group_and_shows_in_the_senders_chat()
        {
            // as the room sets the chat's conversation (LiveViewModel.LoadLiveInfo) and its send button sends the input
            var chat = new LiveIMChatUIViewModel(_teacher);
            // The conversation must be set before SendText, as the room does when it loads its
            // live info.
            chat.SetCurrentConv(_groupId);

            Assert.True(await chat.SendText("大家好"));

            Assert.True(_studentTexts.TryTake(out var received, TimeSpan.FromSeconds(5)), "the text didn't reach the student");
            Assert.Equal((_teacherId, "大家好"), received);
            // The sender's own chat holds exactly one message, marked as from self, with the sent
            // text as its first element.
            var shown = Assert.Single(chat.Messages);
            Assert.Equal((true, "大家好"), (shown.IsFromSelf, ((TextElem)shown.Elems[0]).Content));
        }

        /// <summary>
        /// The smallest IFunctionEntity: CloseEntity does nothing, and the object only has to be
        /// something AddEntity accepts.
        /// </summary>
        class Room : IFunctionEntity { public void CloseEntity() { } }

        [Fact]
        public async Task The_room_registering_itself_signs_IM_in_so_it_can_join_its_group()
        {
            var client = new IMClient(new IMBase());
            var im = new IMConnectEntityManager();
            // The handler signs the client in as a new viewer id. IsLogin being true afterwards
            // shows that AddEntity raised LoginIM.
            im.LoginIM += () => client.Login("v" + Guid.NewGuid().ToString("N"), "sig");

            // as LiveViewModel.LoadLiveInfo and QaStatusViewModel.LoadedAsync add themselves
            Assert.True(await new FunctionEntityManager(im).AddEntity(new Room()));

            Assert.True(client.IsLogin);
            // Joining the group succeeds only because the client is already signed in.
            Assert.True(await client.GroupJoin(_groupId));
        }

        [Fact]
        public void Members_get_the_join_quit_and_custom_field_tips_in_the_shape_the_room_reads()
        {
            var viewerId = "v" + Guid.NewGuid().ToString("N");
            var viewer = new IMClient(new IMBase());
            viewer.Login(viewerId, "sig").Wait();
            viewer.GroupJoin(_groupId).Wait();
            viewer.GroupQuit(_groupId).Wait();
            _presenter.SetAllowApplySpeakStatus(false).Wait();

            // Takes exactly three tips, each within 5 seconds, keyed by tip type. ToDictionary
            // throws on a repeated type, so two tips of the same kind also fail the test.
            var tips = Enumerable.Range(0, 3).Select(_ =>
            {
                Assert.True(_studentTips.TryTake(out var tip, TimeSpan.FromSeconds(5)), "no group tip reached the student");
                return tip;
            }).ToDictionary(tip => tip.TipType);
            Assert.Equal(viewerId, tips[TIMGroupTipType.Join].OpUserInfo.Identifier);
            Assert.Equal(viewerId, tips[TIMGroupTipType.Quit].OpUserInfo.Identifier);
            var change = Assert.Single(tips[TIMGroupTipType.ModifyGroupInfo].GroupChangeInfos);
            Assert.Equal((TIMGroupTipGroupChangeFlag.Custom, "HandReqStatus"), (change.Flag, change.Key));
            // The tip's value is read by the same helper the room uses and must say that applying
            // to speak is off.
            Assert.False(LiveUserExtensions.GetIsAllowApplySpeak(change.Value));
        }
    }
}
