/*
 * File-system helpers for creating, deleting, counting and recursively copying, plus listing fixed
 * drives and loading images. CopyFile does the copying, and BackupFile forwards to it. CopyFile
 * relies on CreateDirectory to build the destination one segment at a time. It uses the existence
 * checks to choose between copying one file and recursing through a folder.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Runtime.Remoting.Contexts;
using System.Windows.Media.Imaging;
using ImageResizer;

namespace SolreVia.Common
{
    /// <summary>
    /// 文件帮助类
    /// </summary>
    public class IOHelper
    {
        #region  目录
        /// <summary>
        /// 判断目录是否存在
        /// </summary>
        /// <param name="path">目录路径</param>
        public static bool IsExistDirectory(string path)
        {
            return Directory.Exists(path);
        }

        /// <summary>
        /// 创建目录
        /// </summary>
        /// <param name="path">文件路径</param>
        public static void CreateDirectory(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return;
            }

            //处理空格
            path = path.Trim();

            //网络共享路径
            if (path.StartsWith(new string(Path.DirectorySeparatorChar, 2)))
            {
                Directory.CreateDirectory(path);
                return;
            }

            // Each segment is trimmed and appended in turn, and any missing level is created. For
            // example, "C:\a \b" checks "C:", then "C:\a", then "C:\a\b". Empty segments from
            // doubled separators are skipped.
            string[] paths = path.Split(Path.DirectorySeparatorChar);
            string currentPath = string.Empty;

            for (int index = 0; index < paths.Length; index++)
            {
                //处理空格
                if (!string.IsNullOrEmpty(paths[index]))
                {
                    string tmpDirectory = paths[index].Trim();
                    if (index > 0)
                    {
                        currentPath = currentPath + Path.DirectorySeparatorChar + tmpDirectory;
                    }
                    else
                    {
                        currentPath += tmpDirectory;
                    }

                    if (!IsExistDirectory(currentPath))
                    {
                        Directory.CreateDirectory(currentPath);
                    }
                }
            }
        }
        /// <summary>
        /// 删除文件
        /// </summary>
        /// <param name="path">路径</param>
        public static bool DeleteFile(string path)
        {
            try
            {
                // File.Delete does not throw for a missing file, so that case also returns true.
                // Any exception yields false.
                File.Delete(path);
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
        /// <summary>
        /// 删除目录（包括子目录及文件）
        /// </summary>
        /// <param name="path">目录</param>
        public static bool DeleteDirectory(string path)
        {
            bool result = true;
            // A missing directory counts as success. Delete(true) also removes all contents.
            if (IsExistDirectory(path))
            {
                try
                {
                    DirectoryInfo directory = new DirectoryInfo(path);
                    directory.Delete(true);
                }
                catch (Exception ex)
                {
                    result = false;
                }
            }

            return result;
        }
        /// <summary>
        /// 是否存在文件
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static bool IsExistsFile(string fileName)
        {
            return File.Exists(fileName);
        }

        /// <summary>
        /// 文件备份
        /// </summary>
        /// <param name="path">源文件路径</param>
        /// <param name="backupPath">备份文件路径</param>
        public static void BackupFile(string path, string backupPath)
        {
            CopyFile(path, backupPath);
        }

        /// <summary>
        /// 获取某个文件夹下的所有文件数目（包括子文件夹中的文件）
        /// </summary>
        /// <param name="dirctoryPath"></param>
        /// <returns></returns>
        public static int GetFileCount(string dirctoryPath)
        {
            int count = 0;
            // Counts the files at this level, then recurses into each subfolder. A missing folder
            // counts as 0.
            DirectoryInfo file = new DirectoryInfo(dirctoryPath);
            if (file.Exists)
            {
                count += file.GetFiles().Length;//文件
                DirectoryInfo[] fs = file.GetDirectories();
                foreach (DirectoryInfo f in fs)
                {
                    //计算
                    count += GetFileCount(f.FullName);
                }
            }

            return count;
        }

        /// <summary>
        /// 文件拷贝
        /// </summary>
        /// <param name="path"></param>
        /// <param name="copyPath"></param>
        public static void CopyFile(string path, string copyPath)
        {
            // copyPath is always a destination folder. A file is copied into it under its own
            // name, overwriting any existing file, and a folder is recreated beneath it by name.
            // For example, CopyFile(@"C:\src", @"D:\bak") copies C:\src\x.txt to D:\bak\src\x.txt.
            // Each destination folder is created only by a nested call for one of its entries, so
            // an empty folder is not recreated.
            if (!IsExistDirectory(copyPath))
            {
                CreateDirectory(copyPath);
            }

            if (IsExistsFile(path))
            {
                FileInfo file = new FileInfo(path);
                string filePath = string.Format(@"{0}\{1}", copyPath, file.Name);
                File.Copy(path, filePath, true);
            }
            else if (IsExistDirectory(path))
            {
                DirectoryInfo directoryInfo = new DirectoryInfo(path);
                string directory = string.Format(@"{0}\{1}", copyPath, directoryInfo.Name);
                FileInfo[] files = directoryInfo.GetFiles();

                if (files != null)
                {
                    foreach (FileInfo file in files)
                    {
                        CopyFile(file.FullName, directory);
                    }
                }

                DirectoryInfo[] directories = directoryInfo.GetDirectories();

                if (directories != null)
                {
                    foreach (DirectoryInfo item in directories)
                    {
                        CopyFile(item.FullName, directory);
                    }
                }
            }
        }
        #endregion

        public static List<string> GetDrives()
        {

            List<string> drivesList = new List<string>();
            DriveInfo[] Drives = DriveInfo.GetDrives();
            foreach (DriveInfo Drive in Drives)
            {
                // Keeps fixed drives other than the one holding the system directory, comparing
                // roots such as "C:\" without regard to case.
                if ((Drive.DriveType == DriveType.Fixed) && (string.Compare(System.IO.Path.GetPathRoot(Environment.SystemDirectory), Drive.Name, true) != 0))
                {
                    drivesList.Add(Drive.Name);
                }
            }
            return drivesList;
        }

        public static BitmapImage GetBitmapImage(string imagePath)
        {
            BitmapImage bmi = new BitmapImage();
            bmi.BeginInit();
            // OnLoad reads the whole image during EndInit, so the file is not kept open after this
            // method returns. The Uri constructor needs an absolute path.
            bmi.CacheOption = BitmapCacheOption.OnLoad;
            bmi.UriSource = new Uri(imagePath);
            bmi.EndInit();
            return bmi.Clone();
        }
    }
}
