using System;
using System.IO;

namespace MicroLecturerLive.IServices
{
    /// <summary>
    /// 随程序安装的外部程序路径（都在程序目录下）
    /// </summary>
    public static partial class ConfigServiceExtensions
    {
        public static string GetMicroLecturerFilePath(this IConfigService configService) => GetFilePath("MicroLecturer.exe");

        public static string GetResourcesUploadFilePath(this IConfigService configService) => GetFilePath("ResourcesUpload.exe");

        private static string GetFilePath(string fileName) => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName);
    }
}
