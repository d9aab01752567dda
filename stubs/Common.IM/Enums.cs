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
        System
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
}
