/*
 * JSON helpers over Newtonsoft.Json for strings and files. The static constructor replaces the
 * process-wide JsonConvert.DefaultSettings before any member here first runs. Every default
 * serializer, including those from JsonSerializer.CreateDefault, then writes dates in the
 * yyyy-MM-dd HH:mm:ss pattern. Null input and missing or empty files yield null or default(T)
 * instead of throwing.
 */
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace JaldeLia.Update.Common
{
    public static class JsonExtensions
    {
        static JsonExtensions()
        {
            JsonSerializerSettings setting = new JsonSerializerSettings();
            // The same settings object is returned and reset on each call, so every user of the
            // default settings shares it.
            JsonConvert.DefaultSettings = () =>
            {
                setting.DateFormatHandling = DateFormatHandling.IsoDateFormat;
                setting.DateFormatString = "yyyy-MM-dd HH:mm:ss";
                return setting;
            };

        }
        public static string JsonToString(this object obj)
        {
            if (obj == null) return null;
            return JsonConvert.SerializeObject(obj);
        }

        public static string JsonToString(this object obj, string datetimeFormat)
        {
            if (obj == null) return null;
            // This converter takes precedence over the default date format, for callers that need
            // another pattern.
            var timeConvert = new IsoDateTimeConverter() { DateTimeFormat = datetimeFormat };
            return JsonConvert.SerializeObject(obj, timeConvert);
        }

        public static void JsonToFile(this object obj, string filePath)
        {
            if (obj == null) return;
            // Creates or overwrites the file; the writer is disposed, and so flushed, when
            // serialization ends.
            using (StreamWriter sw = new StreamWriter(filePath))
            {
                JsonToStreamWriter(obj, sw);
            }
        }

        private static void JsonToStreamWriter(this object obj, StreamWriter sw)
        {
            if (obj == null || sw == null) return;
            JsonSerializer sz = JsonSerializer.CreateDefault();
            sz.Serialize(sw, obj);
        }

        public static T JsonFromString<T>(this string json)
        {
            if (json == null) return default(T);

            return JsonConvert.DeserializeObject<T>(json);

        }

        private static T JsonFromStreamReader<T>(this StreamReader sr)
        {
            if (sr == null) return default(T);
            using (JsonReader readers = new JsonTextReader(sr))
            {
                return JsonSerializer.CreateDefault().Deserialize<T>(readers);
            }
        }

        public static T JsonFromFile<T>(this string filePath)
        {
            if (!File.Exists(filePath))
            {
                return default(T);
            }
            // An empty file is treated like a missing one and yields default(T) without opening a
            // reader.
            if (new FileInfo(filePath).Length == 0)
            {
                return default(T);
            }
            using (StreamReader sr = new StreamReader(filePath))
            {
                return JsonFromStreamReader<T>(sr);
            }
        }
    }
}
