/*
 * Typed properties over object fields for more open windows, plus a helper that pushes the phone
 * link status to the OCR window when one is open.
 */
namespace SolreVia
{
    public static partial class Constant
    {
        // 已打开的窗口，同 Constant.Windows.cs
        private static object _dragWindow, _winCourseTest, _oCRWin;

        public static DragWindow DragWindow { get => (DragWindow)_dragWindow; set => _dragWindow = value; }
        public static CourseTest winCourseTest { get => (CourseTest)_winCourseTest; set => _winCourseTest = value; }
        public static OCRWin oCRWin { get => (OCRWin)_oCRWin; set => _oCRWin = value; }

        // 手机连接状态变化后，打开的OCR窗口在它的线程上随之显示；没有打开时不加载窗口类型
        public static void ShowPhoneLinkStatus()
        {
            if (_oCRWin != null)
            {
                // The check reads only the object field, so the OCR window type is loaded only
                // when such a window exists.
                ShowOcrPhoneLinkStatus();
            }
        }

        private static void ShowOcrPhoneLinkStatus()
        {
            var window = oCRWin;
            // InvokeAsync runs on the window's own thread and reads phoneLinkStatus when the call
            // runs, not when it is queued.
            window?.Dispatcher.InvokeAsync(() => window.SetPhoneLinkStatus(phoneLinkStatus));
        }
    }
}
