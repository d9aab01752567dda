// Stand-in for the Tencent IM SDK wrapper (Common.IM): the enums the parts compare messages with.
namespace Common.IM.Enums
{
    /// <summary>
    /// 自定义消息的数据类型（dataType）
    /// </summary>
    public enum CustomDataType
    {
        Validation,
        TextCommand,
        System,
        NormalMessage,
        LiveData,
        /// <summary>
        /// 手机控制（5）
        /// </summary>
        MobileControlData = 5,
        IMSysCustomMsg,
        IMSysMsg
    }

    /// <summary>
    /// 终端平台
    /// </summary>
    public enum PlatformType
    {
        Pc_Client, Windows, Phone_Anzhi, Phone_IOS, Phone_Android, Presenter, MINIPROGRAM, WEB, WEB_MOBILE
    }

    /// <summary>
    /// 系统自定义消息的命令类型
    /// </summary>
    public enum ServerCommandType
    {
        OpenScanSignIn
    }
}

namespace Common.IM.TIMEnum
{
    public enum TIMConvType
    {
        C2C,
        Group,
        System
    }

    public enum TIMElemType
    {
        Text,
        Custom
    }

    /// <summary>
    /// 网络状态（Ok、ReqConnServer是OnConnect、DisConnect的别名）
    /// </summary>
    public enum TIMNetworkStatus
    {
        OnConnect, DisConnect, Auth_Fail, OnReconnecting,
        Ok = OnConnect, ReqConnServer = DisConnect
    }
}
