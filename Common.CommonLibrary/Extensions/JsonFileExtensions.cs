/*
 * Reads and writes whole JSON files with Newtonsoft's default settings.
 */
using System.IO;
using Newtonsoft.Json;

namespace Common.CommonLibrary.Extensions
{
    /// <summary>
    /// json文件读写
    /// </summary>
    public static class JsonFileExtensions
    {
        /// <summary>
        /// 读取json文件；文件不存在时返回默认值
        /// </summary>
        public static T JsonDeserializeObjectFromFile<T>(this string path)
        {
            // Only a missing file gives default; unreadable or malformed content throws.
            return File.Exists(path) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(path)) : default(T);
        }

        /// <summary>
        /// 写入json文件，目录不存在时创建
        /// </summary>
        public static void JsonSerializeObjectToFile(this object obj, string path)
        {
            // Creating a folder that already exists does nothing, so this step is safe to run on
            // every write.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonConvert.SerializeObject(obj));
        }
    }
}
