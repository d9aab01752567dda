using Newtonsoft.Json;

namespace SolreVia.Common
{
    public static class SerializeHelper
    {
        /// <summary>
        /// Uses Json.NET's default settings, so a null model gives the text "null".
        /// </summary>
        public static string JsonSerialize<T>(T model) => JsonConvert.SerializeObject(model);
    }
}
