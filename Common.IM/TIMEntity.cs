/*
 * Entity types that IM SDK JSON is read into and written from: user profiles, group data and
 * members, server custom system messages, and messages built from typed elements. Two converters
 * shape the JSON. Group custom fields travel as a key/value object but are held as a list. Message
 * elements are rebuilt as the subclass named by their Type string. A custom element carries a
 * nested {dataType, dataBody} JSON string that SetData builds and GetData parses back; dataBody is
 * kept as text so GetBody can deserialize it to any type later.
 */
using Common.IM.Enums;
using Common.IM.TIMEntity.Message.Elem;
using Common.IM.TIMEntity.UserProfile;
using Common.IM.TIMEnum;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Common.IM.TIMEntity.UserProfile
{
    /// <summary>用户资料</summary>
    public class UserProfile
    {
        public string Identifier { get; set; }
        public string NickName { get; set; }
        public string FaceUrl { get; set; }
    }
}

namespace Common.IM.TIMEntity.Group
{
    /// <summary>群资料</summary>
    public class GroupDetailInfo
    {
        public string GroupId { get; set; }
        public string Name { get; set; }
        public string Introduction { get; set; }
        public int MemberNum { get; set; }
        /// <summary>群自定义字段（JSON 中为 {key: value}）</summary>
        [JsonConverter(typeof(GroupCustomInfosConverter))]
        public List<GroupCustomInfo> CustomInfos { get; set; }
    }

    public class GroupCustomInfo
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }

    class GroupCustomInfosConverter : JsonConverter<List<GroupCustomInfo>>
    {
        /// <summary>
        /// For example, {"a":"1"} becomes one item with Key a and Value 1; a JSON null gives a null
        /// list rather than an empty one.
        /// </summary>
        public override List<GroupCustomInfo> ReadJson(JsonReader reader, Type objectType, List<GroupCustomInfo> existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            var dict = serializer.Deserialize<Dictionary<string, string>>(reader);
            return dict?.Select(p => new GroupCustomInfo { Key = p.Key, Value = p.Value }).ToList();
        }

        public override void WriteJson(JsonWriter writer, List<GroupCustomInfo> value, JsonSerializer serializer)
        {
            // ToDictionary throws on duplicate keys, so keys in the list must be unique to be
            // written.
            serializer.Serialize(writer, value?.ToDictionary(i => i.Key, i => i.Value));
        }
    }

    /// <summary>群成员</summary>
    public class GroupMemberInfo
    {
        public string Identifier { get; set; }
        public TIMGroupMemberRole MemberRole { get; set; }
        public string NameCard { get; set; }
    }
}

namespace Common.IM.TIMEntity.SysMsg
{
    /// <summary>服务端自定义系统消息</summary>
    public class IMSysCustomMsg
    {
        /// <summary>
        /// Lower-case JSON names here, unlike the PascalCase names the other entities use.
        /// </summary>
        [JsonProperty("bizIdentifier")]
        public string BizIdentifier { get; set; }
        [JsonProperty("command")]
        public string Command { get; set; }
        [JsonProperty("customContent")]
        public string CustomContent { get; set; }

        /// <summary>
        /// Nullable, so a message without commandType stays null instead of taking the first enum
        /// member.
        /// </summary>
        [JsonProperty("commandType")]
        public ServerCommandType? CommandType { get; set; }

        /// <summary>业务标识（BizIdentifier 的枚举值；不认识时为 null）</summary>
        [JsonIgnore]
        public BizIdentifyType? BizIdentifyType =>
            Enum.TryParse(BizIdentifier, true, out BizIdentifyType type) ? type : (BizIdentifyType?)null;

        /// <summary>CustomContent（JSON）转为 T</summary>
        public T GetContent<T>() => string.IsNullOrEmpty(CustomContent) ? default : JsonConvert.DeserializeObject<T>(CustomContent);
    }
}

namespace Common.IM.TIMEntity.Message
{
    /// <summary>消息</summary>
    public class Message
    {
        public string ConvId { get; set; }
        public TIMConvType ConvType { get; set; }
        public Elem.Elem[] Elems { get; set; }
        /// <summary>
        /// Overwritten on receipt by comparing Sender with the logged-in user, so a value in
        /// incoming JSON does not survive.
        /// </summary>
        public bool IsFromSelf { get; set; }
        public string Sender { get; set; }
        public long ServerTime { get; set; }
        public UserProfile.UserProfile SenderProfile { get; set; }
        /// <summary>
        /// Each new Message gets a fresh 32-character hex id without dashes; deserialization
        /// replaces it when the JSON has a UniqueId.
        /// </summary>
        public string UniqueId { get; set; } = Guid.NewGuid().ToString("N");

        /// <summary>
        /// Elements are written by default serialization because ElemConverter cannot write, so
        /// each element's own properties are included.
        /// </summary>
        public override string ToString() => JsonConvert.SerializeObject(this);
    }
}

namespace Common.IM.TIMEntity.Message.Elem
{
    /// <summary>消息元素；JSON 中按 Type 还原为具体元素</summary>
    [JsonConverter(typeof(ElemConverter))]
    public class Elem
    {
        /// <summary>
        /// Written as the enum name, for example "Text", which is what ElemConverter reads back to
        /// pick the subclass.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public TIMElemType Type { get; set; }
    }

