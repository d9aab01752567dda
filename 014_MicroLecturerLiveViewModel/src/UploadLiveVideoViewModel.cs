/*
 * Backs a dialog that uploads one live session's recording and shows its progress. Init must
 * supply the LiveInfo before LoadedAsync runs. LoadedAsync makes a fresh key, subscribes to
 * UploadLiveVideo and starts the upload in the background. Callbacks carrying that key update
 * Status and Progress, and CloseCompleted unsubscribes.
 */
using System;
using System.Threading.Tasks;
using Common.Mvvm.Model;
using GalaSoft.MvvmLight;
using MicroLecturerLive.ViewModel.Upload;
using MicroLecturerLive.Models.Live;
using MicroLecturerLive.Models.LikeLiveUpload;
using LikeLiveFileUpload.Model;

namespace MicroLecturerLive.ViewModel
{
    public class UploadLiveVideoViewModel : ViewModelBase, IViewLoaded, IViewCloseCompleted
    {
        private readonly UploadLiveVideo _upload;
        private string _subject;
        private int _progress;
        private string _uploadKey;
        private TransferStatus _status;

        private LiveInfo _liveInfo;

        public string Subject
        {
            get => _subject;
            set => Set(ref _subject, value);
        }

        public TransferStatus Status
        {
            get => _status;
            set => Set(ref _status, value);
        }

        public int Progress
        {
            get => _progress;
            set => Set(ref _progress, value);
        }

        public UploadLiveVideoViewModel(UploadLiveVideo upload)
        {
            _upload = upload;
        }

        public void Init(LiveInfo liveInfo)
        {
            _liveInfo = liveInfo;
        }

        private async void Upload(string liveId, string subject, bool isLive)
        {
            await Task.Delay(1000);
            // False means the recording could not be found or handed off, so the status becomes
            // Fail at once; any other outcome arrives later through TransferOnReceiveParam.
            if (!await _upload.StartUpload(liveId, subject, _uploadKey, isLive))
            {
                Status = TransferStatus.Fail;
            }

        }

        private void TransferOnReceiveParam(LikeLiveTransferParam param, UploadOption options)
        {
            // UploadLiveVideo raises events for every upload, so a message whose key differs from
            // this view's key is ignored.
            if (param.Key != _uploadKey)
            {
                return;
            }

            // Null options are shown as a failed upload.
            if (options == null)
            {
                Status = TransferStatus.Fail;
                return;
            }

            switch (options.Status)
            {
                case TransferStatus.Progress:
                {
                    Progress = options.Progress;
                    Status = TransferStatus.Progress;
                    break;
                }

                case TransferStatus.Success:
                {
                    Status = TransferStatus.Success;
                    break;
                }

                case TransferStatus.Fail:
                {
                    Status = TransferStatus.Fail;
                    break;
                }

                default:
                {
                    break;
                }
            }
        }

        public void LoadedAsync()
        {
            Subject = _liveInfo.Name;
            Status = TransferStatus.Progress;
            // A new key is made on each load. It is set before subscribing, so the key filter
            // already matches this upload.
            _uploadKey = Guid.NewGuid().ToString();

            _upload.ReceiveParam += TransferOnReceiveParam;
            Task.Run(() =>
            {
                // A TxVideoLive session is sent as a live-file upload; every other live type is
                // sent as the other upload type.
                Upload(_liveInfo.Id, _liveInfo.Name, _liveInfo.LiveType == Models.Enums.LiveType.TxVideoLive);
            });
        }

        public void CloseCompleted()
        {
            _upload.ReceiveParam -= TransferOnReceiveParam;
        }
    }
}
