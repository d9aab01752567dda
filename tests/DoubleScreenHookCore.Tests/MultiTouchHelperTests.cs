/*
 * Drives MultiTouchHelper with hand-built pointer frames and watches both the messages MoveHook
 * sends through a fake pipe end and the hook's flags. The gestures covered are a held two-finger
 * down, move and up; four- or five-finger taps; three fingers down pausing touch injection; and
 * three-finger swipes that look up the window under the fingers. Whiteboard messages raised on the
 * fake end set the hook's point-change, paint and not-to-move state. xUnit builds a new instance
 * per test, so each test gets its own fake, hook and helper, while the service locator and
 * ScreenCount are static and carry over between tests.
 */
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Autofac.Extras.CommonServiceLocator;
using CommonServiceLocator;
using DoubleScreenHookCore;
using DoubleScreenHookCore.Hooks;
using DoubleScreenHookCore.Model;
using DoubleScreenTransferModel;
using Gma.System.MouseKeyHook;
using Xunit;

namespace DoubleScreenHookCore.Tests
{
    /// <summary>
    /// Pointer frames as the touch window hands them to MultiTouchHelper; the gestures come out as the
    /// messages the hook sends to the whiteboard.
    /// </summary>
    public class MultiTouchHelperTests
    {
        /// <summary>
        /// The whiteboard's end of the pipe: records what the hook sends, delivers what the whiteboard sends.
        /// </summary>
        private class Whiteboard : IMessageTransfer
        {
            /// <summary>
            /// Filled from whatever thread the hook sends on. Next waits on it, so tests need no
            /// sleeps before reading outgoing messages.
            /// </summary>
            public readonly BlockingCollection<MessageInfo> Sent = new BlockingCollection<MessageInfo>();
            public event Action<MessageInfo> ReceiveMessage;
            public Task SendMessage(MessageInfo info)
            {
                Sent.Add(info);
                return Task.CompletedTask;
            }
            /// <summary>
            /// Raises the event on the caller's thread, so the hook has handled the message when
            /// Send returns; the tests check its state right afterwards.
            /// </summary>
            public void Send(MessageInfo info) => ReceiveMessage?.Invoke(info);

            public MessageInfo Next(int timeout = 3000)
            {
                Assert.True(Sent.TryTake(out var info, timeout), "no message from the hook");
                return info;
            }
        }

        private readonly Whiteboard _whiteboard = new Whiteboard();
        private readonly MoveHook _hook;
        private readonly MultiTouchHelper _helper;

        public MultiTouchHelperTests()
        {
            var builder = new ContainerBuilder();
            // Registered for code that resolves ConfigInfo through the static locator. The locator
            // is process-wide and is pointed at a new container by every test's constructor.
            builder.RegisterInstance(new ConfigInfo { ParentProcessId = 1 });
            var container = builder.Build();
            ServiceLocator.SetLocatorProvider(() => new AutofacServiceLocator(container));
            _hook = new MoveHook(Hook.GlobalEvents(), _whiteboard);
            _helper = new MultiTouchHelper(_hook);
        }

        /// <summary>
        /// Builds one touch frame from (id, x, y) points, all sharing the same flags. Every pointer
        /// is in range, and in contact unless the frame is an Up: Down gives
        /// Down|InRange|InContact, Up gives Up|InRange.
        /// </summary>
        private static PointerTouchInfo[] Frame(PointerFlags flags, params (int id, int x, int y)[] points)
        {
            return points.Select(p => new PointerTouchInfo
            {
                PointerInfo = new PointerInfo
                {
                    PointerType = PointerInputType.Touch,
                    PointerID = p.id,
                    PointerFlags = flags | PointerFlags.InRange | (flags == PointerFlags.Up ? 0 : PointerFlags.InContact),
                    PtPixelLocation = new DoubleScreenHookCore.Point { X = p.x, Y = p.y }
                }
            }).ToArray();
        }