    public class TextElem : Elem
    {
        /// <summary>
        /// Each subclass sets Type in its constructor, so elements built in code serialize with the
        /// right tag.
        /// </summary>
        public TextElem() { Type = TIMElemType.Text; }
        public string Content { get; set; }
    }

    public class ImageElem : Elem
    {
        public ImageElem() { Type = TIMElemType.Image; }
        public string OrigPath { get; set; }
        public int ThumbPicWidth { get; set; }
        public int ThumbPicHeight { get; set; }
    }

    public class FileElem : Elem
    {
        public FileElem() { Type = TIMElemType.File; }
        public string FileName { get; set; }
        public string FilePath { get; set; }
        public long FileSize { get; set; }
    }

    /// <summary>自定义元素：Data 为 {dataType, dataBody} 的 JSON</summary>
    public class CustomElem : Elem
    {
        public CustomElem() { Type = TIMElemType.Custom; }
        public string Data { get; set; }

        public void SetData(CustomDataType type, object body)
        {
            // A string body is stored as is and anything else as compact JSON text, so dataBody is
            // always a JSON string. For example, SetData(TextCommand, new { a = 1 }) stores
            // dataType "TextCommand" and dataBody holding the text {"a":1}.
            Data = new JObject { ["dataType"] = type.ToString(), ["dataBody"] = body as string ?? JsonConvert.SerializeObject(body) }.ToString(Formatting.None);
        }

        /// <summary>解析 Data；不是自定义数据时为 null</summary>
        public CustomDataInfo GetData()
        {
            try
            {
                // Null Data, non-JSON text, or a top-level array throws here and is caught below,
                // giving null.
                var data = JObject.Parse(Data);
                var body = data["dataBody"];
                // An unknown dataType gives Type null. A string dataBody is unwrapped, while an
                // object or array body is turned back into compact JSON text.
                return new CustomDataInfo
                {
                    Type = Enum.TryParse((string)data["dataType"], true, out CustomDataType type) ? type : (CustomDataType?)null,
                    Body = body == null ? null : body.Type == JTokenType.String ? (string)body : body.ToString(Formatting.None),
                };
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

    public class CustomDataInfo
    {
        public CustomDataType? Type { get; set; }
        public string Body { get; set; }
        /// <summary>
        /// Body is parsed as JSON for T, for example {"a":1} for an object type; a null Body gives
        /// default(T).
        /// </summary>
        public T GetBody<T>() => Body == null ? default(T) : JsonConvert.DeserializeObject<T>(Body);
    }

    /// <summary>群提示元素（加入、退出等）</summary>
    public class GroupTipsElem : Elem
    {
        public GroupTipsElem() { Type = TIMElemType.Group; }
        /// <summary>
        /// TipType is read and written by enum name.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public TIMGroupTipType TipType { get; set; }
        public string GroupId { get; set; }
        public int MemberNum { get; set; }
        public GroupTipsUserInfo[] ChangedUserInfos { get; set; }
        /// <summary>操作人（进群、退群的用户）</summary>
        public UserProfile.UserProfile OpUserInfo { get; set; }
        /// <summary>群资料变更（ModifyGroupInfo）</summary>
        public GroupTipsGroupChangeInfo[] GroupChangeInfos { get; set; }
    }

    public class GroupTipsGroupChangeInfo
    {
        public TIMGroupTipGroupChangeFlag Flag { get; set; }
        public string Key { get; set; }
        public string Value { get; set; }
    }

    public class GroupTipsUserInfo : UserProfile.UserProfile
    {
        public int Role { get; set; }
    }

    class ElemConverter : JsonConverter
    {
        /// <summary>
        /// Writing falls back to default serialization, so WriteJson is never reached.
        /// </summary>
        public override bool CanWrite => false;
        /// <summary>
        /// Matches only the Elem type itself.
        /// </summary>
        public override bool CanConvert(Type objectType) => objectType == typeof(Elem);
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => throw new NotSupportedException();

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Loading the whole object first lets Type be read before choosing which class to
            // fill.
            var json = JObject.Load(reader);
            // The parse is case-sensitive. A missing or unknown Type leaves type at the enum's
            // zero value, and the switch then picks that value's class.
            Enum.TryParse((string)json["Type"], out TIMElemType type);
            Elem elem;
            switch (type)
            {
                case TIMElemType.Text: elem = new TextElem(); break;
                case TIMElemType.Image: elem = new ImageElem(); break;
                case TIMElemType.File: elem = new FileElem(); break;
                case TIMElemType.Custom: elem = new CustomElem(); break;
                case TIMElemType.Group: elem = new GroupTipsElem(); break;
                // Types without a subclass keep only Type.
                default: elem = new Elem(); break;
            }
            // Populate fills the chosen instance from the loaded JSON so subclass properties such
            // as Content are set. A new reader is needed because Load consumed the original.
            serializer.Populate(json.CreateReader(), elem);
            return elem;
        }
    }
}
