/*
 * JSON helpers built on Newtonsoft: serialize any object; deserialize text, returning default for
 * empty or malformed input after logging it; and convert already-parsed values such as JObject.
 */
using System;
using Common.Log;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Common.CommonLibrary.Extensions
{
    public static class JsonExtensions
    {
        public static string JsonSerializeObject(this object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        /// <summary>
        /// 反序列化；内容为空或不是合法的json时返回默认值
        /// </summary>
        public static T JsonDeserializeObject<T>(this string json)
        {
            if (string.IsNullOrEmpty(json)) return default(T);
            try
            {
                return JsonConvert.DeserializeObject<T>(json);
            }
            catch (JsonException ex)
            {
                // Only JsonException is caught here; other exceptions propagate to the caller.
                ComLogHelper.Error(ex);
                return default(T);
            }
        }

        /// <summary>
        /// 把已解析的对象（如JObject或json字符串）转成T
        /// </summary>
        public static T JsonDeserializeObjectFromObject<T>(this object obj)
        {
            if (obj == null) return default(T);
            if (obj is string json) return json.JsonDeserializeObject<T>();
            // A string is parsed as JSON text, so "5" becomes 5 for int. Other objects go through
            // JToken, so an anonymous object or JObject maps onto T by property names.
            return (obj is JToken token ? token : JToken.FromObject(obj)).ToObject<T>();
        }
    }
}
