/*
 * Wraps HttpWebRequest for the updater: GET with a query string, POST as form data or JSON,
 * multipart file upload, and streaming a download to disk. Most requests pass through
 * SetWebRequest for shared timeouts, credentials and decompression. All of them get responses
 * through the private extension wrappers at the end. Failed GET and POST calls log the URL at Info
 * level and rethrow, uploads log and return null, and downloads let exceptions reach the caller.
 */
using Log.Common;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

namespace JaldeLia.Update.Common
{
    /// <summary>
    /// HTTP操作帮助类
    /// </summary>
    static class WebRequestHelper
    {
        /// <summary>
        /// ServicePointManager is global, so once this class is first touched, this callback also
        /// applies to HTTPS requests made elsewhere in the AppDomain.
        /// </summary>
        static WebRequestHelper()
        {
            ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(CheckValidationResult);
        }

        /// <summary>
        /// 校验证书
        /// </summary>
        public static bool CheckValidationResult(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors errors)
        {
            // Accepts a certificate only when the SSL policy reports no errors, such as a name
            // mismatch or an untrusted chain.
            return errors == System.Net.Security.SslPolicyErrors.None;
        }

        #region Get
        public static Task<string> QueryStrGetWebService(string url,string methodName,Hashtable param = null, Action<string> actionUrl = null)
        {
            //获得Get地址（带参数）
            string getUrl = GetWebGetUrl(url, methodName, param);
            //Get操作
            return QueryStrGetWebService(getUrl, actionUrl);
        }

        /// <summary>
        /// Get
        /// </summary>
        public static async Task<string> QueryStrGetWebService(this string url, Action<string> actionUrl = null)
        {
            try
            {
                // The callback sees the final URL before the request is created, for example for
                // display or logging.
                actionUrl?.Invoke(url);
                HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
                request.Method = "GET";
                request.ContentType = "application/x-www-form-urlencoded";
                SetWebRequest(request);
                using (WebResponse response = await request.GetLocalResponseAsync())
                {
                    return await response.ReadStringResponseAsync();
                }
            }
            catch (Exception)
            {
                // Logs only the URL at Info level; throw keeps the original exception and stack
                // trace for the caller.
                LogHelper.Info("get失败，Url:\r\n" + url);
                throw;
            }
        }
        #endregion
        /// <summary>
        /// 取得地址(Get地址后面带参数的)
        /// </summary>
        public static string GetWebGetUrl(string url, string methodName,Hashtable param = null)
        {
            //得到参数
            string p = ParsToString(param);
            //请求地址
            string getUrl = url + "/" + methodName + "?" + p;
            //说明参数为空
            if (String.IsNullOrEmpty(p))
            {
                getUrl = getUrl.Substring(0, getUrl.Length - 1);
            }
            return getUrl;
        }


        #region Post
        public static async Task<string> QueryStrPostWebService(string url,string methodName, Hashtable pars = null, SynchronizationContext context = null)
        {
            //地址
            string postUrl = url + "/" + methodName;
            try
            {
                //请求地址
                HttpWebRequest request = WebRequest.Create(postUrl) as HttpWebRequest;
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                SetWebRequest(request);
                //编码参数
                var data = EncodePars(pars);
                //写入流
                await WriteRequestData(request, data);
                //通过Response的输出流写数据
                using (WebResponse response = await request.GetLocalResponseAsync())
                {
                    return await response.ReadStringResponseAsync();
                }
            }
            catch (Exception)
            {
                // The URL with parameters built here only goes into the log; the request itself
                // sent the parameters in the body.
                string postUrl1 = GetPostUrl(postUrl, pars);
                LogHelper.Info("post失败，Url:\r\n" + postUrl1);
                throw;
            }
        }

        /// <summary>
        /// 获得post地址（带参数的）
        /// </summary>
        private static string GetPostUrl(string url, Hashtable pars)
        {
            if (pars == null || pars.Count == 0)
            {
                return url;
            }

            //值
            var valueStr = string.Join("&",pars.Cast<DictionaryEntry>().Select(keyPair => $"{keyPair.Key}={keyPair.Value}"));
            var seperator = url.Contains("?") ? "&" : "?";
            return url + seperator + valueStr;
        }

