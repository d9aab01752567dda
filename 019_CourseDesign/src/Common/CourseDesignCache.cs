/*
 * Keeps string key/value pairs as a single JSON list in a file under the user's roaming
 * application data folder. Every GetCache and SetCache call reads the whole file, and SetCache
 * writes the whole list back. Exceptions are logged, not thrown, so a read failure looks the same
 * to callers as a missing key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CourseDesign.Common.Json;
using Log.Common;
using Newtonsoft.Json;

namespace CourseDesign.Common
{
    class CourseDesignCache
    {
        private readonly string _cacheFilePath;
        public CourseDesignCache()
        {
            // The path is worked out once per instance. Callers create a new instance for each
            // call.
            _cacheFilePath = GetCacheFilePath();
        }

        private string GetCacheFilePath()
        {
            var path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) +
                       @"\ElleTia\MicroLecturer\CourseDesign";

            var fileName = "cache.json";
            return System.IO.Path.Combine(path, fileName);
        }

        public void SetCache(CourseDesignCacheInfo cacheInfo)
        {
            try
            {
                // A file that is missing or yields no list is treated as an empty list.
                var cacheInfoList = _cacheFilePath.JsonFromFile<List<CourseDesignCacheInfo>>() ??
                                    new List<CourseDesignCacheInfo>();
                // Removing before adding keeps keys unique. An updated entry moves to the end of
                // the list.
                cacheInfoList.RemoveAll(m => m.Key == cacheInfo.Key);
                cacheInfoList.Add(cacheInfo);
                // Creates the folder on the first write, since it does not exist on a fresh
                // profile.
                System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(_cacheFilePath));
                cacheInfoList.JsonToFile(_cacheFilePath);
            }
            catch (Exception e)
            {
                LogHelper.Error(e);
            }
        }

        public CourseDesignCacheInfo GetCache(string key)
        {
            try
            {
                var cacheInfo = _cacheFilePath
                                    .JsonFromFile<List<CourseDesignCacheInfo>>()
                                    ?.FirstOrDefault(m => m.Key == key);

                if (cacheInfo != null)
                    return cacheInfo;
            }
            catch (Exception e)
            {
                LogHelper.Error(e);
            }

            // A miss or a read error returns an entry with the requested Key and a null Value, so
            // callers never get null.
            return new CourseDesignCacheInfo() { Key = key };
        }
    }

    public class CourseDesignCacheInfo
    {
        [JsonProperty("key")]
        public string Key { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }
    }
}
