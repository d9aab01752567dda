namespace Common.IM.Enums
{
    /// <summary>自定义消息数据类型（dataType）</summary>
    public enum CustomDataType { NormalMessage, LiveData, IMSysCustomMsg, IMSysMsg, MobileControl, MobileControlData, Validation, TextCommand, System }

    /// <summary>终端平台</summary>
    public enum PlatformType { Pc_Client, Windows, Phone_Anzhi, Phone_IOS, Phone_Android, Presenter, MINIPROGRAM, WEB, WEB_MOBILE }

    /// <summary>服务端命令类型</summary>
    public enum ServerCommandType { OpenScanSignIn, VlineLiveLiveStatusChange, AnnotationSend, AnnotationUpdate, VlineLiveInfoChange }

    /// <summary>系统消息的业务：直播、直播群</summary>
    public enum BizIdentifyType { TordenexVodVline, VlineGroup }

    /// <summary>文件传输状态</summary>
    public enum FileTransferStatus { None, Sending, SendComplete, SendFail, Receiving, ReceiveComplete, ReceiveFail }
}
