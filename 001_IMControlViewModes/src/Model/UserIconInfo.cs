/*
 * Models behind the IM controls: avatar state and size choices, observable file-transfer data, and
 * a message wrapper that picks the matching file model.
 */
using Common.IM.Enums;
using Common.IM.TIMEntity.Message;
using Common.IM.TIMEntity.Message.Elem;
using GalaSoft.MvvmLight;
using System.Linq;

namespace IMControl.Model
{
    /// <summary>用户头像的状态与尺寸</summary>
    public class UserIconInfo
    {
        public enum UserState { Online, Offline }

        /// <summary>
        /// HeaderHelper maps Size24x24 to 24 pixels and every other value to 48.
        /// </summary>
        public enum ImageSize { UId, Size24x24 }
    }

    /// <summary>消息中的文件及其传输状态</summary>
    public class IMFileInfoModel : ObservableObject
    {
        FileTransferStatus transferStatus;
        double transferProgress;

        /// <summary>
        /// These plain properties raise no change notification, unlike TransferStatus and
        /// TransferProgress, so they should be set before the model is bound.
        /// </summary>
        public string FilePath { get; set; }
        public string FileName { get; set; }
        public long TotalSize { get; set; }
        public FileTransferStatus TransferStatus { get => transferStatus; set => Set(ref transferStatus, value); }
        public double TransferProgress { get => transferProgress; set => Set(ref transferProgress, value); }
    }

    /// <summary>消息中的图片</summary>
    public class IMImageInfoModel : IMFileInfoModel
    {
        string statusText;

        public string StatusText { get => statusText; set => Set(ref statusText, value); }
    }
}

namespace IMControl.MsgElems
{
    using IMControl.Model;

    /// <summary>界面上的一条消息：IM 消息与其文件传输</summary>
    public class IMMessageModel
    {
        IMFileInfoModel fileInfoModel;

        public Message IMMessage { get; set; }

        public string FileTaskId { get; set; }

        /// <summary>图片消息为 IMImageInfoModel</summary>
        public IMFileInfoModel FileInfoModel
        {
            get
            {
                // Created on first read and then kept. The type depends on the first element of
                // IMMessage at that moment: an ImageElem gives IMImageInfoModel, anything else
                // IMFileInfoModel. A message assigned later, or none at all, leaves the model as
                // it was first created.
                if (fileInfoModel == null)
                {
                    fileInfoModel = IMMessage?.Elems?.FirstOrDefault() is ImageElem ? new IMImageInfoModel() : new IMFileInfoModel();
                }
                return fileInfoModel;
            }
        }
    }
}
