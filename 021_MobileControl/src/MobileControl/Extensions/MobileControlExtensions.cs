/*
 * Builds and sends the desktop side's control messages. A MobileControlDataInfo, stamped with the
 * Windows platform as sender and the given platform as receiver, is wrapped in a custom element
 * and sent to a group conversation. The returned task completes with the IM client's send result,
 * read as a bool.
 */
using System.Threading.Tasks;
using Common.IM;
using Common.IM.Enums;
using Common.IM.Model;
using Common.IM.TIMEntity.Message;
using Common.IM.TIMEntity.Message.Elem;
using Common.IM.TIMEnum;
using Common.Model.PluginsModel.MobileControl;
using MobileControl.Enum;
using MobileControl.Model;

namespace MobileControl.Extensions
{
    internal static class MobileControlExtensions
    {
        /// <summary>
        /// pc端软件终端类型
        /// </summary>
        public const PlatformType WindowPlatformType= PlatformType.Windows;
        

        public static Task<bool> SendMessage(this IMClient imClient,string groupId,MobileControlDataType type, PlatformType targetPlatformType, StatusInfo body = null,string key=null)
        {
            // The key is stored as ImMsgId; callers pass the incoming message's key when replying,
            // and null for messages they start themselves.
            MobileControlDataInfo info = CreateMobileControlDataInfo(type, targetPlatformType, body, key);
            return SendMessage(imClient, groupId, info);
        }

        /// <summary>
        /// 创建MobileControlDataInfo消息体
        /// </summary>
        /// <param name="type"></param>
        /// <param name="targetPlatformType"></param>
        /// <param name="body"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        private static MobileControlDataInfo CreateMobileControlDataInfo<T>(MobileControlDataType type,
            PlatformType targetPlatformType, T body, string key = null)
        {
            // The sender is always WindowPlatformType, so every outgoing message names the desktop
            // app as its source.
            MobileControlDataInfo info =
                new MobileControlDataInfo(type, WindowPlatformType, targetPlatformType);
            // A null body leaves the message without a body, as happens for calls that pass no
            // status.
            if (body != null)
            {
                info.SetBody(body);
            }
            info.ImMsgId = key;
            return info;
        }

        /// <summary>
        /// mobileControl发送消息(阻塞)
        /// </summary>
        /// <param name="imClient"></param>
        /// <param name="groupId">会话id</param>
        /// <param name="info">消息体</param>
        /// <returns></returns>
        private static async Task<bool> SendMessage(IMClient imClient, string groupId,
            MobileControlDataInfo info)
        {
            //自定义消息的Elem
            CustomElem customElem = new CustomElem();
            //Mobile控制类型定义为5
            customElem.SetData(CustomDataType.MobileControlData, info);
            //消息信息
            Message sendMessage = new Message()
            {
                ConvId = groupId,
                ConvType = TIMConvType.Group,
                Elems = new Elem[] {customElem}
            };
            //消息发送方
            bool sendRes = (bool)await imClient.SendMessage(sendMessage);
            return sendRes;
        }
    }
}
