/*
 * Point and rectangle containment tests, plus the touch remap that uses them to exclude the title,
 * drag and PPT control regions before scaling a point onto the extended screen.
 */
using System.Drawing;
using DoubleScreenTransferModel;

namespace DoubleScreenHookCore
{
    /// <summary>
    /// 切换点位：白板上显示扩展屏画面的区域（ShadowArea）里的触摸点，按比例换到扩展屏被显示的区域（ExShowArea）
    /// </summary>
    public static class ChangePointHelper
    {
        /// <summary>
        /// 点在白板的扩展屏画面内（不在标题、拖动区或PPT控制栏上）时换算坐标并返回true；
        /// 按两个区域各自的宽高换算，横屏竖屏都适用
        /// </summary>
        public static bool GetIsNeedChangeTouchPoint(MessageInfo info, ref int x, ref int y)
        {
            if (info == null)
                return false;
            var shadow = info.ShadowArea;
            // A zero or negative size is rejected before the divisions below. x and y stay
            // unchanged on every false return.
            if (shadow.Width <= 0 || shadow.Height <= 0 || !PointInArea(x, y, shadow, 0))
                return false;
            if (PointInArea(x, y, info.TitleArea, 0) || PointInArea(x, y, info.DragArea, 0))
                return false;
            if (info.PptControlArea.HasValue && PointInArea(x, y, info.PptControlArea.Value, 0))
                return false;
            var ex = info.ExShowArea;
            // Integer math, multiplying before dividing. Example: shadow (100,50) 400×300, ex
            // (1920,0) 1920×1080, point (300,200) gives x = 1920 + 200*1920/400 = 2880 and y = 0 +
            // 150*1080/300 = 540.
            x = ex.X + (x - shadow.X) * ex.Width / shadow.Width;
            y = ex.Y + (y - shadow.Y) * ex.Height / shadow.Height;
            return true;
        }

        /// <summary>
        /// 点在区域内，距各边至少margin像素
        /// </summary>
        public static bool PointInArea(int x, int y, Rectangle area, int margin)
        {
            // Left and top edges count as inside, right and bottom as outside. For example, an
            // area spanning 0 to 100 with margin 10 accepts x from 10 to 89.
            return x >= area.Left + margin && x < area.Right - margin &&
                   y >= area.Top + margin && y < area.Bottom - margin;
        }

        /// <summary>
        /// 窗口的中心在区域内（最大化窗口的边框会超出屏幕）
        /// </summary>
        public static bool RectInArea(Rect rect, Rectangle area)
        {
            return PointInArea(rect.Left + rect.Width / 2, rect.Top + rect.Height / 2, area, 0);
        }
    }
}
