/*
 * Classifies files into FileType categories by extension, reports file sizes as byte counts or
 * readable text, hashes files with MD5, and tests two files for identical contents in three ways.
 * GetFileType and GetFileTypeByEx each rebuild the same extension table on every call, so a change
 * to one list must be repeated in the other. GetFileSize formats its result through CountSize. The
 * equality checks open their own streams and share no state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using ImageResizer;

namespace SolreVia.Common
{
    public class FileHelper
    {
        /// <summary>
        /// 获取文件类型
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static SolreVia.Enum.FileType GetFileType(string filePath)
        {
            // The lists are checked in order and the first match wins. An extension found in no
            // list, or a path without an extension, keeps the value other.
            SolreVia.Enum.FileType fileType = SolreVia.Enum.FileType.other;
            List<string> img = new List<string>()
            {
                ".bmp",".png",".psd",".cdr",".dxf",".svg",".ai",".jpg",".gif",".jpe",".jpeg",".jfif",".tif",".tiff"
            };
            List<string> ppt = new List<string>()
            {
                ".ppt", ".pptx"
            };
            List<string> word = new List<string>()
            {
                ".doc", ".docx"
            };
            List<string> excel = new List<string>()
            {
                ".xls", ".xlsx"
            };
            List<string> video = new List<string>()
            {
                ".mp4",".avi",".rm",".rmvb",".mkv",".wmv",".asf", ".ts", ".flv", ".f4v"
            };
            List<string> music = new List<string>()
            {
                ".mp3",".wav",".wma",".mid",".ogg"
            };
            List<string> pdf = new List<string>()
            {
                ".pdf"
            };
            List<string> txt = new List<string>()
            {
                ".txt"
            };
            List<string> rar = new List<string>()
            {
                ".rar",".zip"
            };

            // Only the last extension is used, and it is lowercased. So "a.JPG" gives img, while
            // "a.tar.gz" looks up ".gz" and gives other.
            string extension = Path.GetExtension(filePath).ToLower();
            if (img.Contains(extension))
            {
                return SolreVia.Enum.FileType.img;
            }
            else if (ppt.Contains(extension))
            {
                return SolreVia.Enum.FileType.ppt;
            }
            else if (word.Contains(extension))
            {
                return SolreVia.Enum.FileType.word;
            }
            else if (excel.Contains(extension))
            {
                return SolreVia.Enum.FileType.excel;
            }
            else if (video.Contains(extension))
            {
                return SolreVia.Enum.FileType.video;
            }
            else if (music.Contains(extension))
            {
                return SolreVia.Enum.FileType.music;
            }
            else if (pdf.Contains(extension))
            {
                return SolreVia.Enum.FileType.pdf;
            }
            else if (txt.Contains(extension))
            {
                return SolreVia.Enum.FileType.txt;
            }
            else if (rar.Contains(extension))
            {
                return SolreVia.Enum.FileType.rar;
            }


            return fileType;
        }

        /// <summary>
        /// Unlike GetFileType, this method uses the argument as given. It must include the leading
        /// dot and be lowercase, so ".JPG" and "jpg" both give other.
        /// </summary>
        public static SolreVia.Enum.FileType GetFileTypeByEx(string extension)
        {
            SolreVia.Enum.FileType fileType = SolreVia.Enum.FileType.other;
            List<string> img = new List<string>()
            {
                ".bmp",".png",".psd",".cdr",".dxf",".svg",".ai",".jpg",".gif",".jpe",".jpeg",".jfif",".tif",".tiff"
            };
            List<string> ppt = new List<string>()
            {
                ".ppt", ".pptx"
            };
            List<string> word = new List<string>()
            {
                ".doc", ".docx"
            };
            List<string> excel = new List<string>()
            {
                ".xls", ".xlsx"
            };
            List<string> video = new List<string>()
            {
                ".mp4",".avi",".rm",".rmvb",".mkv",".wmv",".asf", ".ts", ".flv",".f4v"
            };
            List<string> music = new List<string>()
            {
                ".mp3",".wav",".wma",".mid",".ogg"
            };
            List<string> pdf = new List<string>()
            {
                ".pdf"
            };
            List<string> txt = new List<string>()
            {
                ".txt"
            };
            List<string> rar = new List<string>()
            {
                ".rar",".zip"
            };

            if (img.Contains(extension))
            {
                return SolreVia.Enum.FileType.img;
            }
            else if (ppt.Contains(extension))
            {
                return SolreVia.Enum.FileType.ppt;
            }
            else if (word.Contains(extension))
            {
                return SolreVia.Enum.FileType.word;
            }
            else if (excel.Contains(extension))
            {
                return SolreVia.Enum.FileType.excel;
            }
            else if (video.Contains(extension))
            {
                return SolreVia.Enum.FileType.video;
            }
            else if (music.Contains(extension))
            {
                return SolreVia.Enum.FileType.music;
            }
            else if (pdf.Contains(extension))
            {
                return SolreVia.Enum.FileType.pdf;
            }
            else if (txt.Contains(extension))
            {
                return SolreVia.Enum.FileType.txt;
            }
            else if (rar.Contains(extension))
            {
                return SolreVia.Enum.FileType.rar;
            }


            return fileType;
        }

        /// <summary>
        /// 获取文件大小
        /// </summary>
        /// <param name="sFullName"></param>
        /// <returns></returns>
        public static string GetFileSize(string sFullName)
        {
            long lSize = 0;
            // A missing file gives size 0, which formats as "0.00 Byte".
            if (File.Exists(sFullName))
            {
                FileInfo fileInfo = new FileInfo(sFullName);
                lSize = fileInfo.Length;
            }
            return CountSize(lSize);//将文件大小,统一数据格式输出
        }
        /// <summary>
        /// Returns 0 for a missing file, the same value as for an empty one.
        /// </summary>
        public static long GetFileLongSize(string sFullName)
        {
            long lSize = 0;
            if (File.Exists(sFullName))
            {
                FileInfo fileInfo = new FileInfo(sFullName);
                lSize = fileInfo.Length;
            }
            return lSize;
        }


        /// <summary>
        /// Units step by 1024: below 1024 bytes, below 1048576 (1024 squared) as KB, below
        /// 1073741824 (1024 cubed) as MB, otherwise as GB. For example, 1536 gives "1.50 KB" and
        /// 500 gives "500.00 Byte". Negative values fall into the Byte branch.
        /// </summary>
        public static string CountSize(long Size)
        {
            string m_strSize = "";
            long FactSize = 0;
            FactSize = Size;
            if (FactSize < 1024.00)
                m_strSize = FactSize.ToString("F2") + " Byte";
            else if (FactSize >= 1024.00 && FactSize < 1048576)
                m_strSize = (FactSize / 1024.00).ToString("F2") + " KB";
            else if (FactSize >= 1048576 && FactSize < 1073741824)
                m_strSize = (FactSize / 1024.00 / 1024.00).ToString("F2") + " MB";
            else if (FactSize >= 1073741824)
                m_strSize = (FactSize / 1024.00 / 1024.00 / 1024.00).ToString("F2") + " GB";
            return m_strSize;
        }

        /// <summary>
        /// 获取文件md5
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static string GetMD5HashFromFile(string fileName)
        {
            // Returns 32 lowercase hex characters. Every exception is caught, so a file that
            // cannot be opened or read gives an empty string.
            StringBuilder sb = new StringBuilder();
            try
            {
                using (FileStream file = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    MD5 md5 = new MD5CryptoServiceProvider();
                    byte[] retVal = md5.ComputeHash(file);
                    for (int i = 0; i < retVal.Length; i++)
                    {
                        sb.Append(retVal[i].ToString("x2"));
                    }
                }
            }
            catch (Exception ex)
            {

            }
            return sb.ToString();
        }

        public static bool FilesAreEqual(FileInfo first, FileInfo second)
        {
            // Files of different length are unequal at once. The same path, compared without
            // regard to case, counts as equal without any reading. Two empty files run zero rounds
            // and are equal.
            if (first.Length != second.Length)
                return false;

            if (string.Equals(first.FullName, second.FullName, StringComparison.OrdinalIgnoreCase))
                return true;

            // Contents are compared 8 bytes at a time. A 20-byte file takes 3 rounds, and the last
            // round reads only 4 bytes. The rest of each buffer still holds the previous chunk,
            // which matched in both files, or the loop would already have returned.
            int iterations = (int)Math.Ceiling((double)first.Length / sizeof(Int64));

            using (FileStream fs1 = first.OpenRead())
            using (FileStream fs2 = second.OpenRead())
            {
                byte[] one = new byte[sizeof(Int64)];
                byte[] two = new byte[sizeof(Int64)];

                for (int i = 0; i < iterations; i++)
                {
                    fs1.Read(one, 0, sizeof(Int64));
                    fs2.Read(two, 0, sizeof(Int64));

                    if (BitConverter.ToInt64(one, 0) != BitConverter.ToInt64(two, 0))
                        return false;
                }
            }
            return true;
        }


        public static bool FilesAreEqual_OneByte(FileInfo first, FileInfo second)
        {
            if (first.Length != second.Length)
                return false;

            if (string.Equals(first.FullName, second.FullName, StringComparison.OrdinalIgnoreCase))
                return true;

            using (FileStream fs1 = first.OpenRead())
            using (FileStream fs2 = second.OpenRead())
            {
                // Reads one byte from each stream per step and stops at the first difference.
                for (int i = 0; i < first.Length; i++)
                {
                    if (fs1.ReadByte() != fs2.ReadByte())
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Hashes both whole files with one MD5 instance and compares the 16-byte digests. There is
        /// no length check and no same-path check, so both files are read in full.
        /// </summary>
        public static bool FilesAreEqual_Hash(FileInfo first, FileInfo second)
        {
            byte[] firstHash, secondHash;
            using (MD5 md5 = MD5.Create())
            using (FileStream fs1 = first.OpenRead())
            using (FileStream fs2 = second.OpenRead())
            {
                firstHash = md5.ComputeHash(fs1);
                secondHash = md5.ComputeHash(fs2);
            }

            for (int i = 0; i < firstHash.Length; i++)
            {
                if (firstHash[i] != secondHash[i])
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Equals 8, the chunk size that FilesAreEqual reads.
        /// </summary>
        private const int BYTES_TO_READ = sizeof(Int64);
    }
}
