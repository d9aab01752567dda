/*
 * Builds the reply messages sent over the pipe. Both helpers wrap a code, data and message in a
 * CallbackInfo, serialize it into NotifyStr, and send it under the given sequence, type and key.
 * NotifyFail defaults the code to Fail, and NotifySuccess always uses Success.
 */
using CourseDesign.Common.Json;
using CourseDesign.Model.Transfer;

using LikeLiveFileUpload.Model;

namespace LikeLiveFileUpload;

static class UploadCacheExtensions
{
    
    public static void NotifyFail(this MessageTransfer transfer, long seq, LiveLiveTransferParamType paramType,string key,
        object data = null,
        SendCode code = SendCode.Fail,
        string msg = null)
    {
        var param = CreateNotifyParam(seq, paramType, key, data, code, msg);
        transfer.Send(param);
    }

    public static void NotifySuccess(this MessageTransfer transfer, long seq, LiveLiveTransferParamType paramType, string key,
        object data = null,
        string msg = null)
    {
        var param = CreateNotifyParam(seq, paramType, key, data, SendCode.Success, msg);
        transfer.Send(param);
    }

    /// <summary>
    /// Options and FilePath stay null on replies, so NotifyStr alone carries the result.
    /// </summary>
    private static LikeLiveTransferParam CreateNotifyParam(long seq, LiveLiveTransferParamType paramType, string key, object data,
        SendCode sendCode, string msg)
    {
        var info = new CallbackInfo<object>()
        {
            Code = sendCode,
            Data = data,
            Msg = msg
        };
                
        var param = new LikeLiveTransferParam()
        {
            ParamType = paramType,
            NotifyStr = info.JsonToString(),
            Seq = seq,
            Key = key,
        };
        return param;
    }
}
