using System;

namespace SolreVia.Enum
{
    /// <summary>
    /// 需要登录窗口
    /// </summary>
    public enum NeedLoginModule
    {
        ocr, //拍照
        asr  //语音识别
    }
}
