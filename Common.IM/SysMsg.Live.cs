/*
 * Types for server-sent system notifications about live sessions. A template code picks the
 * notification kind, and the parameter JSON is read into a query holding the live session id. A
 * separate payload names a changed group and the platform that made the change.
 */
namespace Common.IM.Enums
{
    /// <summary>系统通知模板：直播间信息变更、直播配置变更</summary>
    public enum SysMessageTemplateCode { LiveRoomInfoChange, OpConfigLive }
}

namespace Common.IM.TIMEntity.SysMsg
{
    using Common.IM.Enums;

    /// <summary>服务端系统通知（TemplateCode：通知模板，Customparam：模板参数 JSON）</summary>
    public class IMSysMessage
    {
        public SysMessageTemplateCode TemplateCode { get; set; }
        /// <summary>
        /// JSON text, for example {"Query":{"Id":"42"}} when read as
        /// SysMsgExOpConfigLiveMsgCustomParam.
        /// </summary>
        public string Customparam { get; set; }
    }

    /// <summary>直播信息变更通知的参数：Query.Id 为直播 Id</summary>
    public class SysMsgExOpConfigLiveMsgCustomParam
    {
        public SysMsgQuery Query { get; set; }
    }

    /// <summary>直播群信息变更（VlineLiveInfoChange）：群与操作的平台</summary>
    public class JoinGroupSystemMessage
    {
        public string GroupId { get; set; }
        public PlatformType OptPlatformType { get; set; }
    }

    public class SysMsgQuery
    {
        public string Id { get; set; }
    }
}
