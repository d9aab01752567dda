/*
 * One mobile-control message as carried in the IM custom element: its type (sent by its
 * Description name), sender and receiver platforms, the IM id of the request it answers, and a
 * JSON body.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Common.IM.Enums;
using MobileControl.Enum;
using Newtonsoft.Json;

namespace MobileControl.Model
{
    /// <summary>
    /// Serialized with Newtonsoft.Json; every member is nullable, so absent JSON keys stay null.
    /// </summary>
    internal class MobileControlDataInfo
    {
        /// <summary>
        /// Parameterless constructor used for deserialization.
        /// </summary>
        public MobileControlDataInfo()
        {
        }

        public MobileControlDataInfo(MobileControlDataType type, PlatformType client, PlatformType target)
        {
            Type = type;
            Client = client;
            Target = target;
        }

        /// <summary>
        /// The type is written and read by its Description text rather than by the enum name or
        /// number.
        /// </summary>
        [JsonProperty("type"), JsonConverter(typeof(DescriptionConverter))]
        public MobileControlDataType? Type { get; set; }

        [JsonProperty("client")]
        public PlatformType? Client { get; set; }

        [JsonProperty("target")]
        public PlatformType? Target { get; set; }

        [JsonProperty("imMsgId")]
        public string ImMsgId { get; set; }

        [JsonProperty("body")]
        public string Body { get; set; }

        public void SetBody<T>(T body)
        {
            // The body is itself a JSON string inside the outer JSON, so it is serialized twice on
            // the way out.
            Body = JsonConvert.SerializeObject(body);
        }

        public T GetBody<T>()
        {
            // No body gives default(T), for example null for a class.
            return Body == null ? default : JsonConvert.DeserializeObject<T>(Body);
        }

        /// <summary>
        /// 类型按Description读写；不认识的类型读作null
        /// </summary>
        private class DescriptionConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType) => true;

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                // value.ToString() yields the enum member's name, and the Description on that
                // member's field is what gets written.
                writer.WriteValue(typeof(MobileControlDataType).GetField(value.ToString())
                    .GetCustomAttribute<DescriptionAttribute>().Description);
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                var text = reader.Value?.ToString();
                // Scans the enum's public static fields, which are its members, for a matching
                // Description; with no match it returns null, so an unknown type reads as a null
                // Type.
                return typeof(MobileControlDataType).GetFields(BindingFlags.Public | BindingFlags.Static)
                    .FirstOrDefault(f => f.GetCustomAttribute<DescriptionAttribute>().Description == text)
                    ?.GetValue(null);
            }
        }
    }
}
