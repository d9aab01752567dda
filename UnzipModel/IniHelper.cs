using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace UnzipModel
{
    public class IniHelper
    {
        private const string DllName = "kernel32";
        string path = null;
        [DllImport(DllName, EntryPoint = "GetPrivateProfileString")]
        private static extern int GetPrivateProfileString(
            string section,//写入/读取配置文件的节点名称
            string key,//写入/读取配置文件的节点下面数据的标记名称
            string defVal,//如果要写入到配置文件，则它是被写入的值；如果是从配置文件读取，它代表备取值（当前面指定的标记名称找不到时便返回它）
            StringBuilder retVal,//读出的值将通过这个参数返回调用者
            int size,
            string filePath);//配置文件的包含路径全名的字符串
        [DllImport(DllName, EntryPoint = "GetPrivateProfileString")]
        private static extern int GetPrivateProfileString(
          string section,//写入/读取配置文件的节点名称
          string key,//写入/读取配置文件的节点下面数据的标记名称
          string defVal,//如果要写入到配置文件，则它是被写入的值；如果是从配置文件读取，它代表备取值（当前面指定的标记名称找不到时便返回它）
          byte[] retVal,//读出的值将通过这个参数返回调用者
          int size,
          string filePath);//配置文件的包含路径全名的字符串
        [DllImport(DllName, EntryPoint = "WritePrivateProfileString")]
        private static extern long WritePrivateProfileString(
            string section,//写入/读取配置文件的节点名称
            string key,//写入/读取配置文件的节点下面数据的标记名称
            string val,//如果要写入到配置文件，则它是被写入的值；如果是从配置文件读取，它代表备取值（当前面指定的标记名称找不到时便返回它）
            string filePath);//配置文件的包含路径全名的字符串

        public IniHelper(string path)
        {
            this.path = path;
        }

        public void IniWriteValue(string section, string key, string iValue)
        {
            try
            {
                WritePrivateProfileString(section, key, iValue, path);
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                ManagedWriteValue(path, section, key, iValue);// 没有kernel32（如Mono）时按同样的格式读写
            }
        }

        public string IniReadValue(string section, string key)
        {
            StringBuilder temp = new StringBuilder(1024);
            try
            {
                GetPrivateProfileString(section, key, "", temp, 1024, path);
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                return ManagedReadValue(path, section, key);
            }
            return temp.ToString();
        }

        private static bool IsSection(string line, string section)
        {
            return line.StartsWith("[") && line.EndsWith("]")
                && (section == null || string.Equals(line.Substring(1, line.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase));
        }

        private static bool IsKey(string line, string key)
        {
            var index = line.IndexOf('=');
            return index > 0 && string.Equals(line.Substring(0, index).Trim(), key, StringComparison.OrdinalIgnoreCase);
        }

        private static string ManagedReadValue(string filePath, string section, string key)
        {
            if (!File.Exists(filePath))
            {
                return string.Empty;
            }
            var line = File.ReadAllLines(filePath).Select(l => l.Trim())
                .SkipWhile(l => !IsSection(l, section)).Skip(1).TakeWhile(l => !IsSection(l, null))
                .FirstOrDefault(l => IsKey(l, key));
            return line == null ? string.Empty : line.Substring(line.IndexOf('=') + 1).Trim();
        }

        private static void ManagedWriteValue(string filePath, string section, string key, string value)
        {
            var lines = File.Exists(filePath) ? File.ReadAllLines(filePath).ToList() : new List<string>();
            int start = lines.FindIndex(l => IsSection(l.Trim(), section));
            if (start < 0)
            {
                lines.Add("[" + section + "]");
                lines.Add(key + "=" + value);
            }
            else
            {
                int end = lines.FindIndex(start + 1, l => IsSection(l.Trim(), null));
                end = end < 0 ? lines.Count : end;
                int index = lines.FindIndex(start + 1, end - start - 1, l => IsKey(l.Trim(), key));
                if (index < 0)
                {
                    lines.Insert(end, key + "=" + value);
                }
                else
                {
                    lines[index] = key + "=" + value;
                }
            }
            File.WriteAllLines(filePath, lines);
        }
        public byte[] IniReadValues(string section, string key)
        {
            byte[] temp = new byte[1024];
            GetPrivateProfileString(section, key, "", temp, 1024, path);
            return temp;
        }
    }
}
