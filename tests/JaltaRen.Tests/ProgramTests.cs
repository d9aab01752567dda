using System;
using System.Runtime.InteropServices;
using Xunit;

namespace JaltaRen.Tests
{
    /// <summary>
    /// Commands the whiteboard sends to the window "微讲师PPT控制器" (SendMsgToPPTControlServer: WM_COPYDATA,
    /// an ANSI string with its terminating zero), as the window reads and dispatches them.
    /// </summary>
    public class ProgramTests
    {
        /// <summary>
        /// The whiteboard's COPYDATASTRUCT.
        /// </summary>
        private struct CopyDataStruct
        {
            public IntPtr dwData;
            public int cbData;
            [MarshalAs(UnmanagedType.LPStr)]
            public string lpData;
        }

        [Theory]
        [InlineData("up", true)]
        [InlineData("down", true)]
        [InlineData("cursor", true)]
        [InlineData("play", true)]
        [InlineData("stop", true)]
        [InlineData("pen", false)]
        [InlineData("savePPT|C:\\save|C:\\pics|3|lesson", false)]
        public void Whiteboard_command_is_read_and_dispatched(string command, bool isHandled)
        {
            var cds = new CopyDataStruct { lpData = command, cbData = System.Text.Encoding.Default.GetBytes(command).Length + 1 };
            var lParam = Marshal.AllocHGlobal(Marshal.SizeOf<CopyDataStruct>());
            try
            {
                Marshal.StructureToPtr(cds, lParam, false);
                Assert.Equal(isHandled, Program.ReceiveCopyData(lParam));
            }
            finally
            {
                Marshal.DestroyStructure<CopyDataStruct>(lParam);
                Marshal.FreeHGlobal(lParam);
            }
        }
    }
}
