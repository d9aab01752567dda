/*
 * Connects pipe messages to the transfer factory. The constructor subscribes to both sides.
 * Commands arriving through MessageTransfer are dispatched by type to list, cancel, re-upload,
 * upload or exit actions. Notifications raised by the factory are forwarded back over the pipe.
 * Start opens the pipe and then calls the factory's GetAndTransferFiles with null. Replies to
 * commands reuse the request's Seq and Key so the caller can match them, while factory
 * notifications carry Seq 0.
 */
using System;
using System.Threading.Tasks;

using Log.Common;

using CourseDesign.Common;
using CourseDesign.Common.Json;
using CourseDesign.IService;
using CourseDesign.Model;
using CourseDesign.Model.Transfer;
using CourseDesign.Service.Transfer;

using LikeLiveFileUpload.Model;
using LikeLiveFileUpload.Service;

namespace LikeLiveFileUpload;

class UploadCache
{
    private readonly MessageTransfer _transfer;
    private readonly TransferFactory _transferFactory;
    
    public UploadCache(MessageTransfer transfer, TransferFactory transferFactory)
    {
        _transfer = transfer;
        _transferFactory = transferFactory;
        // Both handlers are attached here, before Start opens the pipe, so they are in place
        // before the first message can arrive.
        _transfer.ReceiveParam += TransferOnReceiveParam;
        _transferFactory.Notify += TransferFactoryOnNotify;
    }

    public async void Start()
    {
        _transfer.Start();
        await LoadTransferFiles();
    }
    
    /// <summary>
    /// NotifyStatus, and any value not listed here, is ignored.
    /// </summary>
    private void TransferOnReceiveParam(LikeLiveTransferParam param)
    {
        switch (param.ParamType)
        {
            case LiveLiveTransferParamType.GetLiveFileList:
                GetFileList(TransferSource.LikeLiveRecord, param);
                break;
            case LiveLiveTransferParamType.GetDoubleClassFileList:
                GetFileList(TransferSource.DoubleClassRecord, param);
                break;
            case LiveLiveTransferParamType.CancelUploadFile:
                CancelUploadFile(param.Options);
                break;
            case LiveLiveTransferParamType.ReUploadFile:
                ReUploadFile(param.Options);
                break;
            case LiveLiveTransferParamType.UploadLikeLiveFile:
                UploadFile(TransferSource.LikeLiveVideoRecord, param);
                break;
            case LiveLiveTransferParamType.UploadLiveFile:
                UploadFile(TransferSource.LikeLiveRecord, param);
                break;
            case LiveLiveTransferParamType.UploadDoubleClassFile:
                UploadFile(TransferSource.DoubleClassRecord, param);
                break;
            case LiveLiveTransferParamType.Exit:
                Exit();
                break;
            case LiveLiveTransferParamType.NotifyStatus:
                break;
        }
    }
    
    private Task LoadTransferFiles()
    {
        return _transferFactory.GetAndTransferFiles(null);
    }

    
    #region 消息入口
    
    /// <summary>
    /// 获取文件列表
    /// </summary>
    private void GetFileList(TransferSource source, LikeLiveTransferParam param)
    {
        // The success reply carries the factory's upload-type transfers for the requested source.
        _transfer.NotifySuccess(param.Seq, param.ParamType, param.Key, _transferFactory.GetUploadingFiles(source, TransferType.Upload));
    }

    private void CancelUploadFile(string options)
    {
        var id = GetId(options);
        _transferFactory.CancelUploadFile(id);
    }

    private void ReUploadFile(string options)
    {
        var id = GetId(options);
        _transferFactory.ReUploadFile(id);
    }

    /// <summary>
    /// Options must hold an UploadFileInfo as JSON. The factory receives two callbacks: the first
    /// checks the file at param.FilePath, and the second sends a plain fail reply for this request.
    /// </summary>
    private Task UploadFile(TransferSource source,LikeLiveTransferParam param)
    {
        var transferInfo = param.Options.JsonFromString<UploadFileInfo>();

        return _transferFactory.StartUpload(source, param.Key, transferInfo, param.FilePath,
            () =>
            {
                return CheckFileValid(param);
            },
            () =>
            {
                NotifyFail(param);
            });
    }

    private Task<bool> CheckFileValid(LikeLiveTransferParam param)
    {
        // Failures reported during the factory's check are relayed to the caller with their data,
        // code and message, under this request's Seq and Key.
        return _transferFactory.CheckFileValid(param.FilePath, long.MaxValue, (data,sendCode,msg) =>
        {
            NotifyFail(param, data, sendCode, msg);
        });
    }

    private void NotifyFail(LikeLiveTransferParam param)
    {
        _transfer.NotifyFail(param.Seq, param.ParamType, param.Key);
    }

    private void NotifyFail(LikeLiveTransferParam param, object data, SendCode sendCode, string msg)
    {
        _transfer.NotifyFail(param.Seq, param.ParamType, param.Key, data, sendCode, msg);
    }
    
    /// <summary>
    /// 进程退出消息
    /// </summary>
    private void Exit()
    {
        // Ends the process at once with exit code 0, without waiting for anything in progress.
        Environment.Exit(0);
    }

    /// <summary>
    /// Reads the "id" property of the options JSON object as a string. For example, {"id":"a1"}
    /// gives "a1". A null or empty options value, or an object without id, gives null. Text that is
    /// not a JSON object makes JObject.Parse throw.
    /// </summary>
    private string GetId(string options)
    {
        if (string.IsNullOrEmpty(options))
        {
            return null;
        }

        return Newtonsoft.Json.Linq.JObject.Parse(options)?.GetValue("id")?.ToObject<string>();
    }

    #endregion
    
    
    
    /// <summary>
    /// Factory notifications are sent as successes with Seq 0 and with the upload command type that
    /// matches their source.
    /// </summary>
    private void TransferFactoryOnNotify(TransferFactory transferFactory, NotifyArgs args)
    {
        _transfer.NotifySuccess(0, GetType(args.Source), args.Key, args.FileInfo);
    }

    /// <summary>
    /// For example, DoubleClassRecord maps to UploadDoubleClassFile, and any unlisted source maps
    /// to NotifyStatus.
    /// </summary>
    private LiveLiveTransferParamType GetType(TransferSource source)
    {
        return source switch
        {
            TransferSource.LikeLiveRecord => LiveLiveTransferParamType.UploadLiveFile,
            TransferSource.DoubleClassRecord => LiveLiveTransferParamType.UploadDoubleClassFile,
            TransferSource.LikeLiveVideoRecord => LiveLiveTransferParamType.UploadLikeLiveFile,
            _ => LiveLiveTransferParamType.NotifyStatus
        };
    }
}
