using Microsoft.Win32;

namespace JaltaRen
{
    public static class ApplicationHelper
    {
        /// <summary>
        /// 从注册表 App Paths 取已安装程序的路径（如 powerpnt）
        /// </summary>
        public static bool TryGetSoftwarePath(string softwareName, out string path)
        {
            using (var key = Registry.LocalMachine.OpenSubKey($@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\{softwareName}.exe"))
            {
                path = key?.GetValue(string.Empty) as string;
            }
            return !string.IsNullOrEmpty(path);
        }
    }
}
