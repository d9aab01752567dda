/*
 * Keeps per-panel usage records in a JSON file and decides whether a panel counts as used. The
 * file holds a list of PanelUsedInfo entries, looked up by PanelType. A panel seen for the first
 * time gets an entry whose join time is the current time. Subclasses supply the file path and the
 * rule that turns the first-use and join times into the used flag. TimeLimitService uses one
 * shared file and counts only the days since joining. UserAndTimeLimitService keeps one file per
 * logged-in user and also treats any recorded first use as used.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Common.CommonLibrary.Extensions;
using SolreVia.Common;
using SolreVia.Model;

namespace SolreVia.ViewModel.PanelModel.UsedCalcService
{
    /// <summary>
    /// 计算使用的 服务 基类
    /// </summary>
    public abstract class AbstractUsedService
    {
        /// <summary>
        /// 获取配置文件路径
        /// </summary>
        /// <returns></returns>
        protected abstract string GetConfigPath();

        /// <summary>
        /// 获取是否满足计算已使用
        /// </summary>
        /// <param name="firstUsedTime"></param>
        /// <param name="joinTime"></param>
        /// <returns></returns>
        protected abstract bool GetIsUsed(DateTime? firstUsedTime, DateTime joinTime);

        /// <summary>
        /// 读取已安装记录
        /// </summary>
        /// <param name="panelType"></param>
        /// <param name="firstUsedTime"></param>
        /// <param name="isUsed"></param>
        /// <returns></returns>
        public bool TryReadPanelIsUsed(PanelType panelType, out DateTime? firstUsedTime,
            out bool isUsed)
        {
            try
            {
                var path = GetConfigPath();
                // When deserialising yields null, the method starts from an empty list, so the
                // entry added below becomes the file's first record.
                var panelInfos = path.JsonDeserializeObjectFromFile<List<PanelUsedInfo>>() ?? new List<PanelUsedInfo>();

                var save = false;
                // FirstOrDefault takes the first entry for this panel type; any later duplicate
                // entry for the same type is ignored.
                var info = panelInfos.FirstOrDefault(m => m.PanelType == panelType);
                if (info == null)
                {
                    info = new PanelUsedInfo
                    {
                        PanelType = panelType,
                        JoinTime = DateTime.Now
                    };
                    panelInfos.Add(info);
                    // The file is rewritten only when an entry was added; reading an existing
                    // entry leaves the file untouched.
                    save = true;
                }

                firstUsedTime = info.FirstUsedTime;
                // The used flag is worked out on each read by applying the subclass rule to the
                // stored times.
                isUsed = GetIsUsed(firstUsedTime, info.JoinTime);

                if (save)
                {
                    panelInfos.JsonSerializeObjectToFile(path);
                }

                return true;
            }
            catch (Exception e)
            {
                // Any exception, from the path, the read, the rule or the write, is logged and
                // reported as false, with no first-use time and not used.
                LogHelper.Error(e);
                firstUsedTime = null;
                isUsed = false;
                return false;
            }
        }

        /// <summary>
        /// 保存已安装
        /// </summary>
        /// <param name="panelType"></param>
        /// <param name="info"></param>
        /// <returns></returns>
        public bool SavePanelUsed(PanelType panelType, out PanelUsedInfo info)
        {
            try
            {
                var path = GetConfigPath();
                var panelInfos = path.JsonDeserializeObjectFromFile<List<PanelUsedInfo>>() ?? new List<PanelUsedInfo>();

                var model = panelInfos.FirstOrDefault(m => m.PanelType == panelType);
                if (model == null)
                {
                    model = new PanelUsedInfo
                    {
                        PanelType = panelType,
                        JoinTime = DateTime.Now
                    };
                    panelInfos.Add(model);
                }

                // Overwrites any earlier first-use time with now, so calling this again moves the
                // first use later. The join time of an existing entry is kept.
                model.FirstUsedTime = DateTime.Now;
                panelInfos.JsonSerializeObjectToFile(path);
                // The caller receives the entry that was just written, carrying its new
                // FirstUsedTime and its JoinTime.
                info = model;

                return true;
            }
            catch (Exception e)
            {
                LogHelper.Error(e);
                info = null;
                return false;
            }
        }
    }

    /// <summary>
    /// 仅计算时间管理
    /// </summary>
    public class TimeLimitService : AbstractUsedService
    {
        /// <summary>
        /// 配置路径
        /// </summary>
        private readonly string _panelUsedConfigPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            @"ElleTia\MicroLecturer\SolreVia\PanelUsed",
            "allUser.json");

        public TimeLimitService(long maxDays)
        {
            _maxDays = maxDays;
        }

        private readonly long _maxDays;

        /// <summary>
        /// 获取配置文件路径
        /// </summary>
        /// <returns></returns>
        protected override string GetConfigPath()
        {
            return _panelUsedConfigPath;
        }

        /// <summary>
        /// 获取是否满足计算已使用
        /// </summary>
        /// <param name="firstUsedTime"></param>
        /// <param name="joinTime"></param>
        /// <returns></returns>
        protected override bool GetIsUsed(DateTime? firstUsedTime, DateTime joinTime)
        {
            // firstUsedTime is ignored. With maxDays 30, a panel joined 30.5 days ago gives 30.5 >
            // 30 and counts as used; at exactly 30 days it does not.
            return DateTime.Now.Subtract(joinTime).TotalDays > _maxDays;
        }
    }

    /// <summary>
    /// 按照用户及时间管理
    /// </summary>
    public class UserAndTimeLimitService : AbstractUsedService
    {
        public UserAndTimeLimitService(long maxDays)
        {
            _maxDays = maxDays;
        }

        private readonly long _maxDays;

        /// <summary>
        /// 获取配置文件路径
        /// </summary>
        /// <returns></returns>
        protected override string GetConfigPath()
        {
            return GetUsedConfigFilePathByUser();
        }

        /// <summary>
        /// 获取是否满足计算已使用
        /// </summary>
        /// <param name="firstUsedTime"></param>
        /// <param name="joinTime"></param>
        /// <returns></returns>
        protected override bool GetIsUsed(DateTime? firstUsedTime, DateTime joinTime)
        {
            // Any recorded first use makes the panel used regardless of age; otherwise the same
            // day limit as TimeLimitService applies.
            if (firstUsedTime.HasValue)
            {
                return true;
            }

            return DateTime.Now.Subtract(joinTime).TotalDays > _maxDays;
        }

        /// <summary>
        /// 按用户记录配置文件
        /// </summary>
        /// <returns></returns>
        private string GetUsedConfigFilePathByUser()
        {
            // Same folder as the shared file, but one file per user id, so each user's records are
            // kept apart.
            return Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                @"ElleTia\MicroLecturer\SolreVia\PanelUsed",
                GetUserId() + ".json");
        }

        private string GetUserId()
        {
            // If LoginParam or UserInfo is null, the exception is raised inside the calling base
            // method's try block, which logs it and returns false.
            return Constant.LoginParam.UserInfo.Id;
        }
    }
}
