using System.Drawing;

namespace DoubleScreenTransferModel
{
    /// <summary>
    /// 管道上传输的消息（JSON）
    /// </summary>
    public class MessageInfo
    {
        public MessageType Type { get; set; }

        /// <summary>
        /// 白板窗口句柄
        /// </summary>
        public long WindowHwnd { get; set; }

        /// <summary>
        /// 不支持三指移动的窗口句柄
        /// </summary>
        public long NotSupportMoveHWnd { get; set; }

        public bool AllowThreeFinger { get; set; }

        /// <summary>
        /// 扩展屏画面是否铺满白板
        /// </summary>
        public bool IsFill { get; set; }

        public Rectangle MainScreenArea { get; set; }
        public Rectangle ExScreenArea { get; set; }

        /// <summary>
        /// 白板上显示扩展屏画面的区域
        /// </summary>
        public Rectangle ShadowArea { get; set; }

        /// <summary>
        /// 扩展屏上被显示的区域
        /// </summary>
        public Rectangle ExShowArea { get; set; }

        public Rectangle TitleArea { get; set; }
        public Rectangle DragArea { get; set; }
        public Rectangle? PptControlArea { get; set; }
        public int MainScreenDpi { get; set; }
        public int ExScreenDpi { get; set; }

        /// <summary>
        /// 双指的屏幕坐标
        /// </summary>
        public Point[] TwoFingerPoints { get; set; }

        /// <summary>
        /// 三指移动的窗口
        /// </summary>
        public MoveWindowInfo MoveWindowInfo { get; set; }
    }

    public class MoveWindowInfo
    {
        /// <summary>
        /// 向右滑动
        /// </summary>
        public bool IsRight { get; set; }

        /// <summary>
        /// 窗口截图（PNG）
        /// </summary>
        public byte[] WindowImageData { get; set; }

        public Rectangle WindowArea { get; set; }
        public Point FingerPoint { get; set; }
    }
}
