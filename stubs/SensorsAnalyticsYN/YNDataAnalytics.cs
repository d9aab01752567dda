// Stand-in for the analytics wrapper (SensorsAnalyticsYN): an analytics service is not rebuilt; this keeps the registered values and sends nothing.
using System.Collections.Generic;

namespace SensorsAnalyticsYN
{
    public static class YNDataAnalyticsLocator
    {
        /// <summary>Null until the program sets one, as callers expect.</summary>
        public static YNDataAnalytics Current { get; set; }
    }

    public class YNDataAnalytics
    {
        public Dictionary<string, object> SuperProperties { get; } = new Dictionary<string, object>();

        public string UserId { get; private set; }

        public void RegisterSuperPropperties(Dictionary<string, object> properties)
        {
            foreach (var item in properties)
            {
                SuperProperties[item.Key] = item.Value;
            }
        }

        public void RegisterUserId(string userId) => UserId = userId;

        public void RegisterOrgCode(string orgCodes, string orgNames)
        {
            SuperProperties["orgCode"] = orgCodes;
            SuperProperties["orgName"] = orgNames;
        }

        public void RegisterRunType(bool isMicroLecturer) => SuperProperties["runType"] = isMicroLecturer;

        public void Logout() => UserId = null;
    }
}
