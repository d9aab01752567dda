/*
 * Holds the service base address, the page base address and the CefSharp debugging port; the
 * Description attribute labels that port setting.
 */
using System.ComponentModel;
using System.Configuration;
using Newtonsoft.Json;
using Configuration = System.Configuration.Configuration;

namespace RalneNix.Models
{
    /// <summary>
    /// 配置信息
    /// </summary>
    public class ConfigInfo
    {
        public string ServiceUrl { get; set; }

        public string H5Url { get; set; }

        [Description("cefsharpDebugPort")]
        public int CefsharpDebugPort { get; set; }

    }
}
