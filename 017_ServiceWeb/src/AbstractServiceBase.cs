/*
 * Wraps the service's HTTP calls so each request carries a version and an access token, retries
 * once when the server rejects the token, and turns the reply text into a typed response object.
 * The four public verbs differ only in the WebRequestHelper call they pass to GetResult as a
 * delegate that takes the parameter table. GetResult runs that delegate through CheckTokenIsValid.
 * If the failure was a 401 with the invalid-token body, it rebuilds the parameters and calls once
 * more. Failures caught there come back as a T whose Status is InnerError. Subclasses supply the
 * base address and the token.
 */
using System;
using System.Collections;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using CourseDesign.Common;
using CourseDesign.Common.Json;
using CourseDesign.Model;
using CourseDesign.Model.JsonBase;
using Log.Common;

namespace ServiceWeb
{
    public abstract class AbstractServiceBase
    {
        private readonly string _tokenCacheKey;
        /// <summary>
        /// Sent as the version parameter on every request built by GetSubmitBaseParams.
        /// </summary>
        private static readonly string _version = "V1.0";

        /// <summary>
        /// Base URL that the method name is appended to. ServiceClientToken reads it from
        /// configuration on each access.
        /// </summary>
        protected abstract string _address { get; }
        /// <summary>
        /// Called again for every request attempt, so the retry after a token rejection uses
        /// whatever token the subclass returns at that moment.
        /// </summary>
        public abstract string GetToken();

        public AbstractServiceBase()
        {
            _tokenCacheKey = string.Format("Token_{0:N}", Guid.NewGuid());
        }

        public string GetAddress()
        {
            return _address;
        }

        protected void ClearToken()
        {
        }

        /// <summary>
        /// Starts each request from a fresh table. A null or empty token throws
        /// ArgumentNullException, which GetResult catches and turns into an InnerError response.
        /// </summary>
        private Hashtable GetSubmitBaseParams()
        {
            var token = GetToken();
            if (string.IsNullOrEmpty(token))
            {
                throw new ArgumentNullException("获取token失败");
            }

            Hashtable ht = new Hashtable()
                    {
                    { "version", _version },
                    { "access_token", token }
                    };

            return ht;
        }

        /// <summary>
        /// GET: the merged parameters go into the query string.
        /// </summary>
        public async Task<T> GetWebService<T>(string method, Hashtable tableParam = null, Func<string, string> func = null)
            where T : Json_ResponseBase, new()
        {
            return await GetResult<T>(table => WebRequestHelper.GetWebService(_address, method, table), func, tableParam);
        }

        /// <summary>
        /// POST with the merged parameters form-encoded in the body.
        /// </summary>
        public async Task<T> PostWebService<T>(string method, Hashtable tableParam = null, Func<string, string> func = null)
            where T : Json_ResponseBase, new()
        {
            return await GetResult<T>(table => WebRequestHelper.QueryStrPostWebService(_address, method, table), func, tableParam);
        }

        /// <summary>
        /// The JSON text is the body, while the token and the other parameters travel in the query
        /// string.
        /// </summary>
        public async Task<T> PostJsonWebService<T>(string method, string jsonStr, Hashtable tableParam = null, Func<string, string> func = null)
            where T : Json_ResponseBase, new()
        {
            return await GetResult<T>(table => WebRequestHelper.PostJsonWebServiceAsync(_address, method, jsonStr, table), func, tableParam);
        }

        public async Task<T> PutJsonWebService<T>(string method, string jsonStr, Hashtable tableParam = null, Func<string, string> func = null)
            where T : Json_ResponseBase, new()
        {
            return await GetResult<T>(table => WebRequestHelper.PutJsonWebServiceAsync(_address, method, jsonStr, table), func, tableParam);
        }

