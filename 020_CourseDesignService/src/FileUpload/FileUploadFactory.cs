/*
 * Turns one local file into a list of upload descriptions and builds the OSS uploader for each
 * one. TryCreateUploads wraps CreateUploads, which always lists the source file itself; for an
 * .mp4 it also runs FFmpeg to write an m3u8 index, its segments and a jpg cover into a per-record
 * temporary directory, and lists each of those. CreateOssUploadFileInfo chooses single or
 * multipart upload by file size. CreateUpload later turns one description into an OssUploadSingle
 * or OssUploadPart and runs its InitData before handing it back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using CourseDesign.Common;
using CourseDesign.IService;
using CourseDesign.Model.Transfer;
using Log.Common;

namespace CourseDesign.Service.FileUpload
{
	/// <summary>
	/// 文件上传
	/// </summary>
	public class FileUploadFactory
	{
		/// <summary> 日志 </summary>
		private readonly ILog _log;
		/// <summary> OSS配置服务 </summary>
		private readonly IOssConfigService _ossConfigService;
		/// <summary> 传输记录服务 </summary>
		private readonly IRecordService _recordService;
		/// <summary> 配置服务 </summary>
		private readonly IConfigService _configService;

		/// <summary> 构造函数 </summary>
		public FileUploadFactory(IRecordService recordService, IConfigService configService, IOssConfigService ossConfigService, ILog log)
		{
			_log = log;
			_configService = configService;
			_ossConfigService = ossConfigService;
			_recordService = recordService;
		}

		/// <summary> 开始创建文件上传对象 </summary>
		public async Task<(bool success, List<OssUploadFileInfo> uploadFileInfos)>  TryCreateUploads(string id, string filePath, string tempId)
		{
			// Any failure, such as a conversion error raised by ThrowConvertError or a missing
			// file read in CreateOssUploadFileInfo, is logged and becomes (false, null), so
			// callers must check success before using the list.
			try
			{
				//创建文件上传对象
				var ossUploadFileInfos = await CreateUploads(id, filePath, tempId);
				return (true, ossUploadFileInfos);
			}
			catch (Exception e)
			{
				_log.Error(e);
				return (false, null);
			}
		}

		/// <summary> 创建文件上传对象 </summary>
		private async Task<List<OssUploadFileInfo>> CreateUploads(string id, string filePath, string tempId)
		{
			//获取文件的扩展名
			var fileExtension = Path.GetExtension(filePath)
				//直接返回点带.组合的字符串 .mp4
				.TrimStart('.')
				//转小写
				.ToLower();

			//文件名 = tempId + 文件拓展名
			var fileName = tempId + "." + fileExtension;
			//创建上传文件的集合
			var tsInfos = new List<OssUploadFileInfo>();

			//添加要上传的文件信息
			tsInfos.Add(CreateOssUploadFileInfo(filePath, fileName, OssFileType.Resource));

			//判断是否是mp4文件
			if (fileExtension == "mp4")
			{
				//获取ffpeg路径
				string ffpegExe = _configService.GetFFmpegPath();
				//获取临时目录
				string dir = GetTempDir(id);

				//转换默认为m3u8格式
				(bool result, string defaultIndex, string[] items) =
				await FFmpegHelper.ConvertToM3u8(ffpegExe, filePath, tempId, dir);

				//转换失败
				if (!result) ThrowConvertError(dir, "mp4文件转m3u8失败");

				//添加m3u8视频的信息
				tsInfos.Add(CreateOssUploadFileInfo(defaultIndex, Path.GetFileName(defaultIndex), OssFileType.M3u8));
				
				//添加默认m3u8的切片信息
				foreach (var ts in items)
				{
					// Segments are added after the index, in the order FFmpeg returned them, and
					// each uses its own file name as the OSS file name.
					tsInfos.Add(CreateOssUploadFileInfo(ts, Path.GetFileName(ts), OssFileType.M3u8Ts));
				}

				//拼接临时文件路径
				string imgPath = Path.Combine(dir, tempId + ".jpg");
				//截取一节视频的为jpg封面图片
				result = await FFmpegHelper.TryCreateCover(ffpegExe, filePath, imgPath);

				//如果截屏失败
				if (!result) ThrowConvertError(dir, "mp4文件生成封面图片失败");

				//添加封面图片
				tsInfos.Add(CreateOssUploadFileInfo(imgPath, Path.GetFileName(imgPath), OssFileType.CoverImg));
			}

			// A non-mp4 file yields one entry; an mp4 yields the resource, the index, every
			// segment and then the cover, in that order.
			return tsInfos;
		}

		/// <summary> 抛出转换异常 </summary>
		private void ThrowConvertError(string dir, string errorMsg)
		{
			// The temporary directory is deleted with all its contents before throwing, so files
			// written by a failed conversion are not left behind.
			if (Directory.Exists(dir))
			{
				Directory.Delete(dir, true);
			}

			throw new Exception(errorMsg);
		}

		/// <summary> 获取解码的临时目录 </summary>
		private string GetTempDir(string id)
		{
			return _recordService.GetDecodeTempDir(id);
		}

		/// <summary> 创建Oss文件上传信息 </summary>
		private OssUploadFileInfo CreateOssUploadFileInfo(string filePath, string ossFileName, OssFileType fileType)
		{
			// FileInfo.Length throws if the file does not exist, and that exception reaches the
			// catch in TryCreateUploads.
			var fileInfo = new FileInfo(filePath);
			var fileSize = fileInfo.Length;
			Console.WriteLine($"文件大小：{fileSize}");

			//5MB之下用单传，5MB及其以上用分片上传
			var ossUploadWay = fileSize < 5 * 1024 * 1024 ? OssUploadWay.Single : OssUploadWay.Part;
			// The limit is 5 * 1024 * 1024 = 5,242,880 bytes: a 5,242,879-byte file is sent as
			// Single and a 5,242,880-byte file as Part. Each entry gets a new GUID id, and its OSS
			// object name is derived from the OSS file name, not the local path.
			var uploadFileInfo = new OssUploadFileInfo
			{
				Id = Guid.NewGuid().ToString("D"),
				FilePath = filePath,
				OssFileName = ossFileName,
				OssObjectName = _ossConfigService.GetOssObjectName(ossFileName),
				OssFileType = fileType,
				OssUploadWay = ossUploadWay,
				FileSize = fileSize,
			};
			return uploadFileInfo;
		}

		/// <summary> 创建OSS上传对象 </summary>
		public async ValueTask<AbstractOssUpload> CreateUpload(OssUploadFileInfo info)
		{

			AbstractOssUpload upload;
			// An upload way other than Single or Part throws ArgumentOutOfRangeException, which is
			// not caught here.
			switch (info.OssUploadWay)
			{
				default:
					throw new ArgumentOutOfRangeException();
				case OssUploadWay.Single:
					upload = new OssUploadSingle(info, _ossConfigService, _log);
					break;
				case OssUploadWay.Part:
					upload = new OssUploadPart(info, _ossConfigService, _log);
					break;
			}


			//初始化数据，如果没有初始化成功，直接返回空
			if (!await upload.InitData()) return null;

			// The returned uploader already has its OssClient; a null result means InitData got no
			// OSS configuration.
			return upload;
		}
	}
}
