/*
 * Holds the cloud-disk data shapes. CloudDiskFileResultJson and CloudDiskFile mirror a server list
 * response, CloudDiskFileModel is the bindable row shown in the file list, and TaskItem carries
 * the state of one upload or download. The two bindable classes implement INotifyPropertyChanged
 * by hand: each notifying setter stores the value and then raises PropertyChanged with the
 * property's name. Plain auto-properties hold bookkeeping the view is never told about. Nothing
 * here converts one shape into another, so callers copy server fields into a row or task
 * themselves.
 */
using System;
using System.ComponentModel;
using System.Windows.Media.Imaging;

namespace SolreVia.Model
{
    /// <summary>
    /// 云盘文件分类
    /// </summary>
    public class CloudDiskFileModel : INotifyPropertyChanged
    {
        /// <summary>
        /// 列表ID
        /// </summary>
        public String id { get; set; }

        /// <summary>
        /// 当前项是否被选中
        /// </summary>
        private Boolean _IsItemCheck = false;
        /// <summary>
        /// Raised on every write, even of the same value, so a binding always gets an event; the
        /// name string must match the property name exactly or bound views will not refresh.
        /// </summary>
        public Boolean IsItemCheck
        {
            get { return _IsItemCheck; }
            set
            {
                _IsItemCheck = value;
                OnPropertyChanged("IsItemCheck");
            }
        }
        /// <summary>
        /// 当前项是否不可选
        /// </summary>
        private Boolean _IsItemCheckEnable;
        /// <summary>
        /// Starts false because the field has no initializer; no code here ties it to IsItemCheck,
        /// so a checked row can have this flag in either state.
        /// </summary>
        public Boolean IsItemCheckEnable
        {
            get { return _IsItemCheckEnable; }
            set
            {
                _IsItemCheckEnable = value;
                OnPropertyChanged("IsItemCheckEnable");
            }
        }

        /// <summary>
        /// 文件分类
        /// </summary>
        //私有变量定义
        //1-课件 2-视频 3-音频 4-文本 5-笔记
        private int _FileType;
        /// <summary>
        /// Holds the 1-5 codes listed above, which are not the same scale as
        /// CloudDiskFile.resourceType (1-4), so a value cannot be copied across as is; no range
        /// check is made here.
        /// </summary>
        public int FileType
        {
            get { return _FileType; }
            set
            {
                _FileType = value;
                OnPropertyChanged("FileType");
            }
        }

        /// <summary>
        /// 文件后缀名
        /// </summary>
        public String FileSuffix { get; set; }

        /// <summary>
        /// 文件名称（比如 [软件许可证].png）
        /// </summary>
        private String _FileName;
        /// <summary>
        /// Notifies so a renamed file updates in the list; FileSuffix is a separate plain property
        /// and is not derived from this name.
        /// </summary>
        public String FileName
        {
            get { return _FileName; }
            set
            {
                _FileName = value;
                OnPropertyChanged("FileName");
            }
        }
        /// <summary>
        /// 文件大小
        /// </summary>
        private String _FileSize;
        /// <summary>
        /// A display string only; the numeric byte count lives in FileLeng, which does not notify,
        /// so changing FileLeng alone leaves the shown size stale.
        /// </summary>
        public String FileSize
        {
            get { return _FileSize; }
            set
            {
                _FileSize = value;
                OnPropertyChanged("FileSize");
            }
        }
        /// <summary>
        /// 文件大小
        /// </summary>
        public Int64 FileLeng { get; set; }
        /// <summary>
        /// 上传时间
        /// </summary>
        private String _UploadTime;
        /// <summary>
        /// Text for display; the sortable value is UploadTimeOrder, and the two are set separately,
        /// so they can disagree if only one is updated.
        /// </summary>
        public String UploadTime
        {
            get { return _UploadTime; }
            set
            {
                _UploadTime = value;
                OnPropertyChanged("UploadTime");
            }
        }
        /// <summary>
        /// 上传时间 
        /// </summary>
        public DateTime UploadTimeOrder { get; set; }
        /// <summary>
        /// 文件本地路径信息
        ///filePath：上传文件路径
        /// </summary>
        public String UploadFilePath { get; set; }

