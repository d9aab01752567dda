namespace Common.IM.TIMEnum
{
    /// <summary>消息元素类型</summary>
    public enum TIMElemType { Text, Image, Sound, Custom, File, Group, Face, Location, GroupReport, Video, AppVideo }

    /// <summary>会话类型</summary>
    public enum TIMConvType { Invalid, C2C, Group, System }

    /// <summary>群成员角色（按权限从低到高）</summary>
    public enum TIMGroupMemberRole { Normal, Admin, Owner }

    /// <summary>错误码</summary>
    public enum TIMErrCode { SUCC = 0 }

    /// <summary>网络状态</summary>
    public enum TIMNetworkStatus { OnConnect, DisConnect, Auth_Fail, OnReconnecting, Ok = OnConnect, ReqConnServer = DisConnect }

    /// <summary>会话事件</summary>
    public enum TIMConvEvent { Add, Del, Update }

    /// <summary>群提示类型</summary>
    public enum TIMGroupTipType { Join, Quit, ModifyGroupInfo }

    /// <summary>群资料变更项（Custom：群自定义字段）</summary>
    public enum TIMGroupTipGroupChangeFlag { Name, Introduction, Notification, FaceUrl, Owner, Custom }
}
