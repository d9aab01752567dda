using System;
using System.Threading.Tasks;
using Aliyun.OSS;
using CourseDesign.IService;
using CourseDesign.Model.Transfer;
using Log.Common;

namespace CourseDesign.Service.FileUpload
{
	/// <summary>
	/// OSS上传。抽象类
	/// </summary>
	public abstract class AbstractOssUpload
	{
		/// <summary> OSS信息 </summary>
		protected OssConfigInfo _info;
		/// <summary> 文件路径 </summary>
		protected string _filePath;
		/// <summary> Oss客户端 </summary>
		protected OssClient _ossClient;
		/// <summary> 日志 </summary>
		protected ILog _log;
		/// <summary> oss配置服务 </summary>
		private IOssConfigService _ossConfigService;

		/// <summary> Oss上传到文件信息 </summary>
		protected readonly OssUploadFileInfo _ossUploadFileInfo;

		/// <summary> 上传结果 </summary>
		protected TransferResult? UploadResult { get; private set; }

		/// <summary> 取消了文件上传 </summary>
		protected bool IsCancel { get; private set; }

		/// <summary> 停止文件传输 </summary>
		protected bool IsStop { get; private set; }

		/// <summary> 文件大小 </summary>
		public long FileSize => _ossUploadFileInfo.FileSize;

		/// <summary> 上传的大小 </summary>
		public long UploadSize { get; protected set; }

		/// <summary> oss路径 </summary>
		public string OssFilePath => "https://" + _info.BucketName + "." + _info.Endpoint + "/" + _ossUploadFileInfo.OssObjectName;

		/// <summary> 构造函数 </summary>
		protected AbstractOssUpload(OssUploadFileInfo ossUploadFileInfo, IOssConfigService ossConfigService, ILog log)
		{
			_ossUploadFileInfo = ossUploadFileInfo;
			_filePath = ossUploadFileInfo.FilePath;
			_log = log;
			_ossConfigService = ossConfigService;
		}

		/// <summary> 初始化数据 </summary>
		public async ValueTask<bool> InitData()
		{
			//获取oss配置信息
			var info = await _ossConfigService.CreateUploadOssConfigInfo(_ossUploadFileInfo.OssFileName,
				_ossUploadFileInfo.OssFileType);
			//赋值oss配置信息
			_info = info;
			//判断是否有效
			if (info == null) return false;

			//使用oss配置信息实例化客户端
			_ossClient = new OssClient(_info.Endpoint, _info.AccessKeyId, _info.AccessKeySecret);
			return true;
		}

		/// <summary> 获取上传结果 </summary>
		public TransferResult? GetUploadResult()
		{
			if (IsCancel)
			{
				return TransferResult.Cancel;
			}

			if (IsStop)
			{
				return TransferResult.Stop;
			}

			return UploadResult;
		}

		/// <summary> 上传 </summary>
		public abstract void Upload(Action changeUploadId);

		/// <summary> 取消上传 </summary>
		public void CancelUpload()
		{
			IsCancel = true;
			Cancel();
		}

		/// <summary> 停止上传 </summary>
		public void StopUpload()
		{
			IsStop = true;
		}

		/// <summary> 取消上传 </summary>
		protected virtual void Cancel()
		{

		}

		/// <summary> 设置进度 </summary>
		protected void SetProgress(long progress)
		{
			UploadSize = progress;
		}

		/// <summary> 设置结果 </summary>
		protected void SetUploadResult(TransferResult result)
		{
			if (UploadResult.HasValue) return;
			UploadResult = result;
		}
	}
}
