/*
 * Keeps the queue of users who asked to speak, newest first, for a live session. Add inserts a
 * user and starts a one-shot FluentScheduler job named after the user's ImId. After LiveTimeout
 * milliseconds, that job sends a timeout notice and removes the user. Agreeing, removing, or
 * turning requests off removes the job first, so it can no longer fire. All list changes go
 * through the supplied SynchronizationContext, and SetCount pushes the new count to the live model
 * after each change. LiveUserModel must be assigned before LoadedAsync, OpenSpeak or AgreeSpeak
 * run.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using DialogView;
using FluentScheduler;
using GalaSoft.MvvmLight.Command;
using MicroLecturerLive.IServices;
using Common.Log;
using System.Windows.Data;
using MicroLecturerLive.ViewModel.LiveUser;
using System.Threading;
using Common.Mvvm;
using Common.Mvvm.Model;

namespace MicroLecturerLive.ViewModel
{
    public class SpeakManageViewModel : VModelBase,
        IViewClose, IViewLoaded, ICustomEvent<LiveEventInfo>
    {
        private readonly IConfigService _configService;
        /// <summary>
        /// Context used to run changes to the bound collection on the thread that owns it. Send is
        /// synchronous, so code after each call sees the change.
        /// </summary>
        private readonly SynchronizationContext _syncContext;

        public SpeakManageViewModel(IConfigService configService,
            SynchronizationContext syncContext)
        {
            _configService = configService;
            _syncContext = syncContext;
            OpenSpeakCommand = new RelayCommand(OpenSpeak);
            SearchCommand = new RelayCommand(Search);
        }

        public LiveUserControlModel LiveUserModel { get; set; }

        /// <summary>
        /// Pending speak requests. Index 0 is the most recent applicant.
        /// </summary>
        private ObservableCollection<LiveUserItem> _speakItems = new ObservableCollection<LiveUserItem>();

        public ObservableCollection<LiveUserItem> SpeakItems
        {
            get { return _speakItems; }
            set { Set(ref _speakItems, value); }
        }
        /// <summary>
        /// 关闭模块
        /// </summary>
        public IViewCloseModel CloseModel { get; set; } = new DefaultCloseModel();

        private string _searchText;
        public string SearchText
        {
            get
            {
                return _searchText;
            }
            set
            {
                Set(ref _searchText, value);
            }
        }

        private bool _isOpenSpeak;
        public bool IsOpenSpeak
        {
            get { return _isOpenSpeak; }
            set { Set(ref _isOpenSpeak, value); }
        }

        private int _applySpeakCount;

        public int ApplySpeakCount
        {
            get { return _applySpeakCount; }
            set { Set(ref _applySpeakCount, value); }
        }

        public ICommand SearchCommand { get; set; }
        public ICommand OpenSpeakCommand { get; set; }

        /// <summary>
        /// 搜索
        /// </summary>
        private void Search()
        {
            // Installs a filter on the default collection view shared by every binding to
            // SpeakItems. The lambda reads SearchText each time the view re-evaluates, not at
            // install time. A blank search shows every item. Otherwise the name must equal the
            // trimmed text, ignoring case; for example, "  alice " matches "Alice" but not "Alice
            // Li".
            var view = CollectionViewSource.GetDefaultView(SpeakItems);
            view.Filter = x =>
            {
                if (!string.IsNullOrWhiteSpace(SearchText))
                {
                    var user = x as LiveUserItem ;
                    return user != null && 
                        string.Equals(user.Name, SearchText.Trim(), StringComparison.OrdinalIgnoreCase);
                }
                return true;
            };
        }

        /// <summary>
        /// 开启举手
        /// </summary>
        private async void OpenSpeak()
        {
            // The allow-speak state is sent to the live model first. Pending requests are dropped
            // only when speaking has been turned off. Because the method is async void, an
            // exception here never reaches the command caller.
            await LiveUserModel.SetAllowApplySpeakStatus(IsOpenSpeak);
            if (IsOpenSpeak) return;
            //清空所有
            foreach (var speakItem in SpeakItems)
            {
                // Each pending timeout job is removed before the list is cleared, because after
                // clearing there is no ImId left to derive the job names from.
                JobManager.RemoveJob(speakItem.GetUserInfo().ImId.GetApplySpeakTimeoutJobName());
            }
            SpeakItems.Clear();
            SetCount();
        }

        /// <summary>
        /// 同意申请讲话
        /// </summary>
        /// <param name="item"></param>
        public async void AgreeSpeak(LiveUserItem item)
        {
            // The model returns a success flag and a message. The message is shown as a success
            // bubble when the call worked, and as a dialog text when it failed.
            var (bl, m) = await LiveUserModel.AgreeApplySpeak(item);
            if (bl)
            {
                JobManager.RemoveJob(item.GetUserInfo().ImId.GetApplySpeakTimeoutJobName());
                SpeakItems.Remove(item);
                SetCount();
                ShowBubble(m, BubbleTypeEnum.Sucess);
                return;
            }
            // On failure, the owner window is fetched through CustomEvent with the "GetWindow"
            // key, using a callback that stores the window. If no handler is attached, the dialog
            // opens without an owner.
            Window window = null; 
            var ps = new LiveEventInfo
            {
                Key = "GetWindow",
                GetWindow = temp => { window = temp; }
            };
            CustomEvent?.Invoke(ps);
            await DialogHelper.ShowDialogAsync(m,
                okButContent: "确定",
                owner:window);
        }

        /// <summary>
        /// 设置数量
        /// </summary>
        private void SetCount()
        {
            // The local count and the live model's callback are kept in step, so SetCount has to
            // follow every change to SpeakItems.
            ApplySpeakCount = SpeakItems.Count;
            LiveUserModel.LiveModel.SetApplySpeakCountCallback(ApplySpeakCount);
        }
        /// <summary>
        /// 添加一个新的申请人
        /// </summary>
        /// <param name="item"></param>
        public void Add(LiveUserItem item)
        {
            // Duplicates are ignored, using the collection's own equality for LiveUserItem, so the
            // same applicant never gets a second timeout job.
            if (SpeakItems.Contains(item))
            {
                return;
            }
            // The job is named from the ImId, which lets Remove, AgreeSpeak and OpenSpeak cancel
            // it later. The configured LiveTimeout is cast to int and read as milliseconds; for
            // example, 60000 removes the applicant one minute after applying.
            JobManager.AddJob(() =>
            {
                ApplySpeakTimeout(item.GetUserInfo().ImId);
            }, s => s.WithName(item.GetUserInfo().ImId.GetApplySpeakTimeoutJobName())
            .ToRunOnceIn((int)_configService.GetConfig().LiveTimeout).Milliseconds());
            _syncContext.Send(_ =>
            {
                SpeakItems.Insert(0, item);
            }, null);
            SetCount();
        }

        /// <summary>
        /// 移除人
        /// </summary>
        /// <param name="imId"></param>
        private void ApplySpeakTimeout(string imId)
        {
            // Runs on the scheduler's thread when the job fires. The timeout notice is sent first,
            // and then Remove marshals the list change.
            LiveUserModel.SendApplySpeakTimeout(imId);
            Remove(imId);
        }

        public Action<LiveEventInfo> CustomEvent { get; set; }

        public void Remove(string imId)
        {
            // The job is cancelled even when the user is no longer listed, so a later call cannot
            // trigger a second timeout.
            JobManager.RemoveJob(imId.GetApplySpeakTimeoutJobName());
            var removed = false;
            _syncContext.Send(_ =>
            {
                // GetItem returns the index of the entry matching imId, or a negative value when
                // there is none.
                var index = SpeakItems.GetItem(imId, out LiveUserItem _);
                if (index < 0)
                {
                    return;
                }
                SpeakItems.RemoveAt(index);
                removed = true;
            }, null);
            // The count is republished only when an entry was actually removed. The flag is
            // reliable here because Send has already finished.
            if (!removed)
            {
                return;
            }
            SetCount();
        }

        public void LoadedAsync()
        {
            // Reads the model's current allow-speak state, so the toggle starts out in step with
            // it.
            IsOpenSpeak = LiveUserModel.GetIsAllowApplySpeak();
        }
    }
}
