namespace SolreVia
{
    public static partial class Constant
    {
        // 已打开的窗口，同 Constant.Windows.cs
        private static object _dragWindow, _winCourseTest, _oCRWin;

        public static DragWindow DragWindow { get => (DragWindow)_dragWindow; set => _dragWindow = value; }
        public static CourseTest winCourseTest { get => (CourseTest)_winCourseTest; set => _winCourseTest = value; }
        public static OCRWin oCRWin { get => (OCRWin)_oCRWin; set => _oCRWin = value; }
    }
}
