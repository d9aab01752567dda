/*
 * Reads three strings from the assembly's embedded Resources resource set through one shared
 * ResourceManager, using each property's own name as its key.
 */
using System.Resources;

namespace JaltaRen.Properties
{
    /// <summary>
    /// Resources.resx 的字符串（PPT修复注册表文本）
    /// </summary>
    internal static class Resources
    {
        private static readonly ResourceManager ResourceManager =
            new ResourceManager("JaltaRen.Properties.Resources", typeof(Resources).Assembly);

        /// <summary>
        /// Nothing is cached: each read asks the ResourceManager again, under the current UI
        /// culture, and a missing key gives null.
        /// </summary>
        internal static string _2010PPTRepair => ResourceManager.GetString(nameof(_2010PPTRepair));
        internal static string _2013PPTRepair => ResourceManager.GetString(nameof(_2013PPTRepair));
        internal static string PPTRepair => ResourceManager.GetString(nameof(PPTRepair));
    }
}
