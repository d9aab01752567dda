/*
 * One resource entry from a resource listing, with cover and file paths; every field, including
 * size, type, download status and upload date, is a string, so callers must parse them.
 */
using Newtonsoft.Json.Linq;
using System.Web;
using SolreVia.ViewModel;

namespace SolreVia.Common
{
    public class SourcesJson
    {
        public string id { get; set; }
        public string name { get; set; }
        public string size { get; set; }
        public string coverImagePath { get; set; }
        public string resourcePath { get; set; }
        public string downLoadStatus { get; set; }
        public string resourceType { get; set; }
        public string uploadDate { get; set; }
    }
}
