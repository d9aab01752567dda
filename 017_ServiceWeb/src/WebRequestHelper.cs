/*
 * Sends HTTP requests with HttpWebRequest and returns the reply as text; it also does multipart
 * uploads and resumable downloads to disk. GET, form POST and JSON POST/PUT all pass through
 * SetWebRequest for shared timeouts, headers and decompression. They write any body through
 * WriteRequestData and read the reply with ReadStringResponseAsync. On failure each logs its URL
 * with access_token masked by HideToken and rethrows, leaving handling to the caller. The static
 * constructor changes process-wide ServicePointManager settings before the class is first used.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using Log.Common;

// ReSharper disable PossibleNullReferenceException
// ReSharper disable AssignNullToNotNullAttribute

namespace ServiceWeb
{
    public static class WebRequestHelper
    {
        /// <summary>
        /// Runs once before first use. These settings affect every HttpWebRequest in the process,
        /// not only the ones built here.
        /// </summary>
        static WebRequestHelper()
        {
            ServicePointManager.DefaultConnectionLimit = 512;
            ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CheckValidationResult);
        }

        /// <summary>
        /// Returns true only when the framework found no SSL policy errors. Any name mismatch or
        /// chain problem fails the request.
        /// </summary>
        public static bool CheckValidationResult(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            return errors == SslPolicyErrors.None;
        }

        public static Task<string> GetWebService(string url, string methodName, Hashtable param = null,
             Action<string> actionUrl = null, Action<HttpWebRequest> requestAction = null)
        {
            string realUrl = GetWebGetUrl(url, methodName, param);
            return GetWebService(realUrl, actionUrl, requestAction);
        }

        public static async Task<string> GetWebService(string url, Action<string> actionUrl = null,
            Action<HttpWebRequest> requestAction = null)
        {
            try
            {
                // Lets the caller see or record the final URL before the request is made.
                actionUrl?.Invoke(url);

                //创建Web访问对象
                var request = (HttpWebRequest)WebRequest.Create(url);

                request.Method = "GET";
                request.ContentType = "application/x-www-form-urlencoded";
                SetWebRequest(request);

                // Runs after SetWebRequest, so the caller can override its timeouts or headers.
                requestAction?.Invoke(request);

                using (var response = await request.GetLocalResponseAsync())
                {
                    return await response.ReadStringResponseAsync();
                }
            }
            catch (Exception)
            {
                // Logs the masked URL and rethrows the original exception unchanged.
                LogHelper.Info("get失败，Url:\r\n" + HideToken(url));
                throw;
            }
        }

        public static string GetWebGetUrl(string url, string methodName, Hashtable param = null)
        {
            string pars = ParsToString(param);
            string newurl = url + "/" + methodName + "?" + pars;

            if (string.IsNullOrEmpty(pars))
            {
                newurl = newurl.Substring(0, newurl.Length - 1);
            }

            return newurl;
        }


        public static async Task<string> QueryStrPostWebService(string url, string methodName, Hashtable pars = null)
        {
            // Parameters go in the form-encoded body, not the URL.
            string postUrl = url + "/" + methodName;
            try
            {
                //创建Web访问对象
                var request = (HttpWebRequest)WebRequest.Create(postUrl);
                //用POST格式发送
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                SetWebRequest(request);

                var task = EncodePars(pars);

                //设置参数
                await WriteRequestData(request, task);
                using (var response = await request.GetLocalResponseAsync())
                {
                    return await response.ReadStringResponseAsync();
                }
            }
            catch (Exception)
            {
                // Rebuilds a query-string form of the body parameters for the log line only, so
                // the failed call reads as one URL.
                var logUrl = GetPostUrl(postUrl, pars);
                LogHelper.Info("post失败，Url:\r\n" + HideToken(logUrl));
                throw;
            }
        }

        private static string GetPostUrl(string url, Hashtable pars)
        {
            if (pars == null || pars.Count == 0)
            {
                return url;
            }

            // Keys and values are URL-encoded, and null becomes empty. Hashtable enumeration does
            // not follow insertion order, so parameter order can differ from how entries were
            // added.
            var parUrl = string.Join("&", pars.Cast<DictionaryEntry>().Select(keyPair => $"{HttpUtility.UrlEncode(keyPair.Key?.ToString())}={HttpUtility.UrlEncode(keyPair.Value?.ToString())}"));
            string s = url.Contains("?") ? "&" : "?";
            return url + s + parUrl;
        }

        private static string HideToken(string url)
        {
            // Masks the value up to the next &: ...?access_token=abc&page=1 becomes
            // ...?access_token=***&page=1. Null passes through.
            return url == null ? null : Regex.Replace(url, "(access_token=)[^&]*", "$1***");
        }

        public static Task<string> PutJsonWebServiceAsync(string url, string methodName, string json,
            Hashtable pars = null)
        {
            return JsonWebServiceAsync("PUT", url, methodName, json, pars);
        }

        public static Task<string> PostJsonWebServiceAsync(string url, string methodName, string json,
            Hashtable pars = null)
        {
            return JsonWebServiceAsync("POST", url, methodName, json, pars);
        }

        private static async Task<string> JsonWebServiceAsync(string method, string url, string methodName, string json, Hashtable pars)
        {
            // For JSON calls the parameters, including the token, travel in the query string and
            // the body holds only the JSON.
            string requrl = GetPostUrl(url + "/" + methodName, pars);
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(requrl);
                request.Method = method;
                request.ContentType = "application/json";
                // Each JSON call closes its connection after the reply instead of keeping it for
                // reuse.
                request.KeepAlive = false;
                SetWebRequest(request);

                // Null json makes GetBytes throw inside the try, so it is logged and rethrown like
                // a request failure.
                var data = Encoding.UTF8.GetBytes(json);

                await WriteRequestData(request, data);
                using (var response = await request.GetLocalResponseAsync())
                {
                    return await response.ReadStringResponseAsync();
                }
            }
            catch (Exception)
            {
                // The log line carries the full JSON body next to the masked URL.
                LogHelper.Info($"{method}Json失败，Url:\r\n{HideToken(requrl)}\r\njson: {json}");
                throw;
            }
        }

        /// <summary>
        /// Keys must be strings; any other key type throws InvalidCastException in the foreach.
        /// Null values are sent empty: {a: null, b: "x y"} yields a= and b=x+y, in enumeration
        /// order.
        /// </summary>
        private static string ParsToString(Hashtable Pars)
        {
            StringBuilder UrlPars = new StringBuilder();

            //如果没有参数，则直接返回空值
            if (Pars == null || Pars.Count == 0)
            {
                return UrlPars.ToString();
            }
            //加入参数
            foreach (string Key in Pars.Keys)
            {
                if (UrlPars.Length > 0)
                {
                    UrlPars.Append("&");
                }
                string vals = Pars[Key] == null ? string.Empty : Pars[Key].ToString();
                UrlPars.Append(HttpUtility.UrlEncode(Key) + "=" + HttpUtility.UrlEncode(vals));
            }
            return UrlPars.ToString();
        }

        /// <summary>
        /// Timeout (10 s) bounds getting the response and the request stream, and ReadWriteTimeout
        /// (300 s) bounds each read or write on them. Accept-Encoding requests compressed replies,
        /// which AutomaticDecompression lets the framework unpack.
        /// </summary>
        private static void SetWebRequest(HttpWebRequest request)
        {
            request.Credentials = CredentialCache.DefaultCredentials;
            //未响应的超时关闭时间
            request.Timeout = 10000;
            //下载字符串不可超过300s
            request.ReadWriteTimeout = 300000;

            request.UserAgent = "Mozilla/5.0 (Windows NT 6.1; Win64; x64; rv:67.0) Gecko/20100101 Firefox/67.0";
            request.Headers["Accept-Encoding"] = "gzip,deflate";
            request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
        }

        /// <summary>
        /// Extension used for every text reply here. The response must be an HttpWebResponse or the
        /// cast throws, and the stream is fetched on the thread pool.
        /// </summary>
        public static async Task<string> ReadStringResponseAsync(this WebResponse response)
        {
            var httpResponse = (HttpWebResponse)response;
            var responseStream = await GetLocalResponseStreamAsync(httpResponse);

            try
            {
                Stream decodedStream;
                // Content-Encoding picks a decompressing wrapper; any other or empty value keeps
                // the raw stream.
                switch (httpResponse.ContentEncoding)
                {
                    case "gzip":
                        decodedStream = new GZipStream(responseStream, CompressionMode.Decompress);
                        break;
                    case "deflate":
                        decodedStream = new DeflateStream(responseStream, CompressionMode.Decompress);
                        break;
                    default:
                        decodedStream = responseStream;
                        break;
                }

                // The response charset selects the text encoding, with UTF-8 when it is absent. An
                // unknown charset name makes Encoding.GetEncoding throw.
                using (var stream = decodedStream)
                using (var streamReader = string.IsNullOrEmpty(httpResponse.CharacterSet)
                    ? new StreamReader(responseStream, Encoding.UTF8)
                    : new StreamReader(responseStream, Encoding.GetEncoding(httpResponse.CharacterSet)))
                {
                    return await streamReader.ReadToEndAsync();
                }
            }
            finally
            {
                // Disposes the raw stream on every path, including when creating the reader or
                // reading throws.
                responseStream?.Dispose();
            }
        }

        /// <summary>
        /// No parameters give an empty body, so Content-Length is 0. Otherwise the body uses the
        /// same encoding as the query string, in UTF-8.
        /// </summary>
        private static byte[] EncodePars(Hashtable Pars)
        {
            if (Pars == null || Pars.Count == 0)
            {
                return Encoding.UTF8.GetBytes(string.Empty);
            }
            var PostData = ParsToString(Pars);

            return Encoding.UTF8.GetBytes(PostData);
        }

        private static async Task WriteRequestData(HttpWebRequest request, byte[] data)
        {
            // Content-Length must be set before the request stream is requested and must equal the
            // bytes written. Disposing the stream completes the body before the response is
            // requested.
            request.ContentLength = data.Length;

            //添加POST参数
            using (var writer = await request.GetLocalRequestStreamAsync())
            {
                await writer.WriteAsync(data, 0, data.Length);
            }
        }

        /// <summary>
        /// Blocks the calling thread until the upload ends. Task.Run keeps the awaits off the
        /// caller's synchronization context. A missing file throws inside the task and surfaces
        /// from Wait as an AggregateException.
        /// </summary>
        public static string UploadFile(string url, string fileName)
        {
            string result = string.Empty;
            Task.Run(async () =>
            {
                result = await UploadFileAsync(url, fileName);
            }).Wait();

            return result;
        }

        public static Task<string> UploadFileAsync(string url, string fileName)
        {
            // Sends the file under form field fileName with only its bare name, after reading the
            // whole file into memory.
            string fileKey = "fileName";
            string name = Path.GetFileName(fileName);
            var readAllBytes = File.ReadAllBytes(fileName);
            return UploadFileAsync(url, null, fileKey, name, readAllBytes);
        }


        public static Task<string> UploadFileAsync(string url, byte[] datas, string extension)
        {
            string fileKey = "fileName";
            // The name is a GUID plus the extension as given, so .png yields 32 hex digits
            // followed by .png. The extension must bring its own dot.
            string name = $"{Guid.NewGuid():N}{extension}";
            return UploadFileAsync(url, null, fileKey, name, datas);
        }

        private static async Task<string> UploadFileAsync(string url, Dictionary<string, string> dictParam, string fileKey, string fileName, byte[] dataBytes)
        {
            // Changes the process-wide limit that the static constructor set to 512 down to 200
            // for connections opened afterwards.
            ServicePointManager.DefaultConnectionLimit = 200;

            var encoding = Encoding.UTF8;
            try
            {
                using (var memoryStream = new MemoryStream())
                {
                    // Boundary built from the current tick count in hex; it must not occur inside
                    // the file bytes.
                    var boundary = $"----{DateTime.Now.Ticks:x}";

                    // Body layout: --B CRLF, then each field part followed by that separator
                    // again, the file part headers, a blank line, the raw bytes, and finally CRLF
                    // --B-- CRLF. With no fields, that is the separator, the Content-Disposition
                    // and Content-Type lines, an empty line, the bytes and the closing boundary.
                    var separatorbyte = "--" + boundary + LineBreak;
                    var endbyte = LineBreak + "--" + boundary + "--" + LineBreak;

                    var separBytes = encoding.GetBytes(separatorbyte);
                    var endBytes = encoding.GetBytes(endbyte);

                    memoryStream.Write(separBytes, 0, separBytes.Length);

                    if (dictParam != null && dictParam.Count > 0)
                    {
                        foreach (var kv in dictParam)
                        {
                            string data = string.Format("Content-Disposition: form-data; name=\"{0}\"" + LineBreak + LineBreak + "{1}" + LineBreak + separatorbyte, kv.Key, kv.Value);
                            var bytes = encoding.GetBytes(data);

                            memoryStream.Write(bytes, 0, bytes.Length);
                        }
                    }

                    string dataStr = string.Format("Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"" + LineBreak + "Content-Type: application/octet-stream" + LineBreak + LineBreak, fileKey, fileName);
                    var dataBytes1 = encoding.GetBytes(dataStr);
                    memoryStream.Write(dataBytes1, 0, dataBytes1.Length);

                    memoryStream.Write(dataBytes, 0, dataBytes.Length);

                    memoryStream.Write(endBytes, 0, endBytes.Length);

                    // The whole body is buffered so Content-Length is known before sending, which
                    // keeps the file bytes in memory more than once.
                    byte[] postBytes = memoryStream.ToArray();

                    // This request skips SetWebRequest, so no default credentials, user agent or
                    // compression headers are sent.
                    var webRequest = (HttpWebRequest)WebRequest.Create(new Uri(url, UriKind.RelativeOrAbsolute));

                    webRequest.Method = "POST";
                    //未响应的超时关闭时间
                    webRequest.Timeout = 10000;
                    //下载字符串不可超过300s
                    webRequest.ReadWriteTimeout = 300000;
                    webRequest.ContentType = string.Format("multipart/form-data; boundary={0}", boundary);
                    webRequest.ContentLength = postBytes.Length;

                    using (var requestStream = await webRequest.GetLocalRequestStreamAsync())
                    {
                        await requestStream.WriteAsync(postBytes, 0, postBytes.Length);
                    }

                    // The reply is read as UTF-8 whatever charset it declares, with no
                    // decompression.
                    using (var webResponse = await webRequest.GetLocalResponseAsync())
                    using (var reader = new StreamReader(await GetLocalResponseStreamAsync(webResponse), encoding))
                    {
                        return await reader.ReadToEndAsync();
                    }
                }
            }
            catch (Exception exception)
            {
                // Every failure, including an invalid URL, is logged and returns null instead of
                // throwing.
                LogHelper.Error("FS上传文件异常！", exception, true);
                return null;
            }
        }

        private const string LineBreak = "\r\n";

        /// <summary>
        /// Requests the file from startDownloadIndex onward and writes it to fileName, creating its
        /// directory. Failing to get the response throws to the caller. A failure after that is
        /// logged, deletes the file and returns false. Cancellation through cancelFunc still
        /// returns true and keeps what was written.
        /// </summary>
        public static async Task<bool> DownloadFileAsync(string url, string fileName,
            long startDownloadIndex = 0,
            Action<long> downloadProgress = null,
            Func<bool> cancelFunc = null)
        {
            var webrequest = (HttpWebRequest)WebRequest.Create(new Uri(url, UriKind.RelativeOrAbsolute));

            webrequest.Method = "Get";

            SetWebRequest(webrequest);

            // With only a start, AddRange sends bytes=start-, so 0 asks for the whole file as a
            // range.
            webrequest.AddRange(startDownloadIndex);

            using (var response = await webrequest.GetLocalResponseAsync())
            {
                try
                {
                    string dirPath = Path.GetDirectoryName(fileName);
                    if (!Directory.Exists(dirPath))
                    {
                        Directory.CreateDirectory(dirPath);
                    }

                    await ReadDataResponseAsync(response, fileName, startDownloadIndex, downloadProgress, cancelFunc);

                    return true;
                }
                catch (Exception exception)
                {
                    LogHelper.Error("下载文件失败,url:" + url, exception, true);
                    try
                    {
                        // Deletes the whole file, including any part kept from an earlier attempt.
                        // Errors while deleting are ignored.
                        if (File.Exists(fileName))
                        {
                            File.Delete(fileName);
                        }
                    }
                    catch (Exception)
                    {
                    }

                    return false;
                }
            }
        }

        private static async Task ReadDataResponseAsync(WebResponse response, string fileName,
            long startDownloadIndex,
            Action<long> downloadProgress,
            Func<bool> cancelFunc)
        {
            //创建本地文件写入流,续传时追加到已有文件
            using (var stream = await response.GetLocalResponseStreamAsync())
            {
                // A cancel here leaves an existing file untouched, because it has not been opened
                // yet.
                if (cancelFunc?.Invoke() == true)
                {
                    return;
                }

                byte[] bufferBytes = new byte[1024 * 10];

                int readCount = 0;
                // Appends only when resuming and the server honoured the range with 206. A 200
                // means the full file came back, so the file is recreated and counting restarts at
                // 0. Example: start 5000 with 206 reports 5000 first, then 15240 after one full
                // 10240-byte read.
                bool append = startDownloadIndex > 0 && (response as HttpWebResponse)?.StatusCode == HttpStatusCode.PartialContent;
                long downloadSize = append ? startDownloadIndex : 0;
                downloadProgress?.Invoke(downloadSize);

                using (var fs = new FileStream(fileName, append ? FileMode.Append : FileMode.Create, FileAccess.Write))
                {
                    while ((readCount = await stream.ReadAsync(bufferBytes, 0, bufferBytes.Length)) > 0)
                    {
                        await fs.WriteAsync(bufferBytes, 0, readCount);

                        downloadSize += readCount;
                        downloadProgress?.Invoke(downloadSize);

                        // 让其他线程有读取机会
                        await Task.Delay(0);

                        if (cancelFunc?.Invoke() == true)
                        {
                            return;
                        }
                    }
                }

                Array.Clear(bufferBytes, 0, bufferBytes.Length);
            }
        }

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
            // GetResponseStream is synchronous, so it runs on the thread pool instead of blocking
            // the caller.
            return Task.Run(response.GetResponseStream);
        }
    }


}
