/*
 * Reports update errors: each message or exception is written to the local log and then posted as
 * JSON to the configured error-log address. InitUrl must run before Upload, since it supplies both
 * the address and the version sent as code.
 */
using Log.Common;
using Newtonsoft.Json.Linq;
using System;
using System.Threading.Tasks;
using JaldeLia.Update.Model;

namespace JaldeLia.Update.Common
{
    /// <summary>
    /// 更新错误上传
    /// </summary>
    public class UploadError
    {
        private readonly ILog _log;
        private UpdateConfigInfo _configInfo;

        /// <summary>
        /// 初始化
        /// </summary>
        public UploadError(ILog log)
        {
            _log = log;
        }

        /// <summary>
        /// 初始化Url和版本号
        /// </summary>
        public void InitUrl(UpdateConfigInfo info) {
            _configInfo = info;
        }

        /// <summary>
        /// 异常信息上传
        /// </summary>
        public Task<bool> Upload(Exception ex) {
            return Upload("", ex);
        }

        /// <summary>
        /// 异常信息上传
        /// </summary>
        public Task<bool> Upload(string msg)
        {
            return Upload(msg,null);
        }

        /// <summary>
        /// 异常信息上传
        /// </summary>
        /// <param name="msg">信息</param>
        /// <param name="ex">异常</param>
        public async Task<bool> Upload(string msg, Exception ex) {
            // Nothing to send, or no configuration yet, counts as success; without configuration
            // the error is not even logged locally.
            if (string.IsNullOrEmpty(msg) && ex == null) {
                return true;
            }
            if (_configInfo == null) {
                return true;
            }
            //本地错误写日志
            _log.Error(msg, ex);
            try
            {
                JObject json = new JObject();
                //版本号
                json["code"] = _configInfo.ShowVersion;
                //错误信息
                json["message"] = $"{msg}{ex}";
                //logTime
                json["logTime"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                //remark
                json["remark"] = "微讲师授课更新出现错误";
                // Posts to ErrorLogUploadAddress/commons/logs. The reply is ignored, and only a
                // thrown exception makes Upload return false.
                await WebRequestHelper.QueryStrPostJsonWebServiceAsync(_configInfo.ErrorLogUploadAddress, $"commons/logs", json.ToString());
                return true;
            }
            catch (Exception e1) {
                //上传错误写日志
                _log.Error(e1);
                return false;
            }
        }
    }
}
