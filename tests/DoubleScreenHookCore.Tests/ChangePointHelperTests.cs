using System.Drawing;
using DoubleScreenTransferModel;
using Xunit;

namespace DoubleScreenHookCore.Tests
{
    /// <summary>
    /// The area rules by which a touch on the whiteboard's picture of the extended screen is moved there.
    /// </summary>
    public class ChangePointHelperTests
    {
        private static readonly MessageInfo Start = new MessageInfo
        {
            ShadowArea = new Rectangle(100, 100, 480, 270),
            ExShowArea = new Rectangle(1920, 0, 1080, 1920),  // a screen turned upright
            TitleArea = new Rectangle(100, 100, 480, 30),
            DragArea = new Rectangle(500, 300, 80, 70),
            PptControlArea = new Rectangle(100, 330, 100, 40)
        };

        [Theory]
        [InlineData(100, 130, true, 1920, 213)]
        [InlineData(340, 235, true, 2460, 960)]
        [InlineData(300, 120, false, 300, 120)]   // on the title
        [InlineData(550, 350, false, 550, 350)]   // on the drag handle
        [InlineData(150, 350, false, 150, 350)]   // on the PPT control bar
        [InlineData(50, 235, false, 50, 235)]     // beside the picture
        [InlineData(580, 235, false, 580, 235)]   // right edge is outside
        public void Touch_in_the_picture_is_moved_to_the_extended_screen(int x, int y, bool isChanged, int toX, int toY)
        {
            Assert.Equal(isChanged, ChangePointHelper.GetIsNeedChangeTouchPoint(Start, ref x, ref y));
            Assert.Equal((toX, toY), (x, y));
        }

        [Fact]
        public void No_start_message_changes_nothing()
        {
            int x = 200, y = 200;
            Assert.False(ChangePointHelper.GetIsNeedChangeTouchPoint(null, ref x, ref y));
            Assert.Equal((200, 200), (x, y));
        }

        [Theory]
        [InlineData(-8, -8, 1928, 1048, true)]      // maximised on the main screen, borders beyond it
        [InlineData(1900, 100, 2900, 900, false)]   // mostly on the extended screen
        public void Window_is_in_the_main_screen_by_its_centre(int left, int top, int right, int bottom, bool isIn)
        {
            var rect = new Rect { Left = left, Top = top, Right = right, Bottom = bottom };
            Assert.Equal(isIn, ChangePointHelper.RectInArea(rect, new Rectangle(0, 0, 1920, 1080)));
        }

        [Fact]
        public void Margin_keeps_the_edges_out()
        {
            var screen = new Rectangle(1920, 0, 1920, 1080);
            Assert.True(ChangePointHelper.PointInArea(1921, 1, screen, 1));
            Assert.False(ChangePointHelper.PointInArea(1920, 500, screen, 1));
        }
    }
}
