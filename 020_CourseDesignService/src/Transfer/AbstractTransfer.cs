/*
 * Tracks running and finished transfers in memory and hands the actual work to a transfer service
 * obtained from the factory. RegisterFactory has to be called before the other members, because
 * the factory and service are set only there. StartTransfer puts a record in the active list and
 * runs it on the thread pool. When the service call returns, the result moves to the completed
 * list and, if its outcome maps to a status, a notification goes out through the factory. Both
 * lists are guarded by _lockObj, and the public members look results up by record id.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CourseDesign.IService;
using CourseDesign.Model.Transfer;
using CourseDesign.Service.Extensions;
using Log.Common;

namespace CourseDesign.Service.Transfer
{
    /// <summary>
    /// 传输基类
    /// </summary>
    public abstract class AbstractTransfer
    {
        private TransferFactory _transferFactory;
        protected ITransferService _transferService;

        /// <summary>
        /// 上传处理锁
        /// </summary>
        protected object _lockObj = new object();
        protected readonly ILog _log;
        /// <summary>
        /// 上传文件目录存储的操作数据
        /// </summary>
        protected readonly IList<TransferResultInfo> _transferResults = new List<TransferResultInfo>();
        /// <summary>
        /// 已完成的结果
        /// </summary>
        private readonly List<TransferResultInfo> _completeResults = new List<TransferResultInfo>();
        /// <summary>
        /// 转移的类型
        /// </summary>
        public abstract TransferType Type { get; }
        protected AbstractTransfer(ILog log)
        {
            _log = log;
        }

        /// <summary>
        /// 注册工厂
        /// </summary>
        /// <param name="factory"></param>
        public void RegisterFactory(TransferFactory factory)
        {
            _transferFactory = factory;
            // The factory is given this instance when it picks the service, and the service is
            // kept for every later call.
            _transferService = factory.GetTransferService(this);
        }

        /// <summary>
        /// 开始运行传输
        /// </summary>
        /// <param name="recordInfo"></param>
        public void StartTransfer(TransferRecordInfo recordInfo)
        {
            // Dropping an earlier completed result with the same id keeps a restarted record from
            // showing up both as active and as completed.
            lock (_lockObj)
            {
                //清除掉相同记录的已完成
                _completeResults.RemoveAll(m => m.GetId() == recordInfo.GetId());
            }
            var resultInfo = new TransferResultInfo
            {
                RecordInfo = recordInfo
            };
            lock (_lockObj)
            {
                _transferResults.Add(resultInfo);
            }
            // The factory receives the result before the work starts, so it is known there from
            // the beginning.
            _transferFactory.AddProgress(resultInfo);
            //开始到线程中运行
            Task.Run(() =>
            {
                // The task is not awaited, so StartTransfer returns at once and the caller never
                // observes what Transfer throws.
                return Transfer(resultInfo);
            });
        }

        /// <summary>
        /// 运行转移的任务处理
        /// </summary>
        /// <param name="resultInfo"></param>
        private async Task Transfer(TransferResultInfo resultInfo)
        {
            //启动进行传输
            await _transferService.StartTransfer(resultInfo);
            // The move happens whatever the outcome, which is what lets the wait loop in Clear end
            // once every stopped transfer's service call has returned.
            lock (_lockObj)
            {
                //从下载的地址移除
                _transferResults.Remove(resultInfo);
                //在已完成的集合添加
                _completeResults.Add(resultInfo);
            }
            var notifyInfo = GetNotifyFileInfo(resultInfo);
            if (notifyInfo == null)
            {
                //传输任务可能还没有结束则就返回 记录就不会消失
                return;
            }
            //通知传输结果
            await Task.Delay(500);
            // Passes the record's source and key along with the status and message built by
            // GetNotifyFileInfo.
            OnNotify(resultInfo.RecordInfo.GetTransferSource(),resultInfo.RecordInfo.Key, notifyInfo);
        }

        private NotifyFileInfo GetNotifyFileInfo(TransferResultInfo resultInfo)
        {
            (var status, var msg) = resultInfo.Result.ConvertUploadType();
            if (!status.HasValue)
            {
                //传输任务可能还没有结束则就返回 记录就不会消失
                return null;
            }
            var notifyInfo = resultInfo.RecordInfo
                .ConvertNotifyFileInfo(status.Value);
            notifyInfo.Msg = msg;
            return notifyInfo;
        }
        /// <summary>
        /// 发送通知
        /// </summary>
        /// <param name="source"></param>
        /// <param name="key"></param>
        /// <param name="notifyInfo"></param>
        protected bool OnNotify(TransferSource source,string key, NotifyFileInfo notifyInfo)
        {
            var eventArgs = new NotifyArgs
            {
                FileInfo = notifyInfo,
                Source = source,
                Key = key
            };
            // IsTrue is read after the factory's OnNotify returns, so any value set on the args
            // during that call is what this method returns.
            _transferFactory.OnNotify(eventArgs);
            return eventArgs.IsTrue;

        }

        #region public 方法

        /// <summary>
        /// 停止上传
        /// </summary>
        /// <param name="id"></param>
        public void Pause(string id)
        {
            // Only active transfers can be paused; an id that is finished or unknown is ignored.
            var resultInfo = GetTransferResultInfo(id);
            if (resultInfo == null)
            {
                return;
            }
            _transferService.Stop(resultInfo);
        }

        /// <summary>
        /// 取消一个上传记录
        /// </summary>
        /// <param name="id"></param>
        public void Cancel(string id)
        {
            // Unlike Pause, a finished record can also be cancelled, with active results searched
            // first.
            var resultInfo = GetTransferResultInfo(id) ?? GetCompleteResultInfo(id);
            if (resultInfo == null)
            {
                return;
            }
            _transferService.Cancel(resultInfo);
        }

        public async Task Clear()
        {
            lock (_lockObj)
            {
                //停止所有的记录上传
                foreach (var resultInfo in _transferResults)
                {
                    // Stop is only requested here; results leave the active list later, when
                    // Transfer sees the service call return.
                    _transferService.Stop(resultInfo);
                }
            }
            // Polls every 100 ms, checking under the lock, until the active list is empty, then
            // clears the completed results so neither list keeps any entry.
            while (true)
            {
                lock (_lockObj)
                {
                    if (!_transferResults.Any())
                    {
                        break;
                    }
                }
                await Task.Delay(100);
            }
            lock (_lockObj)
            {
                _completeResults.Clear();
            }

        }

        public string GetFilePath(string id)
        {
            var recordInfo = GetCompleteResultInfo(id);
            // Only completed results are searched, so an id that is still transferring or unknown
            // yields null.
            return recordInfo?.RecordInfo?.FilePath;
        }

        /// <summary>
        /// 删除上传或下载的记录
        /// </summary>
        /// <param name="id"></param>
        public void Delete(string id)
        {
            // An active result is preferred; if one is found the completed list is not consulted.
            var resultInfo = GetTransferResultInfo(id);
            if (resultInfo != null)
            {
                _transferService.Delete(resultInfo.RecordInfo);
                return;
            }
            resultInfo = GetCompleteResultInfo(id);
            if (resultInfo != null)
            {
                _transferService.Delete(resultInfo.RecordInfo);
            }
        }

        public void Delete(TransferRecordInfo recordInfo)
        {
            // Passes the record straight to the service without touching either list.
            _transferService.Delete(recordInfo);
        }

        /// <summary>
        /// 获取上传中的文件
        /// </summary>
        public IEnumerable<NotifyFileInfo> GetUploadingFiles(TransferSource source)
        {
            var list = new List<NotifyFileInfo>(_transferResults.Count + _completeResults.Count);
            lock (_lockObj)
            {
                //先添加上传中的文件
                foreach (var result in _transferResults)
                {
                    // Results from other sources are left out; active ones report their current
                    // progress.
                    if (result.RecordInfo.Source == source)
                    {
                        list.Add(result.GetNotifyInfoByProgress());
                    }
                }
                //再添加已完成的
                foreach (var result in _completeResults)
                {
                    // Completed results appear only when they ended in Success or Error, so
                    // results that ended in Cancel or any other outcome drop out of this list.
                    if (result.RecordInfo.Source == source &&
                        (result.Result == TransferResult.Success || result.Result == TransferResult.Error))
                    {
                        var notifyInfo = GetNotifyFileInfo(result);
                        if (notifyInfo == null)
                        {
                            continue;
                        }
                        list.Add(notifyInfo);
                    }
                }
            }
            return list;
        }

        #endregion

        #region 获取对应的值

        private TransferResultInfo GetTransferResultInfo(string id)
        {
            lock (_lockObj)
            {
                return _transferResults.FirstOrDefault(m => m.GetId() == id);
            }
        }

        protected TransferResultInfo GetCompleteResultInfo(string id)
        {
            lock (_lockObj)
            {
                return _completeResults.FirstOrDefault(m => m.GetId() == id);
            }
        }
        #endregion

        /// <summary>
        /// Derived types decide how a transfer begins and how a finished one is restarted.
        /// </summary>
        public abstract Task Start(TransferSource source,string key, TransferFileInfo fileInfo, string filePath, Func<Task<bool>> startCheck, Action startError);
        public abstract bool ReTransfer(string id);
    }
}
