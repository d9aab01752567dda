/*
 * Reply envelope for login, holding an integer code, a message, an ok flag and the signed-in
 * user's record, which includes the session token and the school and role ids.
 */
using SolreVia.ViewModel;
using Newtonsoft.Json;
using System.Windows;
using Common.Model;


namespace SolreVia.Common
{
    public class UserLoginResultJson
    {
        public int code { get; set; }
        public string msg { get; set; }
        public UserLoginInfoJson result { get; set; }
        public bool ok { get; set; }
    }

    public class UserLoginInfoJson
    {
        public string id { get; set; }
        public bool isDel { get; set; }
        public string userType { get; set; }
        public string unionid { get; set; }
        public string nickname { get; set; }
        public string sex { get; set; }
        /// <summary>
        /// Typed as object, so Newtonsoft.Json keeps whatever JSON arrives here without conversion,
        /// as a primitive or as a JObject or JArray for nested data.
        /// </summary>
        public object country { get; set; }
        public object province { get; set; }
        public object city { get; set; }
        public string headimgurl { get; set; }
        public string userId { get; set; }
        public string roleId { get; set; }
        public string schoolId { get; set; }
        public object resultData { get; set; }
        public string micAddress { get; set; }
        public object fromType { get; set; }
        public string roleType { get; set; }
        public string token { get; set; }
        public object userStatus { get; set; }
        public string openId { get; set; }
    }
}