        [Fact]
        public void Two_fingers_held_then_moved_and_lifted_give_down_move_up()
        {
            _helper.Add(Frame(PointerFlags.Down, (1, 100, 100), (2, 300, 120)));
            Thread.Sleep(600); // held past 200 ms, with room for a slow queue
            _helper.Add(Frame(PointerFlags.Update, (1, 110, 100), (2, 310, 120)));
            // The down is reported at the first update after the hold and carries that update's
            // positions, not those of the first touch.
            var down = _whiteboard.Next();
            Assert.Equal(MessageType.TwoFingleDown, down.Type);
            Assert.Equal(new[] { new System.Drawing.Point(110, 100), new System.Drawing.Point(310, 120) }, down.TwoFingerPoints);

            Thread.Sleep(60);
            _helper.Add(Frame(PointerFlags.Update, (1, 150, 100), (2, 350, 120)));
            var move = _whiteboard.Next();
            Assert.Equal(MessageType.TowFingleMove, move.Type);
            Assert.Equal(new[] { new System.Drawing.Point(150, 100), new System.Drawing.Point(350, 120) }, move.TwoFingerPoints);

            _helper.Add(Frame(PointerFlags.Up, (1, 150, 100), (2, 350, 120)));
            Assert.Equal(MessageType.TowFingleUp, _whiteboard.Next().Type);
            Assert.False(_whiteboard.Sent.TryTake(out _, 300));
        }

        [Theory]
        [InlineData(1000, 600)]  // two fingers put down too far apart
        [InlineData(200, 0)]     // moved and lifted before they were held
        public void Two_fingers_apart_or_not_held_give_no_two_finger_gesture(int apart, int holdMs)
        {
            // The first case holds long enough but starts 1000 apart. The second starts 200 apart,
            // like the passing test, but moves and lifts at once, so there the timing alone blocks
            // the gesture.
            _helper.Add(Frame(PointerFlags.Down, (1, 100, 100), (2, 100 + apart, 100)));
            Thread.Sleep(holdMs);
            _helper.Add(Frame(PointerFlags.Update, (1, 120, 100), (2, 120 + apart, 100)));
            _helper.Add(Frame(PointerFlags.Up, (1, 120, 100), (2, 120 + apart, 100)));
            // The assertion message names the type of any message that did come out, so a failure
            // shows what was sent.
            Assert.False(_whiteboard.Sent.TryTake(out var info, 500), info?.Type.ToString());
        }

        [Theory]
        [InlineData(4, true)]
        [InlineData(5, true)]
        [InlineData(3, false)]
        [InlineData(6, false)]
        public void Four_or_five_finger_tap_is_sent(int fingers, bool isSent)
        {
            // The fingers sit in one row 100 apart at y 500; four fingers, for example, are at x
            // 100, 200, 300 and 400. They are lifted without moving.
            var points = Enumerable.Range(1, fingers).Select(i => (i, 100 * i, 500)).ToArray();
            _helper.Add(Frame(PointerFlags.Down, points));
            _helper.Add(Frame(PointerFlags.Up, points));
            if (isSent)
                Assert.Equal(MessageType.FourFingleDown, _whiteboard.Next().Type);
            // Four or five fingers send exactly one message and three or six send none, since
            // nothing else may follow within 300 ms.
            Assert.False(_whiteboard.Sent.TryTake(out _, 300));
        }

        [Fact]
        public void Three_fingers_down_stop_the_touch_injection_until_lifted()
        {
            var points = new[] { (1, 100, 100), (2, 200, 100), (3, 300, 100) };
            _helper.Add(Frame(PointerFlags.Down, points));
            // The flag is set while three fingers are down and must clear when they lift; both
            // changes are waited for rather than read at once.
            Assert.True(SpinWait.SpinUntil(() => _hook.IsStopTouchInject, 2000));
            _helper.Add(Frame(PointerFlags.Up, points));
            Assert.True(SpinWait.SpinUntil(() => !_hook.IsStopTouchInject, 2000));
        }