        ///<summary>
        /// 文件本地路径信息
        ///filePath：下载至本地目录
        /// </summary>
        public String FileDownLoadPath { get; set; }

        ///<summary>
        /// 文件OSS、服务器路径信息
        ///filePath：上传文件路径
        /// </summary>
        public String FileOssUrl { get; set; }

        /// <summary>
        /// 缩略图OSS/服务器上的URL
        /// </summary>
        public String ThumbnailImageOssUrl { get; set; }

        /// <summary>
        /// 文件的MD5
        /// </summary>
        public String FileMd5 { get; set; }

        /// <summary>
        /// 缩略图
        /// </summary>
        private Boolean _IsShowThumbnailImage = false;
        /// <summary>
        /// Only a flag: it loads nothing, so ThumbnailImage must be assigned separately for the
        /// view to have an image to show.
        /// </summary>
        public Boolean IsShowThumbnailImage
        {
            get { return _IsShowThumbnailImage; }
            set
            {
                _IsShowThumbnailImage = value;
                OnPropertyChanged("IsShowThumbnailImage");
            }
        }
        /// <summary>
        /// 缩略图片/遮罩头像
        /// </summary>
        public BitmapImage _ThumbnailImage;
        /// <summary>
        /// The backing field is public, so code that assigns _ThumbnailImage directly skips
        /// PropertyChanged and the view keeps the old image; assign through this property to
        /// refresh it.
        /// </summary>
        public BitmapImage ThumbnailImage
        {
            get { return _ThumbnailImage; }
            set
            {
                _ThumbnailImage = value;
                OnPropertyChanged("ThumbnailImage");
            }
        }

        /// <summary>
        /// 缩略图片路径
        /// </summary>
        public String ThumbnailImagePath { get; set; }

