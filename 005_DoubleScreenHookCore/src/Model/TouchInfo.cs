/*
 * Holds one contact's kind plus the points and Environment.TickCount times of its down, latest
 * move and up; durations come from subtracting those times.
 */
namespace DoubleScreenHookCore.Model
{
    /// <summary>
    /// 一个触摸点从按下到抬起的记录（时间为 Environment.TickCount）
    /// </summary>
    public class TouchInfo
    {
        public TouchType TouchType { get; set; }
        public Point DownPoint { get; set; }
        public Point LastMovePoint { get; set; }
        public Point UpPoint { get; set; }
        public int DownTime { get; set; }
        public int LastMoveTime { get; set; }
        public int UpTime { get; set; }
    }
}