        [Theory]
        [InlineData(2, 150, true, true)]
        [InlineData(2, -150, true, true)]
        [InlineData(1, 150, true, false)]   // one screen: nowhere to move the window
        [InlineData(2, 60, true, false)]    // too short a swipe
        [InlineData(2, 150, false, false)]  // the whiteboard forbade three-finger moves
        public void Three_finger_swipe_on_two_screens_goes_for_the_window_under_the_fingers(int screens, int swipe, bool allow, bool isMoved)
        {
            // ScreenCount is a static delegate, so the screen count chosen here also stays in
            // place for later tests.
            MultiTouchHelper.ScreenCount = () => screens;
            // Sent first, so the allow setting is in place before the swipe starts.
            _whiteboard.Send(new MessageInfo { Type = MessageType.AllowThreeFinger, AllowThreeFinger = allow });
            // Output is captured to catch the window-lookup error and is put back in the finally
            // block, so later tests write to the real console.
            var output = new System.IO.StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try
            {
                _helper.Add(Frame(PointerFlags.Down, (1, 500, 300), (2, 600, 300), (3, 700, 300)));
                // The fingers travel by the swipe value in x and by 20 in y. A swipe of 150 either
                // way counts, while 60 does not, so the threshold lies between the two.
                _helper.Add(Frame(PointerFlags.Up, (1, 500 + swipe, 320), (2, 600 + swipe, 320), (3, 700 + swipe, 320)));
                // the window lookup is user32 (WindowFromPoint), which Mono refuses: its error is the sign
                var isLookedUp = SpinWait.SpinUntil(() => output.ToString().Contains("WindowFromPoint"), isMoved ? 10000 : 1000);
                // A case that should move gets up to 10 s for the lookup to show; a case that must
                // not move waits 1 s to see that it does not.
                Assert.Equal(isMoved, isLookedUp);
                // A swipe sends nothing to the whiteboard, whether or not a window is looked up.
                Assert.False(_whiteboard.Sent.TryTake(out _, 100));
            }
            finally
            {
                Console.SetOut(console);
            }
        }

        [Fact]
        public void Whiteboard_messages_start_resume_and_stop_the_point_change()
        {
            var start = new MessageInfo
            {
                Type = MessageType.StartChangePoint,
                WindowHwnd = 1,
                ShadowArea = new Rectangle(0, 0, 480, 270),
                ExShowArea = new Rectangle(1920, 0, 1920, 1080)
            };
            // A PPT update before any start message is ignored, since there is no point-change
            // message for it to go into.
            _whiteboard.Send(new MessageInfo { Type = MessageType.PptChangeControlVisible, PptControlArea = new Rectangle(1, 1, 1, 1) });
            Assert.Null(_hook.ChangePointMessageInfo);
            _whiteboard.Send(start);
            Assert.True(_hook.IsChangePoint);
            // Once started, a PPT update changes the area inside the stored start message itself,
            // as the Same check below confirms.
            _whiteboard.Send(new MessageInfo { Type = MessageType.PptChangeControlVisible, PptControlArea = new Rectangle(0, 200, 480, 70) });
            Assert.Equal(new Rectangle(0, 200, 480, 70), _hook.ChangePointMessageInfo.PptControlArea);
            _whiteboard.Send(new MessageInfo { Type = MessageType.StopChangePoint });
            Assert.False(_hook.IsChangePoint);
            // Resume brings back the very start message kept from before the stop, not a copy of
            // it.
            _whiteboard.Send(new MessageInfo { Type = MessageType.ResumeChangePoint });
            Assert.True(_hook.IsChangePoint);
            Assert.Same(start, _hook.ChangePointMessageInfo);
            _whiteboard.Send(new MessageInfo { Type = MessageType.StopChangePoint });
        }

        [Fact]
        public void Whiteboard_messages_set_paint_and_the_windows_not_to_move()
        {
            _whiteboard.Send(new MessageInfo { Type = MessageType.TouchDown });
            Assert.True(_hook.IsPaint);
            _whiteboard.Send(new MessageInfo { Type = MessageType.TouchUp });
            Assert.False(_hook.IsPaint);
            // Each message type fills its own list of window handles: 7 goes only into the first
            // list and 8 only into the second.
            _whiteboard.Send(new MessageInfo { Type = MessageType.IsNotSupportForwardMoveEvent, NotSupportMoveHWnd = 7 });
            _whiteboard.Send(new MessageInfo { Type = MessageType.IsNotSupportForwardMoveEventV2, NotSupportMoveHWnd = 8 });
            Assert.Equal(new long[] { 7 }, _hook.NotSupportMoveWindows);
            Assert.Equal(new long[] { 8 }, _hook.NotSupportMoveWindowsV2);
        }
    }
}
