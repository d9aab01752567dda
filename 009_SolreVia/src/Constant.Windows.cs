/*
 * Typed static properties over object fields for the open windows, cursors, pen colours and
 * drawing attributes that windows share. Each getter casts back to its WPF type, so WPF assemblies
 * load only when a property is actually used.
 */
namespace SolreVia
{
    public static partial class Constant
    {
        // 已打开的窗口（打开时记下，关闭时清空）。存为object：窗口类型只在读写时加载，Constant 在没有WPF的地方也能加载
        private static object _applyLecturerView, _witeBoardWin, _wSecondPreScreen, _exInk, _winMyCloudDisk;

        /// <summary>
        /// A null field gives null. A field holding another type makes the cast throw
        /// InvalidCastException.
        /// </summary>
        public static ApplyLecturerView applyLecturerView { get => (ApplyLecturerView)_applyLecturerView; set => _applyLecturerView = value; }
        public static WiteBoardWin witeBoardWin { get => (WiteBoardWin)_witeBoardWin; set => _witeBoardWin = value; }
        public static SecondPreScreen wSecondPreScreen { get => (SecondPreScreen)_wSecondPreScreen; set => _wSecondPreScreen = value; }
        public static UserControls.InkCanvasEx exInk { get => (UserControls.InkCanvasEx)_exInk; set => _exInk = value; }
        public static MyCloudDisk winMyCloudDisk { get => (MyCloudDisk)_winMyCloudDisk; set => _winMyCloudDisk = value; }

        // 画笔、橡皮擦光标（启动时从资源加载），同样存为object
        private static object _penCursor, _eraserCur;

        /// <summary>
        /// Null until a cursor is assigned, because no default is set here.
        /// </summary>
        public static System.Windows.Input.Cursor penCursor { get => (System.Windows.Input.Cursor)_penCursor; set => _penCursor = value; }
        public static System.Windows.Input.Cursor eraserCur { get => (System.Windows.Input.Cursor)_eraserCur; set => _eraserCur = value; }

        // 画笔颜色（白板、屏幕批注各记一份）、文字颜色与当前笔迹属性，同样存为object；颜色未设时为黑色
        private static object _pencilColor, _bordPencilColor, _screenPencilColor, _fontColor, _curDrawAttr;

        /// <summary>
        /// The as-cast yields null when the field is unset or is not a Color, so the getter returns
        /// black. The setter boxes the colour into the field.
        /// </summary>
        public static System.Windows.Media.Color pencilColor { get => _pencilColor as System.Windows.Media.Color? ?? System.Windows.Media.Colors.Black; set => _pencilColor = value; }
        public static System.Windows.Media.Color bordPencilColor { get => _bordPencilColor as System.Windows.Media.Color? ?? System.Windows.Media.Colors.Black; set => _bordPencilColor = value; }
        public static System.Windows.Media.Color screenPencilColor { get => _screenPencilColor as System.Windows.Media.Color? ?? System.Windows.Media.Colors.Black; set => _screenPencilColor = value; }
        public static System.Windows.Media.Color fontColor { get => _fontColor as System.Windows.Media.Color? ?? System.Windows.Media.Colors.Black; set => _fontColor = value; }
        /// <summary>
        /// Has no default, so it stays null until it is assigned.
        /// </summary>
        public static System.Windows.Ink.DrawingAttributes curDrawAttr { get => (System.Windows.Ink.DrawingAttributes)_curDrawAttr; set => _curDrawAttr = value; }
    }
}
