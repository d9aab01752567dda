/*
 * Lists installed browsers by reading the StartMenuInternet clients under the local-machine and
 * current-user hives; each client's display name and open command become one Browser entry.
 */
using System.Collections.Generic;
using Microsoft.Win32;

namespace SolreVia.Common
{
    /// <summary>
    /// 已安装的浏览器：名称与启动程序
    /// </summary>
    public class Browser
    {
        public string name { get; set; }

        public string exec { get; set; }
    }

    public static class BrowserFinder
    {
        private const string ClientsKey = @"SOFTWARE\Clients\StartMenuInternet";

        /// <summary>
        /// 从注册表（本机与当前用户的 StartMenuInternet）找出已安装的浏览器
        /// </summary>
        public static List<Browser> find()
        {
            var browsers = new List<Browser>();
            // Machine entries come first; a browser registered in both hives appears twice.
            foreach (var root in new[] { Registry.LocalMachine, Registry.CurrentUser })
            {
                using (var clients = root.OpenSubKey(ClientsKey))
                {
                    if (clients == null) continue;
                    foreach (var sub in clients.GetSubKeyNames())
                    {
                        using (var client = clients.OpenSubKey(sub))
                        using (var command = client?.OpenSubKey(@"shell\open\command"))
                        {
                            var exec = (command?.GetValue(null) as string)?.Trim('"');
                            // Clients without an open command are skipped.
                            if (string.IsNullOrEmpty(exec)) continue;
                            // The default value of the client key is the display name; without it
                            // the subkey name is used.
                            browsers.Add(new Browser { name = client.GetValue(null) as string ?? sub, exec = exec });
                        }
                    }
                }
            }
            return browsers;
        }
    }
}