        /// <summary>
        /// 文件状态
        /// </summary>
        private Int32 _Status = 0;
        /// <summary>
        /// Starts at 0; this class gives the numbers no meaning and does not validate them, so the
        /// status values are whatever callers and the view agree on.
        /// </summary>
        public Int32 Status
        {
            get { return _Status; }
            set
            {
                _Status = value;
                OnPropertyChanged("Status");
            }
        }
        /// <summary>
        /// 是否在进行
        /// </summary>
        private Boolean _IsProgress = false;
        /// <summary>
        /// No other property changes with it, so callers set the button flags and progress fields
        /// alongside it.
        /// </summary>
        public Boolean IsProgress
        {
            get { return _IsProgress; }
            set
            {
                _IsProgress = value;
                OnPropertyChanged("IsProgress");
            }
        }
        /// <summary>
        /// 进度条
        /// </summary>
        private Int32 _DataGridProgressValue = 0;
        /// <summary>
        /// Not clamped: any Int32 is stored and raised, so keeping it in the range a progress bar
        /// expects is up to the caller.
        /// </summary>
        public Int32 DataGridProgressValue
        {
            get { return _DataGridProgressValue; }
            set
            {
                _DataGridProgressValue = value;
                OnPropertyChanged("DataGridProgressValue");
            }
        }
        /// <summary>
        /// 百分比文本
        /// </summary>
        private String _PencentStr;
        /// <summary>
        /// Kept apart from DataGridProgressValue; setting one does not update the other, so a
        /// caller that sets the value to 45 must also write the matching text, for example "45%".
        /// </summary>
        public String PencentStr
        {
            get { return _PencentStr; }
            set
            {
                _PencentStr = value;
                OnPropertyChanged("PencentStr");
            }
        }
        /// <summary>
        /// 暂停按钮
        /// </summary>
        private Boolean _IsPouseBtnVisible = false;
        /// <summary>
        /// The pause, continue and cancel flags are independent booleans that all start false;
        /// nothing here stops pause and continue from both being true.
        /// </summary>
        public Boolean IsPouseBtnVisible
        {
            get { return _IsPouseBtnVisible; }
            set
            {
                _IsPouseBtnVisible = value;
                OnPropertyChanged("IsPouseBtnVisible");
            }
        }
        /// <summary>
        /// 继续按钮
        /// </summary>
        private Boolean _IsContinueBtnVisible = false;
        public Boolean IsContinueBtnVisible
        {
            get { return _IsContinueBtnVisible; }
            set
            {
                _IsContinueBtnVisible = value;
                OnPropertyChanged("IsContinueBtnVisible");
            }
        }
        /// <summary>
        /// 取消按钮
        /// </summary>
        private Boolean _IsCancelProgress = false;
        /// <summary>
        /// Only the flag is stored: setting it raises PropertyChanged and does not stop any
        /// transfer by itself.
        /// </summary>
        public Boolean IsCancelProgress
        {
            get { return _IsCancelProgress; }
            set
            {
                _IsCancelProgress = value;
                OnPropertyChanged("IsCancelProgress");
            }
        }
        /// <summary>
        /// 本地是否有文件
        /// </summary>
        private Boolean _HasLocalFile;
        /// <summary>
        /// Plain flag set by callers; this class does not look at FileDownLoadPath or the disk to
        /// derive it.
        /// </summary>
        public Boolean HasLocalFile
        {
            get { return _HasLocalFile; }
            set
            {
                _HasLocalFile = value;
                OnPropertyChanged("HasLocalFile");
            }
        }
        #region INotifyPropertyChanged接口实现
        /// <summary>
        /// Each notifying setter fires this once per write.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Does nothing when there are no subscribers; otherwise it passes on the given name, which
        /// must equal a property name for the binding to update.
        /// </summary>
        private void OnPropertyChanged(String strPropertyInfo)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(strPropertyInfo));
            }
        }
        #endregion
    }

    #region 文件返回类型（列表显示）

    /// <summary>
    /// Item shape of CloudDiskFileResultJson.result, with lower-case names matching the JSON keys;
    /// sizes arrive as Int64 and times as strings, so a row's FileLeng and UploadTimeOrder are
    /// filled from these by conversion.
    /// </summary>
    public class CloudDiskFile
    {
        public String id { get; set; }
        /// <summary>
        /// 文件名称（比如 [软件许可证].png）
        /// </summary>
        public String fileName { get; set; }
        /// <summary>
        /// 文件的MD5
        /// </summary>
        public String fileMd5 { get; set; }
        /// <summary> 
        /// OSS上的位置
        /// </summary>
        public String filePath { get; set; }
        /// <summary>
        /// 文件大小
        /// </summary>
        public Int64 fileSize { get; set; }
        /// <summary>
        /// 文件后缀名
        /// </summary>
        public String fileSuffix { get; set; }
        /// <summary>
        /// 缩略图OSS上的位置
        /// </summary>
        public String coverImage { get; set; }
        /// <summary>
        /// 文件分类
        ///课件：1；音视频：2；笔记：3；其它：4
        /// </summary>
        public Int32 resourceType { get; set; }
        /// <summary>
        /// 上传者ID
        /// </summary>
        public String uploadUserId { get; set; }
        /// <summary>
        /// 上传时间
        /// </summary>
        public String uploadTime { get; set; }
    }
    #endregion

    #region 任务管理实体类
    /// <summary>
    /// State of one upload or download. Most members are plain auto-properties for transfer
    /// bookkeeping, such as part counts, sizes and positions, and raise no notification. Only the
    /// display fields in the inner region notify, so those are the only changes the view sees.
    /// </summary>
    public class TaskItem : INotifyPropertyChanged
    {
        /// <summary>
        /// 任务ID
        /// </summary>
        public String TaskID { get; set; }
        /// <summary>
        /// 是否取消任务
        /// </summary>
        public Boolean IsTaskCannel { get; set; }
        /// <summary>
        /// 任务创建时间
        /// </summary>
        public DateTime CreateTime { get; set; }
        /// <summary>
        /// 文件上传ID
        /// </summary>
        public String UploadID { get; set; }
        /// <summary>
        /// OSS上的存储位置
        /// </summary>
        public String FileKey { get; set; }

        /// <summary>
        /// 文件上传、下载URL地址
        /// </summary>
        public String FileUploadUrl { get; set; }

        /// <summary>
        /// 文件MD5
        /// </summary>
        public String fileMd5 { get; set; }
        /// <summary>
        /// 操作开始时间
        /// </summary>
        public DateTime StartTime { get; set; }

        ///<summary>
        /// 分片上传时，返回到服务器的文件ID
        /// </summary>
        public String UploadReturnFileID { get; set; }
        /// <summary>
        /// 文件大小（字节）
        /// </summary>
        public Int64 FileSizeLong { get; set; }
        /// <summary>
        /// 文件分成总片数
        /// </summary>
        public Int64 PartCount { get; set; }
        /// <summary>
        /// 已上传片数
        /// </summary>
        public Int32 HasUploadPartNum { get; set; }
        
        /// <summary>
        /// 文件长度
        /// </summary>
        public Int64 PartSize { get; set; }
        /// <summary>
        /// 解析文件PE信息
        /// </summary>
        public String UploadFilePEJsonFile { get; set; }

        #region 下载部分参数
        /// <summary>
        /// 文件下载OSS路径
        /// </summary>
        public String DownloadFileOSSUrl { get; set; }

        /// <summary>
        /// 文件下载路径
        /// </summary>
        public String DownloadFilePath { get; set; }

        /// <summary>
        /// 完整性校验文件
        /// </summary>
        public String DownloadCheckFile { get; set; }
        /// <summary>
        /// 每次下载字节数
        /// </summary>
        public Int64 DownLoadPartSize { get; set; }
        /// <summary>
        /// 已下载字节数
        /// </summary>
        public Int32 HasDownloadPartNum { get; set; }

        /// <summary>
        /// 下载停止结束点
        /// </summary>
        public Int64 DownloadEndPos { get; set; }
        #endregion

        /// <summary>
        /// 缩略图片文件路径
        /// </summary>
        public String thumbnailImagePath { get; set; }
        /// <summary>
        /// 缩略图片文件路径URL
        /// </summary>
        public String thumbnailImagePathUrl { get; set; }
        #region
        /// <summary>
        /// 上传文件路径
        /// </summary>
        private String _UploadFilePath;
        /// <summary>
        /// Has a backing field but, unlike the properties after it, raises no PropertyChanged, so a
        /// view bound to it never refreshes after the first read.
        /// </summary>
        public String UploadFilePath
        {
            get { return _UploadFilePath; }
            set
            {
                _UploadFilePath = value;
            }
        }
        /// <summary>
        /// 文件分类
        /// </summary>
        //私有变量定义
        //1-课件 2-视频 3-音频 4-文本 5-笔记
        private int _FileType;
        /// <summary>
        /// Uses the same 1-5 codes as CloudDiskFileModel.FileType, so a value can be copied between
        /// a row and its task unchanged.
        /// </summary>
        public int FileType
        {
            get { return _FileType; }
            set
            {
                _FileType = value;
                OnPropertyChanged("FileType");
            }
        }
        /// <summary>
        /// 文件名
        /// </summary>
        private String _FileName;
        public String FileName
        {
            get { return _FileName; }
            set
            {
                _FileName = value;
                OnPropertyChanged("FileName");
            }
        }
        /// <summary>
        /// 文件大小
        /// </summary>
        private String _FileSize;
        public String FileSize
        {
            get { return _FileSize; }
            set
            {
                _FileSize = value;
                OnPropertyChanged("FileSize");
            }
        }
        /// <summary>
        /// 是否在进行
        /// </summary>
        private Boolean _IsProgress = false;
        /// <summary>
        /// Not tied to Status, so the caller has to set the two together.
        /// </summary>
        public Boolean IsProgress
        {
            get { return _IsProgress; }
            set
            {
                _IsProgress = value;
                OnPropertyChanged("IsProgress");
            }
        }
        /// <summary>
        /// 传输状态
        /// </summary>
        private Int32 _Status = 0;
        public Int32 Status
        {
            get { return _Status; }
            set
            {
                _Status = value;
                OnPropertyChanged("Status");
            }
        }
        /// <summary>
        /// 速度，以KB/S计，点击开始上传下载时初始化为0
        /// </summary>
        public Double Speech { get; set; }

        /// <summary>
        /// 速度
        /// </summary>
        private String _SpeechStr;
        /// <summary>
        /// Display form of Speech; Speech itself does not notify, so after updating the numeric
        /// speed the caller must also set this text for the view to change.
        /// </summary>
        public String SpeechStr
        {
            get { return _SpeechStr; }
            set
            {
                _SpeechStr = value;
                OnPropertyChanged("SpeechStr");
            }
        }

        /// <summary>
        /// 进度条
        /// </summary>
        private Int32 _ProgressValue = 0;
        /// <summary>
        /// Unclamped Int32 paired with PencentStr; neither is computed here from HasUploadPartNum
        /// or PartCount.
        /// </summary>
        public Int32 ProgressValue
        {
            get { return _ProgressValue; }
            set
            {
                _ProgressValue = value;
                OnPropertyChanged("ProgressValue");
            }
        }
        /// <summary>
        /// 百分比文本
        /// </summary>
        private String _PencentStr;
        public String PencentStr
        {
            get { return _PencentStr; }
            set
            {
                _PencentStr = value;
                OnPropertyChanged("PencentStr");
            }
        }
        /// <summary>
        /// 继续
        /// </summary>
        private Boolean _IsBtnVisible1 = false;
        /// <summary>
        /// Buttons 1, 2 and 3 are continue, pause and cancel as their comments say; all start false
        /// and change independently, so a caller moving a task from paused to running must flip
        /// flags 1 and 2 itself.
        /// </summary>
        public Boolean IsBtnVisible1
        {
            get { return _IsBtnVisible1; }
            set
            {
                _IsBtnVisible1 = value;
                OnPropertyChanged("IsBtnVisible1");
            }
        }

        /// <summary>
        /// 暂停Button
        /// </summary>
        private Boolean _IsBtnVisible2 = false;
        public Boolean IsBtnVisible2
        {
            get { return _IsBtnVisible2; }
            set
            {
                _IsBtnVisible2 = value;
                OnPropertyChanged("IsBtnVisible2");
            }
        }

        /// <summary>
        /// 取消Button
        /// </summary>
        private Boolean _IsBtnVisible3 = false;
        public Boolean IsBtnVisible3
        {
            get { return _IsBtnVisible3; }
            set
            {
                _IsBtnVisible3 = value;
                OnPropertyChanged("IsBtnVisible3");
            }
        }
        #endregion

        #region INotifyPropertyChanged接口实现
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Skips the call when nothing has subscribed; the name passed in must equal the property
        /// name for the bound value to refresh.
        /// </summary>
        private void OnPropertyChanged(String strPropertyInfo)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(strPropertyInfo));
            }
        }
        #endregion
    }
    #endregion

    /// <summary>
    /// Envelope for the file list response: code, msg and ok describe the outcome and result holds
    /// the CloudDiskFile array; nothing here ties ok to code, so callers read both.
    /// </summary>
    public class CloudDiskFileResultJson
    {
        public int code { get; set; }
        public String msg { get; set; }
        public CloudDiskFile[] result { get; set; }

        public bool ok { get; set; }
    }
}
