using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.IO;

namespace CourseDesign.Common.Json
{
    public static class JsonExtensions
    {
        static JsonExtensions()
        {
            var setting = new JsonSerializerSettings();
            JsonConvert.DefaultSettings = () =>
            {
                setting.DateFormatHandling = DateFormatHandling.IsoDateFormat;
                setting.DateFormatString = "yyyy-MM-dd HH:mm:ss";
                return setting;
            };
        }

        /// <summary>
        /// 对象转字符串
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        static public string JsonToString(this object obj)
        {
            if (obj == null)
            {
                return default; ;
            }

            return JsonConvert.SerializeObject(obj);
        }

        /// <summary>
        /// 对象转字符串
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        static public string JsonToString(this object obj, string datetimeFormat)
        {
            if (obj == null)
            {
                return default;
            }

            JsonConverter converter = new IsoDateTimeConverter() { DateTimeFormat = datetimeFormat };
            return JsonConvert.SerializeObject(obj, converter);
        }

        /// <summary>
        /// 序列化到文件，，，可能会阻塞调用线程。。。加到线程池中调用
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="filePath"></param>
        static public void JsonToFile(this object obj, string filePath)
        {
            if (obj == null)
            {
                return;
            }

            using (var sw = new StreamWriter(filePath))
            {
                obj.JsonToStreamWriter(sw);
            }
        }


        /// <summary>
        /// 序列化到流
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="sw"></param>
        static private void JsonToStreamWriter(this object obj, StreamWriter sw)
        {
            if (obj == null || sw == null)
            {
                return;
            }
            var serializer = JsonSerializer.CreateDefault();

            serializer.Serialize(sw, obj);
        }

        /// <summary>
        /// 从json文本反序列化，
        /// 如果遇到类型转换失败、则抛出异常，
        /// 如果不存在对应的属性、则不存储
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="json"></param>
        /// <returns></returns>
        static public T JsonFromString<T>(this string json)
        {
            if (json == null)
            {
                return default;
            }

            return JsonConvert.DeserializeObject<T>(json);
        }

        /// <summary>
        /// 从对象（如 JObject）转换为指定类型
        /// </summary>
        static public T JsonFromObject<T>(this object obj)
        {
            if (obj == null)
            {
                return default;
            }

            return obj.JsonToString().JsonFromString<T>();
        }

        /// <summary>
        /// 从流反序列化
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="sr"></param>
        /// <returns></returns>
        static private T JsonFromStreamReader<T>(this StreamReader sr)
        {
            if (sr == null)
            {
                return default;
            }

            using (var reader = new JsonTextReader(sr))
            {
                return JsonSerializer.CreateDefault().Deserialize<T>(reader);
            }
        }

        /// <summary>
        /// 从文件序列化，，，可能会阻塞调用线程。。。加到线程池中调用
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="filePath"></param>
        /// <returns></returns>
        static public T JsonFromFile<T>(this string filePath)
        {
            if (!File.Exists(filePath))
            {
                return default;
            }

            if (new FileInfo(filePath).Length == 0)
            {
                return default;
            };


            using (var sr = new StreamReader(filePath))
            {
                return sr.JsonFromStreamReader<T>();
            }
        }
    }
}
