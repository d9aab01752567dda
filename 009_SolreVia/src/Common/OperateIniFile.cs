/*
 * Reads and writes single key=value entries by loading every line with the system default encoding
 * and locating the section and key with FindKey. A write then rewrites the whole file. One static
 * lock serialises every read and write in this process, so a write's read-modify-write cannot
 * interleave with another call. Section and key names match case-insensitively, and surrounding
 * spaces are ignored.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SolreVia.Common
{
    public enum EnumIni
    {
        HardCheck,
        Status,
        UserLogin,
        Uid,
        HeadImagePath,
        UserOccupationType,
        UserName,
        ExportBoardPath,
        Setup
    }

    /// <summary>
    /// ini 配置文件读写（[节] 键=值，系统默认编码）
    /// </summary>
    public static class OperateIniFile
    {
        private static readonly object Lock = new object();

        public static string ReadIniData(string section, string key, string noText, string iniFilePath)
        {
            lock (Lock)
            {
                if (!File.Exists(iniFilePath))
                {
                    return noText;
                }
                var lines = File.ReadAllLines(iniFilePath, Encoding.Default);
                int index = FindKey(lines, section, key, out _);
                // The value is everything after the first '=', trimmed, so 'Uid = 42 ' gives '42'.
                // A missing file, section or key returns noText.
                return index < 0 ? noText : lines[index].Substring(lines[index].IndexOf('=') + 1).Trim();
            }
        }

        public static bool WriteIniData(string section, string key, string value, string iniFilePath)
        {
            lock (Lock)
            {
                try
                {
                    // Creating the folder first lets the first write succeed under a path that
                    // does not exist yet.
                    Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(iniFilePath)));
                    var lines = new List<string>(File.Exists(iniFilePath) ? File.ReadAllLines(iniFilePath, Encoding.Default) : new string[0]);
                    // FindKey takes an array, so the list is copied. The returned positions still
                    // match the same entries in lines.
                    int index = FindKey(lines.ToArray(), section, key, out int sectionEnd);
                    string line = key + "=" + value;
                    if (index >= 0)
                    {
                        lines[index] = line;
                    }
                    else if (sectionEnd >= 0)
                    {
                        // The key goes right after the section's last non-blank line, ahead of any
                        // blank lines before the next header.
                        lines.Insert(sectionEnd, line);
                    }
                    else
                    {
                        // With no matching section, a new header and the key are appended at the
                        // end of the file.
                        lines.Add("[" + section + "]");
                        lines.Add(line);
                    }
                    File.WriteAllLines(iniFilePath, lines, Encoding.Default);
                    return true;
                }
                catch (Exception ex)
                {
                    // Any IO or access failure is logged and reported as false rather than thrown.
                    LogHelper.Error("写入配置失败：" + iniFilePath, ex);
                    return false;
                }
            }
        }

        /// <summary>
        /// 返回键所在行；没有时 sectionEnd 为节的末行之后（节不存在为 -1）
        /// </summary>
        private static int FindKey(string[] lines, string section, string key, out int sectionEnd)
        {
            sectionEnd = -1;
            bool inSection = false;
            for (int i = 0; i < lines.Length; i++)
            {
                string text = lines[i].Trim();
                if (text.StartsWith("[") && text.EndsWith("]"))
                {
                    inSection = string.Equals(text.Substring(1, text.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase);
                    if (inSection)
                    {
                        // A matching header puts sectionEnd on the line after it, so an empty
                        // section gets its key directly below the header.
                        sectionEnd = i + 1;
                    }
                    continue;
                }
                if (!inSection)
                {
                    continue;
                }
                int eq = text.IndexOf('=');
                // eq > 0 skips lines that have no '=' or that start with '='.
                if (eq > 0 && string.Equals(text.Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
                if (text.Length > 0)
                {
                    // Only non-blank lines move the insertion point. For example, in [A], x=1,
                    // blank, [B], writing A.y gives sectionEnd 2, so y lands after x=1 and the
                    // blank line stays before [B].
                    sectionEnd = i + 1;
                }
            }
            return -1;
        }
    }
}
