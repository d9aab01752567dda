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
            WritePrivateProfileString(section, key, iValue, path);
        }

        public string IniReadValue(string section, string key)
        {
            StringBuilder temp = new StringBuilder(1024);
            GetPrivateProfileString(section, key, "", temp, 1024, path);
            return temp.ToString();
        }
        public byte[] IniReadValues(string section, string key)
        {
            byte[] temp = new byte[1024];
            GetPrivateProfileString(section, key, "", temp, 1024, path);
            return temp;
        }
    }
}
