/*
 * Turns a login result into the current WebCatUser and applies it to the application's shared
 * state. InitUserInfo builds the user, adds it to Constant.Login_UserList and downloads the avatar
 * through SetImg. It then writes identity fields to the ini file, notifies and shows the
 * micro-lecturer, creates a per-user ink folder, replaces Constant.ListUserOrg with the login's
 * organisations, refreshes the disk view when one exists and registers analytics properties. The
 * static helpers register or clear analytics super-properties and return early when no analytics
 * instance is available.
 */
using Autofac;
using Common.CommonLibrary.Extensions;
using Common.Model.Login;
using Common.ServiceLocator;
using SensorsAnalyticsYN;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SolreVia.Common;
using SolreVia.Enum;
using SolreVia.Services.IServices;

namespace SolreVia.Server
{
    public class UserLoginServer
    {
        public async Task<WebCatUser> InitUserInfo(LoginResultParam param)
        {
            // SetUserInfo also writes a default image URL into param.UserInfo when it has none, so
            // the SetImg call below then downloads that default.
            var model = SetUserInfo(param.UserInfo);

            Constant.Login_UserList.Add(model);
            //图片本地化
            model.HeadImagePath = await SetImg(param.UserInfo.ImagePath);

            OperateIniFile.WriteIniData("UserLogin", "Uid", model.UserId, Constant.iniFile);

            OperateIniFile.WriteIniData("UserLogin", "HeadImagePath", model.HeadImagePath, Constant.iniFile);
            OperateIniFile.WriteIniData("UserLogin", "UserOccupationType", model.UserOccupationType.ToString(), Constant.iniFile);
            OperateIniFile.WriteIniData("UserLogin", "UserName", model.UserName.ToString(), Constant.iniFile);

            //微课登录成功通知微课
            MciroLecturerControlServer mciroLecturerControlServer = new MciroLecturerControlServer();
            mciroLecturerControlServer.NoteMicroLecturer();
            AutofacLocator.Current.Resolve<MicroLecturerServer>().ShowMicroLecturer((int)MicroLecturerButtonType.BPMinitButton);

            // 定义每个登陆用户的绘制路径
            Constant.webcatUserPath = $@"{Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)}\YNSoft\MicroLecturer\WhitePanelInk\{model.UnionId}";
            if (!Directory.Exists(Constant.webcatUserPath))
            {
                Directory.CreateDirectory(Constant.webcatUserPath);
            }

            // Clearing before AddRange makes the shared organisation list hold exactly this
            // login's organisations.
            Constant.ListUserOrg.Clear();

            Constant.ListUserOrg.AddRange(param.OrgList);

            if (Constant.myDiskServer != null)
            {
                // 登录成功之后刷新多媒体资料
                Constant.myDiskServer.LoadCloadDiskFile();
            }

            SetDataAnalytics(model, param);

            return model;
        }

        /// <summary>
        /// Registers sn as the tordenexPlatformSn super-property; a null or empty sn, or a missing
        /// analytics instance, does nothing.
        /// </summary>
        public static void SetDataAnalyticsSn(string sn)
        {
            if (sn.IsNullOrEmpty())
            {
                return;
            }

            var analytics = YNDataAnalyticsLocator.Current;
            if (analytics == null)
            {
                return;
            }

            var super = new Dictionary<string, object>();
            super.Add("tordenexPlatformSn", sn);
            analytics.RegisterSuperPropperties(super);
        }


        /// <summary>
        /// Logs out of analytics and re-registers the organisation and super-properties with null
        /// values, replacing those from the last login; the run type is still set to true.
        /// </summary>
        public static void DataAnalyticsLogout()
        {
            var analytics = YNDataAnalyticsLocator.Current;
            if (analytics == null)
            {
                return;
            }
            analytics.Logout();
            RegisterDataAnalytics(analytics, default, default, default, default);

        }

        static void RegisterDataAnalytics(YNDataAnalytics analytics, string orgCodeStrs, string orgNameStrs,
            string businessPartyCodeStrs, string fromBussionCode)
        {
            analytics.RegisterOrgCode(orgCodeStrs, orgNameStrs);

            // 用户登录成功都算进入微课模式
            analytics.RegisterRunType(true);
            var super = new Dictionary<string, object>();
            super.Add("fromBussionCode", fromBussionCode);
            super.Add("thirdBusinessOrgCode", businessPartyCodeStrs);
            analytics.RegisterSuperPropperties(super);
        }

