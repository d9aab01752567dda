/*
 * Both paths are the application base directory plus a fixed executable name; nothing here checks
 * that the file exists.
 */
using System;
using System.IO;

namespace MicroLecturerLive.IServices
{
    /// <summary>
    /// 随白板安装的微课宝、资源上传程序的路径（都在程序目录下）
    /// </summary>
    public static partial class ConfigServiceExtensions
    {
        public static string GetMicroLecturerFilePath(this IConfigService configService) => GetFilePath("MicroLecturer.exe");

        public static string GetResourcesUploadFilePath(this IConfigService configService) => GetFilePath("ResourcesUpload.exe");

        private static string GetFilePath(string fileName) => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName);
    }
}
