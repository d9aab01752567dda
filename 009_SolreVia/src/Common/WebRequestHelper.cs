/*
 * Wraps HttpWebRequest for the application's HTTP calls: GET with query strings, form-encoded
 * POST, JSON PUT/POST, multipart file upload, resumable file download and a blocking raw request.
 * Most paths build a request, apply the shared settings in SetWebRequest, write a body through
 * WriteRequestData where one exists, and decode the reply with ReadStringResponseAsync. The static
 * constructor changes process-wide ServicePointManager settings before any member runs, and the
 * upload and raw-request paths change them again. Failed GET, POST and JSON calls log the target
 * URL and rethrow; the upload path logs and returns null instead.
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
using System.Threading.Tasks;
using System.Web;

namespace SolreVia.Common
{
    public static class WebRequestHelper
    {
        /// <summary>
        /// Runs once before the first member is used. It raises the process-wide connection limit
        /// to 512 and installs the certificate callback for every HTTPS request in the process, not
        /// only this class's.
        /// </summary>
        static WebRequestHelper()
        {
            ServicePointManager.DefaultConnectionLimit = 512;
            ServicePointManager.ServerCertificateValidationCallback = CheckValidationResult;
        }
        /// <summary>
        /// Accepts a server certificate only when the TLS handshake reported no policy errors. A
        /// name mismatch or an untrusted chain, for example, rejects the connection.
        /// </summary>
        public static bool CheckValidationResult(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            return errors == SslPolicyErrors.None;
        }
        /// <summary>
        /// Builds the full GET address from base, method name and parameters, then hands it to the
        /// overload below.
        /// </summary>
        public static Task<string> GetWebService(string url, string methodName, Hashtable param = null, Action<string> actionUrl = null, Action<HttpWebRequest> requestAction = null)
        {
            return GetWebService(GetWebGetUrl(url, methodName, param), actionUrl, requestAction);
        }
        /// <summary>
        /// The url callback sees the final address before the request is created, and requestAction
        /// can override any default from SetWebRequest because it runs after it. Any failure is
        /// logged with the URL and rethrown unchanged.
        /// </summary>
        public static async Task<string> GetWebService(string url, Action<string> actionUrl = null, Action<HttpWebRequest> requestAction = null)
        {
            try
            {
                actionUrl?.Invoke(url);
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
                httpWebRequest.Method = "GET";
                httpWebRequest.ContentType = "application/x-www-form-urlencoded";
                SetWebRequest(httpWebRequest);
                requestAction?.Invoke(httpWebRequest);
                using (WebResponse response = await httpWebRequest.GetLocalResponseAsync())
                {
                    return await response.ReadStringResponseAsync();
                }
            }
            catch (Exception)
            {
                LogHelper.Info("get失败，Url:\r\n" + url);
                throw;
            }
        }
        public static string GetWebGetUrl(string url, string methodName, Hashtable param = null)
        {
            var strPara = ParsToString(param);
            string getUrl = url + "/" + methodName + "?" + strPara;
            if (string.IsNullOrEmpty(strPara))
            {
                getUrl = getUrl.Substring(0, getUrl.Length - 1);
            }
            return getUrl;
        }

        /// <summary>
        /// Sends the parameters as a form-encoded body rather than in the URL. A null or empty
        /// table still sends a POST with a zero-length body.
        /// </summary>
        public static async Task<string> QueryStrPostWebService(string url, string methodName, Hashtable pars = null)
        {
            var postUrl = url + "/" +methodName;
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(postUrl);
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";

                SetWebRequest(request);

                byte[] data = EncodePars(pars);
                await WriteRequestData(request, data);
                using (WebResponse response = await request.GetLocalResponseAsync())
                {
                    return await response.ReadStringResponseAsync();
                }
            }
            catch (Exception)
            {
                // The parameters are not in the request URL, so they are folded into a query
                // string here only to make the logged address show what was sent.
                var url2 = GetPostUrl(postUrl, pars);
                LogHelper.Info("post失败，Url:\r\n" + url2);
                throw;
            }
        }

        /// <summary>
        /// Appends the parameters as a query string, using "&amp;" if the URL already has a "?" and
        /// "?" otherwise. For example, "x/M?k=1" with {a:"b"} gives "x/M?k=1&amp;a=b". Values go
        /// through Convert.ToString, so a null value becomes an empty string.
        /// </summary>
        private static string GetPostUrl(string url, Hashtable pars)
        {
            if (pars == null || pars.Count == 0)
            {
                return url;
            }
            var parStr = string.Join("&", pars.Cast<DictionaryEntry>().Select(keyPair => string.Format("{0}={1}", HttpUtility.UrlEncode(Convert.ToString(keyPair.Key)), HttpUtility.UrlEncode(Convert.ToString(keyPair.Value)))));
            var key = url.Contains("?") ? "&" : "?";
            var postUrl = url + key + parStr;
            return postUrl;
        }

        public static Task<string> PutJsonWebServiceAsync(string url, string methodName, string json, Hashtable pars = null)
        {
            return JsonWebServiceAsync("PUT", url, methodName, json, pars);
        }
        public static Task<string> PostJsonWebServiceAsync(string url, string methodName, string json, Hashtable pars = null)
        {
            return JsonWebServiceAsync("POST", url, methodName, json, pars);
        }
        /// <summary>
        /// Shared body of the JSON PUT and POST calls. Optional parameters go in the query string,
        /// and the JSON text is sent as a UTF-8 body. KeepAlive is off, so the connection is not
        /// reused afterwards. The log entry on failure includes the JSON body.
        /// </summary>
        private static async Task<string> JsonWebServiceAsync(string method, string url, string methodName, string json, Hashtable pars)
        {
            string requrl = GetPostUrl(url + "/" + methodName, pars);
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(requrl);
                request.Method = method;
                request.ContentType = "application/json";
                request.KeepAlive = false;
                SetWebRequest(request);
                byte[] data = Encoding.GetEncoding("UTF-8").GetBytes(json);

                await WriteRequestData(request, data);
                using (WebResponse response = await request.GetLocalResponseAsync())
                {
                    return await response.ReadStringResponseAsync();
                }
            }
            catch (Exception)
            {
                LogHelper.Info(method + "Json失败，Url:\r\n" + requrl + "\r\njson: " + json);
                throw;
            }
        }
        /// <summary>
        /// Produces "name=value" pairs joined by "&amp;", URL-encoding both sides; a null value
        /// becomes "name=". Every key must be a string, because the foreach casts each key to
        /// string. Pair order follows the Hashtable's enumeration order, not insertion order.
        /// </summary>
        private static string ParsToString(Hashtable Pars)
        {
            StringBuilder sbPars = new StringBuilder();

            if (Pars == null || Pars.Count == 0)
            {
                return sbPars.ToString();
            }

            foreach (string varName in Pars.Keys)
            {
                if (sbPars.Length > 0)
                {
                    sbPars.Append("&");
                }
                var varStr = Pars[varName] == null ? string.Empty : Pars[varName].ToString();
                sbPars.Append(HttpUtility.UrlEncode(varName) + "=" + HttpUtility.UrlEncode(varStr));
            }
            return sbPars.ToString();
        }
        /// <summary>
        /// Settings shared by the GET, POST, JSON and download requests: default Windows
        /// credentials, 10 s to get a response, and 300 s for each stream read or write.
        /// </summary>
        private static void SetWebRequest(HttpWebRequest request)
        {
            request.Credentials = CredentialCache.DefaultCredentials;
            request.Timeout = 10000;
            request.ReadWriteTimeout = 300000;
            request.UserAgent = "Mozilla/5.0 (Windows NT 6.1; Win64; x64; rv:67.0) Gecko/20100101 Firefox/67.0";
            request.Headers["Accept-Encoding"] = "gzip,deflate";
            // Asks the server for gzip or deflate and lets HttpWebRequest decompress the reply
            // itself.
            request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
        }

        /// <summary>
        /// Extension used by the other callers to turn a response into text. It expects an
        /// HttpWebResponse, because the cast fails for any other WebResponse type.
        /// </summary>
        public static async Task<string> ReadStringResponseAsync(this WebResponse response)
        {
            var httpResponse = (HttpWebResponse)response;
            using (Stream responseStream = await httpResponse.GetLocalResponseStreamAsync())
            {
                Stream stream;
                // Chooses a decompressing wrapper from the Content-Encoding header, so that the
                // wrapper is disposed along with the response stream.
                switch (httpResponse.ContentEncoding)
                {
                    case "gzip":
                        stream = new GZipStream(responseStream, CompressionMode.Decompress);
                        break;
                    case "deflate":
                        stream = new DeflateStream(responseStream, CompressionMode.Decompress);
                        break;
                    default:
                        stream = responseStream;
                        break;
                }
                using (stream)
                using (var streamReader = new StreamReader(responseStream, string.IsNullOrEmpty(httpResponse.CharacterSet) || httpResponse.ContentType.IndexOf("charset", StringComparison.OrdinalIgnoreCase) < 0 ? Encoding.UTF8 : Encoding.GetEncoding(httpResponse.CharacterSet)))
                {
                    return await streamReader.ReadToEndAsync();
                }
            }
        }
        /// <summary>
        /// A null or empty table gives an empty byte array, so the POST request sets Content-Length
        /// to 0.
        /// </summary>
        private static byte[] EncodePars(Hashtable Pars)
        {
            if (Pars == null || Pars.Count == 0)
            {
                return Encoding.UTF8.GetBytes(string.Empty);
            }

            string encodePars = ParsToString(Pars);

            return Encoding.UTF8.GetBytes(encodePars);
        }
        /// <summary>
        /// Content-Length has to be set before the request stream is opened, and it must match the
        /// number of bytes written. The stream is disposed before the caller asks for the response.
        /// </summary>
        private static async Task WriteRequestData(HttpWebRequest request, byte[] data)
        {
            request.ContentLength = data.Length;
            using (Stream writer = await request.GetLocalRequestStreamAsync())
            {
                await writer.WriteAsync(data, 0, data.Length);
            }
        }
        /// <summary>
        /// Blocking wrapper that runs the async upload on the thread pool and waits for it. An
        /// exception thrown there, such as a missing file in File.ReadAllBytes, comes out wrapped
        /// in an AggregateException.
        /// </summary>
        public static string UploadFile(string url, string fileName)
        {
            string responseString = string.Empty;
            Task.Run(async () => responseString = await UploadFileAsync(url, fileName)).Wait();
            return responseString;
        }
        /// <summary>
        /// Reads the whole file into memory and uploads it under the form field "fileName", keeping
        /// only the file's own name as the file name.
        /// </summary>
        public static Task<string> UploadFileAsync(string url, string fileName)
        {
            var fileKey = "fileName";
            var fileName2 = Path.GetFileName(fileName);
            byte[] dataBytes = File.ReadAllBytes(fileName);
            return UploadFileAsync(url, null, fileKey, fileName2, dataBytes);
        }
        /// <summary>
        /// Uploads in-memory bytes under a generated name made of a GUID in 32-digit "N" form plus
        /// the given extension, such as ".png".
        /// </summary>
        public static Task<string> UploadFileAsync(string url, byte[] datas, string extension)
        {
            var fileKey = "fileName";
            var fileName2 = string.Format("{0:N}{1}", Guid.NewGuid(), extension);
            return UploadFileAsync(url, null, fileKey, fileName2, datas);
        }
        /// <summary>
        /// Builds the whole multipart/form-data body in memory, then sends it in a single write.
        /// This path does not call SetWebRequest; it sets the same timeouts itself. It also resets
        /// the process-wide connection limit to 200, which affects every later request in the
        /// process.
        /// </summary>
        private static async Task<string> UploadFileAsync(string url, Dictionary<string, string> dictParam, string fileKey, string fileName, byte[] dataBytes)
        {
            ServicePointManager.DefaultConnectionLimit = 200;

            Encoding encoding = Encoding.UTF8;
            var timeout = 10000;
            var readWriteTimeout = 300000;
            try
            {
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    // The boundary comes from the current clock ticks in hex. Every part starts
                    // with "--boundary\r\n", and the body ends with "\r\n--boundary--\r\n".
                    string boundary = string.Format("----{0}", DateTime.Now.Ticks.ToString("x"));
                    string formDataBoundary = string.Format("--{0}\r\n", boundary);
                    string boundaryFinish = string.Format("\r\n--{0}--\r\n", boundary);
                    byte[] formDataBoundaryBytes = encoding.GetBytes(formDataBoundary);
                    byte[] boundaryFinishBytes = encoding.GetBytes(boundaryFinish);

                    memoryStream.Write(formDataBoundaryBytes, 0, formDataBoundaryBytes.Length);


                    if (dictParam != null && dictParam.Count > 0)
                    {
                        foreach (KeyValuePair<string, string> keyVal in dictParam)
                        {
                            // Each text field is followed by the next boundary line, so the file
                            // part that comes after it starts correctly delimited.
                            string formItem = string.Format("Content-Disposition: form-data; name=\"{0}\"\r\n\r\n{1}\r\n{2}", keyVal.Key, keyVal.Value, formDataBoundary);
                            byte[] formItemBytes = encoding.GetBytes(formItem);
                            memoryStream.Write(formItemBytes, 0, formItemBytes.Length);
                        }
                    }

                    // The file part header declares the field name and file name, and a blank line
                    // separates it from the raw bytes written next.
                    string headerTemplet = string.Format("Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\nContent-Type: application/octet-stream\r\n\r\n", fileKey, fileName);
                    byte[] headerTempletBytes = encoding.GetBytes(headerTemplet);
                    memoryStream.Write(headerTempletBytes, 0, headerTempletBytes.Length);
                    memoryStream.Write(dataBytes, 0, dataBytes.Length);
                    memoryStream.Write(boundaryFinishBytes, 0, boundaryFinishBytes.Length);

                    byte[] postBytes = memoryStream.ToArray();
                    HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(new Uri(url, UriKind.RelativeOrAbsolute));
                    webRequest.Method = "POST";
                    webRequest.Timeout = timeout;
                    webRequest.ReadWriteTimeout = readWriteTimeout;
                    webRequest.ContentType = string.Format("multipart/form-data; boundary={0}", boundary);
                    webRequest.ContentLength = (long)postBytes.Length;

                    using (Stream requestStream = await webRequest.GetLocalRequestStreamAsync())
                    {
                        await requestStream.WriteAsync(postBytes, 0, postBytes.Length);
                    }
                    // The reply is always decoded as UTF-8, whatever charset the server sends.
                    using (WebResponse webResponse = await webRequest.GetLocalResponseAsync())
                    {
                        Stream responseStream = await webResponse.GetLocalResponseStreamAsync();
                        using (StreamReader reader = new StreamReader(responseStream, encoding))
                        {
                            return await reader.ReadToEndAsync();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("FS上传文件异常！", ex);
                return null;
            }
        }
        /// <summary>
        /// Returns true once the body has been written to fileName, and false if writing failed,
        /// after trying to delete the partial file. A reply without a Content-Disposition header
        /// counts as an error page: its text is thrown as an exception instead of being saved.
        /// </summary>
        public static async Task<bool> DownloadFileAsync(string url, string fileName, long startDownloadIndex = 0L, Action<long> downloadProgress = null, Func<bool> cancelFunc = null)
        {
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(new Uri(url, UriKind.RelativeOrAbsolute));
            httpWebRequest.Method = "Get";
            SetWebRequest(httpWebRequest);
            WebResponse response = await httpWebRequest.GetLocalResponseAsync();
            try
            {
                // Content-Disposition is the only sign of a file body; the header name is compared
                // case-insensitively.
                if (response.Headers.AllKeys.Contains("Content-Disposition", StringComparer.OrdinalIgnoreCase))
                {
                    try
                    {
                        var directorName = Path.GetDirectoryName(fileName);
                        // Creates the target folder first, because the FileStream opened later
                        // cannot create missing directories.
                        if (!Directory.Exists(directorName))
                        {
                            Directory.CreateDirectory(directorName);
                        }
                        await ReadDataResponseAsync(response, fileName, startDownloadIndex, downloadProgress, cancelFunc);
                        return true;
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Error("下载文件失败,url:" + url, ex);
                        try
                        {
                            // Cleanup is best effort. Failing to delete the file must not hide the
                            // original failure, so it is ignored.
                            if (File.Exists(fileName)) File.Delete(fileName);
                        }
                        catch (Exception)
                        {
                        }
                        return false;
                    }
                }
                else
                {
                    var responseString = await response.ReadStringResponseAsync();
                    throw new Exception("下载文件失败，url:" + url + "\r\n结果：" + responseString);
                }
            }
            finally
            {
                // The response is disposed on every path, including the thrown error-page case.
                response?.Dispose();
            }
        }

        /// <summary>
        /// Copies the response body into fileName in 10 KB chunks, reporting the running byte count
        /// after each chunk. A true result from cancelFunc stops the copy and leaves the file as
        /// written so far.
        /// </summary>
        private static async Task ReadDataResponseAsync(WebResponse response, string fileName, long startDownloadIndex, Action<long> downloadProgress, Func<bool> cancelFunc)
        {
            using (Stream stream = await response.GetLocalResponseStreamAsync())
            {
                if (cancelFunc?.Invoke() == true) return;
                // A resume offset only applies to a seekable stream. Otherwise downloadSize starts
                // at 0 and the file is rewritten from the beginning.
                if (stream.CanSeek) stream.Seek(startDownloadIndex, SeekOrigin.Begin);//从指定位置开始读取
                byte[] bufferBytes = new byte[10240];//每次读取大小
                int readCount = 0;//实际读取的大小
                long downloadSize = stream.CanSeek ? startDownloadIndex : 0L;//已下载的数据大小
                downloadProgress?.Invoke(downloadSize);
                using (FileStream fs = new FileStream(fileName, FileMode.OpenOrCreate, FileAccess.Write))
                {
                    // Truncates the file to the resume point and writes from there. For example,
                    // with startDownloadIndex 5000 on a seekable stream, bytes past 5000 are
                    // dropped, progress first reports 5000, and new data is appended from offset
                    // 5000.
                    fs.SetLength(downloadSize);
                    fs.Position = downloadSize;
                    while ((readCount = await stream.ReadAsync(bufferBytes, 0, bufferBytes.Length)) > 0)
                    {
                        await fs.WriteAsync(bufferBytes, 0, readCount);
                        downloadSize += readCount;
                        downloadProgress?.Invoke(downloadSize);
                        // Yields between chunks before checking for cancellation.
                        await Task.Delay(0);
                        if (cancelFunc?.Invoke() == true) return;
                    }
                    Array.Clear(bufferBytes, 0, bufferBytes.Length);
                }
            }
        }

        /// <summary>
        /// Thin wrappers that let every request path call the async APIs through one name. The
        /// response stream is fetched on the thread pool because GetResponseStream is synchronous.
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
            return Task.Run<Stream>(new Func<Stream>(response.GetResponseStream));
        }

        /// <summary>
        /// Synchronous request with a 5 s timeout that does not follow redirects. The body is
        /// always encoded as UTF-8, while the encoding argument, UTF-8 by default, only decodes the
        /// reply. Null data sends Content-Length 0.
        /// </summary>
        public static string HttpRequest(string url, string data, string method = "PUT", string contentType = "application/json", Encoding encoding = null)
        {
            byte[] bytes = data == null ? null : Encoding.GetEncoding("UTF-8").GetBytes(data);
            if (encoding == null)
            {
                encoding = Encoding.UTF8;
            }
            HttpWebRequest httpRequest = (HttpWebRequest)WebRequest.Create(url);
            httpRequest.Method = method;
            httpRequest.Timeout = 5000;
            httpRequest.AllowAutoRedirect = false;
            if (!string.IsNullOrEmpty(contentType))
            {
                httpRequest.ContentType = contentType;
            }
            if (url.StartsWith("https", StringComparison.OrdinalIgnoreCase))
            {
                // Sets the same certificate callback that the static constructor installs, again
                // process-wide.
                ServicePointManager.ServerCertificateValidationCallback = CheckValidationResult;
            }
            string result = null;
            try
            {
                if (bytes != null)
                {
                    httpRequest.ContentLength = bytes.Length;
                    var requestStream = httpRequest.GetRequestStream();
                    requestStream.Write(bytes, 0, bytes.Length);
                    requestStream.Close();
                }
                else
                {
                    httpRequest.ContentLength = 0;
                }

                using (HttpWebResponse httpResponse = (HttpWebResponse)httpRequest.GetResponse())
                {
                    Stream stream = httpResponse.GetResponseStream();
                    var data1 = ReadFully(stream);
                    stream.Close();
                    result = encoding.GetString(data1);
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                httpRequest = null;
            }
            return result;
        }
        /// <summary>
        /// Reads the stream to its end in 512-byte chunks and returns every byte collected. It
        /// stops as soon as Read returns 0 or less.
        /// </summary>
        public static byte[] ReadFully(Stream stream)
        {
            byte[] buffer = new byte[512];
            using (MemoryStream ms = new MemoryStream())
            {
                while (true)
                {
                    int read = stream.Read(buffer, 0, buffer.Length);
                    if (read <= 0)
                        return ms.ToArray();
                    ms.Write(buffer, 0, read);
                }
            }
        }
    }
}
