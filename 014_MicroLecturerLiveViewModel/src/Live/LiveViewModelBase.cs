/*
 * Base for the live view models: it keeps the room info and the user's presenter and spokesman
 * roles. It also provides helpers that read the logged-in user and a server-calibrated clock from
 * the Autofac container.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Common.Log;
using Common.IM.Model;
using Common.Model.Login;
using Common.Mvvm;
using Common.ServiceLocator;
using Common.ServiceWeb;
using MicroLecturerLive.IServices;
using MicroLecturerLive.Models.Enums;
using MicroLecturerLive.Models.Live;

namespace MicroLecturerLive.ViewModel
{
    /// <summary>
    /// 直播视图模型基类：直播信息、当前用户与其身份（主讲人/发言人）
    /// </summary>
    public class LiveViewModelBase : VModelBase
    {
        public LiveInfo LiveInfo { get; set; }

        public IMConfigInfo ImConfigInfo { get; set; }

        /// <summary>主讲人</summary>
        public bool IsPresenter { get; set; }

        private bool _isSpokesman;
        /// <summary>发言人</summary>
        public bool IsSpokesman
        {
            get => _isSpokesman;
            set => Set(ref _isSpokesman, value);
        }

        /// <summary>已进入房间</summary>
        public bool IsEnterRoom { get; set; }

        public LiveType LiveType { get; set; }

        public LiveStatusEnum LiveStatusEnum { get; set; }

        /// <summary>由 IM 账号取用户名</summary>
        public Func<string, string> GetUserNameAction { get; set; }

        /// <summary>
        /// LoginInfo is resolved from the container on every access, so it follows whatever
        /// LoginInfo is registered at that moment.
        /// </summary>
        private static LoginInfo LoginInfo => AutofacLocator.Current.Resolve<LoginInfo>();

        public string GetIMUserId() => LoginInfo.GetIMId();

        public string GetUserName() => LoginInfo.GetUserName();

        /// <summary>
        /// Falls back to the IM id itself when no lookup is set or the lookup returns null.
        /// </summary>
        public string GetUserNameByUserId(string userId) => GetUserNameAction?.Invoke(userId) ?? userId;

        public DateTime GetSystemDateTime() => AutofacLocator.Current.Resolve<SystemTimeService>().GetSystemDateTime();

        /// <summary>
        /// 按服务器应答的时间（Date）校准系统时间
        /// </summary>
        public async Task UpdateSystemDateTime()
        {
            try
            {
                // A HEAD request to the configured service URL is enough, because only the
                // response's Date header is read.
                var url = AutofacLocator.Current.Resolve<IConfigService>().GetConfig().ServiceUrl;
                using (var client = new HttpClient())
                using (var response = await client.SendAsync(new HttpRequestMessage(HttpMethod.Head, url)))
                {
                    // Without a Date header the system time is left as it was; the header's offset
                    // time is converted to local time before it is stored.
                    if (response.Headers.Date is DateTimeOffset date)
                        AutofacLocator.Current.Resolve<SystemTimeService>().SetSystemDateTime(date.LocalDateTime);
                }
            }
            catch (Exception ex)
            {
                // Every failure, from the config lookup to network errors, is logged and
                // swallowed, so callers never see an exception from this method.
                ComLogHelper.Error("获取服务器时间失败", ex);
            }
        }

        /// <summary>
        /// Virtual so derived view models can add their own handling when the role changes.
        /// </summary>
        public virtual void SetSpokesmanStatus(bool isSpokesman) => IsSpokesman = isSpokesman;

        /// <summary>本人设为发言人</summary>
        public void SetSpokesman() => SetSpokesmanStatus(true);
    }
}
