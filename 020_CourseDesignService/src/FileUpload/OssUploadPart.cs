/*
 * Uploads a large file to Aliyun OSS as a multipart upload in 1 MB parts, with at most five part
 * uploads running at once on background tasks. It resumes by listing parts already stored under
 * the saved UploadId, starting a new upload when none is saved or OSS answers NoSuchUpload, and
 * calls changeUploadId whenever a new id is assigned. ETags from listed and newly sent parts
 * collect in _partETags for CompleteMultipartUpload, and _lock guards the state shared between the
 * dispatch thread and the part tasks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Aliyun.OSS;
using Aliyun.OSS.Common;
using CourseDesign.IService;
using CourseDesign.Model.Transfer;
using Log.Common;

namespace CourseDesign.Service.FileUpload
{
    /// <summary>
    /// 上传大文件 分块
    /// </summary>
    internal class OssUploadPart : AbstractOssUpload
    {
        private object _lock = new object();

        //设置单个分块大小 1MB
        private const long _partSize = 1 * 1024 * 1024;

        //设置分块上传的线程数
        private int _uploadThreadCount;

        private const int _maxUploadThreadCount = 5;

        /// <summary>
        /// Set by a faulted part task; the dispatch and wait loops read it to stop early and report
        /// Error.
        /// </summary>
        private bool _isUploadError;

        private List<PartETag> _partETags = new List<PartETag>(100);

        private string _uploadId => _ossUploadFileInfo.UploadId;

        public OssUploadPart(OssUploadFileInfo ossUploadFileInfo, IOssConfigService ossConfigService, ILog log) : base(ossUploadFileInfo, ossConfigService, log)
        {
        }

        public override void Upload(Action changeUploadId)
        {
            // Returns at once; an exception escaping UploadPart is logged and reported as Error.
            Task.Run(() => UploadPart(changeUploadId)).ContinueWith(task =>
            {
                if (!task.IsFaulted) return;
                _log.Error(task.Exception, true);
                SetUploadResult(TransferResult.Error);
            });
        }

        private void UploadPart(Action changeUploadId)
        {
            var hasUploadParts = GetUploadParts(changeUploadId);
            _partETags.AddRange(hasUploadParts);
            // Credits each listed part as a full _partSize, e.g. 3 listed parts add 3,145,728
            // bytes.
            AddUploadSize(hasUploadParts.Count * _partSize);
            //开启线程池进行多线程上传
            _uploadThreadCount = 0; //初始化线程数量
            foreach (var loopUploadPart in GetNeedUploadParts(FileSize, hasUploadParts))
            {
                var isExit = false;
                while (true)
                {
                    if (_isUploadError || IsCancel)
                    {
                        isExit = true;
                        break;
                    }

                    //判断暂停状态
                    if (IsStop)
                    {
                        isExit = true;
                        break;
                    }

                    // Only this thread increments the counter, so a value below five here cannot
                    // be overtaken by another increment before the lock; part tasks only decrement
                    // it.
                    if (_uploadThreadCount >= _maxUploadThreadCount) //如果达到指定线程数就进入等待
                    {
                        Thread.Sleep(100);
                        continue;
                    }
                    lock (_lock) //使用lock锁，防止多线程的时候_uploadThreadCount的值不同步
                    {
                        _uploadThreadCount++;
                    }

                    // Each task gets its own part number, since C# gives every foreach iteration a
                    // fresh loop variable.
                    Task.Run(() => StartUploadPart(FileSize, loopUploadPart, _uploadId))
                       .ContinueWith(task =>
                        {
                            // A failed part never decrements the counter, so the wait loop below
                            // leaves through the _isUploadError check rather than by reaching
                            // zero.
                            if (!task.IsFaulted) return;
                            _isUploadError = true;
                            if (task.Exception != null)
                                _log.Error(task.Exception, true);
                        });
                    break;
                }
                if (isExit) break;
            }

            // Cancel or stop returns without setting any result; completion runs only after every
            // started part has succeeded.
            while (true)
            {
                //退出任务
                if (IsCancel || IsStop) return;

                if (_isUploadError)
                {
                    SetUploadResult(TransferResult.Error);
                    return;
                }
                //判断是否所有分块都上传完成
                if (_uploadThreadCount <= 0) break;
                Thread.Sleep(100);
            }
            //最后一步，完成分片上传
            CompletedParts();
            SetUploadResult(TransferResult.Success);
        }

        private void CompletedParts()
        {
            // Parts finish out of order and listed parts come first in _partETags, so they are
            // sorted by PartNumber before being added.
            CompleteMultipartUploadRequest completeMultipartUploadRequest = new CompleteMultipartUploadRequest(_info.BucketName, _ossUploadFileInfo.OssObjectName, _uploadId);

            //将上传的分块的io流和分块号传递给组装完整文件的请求对象内
            foreach (var partETag in _partETags.OrderBy(m => m.PartNumber))
            {
                completeMultipartUploadRequest.PartETags.Add(partETag);
            }
            _ossClient.CompleteMultipartUpload(completeMultipartUploadRequest);
        }

        /// <summary>
        /// 上传指定的分块
        /// </summary>
        /// <param name="fileSize">文件大小</param>
        /// <param name="number">分块对应的编号</param>
        /// <param name="uploadId">远程任务Id</param>
        private void StartUploadPart(long fileSize, long number, string uploadId)
        {
            //退出任务
            if (_isUploadError || IsCancel || IsStop) return;
            // Each part opens its own read-only stream, so parallel parts never share a file
            // position.
            using (FileStream fileStream = File.Open(_filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                // Part numbers start at 1, so part 3 starts at byte 2,097,152; for a
                // 2,621,440-byte file the next line sizes it at the 524,288 bytes left.
                long offset = _partSize * (number - 1);
                //设置读取文件块的开始位置
                fileStream.Seek(offset, SeekOrigin.Begin);
                long size = _partSize < fileSize - offset ? _partSize : fileSize - offset;
                //获取上传分块的请求
                UploadPartRequest uploadPartRequest = new UploadPartRequest(_info.BucketName, _ossUploadFileInfo.OssObjectName, uploadId)
                {
                    InputStream = fileStream,
                    PartSize = size,
                    PartNumber = (int)number
                };
                uploadPartRequest.StreamTransferProgress += StreamTransferProgress;
                try
                {
                    // 调用UploadPart接口执行上传功能，返回结果中包含了这个分块的ETag值
                    var uploadPartResult = _ossClient.UploadPart(uploadPartRequest);
                    var partETag = uploadPartResult.PartETag;

                    // A missing ETag is thrown as an error, which faults the task and sets
                    // _isUploadError.
                    if (partETag == null)
                        throw new ArgumentNullException("分片上传完成获取PartETag值失败");
                    // Done under _lock because several part tasks may finish at once.
                    lock (_lock)
                    {
                        // 将返回的PartETag保存到List中。
                        _partETags.Add(partETag);
                        //完成一个任务
                        _uploadThreadCount--;
                    };
                }
                finally
                {
                    uploadPartRequest.StreamTransferProgress -= StreamTransferProgress;
                }
            }
        }

        private IEnumerable<long> GetNeedUploadParts(long fileSize, IList<PartETag> hasUploadParts)
        {
            // Ceiling division: 2,621,440 bytes gives 2,621,439 / 1,048,576 = 2, plus 1 = 3 parts;
            // exactly 1,048,576 gives 1; a 0-byte file also gives 1 because integer division
            // truncates -1 / 1,048,576 to 0.
            long partCount = (fileSize - 1) / _partSize + 1;
            var hasPartIds = new HashSet<long>();
            foreach (var partETag in hasUploadParts)
            {
                hasPartIds.Add(partETag.PartNumber);
            }
            for (var i = 1; i <= partCount; i++)
            {
                if (hasPartIds.Add(i))
                    yield return i;
            }
            hasPartIds.Clear();
        }

        private IList<PartETag> GetUploadParts(Action changeUploadId)
        {
            if (string.IsNullOrEmpty(_uploadId))
            {
                SetUploadId(changeUploadId);
                return new List<PartETag>();
            }

            try
            {
                return GetUploadParts();
            }
            catch (OssException e)
            {
                // Only NoSuchUpload, meaning the saved id is no longer known to OSS, triggers a
                // new id; any other OssException is rethrown.
                if (e.ErrorCode != OssErrorCode.NoSuchUpload) throw e;
                SetUploadId(changeUploadId);

                return GetUploadParts();
            }
        }

        //重置UploadId
        private void SetUploadId(Action changeUploadId)
        {
            // The new id is stored before changeUploadId runs, so the callback sees the new value.
            _ossUploadFileInfo.UploadId = GetUploadId();
            changeUploadId.Invoke();
        }

        //获取已上传的Parts
        private IList<PartETag> GetUploadParts()
        {
            var parts = new List<PartETag>();
            PartListing partListing = null;
            var nextPartNumberMarker = 0;
            // ListParts pages its results; PartNumberMarker continues after the last part of the
            // previous page until IsTruncated is false.
            do
            {
                var listPartsRequest = new ListPartsRequest(_info.BucketName, _ossUploadFileInfo.OssObjectName, _uploadId)
                {
                    PartNumberMarker = nextPartNumberMarker
                };
                partListing = _ossClient.ListParts(listPartsRequest);
                foreach (var part in partListing.Parts)
                {
                    parts.Add(part.PartETag);
                }
                nextPartNumberMarker = partListing.NextPartNumberMarker;
            } while (partListing.IsTruncated);
            return parts;
        }

        /// <summary>
        /// 获取文件的uploadId，客户端获取之后可以保存到本地，用于取消上传任务使用
        /// </summary>
        /// <returns></returns>
        private string GetUploadId()
        {
            InitiateMultipartUploadRequest initiateMultipartUploadRequest = new InitiateMultipartUploadRequest(_info.BucketName, _ossUploadFileInfo.OssObjectName);
            return _ossClient.InitiateMultipartUpload(initiateMultipartUploadRequest).UploadId;
        }

        private void StreamTransferProgress(object sender, StreamTransferProgressArgs e)
        {
            // IncrementTransferred is the delta since the previous event, so parallel parts add
            // their bytes into one shared total.
            AddUploadSize(e.IncrementTransferred);
        }

        private void AddUploadSize(long size)
        {
            lock (_lock)
            {
                UploadSize += size;
            }
        }
        protected override void Cancel()
        {
            base.Cancel();

            // The abort runs on a background task so Cancel does not wait on OSS; failures are
            // only logged.
            Task.Run(() =>
            {
                try
                {
                    var abortMultipartUploadRequest = new AbortMultipartUploadRequest(_info.BucketName, _ossUploadFileInfo.OssObjectName, _uploadId);
                    _ossClient.AbortMultipartUpload(abortMultipartUploadRequest);
                }
                catch (Exception e)
                {
                    _log.Error(e, true);
                }
            });
        }
    }
}
