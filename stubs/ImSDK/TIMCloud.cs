// Stand-in for the Tencent IM cloud: accounts, groups, online state and message inboxes kept as JSON files
// under one folder (CloudDir, by default %TEMP%\ImSDKCloud, or the IMSDK_CLOUD_DIR variable), so that every
// client on this machine reaches the same "cloud".
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace ImSDK
{
    public static class TIMCloud
    {
        public static string CloudDir { get; set; } = Environment.GetEnvironmentVariable("IMSDK_CLOUD_DIR")
            ?? Path.Combine(Path.GetTempPath(), "ImSDKCloud");

        static string Dir(params string[] parts)
        {
            var dir = Path.Combine(new[] { CloudDir }.Concat(parts).ToArray());
            Directory.CreateDirectory(dir);
            return dir;
        }

        static string Safe(string id) => string.Concat(id.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c));

        static T Read<T>(string file) where T : class
        {
            for (int i = 0; ; i++)
            {
                try { return File.Exists(file) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(file)) : null; }
                catch (IOException) when (i < 20) { Thread.Sleep(20); }
            }
        }

        static void Write(string file, object value)
        {
            var tmp = file + "." + Guid.NewGuid().ToString("N");
            File.WriteAllText(tmp, JsonConvert.SerializeObject(value));
            if (File.Exists(file)) File.Replace(tmp, file, null); else File.Move(tmp, file);
        }

        /// <summary>Account profile (NickName, FaceUrl); a console job of the cloud.</summary>
        public static void SetProfile(string identifier, string nickName, string faceUrl)
        {
            Write(Path.Combine(Dir("users"), Safe(identifier) + ".json"), new JObject { ["Identifier"] = identifier, ["NickName"] = nickName, ["FaceUrl"] = faceUrl });
        }

        public static JObject GetProfile(string identifier)
        {
            return Read<JObject>(Path.Combine(Dir("users"), Safe(identifier) + ".json")) ?? new JObject { ["Identifier"] = identifier };
        }

        /// <summary>Creates or replaces a group; members are (identifier, role, nameCard).</summary>
        public static void CreateGroup(string groupId, string name, string introduction, IEnumerable<(string id, int role, string nameCard)> members)
        {
            var group = new JObject
            {
                ["GroupId"] = groupId, ["Name"] = name, ["Introduction"] = introduction, ["CustomInfos"] = new JObject(),
                ["Members"] = new JArray(members.Select(m => new JObject { ["Identifier"] = m.id, ["MemberRole"] = m.role, ["NameCard"] = m.nameCard })),
            };
            Write(GroupFile(groupId), group);
        }

        static string GroupFile(string groupId) => Path.Combine(Dir("groups"), Safe(groupId) + ".json");

        public static JObject GetGroup(string groupId) => Read<JObject>(GroupFile(groupId));

        public static void SaveGroup(JObject group) => Write(GroupFile((string)group["GroupId"]), group);

        public static IEnumerable<JObject> GetGroups() =>
            Directory.GetFiles(Dir("groups"), "*.json").Select(f => Read<JObject>(f)).Where(g => g != null);

        /// <summary>
        /// Online means the marker file exists, and it is written at login and deleted only at
        /// logout, so an account whose client ends without logging out stays Online, unlike the IM
        /// service, which goes by the live connection.
        /// </summary>
        public static bool IsOnline(string identifier) => File.Exists(Path.Combine(Dir("online"), Safe(identifier)));

        internal static void SetOnline(string identifier, bool online)
        {
            var file = Path.Combine(Dir("online"), Safe(identifier));
            if (online) File.WriteAllText(file, DateTime.Now.ToString("O")); else File.Delete(file);
        }

        /// <summary>Puts a message into one account's inbox.</summary>
        internal static void Deliver(string identifier, JObject message)
        {
            var inbox = Dir("inbox", Safe(identifier));
            var name = DateTime.UtcNow.Ticks.ToString("D20") + "-" + Guid.NewGuid().ToString("N");
            File.WriteAllText(Path.Combine(inbox, name + ".tmp"), message.ToString(Formatting.None));
            File.Move(Path.Combine(inbox, name + ".tmp"), Path.Combine(inbox, name + ".json"));
        }

        /// <summary>Takes the waiting messages of one account, oldest first.</summary>
        internal static List<JObject> Take(string identifier)
        {
            var list = new List<JObject>();
            foreach (var file in Directory.GetFiles(Dir("inbox", Safe(identifier)), "*.json").OrderBy(f => f))
            {
                try
                {
                    list.Add(JObject.Parse(File.ReadAllText(file)));
                    File.Delete(file);
                }
                catch (IOException) { break; }
            }
            return list;
        }
    }
}