        /// <summary>
        /// 发送json字符串，并回去返回数据
        /// </summary>
        public static async Task<string> QueryStrPostJsonWebServiceAsync(string url, string methodName,string json,Hashtable pars = null)
        {
            // Here the parameters go into the actual query string, while the JSON text becomes the
            // UTF-8 body.
            string requrl = GetPostUrl(url + "/" + methodName, pars);
            try
            {
                HttpWebRequest request = WebRequest.Create(requrl) as HttpWebRequest;
                request.Method = "POST";
                request.ContentType = "application/json";
                // KeepAlive false closes the connection after this request instead of keeping it
                // for reuse.
                request.KeepAlive = false;
                SetWebRequest(request);
                //编码参数
                var data = Encoding.UTF8.GetBytes(json);
                //写入流
                await WriteRequestData(request, data);
                //通过Response的输出流写数据
                using (WebResponse response = await request.GetLocalResponseAsync())
                {
                    return await response.ReadStringResponseAsync();
                }
            }
            catch (Exception)
            {
                // The log carries the whole JSON body along with the URL.
                LogHelper.Info("postJson失败，Url:\r\n" + requrl + "\r\njson: " + json);
                throw;
            }
        }
        #endregion

        /// <summary>
        /// 字符转拼接字符转换
        /// </summary>
        private static string ParsToString(Hashtable Pars)
        {
            // Keys are cast to string by the foreach, so a non-string key throws
            // InvalidCastException. Null values become empty, and both key and value are
            // URL-encoded, e.g. {name=a b} gives name=a+b. Null or empty tables give an empty
            // string.
            StringBuilder post = new StringBuilder();
            if (Pars == null || Pars.Count == 0)
            {
                return post.ToString();
            }
            foreach (string key in Pars.Keys)
            {
                if (post.Length > 0)
                {
                    post.Append("&");
                }
                string value = Pars[key] == null ? String.Empty : Pars[key].ToString();
                post.Append(HttpUtility.UrlEncode(key) + "=" + HttpUtility.UrlEncode(value));
            }
            return post.ToString();
        }

        /// <summary>
        /// 设置HttpWebRequest相关
        /// </summary>
        private static void SetWebRequest(HttpWebRequest request)
        {
            //设置证书，默认为.Default
            request.Credentials = CredentialCache.DefaultCredentials;
            //连接超时时间
            request.Timeout = 10000;
            //发送消息超时时间
            request.ReadWriteTimeout = 300000;
            //浏览器类型（无用）
            request.UserAgent = "Mozilla/5.0 (Windows NT 6.1; Win64; x64; rv:67.0) Gecko/20100101 Firefox/67.0";
            //压缩模式（网站GZIP压缩与解压缩。GZIP或DEFLATE是网站服务器和浏览器广泛使用的压缩方案）
            request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
        }

        /// <summary>
        /// 读取Web返回数据流
        /// </summary>
        public static async Task<string> ReadStringResponseAsync(this WebResponse response)
        {
            // The response is treated as an HttpWebResponse so that its Content-Encoding and
            // charset can be read.
            var httpResponse = response as HttpWebResponse;
            var localResponseStream = await httpResponse.GetLocalResponseStreamAsync();
            using (var responseStream = localResponseStream)
            {
                // Picks a wrapping stream from the Content-Encoding header: gzip, deflate, or the
                // raw stream for any other value.
                switch (httpResponse.ContentEncoding)
                {
                    case "gzip":
                        //GZIP解压流
                        localResponseStream = new GZipStream(responseStream, CompressionMode.Decompress);
                        break;
                    case "deflate":
                        //DEFLATE解压流
                        localResponseStream = new DeflateStream(responseStream, CompressionMode.Decompress);
                        break;
                    default:
                        localResponseStream = responseStream;
                        break;
                }

                // The charset named by the response decides the text decoding, with UTF-8 as the
                // fallback when the server sends none.
                using (var stream = localResponseStream)
                {
                    //编码方式，UTF-8
                    using (var streamReader = new StreamReader(responseStream, string.IsNullOrEmpty(httpResponse.CharacterSet) ? Encoding.UTF8 : Encoding.GetEncoding(httpResponse.CharacterSet)))
                    {
                        return await streamReader.ReadToEndAsync();
                    }
                }
            }
        }

        /// <summary>
        /// 将对应的进入byte
        /// </summary>
        private static byte[] EncodePars(Hashtable Pars)
        {
            // Null or empty tables produce a zero-length body, so a POST without parameters is
            // sent with Content-Length 0.
            if (Pars == null || Pars.Count == 0)
            {
                return Encoding.UTF8.GetBytes(string.Empty);
            }

            String pars = ParsToString(Pars);
            //UTF-8编码
            return Encoding.UTF8.GetBytes(pars);
        }

