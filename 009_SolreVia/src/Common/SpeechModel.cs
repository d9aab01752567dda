/*
 * Holds one speech recognition request. Key and secret default to static fields that can be set
 * once for later instances, and the audio defaults to 16 kHz wav in Chinese.
 */
using System;

namespace SolreVia.Common
{
    /// <summary>
    /// 百度语音识别的请求参数；应用密钥不随源码提供
    /// </summary>
    public class SpeechModel
    {
        public static string DefaultAPIKey = string.Empty;
        public static string DefaultAPISecretKey = string.Empty;

        public string APIRecord { get; set; }
        public string APIAccessToken { get; set; }
        /// <summary>
        /// The default is copied when an instance is built, so changing DefaultAPIKey later does
        /// not affect existing instances.
        /// </summary>
        public string APIKey { get; set; } = DefaultAPIKey;
        public string APISecretKey { get; set; } = DefaultAPISecretKey;
        public string APILanguage { get; set; } = "zh";
        public string APIID { get; set; } = Environment.MachineName;
        public string APIFormat { get; set; } = "wav";
        public string APIFrequency { get; set; } = "16000";
    }
}
