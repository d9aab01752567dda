using System.Threading.Tasks;
using CourseDesign.Model.Transfer;

namespace CourseDesign.IService
{
    /// <summary>
    /// 一种传输（上传、下载）的执行
    /// </summary>
    public interface ITransferService
    {
        TransferType Type { get; }

        Task StartTransfer(TransferResultInfo resultInfo);

        void Cancel(TransferResultInfo resultInfo);

        void Stop(TransferResultInfo resultInfo);

        Task<TransferRecordInfo> CreateRecordInfo(TransferSource source, string key, TransferFileInfo fileInfo, string filePath);

        bool Delete(TransferRecordInfo info);
    }
}