        /// <summary>
        /// funGet receives the merged parameter table and returns the raw reply text. func, when
        /// given, rewrites that text before it is deserialized.
        /// </summary>
        private async Task<T> GetResult<T>(Func<Hashtable, Task<string>> funGet, Func<string, string> func, Hashtable tableParam = null)
            where T : Json_ResponseBase, new()
        {
            try
            {
                string result = null;

                // On success the callback stores the text in result and this returns true. It
                // returns false only for a 401 with the invalid-token body; the retry then calls
                // GetParam again, so the token is re-read. A failure of the retry is not checked
                // again and goes to the catch blocks.
                if (!await CheckTokenIsValid(() => funGet(GetParam(tableParam)), str => { result = str; }))
                {
                    ClearToken();
                    var res = await funGet(GetParam(tableParam));
                    result = res;
                }

                if (func != null)
                {
                    result = func(result);
                }
                // A reply that deserializes but carries a non-success Status is logged raw and
                // still returned.
                var json = result.JsonFromString<T>();

                if (json.Status != ResponseStatus.Success)
                {
                    LogHelper.Info(result);
                }
                return json;
            }
            catch (WebException ex)
            {
                return await HandWebException<T>(ex);
            }
            catch (Exception ex)
            {
                return HandException<T>(ex);
            }
        }

        /// <summary>
        /// Logs the full exception and gives the caller only a generic network message.
        /// </summary>
        private T HandException<T>(Exception ex) where T : Json_ResponseBase, new()
        {
            LogHelper.Error(ex, true);
            T t = new T()
            {
                Message = "网络异常，请检查网络设置",
                Status = ResponseStatus.InnerError
            };
            return t;
        }

        private async Task<T> HandWebException<T>(WebException ex) where T : Json_ResponseBase, new()
        {
            string msg;
            // A response exists when the server answered with an error status. Transport failures
            // with no reply leave it null and use the exception's own message.
            if (ex.Response != null)
            {
                var httpException = (HttpWebResponse)ex.Response;
                var statusCode = (int)httpException.StatusCode;
                // 408 is tested before the 4xx range: 404 gets the invalid-request message, and
                // 503 gets the retry message.
                if (statusCode == 408)
                {
                    msg = "请求超时，请重试";
                }
                else if (statusCode >= 400 && statusCode < 500)
                {
                    msg = "无效请求";
                }
                else if (statusCode >= 500)
                {
                    msg = "操作失败，请重试";
                }
                else
                {
                    msg = "操作失败，请重试";
                }
                // Logs the error body, which the caller never sees.
                await LogErrorInfo(httpException);
            }
            else
            {
                msg = ex.Message;
            }

            T t = new T()
            {
                Message = msg,
                Status = ResponseStatus.InnerError
            };
            return t;
        }

        /// <summary>
        /// Runs one request and hands its text to resultAction. The bare throw statements rethrow
        /// every other failure with its original stack.
        /// </summary>
        private async Task<bool> CheckTokenIsValid(Func<Task<string>> funGet, Action<string> resultAction)
        {
            try
            {
                var status = await funGet();
                resultAction(status);
                return true;
            }
            catch (WebException exception)
            {
                // 异常情况
                var httpException = exception.Response as HttpWebResponse;
                if (httpException == null)
                {
                    throw;
                }

                // 返回了401
                if (httpException.StatusCode != HttpStatusCode.Unauthorized)
                {
                    throw;
                }

                // 判断返回类型是否为token失效
                var resultStr = await httpException.ReadStringResponseAsync();
                // A 401 whose body does not match is rethrown like any other error.
                if (CheckResultIsInValidToken(resultStr))
                {
                    return false;
                }

                throw;
            }
        }

        /// <summary>
        /// Whole-text, case-insensitive match. {"invalid_token":"error","msg":"expired"} matches,
        /// while added spaces, reordered keys or extra fields do not. Null or empty text counts as
        /// no match.
        /// </summary>
        private static bool CheckResultIsInValidToken(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return false;
            }

            return Regex.IsMatch(str, "^{\"invalid_token\":\"error\",\"msg\":\".*\"}$", RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Base entries go in first and the caller's entries overwrite same-named keys. For
        /// example, {access_token: x, page: 1} yields version V1.0, access_token x, page 1.
        /// </summary>
        private Hashtable GetParam(Hashtable tableParam)
        {
            var submitParams = GetSubmitBaseParams();
            if (tableParam != null)
            {
                foreach (DictionaryEntry de in tableParam)
                {
                    submitParams[de.Key] = de.Value;
                }
            }

            return submitParams;
        }

        /// <summary>
        /// Failures while reading or logging the body are logged and swallowed, so they do not
        /// replace the web error being handled.
        /// </summary>
        private static async Task LogErrorInfo(HttpWebResponse response)
        {
            try
            {
                var str = await response.ReadStringResponseAsync();
                LogHelper.Info(str);
            }
            catch (Exception ex)
            {
                // 未知异常
                LogHelper.Error(ex, true);
            }
        }
    }
}