        /// <summary>
        /// 写入
        /// </summary>
        private static async Task WriteRequestData(HttpWebRequest request, byte[] data)
        {
            //写入长度
            request.ContentLength = data.Length;
            //写入请求流
            using (Stream writer = await request.GetLocalRequestStreamAsync())
            {
                //Post请求方式
                await writer.WriteAsync(data, 0, data.Length);
            }
        }

        /// <summary>
        /// 文件上传（同步）
        /// </summary>
        /// <param name="url">上传地址</param>
        /// <param name="fileName">文件名</param>
        public static string UploadFile(string url, string fileName)
        {
            // Runs the async upload on the thread pool and blocks until it finishes, so the awaits
            // inside don't capture the caller's synchronization context. A failed upload that was
            // logged returns null. An exception thrown before the request, such as a missing file,
            // surfaces as AggregateException from Wait.
            string result = string.Empty;

            Task.Run(async () =>
            {
                result = await UploadFileAsync(url, fileName);
            }).Wait();

            return result;
        }

        /// <summary>
        /// 文件上传（异步）
        /// </summary>
        /// <param name="url">上传地址</param>
        /// <param name="fileName">文件名</param>
        public static Task<string> UploadFileAsync(string url, string fileName)
        {
            // The file is read fully into memory here, before any task starts. A missing or
            // unreadable file therefore throws directly from this call instead of being caught and
            // logged by the upload.
            var fileKeyName = "fileName";
            var file = new FileInfo(fileName);
            var fileNameNoPath = file.Name;
            var fileBytes = File.ReadAllBytes(fileName);

            return UploadFileAsync(url, null, fileKeyName, fileNameNoPath, fileBytes);
        }

        /// <summary>
        /// 文件上传（异步）
        /// </summary>
        /// <param name="datas">文件流</param>
        /// <param name="url">上传地址</param>
        /// <param name="extension">扩展名</param>
        public static Task<string> UploadFileAsync(string url, byte[] datas, string extension)
        {
            var fileKeyName = "fileName";
            // A new GUID in N format (32 hex digits, no hyphens) plus the extension, e.g. .png,
            // names the upload.
            var fileNameNoPath = $"{Guid.NewGuid():N}{extension}";
            return UploadFileAsync(url, null, fileKeyName, fileNameNoPath, datas);

        }

