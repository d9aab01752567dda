/*
 * Tool and cursor states, covering pen, eraser, clearing, cursor, other, screenshot, history and
 * white panel.
 */
namespace SolreVia.Enum
{
    public enum CursorStatus
    {
        //画笔
        Pen,

        //橡皮擦
        Eraser,

        //清空
        ClearScreen,

        //光标
        Cursor,

        //其他，关闭，打开文档图片等其他操作会自动切换该状态，屏蔽画笔操作
        Other,

        ScreenShot,
        History,
        WhitePanel
    };
}
