/*
 * Coordinates the upload and download transfers passed in at construction, and reports their
 * progress. The constructor registers this factory with each transfer, and most public operations
 * find the transfer by TransferType and delegate to it. SetLoginInfo copies login fields into the
 * shared LoginInfo and, the first time only, starts a long-running loop: every 400 ms it snapshots
 * the unfinished TransferResultInfo entries under _lockProgress and raises Notify with a
 * percentage for each. AddProgress feeds that list, Clear drops finished entries after every
 * transfer has cleared, and Dispose ends the loop and stops token refresh.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CourseDesign.Common;
using CourseDesign.IService;
using CourseDesign.Model;
using CourseDesign.Model.Transfer;
using CourseDesign.Service.Extensions;
using Log.Common;
using Newtonsoft.Json.Linq;
using ServiceWeb;

namespace CourseDesign.Service.Transfer
{
	/// <summary>
	/// 传输工厂
	/// </summary>
	public class TransferFactory : IDisposable
	{
		/// <summary> 日志 </summary>
		private readonly ILog _log;
		/// <summary> 传输记录服务 </summary>
		private readonly IRecordService _recordService;
		/// <summary> 传输列表 </summary>
		private readonly IList<AbstractTransfer> _transfers;
		/// <summary> 传输通知服务集合 </summary>
		private readonly IList<ITransferService> _transferServices;
		/// <summary> RefreshToken </summary>
		private readonly RefreshToken _refreshToken;
		/// <summary> 登录信息 </summary>
		private readonly LoginInfo _loginInfo;

		/// <summary> 是否开始计算 </summary>
		private bool _isStartCalc;
		/// <summary> 传输通知 </summary>
		public event NotifyHandel Notify;

		/// <summary> 构造函数 </summary>
		public TransferFactory(ILog log, IRecordService recordService, IList<AbstractTransfer> transfers,
			IList<ITransferService> transferServices, RefreshToken refreshToken, LoginInfo loginInfo)
		{
			_log = log;
			_recordService = recordService;
			_transfers = transfers;
			_transferServices = transferServices;
			_refreshToken = refreshToken;
			_loginInfo = loginInfo;
			// Runs last, after _transfers has been assigned, so each transfer receives a factory
			// whose fields are already set.
			RegisterFactory();
		}

		/// <summary> 设置登录信息 </summary>
		public void SetLoginInfo(LoginInfo info)
		{
			// The fields are copied into the existing LoginInfo object rather than replacing it,
			// so anything holding that same instance sees the new login.
			_loginInfo.Key = info.Key;
			_loginInfo.Param = info.Param;
			_loginInfo.LoginObject = info.LoginObject;

			//开始计算传输进度
			StartCalcProgress();
		}

		/// <summary> 判断是否是当前登录 </summary>
		public bool IsCurrent(LoginInfo info)
		{
			// Both the id and Key must match; the same id with a different Key does not count as
			// the current login.
			return _loginInfo.GetId() == info.GetId() && _loginInfo.Key == info.Key;
		}

		/// <summary> 获取传输服务 </summary>
		public ITransferService GetTransferService(AbstractTransfer transfer)
		{
			//获取传输服务
			return _transferServices.FirstOrDefault(m => m.Type == transfer.Type);
		}

		/// <summary> 注册工厂 </summary>
		private void RegisterFactory()
		{
			foreach (var transfer in _transfers)
			{
				transfer.RegisterFactory(this);
			}
		}

		/// <summary> 传输列表 </summary>
		private AbstractTransfer GetTransfer(TransferType type)
		{
			// If several transfers share a type, the first registered one is used.
			return _transfers.FirstOrDefault(m => m.Type == type);
		}

		/// <summary> 进度传输列表 </summary>
		private readonly object _lockProgress = new object();
		/// <summary> 传输列表 </summary>
		private readonly List<TransferResultInfo> _resultInfos = new List<TransferResultInfo>();

		/// <summary> 获取并传输文件 </summary>
		public async Task GetAndTransferFiles(Action<IList<NotifyFileInfo>> recordAction)
		{
			//清理之前未结束的传输
			await Clear();

			//获取数据记录
			var recordInfos = _recordService.GetRecordInfos()?.OrderBy(recordInfo => recordInfo.CreateTimestamp).ToArray() ?? new TransferRecordInfo[0];
			//转换为通知文件信息
			recordAction?.Invoke(recordInfos.Select(m => m.ConvertNotifyFileInfo(TransferStatus.Waiting)).ToList());

			//开始传输
			foreach (var recordInfo in recordInfos)
			{
				//获取传输
				var transfer = GetTransfer(recordInfo.Type);
				//如果是删除状态直接删除
				if (recordInfo.Source == TransferSource.Delete)
				{
					// Records are handled oldest first by CreateTimestamp; those whose source is
					// Delete are removed instead of being transferred again.
					transfer.Delete(recordInfo);
				}
				else
				{
					//开始传输
					transfer.StartTransfer(recordInfo);
				}
			}
		}

		/// <summary> 获取正在传输的文件列性 </summary>
		public IEnumerable<NotifyFileInfo> GetUploadingFiles(TransferSource source, TransferType type)
		{
			//获取传输
			var transfer = GetTransfer(type);
			//获取发送中的文件
			return transfer.GetUploadingFiles(source);
		}

		/// <summary> 清理 </summary>
		public async Task Clear()
		{
			//停止所有传输
			foreach (var transfer in _transfers)
			{
				// Each transfer is cleared in turn, and each one is awaited before the next
				// starts.
				await transfer.Clear();
			}

			//清理已经结束
			lock (_lockProgress)
			{
				// Only entries that have a Result are removed; unfinished ones stay so the
				// progress loop keeps reporting them.
				_resultInfos.RemoveAll(m => m.Result.HasValue);
			}
		}

		/// <summary> 开始上传 </summary>
		public Task StartUpload(TransferSource source, string key, TransferFileInfo info, string filePath, Func<Task<bool>> startCheck, Action startError)
		{
			//获取传输
			var transfer = GetTransfer(TransferType.Upload);
			//开始传输文件
			return transfer.Start(source, key, info, filePath, startCheck, startError);
		}

		/// <summary> 检查文件是否有效 </summary>
		public Task<bool> CheckFileValid(string filePath, long maxSize,
			Action<object, SendCode, string> errorCallback)
		{
			// The file size read and the mp4 check run on the thread pool, so the caller does not
			// wait on disk I/O.
			return Task.Run(() =>
			{
				try
				{
					var fileSize = new FileInfo(filePath).Length;
					//文件太大
					if (fileSize > maxSize)
					{
						// Only a strictly larger file is rejected: with maxSize 100, a 100-byte
						// file passes and a 101-byte file reports FileTooBig.
						var fileInfo = new JObject
						{
							["fileName"] = Path.GetFileName(filePath),
							["fileSize"] = fileSize,
						};

						errorCallback(fileInfo, SendCode.FileTooBig, "所选文件太大");
						return false;
					}

					//如果是mp4格式
					if (string.Equals(Path.GetExtension(filePath), ".mp4",
						StringComparison.OrdinalIgnoreCase))
					{
						// The extension comparison ignores case, so ".MP4" files are checked the
						// same way as ".mp4".
						if (!FFmpegHelper.CheckFileIsMp4(filePath))
						{
							var fileInfo = new JObject
							{
								["fileName"] = Path.GetFileName(filePath),
								["fileSize"] = fileSize,
							};

							errorCallback(fileInfo, SendCode.NotMp4File, "所选文件不是一个有效的mp4文件");
							return false;
						}
					}
					return true;
				}
				catch (Exception e)
				{
					// Any exception, including a missing file, reports SendCode.Error with null
					// file info and returns false.
					errorCallback(null, SendCode.Error, "上传失败");
					_log.Error(e);
					return false;
				}
			});
		}

		/// <summary> 暂停上传文件 </summary>
		public void PauseUploadFile(string id)
		{
			//获取传输
			var transfer = GetTransfer(TransferType.Upload);
			//暂停传输
			transfer.Pause(id);
		}

		/// <summary> 取消上传文件 </summary>
		public void CancelUploadFile(string id)
		{
			//获取传输
			var transfer = GetTransfer(TransferType.Upload);
			//取消传输
			transfer.Cancel(id);
		}

		/// <summary> 取消下载文件 </summary>
		public void CancelDownloadFile(string id)
		{
			//获取传输
			var transfer = GetTransfer(TransferType.Download);
			//取消传输
			transfer.Cancel(id);
		}

		/// <summary> 重新上传 </summary>
		public void ReUploadFile(string id)
		{
			//获取传输
			var transfer = GetTransfer(TransferType.Upload);
			//重新传输
			transfer.ReTransfer(id);
		}

		/// <summary> 回调通知 </summary>
		public void OnNotify(NotifyArgs args)
		{
			//回调通知
			Notify?.Invoke(this, args);
		}

		/// <summary> 重新下载文件 </summary>
		public bool ReDownloadFile(string id)
		{
			//获取传输
			var transfer = GetTransfer(TransferType.Download);
			//重新下载文件
			return transfer.ReTransfer(id);
		}

		/// <summary> 开始下载文件 </summary>
		public Task StartDownload(TransferSource source, TransferFileInfo info, string filePath)
		{
			//获取传输
			var transfer = GetTransfer(TransferType.Download);
			//下载文件
			return transfer.Start(source, null, info, filePath, async () => true, () => { });
		}

		/// <summary> 打开文件 </summary>
		public bool OpenDownloadFile(string id)
		{
			//获取传输
			var transfer = GetTransfer(TransferType.Download);
			//获取完整文件路径
			var filePath = transfer.GetFilePath(id);
			//打开文件
			return OpenFile(filePath);
		}

		/// <summary> 删除下载文件 </summary>
		public void DeleteDownloadFile(string id)
		{
			//获取传输
			var transfer = GetTransfer(TransferType.Download);
			//删除下载的文件
			transfer.Delete(id);
		}

		/// <summary> 打开文件 </summary>
		private bool OpenFile(string filePath)
		{
			// An empty path or a file that no longer exists returns false without launching
			// Explorer.
			if (string.IsNullOrEmpty(filePath)) return false;
			if (!File.Exists(filePath)) return false;
			try
			{
				// Explorer's /select argument with the quoted path opens the containing folder
				// with the file selected.
				string param = "/select,\"" + filePath + "\"";
				System.Diagnostics.Process.Start("Explorer", param);
				return true;
			}
			catch (Exception e)
			{
				_log.Error(e);
				return false;
			}
		}

		/// <summary> 添加进度 </summary>
		public void AddProgress(TransferResultInfo resultInfo)
		{
			// Shares _lockProgress with Clear and CalcProgress, because those remove entries from
			// the same list.
			lock (_lockProgress)
			{
				_resultInfos.Add(resultInfo);
			}
		}

		/// <summary> 开始计算传输进度 </summary>
		private void StartCalcProgress()
		{
			// The flag means repeated SetLoginInfo calls start only one progress loop.
			if (_isStartCalc) return;
			_isStartCalc = true;
			Task.Factory.StartNew(CalcProgress, TaskCreationOptions.LongRunning);
		}

		/// <summary> 计算传输进度 </summary>
		private async Task CalcProgress()
		{
			// This snapshot list is reused on every pass; it is filled under the lock and read
			// outside it, so Notify handlers run without holding _lockProgress.
			var resultInfos = new List<TransferResultInfo>();
			// After Dispose clears the flag, the loop exits at its next check, which can be up to
			// one delay later.
			while (_isStartCalc)
			{
				//延时个每个轮询直接的固定时间
				await Task.Delay(400);
				//清空临时对象
				resultInfos.Clear();
				lock (_lockProgress)
				{
					_resultInfos.RemoveAll(m => m.Result.HasValue);
					resultInfos.AddRange(_resultInfos);
				}
				foreach (var resultInfo in resultInfos)
				{
					//只有还没有传输结束，才计算事务进度
					if (resultInfo.Result.HasValue) continue;
					//转换为通知对象
					var notifyInfo = resultInfo.GetNotifyInfoByProgress();
					// Integer math with a long product first: 3,000 of 8,000 bytes gives 300,000 /
					// 8,000 = 37. A TotalSize of zero reports 0 and avoids dividing by zero.
					if (resultInfo.TotalSize > 0)
					{
						notifyInfo.Progress = (int) (resultInfo.TransferSize * 100L
							/ resultInfo.TotalSize);
					}
					else
					{
						notifyInfo.Progress = 0;
					}

					//发送通知信息
					var args = new NotifyArgs { FileInfo = notifyInfo, Source = resultInfo.RecordInfo.GetTransferSource(), Key = resultInfo.RecordInfo.Key };
					OnNotify(args);
				}
			}
		}

		/// <summary> 释放 </summary>
		public void Dispose()
		{
			//停止计算
			_isStartCalc = false;
			//关闭刷新token
			_refreshToken.Stop();
		}
	}
}
