/*
 * Reads and writes INI values by parsing the file as UTF-8 text lines. Lines are trimmed, and
 * section and key names match without regard to case. WriteIniData rewrites the whole file,
 * replacing the first matching key in the section or adding it at the end of the section.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Common.CommonLibrary.Utils
{
    /// <summary>
    /// INI 文件读写（[section] 下的 key=value 行）
    /// </summary>
    public static class OperateIniFile
    {
        /// <summary>读取值；文件、节或键不存在时返回 noText</summary>
        public static string ReadIniData(string section, string key, string noText, string iniFilePath)
        {
            if (!File.Exists(iniFilePath)) return noText;
            string current = null;
            foreach (var line in File.ReadAllLines(iniFilePath, Encoding.UTF8).Select(l => l.Trim()))
            {
                // A section header sets current for every later line, so keys are matched only
                // while inside the requested section.
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    current = line.Substring(1, line.Length - 2).Trim();
                }
                else if (string.Equals(current, section, StringComparison.OrdinalIgnoreCase) && line.IndexOf('=') > 0
                    && string.Equals(line.Substring(0, line.IndexOf('=')).Trim(), key, StringComparison.OrdinalIgnoreCase))
                {
                    // Returns the first match, with the value taken after the first '=' and
                    // trimmed. Example: " Port = 80=1 " under [Net] gives "80=1" for key "port".
                    return line.Substring(line.IndexOf('=') + 1).Trim();
                }
            }
            return noText;
        }

        /// <summary>写入值（文件、节不存在时创建）</summary>
        public static bool WriteIniData(string section, string key, string value, string iniFilePath)
        {
            var lines = File.Exists(iniFilePath) ? File.ReadAllLines(iniFilePath, Encoding.UTF8).ToList() : new List<string>();
            int start = lines.FindIndex(l => string.Equals(l.Trim(), "[" + section + "]", StringComparison.OrdinalIgnoreCase));
            if (start < 0)
            {
                // A missing section is appended as a new header at the end of the file.
                lines.Add("[" + section + "]");
                start = lines.Count - 1;
            }
            // The section ends at the next line starting with '[', or at the end of the file.
            int end = lines.FindIndex(start + 1, l => l.Trim().StartsWith("["));
            if (end < 0) end = lines.Count;
            int at = lines.FindIndex(start + 1, end - start - 1, l => l.IndexOf('=') > 0
                && string.Equals(l.Substring(0, l.IndexOf('=')).Trim(), key, StringComparison.OrdinalIgnoreCase));
            // A new key goes just before the next header, keeping it inside the section; an
            // existing line is rewritten as key=value without its old spacing.
            if (at >= 0) lines[at] = key + "=" + value; else lines.Insert(end, key + "=" + value);
            // GetFullPath turns a bare file name into a full path, so the folder name passed on is
            // never empty.
            IoHelper.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(iniFilePath)));
            File.WriteAllLines(iniFilePath, lines, Encoding.UTF8);
            // The result is always true; I/O errors throw instead.
            return true;
        }
    }

    public static class IoHelper
    {
        /// <summary>创建目录（已存在时不做任何事）</summary>
        public static void CreateDirectory(string dir)
        {
            if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
        }
    }
}
