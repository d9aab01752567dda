/*
 * Holds process-wide settings as static properties that any code can read and write, such as an
 * address, ports, link and visibility flags and a process id. Its static constructor builds a
 * per-user upload folder path under the application data directory and creates that folder.
 */
namespace SolreVia.Common
{
    using System;
    using System.IO;
    using System.Threading;

    public class CommonHelper
    {
        public static Thread NetCheckThread; 
        static CommonHelper()
        {
            // Runs before the first member access, while CurrentLinkClientName is still null, so
            // Format leaves the last path segment empty and later changes to the name do not move
            // this path.
            CommonHelper.FileSavePath = string.Format("{0}\\ElleTia\\MicroLecturer\\SolreVia\\{1}\\{2}", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "WifiUploadFileDir", CommonHelper.CurrentLinkClientName);
            if (!Directory.Exists(CommonHelper.FileSavePath))
                Directory.CreateDirectory(CommonHelper.FileSavePath);
        }
        public static string Address { get; set; }
        public static int SocketPort { get; set; }
        public static int FileServicePort { get; set; }
        public static string FileSavePath { get; set; }
        public static bool IsLink { get; set; }
        public static bool IsShowCodeWin { get; set; }
        public static bool IsNetLink { get; set; }
        public static string MacAdress { get; set; }
        public static int BIZ_KEY { get; set; }
        public static bool IsQrImgVisible { get; set; }
        public static bool IsWeixinLoginVisible { get; set; }
        public static string CurrentLinkClientName { get; set; }
        public static int VirtualRouterPID { get; set; }
    }
}
