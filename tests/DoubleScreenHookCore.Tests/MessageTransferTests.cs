/*
 * Runs a real named-pipe round trip between the hook's MessageTransfer and a client playing the
 * whiteboard. It checks that a start message reaches MoveHook with every field intact and that a
 * message the hook sends arrives unchanged. The assembly-level attribute turns off parallel runs
 * for every test class in this assembly, since they share the static service locator, the console
 * and pipe names built from the process id.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Threading;
using DoubleScreenHookCore.Hooks;
using DoubleScreenTransferModel;
using Gma.System.MouseKeyHook;
using NamedPipeWrapper;
using Newtonsoft.Json;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DoubleScreenHookCore.Tests
{
    /// <summary>
    /// The hook's pipe server with the whiteboard's end as ExScreenMessageTransfer works it: JSON of MessageInfo
    /// over NamedPipeWrapper on "DoubleScreenHookCore_&lt;hook pid&gt;".
    /// </summary>
    public class MessageTransferTests
    {
        [Fact]
        public void Messages_cross_the_pipe_both_ways_as_both_ends_serialise_them()
        {
            var transfer = new MessageTransfer();
            // The test process plays the hook, so its own id forms the pipe name the whiteboard
            // end connects to.
            var pipeName = $"DoubleScreenHookCore_{Process.GetCurrentProcess().Id}";
            // StartTransfer opens this server with an access rule for the current user, which Mono refuses
            // (WindowsIdentity.User): open it without the rule and wire it to the transfer's own handler.
            var server = new NamedPipeServer<string>(pipeName);
            // The private handler and field are reached by reflection so that the server opened
            // here acts as StartTransfer's would. Incoming messages go through the transfer's own
            // handling, and its sends go out on this server.
            var onClientMessage = typeof(MessageTransfer).GetMethod("ServerOnClientMessage", BindingFlags.NonPublic | BindingFlags.Instance);
            server.ClientMessage += (connection, message) => onClientMessage.Invoke(transfer, new object[] { connection, message });
            typeof(MessageTransfer).GetField("_server", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(transfer, server);
            server.Start();
            // The hook is built on the transfer, so from here on pipe messages change the hook's
            // state.
            var hook = new MoveHook(Hook.GlobalEvents(), transfer);
            var received = new BlockingCollection<MessageInfo>();
            var whiteboard = new NamedPipeClient<string>(pipeName);
            whiteboard.ServerMessage += (connection, message) => received.Add(JsonConvert.DeserializeObject<MessageInfo>(message));
            whiteboard.Start();
            Assert.True(whiteboard.WaitForConnection(5000));

            var start = new MessageInfo
            {
                Type = MessageType.StartChangePoint,
                WindowHwnd = 0x10A2C,
                IsFill = true,
                MainScreenArea = new Rectangle(0, 0, 1920, 1080),
                ExScreenArea = new Rectangle(1920, 0, 1080, 1920),
                ShadowArea = new Rectangle(10, 60, 1900, 1000),
                ExShowArea = new Rectangle(1920, 0, 1080, 1920),
                TitleArea = new Rectangle(10, 10, 1900, 50),
                DragArea = new Rectangle(1800, 900, 100, 100),
                PptControlArea = new Rectangle(10, 1000, 300, 60),
                MainScreenDpi = 96,
                ExScreenDpi = 144
            };
            whiteboard.PushMessage(JsonConvert.SerializeObject(start));
            // Pipe messages are handled on the pipe's threads, so the state change is polled for
            // up to 5 seconds rather than read at once.
            Assert.True(SpinWait.SpinUntil(() => hook.IsChangePoint, 5000));
            // Comparing serialised forms checks every field, areas and both DPI values included,
            // without MessageInfo needing an equality method.
            Assert.Equal(JsonConvert.SerializeObject(start), JsonConvert.SerializeObject(hook.ChangePointMessageInfo));
            // Its effect is checked only at the end, which gives the asynchronous handling time to
            // finish.
            whiteboard.PushMessage(JsonConvert.SerializeObject(new MessageInfo { Type = MessageType.StopChangePoint }));

            var moved = new MessageInfo
            {
                Type = MessageType.ThreeFingleUp,
                MoveWindowInfo = new MoveWindowInfo
                {
                    IsRight = true,
                    WindowImageData = new byte[] { 0x89, 0x50, 0x4E, 0x47 },
                    WindowArea = new Rectangle(100, 100, 800, 600),
                    FingerPoint = new System.Drawing.Point(400, 300)
                },
                TwoFingerPoints = new[] { new System.Drawing.Point(1, 2), new System.Drawing.Point(3, 4) }
            };
            // The byte array and both point arrays must survive the trip unchanged; Json.NET
            // writes the bytes as base64.
            hook.SendMessage(moved).Wait();
            Assert.True(received.TryTake(out var got, 5000));
            Assert.Equal(JsonConvert.SerializeObject(moved), JsonConvert.SerializeObject(got));
            Assert.True(SpinWait.SpinUntil(() => !hook.IsChangePoint, 5000));
        }
    }
}
