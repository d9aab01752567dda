using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Validation;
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

        /// <summary>
        /// The whiteboard's local save: its page pictures 1.png … count.png become one slide each in saveFolder\fileName.pptx
        /// (a missing page is skipped, as in its PDF); the saveok reply to the whiteboard's window needs user32, which Mono lacks.
        /// </summary>
        [Fact]
        public void SavePPT_writes_one_slide_per_page_picture()
        {
            var dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            var pictures = Directory.CreateDirectory(Path.Combine(dir, "pics")).FullName;
            foreach (var page in new[] { 1, 3 })
                using (var bitmap = new Bitmap(160, 90))
                    bitmap.Save(Path.Combine(pictures, page + ".png"), ImageFormat.Png);
            try
            {
                Assert.True(Program.HandleCommand($"savePPT|{Path.Combine(dir, "save")}|{pictures}|3|板书"));
                using (var document = PresentationDocument.Open(Path.Combine(dir, "save", "板书.pptx"), false))
                {
                    Assert.Empty(new OpenXmlValidator().Validate(document));
                    var presentation = document.PresentationPart;
                    Assert.Equal(2, presentation.SlideParts.Count());
                    Assert.All(presentation.SlideParts, slide => Assert.Single(slide.ImageParts));
                    Assert.Equal(6858000, presentation.Presentation.SlideSize.Cy.Value);
                }
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