        /// <summary>
        /// 文件上传（异步）
        /// </summary>
        /// <param name="url">地址</param>
        /// <param name="dictParam">参数</param>
        /// <param name="fileKey">文件键值</param>
        /// <param name="fileName">文件名</param>
        /// <param name="dataBytes">二进制文件大小</param>
        private static async Task<string> UploadFileAsync(string url, Dictionary<string, string> dictParam,
            string fileKey, string fileName, byte[] dataBytes)
        {
            // This sets the process-wide connection limit for every later request, not just for
            // this upload.
            ServicePointManager.DefaultConnectionLimit = 200;
            var encoding = Encoding.UTF8;
            try
            {
                using (var memoryStream = new MemoryStream())
                {
                    //分割线进行填充，如果用用户上传文件的文件名为填充那么可能会有问题。
                    var boundary = string.Format("----{0}", DateTime.Now.Ticks.ToString("x"));
                    // The body is laid out as: an opening boundary line, then each parameter part
                    // ending in the next boundary line, then the file part header, the raw bytes
                    // and the closing boundary with trailing --. Ticks in hex make the boundary
                    // unlikely to appear in the data.
                    var bodyBoundary = string.Format("--{0}\r\n", boundary);
                    var endBoundary = string.Format("\r\n--{0}--\r\n", boundary);
                    var bodyBoundaryByte = encoding.GetBytes(bodyBoundary);
                    var endBoundaryByte = encoding.GetBytes(endBoundary);
                    memoryStream.Write(bodyBoundaryByte, 0, bodyBoundaryByte.Length);
                    //写Param
                    if (dictParam != null && dictParam.Count > 0)
                    {
                        foreach (var item in dictParam)
                        {
                            // Each part ends with a fresh boundary line, which also opens the file
                            // part that follows.
                            string formdata = string.Format("Content-Disposition: form-data; name=\"{0}\"\r\n\r\n{1}\r\n{2}", item.Key, item.Value, bodyBoundary);
                            var formdataByte = encoding.GetBytes(formdata);
                            memoryStream.Write(formdataByte, 0, formdataByte.Length);
                        }
                    }
                    //写File
                    string fileFormdata = string.Format("Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\nContent-Type: application/octet-stream\r\n\r\n",
                        fileKey, fileName);
                    var fileFormdataByte = encoding.GetBytes(fileFormdata);
                    memoryStream.Write(fileFormdataByte, 0, fileFormdataByte.Length);

                    memoryStream.Write(dataBytes, 0, dataBytes.Length);
                    memoryStream.Write(endBoundaryByte, 0, endBoundaryByte.Length);
                    var postBytes = memoryStream.ToArray();
                    // This request skips SetWebRequest, so it sends no credentials, user agent or
                    // decompression settings, only its own timeouts.
                    var webRequest = (HttpWebRequest)WebRequest.Create(new Uri(url, UriKind.RelativeOrAbsolute));
                    webRequest.Method = "POST";
                    webRequest.Timeout = 10000;
                    webRequest.ReadWriteTimeout = 300000;
                    webRequest.ContentType = $"multipart/form-data; boundary={boundary}";
                    // ContentLength is set before the request stream is opened, because
                    // HttpWebRequest does not allow changing it afterwards.
                    webRequest.ContentLength = postBytes.Length;
                    //写入长度
                    var requestStream = await webRequest.GetLocalRequestStreamAsync();
                    using (requestStream)
                    {
                        await requestStream.WriteAsync(postBytes, 0, postBytes.Length);
                    }
                    using (WebResponse webResponse = await webRequest.GetLocalResponseAsync())
                    {
                        // The response body is read as UTF-8 whatever charset the response
                        // declares.
                        requestStream = await webResponse.GetLocalResponseStreamAsync();
                        using (var reader = new StreamReader(requestStream, encoding))
                        {
                            return await reader.ReadToEndAsync();
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                LogHelper.Error("FS上传文件异常！", exc);
                // Any failure, including an HTTP error status thrown by GetResponseAsync, is
                // logged and returned as null instead of being raised.
                return null;
            }
        }
        #region 文件下载

        /// <summary>
        /// The response is awaited before the target folder is created or the file is opened, so a
        /// request that fails leaves any existing file at fileName untouched. Exceptions are not
        /// caught here.
        /// </summary>
        public static async Task DownloadFileAsync(string url, string fileName,Action<long> downloadProgress = null)
        {
            var webRequest = (HttpWebRequest)WebRequest.Create(new Uri(url, UriKind.RelativeOrAbsolute));
            webRequest.Method = "Get";
            SetWebRequest(webRequest);
            var response = await webRequest.GetLocalResponseAsync();
            using (response)
            {
                string dir = Path.GetDirectoryName(fileName);
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                await ReadDataResponseAsync(response, fileName, downloadProgress);
            }
        }

        /// <summary>
        /// 读取Web返回数据流
        /// </summary>
        private static async Task ReadDataResponseAsync(WebResponse response, string fileName, Action<long> downloadProgress = null)
        {
            // Copies in 10 KB chunks into a file created or truncated by FileMode.Create and
            // reports the running total after each write. Example: chunks of 10240, 10240 and 3000
            // bytes report 10240, 20480 and 23480. The reported value is raw bytes read, never a
            // percentage.
            var localResponseStream = await response.GetLocalResponseStreamAsync();
            using (var stream = localResponseStream)
            {
                //创建本地文件写入流
                var bufferBytes = new byte[10 * 1024];//10k数据
                int readCount = 0;
                long downloadSize = 0;
                using (var fs = new FileStream(fileName, FileMode.Create))
                {
                    while ((readCount = await stream.ReadAsync(bufferBytes, 0, bufferBytes.Length)) > 0)
                    {
                        await fs.WriteAsync(bufferBytes, 0, readCount);
                        downloadSize += readCount;
                        downloadProgress?.Invoke(downloadSize);
                        await Task.Delay(0);
                    }
                    Array.Clear(bufferBytes, 0, bufferBytes.Length);
                }
            }
        }

        #endregion

        #region 对原有方法的扩展

        /// <summary>
        /// These private wrappers give every request a single place where the response and its
        /// streams are obtained.
        /// </summary>
        private static Task<WebResponse> GetLocalResponseAsync(this WebRequest request)
        {
            return request.GetResponseAsync();
        }

        private static Task<Stream> GetLocalRequestStreamAsync(this HttpWebRequest request)
        {
            return request.GetRequestStreamAsync();
        }

        private static Task<Stream> GetLocalResponseStreamAsync(this WebResponse response)
        {
            // GetResponseStream is synchronous, so it is moved to the thread pool to keep the
            // caller's await from blocking.
            return Task.Run(() => response.GetResponseStream());
        }

        #endregion
    }
}
