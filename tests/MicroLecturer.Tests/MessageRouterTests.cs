/*
 * Drives the messenger through MessengerHost. StartMessenger gives a messenger view model, Client
 * gives another IM client by account, and Container resolves the IM services. Messages arrive on
 * other threads, so tests wait with WaitFor on a conversation's unread count before checking
 * anything else. Covers unread counting, a closed messenger, groups whose messages are dropped,
 * the signed-in profile and the REST online query.
 */
using System.Linq;
using Autofac;
using Common.IM;
using Common.IM.IMApi;
using Common.IM.IService;
using Common.IM.TIMEntity.Message;
using Common.IM.TIMEntity.Message.Elem;
using Common.IM.TIMEnum;
using MicroLecturer.IServices;
using MicroLecturer.ViewModel;
using Xunit;

namespace MicroLecturer.Tests
{
    public class MessageRouterTests
    {
        /// <summary>
        /// A group message with a single text element; ConvId is the group id that the conversation
        /// is looked up by.
        /// </summary>
        static Message Text(string groupId, string text) =>
            new Message { ConvId = groupId, ConvType = TIMConvType.Group, Elems = new Elem[] { new TextElem { Content = text } } };

        [Fact]
        public void A_group_message_from_another_client_lands_in_its_conversation_as_unread()
        {
            using (var host = new MessengerHost())
            {
                var main = host.StartMessenger();
                var student = host.Client("s1");

                // Result true means the send was accepted.
                Assert.True(student.SendMessage(Text("course1", "老师好")).Result);

                var convs = main.MessageConvListViewModel;
                // the unread count is the last step of taking a message in (after its text)
                MessengerHost.WaitFor(() => convs.GetConversation("course1")?.UnReadCount == 1);
                var conv = convs.Conversations.First();
                Assert.Equal("老师好", conv.LastMessage);
                Assert.Equal("course1", conv.ID);
                // The conversation shows the group's name, not its id.
                Assert.Equal("语文", conv.Name);
                Assert.Equal(1, conv.UnReadCount);
                Assert.Equal(1, convs.UnReadTotalCount);

                // ConvChangedById marks the conversation as read, so the total unread drops to 0.
                convs.ConvChangedById("course1");
                Assert.Equal(0, convs.UnReadTotalCount);
            }
        }

        [Fact]
        public void A_closed_messenger_takes_no_more_messages()
        {
            using (var host = new MessengerHost())
            {
                var closed = host.StartMessenger();
                // Its member panel holds WPF images (not built on Mono): an empty one takes the close.
                closed.GroupAllViewModel = (UserGroupViewModel)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(UserGroupViewModel));
                // After CloseCompleted a second messenger is started on the same host, and only
                // that one should receive the message.
                closed.CloseCompleted();
                var reopened = host.StartMessenger();

                Assert.True(host.Client("s1").SendMessage(Text("course1", "老师好")).Result);

                MessengerHost.WaitFor(() => reopened.MessageConvListViewModel.GetConversation("course1")?.UnReadCount == 1);
                // The closed messenger has either no such conversation or one with no unread
                // messages; both count as 0.
                Assert.Equal(0, closed.MessageConvListViewModel.GetConversation("course1")?.UnReadCount ?? 0);
            }
        }

        [Fact]
        public void Messages_of_helper_groups_and_of_groups_that_are_no_course_are_dropped()
        {
            using (var host = new MessengerHost())
            {
                var main = host.StartMessenger();
                var student = host.Client("s1");
                // The messenger's user enters a live room after its course list was read.
                Assert.Equal(TIMErrCode.SUCC, host.Container.Resolve<IMBase>().GroupJoin("live1").Result.ErrCode);

                Assert.True(student.SendMessage(Text("WS_t1", "ping")).Result);
                Assert.True(student.SendMessage(Text("live1", "直播消息")).Result);
                // The course message is sent last, and the test waits on it.
                Assert.True(student.SendMessage(Text("course1", "last")).Result);

                var convs = main.MessageConvListViewModel;
                MessengerHost.WaitFor(() => convs.GetConversation("course1")?.UnReadCount == 1);
                Assert.Equal("last", convs.GetConversation("course1").LastMessage);
                // The WS_ group's conversation exists but gets no last message, so its "ping" was
                // dropped.
                Assert.Null(convs.GetConversation("WS_t1").LastMessage);
                // The live room joined after the course list was read gets no conversation at all.
                Assert.Null(convs.GetConversation("live1"));
                // Only the course message counts toward the unread total.
                Assert.Equal(1, convs.UnReadTotalCount);
            }
        }

        [Fact]
        public void Signing_in_through_the_client_gives_the_messenger_the_users_profile()
        {
            using (var host = new MessengerHost())
            {
                // The whiteboard signs in through IMClient.Login (IMFunctionManger.LoginIm), not TimLoginAsync.
                IMManager.Init(MessengerHost.AppId);
                Assert.True(host.Container.Resolve<IMClient>().Login("t1", "sig-t1").Result);

                // CurrentUser carries the identifier and nickname from the user's profile.
                var user = host.Container.Resolve<ITIMServercs>().CurrentUser;
                Assert.Equal(("t1", "王老师"), (user?.Identifier, user?.NickName));
            }
        }

        [Fact]
        public void The_rest_helper_counts_signed_in_members_as_online()
        {
            using (var host = new MessengerHost())
            {
                host.StartMessenger();
                host.Client("s1");
                var rest = host.Container.Resolve<ITimRestAPI>();
                // The REST helper is set up with the app id as a string and an admin signature
                // before any query.
                rest.Init(MessengerHost.AppId.ToString(), "admin-sig");

                // Asks about three accounts; s2 never signed in.
                var state = rest.Querystate(new[] { "t1", "s1", "s2" }, 0).Result;

                Assert.Equal(0, state.ErrorCode);
                // The online accounts come back in request order: t1, signed in through
                // StartMessenger, and s1, signed in through Client.
                Assert.Equal(new[] { "t1", "s1" }, state.QueryResult.Where(r => r.Status == "Online").Select(r => r.To_Account));
            }
        }
    }
}
