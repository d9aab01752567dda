/*
 * Creates the status bodies sent in replies. Every helper goes through CreateStatusInfo, which
 * uses the new() constraint to build StatusInfo or any subclass with a parameterless constructor
 * and sets only Status and Message.
 */
using MobileControl.Enum;
using MobileControl.Model;

namespace MobileControl.Extensions
{
    internal static class StatusInfoExtensions
    {
        /// <summary>
        /// 创建成功状态
        /// </summary>
        /// <returns></returns>
        public static StatusInfo CreateSuccessStatusInfo()
        {
            // A success status carries no message, so Message stays null.
            return CreateStatusInfo<StatusInfo>(StatusType.Success);
        }

        /// <summary>
        /// 创建成功状态
        /// </summary>
        /// <typeparam name="T">继承自StatusInfo</typeparam>
        /// <returns></returns>
        public static T CreateSuccessStatusInfo<T>() where T : StatusInfo, new()
        {
            return CreateStatusInfo<T>(StatusType.Success);
        }

        /// <summary>
        /// 创建错误状态
        /// </summary>
        /// <returns></returns>
        public static StatusInfo CreateErrorStatusInfo(string errorMessage =null)
        {
            // errorMessage may be null, which gives an error status with no text.
            return CreateStatusInfo<StatusInfo>(StatusType.Error,errorMessage);
        }

        /// <summary>
        /// 返回一个错误的状态
        /// </summary>
        /// <param name="errorMessage"></param>
        /// <typeparam name="T">继承自StatusInfo</typeparam>
        /// <returns></returns>
        public static T CreateErrorStatusInfo<T>(string errorMessage = null) where T : StatusInfo, new()
        {
            return CreateStatusInfo<T>( StatusType.Error, errorMessage);
        }

        /// <summary>
        /// 创建状态信息
        /// </summary>
        /// <param name="status"></param>
        /// <param name="message"></param>
        /// <typeparam name="T">继承自StatusInfo</typeparam>
        /// <returns></returns>
        public static T CreateStatusInfo<T>(StatusType status, string message = null) where T : StatusInfo, new()
        {
            return new T
            {
                Status = (int)status,
                Type = status,
                Message = message
            };
        }
    }
}
