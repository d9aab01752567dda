/*
 * Carries the state of an open slide deck as JSON: its page count, the selected page index and the
 * local path of the PPT file.
 */
namespace SolreVia.Model
{
  public  class PPTSlideInfo
    {
        /// <summary>
        /// 总页数
        /// </summary>
        [Newtonsoft.Json.JsonProperty("totalPage")]
        public int totalPage { get; set; }

        /// <summary>
        /// 当前选中
        /// </summary>
        [Newtonsoft.Json.JsonProperty("selectIndex")]
        public int selectIndex { get; set; }

        /// <summary>
        ///  ppt本地路径
        /// </summary>
        [Newtonsoft.Json.JsonProperty("pptPath")]
        public string pptPath { get; set; }
    }
}
