using System.Collections.Generic;
using CourseDesign.Model.Transfer;

namespace CourseDesign.IService
{
    /// <summary>
    /// 传输记录的保存与读取
    /// </summary>
    public interface IRecordService
    {
        string GetDecodeTempDir(string id);

        TransferRecordInfo AddRecord(TransferType type, TransferSource source, string key, string filePath, TransferFileInfo fileInfo);

        void RemoveRecord(string id);

        void SaveUploadFiles(TransferRecordInfo recordInfo);

        void FileUploadComplete(string id, OssUploadFileInfo fileInfo);

        IEnumerable<TransferRecordInfo> GetRecordInfos();

        TransferRecordInfo GetRecordInfo(string id);
    }

    /// <summary>
    /// 传输记录的目录
    /// </summary>
    public interface IRecordPathService
    {
        string GetConfigDir();
    }
}
