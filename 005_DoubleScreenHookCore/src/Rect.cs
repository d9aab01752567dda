/*
 * Mirror of the Win32 RECT, filled by GetWindowRect.
 */
namespace DoubleScreenHookCore
{
    public struct Rect
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;

        public int Width => Right - Left;
        public int Height => Bottom - Top;
    }
}
