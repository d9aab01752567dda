/*
 * Keeps the token in a shared LoginInfo current by logging in again with the stored user id every
 * ten minutes on a background loop. StartRefresh launches the loop once. Stop clears the flag, and
 * the loop ends after its current wait. Readers of LoginInfo.Param.Token, such as
 * ServiceClientToken, pick up each new token on their next read.
 */
using System;
using System.Collections;
using System.Threading.Tasks;
using CourseDesign.Common;
using CourseDesign.Common.Json;
using CourseDesign.IService;
using CourseDesign.Model;
using CourseDesign.Model.JsonBase;
using Log.Common;

namespace ServiceWeb
{
    public class RefreshToken
    {
        private readonly LoginInfo _loginInfo;
        private readonly IConfigService _configService;
        private readonly ILog log;
        private bool _isStart;

        public RefreshToken(LoginInfo loginInfo, IConfigService configService, ILog log)
        {
            this._loginInfo = loginInfo;
            _configService = configService;
            this.log = log;
        }

        [Obsolete("取消token自动刷新功能")]
        public void StartRefresh()
        {
            if (_isStart)
            {
                return;
            }

            _isStart = true;
            // LongRunning asks for a dedicated thread. The _isStart guard above stops a second
            // call from starting another loop.
            Task.Factory.StartNew(Refresh, TaskCreationOptions.LongRunning);
        }

        private async Task Refresh()
        {
            // _isStart is false will quit.
            while (_isStart)
            {
                string token = await GetToken();
                if (token != null)
                {
                    // A failed refresh returns null and leaves the previous token in place.
                    _loginInfo.Param.Token = token;
                }

                // Snapshot taken before the 600000 ms (ten minute) wait. A Stop after the snapshot
                // is caught by the while check instead, so either way the loop ends within one
                // wait and fetches no further token.
                var isStart = _isStart;
                await Task.Delay(600000);

                if (!isStart)
                {
                    break;
                }
            }
        }

        public void Stop()
        {
            _isStart = false;
        }

        private async Task<string> GetToken()
        {
            try
            {
                Hashtable hashtable = new Hashtable();
                // The user id is sent MD5-encoded as uId; the other two values are fixed.
                hashtable["uId"] = EncryptHelper.Md5Encode(_loginInfo.Param.UserInfo.Id);
                hashtable["idEntity"] = 2;
                hashtable["isChangeOrg"] = false;

                var tokenStr = await WebRequestHelper.GetWebService(_configService.GetConfig().ServiceUrl, "login/token-id-login", hashtable);
                var json = tokenStr.JsonFromString<Json_ResponseResultBase<LoginResultParam>>();
                // Any failure, including a reply without Result, is logged and becomes null.
                return json.Result.Token;
            }
            catch (Exception ex)
            {
                log.Error(ex, true);
                return null;
            }
        }
    }
}
