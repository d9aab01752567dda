/*
 * Settings the updater runs with: version, product code and release flag from the ini file, plus
 * server addresses and program lists from the app settings.
 */
namespace JaldeLia.Update.Model
{
    public class UpdateConfigInfo
    {
        /// <summary>
        /// 展示的版本号
        /// </summary>
        public string ShowVersion { get; set; }
        public string ProductCode { get; set; }
        /// <summary>
        /// Parsed from the ini file; false when the value is missing or not a valid boolean.
        /// </summary>
        public bool Release { get; set; }
        public string CenterAddress { get; set; }
        public string DownloadAddress { get; set; }
        /// <summary>
        /// 进入到更新状态前需要关闭的程序
        /// </summary>
        public string[] ClosePrograms { get; set; }
        /// <summary>
        /// 更新结束进入到未更新状态下时需要启动的程序
        /// </summary>
        public string[] StartPrograms { get; set; }

        /// <summary>
        /// 官网
        /// </summary>
        public string TordenexWebsite { get; set; }

        /// <summary>
        /// 错误日志上报地址
        /// </summary>
        public string ErrorLogUploadAddress { get; set; }
    }
}
