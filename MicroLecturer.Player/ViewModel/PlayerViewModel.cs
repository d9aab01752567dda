/*
 * Holds what the player window shows. Title and Url raise change notifications through
 * ViewModelBase.Set; LiveInfo does not. SetParms should run before the instance becomes a window's
 * DataContext, because the window reads Url only when its DataContext changes.
 */
using GalaSoft.MvvmLight;
using MicroLecturerLive.Models.Live;

namespace MicroLecturer.Player.ViewModel
{
    /// <summary>
    /// 回放：标题、视频地址与所属直播
    /// </summary>
    public class PlayerViewModel : ViewModelBase
    {
        private string _title;
        public string Title { get => _title; set => Set(ref _title, value); }

        private string _url;
        public string Url { get => _url; set => Set(ref _url, value); }

        public LiveInfo LiveInfo { get; private set; }

        public void SetParms(string title, string url, LiveInfo liveInfo)
        {
            Title = title;
            Url = url;
            LiveInfo = liveInfo;
        }
    }
}
