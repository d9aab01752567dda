/*
 * Tests HidDeviceExtensions.WriteAndRead against an in-memory HID stream, then the pen shortcut's
 * status cycle. The stream records each written packet and answers each read with the next queued
 * reply. Its Read returns 0 once the queue is empty, which acts as a device that never answers.
 * The 32-byte packets written and read here hold the frame length in byte 1 and the frame from
 * byte 2 on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using HidSharp;
using SolreVia;
using SolreVia.Common;
using SolreVia.Enum;
using Xunit;

namespace MelteLio.Tests
{
    public class HidAndHotKeyTests
    {
        /// <summary>A lectern that answers each written packet with the next queued reply.</summary>
        class FakeDevice : HidDevice
        {
            /// <summary>
            /// These members only satisfy HidDevice; opening the device directly is refused,
            /// because the stream is handed over already built.
            /// </summary>
            public override string DevicePath => "fake";
            public override int VendorID => 0x1A86;
            public override int ProductID => 0xE010;
            public override int ReleaseNumberBcd => 0;
            public override int GetMaxInputReportLength() => 32;
            public override int GetMaxOutputReportLength() => 32;
            public override int GetMaxFeatureReportLength() => 0;
            public override string GetFileSystemName() => "";
            public override bool HasImplementationDetail(Guid detail) => false;
            protected override DeviceStream OpenDeviceDirectly(OpenConfiguration openConfig) => throw new NotSupportedException();
        }

        class FakeStream : HidStream
        {
            public readonly List<byte[]> Written = new List<byte[]>();
            public readonly Queue<byte[]> Replies = new Queue<byte[]>();
            public FakeStream() : base(new FakeDevice()) { }
            public override int ReadTimeout { get; set; }
            public override int WriteTimeout { get; set; }
            /// <summary>
            /// Copies just offset to offset + count, so later changes to the caller's buffer don't
            /// alter what was recorded.
            /// </summary>
            public override void Write(byte[] buffer, int offset, int count) => Written.Add(buffer.Skip(offset).Take(count).ToArray());
            public override int Read(byte[] buffer, int offset, int count)
            {
                // An empty queue reads as zero bytes, which the silence case relies on.
                if (Replies.Count == 0) return 0;
                var reply = Replies.Dequeue();
                // Copies the whole 32-byte reply into the caller's buffer.
                Array.Copy(reply, 0, buffer, offset, reply.Length);
                return reply.Length;
            }
            public override void GetFeature(byte[] buffer, int offset, int count) => throw new NotSupportedException();
            public override void SetFeature(byte[] buffer, int offset, int count) => throw new NotSupportedException();
        }

        /// <summary>[0], len, 'Z','G','L', cmd, status, payload, checksum.</summary>
        static byte[] Reply(byte status, byte[] payload)
        {
            var frame = new List<byte> { 0x5a, 0x47, 0x4c, 0x01, 0x02, status };
            frame.AddRange(payload);
            // The checksum is the byte sum from frame index 3 on, truncated to a byte: for status
            // 0 and sixteen zero bytes it is 0x01 + 0x02 = 3.
            frame.Add((byte)frame.Skip(3).Sum(b => b));
            var packet = new byte[32];
            // For a 16-byte payload the frame is 6 + 16 + 1 = 23 bytes, so packet[1] is 23 and the
            // checksum lands at packet[24].
            packet[1] = (byte)frame.Count;
            frame.CopyTo(packet, 2);
            return packet;
        }

        [Fact]
        public void SerialNumberCommandIsFramedAndItsReplyParsed()
        {
            var payload = new byte[16];
            Encoding.UTF8.GetBytes("SN-0123456789ABC").CopyTo(payload, 0);
            var stream = new FakeStream();
            stream.Replies.Enqueue(Reply(0, payload));

            // A status-0 reply makes WriteAndRead return true, with the sixteen payload bytes as
            // data.
            Assert.True(HidDeviceExtensions.WriteAndRead(stream, 258, new byte[16], out byte[] data));

            var sent = stream.Written.Single();
            Assert.Equal(32, sent.Length);
            // The request starts with a zero byte, then its frame length 22, a three-byte header
            // and 0x01 0x02; unlike the reply, it has no status byte.
            Assert.Equal(new byte[] { 0, 22, 0x59, 0x49, 0x4e, 0x01, 0x02 }, sent.Take(7).ToArray());
            // By the same rule Reply uses, 0x01 + 0x02 plus sixteen zero bytes gives 3, at index 2
            // + 21 for a 22-byte frame.
            Assert.Equal(3, sent[23]);
            Assert.Equal("SN-0123456789ABC", Encoding.UTF8.GetString(data));
        }

        [Fact]
        public void FailedStatusIsRetriedFiveTimesAndSilenceFails()
        {
            var stream = new FakeStream();
            for (int i = 0; i < 5; i++) stream.Replies.Enqueue(Reply(1, new byte[16]));
            // Five replies with status 1 lead to five writes and then failure with null data, so
            // each failed status brings a new write.
            Assert.False(HidDeviceExtensions.WriteAndRead(stream, 258, new byte[16], out byte[] data));
            Assert.Null(data);
            Assert.Equal(5, stream.Written.Count);

            // A stream that never answers also makes the call return false.
            Assert.False(HidDeviceExtensions.WriteAndRead(new FakeStream(), 258, new byte[16], out data));
        }

        [Fact]
        public void PenKeyCyclesPenEraserCursor()
        {
            var seen = new List<CursorStatus>();
            // curStatus is static shared state, so the test sets the starting status itself.
            Constant.curStatus = CursorStatus.Pen;
            PenShotKeyHelper.Instance.StatusChanged += seen.Add;
            // From Pen, three presses step through Eraser, Cursor and back to Pen.
            PenShotKeyHelper.ChangePenStatus();
            PenShotKeyHelper.ChangePenStatus();
            PenShotKeyHelper.ChangePenStatus();
            Constant.curStatus = CursorStatus.WhitePanel;
            // From WhitePanel, which is outside that cycle, a press goes to Cursor.
            PenShotKeyHelper.ChangePenStatus();
            // Detached because Instance is a singleton; left attached, the handler would keep
            // collecting changes made by other tests.
            PenShotKeyHelper.Instance.StatusChanged -= seen.Add;
            Assert.Equal(new[] { CursorStatus.Eraser, CursorStatus.Cursor, CursorStatus.Pen, CursorStatus.Cursor }, seen.ToArray());
        }
    }
}

namespace MelteLio.Tests
{
    using System.Windows.Input;
    using SolreVia.Model;

    public class HotKeyModelTests
    {
        // Mono's WindowsBase has no KeyConverter, so the "ctrl|shift|alt|key" text itself is not read here; its fall-backs are.
        [Fact]
        public void BadHotKeyTextFallsBackToTheDefaultAndNullMeansNone()
        {
            // By the asserts below, the three flags are ctrl, shift and alt, in that order.
            var defaultKey = new HotKeyValue(true, false, true, Key.F9);
            // "1|0" has only two of the four parts, so the value takes ctrl+alt+F9 from the
            // default.
            var value = new HotKeyValue(SolreVia.Model.HotKeyType.SwitchInputDevice, defaultKey) { KeyDb = "1|0" };
            Assert.True(value.IsCtrl && value.IsAlt && !value.IsShift && !value.IsNull);
            Assert.Equal(Key.F9, value.Key);

            // "null" sets IsNull, round-trips unchanged through KeyDb and shows a fixed text as
            // HotKeyStr.
            value.KeyDb = "null";
            Assert.True(value.IsNull);
            Assert.Equal("null", value.KeyDb);
            Assert.Equal("无", value.HotKeyStr);

            // Blank text doesn't count as null; the value keeps the default key.
            value.KeyDb = " ";
            Assert.False(value.IsNull);
            Assert.Equal(Key.F9, value.Key);
        }
    }
}
