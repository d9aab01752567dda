using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;

namespace CourseDesign.Model.Converter
{
    /// <summary>
    /// 枚举与其 Description 互转
    /// </summary>
    public class EnumDescriptionConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType.IsEnum;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var field = value.GetType().GetField(value.ToString());
            writer.WriteValue(field?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? value.ToString());
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var text = reader.Value?.ToString();
            var field = objectType.GetFields(BindingFlags.Public | BindingFlags.Static)
                .FirstOrDefault(f => f.GetCustomAttribute<DescriptionAttribute>()?.Description == text || f.Name == text);
            if (field == null)
                throw new JsonSerializationException($"{objectType.Name} 没有 {text}");
            return field.GetValue(null);
        }
    }
}
