/*
 * Classifies file extensions into category keys and builds file dialog filter strings in the
 * "Description|pattern|Description|pattern" form. GetFilter turns bare format names into
 * extensions and maps each one to a display name. It then groups extensions that share a display
 * name and emits one combined entry followed by one entry per group.
 */
using CourseDesign.IService;
using System.Collections.Generic;
using System.Linq;

namespace CourseDesign.Service
{
    public class FileExtensionService : IFileExtensionService
    {
        /// <summary>
        /// Maps an extension with a leading dot to a category key; lookups use the dictionary's
        /// default case-sensitive comparer, so ".PDF" does not match.
        /// </summary>
        private readonly Dictionary<string, string> _inputExtensionKey = new Dictionary<string, string>
        {
            { ".doc", "word" },
            { ".docx", "word" },
            { ".pdf", "pdf" },
            { ".xls", "excel" },
            { ".xlsx", "excel" },
            { ".csv", "excel" },
            { ".ppt", "ppt" },
            { ".pptx", "ppt" },
            { ".zip", "zip" },
            { ".rar", "zip" },
            { ".mp4", "mp4" },
            { ".png", "image" },
            { ".bmp", "image" },
            { ".jpg", "image"  },
            { ".jpeg", "image" },
            { ".gif", "image"  },
            { ".m3u8", "video"  },
            { ".ts", "video" },
        };

        /// <summary>
        /// Maps a category key to a display name; keys missing here, such as video, get the fixed
        /// suffix appended by GetExtensionName instead.
        /// </summary>
        private readonly Dictionary<string, string> _extensionFilter = new Dictionary<string, string>
        {
            { "word", "word文件" },
            { "pdf", "pdf文件" },
            { "excel", "excel文件" },
            { "ppt", "ppt文件" },
            { "zip", "压缩文件" },
            { "mp4", "mp4文件" },
            { "image", "图片" },
        };

        public string GetExtensionsName(string extensions)
        {
            if (_inputExtensionKey.TryGetValue(extensions, out var keyName))
                return keyName;
            // Unknown extensions, including an empty one, fall into the "other" category.
            return "other";
        }

        public string GetFilter(params string[] formatList)
        {
            var keys = GetExtensionKey(formatList);
            var filterNames = GetFilterNames(keys);
            // Example: GetFilter("doc", "docx", "pdf") gives
            // "word文件,pdf文件(*.doc;*.docx;*.pdf)|*.doc;*.docx;*.pdf|word文件(*.doc;*.docx)|*.doc;*.docx|pdf文件(*.pdf)|*.pdf".
            // Distinct matters when there is a single group, where the combined entry equals the
            // group entry and would otherwise appear twice.
            var filters = GetFilter(filterNames).Distinct();
            return string.Join("|", filters);
        }

        private IEnumerable<(string Extension, string KeyName)> GetFilterNames(IEnumerable<(string Extension, string KeyName)> keys)
        {
            var keysGroup = keys.GroupBy(key => key.KeyName).Select(g => g);
            foreach (var group in keysGroup)
            {
                // Despite the tuple element names, each item carries the display name first and
                // the semicolon-joined "*.ext" patterns second.
                yield return
                (
                    group.Key,
                    string.Join(";", group.Select(m => "*" + m.Extension))
                );
            }
        }

        private IEnumerable<(string Extension, string KeyName)> GetExtensionKey(string[] formatList)
        {
            foreach (var fileType in formatList)
            {
                var extension = "." + fileType;
                // A format not in the table, such as "abc", uses its bare name as the category,
                // giving "abc文件".
                if (_inputExtensionKey.TryGetValue(extension, out var keyName))
                    yield return (extension, GetExtensionName(keyName));
                else
                    yield return (extension, GetExtensionName(fileType));
            }
        }

        private string GetExtensionName(string keyName)
        {
            if (_extensionFilter.TryGetValue(keyName, out var filterName))
                return filterName;
            return keyName + "文件";
        }

        private IEnumerable<string> GetFilter(IEnumerable<(string KeyName, string FileType)> filterNames)
        {
            var desc = string.Join(";", filterNames.Select(m => m.FileType));
            yield return string.Join(",", filterNames.Select(m => m.KeyName)) + "(" + desc + ")" + "|" + desc;
            foreach (var filterName in filterNames)
                yield return filterName.KeyName + "(" + filterName.FileType + ")" + "|" + filterName.FileType;
        }
    }
}
