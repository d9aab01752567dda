/*
 * Uploads a whole file to OSS in one PutObject call on a background task, reporting progress from
 * the SDK's transfer events. Any exception is logged and reported as Error.
 */
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using CourseDesign.IService;
using CourseDesign.Model.Transfer;
using Log.Common;
using Aliyun.OSS;
using Aliyun.OSS.Model;

namespace CourseDesign.Service.FileUpload
{
    /// <summary>
    /// 上传小文件 单块
    /// </summary>
    internal class OssUploadSingle : AbstractOssUpload
    {
        public OssUploadSingle(OssUploadFileInfo ossUploadFileInfo, IOssConfigService ossConfigService, ILog log) : base(ossUploadFileInfo, ossConfigService, log)
        {
        }

        public override void Upload(Action changeUploadId)
        {
            // Returns at once; the upload result is delivered through SetUploadResult.
            Task.Run(UploadSingle);
        }

        private void UploadSingle()
        {
            try
            {
                using (FileStream fileStream = File.Open(_filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    var putObjectRequest = new PutObjectRequest(_info.BucketName, _ossUploadFileInfo.OssObjectName, fileStream);
                    putObjectRequest.StreamTransferProgress += StreamTransferProgress;
                    //上传
                    var result = _ossClient.PutObject(putObjectRequest);

                    if (result.HttpStatusCode != HttpStatusCode.OK)
                    {
                        SetUploadResult(TransferResult.Error);
                    }
                    SetUploadResult(TransferResult.Success);

                    // A cancel or stop requested during the put only takes effect once it returns,
                    // by deleting the object just written.
                    if (IsCancel || IsStop)
                    {
                        _ossClient.DeleteObject(_info.BucketName, _ossUploadFileInfo.OssObjectName);
                    }
                }
            }
            catch (Exception e)
            {
                SetUploadResult(TransferResult.Error);
                _log.Error(e, true);
            }
        }

        private void StreamTransferProgress(object sender, StreamTransferProgressArgs e)
        {
            // TransferredBytes is the running total for this request, so it is passed as the
            // absolute progress rather than added.
            SetProgress(e.TransferredBytes);
        }
    }
}
