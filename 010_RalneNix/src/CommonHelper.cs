using System;
using System.Collections.Generic;
using Autofac;
using Common.ServiceLocator;
using MicroLecturerLive.IServices;

namespace RalneNix
{
    public static class CommonHelper
    {
        /// <summary>
        /// H5页面地址（程序配置）
        /// </summary>
        public static string H5Url => AutofacLocator.Current.Resolve<IConfigService>().GetConfig().H5Url;

        /// <summary>
        /// 选项：count个从A开始的字母
        /// </summary>
        public static List<string> GetAnserOptionByCount(int count)
        {
            var options = new List<string>();
            for (int i = 0; i < count; i++)
            {
                options.Add(((char)('A' + i)).ToString());
            }
            return options;
        }

        /// <summary>
        /// 秒数转为 时:分:秒
        /// </summary>
        public static string SecToHMS(int sec)
        {
            return TimeSpan.FromSeconds(Math.Max(sec, 0)).ToString(@"hh\:mm\:ss");
        }
    }

    public static class MessengTokenOfQaUI
    {
        /// <summary>
        /// 问答状态窗口：提交人数变化
        /// </summary>
        public const string ShowQaStatusNumberChange = "ShowQaStatusNumberChange";
    }

    /// <summary>
    /// 打开课程设计：由打开问答的程序（白板）设置OpenAction
    /// </summary>
    public class CourseDesignOpenHelper
    {
        public static Action OpenAction { get; set; }

        public void Open()
        {
            OpenAction?.Invoke();
        }
    }
}
