/*
 * Global mutable state shared across the app as public static fields. The fields are grouped into
 * addresses and paths, devices and versions, status flags, pen and board settings, and users and
 * cloud disk. Only the ini path, some strings, the sizes, the pen defaults and the collections get
 * initial values; the other paths stay null until assigned. No locking surrounds any of these
 * fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SolreVia.Common;
using SolreVia.Enum;
using SolreVia.Model;
using SolreVia.Server;

namespace SolreVia
{
    /// <summary>
    /// 全局状态：程序启动（App）填写地址和路径，各窗口与服务读写其余的值
    /// </summary>
    public static partial class Constant
    {
        /// <summary>
        /// Resolves to roaming AppData\ElleTia\MicroLecturer, and the ini file sits in its SolreVia
        /// subfolder.
        /// </summary>
        static readonly string AppDataDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ElleTia", "MicroLecturer");

        #region 地址与路径
        public static string RedirectUrl;
        public static string H5Url;
        public static string iniFile = Path.Combine(AppDataDir, "SolreVia", "SolreVia.ini");
        public static string designInkPath; // 白板打开时建本次的文件夹（WhitePanelInk\日期\时间）
        public static string webcatUserPath;
        public static string commonIsfFile;
        public static string currentLoadIsfFile;
        public static string extendCommonIsfFile;
        public static string extendCurrentLoadIsfFile;
        public static string recordAudioPath;
        public static string savePPtFilePath;
        public static string tabletDriverPath;
        public static string TaskItemDir;
        public static string TORDENEXDiskFolder;
        public static string UploadPEFilesDir;
        public static string CloudDiskLocalDataDir;
        #endregion

        #region 设备与版本
        public static bool hasDogUsb;
        public static bool hasBordUsb;
        public static LibUsbDotNet.DeviceNotify.IDeviceNotifier UsbDeviceNotifier; // USB 插拔通知（App 启动时打开）
        public static bool hasYNSerialPort;
        /// <summary>
        /// Computed on each read from the three flags, so it always reflects their current values.
        /// </summary>
        public static bool IsHardware => hasDogUsb || hasBordUsb || hasYNSerialPort; // 加密狗、板卡或讲台硬件之一在
        public static bool dllLoadSuccess;
        public static string sdkVersionStr;
        /// <summary>
        /// These start as empty strings rather than null, unlike softwareNum and sdkVersionStr.
        /// </summary>
        public static string YNSerialPortNum = "";
        public static string hardwareNum = "";
        public static string SeltaRaNum = "";
        public static string softwareNum;
        #endregion

        #region 状态
        public static bool IsRecord;
        public static bool isNetLink;
        public static bool IsDesignPanelOpen;
        public static bool IsGetCameraImage;
        public static bool IsCourseTestActivate;
        public static bool IsBoardHasContent;
        public static bool IsShowSameContent;
        public static bool IsUpload;
        public static bool isScreenCopy;
        public static bool isStartSetScreenEx;
        public static bool isTwoScreen;
        public static bool isOpenWB;
        public static bool pptIsFullScreen;
        public static string pptNumStr;
        public static string ClickBtnName = "";
        /// <summary>
        /// Current and previous cursor modes, plus separate modes for screen annotation and the
        /// design panel. All four start in plain cursor mode.
        /// </summary>
        public static CursorStatus curStatus = CursorStatus.Cursor;
        public static CursorStatus preStatus = CursorStatus.Cursor;
        public static CursorStatus curScreenInkStatus = CursorStatus.Cursor;
        public static CursorStatus designPanelCurStatus = CursorStatus.Cursor;
        public static MoveDirection moveDirection = MoveDirection.bottonToTop;
        public static PhoneLinkStatus phoneLinkStatus;
        public static Action<HotKeyValue> UpdateHotKeyAction;
        public static Dictionary<string, string> pptFileIds = new Dictionary<string, string>();
        #endregion

        #region 画笔与画板
        public static BackgroundColorType backgroundColor = BackgroundColorType.Black;
        /// <summary>
        /// Maps each background enum value to its colour name string.
        /// </summary>
        public static Dictionary<BackgroundColorType, string> colorValues = new Dictionary<BackgroundColorType, string> { { BackgroundColorType.White, "White" }, { BackgroundColorType.Black, "Black" }, { BackgroundColorType.Green, "Green" } };
        /// <summary>
        /// Each pen setting has three copies: general, board and screen annotation. All start
        /// black, medium and width 3.
        /// </summary>
        public static PencilColorType pencilColorType = PencilColorType.Black, bordPencilColorType = PencilColorType.Black, screenPencilColorType = PencilColorType.Black;
        public static PencilLineType pencilLineType = PencilLineType.Medium, bordPencilLineType = PencilLineType.Medium, screenPencilLineType = PencilLineType.Medium;
        public static double pencilLine = 3, bordPencilLine = 3, screenPencilLine = 3;
        public static double DragThumbLeft = -100;
        public static double DragThumbTop = -100;
        public static double DesigenPanelGridWith, DesigenPanelGridHeight, DesigenPanelGridLeft = -1000, DesigenPanelGridTop = -1000;
        public static double realFullScreenWidth, realFullScreenHeight;
        public static int imgMaxWidth, imgMaxHeight;
        /// <summary>
        /// Page number and page total both start at 1, so a new board counts as one page.
        /// </summary>
        public static int DesigenPanelPageNum = 1;
        public static int DesigenPanelTotlePage = 1;
        public static float ExtendScreenDpi = 1;
        #endregion

        #region 用户与云盘
        // 这三个列表在第一次使用时创建：其元素类型带 WPF 字段，放在类型初始化里会让只读配置的地方也要加载 WPF
        private static List<WebCatUser> _loginUserList;
        private static List<TaskItem> _currentTaskList;
        private static List<CloudDiskFileModel> _currentCloudDiskFileList;
        // userList：登录用户列表的旧名（重建主窗口时读它），与 Login_UserList 同一个列表
        public static List<WebCatUser> userList => Login_UserList;
        /// <summary>
        /// The list is created on the first get. Assigning null makes the next get create a fresh
        /// empty list.
        /// </summary>
        public static List<WebCatUser> Login_UserList { get => _loginUserList ?? (_loginUserList = new List<WebCatUser>()); set => _loginUserList = value; }
        public static List<TaskItem> CurrentTaskList { get => _currentTaskList ?? (_currentTaskList = new List<TaskItem>()); set => _currentTaskList = value; }
        public static List<CloudDiskFileModel> CurrentCloudDiskFileList { get => _currentCloudDiskFileList ?? (_currentCloudDiskFileList = new List<CloudDiskFileModel>()); set => _currentCloudDiskFileList = value; }
        public static MyDiskServer myDiskServer;
        /// <summary>
        /// Sizes are in bytes. The default quota is 1 GiB and the single-file upload limit is 60
        /// MiB.
        /// </summary>
        public static long TotleSpace = 1024L * 1024 * 1024;
        public static long HasUseTotleSpace;
        public static long CanUploadFileMaxLength = 60L * 1024 * 1024;
        /// <summary>
        /// Parts of 1 MiB, so a file at the 60 MiB upload limit is 60 parts.
        /// </summary>
        public static long UploadPartSize = 1024 * 1024;
        public static long DowndloadPartSize = 1024 * 1024;
        public static int CanUploadThreadCount = 2;
        public static int CanDowndloadThreadCount = 2;
        /// <summary>
        /// The entries are lowercase with a leading dot. List.Contains is case-sensitive, so an
        /// extension must be lowercased before it is compared.
        /// </summary>
        public static List<string> ThumbnailIImgExtensions = new List<string> { ".bmp", ".png", ".jpg", ".jpeg", ".gif", ".jpe", ".jfif", ".tif", ".tiff" };
        public static List<string> ThumbnailVideoExtensions = new List<string> { ".mp4", ".avi", ".rmvb", ".mkv", ".wmv", ".flv", ".f4v", ".ts" };
        #endregion
    }
}