        /// <summary>
        /// Builds comma-joined lists with the default organisation first, followed by every listed
        /// organisation. An organisation that is both appears twice: default A with list A, B gives
        /// "A,A,B". Business-party codes come only from organisations with IsDrareren set and a
        /// non-empty code, and the default organisation's FromCode is passed as fromBussionCode.
        /// </summary>
        private void SetDataAnalytics(WebCatUser model, LoginResultParam param)
        {
            var analytics = YNDataAnalyticsLocator.Current;
            if (analytics == null)
            {
                return;
            }
            analytics.RegisterUserId(model.UserId);
            var orgStr = new List<string>();
            var orgNameStr = new List<string>();
            var businessPartyCode = new List<string>();
            if (param.DefaultOrg != null)
            {
                orgStr.Add(param.DefaultOrg.Id);
                orgNameStr.Add(param.DefaultOrg.OrgName);
            }

            if (param.OrgList?.Any() ?? false)
            {
                foreach (var item in param.OrgList)
                {
                    orgStr.Add(item.Id);
                    orgNameStr.Add(item.OrgName ?? string.Empty);
                    if (item.IsDrareren && !string.IsNullOrEmpty(item.BusinessPartyCode))
                    {
                        businessPartyCode.Add(item.BusinessPartyCode);
                    }
                }
            }
            var orgCodeStr = string.Join(",", orgStr);
            var orgNameStrs = string.Join(",", orgNameStr);
            var businessPartyCodeStrs = string.Join(",", businessPartyCode);
            RegisterDataAnalytics(analytics, orgCodeStr, orgNameStrs, businessPartyCodeStrs, param.DefaultOrg?.FromCode);
        }

        /// <summary>
        /// Builds a WebCatUser with id, display name, nickname and a visible hand image; it also
        /// mutates userInfo through InitUserImagePath.
        /// </summary>
        WebCatUser SetUserInfo(UserInfo userInfo)
        {
            WebCatUser model = new WebCatUser
            {
                UserId = userInfo.Id
            };

            InitUserImagePath(userInfo);

            model.UserName = GetUserName(userInfo);
            model.NickName = userInfo.NickName;
            model.HandImageVisbil = System.Windows.Visibility.Visible;
            model.UserOccupationType = userInfo.IdEntityList?.Exists(m => m == (int)Occupation.Teacher || m == (int)Occupation.QuestionPanel) ?? false
                ? Occupation.GeneralUser : Occupation.Teacher;
            return model;
        }

        void InitUserImagePath(UserInfo userInfo)
        {
            if (!string.IsNullOrEmpty(userInfo.ImagePath))
            {
                return;
            }
            userInfo.ImagePath = "https://assets.example/default/image/default_header_image.jpg";
        }

        /// <summary>
        /// The display name falls back from Name to NickName to PhoneNumber, and finally to an
        /// empty string.
        /// </summary>
        string GetUserName(UserInfo userInfo)
        {
            if (!string.IsNullOrEmpty(userInfo.Name))
            {
                return userInfo.Name;
            }

            if (!string.IsNullOrEmpty(userInfo.NickName))
            {
                return userInfo.NickName;
            }

            if (!string.IsNullOrEmpty(userInfo.PhoneNumber))
            {
                return userInfo.PhoneNumber;
            }
            return string.Empty;
        }

        /// <summary>
        /// Downloads picUrl into a new GUID-named subfolder as hand.png and returns that path;
        /// returns null for an empty URL or a failed download.
        /// </summary>
        public async Task<string> SetImg(string picUrl)
        {
            if (string.IsNullOrEmpty(picUrl))
            {
                return null;
            }

            var path = Path.Combine(Constant.designInkPath, Guid.NewGuid().ToString(), "hand.png");
            if (await global::Common.ServiceWeb.WebRequestHelper.DownloadFile(picUrl, path))
            {
                return path;
            }

            return null;
        }
    }
}
