/*
 * Presentation commands: page up and down, pen, cursor, four pen colours, eraser, clearing, play,
 * stop.
 */
namespace SolreVia.Enum
{
    /// <summary>
    /// ppt控制状态
    /// </summary>
    public enum PPTControlAction
    {
        up,
        down,
        pen,
        cursor,
        pencorlor_red,
        pencorlor_green,
        pencorlor_blue,
        pencorlor_black,
        eraser,
        clearpaint,
        play,
        stop
    }
}
