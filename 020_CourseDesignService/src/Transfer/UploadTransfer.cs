/*
 * Upload side of the transfer model. Start reports each stage through OnNotify: first
 * WaitResource, then ConvertFailed if the start check fails. Otherwise it asks the transfer
 * service to create a record, reports ConvertFailed and calls startError on a null record, and on
 * success reports WaitToSend and begins the transfer. ReTransfer restarts only transfers that have
 * already finished.
 */
using System;
using System.Threading.Tasks;
using CourseDesign.Model.Transfer;
using CourseDesign.Service.Extensions;
using Log.Common;

namespace CourseDesign.Service.Transfer
{
	/// <summary>
	/// 上传传输
	/// </summary>
	public class UploadTransfer : AbstractTransfer
	{
		/// <summary> 传输类型 </summary>
		public override TransferType Type => TransferType.Upload;

		/// <summary> 构造函数 </summary>
		public UploadTransfer(ILog log) : base(log)
		{

		}

		/// <summary> 开始传输 </summary>
		public override async Task Start(TransferSource source, string key, TransferFileInfo fileInfo, string filePath, Func<Task<bool>> startCheck, Action startError)
		{
			//通知等待资源
			var notifyInfo = fileInfo.ConvertNotifyFileInfo();
			notifyInfo.Type = Type;
			notifyInfo.Status = TransferStatus.WaitResource;
			OnNotify(source, key, notifyInfo);

			//检查开始条件
			if (!await startCheck())
			{
				//通知开始失败
				notifyInfo.Status = TransferStatus.ConvertFailed;
				// When the start check fails, only ConvertFailed is reported; startError is called
				// only when record creation fails.
				OnNotify(source, key, notifyInfo);
				return;
			}

			//创建记录信息
			var recordInfo = await _transferService.CreateRecordInfo(source, key, fileInfo, filePath);
			//通知转换状态
			notifyInfo.Status = recordInfo == null ? TransferStatus.ConvertFailed : TransferStatus.WaitToSend;
			OnNotify(source, key, notifyInfo);

			//如果是空，则意味着创建失败
			if (recordInfo == null)
			{
				//开始失败
				startError();
				return;
			}

			//通知即将发送
			notifyInfo = recordInfo.ConvertNotifyFileInfo(TransferStatus.WaitToSend);
			// The notification is rebuilt from the created record, so listeners get the record's
			// data rather than the original file info.
			OnNotify(source, key, notifyInfo);

			//开始上传
			StartTransfer(recordInfo);
		}

		/// <summary> 重新传输 </summary>
		public override bool ReTransfer(string id)
		{
			//获取已经结束的传输信息
			var resultInfo = GetCompleteResultInfo(id);
			//如果是空，则身意味着不存在
			if (resultInfo == null)
			{
				// Returns false when no finished result exists for the id, for example when the
				// upload is still running or the id is unknown.
				return false;
			}
			//重新开始传输
			StartTransfer(resultInfo.RecordInfo);
			return true;
		}
	}
}
